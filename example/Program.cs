// The host's part of the game's start scene, which Unity plays in the real game: builds the GameObjects the
// scene starts with that need no drawn layout, with the project's components and the data files shipped in
// Data/, then runs frames on the engine stand-in until Ctrl+C or SIGTERM.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Calvabex;
using Calvabex.GemRush;
using UnityEngine;
using UnityEngine.Events;

namespace GemRush.Example {
	public static class Program {
		static TextAsset DataFile(string name) {
			return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name)));
		}

		// Built inactive, so that fields are filled before Awake, as the scene's are.
		static GameObject Inactive(string name) {
			var go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		public static void Main() {
			var rooms = Inactive("RoomTiles");
			rooms.AddComponent<UnityRoomTileLoader>().roomDefinitions = DataFile("RoomTiles.csv");

			var prefObject = Inactive("Prefs");
			var prefs = prefObject.AddComponent<GemRushPrefManager>();
			prefs.floatPrefs = new List<FloatPref> { new FloatPref { name = "ReplayInterval", defaultValue = 0.5f } };
			prefs.intPrefs = new List<IntPref>();
			prefs.boolPrefs = new List<BoolPref> { new BoolPref { name = "ReplayOnLoad" }, new BoolPref { name = "UI.Enlarge" } };
			prefs.speedPref = new GemRushPrefManager.SpeedPref { name = "Game.Speed", defaultValue = GameSpeed.Hr24 };

			var achObject = Inactive("Achievements");
			var achLoader = achObject.AddComponent<UnityAchievementLoader>();
			achLoader.achievementDefinitions = DataFile("Achievements.txt");
			achLoader.OnAchComplete = new UnityEvent();
			achLoader.verbose = true;
			var localAch = achObject.AddComponent<AchLoaderPlayerPrefs>();
			var serverAch = achObject.AddComponent<GemRushAchLoader>();
			localAch.verbose = serverAch.verbose = true;
			achLoader.loaders = new UnityAchLoader[] { localAch, serverAch };

			var firebase = Inactive("Firebase");
			firebase.AddComponent<FirebaseManager>();

			var network = Inactive("Network");
			var netMgr = network.AddComponent<NetworkManager>();
			netMgr.achMgrRef = achLoader;
			netMgr.printSuccessfulResponses = true;

			foreach (var go in new[] { prefObject, rooms, achObject, firebase, network }) go.SetActive(true);

			bool stop = false;
			Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop = true; };
			using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop = true; });
			var clock = Stopwatch.StartNew();
			double last = 0;
			while (!stop) {
				Thread.Sleep(20);
				double now = clock.Elapsed.TotalSeconds;
				StandInHost.Frame((float)(now - last));
				last = now;
			}
			StandInHost.Quit();
		}
	}
}
