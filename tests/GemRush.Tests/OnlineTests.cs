/*
 * Runs the game's NetworkManager and login panel end to end against a StandInServer on a loopback
 * port. ServerTestBase gives each test its own server and data folder through environment
 * variables set in its constructor and cleared in Dispose. Most tests first create an account with
 * a throwaway NetworkManager, call StandInHost.Reset, then start a fresh manager the way a new
 * launch would. They wait on the asynchronous replies with StandInHost.RunUntil, which pumps
 * frames until the condition holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Calvabex.GemRush;
using Calvabex.GemRushServer;
using Calvabex.GemRushServer.Transmission;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GemRush.Tests {
	/// <summary>
	/// NetworkManager on the engine stand-in, against the stand-in server on a loopback port.
	/// </summary>
	/// <summary>
	/// The stand-in server on a free loopback port for each test; saved logins go to a folder of their own,
	/// not the player's.
	/// </summary>
	public abstract class ServerTestBase : IDisposable {
		/// <summary>
		/// xUnit constructs the class anew for each test, so each test gets a server of its own.
		/// </summary>
		protected readonly StandInServer server = new StandInServer();
		/// <summary>
		/// The GUID in N format makes the folder name unique, so a folder left by another run is
		/// not reused.
		/// </summary>
		readonly string dataDir = Path.Combine(Path.GetTempPath(), "gemrush-online-" + Guid.NewGuid().ToString("N"));

		protected ServerTestBase() {
			// Set before anything else in the test runs, so logins remembered during it land under
			// dataDir.
			Environment.SetEnvironmentVariable("GEMRUSH_DATA_DIR", dataDir);
			StandInHost.Reset();
			// StartOnFreePort also sets GEMRUSH_SERVER_URL, which Dispose clears again.
			OnlineTests.StartOnFreePort(server);
		}

		/// <summary>
		/// Teardown runs in reverse order: host, then server, then both variables, then a recursive
		/// delete of the folder with everything saved in it.
		/// </summary>
		public void Dispose() {
			StandInHost.Reset();
			server.Stop();
			Environment.SetEnvironmentVariable("GEMRUSH_SERVER_URL", null);
			Environment.SetEnvironmentVariable("GEMRUSH_DATA_DIR", null);
			if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
		}
	}

	/// <summary>
	/// Classes in the Engine collection share the static StandInHost, and xUnit runs tests of one
	/// collection one at a time rather than in parallel.
	/// </summary>
	[Collection("Engine")]
	public class OnlineTests : ServerTestBase {

		/// <summary>
		/// Starts the server on a free loopback port and points the game's requests at it.
		/// </summary>
		internal static void StartOnFreePort(StandInServer server) {
			// Port 0 lets the system pick any free port; the listener is stopped straight after
			// reading it so the server can bind that number.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server.Start("http://127.0.0.1:" + port + "/");
			// server.Url is passed rather than the built string, so the game gets the address
			// exactly as the server reports it.
			Environment.SetEnvironmentVariable("GEMRUSH_SERVER_URL", server.Url);
		}

		static NetworkManager Start() {
			return new GameObject("Network").AddComponent<NetworkManager>();
		}

		/// <summary>
		/// The failure callback throws with the server's message, or "no reply" for a null reply;
		/// RunUntil returning false means result was still null when it gave up.
		/// </summary>
		static LoginResult Login(NetworkManager nm, LoginRequest req, bool remember = false) {
			LoginResult result = null;
			nm.Login(req, remember, r => result = r, r => throw new Exception(r == null ? "no reply" : r.message));
			Assert.True(StandInHost.RunUntil(() => result != null));
			return result;
		}

		/// <summary>
		/// The login panel, with the name and password typed in.
		/// </summary>
		static LoginControl LoginForm(NetworkManager nm, string name, string password) {
			var form = new GameObject("Login").AddComponent<LoginControl>();
			form.loginArea = new GameObject("Area").AddComponent<LoginArea>();
			form.loginArea.netMgr = nm;
			form.loginArea.currentName = new GameObject("Name").AddComponent<TextMeshProUGUI>();
			form.errorMessage = new GameObject("Error").AddComponent<ErrorMessage>();
			form.errorMessage.text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
			form.errorMessage.window = new GameObject("Window").AddComponent<HideActive>();
			form.usernameInput = new GameObject("User").AddComponent<TMP_InputField>();
			form.passwordInput = new GameObject("Pass").AddComponent<TMP_InputField>();
			form.rememberMe = new GameObject("Remember").AddComponent<Toggle>();
			// One frame runs the new components' start-up before the fields are filled, so the
			// name and password are typed after it.
			StandInHost.Frame();
			form.usernameInput.text = name;
			form.passwordInput.text = password;
			return form;
		}

		[Fact]
		public void CreatedAccountLogsInWithItsPassword() {
			// The account is created with Auth.ClientHash of "secret", which the form must
			// reproduce from the typed password for the later login to match.
			var created = Login(Start(), LoginRequest.CreateWithPass("Alice", Auth.ClientHash("secret")));
			StandInHost.Reset();
			var nm = Start();
			// The name is typed in lower case: the login still succeeds and the panel shows the
			// stored spelling "Alice".
			var form = LoginForm(nm, "alice", "secret");
			form.LoginWithPassword();
			Assert.True(StandInHost.RunUntil(() => nm.LoggedIn));
			Assert.Equal(created.userID, nm.OurUserID);
			Assert.True(StandInHost.RunUntil(() => form.loginArea.currentName.text == "Alice"));
		}

		[Fact]
		public void WrongPasswordIsRefusedWithServerMessage() {
			Login(Start(), LoginRequest.CreateWithPass("Bob", Auth.ClientHash("secret")));
			StandInHost.Reset();
			var nm = Start();
			var form = LoginForm(nm, "Bob", "guess");
			form.LoginWithPassword();
			// Waiting for any text before comparing it means a timeout and a wrong message fail on
			// different asserts.
			Assert.True(StandInHost.RunUntil(() => form.errorMessage.text.text != ""));
			Assert.Equal("Incorrect name or password", form.errorMessage.text.text);
			Assert.False(nm.LoggedIn);
		}

		[Fact]
		public void RememberedLoginLogsInAtNextStart() {
			// Passing true as remember saves this login under the test's data folder.
			var created = Login(Start(), LoginRequest.CreateWithPass("Carol", Auth.ClientHash("secret")), true);
			StandInHost.Reset();
			var nm = Start();
			// No Login call here: the new manager logs in from what was saved.
			Assert.True(StandInHost.RunUntil(() => nm.LoggedIn));
			Assert.Equal(created.userID, nm.OurUserID);
		}

		[Fact]
		public void DeviceAgreedToNotificationsIsListed() {
			// FirebaseManager.token is what the listed receiver's address is compared with below.
			new GameObject("Firebase").AddComponent<FirebaseManager>();
			var nm = Start();
			var question = nm.notificationQuestion = new GameObject("Question").AddComponent<NotificationQuestion>();
			question.items = new List<Hideable>();
			question.inverted = new List<Hideable>();
			question.nicknameInput = new GameObject("Nickname").AddComponent<TMP_InputField>();
			Login(nm, LoginRequest.CreateWithPass("Dave", Auth.ClientHash("secret")));
			// Asked once the account's receivers are in and this device is not among them.
			Assert.True(StandInHost.RunUntil(() => question.nicknameInput.text != ""));
			question.nicknameInput.text = "Phone";
			question.Yes();
			// The answer sends no reply to wait for: the list is asked again until the device shows.
			List<Receiver> listed = null;
			// asking keeps at most one GetReceivers request in flight; the reply clears it, so the
			// next frame asks again while the device is still absent.
			bool asking = false;
			Assert.True(StandInHost.RunUntil(() => {
				if (!asking) {
					asking = true;
					nm.GetReceivers(r => { listed = r; asking = false; });
				}
				return listed != null && listed.Count > 0;
			}));
			// Exactly one receiver: answering once lists the device once.
			var rec = Assert.Single(listed);
			Assert.Equal("Phone", rec.nickname);
			Assert.Equal(FirebaseManager.token, rec.address);
		}
	}
}
