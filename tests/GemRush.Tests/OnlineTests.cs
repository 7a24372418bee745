using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Calvabex.GemRush;
using Calvabex.GemRushServer;
using Calvabex.GemRushServer.Transmission;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
	/// <summary>
	/// NetworkManager on the engine stand-in, against the stand-in server on a loopback port.
	/// </summary>
	[Collection("Engine")]
	public class OnlineTests : IDisposable {
		readonly StandInServer server = new StandInServer();

		public OnlineTests() {
			StandInHost.Reset();
			PlayerPrefs.DeleteAll();
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server.Start("http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("GEMRUSH_SERVER_URL", server.Url);
		}

		public void Dispose() {
			StandInHost.Reset();
			PlayerPrefs.DeleteAll();
			server.Stop();
		}

		static NetworkManager Start() {
			return new GameObject("Network").AddComponent<NetworkManager>();
		}

		static LoginResult Login(NetworkManager nm, LoginRequest req, bool remember = false) {
			LoginResult result = null;
			nm.Login(req, remember, r => result = r, r => throw new Exception(r == null ? "no reply" : r.message));
			Assert.True(StandInHost.RunUntil(() => result != null));
			return result;
		}

		[Fact]
		public void CreatedAccountLogsInWithItsPassword() {
			var created = Login(Start(), LoginRequest.CreateWithPass("Alice", Auth.ClientHash("secret")));
			StandInHost.Reset();
			var nm = Start();
			var result = Login(nm, LoginRequest.Pass("alice", Auth.ClientHash("secret")));
			Assert.True(nm.LoggedIn);
			Assert.Equal(created.userID, nm.OurUserID);
			Assert.Equal("Alice", result.displayName);
		}

		[Fact]
		public void WrongPasswordIsRefusedWithServerMessage() {
			Login(Start(), LoginRequest.CreateWithPass("Bob", Auth.ClientHash("secret")));
			StandInHost.Reset();
			var nm = Start();
			Response<LoginResult> failure = null;
			nm.Login(LoginRequest.Pass("Bob", Auth.ClientHash("guess")), false, null, r => failure = r);
			Assert.True(StandInHost.RunUntil(() => failure != null));
			Assert.Equal("Incorrect name or password", failure.message);
			Assert.False(nm.LoggedIn);
		}

		[Fact]
		public void RememberedLoginLogsInAtNextStart() {
			var created = Login(Start(), LoginRequest.CreateWithPass("Carol", Auth.ClientHash("secret")), true);
			StandInHost.Reset();
			var nm = Start();
			Assert.True(StandInHost.RunUntil(() => nm.LoggedIn));
			Assert.Equal(created.userID, nm.OurUserID);
		}

		[Fact]
		public void AddedReceiverIsListed() {
			var nm = Start();
			Login(nm, LoginRequest.CreateWithPass("Dave", Auth.ClientHash("secret")));
			long id = 0;
			nm.AddReceiver(new ReceiverCreationRequest { style = Receiver.Style.Firebase, address = "fcm-token", nickname = "Phone" }, r => id = r);
			Assert.True(StandInHost.RunUntil(() => id != 0));
			List<Receiver> listed = null;
			nm.GetReceivers(r => listed = r);
			Assert.True(StandInHost.RunUntil(() => listed != null));
			var rec = Assert.Single(listed);
			Assert.Equal(id, rec.id);
			Assert.Equal("Phone", rec.nickname);
			Assert.Equal("fcm-token", rec.address);
		}
	}
}
