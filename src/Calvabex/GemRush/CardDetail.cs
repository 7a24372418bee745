/*
 * Fills a card detail panel from a Card and a viewing Player. Set uses the card's gems, or the
 * game state's transmogrified gems when this card is the transmogrified one, and from that choice
 * sets the background, the card gem images, one info box per gem and the skill box. SetUpCard and
 * PutGemsInSlots only draw the card's own gems, so on the transmogrified path the card images are
 * hidden and only the info boxes list the new gems. Cycle moves through Cards.deck by calling Set
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Calvabex.GemRush
{
  public class CardDetail : HideGroup
  {
    public GemInfoBox[] boxes;
    public UnityEngine.UI.Image cardBackground;
    public UnityEngine.UI.Image singleGem;
    public UnityEngine.UI.Image[] doubleGem;
    public UnityEngine.Sprite transmogrifiedDiamond;
    public UnityEngine.Sprite transmogrifiedEchoglass;
    public GameObject skillBox;
    public Image skillImage;
    public bool reverseGems;
    public TMP_Text cardNumber;
    public Card DisplayedCard { get; private set; }
    public Player ViewpointPlayer { get; private set; }

    public void Set( Card card, Player viewPlayer, bool reverseGems = false )
    {
      // This is stored on the field before SetUpCard runs because PutGemsInSlots reads the field
      // rather than taking a parameter.
      this.reverseGems = reverseGems;

      DisplayedCard = card;
      ViewpointPlayer = viewPlayer;

      Gem[] gems = card.gems;
      bool transmogrified = false;
      if( card != null && GameView.one != null && GameView.one.gameState != null &&
          GameView.one.gameState.transmogrifiedCard == card )
      {
        transmogrified = true;
        gems = GameView.one.gameState.TransmogrifiedGems.ToArray();
        if( gems.Length > 0 )
        {
          switch( gems[0] )
          {
            case Gem.Diamond:
              cardBackground.sprite = transmogrifiedDiamond;
              break;
            case Gem.Echoglass:
              cardBackground.sprite = transmogrifiedEchoglass;
              break;
            default:
              Debug.LogWarning( "Unrecognized transmogrified case: " + gems[0] );
              // If the first gem is neither Diamond nor Echoglass, the regular path runs instead.
              // The background is picked by the transmogrified gem count, SetUpCard draws the
              // card's own gems, and the info boxes still list the transmogrified ones.
              transmogrified = false;
              break;
          }
        }
      }

      if( transmogrified )
      {
        HideCardGems();
      }
      else
      {
        cardBackground.sprite = GemCatalog.CardBackground( gems.Length );
        SetUpCard();
      }

      for( int i = 0; i < boxes.Length; i++ )
      {
        if( i < gems.Length )
        {
          // With reverseGems the boxes count from the end: for gems {A, B}, box 0 shows B and box
          // 1 shows A. Boxes past the gem count are switched off.
          Gem gem = reverseGems ? gems[gems.Length - i - 1] : gems[i];
          boxes[i].box.SetActive( true );
          boxes[i].gem.SetGem( gem, Skill.None );
          boxes[i].title.text = gem.Name();
          boxes[i].description.text = gem.Description();
        }
        else
          boxes[i].box.SetActive( false );
      }

      if( skillBox != null )
      {
        if( ViewpointPlayer == null )
          skillBox.SetActive( false );
        else
        {
          if( skillImage != null )
            skillImage.sprite = SkillCatalog.SkillSprite( ViewpointPlayer.skill );
          // For Specialization, Duplication and Permeation the player's colorGem must be among the
          // gems shown, and that includes transmogrified ones.
          switch( ViewpointPlayer.skill )
          {
            case Skill.Evocation:
              skillBox.SetActive( true );
              break;
            case Skill.Specialization:
            case Skill.Duplication:
            case Skill.Permeation:
              skillBox.SetActive( gems.Contains( ViewpointPlayer.colorGem ) );
              break;
            case Skill.Harmonization:
            case Skill.Purification:
              skillBox.SetActive( transmogrified );
              break;
            default:
              skillBox.SetActive( false );
              break;
          }
        }
      }
      if( cardNumber != null )
        cardNumber.text = card.id.ToString();
    }

    void SetUpCard()
    {
      HideCardGems();
      if( DisplayedCard == null )
        return;
      PutGemsInSlots( DisplayedCard.gems );
    }

    void HideCardGems()
    {
      foreach( Image g in AllGems )
        g.gameObject.SetActive( false );
    }

    /// <summary>
    /// Maps a gem count to the slot images for that layout: none, the single slot, or the double
    /// pair. Any other count logs a warning and returns null.
    /// </summary>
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

    void PutGemsInSlots( Gem[] gems )
    {
      int i = 0;
      foreach( Image image in GemSlots( gems.Length ) )
      {
        if( i >= gems.Length )
          break;
        Gem gem = reverseGems ? gems[gems.Length - i - 1] : gems[i];
        image.sprite = GemCatalog.CardSprite( gem, gems.Length );
        image.gameObject.SetActive( true );
        i++;
      }
    }

    public void ShowSkillDetail()
    {
      if( GameView.one == null || ViewpointPlayer == null )
        return;
      GameView.one.ShowSkillDetail( ViewpointPlayer.skill );
    }

    /// <summary>
    /// Finds the next card by index in Cards.deck, starting from the shown card's id. Adding Count
    /// keeps a negative offset in range: id 0, offset -1 and 40 cards give 39. reverseGems goes
    /// back to false because Set is given no value for it.
    /// </summary>
    public void Cycle( int offset = 1 )
    {
      Set( Cards.deck[( DisplayedCard.id + offset + Cards.deck.Count ) % Cards.deck.Count], ViewpointPlayer );
    }

    /// <summary>
    /// Serializable so that Unity can show and save an array of these in the inspector.
    /// </summary>
    [System.Serializable]
    public struct GemInfoBox
    {
      public GameObject box;
      public GemView gem;
      public TextMeshProUGUI title;
      public TextMeshProUGUI description;
    }
  }
}
