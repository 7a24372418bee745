// Stand-in for the game's server (see shared notes server.md): an HttpListener on loopback that keeps
// accounts, sessions, receivers, achievements and games in memory and answers every call with HTTP 200
// and the Response<T> envelope, written and read with JsonUtility like the client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Calvabex.GemRush;
using Calvabex.GemRushServer.Transmission;
using UnityEngine;

namespace Calvabex.GemRushServer {
	public partial class StandInServer {
		/// <summary>
		/// Thrown by a handler to answer with an error code and message.
		/// </summary>
		class Refusal : Exception {
			public readonly RespCode code;
			public Refusal(string message, RespCode code = RespCode.GeneralError) : base(message) { this.code = code; }
		}

		HttpListener listener;
		Thread thread;
		// Set by Stop: a GetContext that races the listener's Close is never woken by it, so the wait also ends here.
		readonly ManualResetEvent stopping = new ManualResetEvent(false);
		readonly object gate = new object();
		readonly System.Random random = new System.Random();
		long nextID = 1;

		public string Url { get; private set; }

		/// <summary>
		/// Listens on url (scheme, host and port, e.g. http://127.0.0.1:5080) until Stop.
		/// </summary>
		public void Start(string url) {
			// The room tiles the rules deal, as the game's UnityRoomTileLoader reads them.
			if (RoomTiles.deck.Count == 0) RoomTiles.LoadFromString(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "RoomTiles.csv")));
			Url = url.EndsWith("/") ? url : url + "/";
			stopping.Reset();
			listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "GemRush stand-in server" };
			thread.Start();
		}

		public void Stop() {
			if (listener == null) return;
			stopping.Set();
			listener.Close();
			thread.Join();
			listener = null;
		}

		void Serve() {
			while (true) {
				HttpListenerContext context;
				try {
					IAsyncResult pending = listener.BeginGetContext(null, null);
					if (WaitHandle.WaitAny(new[] { pending.AsyncWaitHandle, stopping }) == 1) return;
					context = listener.EndGetContext(pending);
				}
				catch (Exception) {
					return; // closed by Stop
				}
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				string reply;
				lock (gate) reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				try {
					context.Response.StatusCode = 200;
					context.Response.ContentType = "application/json";
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				catch (Exception) {
					// the client went away
				}
			}
		}

		string Answer(string method, string path, string body) {
			try {
				string[] seg = path.Trim('/').Split('/');
				if (seg.Length >= 2 && seg[0] == "api" && seg[1] == "login")
					return Login(method, seg, body);
				if (seg.Length >= 3 && seg[0] == "api" && seg[1] == "gemrush")
					return GemRush(method, seg, body);
				throw new Refusal("Unknown request: " + method + " " + path);
			}
			catch (Refusal r) {
				return Fail(r.Message, r.code);
			}
			catch (Exception e) {
				Console.Error.WriteLine(e);
				return Fail("Bad request: " + e.Message);
			}
		}

		static string Fail(string message, RespCode code = RespCode.GeneralError) {
			return JsonUtility.ToJson(new Response { message = message, code = code });
		}

		static string Ok<T>(T data) {
			return JsonUtility.ToJson(new Response<T>(data));
		}

		static T Read<T>(string body) {
			T request = JsonUtility.FromJson<T>(body);
			if (request == null) throw new Refusal("Empty request");
			return request;
		}

		long NewID() {
			return nextID++;
		}

		static string Stamp(DateTime time) {
			return time.ToString("o");
		}
	}
}
