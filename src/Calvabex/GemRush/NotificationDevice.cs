/*
 * Binds one receiver record to a row of UI controls and turns the row's edits back into a
 * ReceiverConfig. The notify toggle is the inverse of the BlockTurnNotifications flag: the toggle
 * is on when that bit is clear.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
	public class NotificationDevice : MonoBehaviour
	{
		public Toggle notify;
		public TMP_InputField deviceName;
		public TMP_Text date;
		public Toggle forget;

		public Receiver receiver;

		public void ShowReceiver( Receiver rec, string dateFormat = "d" )
		{
			receiver = rec;
		
			if( notify != null )
				notify.isOn = ((rec.flags & Receiver.Flags.BlockTurnNotifications) == 0);
			if( deviceName != null )
				deviceName.text = rec.nickname;
			if( date != null )
				date.text = rec.createdTime.ToString( dateFormat );
			if( forget != null )
				forget.isOn = false;

			gameObject.name = rec.nickname;
		}

		public bool DataChanged()
		{
			// The toggle counts as changed once it equals the blocked state instead of its
			// inverse. For example, if the flag is set and the toggle is turned on, the row is
			// changed.
			return (deviceName.text != receiver.nickname) || (notify.isOn == ((receiver.flags & Receiver.Flags.BlockTurnNotifications) != 0));
		}

		public ReceiverConfig GenerateConfig()
		{
			ReceiverConfig config = new ReceiverConfig();
			
			config.id = receiver.id;
			config.nickname = deviceName.text;
			// Starts from the stored flags so that every bit other than BlockTurnNotifications is
			// kept as it was.
			config.flags = receiver.flags;
			if( notify.isOn )
				config.flags &= ~Receiver.Flags.BlockTurnNotifications;
			else
				config.flags |= Receiver.Flags.BlockTurnNotifications;

			return config;
		}
	}
}
