// Stand-in for UnityEngine.WWW (Unity engine): real HTTP through HttpClient, a GET for new WWW(url) and a POST
// of the body and headers otherwise. GEMRUSH_SERVER_URL, when set, replaces the scheme and host of every URL
// (so the client reaches a server on this machine). Yielded from a coroutine, it resumes it when done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		string body = "", err;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Redirect(url));
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null) {
				foreach (var h in headers) {
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) {
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			System.Threading.Interlocked.Increment(ref StandInHost.pendingRequests);
			task = Send(req);
		}

		async Task Send(HttpRequestMessage req) {
			try {
				using (var resp = await client.SendAsync(req).ConfigureAwait(false)) {
					body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.Message; }
			finally { System.Threading.Interlocked.Decrement(ref StandInHost.pendingRequests); }
		}

		static string Redirect(string url) {
			string server = Environment.GetEnvironmentVariable("GEMRUSH_SERVER_URL");
			if (string.IsNullOrEmpty(server)) return url;
			var u = new Uri(url);
			return server.TrimEnd('/') + u.PathAndQuery;
		}

		public string url { get; }
		public bool isDone { get { return task.IsCompleted; } }
		public string text { get { task.Wait(); return body; } }
		public string error { get { return isDone ? err : null; } }
		public override bool keepWaiting { get { return !isDone; } }

		public void Dispose() { }
	}
}
