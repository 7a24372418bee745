/*
 * Client-side gateway between the game and its web service: it logs in, keeps the session token,
 * manages account settings, notification receivers and achievements, and runs the online game
 * being played. Every call goes through PostJson or GetJson, which start a coroutine, send JSON
 * and hand the reply to ParseServerResponse; that method sends the unwrapped data to the success
 * callback or the whole Response to the failure callback. Game replies go through AcceptNetGame,
 * which records the current game ID and game and pushes them to the lobby, game view and chat box.
 * Update polls for changes with a back-off schedule while a game is loaded, and Now gives a clock
 * aligned to the server's time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Calvabex.GemRushServer.Transmission;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Rewired;
using Calvabex;
using TMPro;

namespace Calvabex.GemRush {
	public class NetworkManager : MonoBehaviour {
		/// <summary>
		/// Set in the constructor, so it holds the most recently constructed instance.
		/// </summary>
		public static NetworkManager one;

		/// <summary>
		/// Stamped onto the requests built in Login, LoginWithSteam and CheckNameAvailability.
		/// </summary>
		public const int apiVer = 1;

		private const string loginBaseURL = "https://game-api.example/api/login";
		private const string apiBaseURL = "https://game-api.example/api/gemrush";

		private const string logoutURL = "https://game-api.example/api/login/logout";
		private const string changeNameURL = "https://game-api.example/api/login/changename";
		private const string changeEmailURL = "https://game-api.example/api/login/changeemail";
		private const string changePasswordURL = "https://game-api.example/api/login/changepassword";
		private const string addPasswordURL = "https://game-api.example/api/login/addpassword";
		private const string resetPasswordURL = "https://game-api.example/api/login/passreset";
		private const string receiversURL = "https://game-api.example/api/login/receivers";
		private const string receiverAddURL = "https://game-api.example/api/login/receivers/add";
		private const string receiverModifyURL = "https://game-api.example/api/login/receivers/modify";
		private const string receiverDeleteURL = "https://game-api.example/api/login/receivers/delete";

		private const string apiListActiveURL = "https://game-api.example/api/gemrush/active";
		private const string apiListArchivedURL = "https://game-api.example/api/gemrush/archived";
		private const string apiListOpenURL = "https://game-api.example/api/gemrush/open";
		private const string apiNewGameURL = "https://game-api.example/api/gemrush/new";
		/// <summary>
		/// The {0} in these templates is filled with a game ID by string.Format; for most of them
		/// the ID comes from currentNetGameID.
		/// </summary>
		private const string apiOpenGameURL = "https://game-api.example/api/gemrush/{0}/open";
		private const string apiCloseGameURL = "https://game-api.example/api/gemrush/{0}/close";
		private const string apiModifyGameURL = "https://game-api.example/api/gemrush/modify";
		private const string apiBeginGameURL = "https://game-api.example/api/gemrush/{0}/start";
		private const string apiJoinGameURL = "https://game-api.example/api/gemrush/{0}/join";
		private const string apiJoinCodeURL = "https://game-api.example/api/gemrush/joincode";
		private const string apiAddBotURL = "https://game-api.example/api/gemrush/{0}/addbot";
		private const string apiKickPlayerURL = "https://game-api.example/api/gemrush/{0}/kick";
		private const string apiChooseColorURL = "https://game-api.example/api/gemrush/{0}/color";
		private const string apiChooseSkillURL = "https://game-api.example/api/gemrush/{0}/skill";
		private const string apiHideGameURL = "https://game-api.example/api/gemrush/{0}/hide";
		private const string apiLeaveGameURL = "https://game-api.example/api/gemrush/{0}/leave";
		private const string apiTimeoutURL = "https://game-api.example/api/gemrush/{0}/timeout";
		private const string apiGetGameURL = "https://game-api.example/api/gemrush/{0}";
		private const string apiUpdateGameURL = "https://game-api.example/api/gemrush/{0}/incr";
		private const string apiSubmitOrderURL = "https://game-api.example/api/gemrush/{0}/move";
		private const string apiChatURL = "https://game-api.example/api/gemrush/{0}/chat";

		/// <summary>
		/// Here {0} takes a user ID rather than a game ID.
		/// </summary>
		private const string apiGetAchURL = "https://game-api.example/api/gemrush/ach/{0}";
		private const string apiAddAchURL = "https://game-api.example/api/gemrush/ach/add";
		private const string apiResetAchURL = "https://game-api.example/api/gemrush/ach/reset";

		private const string apiTimeURL = "https://game-api.example/api/gemrush/time";
		private const string deleteDataURL = "https://game-api.example/api/gemrush/deleteall";
		private const string deleteAccountURL = "https://game-api.example/api/login/delete";

		/// <summary>
		/// Logging switches: they only add Debug.Log output of request bodies or URLs and of
		/// successful replies.
		/// </summary>
		public bool printOutgoingJson = false;
		public bool printSuccessfulResponses = false;

		/// <summary>
		/// AttemptingAutoLogin starts true; Awake clears it when there is no saved password, and
		/// OnLogin clears it once a login reply arrives.
		/// </summary>
		public NetworkManager() {
			one = this;
			AttemptingAutoLogin = true;
		}
		public LoginResult lastLoginResult { get; protected set; }
		/// <summary>
		/// Set when a Steam login is asked for before the auth ticket is ready; Update retries
		/// LoginWithSteam every frame until it can go ahead.
		/// </summary>
		bool wantSteamLogin = false;
		protected SessionToken token { get; set; }
		public LoginRequest lastLoginRequest { get; protected set; }
		public List<Receiver> allReceivers { get; protected set; }
		/// <summary>
		/// Only the token decides this, so a stale token still counts as logged in until UponLogout
		/// clears it.
		/// </summary>
		public bool LoggedIn { get { return token != null; } }
		/// <summary>
		/// Returns 0 when nobody has logged in, so callers that build URLs from it
		/// (GetAchievements) then ask for user 0.
		/// </summary>
		public long OurUserID { get { if (lastLoginResult != null) return lastLoginResult.userID; else return 0; } }
		/// <summary>
		/// OnLogin reads this: if the user who logs in matches its userID, the stored game is
		/// fetched. LoadNetGame clears it.
		/// </summary>
		public UserAndGame wantFetch; //last attempted autologin is stored here in case we need it later
		/// <summary>
		/// ParseServerResponse uses this to refuse an automatic re-login within 10 seconds of the
		/// last attempt starting.
		/// </summary>
		float lastLoginAttemptStartedTime = 0;
		public bool AttemptingAutoLogin { get; protected set; }

		public event Action<LoginResult> OnStartSession;
		public event Action OnLogOut;


		public NetGame netGame { get; protected set; }
		/// <summary>
		/// Index into waitBeforeUpdate, clamped to its last entry. AcceptNetGame raises it on each
		/// empty reply and resets it on a real game, and OnUpdateGameFailed sets it to the maximum.
		/// </summary>
		public int consecutiveNullUpdates = 0;
		/// <summary>
		/// Polling runs only while this is true; LoadNetGame and UpdateGame set it, PauseUpdates
		/// clears it.
		/// </summary>
		bool wantUpdates = false;
		/// <summary>
		/// Set after a chat is sent so the next Update polls at once, without the back-off wait;
		/// UpdateGame clears it again.
		/// </summary>
		bool accelerateUpdates = false;
		public GameView gameView;
		public Lobby lobby;
		public ChatBox chatBox;
		public AchMgrMono achMgrRef;
		/// <summary>
		/// Falls back to the static GameView.one when no view is assigned in the inspector.
		/// </summary>
		GameView gv { get { return gameView ?? GameView.one; } }
		public NotificationQuestion notificationQuestion;
		/// <summary>
		/// Makes sure the Firebase receiver check runs only once per session on receiver replies;
		/// UponLogout resets it.
		/// </summary>
		bool currentReceiverChecked = false;
		public List<Hideable> updateRequiredWarnings = new List<Hideable>();

		/// <summary>
		/// Seconds to wait between polls, chosen by consecutiveNullUpdates. For example, 0 empty
		/// replies gives 0.5 s, 3 gives 1 s, 9 gives 3 s, 14 and beyond give 5 s, and the final
		/// entry, used after a failed update, gives 10 s.
		/// </summary>
		float[] waitBeforeUpdate = new float[] { 0.5f, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 3, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 10 };
		/// <summary>
		/// If a request has been in flight this long without a reply, Update stops waiting and
		/// polls again.
		/// </summary>
		float maxWaitForUpdate = 45;
		/// <summary>
		/// Very negative at start, so the first wait check in Update passes as soon as polling
		/// begins.
		/// </summary>
		float lastUpdateActivityTimestamp = -99999;
		/// <summary>
		/// True when no update request is in flight. UpdateGame, SubmitOrders and
		/// TimeoutCurrentPlayer clear it when they send, and AcceptNetGame and OnUpdateGameFailed
		/// set it when a reply arrives.
		/// </summary>
		bool idlingBetweenUpdates = true;
		/// <summary>
		/// -1 means no game; PlayingNetGame and most game calls check for this.
		/// </summary>
		public long currentNetGameID = -1;
		public List<Hideable> hideWhenAcceptingGame = new List<Hideable>();
		public bool PlayingNetGame { get { return currentNetGameID >= 0; } }
		public string SavedLoginName { get; private set; }
		public string SavedLoginPass { get; private set; }
		/// <summary>
		/// The stored keys are this prefix followed by loginNameKey or loginPassKey.
		/// </summary>
		public string loginSaveKey = "Calvabex.GemRush.Login.";
		string loginNameKey = "Name";
		string loginPassKey = "Pass";

		/// <summary>
		/// refTime and refTimestamp together fix one point in time: a UTC time and the
		/// realtimeSinceStartup reading taken at that moment.
		/// </summary>
		DateTime refTime;
		float refTimestamp;
		public DateTime Now {
			get {
				// Moves forward from the reference point using realtimeSinceStartup. For example,
				// with refTime T and refTimestamp 100, a reading of 130 gives T plus 30 seconds.
				return refTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup - refTimestamp);
			}
		}

		/// <summary>
		/// The reference is first set from the local clock so Now works before the server's time
		/// arrives. The saved login is loaded before the check on SavedLoginPass, and remember is
		/// false because the credentials are already stored.
		/// </summary>
		void Awake() {
			refTime = DateTime.UtcNow;
			refTimestamp = Time.realtimeSinceStartup;
			SyncClock();
			LoadSavedLogin();
			if (SavedLoginPass.Length > 0) {
				Login(LoginRequest.Pass(SavedLoginName, SavedLoginPass), false);
			}
			else {
				AttemptingAutoLogin = false;
			}
			// When Firebase gives a device token, the device is checked against the account's
			// receivers; that check does nothing until the user is logged in and the receivers are
			// loaded.
			FirebaseManager.OnTokenReceived += (_) => { CheckIfDeviceIsReceiver(); };
		}

		/// <summary>
		/// Polling needs a loaded game and wantUpdates. It then polls when no request is in flight
		/// or the one in flight is older than maxWaitForUpdate, and only once the back-off wait has
		/// passed or accelerateUpdates is set.
		/// </summary>
		void Update() {
			if (wantUpdates && currentNetGameID >= 0) {
				if (idlingBetweenUpdates || lastUpdateActivityTimestamp + maxWaitForUpdate < Time.realtimeSinceStartup) {
					float waitTime = waitBeforeUpdate[Mathf.Min(consecutiveNullUpdates, waitBeforeUpdate.Length - 1)];
					if (accelerateUpdates || lastUpdateActivityTimestamp + waitTime < Time.realtimeSinceStartup) {
						UpdateGame(false);
					}
				}
			}
			// Completes a Steam login that was deferred while the ticket was not ready. The retry
			// passes no callbacks, so the callbacks given to the first call get only the "Waiting
			// for Steam" failure.
			if (wantSteamLogin && SteamWatcher.one != null && SteamWatcher.one.authTicketReady) {
				LoginWithSteam();
			}
		}

		void LoadSavedLogin() {
			SavedLoginName = PlayerPrefs.GetString(loginSaveKey + loginNameKey, string.Empty);
			SavedLoginPass = PlayerPrefs.GetString(loginSaveKey + loginPassKey, string.Empty);
		}

		

		/// <summary>
		/// Writes both keys and flushes PlayerPrefs at once, then mirrors the values in the
		/// properties so Awake's auto-login check sees the new state.
		/// </summary>
		void SaveLogin(string name, string pass) {
			PlayerPrefs.SetString(loginSaveKey + loginNameKey, name);
			PlayerPrefs.SetString(loginSaveKey + loginPassKey, pass);
			PlayerPrefs.Save();
			SavedLoginName = name;
			SavedLoginPass = pass;
		}

		/// <summary>
		/// Clears both keys and sets the properties to empty, so the next Awake skips auto-login.
		/// </summary>
		public void EraseSavedLogin() {
			PlayerPrefs.DeleteKey(loginSaveKey + loginNameKey);
			PlayerPrefs.DeleteKey(loginSaveKey + loginPassKey);
			PlayerPrefs.Save();
			SavedLoginName = string.Empty;
			SavedLoginPass = string.Empty;
		}

		/// <summary>
		/// The start time is taken before the request, so the server's time is paired with the
		/// moment the request was sent, not the moment the reply arrived. If parsing fails, the
		/// local reference from Awake stays in use.
		/// </summary>
		public void SyncClock() {
			float syncStartTimestamp = Time.realtimeSinceStartup;
			GetJson<string>(apiTimeURL, (timeStr) => {
				DateTime time;
				// Read as UTC, as Now starts from UtcNow and is compared with the games' UTC times.
				if (DateTime.TryParse(timeStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out time)) {
					refTime = time;
					refTimestamp = syncStartTimestamp;
					Debug.LogFormat("Server time {0}, differs from local time by {1} (from string {2})", refTime, refTime - DateTime.UtcNow, timeStr);
				}
				else {
					Debug.LogError("Couldn't parse server time: " + timeStr);
				}
			});
		}

		/// <summary>
		/// A Steam login erases any saved name and password, so a later start won't auto-login with
		/// them. The success path goes through OnLogin with remember false.
		/// </summary>
		public void LoginWithSteam(Action<LoginResult> callback = null, Action<Response<LoginResult>> failureCallback = null) {
			if (SteamWatcher.one != null && SteamWatcher.one.authTicketReady) {
				lastLoginAttemptStartedTime = Time.realtimeSinceStartup;
				wantSteamLogin = false;
				EraseSavedLogin();
				string ticket = SteamWatcher.one.LoginAuthTicketData();
				string personaName = SteamWatcher.one.PersonaName();
				LoginRequest steamLoginRequest = LoginRequest.Steam(ticket, personaName);
				steamLoginRequest.apiVer = apiVer;
				Action<LoginResult> onSuccess = (LoginResult result) => { OnLogin(result, steamLoginRequest, false, callback); };
				Action<Response<LoginResult>> onFail = (Response<LoginResult> response) => { OnLoginFailed(response, failureCallback); };
				PostJson<LoginResult>(loginBaseURL, steamLoginRequest, onSuccess, onFail);
			}
			else {
				wantSteamLogin = true;
				if (failureCallback != null) failureCallback(Response<LoginResult>.Fail("Waiting for Steam...", RespCode.OfflineError));
			}
		}

		/// <summary>
		/// remember is passed on to OnLogin, which saves the credentials only when both the name
		/// and the password are non-empty.
		/// </summary>
		public void Login(LoginRequest req, bool remember, Action<LoginResult> callback = null, Action<Response<LoginResult>> failureCallback = null) {
			req.apiVer = apiVer;
			lastLoginAttemptStartedTime = Time.realtimeSinceStartup;
			wantSteamLogin = false;
			Action<LoginResult> onSuccess = (LoginResult result) => { OnLogin(result, req, remember, callback); };
			Action<Response<LoginResult>> onFail = (Response<LoginResult> response) => { OnLoginFailed(response, failureCallback); };
			PostJson<LoginResult>(loginBaseURL, req, onSuccess, onFail);
		}

		/// <summary>
		/// Runs for every successful reply, even one with no user. Only a result with a positive
		/// userID starts a session. OnStartSession fires before the achievement profile is loaded,
		/// before any pending game fetch and before the receivers are requested.
		/// </summary>
		void OnLogin(LoginResult result, LoginRequest req, bool remember, Action<LoginResult> callback = null) {
			AttemptingAutoLogin = false;
			if (result != null && result.userID > 0) {
				wantSteamLogin = false;
				lastLoginResult = result;
				token = result.token;
				lastLoginRequest = req;
				if (remember && req.loginname.Length > 0 && req.password.Length > 0) {
					SaveLogin(req.loginname, req.password);
				}
				if (OnStartSession != null)
					OnStartSession(result);

				if (achMgrRef != null && achMgrRef.achMgr != null) {
					// The achievement profile key is "Q" followed by the user ID.
					var profile = new AchProfile("Q" + result.userID, result.userID);
					// The Steam ID is read only when the login types returned include SteamID.
					if ((result.loginTypes & LoginTypes.SteamID) != 0) profile.SteamID = SteamWatcher.one.SteamID();
					achMgrRef.achMgr.LoadProfile(profile);
				}

				if (wantFetch != null && wantFetch.userID == result.userID) {
					FetchAndLoadGame(wantFetch.gameID);
				}

				GetReceivers();
			}
			if (callback != null) callback(result);
		}

		/// <summary>
		/// Used after AddPassword. It refreshes the token and the stored result but does not fire
		/// OnStartSession, save credentials or reload profiles.
		/// </summary>
		void UpdateLogin(LoginResult result, Action<LoginResult> callback = null) {
			if (result != null && result.userID > 0) {
				wantSteamLogin = false;
				lastLoginResult = result;
				token = result.token;
			}
			if (callback != null) callback(result);
		}

		void OnLoginFailed(Response<LoginResult> response, Action<Response<LoginResult>> failureCallback = null) {
			if (failureCallback != null) failureCallback(response);
		}


		/// <summary>
		/// Sends a check-type login request; the result goes straight to the caller and is not
		/// stored, so it does not start a session.
		/// </summary>
		public void CheckNameAvailability(string name, Action<LoginResult> callback = null, Action<Response<LoginResult>> failureCallback = null) {
			AttemptingAutoLogin = false;
			LoginRequest req = LoginRequest.Check(name);
			req.apiVer = apiVer;
			PostJson<LoginResult>(loginBaseURL, req, callback, failureCallback);
		}

		/// <summary>
		/// Local state is cleared only after the server confirms the logout; if the request fails,
		/// the token stays in place.
		/// </summary>
		public void Logout(Action<bool> callback = null, Action<Response<bool>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<bool>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			Action<bool> myCallback = (bool b) => { UponLogout(b, callback); };
			PostJson<bool>(logoutURL, token, myCallback, failureCallback);
		}
		/// <summary>
		/// Public, so the session can also be dropped locally without a server call. Callers'
		/// callback runs before OnLogOut listeners, and both see the state already cleared.
		/// </summary>
		public void UponLogout(bool sessionTerminated, Action<bool> callback = null) {
			lastLoginResult = null;
			token = null;
			allReceivers = null;
			currentReceiverChecked = false;
			if (notificationQuestion != null) notificationQuestion.Hide();
			ForgetNetGame();
			EraseSavedLogin();
			if (achMgrRef != null && achMgrRef.achMgr != null)
				achMgrRef.achMgr.LoadProfile(achMgrRef.achMgr.DefaultProfile);
			if (callback != null) callback(sessionTerminated);
			if (OnLogOut != null) OnLogOut();
		}

		/// <summary>
		/// This and the other account calls below first check for a token; without one they report
		/// "No active session" with OfflineError and send nothing.
		/// </summary>
		public void ChangeScreenname(string newScreenname, Action<string> callback = null, Action<Response<string>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<string>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<string>(changeNameURL, new SessionAnd<string>(token, newScreenname), callback, failureCallback);
		}

		/// <summary>
		/// StrongSessionAnd sends the current password along with the token for changes that need
		/// it.
		/// </summary>
		public void ChangeEmail(string newEmail, string password, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<long>(changeEmailURL, new StrongSessionAnd<string>(token, password, newEmail), callback, failureCallback);
		}

		public void ChangePassword(string newPassword, string currentPassword, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<long>(changePasswordURL, new StrongSessionAnd<string>(token, currentPassword, newPassword), callback, failureCallback);
		}

		/// <summary>
		/// The reply updates the token and stored login result through UpdateLogin, with no full
		/// session restart.
		/// </summary>
		public void AddPassword(string loginname, string password, Action<LoginResult> callback = null, Action<Response<LoginResult>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<LoginResult>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			LoginRequest req = LoginRequest.Pass(loginname, password);
			Action<LoginResult> myCallback = (LoginResult result) => { UpdateLogin(result, callback); };
			PostJson<LoginResult>(addPasswordURL, new SessionAnd<LoginRequest>(token, req), myCallback, failureCallback);
		}

		/// <summary>
		/// Needs no session: only the email is sent.
		/// </summary>
		public void ResetPassword(string email, Action<string> callback = null, Action<Response<string>> failureCallback = null) {
			PostJson<string>(resetPasswordURL, new PassResetRequest(email), callback, failureCallback);
		}

		/// <summary>
		/// Deletes the user's game data on the server, confirmed by password; no local game state
		/// is cleared here.
		/// </summary>
		public void DeleteGames(string password, Action<int> callback = null, Action<Response<int>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<int>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<int>(deleteDataURL, new StrongSession(token, password), callback, failureCallback);
		}

		/// <summary>
		/// Only the server request is made; local logout is left to the caller.
		/// </summary>
		public void DeleteAccount(string password, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<long>(deleteAccountURL, new StrongSession(token, password), callback, failureCallback);
		}

		/// <summary>
		/// The token used is captured so OnGotReceivers can drop replies that arrive after a logout
		/// or re-login.
		/// </summary>
		public void GetReceivers(Action<List<Receiver>> callback = null, Action<Response<List<Receiver>>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<List<Receiver>>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionToken tokenUsed = token;
			Action<List<Receiver>> myCallback = (List<Receiver> result) => { OnGotReceivers(result, tokenUsed, callback); };
			PostJson<List<Receiver>>(receiversURL, token, myCallback, failureCallback);
		}

		void OnGotReceivers(List<Receiver> result, SessionToken tokenUsed, Action<List<Receiver>> callback = null) {
			//Discard this callback result if our current token has been changed
			if (token != tokenUsed) return;
			// The list may be null; each receiver's string fields are turned into dates before the
			// Firebase check and the callback use them.
			allReceivers = result;
			if (allReceivers != null) foreach (Receiver rec in allReceivers) rec.CopyStringsToDates();
			if (!currentReceiverChecked) CheckIfDeviceIsReceiver();
			if (callback != null) callback(result);
		}

		/// <summary>
		/// All four conditions must hold, otherwise nothing happens and the check is tried again on
		/// the next receiver reply or Firebase token. The question is asked only when no Firebase
		/// receiver has this device's token.
		/// </summary>
		public void CheckIfDeviceIsReceiver() {
			if (LoggedIn && allReceivers != null && notificationQuestion != null && !string.IsNullOrEmpty(FirebaseManager.token)) {
				var match = allReceivers.Find(rec => rec.style == Receiver.Style.Firebase && rec.address == FirebaseManager.token);
				if (match == null) {
					notificationQuestion.Ask(Receiver.Style.Firebase, FirebaseManager.token);
				}
				// Marked as checked whether or not a match was found, so the question is not
				// repeated this session.
				currentReceiverChecked = true;
			}
		}

		/// <summary>
		/// The three receiver edits below pass the server's long reply straight through and do not
		/// refresh allReceivers; call GetReceivers to see the change.
		/// </summary>
		public void AddReceiver(ReceiverCreationRequest req, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionAnd<ReceiverCreationRequest> reqAndToken = new SessionAnd<ReceiverCreationRequest>(token, req);
			PostJson<long>(receiverAddURL, reqAndToken, callback, failureCallback);
		}

		public void ModifyReceiver(ReceiverConfig config, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionAnd<ReceiverConfig> reqAndToken = new SessionAnd<ReceiverConfig>(token, config);
			PostJson<long>(receiverModifyURL, reqAndToken, callback, failureCallback);
		}

		public void DeleteReceiver(long receiverID, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionAnd<long> reqAndToken = new SessionAnd<long>(token, receiverID);
			PostJson<long>(receiverDeleteURL, reqAndToken, callback, failureCallback);
		}

		public enum GameCategory { Active, Archived, Joinable }
		/// <summary>
		/// The same token-and-pagination body goes to one of three list endpoints; a category
		/// outside the enum throws rather than reporting a failure.
		/// </summary>
		public void FetchGames(GameCategory cat, Pagination pag, Action<PageOfNetGame> callback = null, Action<Response<PageOfNetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<PageOfNetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionAnd<Pagination> reqAndToken = new SessionAnd<Pagination>(token, pag);
			switch (cat) {
				case GameCategory.Active:
					PostJson(apiListActiveURL, reqAndToken, callback, failureCallback);
					break;
				case GameCategory.Archived:
					PostJson(apiListArchivedURL, reqAndToken, callback, failureCallback);
					break;
				case GameCategory.Joinable:
					PostJson(apiListOpenURL, reqAndToken, callback, failureCallback);
					break;
				default:
					throw new Exception("Unrecognized game category: " + cat);
			}
		}

		/// <summary>
		/// After this, PlayingNetGame is false and Update stops polling, because currentNetGameID
		/// is negative.
		/// </summary>
		public void ForgetNetGame() {
			currentNetGameID = -1;
			netGame = null;
			chatBox.Hide();
		}

		/// <summary>
		/// The previous game is forgotten before the request, so its polling stops even if creation
		/// fails.
		/// </summary>
		public void CreateGame(Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			ForgetNetGame();
			Action<NetGame> myCallback = (NetGame game) => { OnCreateGame(game, callback); };
			PostJson<NetGame>(apiNewGameURL, token, myCallback, failureCallback);
		}

		/// <summary>
		/// The ID is set before LoadNetGame, so AcceptNetGame sees no ID change for the new game.
		/// </summary>
		void OnCreateGame(NetGame game, Action<NetGame> callback = null) {
			currentNetGameID = game.gameID;
			LoadNetGame(game, callback);
		}

		/// <summary>
		/// Starting uses LoadNetGame, so the reply is applied even if its ID differs, and
		/// suggestReplay is passed as true to the game view.
		/// </summary>
		public void BeginGame(Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiBeginGameURL, currentNetGameID);
			Action<NetGame> myCallback = (NetGame game) => {
				LoadNetGame(game, callback);
			};
			PostJson<NetGame>(url, token, myCallback, failureCallback);
		}

		/// <summary>
		/// Uses AcceptNetGame without overwrite: the reply is applied only if its gameID matches
		/// currentNetGameID.
		/// </summary>
		public void ModifyGame(NetGameSettings newSettings, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			SessionAnd<NetGameSettings> reqAndToken = new SessionAnd<NetGameSettings>(token, newSettings);
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(apiModifyGameURL, reqAndToken, myCallback, failureCallback);
		}

		/// <summary>
		/// Picks the open or close endpoint, then fills in the current game ID.
		/// </summary>
		public void SetGameOpen(bool open, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = open ? apiOpenGameURL : apiCloseGameURL;
			url = string.Format(url, currentNetGameID);
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(url, token, myCallback, failureCallback);
		}

		/// <summary>
		/// Joining loads the returned game in place of any current one.
		/// </summary>
		public void JoinGame(long gameID, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiJoinGameURL, gameID);
			Action<NetGame> myCallback = (NetGame game) => {
				LoadNetGame(game, callback);
			};
			PostJson<NetGame>(url, token, myCallback, failureCallback);
		}
		/// <summary>
		/// The game is found by lobby code, so no game ID is needed beforehand.
		/// </summary>
		public void JoinByCode(string lobbyCode, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			Action<NetGame> myCallback = (NetGame game) => {
				LoadNetGame(game, callback);
			};
			PostJson<NetGame>(apiJoinCodeURL, new SessionAnd<string>(token, lobbyCode), myCallback, failureCallback);
		}

		/// <summary>
		/// Lobby edits like this one, kicking, colour and skill all need a current game and apply
		/// the returned game only if it is still the current one.
		/// </summary>
		public void AddBot(long botTypeID, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiAddBotURL, currentNetGameID);
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(url, new SessionAnd<long>(token, botTypeID), myCallback, failureCallback);
		}

		public void KickPlayer(long playerID, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiKickPlayerURL, currentNetGameID);
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(url, new SessionAnd<long>(token, playerID), myCallback, failureCallback);
		}

		public void ChooseColor(long playerID, int colorNum, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiChooseColorURL, currentNetGameID);
			SessionAnd<ColorRequest> reqAndToken = new SessionAnd<ColorRequest>(token, new ColorRequest(playerID, colorNum));
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(url, reqAndToken, myCallback, failureCallback);
		}

		public void ChooseSkill(long playerID, Skill desiredSkill, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<NetGame>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<NetGame>.Fail("No active game", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiChooseSkillURL, currentNetGameID);
			SessionAnd<SkillRequest> reqAndToken = new SessionAnd<SkillRequest>(token, new SkillRequest(playerID, desiredSkill));
			Action<NetGame> myCallback = (NetGame game) => {
				AcceptNetGame(game, callback);
			};
			PostJson<NetGame>(url, reqAndToken, myCallback, failureCallback);
		}

		/// <summary>
		/// Hiding and leaving return a long and leave local game state as it is.
		/// </summary>
		public void HideGame(long gameID, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiHideGameURL, gameID);
			PostJson<long>(url, token, callback, failureCallback);
		}

		public void LeaveGame(long gameID, Action<long> callback = null, Action<Response<long>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<long>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			string url = string.Format(apiLeaveGameURL, gameID);
			PostJson<long>(url, token, callback, failureCallback);
		}
		/// <summary>
		/// Sends the leave request with no callbacks and does not forget the game locally.
		/// </summary>
		public void LeaveCurrentGame() {
			if (currentNetGameID < 0) {
				Debug.LogError("No active game", gameObject);
				return;
			}
			LeaveGame(currentNetGameID);
		}

		/// <summary>
		/// A plain GET with no session token; LoadNetGame then replaces the current game with the
		/// result.
		/// </summary>
		public void FetchAndLoadGame(long desiredGameID, Action<NetGame> callback = null, Action<Response<NetGame>> failureCallback = null) {
			string url = string.Format(apiGetGameURL, desiredGameID);
			Action<NetGame> myCallback = (NetGame game) => {
				LoadNetGame(game, callback);
			};
			GetJson<NetGame>(url, myCallback, failureCallback);
		}

		/// <summary>
		/// Only clears the flag; the next UpdateGame, LoadNetGame or chat-driven poll turns polling
		/// back on.
		/// </summary>
		public void PauseUpdates() {
			wantUpdates = false;
		}

		/// <summary>
		/// Throws when there is no game, rather than reporting a failure. When the cached game
		/// matches the current ID, it sends an incremental request with the cached modified time;
		/// otherwise, or when forced, it fetches the full game.
		/// </summary>
		public void UpdateGame(bool forceRefresh = false) {
			if (currentNetGameID < 0) throw new Exception("No net game ID");
			idlingBetweenUpdates = false;
			accelerateUpdates = false;
			lastUpdateActivityTimestamp = Time.realtimeSinceStartup;
			wantUpdates = true;
			if (!forceRefresh && netGame != null && netGame.gameID == currentNetGameID) {
				string url = string.Format(apiUpdateGameURL, currentNetGameID);
				PostJson<NetGame>(url, new UpdateRequest(netGame.modifiedTimeStr), OnUpdateGame, OnUpdateGameFailed);
			}
			else {
				string url = string.Format(apiGetGameURL, currentNetGameID);
				GetJson<NetGame>(url, OnUpdateGame, OnUpdateGameFailed);
			}
		}

		void OnUpdateGame(NetGame newNetGame) {
			AcceptNetGame(newNetGame);
		}

		/// <summary>
		/// Sets the counter to the table length, which clamps to the last entry, so the next poll
		/// waits the longest interval. The message appears in whichever of the game view and lobby
		/// is active.
		/// </summary>
		void OnUpdateGameFailed(Response<NetGame> response) {
			lastUpdateActivityTimestamp = Time.realtimeSinceStartup;
			idlingBetweenUpdates = true;
			consecutiveNullUpdates = waitBeforeUpdate.Length;
			string msg = "Error communicating with server";
			if (response != null && response.message != null) msg = response.message;
			if (gv.gameObject.activeInHierarchy) gv.errorMessage.ShowMessage(msg);
			if (lobby.gameObject.activeInHierarchy) lobby.errorMessage.ShowMessage(msg);
		}

		/// <summary>
		/// overwriteCurrent makes AcceptNetGame take the game even when its ID differs from the
		/// current one.
		/// </summary>
		public void LoadNetGame(NetGame game, Action<NetGame> callback = null) {
			wantFetch = null;
			wantUpdates = true;
			AcceptNetGame(game, callback, true);
		}

		/// <summary>
		/// Every reply marks the time and idle state, even one that is ignored. A null game or
		/// gameID 0 counts as an empty reply for back-off. A game for another ID is dropped unless
		/// overwriteCurrent is set.
		/// </summary>
		public void AcceptNetGame(NetGame game, Action<NetGame> callback = null, bool overwriteCurrent = false) {
			lastUpdateActivityTimestamp = Time.realtimeSinceStartup;
			idlingBetweenUpdates = true;
			if (game == null || game.gameID == 0) {
				consecutiveNullUpdates++;
			}
			else if (game.gameID == currentNetGameID || overwriteCurrent) {
				consecutiveNullUpdates = 0;
				game.CopyStringsToDates();
				bool changedID = currentNetGameID != game.gameID;
				currentNetGameID = game.gameID;
				netGame = game;
				// The caller's callback runs before the UI is refreshed.
				if (callback != null) callback(game);

				SendGameToUI(changedID, overwriteCurrent);
				// A game without players is treated as incomplete and re-fetched in full, which
				// sends a new request right away.
				if (game.players == null || game.players.Count == 0) UpdateGame(true);
			}
		}

		/// <summary>
		/// changedID tells the views whether this is a different game; suggestReplay is true only
		/// when the game came through LoadNetGame.
		/// </summary>
		void SendGameToUI(bool changedID, bool suggestReplay) {
			ShowGameUI();
			if (gv.gameObject.activeInHierarchy) gv.LoadNetGame(netGame, changedID, suggestReplay);
			if (lobby.gameObject.activeInHierarchy) lobby.LoadNetGame(netGame, changedID);
		}

		/// <summary>
		/// A started game turns the game view on and hides the lobby; otherwise only the lobby is
		/// shown and the game view is left as it is.
		/// </summary>
		public void ShowGameUI() {
			foreach (var h in hideWhenAcceptingGame) h.Hide();
			if (netGame.HasStarted()) {
				gv.gameObject.SetActive(true);
				lobby.Hide();
			}
			else {
				lobby.Show();
			}
			if (chatBox != null) {
				chatBox.Show();
				chatBox.ShowChat(netGame.chat);
			}
		}

		/// <summary>
		/// Sends a single order through SubmitOrders, so both paths share the same request and
		/// failure handling.
		/// </summary>
		public void SubmitOrder(Order order) {
			SubmitOrders(new List<Order>(order.Yield()));
		}

		/// <summary>
		/// Sends no token check and throws without a game. The reply goes through AcceptNetGame
		/// like a poll; on failure a full refresh is forced to bring the shown state back in line
		/// with the server.
		/// </summary>
		public void SubmitOrders(List<Order> orders) {
			if (currentNetGameID < 0) throw new Exception("No net game ID");
			idlingBetweenUpdates = false;
			lastUpdateActivityTimestamp = Time.realtimeSinceStartup;
			string url = string.Format(apiSubmitOrderURL, currentNetGameID);
			OrderLog orderLog = new OrderLog();
			orderLog.orders = orders;
			SessionAnd<OrderLog> reqAndToken = new SessionAnd<OrderLog>(token, orderLog);
			PostJson<NetGame>(url, reqAndToken, OnUpdateGame, OnSubmitOrderFailed);
		}

		void OnSubmitOrderFailed(Response<NetGame> response) {
			UpdateGame(true);
		}

		/// <summary>
		/// Asks the server to time out the current player; the reply and any failure are handled
		/// like a poll.
		/// </summary>
		public void TimeoutCurrentPlayer() {
			if (currentNetGameID < 0) throw new Exception("No net game ID");
			idlingBetweenUpdates = false;
			lastUpdateActivityTimestamp = Time.realtimeSinceStartup;
			string url = string.Format(apiTimeoutURL, currentNetGameID);
			PostJson<NetGame>(url, token, OnUpdateGame, OnUpdateGameFailed);
		}

		void OnTimeoutFailed(Response<NetGame> response) {
			gv.errorMessage.ShowMessage(response.message);
			UpdateGame(true);
		}

		/// <summary>
		/// Wraps plain text as a Text chat and sends it.
		/// </summary>
		public void SendChat(string message, Action<bool> callback = null, Action<Response<bool>> failureCallback = null) {
			Chat chat = new Chat(message, Chat.Style.Text);
			SendChat(chat, callback, failureCallback);
		}
		/// <summary>
		/// Unless playerIDAlreadySet, the sender is found as the player in the cached game whose
		/// userID equals OurUserID. Success sets accelerateUpdates so the next poll fetches the
		/// chat without the back-off wait.
		/// </summary>
		public void SendChat(Chat chat, Action<bool> callback = null, Action<Response<bool>> failureCallback = null, bool playerIDAlreadySet = false) {
			if (token == null) {
				failureCallback(Response<bool>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			if (currentNetGameID < 0) {
				failureCallback(Response<bool>.Fail("No active game", RespCode.OfflineDataError));
				return;
			}
			if (!playerIDAlreadySet) {
				if (netGame == null || netGame.players == null || netGame.players.Count <= 0) {
					failureCallback(Response<bool>.Fail("No game data available", RespCode.OfflineDataError));
					return;
				}
				long userID = OurUserID;
				NetPlayer player = netGame.players.Find(p => p.userID == userID);
				if (player == null || player.playerID <= 0) {
					failureCallback(Response<bool>.Fail("Couldn't find current player", RespCode.OfflineDataError));
					return;
				}
				chat.playerID = player.playerID;
			}
			string url = string.Format(apiChatURL, currentNetGameID);
			Action<bool> myCallback;
			if (callback == null) {
				myCallback = (bool b) => { accelerateUpdates = true; };
			}
			else {
				myCallback = (bool b) => { accelerateUpdates = true; callback(b); };
			}
			PostJson(url, new SessionAnd<Chat>(token, chat), myCallback, failureCallback);
		}

		/// <summary>
		/// Uses OurUserID, which is 0 when not logged in.
		/// </summary>
		public void GetAchievements(Action<AchievementData> callback = null, Action<Response<AchievementData>> failureCallback = null) {
			GetAchievements(OurUserID, callback, failureCallback);
		}

		/// <summary>
		/// A plain GET without a token.
		/// </summary>
		public void GetAchievements(long userID, Action<AchievementData> callback = null, Action<Response<AchievementData>> failureCallback = null) {
			string url = string.Format(apiGetAchURL, userID);
			GetJson<AchievementData>(url, callback, failureCallback);
		}

		/// <summary>
		/// The achievement data is sent as one already-serialized string next to the token.
		/// </summary>
		public void SendAchievements(string serializedAchievementData, Action<int> callback = null, Action<Response<int>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<int>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<int>(apiAddAchURL, new SessionAnd<string>(token, serializedAchievementData), callback, failureCallback);
		}
		public void ResetAchievements(Action<int> callback = null, Action<Response<int>> failureCallback = null) {
			if (token == null) {
				failureCallback(Response<int>.Fail("No active session", RespCode.OfflineError));
				return;
			}
			PostJson<int>(apiResetAchURL, token, callback, failureCallback);
		}

		//
		//HELPER METHODS BELOW
		//

		void GetJson<T>(string url, Action<T> callback = null, Action<Response<T>> failureCallback = null) {
			// Runs as a coroutine on this component, so it stops if the GameObject is deactivated
			// or destroyed, and the callbacks run on the main thread in a later frame.
			StartCoroutine(GetJsonCoroutine(url, callback, failureCallback));
		}
		/// <summary>
		/// Unlike the POST path, req.error is not logged; whatever text came back is parsed.
		/// </summary>
		IEnumerator GetJsonCoroutine<T>(string url, Action<T> callback = null, Action<Response<T>> failureCallback = null) {
			if (printOutgoingJson) Debug.Log("Getting: " + url);
			using (WWW req = new WWW(url)) {
				yield return req;
				ParseServerResponse(req.text, callback, failureCallback, url);
			}
		}

		/// <summary>
		/// The callback runs once the request finishes, whatever the outcome; the response body is
		/// ignored.
		/// </summary>
		void Get(string url, Action callback = null) {
			StartCoroutine(GetCoroutine(url, callback));
		}
		IEnumerator GetCoroutine(string url, Action callback = null) {
			if (printOutgoingJson) Debug.Log("Calling: " + url);
			using (WWW req = new WWW(url)) {
				yield return req;
			}
			if (callback != null) callback();
		}

		void PostJson<T>(string url, object sendData, Action<T> callback = null, Action<Response<T>> failureCallback = null) {
			StartCoroutine(PostJsonCoroutine(url, sendData, callback, failureCallback));
		}

		/// <summary>
		/// JsonUtility serializes only fields it supports, such as public or [Serializable] fields.
		/// Passing a body to WWW makes the request a POST.
		/// </summary>
		IEnumerator PostJsonCoroutine<T>(string url, object sendData, Action<T> callback = null, Action<Response<T>> failureCallback = null) {
			var headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			var json = JsonUtility.ToJson(sendData);
			if (printOutgoingJson) Debug.Log("Sending: " + json + " to " + url);
			using (WWW req = new WWW(url, Encoding.UTF8.GetBytes(json), headers)) {
				yield return req;
				// Only logged; parsing still goes ahead, so an error body in server format still
				// reaches the failure callback with its code.
				if (!string.IsNullOrEmpty(req.error)) {
					Debug.LogError("WWW error: " + req.error);
				}
				ParseServerResponse(req.text, callback, failureCallback, url);
			}
		}

		/// <summary>
		/// There are three outcomes: unparseable text, a null response, or a parsed Response. The
		/// first two call failureCallback with null, so failure handlers must accept a null
		/// response. On success only response.data reaches the callback.
		/// </summary>
		void ParseServerResponse<T>(string text, Action<T> callback = null, Action<Response<T>> failureCallback = null, string fromURL = "") {
			Response<T> response = null;
			try {
				response = JsonUtility.FromJson<Response<T>>(text);
			}
			catch (System.ArgumentException) {
				Debug.LogError("Couldn't parse server response: " + text + " from " + fromURL);
				if (failureCallback != null) failureCallback(null);
				return;
			}
		
			if (response == null) {
				Debug.LogError("Unformatted response: " + text + " from " + fromURL);
				if (failureCallback != null) failureCallback(response);
			}
			else {
				if (response.IsSuccess()) {
					if (printSuccessfulResponses) Debug.Log("Received " + text + " from " + fromURL);
					if (callback != null) callback(response.data);
				}
				else {
					switch (response.code) {
						case RespCode.NotLoggedIn:
							// Re-login needs a session that still has a token, a stored request
							// and at least 10 seconds since the last attempt started: an attempt
							// at 100 s blocks retries until after 110 s. The failed request is not
							// resent.
							if (LoggedIn && lastLoginRequest != null && lastLoginAttemptStartedTime + 10 < Time.realtimeSinceStartup) {
								Login(lastLoginRequest, false);
								if (response.message != null) response.message += "; refreshing login...";
							}
							break;
						case RespCode.UpdateRequired:
							// Shows every configured update warning; the request still fails
							// normally below.
							foreach (var warning in updateRequiredWarnings) warning.Show();
							break;
					}
					// Every failure code is logged and passed to failureCallback, including those
					// handled above.
					Debug.LogError(string.Format("Server responded with {0}: {1} (from {2})", response.code, response.message, fromURL));
					if (failureCallback != null) failureCallback(response);
				}
			}
		}

		/// <summary>
		/// [Serializable] lets JsonUtility read and write these fields.
		/// </summary>
		[Serializable]
		struct TodoItem {
			public int id;
			public string name;
			public bool isComplete;
		}

		/// <summary>
		/// Posts a new-game request with no session token and no callbacks; the reply is only
		/// parsed and logged.
		/// </summary>
		public void StartTest() {
			try {
				GameRequest req = new GameRequest();
				req.playerColors = new int[] { 1, 3, 5 };
				req.description = "Created from client";
				PostJson<NetGame>(apiNewGameURL, req, null);
			}
			catch (Exception e) {
				Debug.Log(e.Message);
			}
		}
		/// <summary>
		/// Fetches item 1 from a local endpoint and logs the raw text and the parsed fields.
		/// </summary>
		IEnumerator TestGet() {
			string url = "http://localhost:51871/api/todo/1";
			Debug.Log("Starting network test with URL = " + url);
			WWW req = new WWW(url);
			yield return req;
			Debug.Log("Got: " + req.text);
			TodoItem item = JsonUtility.FromJson<TodoItem>(req.text);
			Debug.Log(string.Format("id = {0}; name = {1}; isComplete = {2}", item.id, item.name, item.isComplete));
		}
		/// <summary>
		/// Posts an item to a local endpoint; the reply is handled by TestPostConclusion once it
		/// arrives.
		/// </summary>
		IEnumerator TestPost() {
			string url = "http://localhost:51871/api/todo/";
			TodoItem item = new TodoItem();
			item.name = "Wash the car";
			item.isComplete = false;
			PostJson<TodoItem>(url, item, TestPostConclusion);
			yield return null;
		}
		/// <summary>
		/// Logs the fields of the item returned in the response's data.
		/// </summary>
		void TestPostConclusion(TodoItem returnedItem) {
			Debug.Log(string.Format("id = {0}; name = {1}; isComplete = {2}", returnedItem.id, returnedItem.name, returnedItem.isComplete));
		}
	}
}
