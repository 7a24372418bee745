/*
 * Lists the discarded and burned cards as CardView clones in two grids. It also counts each gem
 * kind as discarded, burned or elsewhere. A redraw clears the grids, refills them from the game
 * state's piles and recounts, and the burned section shows only in Crisis mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Calvabex.GemRush
{
  public class DiscardView : HideGroup
  {
    public Transform discardGrid;
    public Transform burntGrid;
    public GameObject burntTitle;
    public CardView cardTemplate;
    public RectTransform contentRect;
    public TMP_Text[] discardedGemCounts;
    public TMP_Text[] burntGemCounts;
    public TMP_Text[] elsewhereGemCounts;
    public Hideable burntCountRow;

    protected bool initialized = false;
    protected GemGroup allGemsGroup;

    /// <summary>
    /// Totals every gem on every deck card once, on the first redraw. That total is the base the
    /// elsewhere counts subtract from.
    /// </summary>
    protected void Init()
    {
      if( initialized )
        return;

      allGemsGroup = new GemGroup();
      foreach( Card c in Cards.deck )
        allGemsGroup.AddRange( c.gems );

      initialized = true;
    }

    protected override void _Show( float time, LeanTweenType ease )
    {
      base._Show( time, ease );
      contentRect.anchoredPosition = Vector2.zero;
    }

    public void RedrawFromGameView( GameView gv )
    {
      Init();
      Clear();

      if( gv == null )
        gv = GameView.one;
      if( gv == null )
        return;
      GameState gs = gv.gameState;
      if( gs == null )
        return;

      AddCards( discardGrid, gs.gemDiscard );
      AddCards( burntGrid, gs.gemBurned );
      burntTitle.SetActive( gs.mode == GameMode.Crisis );
      CountUpGems( gs );
    }

    protected void CountUpGems( GameState gs )
    {
      GemGroup discard = new GemGroup();
      foreach( Card c in gs.gemDiscard )
        discard.AddRange( c.gems );
      GemGroup burnt = new GemGroup();
      foreach( Card c in gs.gemBurned )
        burnt.AddRange( c.gems );

      for( int i = 0; i < Gems.AllCount; i++ )
      {
        discardedGemCounts[i].text = discard[(Gem)i].ToString();
        burntGemCounts[i].text = burnt[(Gem)i].ToString();
        // Elsewhere is the deck total minus both piles: 12 in the deck, 3 discarded and 1 burned
        // leave 8. Each count array needs at least Gems.AllCount entries.
        elsewhereGemCounts[i].text = ( allGemsGroup[(Gem)i] - discard[(Gem)i] - burnt[(Gem)i] ).ToString();
      }

      if( burntCountRow != null )
        burntCountRow.SetVisible( gs.mode == GameMode.Crisis );
    }

    protected void AddCards( Transform container, CardPile cardsToAdd )
    {
      // Runs from the last pile entry to the first, so the last card becomes the grid's first
      // child. Each clone is switched on so that an inactive template still gives visible cards.
      for( int i = cardsToAdd.Count - 1; i >= 0; i-- )
      {
        CardView c = Instantiate( cardTemplate, container, false );
        c.gameObject.SetActive( true );
        c.DisplayInstant( cardsToAdd[i] );
      }
    }

    public void Clear()
    {
      foreach( Transform t in discardGrid )
        Destroy( t.gameObject );
      foreach( Transform t in burntGrid )
        Destroy( t.gameObject );
    }
  }
}
