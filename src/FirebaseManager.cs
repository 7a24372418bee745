using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Messaging;
using TMPro;
using Calvabex.GemRushServer.Transmission;
using Calvabex.GemRush;
using UnityEngine;

public class FirebaseManager : MonoBehaviour
{
	public static FirebaseManager one;
	public static FirebaseApp app;
	public static AppStatus appStatus;
	public static string token;

	public static event Action<string> OnTokenReceived;

	// We have several modes of notification:
	// 1. If our app is closed, we will only receive data messages, which can be processed in the background
	// 2. If a push comes in while our app is in the background, we should display the standard notification.
	// 3. If a push comes in while our app is open, we don't want to display a notification for our current game, but we do want to display the toast.

	public NotificationToast yourTurnToast;
	public TextToast otherTurnToast;

	public TMP_Text debugText;
	public bool useDebugMsg;
	public Hideable debugMsgHideable;
	public TMP_Text debugMsgText;

	public enum AppStatus
	{
		Ready,
		Waiting,
		Error
	}

	/// <summary>
	/// Runs when Unity constructs the component, before Awake, so the static state reads Waiting
	/// until the dependency check finishes.
	/// </summary>
	public FirebaseManager()
	{
		one = this;
		app = null;
		appStatus = AppStatus.Waiting;
	}

	void Awake()
    {
		// The continuation may run off the main thread, so the handlers are only attached once
		// dependencies are available; on any other status no messages or tokens are ever
		// processed. The log's object is read here, as the continuation can't read it.
		GameObject logObject = gameObject;
		FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith
		(
			task =>
			{
				var dependencyStatus = task.Result;
				if( dependencyStatus == DependencyStatus.Available )
				{
					Debug.Log( "Firebase dependencies available" );

					app = FirebaseApp.DefaultInstance;
					appStatus = AppStatus.Ready;

					FirebaseMessaging.TokenReceived += UponTokenReceived;
					FirebaseMessaging.MessageReceived += UponMessageReceived;
				}
				else
				{
					appStatus = AppStatus.Error;
					Debug.LogError( string.Format( "Could not resolve all Firebase dependencies: {0}", dependencyStatus ), logObject );
				}
			}
		);
	}

	void UponTokenReceived( object sender, TokenReceivedEventArgs tokenArgs )
	{
		// Kept static so other screens can compare a stored receiver address against this device's
		// token.
		token = tokenArgs.Token;
		Debug.Log( "Received FCM Registration Token: " + token );

		if( debugText != null )
			debugText.text = "Received FCM Registration Token: " + token;

		// Listeners get every token, including refreshed ones, not just the first.
		if( OnTokenReceived != null )
			OnTokenReceived( token );
	}
	
	void UponMessageReceived( object sender, MessageReceivedEventArgs e )
	{
		if( useDebugMsg && e.Message != null )
		{
			debugMsgHideable.Show();

			debugMsgText.text = "Firebase " + DateTime.Now.ToString("g") + ":\n";

			if( e.Message.Notification != null )
			{
				if( e.Message.Notification.Title != null )
					debugMsgText.text += "Title: " + e.Message.Notification.Title + "\n";
				if( e.Message.Notification.Body != null )
					debugMsgText.text += "Body: " + e.Message.Notification.Body + "\n";
			}

			if( e.Message.Data != null )
			{
				foreach( KeyValuePair<string,string> pair in e.Message.Data )
				{
					debugMsgText.text += pair.Key + ": " + pair.Value + "\n";
				}
			}

			if( !String.IsNullOrEmpty( e.Message.RawData ) )
			{
				debugMsgText.text += "Raw: " + e.Message.RawData;
			}
		}

		if( debugText != null )
		{
			debugText.text = "FCM";
			if( e.Message != null )
			{
				if( e.Message.Data != null )
				{
					string data;
					if( e.Message.Data.TryGetValue( "userID", out data ) )
						debugText.text += " for " + data;
					if( e.Message.Data.TryGetValue( "gameID", out data ) )
						debugText.text += " game " + data;
				}
				if( e.Message.Notification != null )
				{
					debugText.text += ": " + e.Message.Notification.Body;
				}
				if( e.Message.From != null )
				{
					debugText.text += " from " + e.Message.From;
				}
			}
		}
		
		if( e.Message != null )
		{
			// -1 stays in place when a key is missing or its value does not parse as a number, so
			// an unmatched message falls through the checks below.
			long userID = -1;
			long gameID = -1;

			if( e.Message.Data != null )
			{
				string data;
				if( e.Message.Data.TryGetValue( "userID", out data ) )
					Int64.TryParse( data, out userID );
				if( e.Message.Data.TryGetValue( "gameID", out data ) )
					Int64.TryParse( data, out gameID );
			}

			// A message carrying a notification is handled as if the app were open; a data-only
			// message takes the background path.
			if( e.Message.Notification != null )
			{
				string message = e.Message.Notification.Body;

				ProcessForegroundMessage( userID, gameID, message);
			}
			else
			{
				ProcessBackgroundMessage( userID, gameID );
			}
		}
    }

	void ProcessBackgroundMessage( long userID, long gameID )
	{
		NetworkManager netMgr = NetworkManager.one;

		if( netMgr == null )
		{
			Debug.LogError( "Couldn't find Network Manager", gameObject );
			if( debugText != null )
				debugText.text = "(BG) Couldn't find Network Manager";
			return;
		}
		
		// The same game for the same user is already loaded, so it only needs to be brought back
		// into view.
		if( netMgr.currentNetGameID == gameID && netMgr.OurUserID == userID )
		{
			netMgr.ShowGameUI();
			if( debugText != null )
				debugText.text = "noop | " + debugText.text;
		}
		else if( netMgr.OurUserID == userID )
		{
			netMgr.FetchAndLoadGame( gameID );
			if( debugText != null )
				debugText.text = "F&L | " + debugText.text;
		}
		else if( userID >= 0 )
		{
			netMgr.wantFetch = new UserAndGame( userID, gameID );
			if( debugText != null )
				debugText.text = "wantFetch | " + debugText.text;
		}
		
	}

	void ProcessForegroundMessage( long userID, long gameID, string message )
	{
		NetworkManager netMgr = NetworkManager.one;

		if( netMgr == null )
		{
			Debug.LogError( "Couldn't find Network Manager", gameObject );
			if( debugText != null )
				debugText.text = "(FG) Couldn't find Network Manager";
			return;
		}

		if( netMgr.currentNetGameID == gameID && netMgr.OurUserID == userID )
		{
			// We are currently viewing this game; don't toast
			if( GameView.one.HasFocus )
			{
			}
			else
			{
				yourTurnToast.Toast( gameID );
			}
		}
		else if( netMgr.OurUserID == userID )
		{
			// We are in a game that is not this one, offer to switch to it:
			yourTurnToast.Toast( gameID );
		}
		else if( userID >= 0 )
		{
			// This is a turn notice for a different user. They could have logged out, or maybe
			// they just switched users.

			if( netMgr.AttemptingAutoLogin )
			{
				// We don't want a race condition of failing auto-login while fetching games,
				// so just save this ID for later when we can load things properly:
				netMgr.wantFetch = new UserAndGame(userID, gameID);
			}
			else
			{
				otherTurnToast.Toast( message );
			}
		}
	}
}
