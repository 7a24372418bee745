/*
 * Shows one card, face down or face up, with its gem icons and its overlays. A flip shrinks
 * viewableArea to zero width, swaps the side and the gems, then grows it back. DisplayInstant does
 * the same with no animation and is used wherever a coroutine can't run. DisplayGems draws the
 * card's gems plus an extra-gem or Duplication icon for the owning player. It is blocked while
 * transmogrified, when SetTransmogrified has drawn the game state's gems instead. The lock and
 * warp overlays fade through their CanvasGroup alpha.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Random = UnityEngine.Random;
namespace Calvabex.GemRush
{
  public class CardView : MonoBehaviour
  {
    public static CardView template;          // The first one created becomes our prefab

    // Public fields
    public RectTransform viewableArea;
    public RectTransform back;
    public RectTransform front;
    public Image singleGem;
    public Image[] doubleGem;
    public Image singleExtra;
    public Image doubleExtra;
    public Card card { get; private set; }
    public Player owningPlayer { get; private set; }
    public bool showingFront { get; private set; }
    public CanvasGroup overlayLocked;
    public CanvasGroup overlayWarp;
    // Private fields
    bool transmogrified = false;
    public bool IsLocked { get; protected set; }
    public bool IsWarped { get; protected set; }

    // Constants
    public float flipTime = 0.4f;
    public float overlayFadeTime = 0.2f;

    // MonoBehaviour methods
    public CardView()
    {
      if( template == null )
        template = this;
    }

    private void Awake()
    {
      // Card is still null and showingFront is false at this point, so this clears the gem images
      // and shows the back.
      DisplayInstant();
    }

    private void OnEnable()
    {
      // A flip cut short when the card was switched off left the area shrunk, so the flip's
      // result is shown at once instead.
      if( viewableArea.localScale.x != 1 )
        DisplayInstant();
    }

    // Public model-centric methods
    public void FlipTo( bool showFront )
    {
      FlipTo( flipTime, card, showFront );
    }

    public void FlipTo( Card c, bool showFront = true )
    {
      FlipTo( flipTime, c, showFront );
    }

    public void FlipTo( float duration, Card c, bool showFront = true )
    {
      // Asking for the card and side already set does nothing. This also covers a repeated call
      // during a running flip, since AnimateFlipTo sets both at its start.
      if( card == c && showingFront == showFront )
        return;
      // Coroutines can't start on an inactive object, so an inactive card jumps straight to the
      // end state.
      if( gameObject.activeInHierarchy )
        StartCoroutine( AnimateFlipTo( duration, c, showFront ) );
      else
        DisplayInstant( c, showFront );
    }

    IEnumerator AnimateFlipTo( float duration, Card c, bool showFront )
    {
      // Each half takes half the duration, which is 0.2 s with the default 0.4 s flipTime. The new
      // gems and side are swapped in while the area is at zero width.
      LeanTween.scaleX( viewableArea.gameObject, 0.0f, 0.5f * duration );
      card = c;
      showingFront = showFront;
      yield return new WaitForSeconds( 0.5f * duration );
      DisplayGems();
      ShowActiveSide();
      LeanTween.scaleX( viewableArea.gameObject, 1.0f, 0.5f * duration );
    }

    public void DisplayInstant( bool front )
    {
      DisplayInstant( card, front );
    }

    public void DisplayInstant( Card c, bool front = true )
    {
      card = c;
      showingFront = front;
      DisplayInstant();
    }

    public void DisplayInstantBack( )
    {
      showingFront = false;
      DisplayInstant();
    }

    public void DisplayInstant()
    {
      DisplayGems();
      // Resets both sides and the flipped area to full scale in case an animated flip was cut
      // short at zero width.
      back.localScale = Vector3.one;
      front.localScale = Vector3.one;
      // Cancelling the scale tween stops a flip that is still running from changing the area after
      // it has been set to full size.
      LeanTween.cancel( viewableArea.gameObject );
      viewableArea.localScale = Vector3.one;
      ShowActiveSide();
    }

    void DisplayGems()
    {
      // Don't redisplay if we're transmogrified
      if( transmogrified )
        return;

      ClearGems();
      if( card == null )
        return;

      PutGemsInSlots( card.gems, GemSlots( card.gems.Length ) );

      // Show extra gem
      Gem? extraGem = card.ExtraGemForPlayer( owningPlayer );
      if( extraGem != null )
      {
        Image extraImage = ( card.gems.Length == 1 ) ? singleExtra : doubleExtra;
        extraImage.enabled = true;
        extraImage.sprite = GemCatalog.CardExtraGem( extraGem.Value );
      }
      // Duplication Skill icon
      else if( owningPlayer != null && owningPlayer.HasSkill( Skill.Duplication ) &&
          card.gems.Contains( owningPlayer.colorGem ) )
      {
        Image extraImage = ( card.gems.Length == 1 ) ? singleExtra : doubleExtra;
        extraImage.enabled = true;
        extraImage.sprite = GemCatalog.one.cardDuplicationIcon;
      }
    }

    void ClearGems()
    {
      foreach( Image g in AllGems )
        g.gameObject.SetActive( false );
      singleExtra.enabled = false;
      doubleExtra.enabled = false;
    }

    IEnumerable<Image> GemSlots( int gemCount )
    {
      switch( gemCount )
      {
        case 0:
          return new Image[]{};
        case 1:
          return singleGem.Yield();
        case 2:
          return doubleGem;
        default:
          Debug.LogWarning( "Unsupported gem count: " + gemCount, this.gameObject );
          return null;
      }
    }

    IEnumerable<Image> AllGems
    {
      get {
        yield return singleGem;
        foreach( Image g in doubleGem )
          yield return g;
      }
    }

    void PutGemsInSlots( Gem[] gems, IEnumerable<Image> slots )
    {
      int i = 0;
      foreach( Image image in slots )
      {
        if( i >= gems.Length )
          break;
        image.sprite = GemCatalog.GemSprite( gems[i] );
        image.gameObject.SetActive( true );
        i++;
      }
    }

    void ShowActiveSide()
    {
      back.gameObject.SetActive( !showingFront );
      front.gameObject.SetActive( showingFront );
    }

    // Public methods
    public void SetOwner( Player owner )
    {
      // Redraws only when the owner changes, because the extra-gem and Duplication icons depend on
      // the owner.
      if( owningPlayer != owner )
      {
        owningPlayer = owner;
        DisplayGems();
      }
    }

    public void CheckTransmogrification( GameState gs )
    {
      // A null card never counts as transmogrified, even when the state's transmogrified card is
      // also null.
      bool shouldBeTransmogrified = gs.transmogrifiedCard == card && card != null;
      SetTransmogrified( shouldBeTransmogrified, gs );
    }

    public void HideTransmogrification()
    {
      // A null state is acceptable here because SetTransmogrified reads it only when switching on.
      SetTransmogrified( false, null );
    }

    void SetTransmogrified( bool nowTransmogrified, GameState gs )
    {
      // Acts only on a change, and the flag is set before anything is drawn. When switching on,
      // the state's gems are drawn once, and the flag then stops DisplayGems from replacing them.
      // When switching off, the cleared flag lets DisplayGems redraw the card's own gems.
      if( transmogrified != nowTransmogrified )
      {
        transmogrified = nowTransmogrified;

        Image background = front.GetComponent<Image>();
        if( transmogrified )
        {
          if( background != null )
            background.sprite = GemCatalog.one.cardBackgroundTransmogrified;
          ClearGems();
          Gem[] newGems = gs.TransmogrifiedGems.ToArray();
          PutGemsInSlots( newGems,
              GemSlots( newGems.Length) );
        }
        else
        {
          if( background != null )
            background.sprite = GemCatalog.one.cardBackgroundRegular;
          DisplayGems();
        }
      }
    }

    public void ShowLock( bool locked )
    {
      if( overlayLocked != null )
      {
        IsLocked = locked;
        // Cancelling first stops an earlier fade that is still running from overriding the new
        // target alpha. IsLocked changes only when the overlay exists.
        LeanTween.cancel( overlayLocked.gameObject );
        LeanTween.alphaCanvas( overlayLocked, locked ? 1 : 0 , overlayFadeTime );
      }
    }

    public void ShowWarp( bool warp )
    {
      if( overlayWarp != null )
      {
        IsWarped = warp;
        LeanTween.cancel( overlayWarp.gameObject );
        LeanTween.alphaCanvas( overlayWarp, warp ? 1 : 0 , overlayFadeTime );
      }
    }

    public void HideAllOverlays()
    {
      ShowLock( false );
      ShowWarp( false );
    }

    public void ShowDetail()
    {
      if( card == null )
        return;
      if( !showingFront )
        return;
      float rotZ = transform.localEulerAngles.z;
      // A card rotated between 100 and 260 degrees is roughly upside down, so its detail is shown
      // flipped. For example, 180 gives true and 90 gives false.
      bool flipY = rotZ > 100 && rotZ < 260;
      GameView.one.ShowCardDetail( card, flipY );
    }
  }
}
