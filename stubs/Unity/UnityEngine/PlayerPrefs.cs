// Stand-in for UnityEngine.PlayerPrefs (Unity engine): a key/value store kept in playerprefs.json under
// Application.persistentDataPath; Save writes it, and it is read again at the first use after
// StandInHost.Reset, as a new run would.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		static Dictionary<string, string[]> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, string[]> Prefs {
			get {
				if (prefs == null) {
					prefs = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string[]>();
				}
				return prefs;
			}
		}

		internal static void Unload() { prefs = null; }

		static string Get(string key, string type) {
			return Prefs.TryGetValue(key, out var e) && e[0] == type ? e[1] : null;
		}
		static void Set(string key, string type, string value) { Prefs[key] = new[] { type, value }; }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "s") ?? defaultValue; }
		public static void SetString(string key, string value) { Set(key, "s", value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) {
			string v = Get(key, "i");
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}
		public static void SetInt(string key, int value) { Set(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) {
			string v = Get(key, "f");
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		public static void DeleteAll() { Prefs.Clear(); }
		/// <summary>
		/// Unity also writes PlayerPrefs when the player quits, even without a call to Save. Here
		/// that only happens through StandInHost.Quit.
		/// </summary>
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
	}
}
