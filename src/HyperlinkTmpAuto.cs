/*
 * Opens the ID of a clicked TextMeshPro link tag as a URL. Awake picks the camera used for hit
 * testing, which is null for screen-space overlay canvases and the canvas world camera otherwise.
 * OnPointerClick passes that camera and the mouse position to TMP to find the link under the
 * pointer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class HyperlinkTmpAuto : MonoBehaviour, IPointerClickHandler
{
	public TMP_Text text;
    private Camera m_Camera = null;

    private void Awake()
    {
        Canvas c = gameObject.GetComponentInParent<Canvas>();
        if (c.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            m_Camera = null;
        }
        else
        {
            m_Camera = c.worldCamera;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (text == null)
        {
            Debug.LogError("No TMP_Text specified for hyperlinks", gameObject);
            return;
        }


        // Hit testing uses Input.mousePosition, not eventData.position, and an index of -1 means
        // no link was hit.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, m_Camera);
        if (linkIndex >= 0 && linkIndex < text.textInfo.linkInfo.Length)
        {
            TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];

            string link = linkInfo.GetLinkID();
            Application.OpenURL(link);
        }
    }
}
