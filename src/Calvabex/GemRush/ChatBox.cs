/*
 * Runs the chat panel. ShowChat receives the full chat list each time and appends only the entries
 * past those already shown, rebuilding if the shown part changed. While the history is hidden,
 * each batch of new lines becomes a peep that slides the box out just far enough to show it for a
 * time. Update counts peeps down after a ramp-up and also uses the Return key to focus the input
 * or send. Resize keeps the content height and anchoring in step with the text.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

using Input = UnityEngine.Input;
using Transmission = Calvabex.GemRushServer.Transmission;
namespace Calvabex.GemRush
{
  public class ChatBox : HideActive
  {
    // Public editor settings
    public ScrollRect scrollRect;
    public TMP_Text textField;
    public RectTransform contentRect;
    public RectTransform historyBox;
    public HideGroup historyGroup;
    public TMP_InputField input;
    public Lobby lobby;

    // Constants
    protected float desiredHeight;
    protected float lastContentWidth;
    protected const float extraHeight = 2.0f;
    protected bool wantScrollRectEnabled;

    // Public control
    public float minExtension { get { return 0.0f; } }
    /// <summary>
    /// The history box sits at y = -extension, so 0 leaves it at rest and the maximum moves it by
    /// its own full height.
    /// </summary>
    public float maxExtension { get { return historyBox.rect.height; } }

    // Private control
    protected List<Peep> peeps = new List<Peep>();
    protected float lastPeepDist;
    protected float peepTime;
    protected bool peepRamped;
    protected const float peepRampUp = 2.0f;
    protected const float minPeepTime = 0.5f;
    protected const float maxPeepTime = 4.0f;
    protected const float peepPerChar = 0.02f;
    protected int tweenID;

    // Cached
    protected NetworkManager netMgr { get { return NetworkManager.one; } }
    protected GameView gv { get { return GameView.one; } }
    protected GameState gs { get { return gv.gameState; } }
    protected List<Transmission.Chat> prevChat;
    protected EventSystem system;

    // Public simulation interface
    public bool CurrentlyPeeping {
      get { return !HistoryVisible && peeps.Count > 0; }
    }

    // Overrides
    protected override void Start()
    {
      HistoryVisible = false;
      historyGroup.Hide( 0.0f );
      SetHistoryExtensionInstant( minExtension );
      base.Start();
    }

    protected void ResetPeepTimes()
    {
      peepTime = 0.0f;
      peepRamped = false;
    }

    #region History/Console toggle
    public bool HistoryVisible { get; protected set; }
    public void ShowHistory()
    {
      HistoryVisible = true;
      historyGroup.Show();
      SetHistoryExtension( maxExtension );
    }

    public void HideHistory()
    {
      HistoryVisible = false;
      historyGroup.Hide();
      SetHistoryExtension( minExtension );
      // Dropping pending peeps here stops lines already read in the history from sliding out again
      // after it closes.
      peeps.Clear();
      ResetPeepTimes();
    }

    public void SetHistoryVisible( bool visible )
    {
      if( visible )
        ShowHistory();
      else
        HideHistory();
    }

    public void ToggleHistory()
    {
      SetHistoryVisible( !HistoryVisible );
    }

    /// <summary>
    /// Reruns the full hide only if the history is still meant to be hidden, which clears any peeps
    /// queued in the meantime.
    /// </summary>
    public void FinishHidingHistory()
    {
      if( !HistoryVisible )
        HideHistory();
    }

    public void AlignHistory()
    {
      if(HistoryVisible)
      {
        SetHistoryExtensionInstant( maxExtension );
        Resize();
      }
    }

    protected void SetHistoryExtension( float extension )
    {
      // The previous tween is cancelled by its id so that two moves never fight. The new id is
      // kept for the next cancel.
      LeanTween.cancel( tweenID );
      tweenID = LeanTween.moveLocalY( historyBox.gameObject, -extension, historyGroup.defaultTime ).
        setEase( historyGroup.defaultEase ).uniqueId;
    }

    protected void SetHistoryExtensionInstant( float extension )
    {
      LeanTween.cancel( tweenID );
      tweenID = 0;
      historyBox.anchoredPosition = new Vector2(
          historyBox.anchoredPosition.x,
          -extension );
    }
    #endregion

    #region Chat Text management
    public void ShowChat( List<Transmission.Chat> chats )
    {
      int i = 0;
      // The shown text is kept only when the old list is a prefix of the new one. For example, 3
      // shown and 5 received with the first 3 equal leaves i at 3 and appends two. A longer old
      // list, or any entry that differs, clears everything and starts again from 0.
      if( prevChat == null || prevChat.Count > chats.Count )
      {
        ClearChat();
      }
      else
      {
        for( ; i < prevChat.Count; i++ )
        {
          if( prevChat[i] != chats[i] )
          {
            ClearChat();
            i = 0;
            break;
          }
        }
      }

      if( i < chats.Count )
      {
        bool peep = false;
        StringBuilder buff = new StringBuilder();
        bool needsNewline = true;

        for( ; i < chats.Count; i++ )
        {
          string text = TextForChat( chats[i] );
          if( text != string.Empty )
          {
            if( needsNewline )
              needsNewline = false;
            else
              buff.Append( "\n" );
            buff.Append( text );
          }
          // Every entry is recorded, even one that gives empty text, so the prefix check stays
          // aligned with the incoming list.
          prevChat.Add( chats[i] );
        }

        string newLines = buff.ToString();
        if( !HistoryVisible )
        {
          peep = true;
          Peep p;
          // A width under 5 means no width has been measured yet, so the current rect width is
          // used.
          if( lastContentWidth < 5 )
            lastContentWidth = contentRect.rect.width;
          p.size = textField.GetPreferredValues( newLines, lastContentWidth, float.PositiveInfinity ).y;
          // A peep lasts 0.5 s plus 0.02 s per character, capped at 4 s. So 50 characters give 1.5
          // s, and 200 characters hit the 4 s cap.
          p.time = Mathf.Min( minPeepTime + ( peepPerChar * newLines.Length ), maxPeepTime );
          if( peeps.Count == 0 )
            ResetPeepTimes();
          peeps.Add( p );
        }

        if( textField.text.Length > 0 )
          textField.text += "\n";
        textField.text += newLines;
        RecalcDesiredHeight();
        // New text that arrives while peeping forces the content to its bottom, so the peeked
        // lines are what shows.
        Resize( peep );
      }
    }

    string TextForChat( Transmission.Chat chat )
    {
      if( string.IsNullOrEmpty( chat.content ) )
        return string.Empty;

      StringBuilder buff = new StringBuilder();

      // Name
      Transmission.NetPlayer netPlayer = null;
      if( netMgr.netGame != null && netMgr.netGame.players != null )
        netPlayer = netMgr.netGame.players.Find( p => p.playerID == chat.playerID );

      if( netPlayer != null )
      {
        // Order Chat
        if( chat.pastOrders > 1 &&
            gs != null && gs.players != null && gs.players.Count > netPlayer.playerNum )
        {
          // For order chats with more than one past order, a sprite tag built from the sender's
          // color gem replaces the name. The sender's playerNum must index gs.players for this to
          // apply.
          buff.Append( "<sprite name=\"D" );
          buff.Append( Gems.Abbrev( gs.players[netPlayer.playerNum].colorGem ) );
          buff.Append( "\"> " );
        }
        // Normal Chat
        else
        {
          buff.Append( "<style=\"Name\">" );
          // Each '<' is wrapped in noparse so that TextMeshPro shows it as text rather than
          // reading player input as a rich-text tag.
          buff.Append( netPlayer.name.Replace( "<", "<noparse><</noparse>" ) );
          buff.Append( ": " );
          buff.Append( "</style>" );
        }
      }

      // Text
      buff.Append( chat.content.Replace( "<", "<noparse><</noparse>" ) );

      return buff.ToString();
    }

    public void ClearChat()
    {
      prevChat = new List<Transmission.Chat>();
      textField.text = string.Empty;
      // The content shrinks to 1 unit tall at position 0, and the desired height drops to the
      // 2-unit padding until the text is measured again.
      contentRect.sizeDelta = new Vector2( 
          contentRect.sizeDelta.x, 1.0f );
      contentRect.anchoredPosition = new Vector2(
          contentRect.anchoredPosition.x, 0.0f );
      desiredHeight = extraHeight;
      peeps.Clear();
      ResetPeepTimes();
    }

    void RecalcDesiredHeight()
    {
      lastContentWidth = contentRect.rect.width;
      
      desiredHeight = textField.GetPreferredValues( lastContentWidth,
          float.PositiveInfinity ).y
        + extraHeight;
    }
    #endregion

    #region Display Updating
    public void Resize( bool forceToBottom = false )
    {
      // The parent of contentRect serves as the visible area. forceToBottom sets the anchored y to
      // the full content height, so a y within 20 units of the height counts as already at the
      // bottom.
      float containerHeight = ((RectTransform)contentRect.parent).rect.height;

      // First, see if we should push the "bring down" threshold
      bool pushedPastThreshold = contentRect.anchoredPosition.y + 20 > contentRect.sizeDelta.y;

      // Do we need to dock it with the edge? (We'll use it below)
      bool shouldDockWithEdge = contentRect.anchoredPosition.y < containerHeight;

      // Always enable or disable the scrollRect component.
      wantScrollRectEnabled = desiredHeight > containerHeight;
      // If we do need to change what's there, we better make sure there isn't anything in the way
      if( scrollRect != null && scrollRect.enabled != wantScrollRectEnabled )
      {
        scrollRect.enabled = wantScrollRectEnabled;
        if( !wantScrollRectEnabled )
        {
          // With the ScrollRect off, auto-hiding scrollbars are hidden here and the viewport is
          // stretched by hand to the full ScrollRect size.
          if( scrollRect.horizontalScrollbar != null && scrollRect.horizontalScrollbarVisibility == ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport )
          {
            scrollRect.horizontalScrollbar.gameObject.SetActive( false );
            scrollRect.viewport.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, scrollRect.GetComponent<RectTransform>().rect.height );
          }
          if( scrollRect.verticalScrollbar != null && scrollRect.verticalScrollbarVisibility == ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport )
          {
            scrollRect.verticalScrollbar.gameObject.SetActive( false );
            scrollRect.viewport.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, scrollRect.GetComponent<RectTransform>().rect.width );
          }
        }
      }
      if( contentRect.rect.width != lastContentWidth )
        RecalcDesiredHeight();

      // Do all the above changes, while preserving the bottommost text
      if( !Mathf.Approximately( contentRect.sizeDelta.y, desiredHeight ) )
        contentRect.sizeDelta = new Vector2( contentRect.sizeDelta.x, desiredHeight );
      // For example, with a desired height of 300 in a 100-unit container, docked but neither
      // forced nor past the threshold, the content anchors at 100. When forced to the bottom it
      // anchors at 300.
      if( pushedPastThreshold || shouldDockWithEdge || forceToBottom || CurrentlyPeeping )
      {
        float newAnchorY = desiredHeight;

        // If it's not forced to bottom, clamp it at the bottom edge of the screen
        if( !pushedPastThreshold && !forceToBottom && desiredHeight > containerHeight )
          newAnchorY = containerHeight;

        if( !Mathf.Approximately( contentRect.anchoredPosition.y, newAnchorY ) )
          contentRect.anchoredPosition = new Vector2( contentRect.anchoredPosition.x, newAnchorY );
      }
    }
    #endregion

    #region User Input
    public void SendChat()
    {
      // Input that is only whitespace is not sent. The field is cleared right after the request
      // goes out, before any reply arrives.
      if( input.text.Trim().Length > 0 )
      {
        netMgr.SendChat( input.text, null, UponNetError );
        input.text = string.Empty;
      }
    }

    protected void UponNetError( Transmission.Response response )
    {
      ErrorMessage err = gv.errorMessage;
      // Errors show in the lobby's box while the lobby is visible and active, and otherwise in the
      // game view's box. An empty or missing response gives a generic message.
      if( lobby != null && !lobby.Hidden && lobby.gameObject.activeInHierarchy )
        err = lobby.errorMessage;

      if( response == null || string.IsNullOrEmpty( response.message ) )
        err.ShowMessage( "Network Error" );
      else
        err.ShowMessage( response.message );
    }

    protected void OnEnable()
    {
      system = EventSystem.current;
    }

    protected void Update()
    {
      // Return key pressed
      if( Input.GetKeyDown( KeyCode.Return ) )
      {
        // No keyboard focus is allowed outside the game or the lobby
        if( gv.HasFocus || ( lobby != null && !lobby.Hidden && lobby.gameObject.activeInHierarchy ) )
        {
          // Select input field, or send message if text exists
          if( system.currentSelectedGameObject == input.gameObject )
          {
            // Return with text sends it and keeps focus for the next line. Return on an empty
            // field gives up focus.
            if( input.text.Trim().Length > 0 )
            {
              SendChat();
              input.Select();
              input.ActivateInputField();
            }
            else
              system.SetSelectedGameObject( null, new BaseEventData( system ) );
          }
          else
          {
            input.Select();
            input.ActivateInputField();
          }
        }
      }

      // Peep adjustments while not viewing the history
      if( !HistoryVisible )
      {
        float idealPeep = 0f;
        if( peeps.Count > 0 )
        {
          // Example with peeps of 1.5 s and 1 s: at 2 s the ramp-up ends and the clock drops to 0.
          // Past 1.5 s the first peep expires with the remainder carried over, and 1 s later the
          // second goes.
          peepTime += Time.deltaTime;

          // See if we need to end the peepRampUp period
          if( !peepRamped && peepTime > peepRampUp )
          {
            peepRamped = true;
            peepTime -= peepRampUp;
          }

          // Remove any peeps that have expired
          if( peepRamped )
          {
            while( peepTime > peeps[0].time )
            {
              peepTime -= peeps[0].time;
              peeps.RemoveAt( 0 );
              if( peeps.Count <= 0 )
                break;
            }
          }

          // The box slides out by the summed peep heights plus padding, capped at the history box
          // height. It returns to 0 once no peeps are left, and it only retweens when the target
          // changes.
          foreach( Peep p in peeps )
            idealPeep += p.size;
          if( idealPeep > 0 )
            idealPeep += extraHeight;
          idealPeep = Mathf.Min( idealPeep, maxExtension );
        }

        if( !Mathf.Approximately( idealPeep, lastPeepDist ) )
        {
          lastPeepDist = idealPeep;
          SetHistoryExtension( idealPeep );
        }
      }
    }
    #endregion

    /// <summary>
    /// size is the measured height of one batch of lines, and time is how long that batch stays
    /// once the ramp-up is over.
    /// </summary>
    protected struct Peep
    {
      public float size;
      public float time;
    }
  }
}
