// Stand-in for Firebase and Firebase.Messaging (push notification service): dependencies are always
// Available; each TokenReceived subscriber gets, on the next frame, a registration token made for this device;
// a host or test delivers a push message with FirebaseMessaging.RaiseMessageReceived.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase {
	public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

	public sealed class FirebaseApp : IDisposable {
		public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.FromResult(DependencyStatus.Available); }
		public void Dispose() { }
	}
}

namespace Firebase.Messaging {
	public sealed class FirebaseNotification {
		public string Title { get; set; }
		public string Body { get; set; }
	}

	public sealed class FirebaseMessage {
		public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
		public FirebaseNotification Notification { get; set; }
		public string RawData { get; set; }
		public string From { get; set; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs {
		public MessageReceivedEventArgs(FirebaseMessage msg) { Message = msg; }
		public FirebaseMessage Message { get; }
	}

	public sealed class TokenReceivedEventArgs : EventArgs {
		public TokenReceivedEventArgs(string token) { Token = token; }
		public string Token { get; }
	}

	public static class FirebaseMessaging {
		static readonly object gate = new object();
		static EventHandler<MessageReceivedEventArgs> messageHandlers;
		static readonly List<EventHandler<TokenReceivedEventArgs>> tokenHandlers = new List<EventHandler<TokenReceivedEventArgs>>();
		static readonly List<EventHandler<TokenReceivedEventArgs>> tokenPending = new List<EventHandler<TokenReceivedEventArgs>>();

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived {
			add { lock (gate) { tokenHandlers.Add(value); tokenPending.Add(value); } }
			remove { lock (gate) { tokenHandlers.Remove(value); tokenPending.Remove(value); } }
		}

		public static event EventHandler<MessageReceivedEventArgs> MessageReceived {
			add { lock (gate) messageHandlers += value; }
			remove { lock (gate) messageHandlers -= value; }
		}

		/// <summary>The host's call (not Firebase's API): delivers a push message to the subscribers.</summary>
		public static void RaiseMessageReceived(FirebaseMessage message) {
			EventHandler<MessageReceivedEventArgs> h;
			lock (gate) h = messageHandlers;
			h?.Invoke(null, new MessageReceivedEventArgs(message));
		}

		/// <summary>This device's registration token: stable for the machine and data folder.</summary>
		public static string DeviceToken {
			get {
				string seed = Environment.MachineName + "|" + UnityEngine.Application.persistentDataPath;
				return "standin-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed))).Substring(0, 32).ToLowerInvariant();
			}
		}

		// Called by StandInHost.Frame on the main thread.
		internal static void DeliverTokens() {
			EventHandler<TokenReceivedEventArgs>[] due;
			lock (gate) { due = tokenPending.ToArray(); tokenPending.Clear(); }
			foreach (var h in due) h(null, new TokenReceivedEventArgs(DeviceToken));
		}

		internal static void Clear() {
			lock (gate) { messageHandlers = null; tokenHandlers.Clear(); tokenPending.Clear(); }
		}
	}
}
