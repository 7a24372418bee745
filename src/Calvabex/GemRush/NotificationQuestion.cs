/*
 * Asks the user whether this device should get notifications, prefilling a nickname. Ask stores
 * the creation request and shows the panel. Yes or No then fill in flags and nickname and send the
 * request through NetworkManager with null callbacks, so no result is reported here. Ask must run
 * before either answer; otherwise they only log an error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
	public class NotificationQuestion : HideGroup
	{
		public TMP_InputField nicknameInput;
		public string[] randomNickSuffixes;
		public bool useRandomSuffixes = true;

		ReceiverCreationRequest req;

		public void Ask( Receiver.Style style, string address )
		{
			// The request is stored only through the overload below.
			ReceiverCreationRequest request = new ReceiverCreationRequest();
			request.style = style;
			request.address = address;

			Ask( request );
		}

		public void Ask( ReceiverCreationRequest request )
		{
			req = request;
			nicknameInput.text = GenerateDeviceNickname();
			Show();
		}

		public void Yes()
		{
			if( req != null )
			{
				req.flags = Receiver.Flags.None;
				req.nickname = nicknameInput.text;

				NetworkManager.one.AddReceiver( req, null, null );
			}
			else
			{
				Debug.LogError( "No valid receiver creation request" );
			}

			Hide();
		}

		public void No()
		{
			if( req != null )
			{
				// Declining still registers the device, but with BlockAll instead of no flags.
				req.flags = Receiver.Flags.BlockAll;
				req.nickname = nicknameInput.text;

				NetworkManager.one.AddReceiver( req, null, null );
			}
			else
			{
				Debug.LogError( "No valid receiver creation request" );
			}

			Hide();
		}

		public string GenerateDeviceNickname()
		{
			string nickBase = SystemInfo.deviceName;
			// Falls back to a fixed base name when Unity reports no device name. With suffixes
			// enabled, the result is the base, a space and one randomly picked suffix.
			if( String.IsNullOrEmpty( nickBase ) || nickBase == "<unknown>" )
				nickBase = "Android";
			if( useRandomSuffixes && randomNickSuffixes != null && randomNickSuffixes.Length > 0 )
			{
				nickBase += " " + randomNickSuffixes.SelectRandom( 1 )[0];
			}

			return nickBase;
		}
	}
}
