/*
 * Fills a room tile detail panel from a RoomTile using RoomCatalog sprites and materials. Cycle
 * steps to the next tile in RoomTiles.deck.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Calvabex.GemRush
{
  public class RoomDetail : HideGroup
  {
    public Image feature;
    public Image writing;
    public Image cost;
    public GameObject scroll;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public GameObject costAction;
    public GameObject costMove;
    public GameObject costFree;
    public RoomTile DisplayedTile { get; private set; }

    public void Set( RoomTile tile )
    {
      DisplayedTile = tile;
      feature.sprite = RoomCatalog.FeatureSprite( tile );
      feature.material = RoomCatalog.FeatureMaterial( tile );
      writing.sprite = RoomCatalog.WritingSprite( tile );
      // Images that get no sprite from the catalog are disabled rather than shown blank.
      writing.enabled = writing.sprite != null;
      cost.sprite = RoomCatalog.ScrollSprite( tile );
      cost.enabled = cost.sprite != null;
      title.text = tile.name;
      description.text = Gems.SubSprites( tile.description );

      // With no ability, all cost markers are off. Otherwise only the one matching abilityCost is
      // on.
      if( tile.ability == null )
      {
        costAction.SetActive( false );
        costMove.SetActive( false );
        costFree.SetActive( false );
      }
      else
      {
        costAction.SetActive( tile.abilityCost == ActionCost.Action );
        costMove.SetActive( tile.abilityCost == ActionCost.Move );
        costFree.SetActive( tile.abilityCost == ActionCost.Free );
      }

      if( scroll != null )
        scroll.SetActive( tile.tunnel == Tunnel.None );
    }

    public void Cycle()
    {
      // Uses the tile id plus one as the deck index, so the last tile wraps back to index 0.
      Set( RoomTiles.deck[(DisplayedTile.id + 1) % RoomTiles.deck.Count] );
    }
  }
}
