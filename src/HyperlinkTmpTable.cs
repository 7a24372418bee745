/*
 * Resolves clicked TextMeshPro link tags to URLs through an inspector table of name and URL pairs,
 * using the same camera choice and hit testing as HyperlinkTmpAuto. When emptyIDAuto is set, a
 * link with an empty ID opens its visible text as the URL instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using TMPro;

public class HyperlinkTmpTable : MonoBehaviour, IPointerClickHandler
{
	/// <summary>
	/// This is serializable so the table can be edited in the inspector, and linkName is compared
	/// with the link tag's ID.
	/// </summary>
	[Serializable]
	public struct LinkData
	{
		public string linkName;
		public string URL;
	}

	public TMP_Text text;
	public List<LinkData> links;
    public bool emptyIDAuto;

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


		int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, m_Camera);
		if (linkIndex >= 0 && linkIndex < text.textInfo.linkInfo.Length)
		{
			TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];

			string link = linkInfo.GetLinkID();
            // When emptyIDAuto is set, a tag with an empty ID opens the link text itself rather
            // than a table entry.
            if (emptyIDAuto && link == string.Empty)
            {
                Application.OpenURL(linkInfo.GetLinkText());
            }
            else
            {
                // The first entry with a matching name wins, and an ID with no entry does nothing.
                int index = links.FindIndex(data => data.linkName == link);
                if (index >= 0)
                    Application.OpenURL(links[index].URL);
            }
		}
	}
}
