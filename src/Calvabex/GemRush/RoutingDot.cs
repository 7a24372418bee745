/*
 * Shows a route marker as two images: an uncolored sprite tinted by the blend color, and a colored
 * sprite tinted by the gem color times the blend. Each image is hidden when the catalog has no
 * sprite for the route type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
public class RoutingDot : MonoBehaviour {
	public Image uncoloredImage;
	public Image coloredImage;

	public RouteType routeType {get;protected set;}
	public Gem colorGem {get;protected set;}
	
	public void Display(RouteType t, Gem color) {
		Display(t, color, Color.white);
	}
	public void Display(RouteType t, Gem color, Color blend) {
		routeType = t;
		colorGem = color;
		if (uncoloredImage != null) {
			Sprite s = RoutingCatalog.UncoloredMarker(t);
			uncoloredImage.sprite = s;
			uncoloredImage.color = blend;
			uncoloredImage.enabled = (s != null);
		}
		if (coloredImage != null) {
			Sprite s = RoutingCatalog.ColoredMarker(t);
			coloredImage.sprite = s;
			coloredImage.color = GemCatalog.GemColor(color)*blend;
			coloredImage.enabled = (s != null);
		}
	}
}

}
