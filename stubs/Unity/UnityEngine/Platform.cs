// Stand-in for UnityEngine.Application, Screen, SystemInfo, Input, KeyCode, Cursor and RectTransformUtility
// (Unity engine) on a headless machine: the data folder comes from GEMRUSH_DATA_DIR; no key is down unless the
// host presses one (StandInHost.PressKey / SetAxis); there is no screen or pointer.
using System;
using System.IO;

namespace UnityEngine {
	public static class Application {
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GEMRUSH_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gemrush");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { StandInHost.Quit(); }
	}

	public static class Screen {
		public static float dpi { get; set; }
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class SystemInfo {
		public static string deviceName { get { return Environment.MachineName; } }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, H = 104, K = 107, P = 112, U = 117, V = 118, F5 = 286 }

	public static class Input {
		public static bool GetKeyDown(KeyCode key) { return StandInHost.keysDown.Contains(key); }
		public static float GetAxis(string axisName) { return StandInHost.axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor {
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public static class RectTransformUtility {
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
			worldPoint = screenPoint;
			return true;
		}
	}
}
