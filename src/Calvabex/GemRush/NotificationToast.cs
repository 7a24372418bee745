/*
 * Shows a timed toast and remembers a game ID. Switch loads that game and hides the toast, or does
 * nothing if there is no NetworkManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Calvabex.GemRush
{
	public class NotificationToast : HideGroup
	{
		public float showTime;

		long gameID;

		public void Toast( long gameID )
		{
			this.gameID = gameID;
			ShowAndHide( showTime );
		}

		public void Switch()
		{
			NetworkManager netMgr = NetworkManager.one;
			if( netMgr != null )
			{
				netMgr.FetchAndLoadGame( gameID );
				Hide();
			}
		}
	}
}
