/*
 * Lists the user's notification receivers as editable rows and sends the edits back to the server.
 * Showing the panel clears the list and asks NetworkManager for receivers. Its callback,
 * ShowReceivers, clones one hidden template row per receiver and switches the fetching,
 * unavailable and empty indicators. Save walks the same rows, deleting those marked to forget and
 * modifying only the changed ones. It then hides the panel without waiting for replies, and
 * failures surface later through OnRequestFailed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
	public class NotificationConfig : HideGroup
	{
		public NotificationDevice deviceTemplate;
		public Transform listArea;
		public GameObject fetchingData;
		public GameObject dataUnavailable;
		public GameObject noDevices;
		public Color currentDeviceColor = Color.blue;
		public ErrorMessage errorMessage;

		public string dateFormat = "d";

		/// <summary>
		/// Holds the rows built by ShowReceivers. Save reads only this list, so it must stay in
		/// step with the children of listArea.
		/// </summary>
		List<NotificationDevice> listedDevices = new List<NotificationDevice>();

		protected void Awake()
		{
			// The template stays inactive inside listArea and is cloned for each row. ClearList
			// skips it, so it is never destroyed.
			deviceTemplate.gameObject.SetActive( false );
			ClearList();
		}

		protected override void _Show( float time, LeanTweenType ease )
		{
			base._Show( time, ease );
			GetReceivers();
		}

		public void ClearList()
		{
			listedDevices.Clear();
			foreach( Transform child in listArea )
			{
				if( child.gameObject != deviceTemplate.gameObject )
					Destroy( child.gameObject );
			}
		}

		public void GetReceivers()
		{
			ClearList();
			if( fetchingData != null )
				fetchingData.SetActive( true );
			if( dataUnavailable != null )
				dataUnavailable.SetActive( false );
			if( noDevices != null )
				noDevices.SetActive( false );

			NetworkManager.one.GetReceivers( ShowReceivers );
		}

		public void ShowReceivers( List<Receiver> receivers )
		{
			// Clearing again drops the rows from an earlier response, so a repeated callback does
			// not duplicate rows.
			ClearList();
			if( fetchingData != null )
				fetchingData.SetActive( false );
			// A null list means the fetch failed, while an empty list means no devices. At most
			// one of these two indicators ends up visible.
			if( dataUnavailable != null )
				dataUnavailable.SetActive( receivers == null );
			if( noDevices != null )
				noDevices.SetActive( receivers != null && receivers.Count == 0 );

			if( receivers != null )
			{
				foreach( Receiver receiver in receivers )
				{
					NotificationDevice newDevice = Instantiate( deviceTemplate, listArea );
					newDevice.ShowReceiver( receiver, dateFormat );
					newDevice.gameObject.SetActive( true );
					listedDevices.Add( newDevice );

					bool thisDevice = false;
					// Only the row whose Firebase address equals this device's FCM token is
					// colored. Until a token arrives, no row matches.
					if( !String.IsNullOrEmpty( FirebaseManager.token ) )
					{
						if( receiver.style == Receiver.Style.Firebase && receiver.address == FirebaseManager.token )
						{
							thisDevice = true;
						}
					}
					
					if( thisDevice )
						newDevice.deviceName.textComponent.color = currentDeviceColor;
				}
			}
		}

		public void Save()
		{
			NetworkManager netMgr = NetworkManager.one;
			if( netMgr == null )
			{
				errorMessage.ShowMessage( "Unable to locate network manager" );
				return;
			}

			foreach( NotificationDevice device in listedDevices )
			{
				if( device.forget.isOn )
				{
					netMgr.DeleteReceiver( device.receiver.id, null, OnRequestFailed );
				}
				else
				{
					if( device.DataChanged() )
						netMgr.ModifyReceiver( device.GenerateConfig(), null, OnRequestFailed );
				}
			}

			Hide();
		}

		public void Cancel()
		{
			Hide();
		}
		
		/// <summary>
		/// A null response is treated as a communication failure. Otherwise the server's own
		/// message is shown.
		/// </summary>
		void OnRequestFailed( Response response )
		{
			if( response == null )
			{
				errorMessage.ShowMessage( "Problem communicating with server" );
				return;
			}

			errorMessage.ShowMessage( response.message );
		}
	}
}
