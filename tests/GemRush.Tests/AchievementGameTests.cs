using System;
using System.Collections.Generic;
using System.Linq;
using Calvabex;
using Calvabex.GemRush;
using Calvabex.GemRushServer;
using Calvabex.GemRushServer.Transmission;
using TMPro;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
	/// <summary>
	/// The achievements as the scene joins them: the views, the toast, the account's loader.
	/// </summary>
	[Collection("Engine")]
	public class AchievementGameTests : IDisposable {
		public AchievementGameTests() {
			// PlayerPrefs in a folder of their own, so no earlier run's progress is read back.
			Environment.SetEnvironmentVariable("GEMRUSH_DATA_DIR", System.IO.Directory.CreateTempSubdirectory("gemrush-ach").FullName);
			StandInHost.Reset();
			PlayerPrefs.DeleteAll();
		}

		public void Dispose() {
			StandInHost.Reset();
			PlayerPrefs.DeleteAll();
		}

		// The scene's achievement object: the shipped definitions and loaders of the given types.
		static UnityAchievementLoader NewAchievements(params Type[] loaderTypes) {
			var go = new GameObject("Achievements");
			go.SetActive(false);
			var achs = go.AddComponent<UnityAchievementLoader>();
			achs.achievementDefinitions = new TextAsset(GameViewScene.DataFile("Achievements.txt"));
			achs.loaders = loaderTypes.Select(t => (UnityAchLoader)go.AddComponent(t)).ToArray();
			go.SetActive(true);
			return achs;
		}

		// A view with a name and a progress text, on an inactive object as a template is.
		static T NewView<T>(string name, Transform parent = null) where T : AchView {
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			var view = go.AddComponent<T>();
			view.nameText = new GameObject("Name").AddComponent<TextMeshProUGUI>();
			view.nameText.transform.SetParent(go.transform, false);
			view.progressText = new GameObject("Progress").AddComponent<TextMeshProUGUI>();
			view.progressText.transform.SetParent(go.transform, false);
			return view;
		}

		static AchListView NewList(UnityAchievementLoader achs, Transform parent = null) {
			var go = new GameObject("List");
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			var list = go.AddComponent<AchListView>();
			list.achievements = achs;
			list.achViewTemplate = NewView<AchView>("Entry", go.transform);
			list.container = new GameObject("Container").transform;
			list.container.SetParent(go.transform, false);
			list.scoreText = go.AddComponent<TextMeshProUGUI>();
			return list;
		}

		static string[] Entries(AchListView list) {
			return list.container.Cast<Transform>().Select(t => t.GetComponent<AchView>().nameText.text).ToArray();
		}

		[Fact]
		public void AchievementsEarnedInALocalGameAreToasted() {
			var scene = new GameViewScene();
			// The profile has 499 of the 500 points Miner, the tier of Prospector, asks for.
			PlayerPrefs.SetInt("Achievements.Default.points", 499);
			var achs = NewAchievements(typeof(AchLoaderPlayerPrefs));
			var toastGo = new GameObject("Toast");
			toastGo.SetActive(false);
			var toast = toastGo.AddComponent<AchToastSteamLimiter>().GetComponent<AchToast>();
			toast.achMgrRef = achs;
			toast.achView = NewView<AchView>("Shown", toastGo.transform);
			toast.achView.gameObject.SetActive(true);
			toastGo.SetActive(true);
			var shown = new List<string>();
			toast.onShow += (time, ease) => shown.Add(toast.achView.nameText.text);
			scene.view.achievementRef = achs;
			StandInHost.Frame();

			// A one-seat Rush game to 1 point at a door costing only Soulstone, paid with just those cards.
			List<Card> soulstones = scene.StartAtColourDoor(Gem.Soulstone, out Door door);
			Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(Order.BuildInDir(door.direction)));
			Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(new Order(OrderType.ChooseCard, soulstones.Select(c => c.id))));
			Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(Order.RotateTile(Enumerable.Range(0, 4).First(r => scene.State.CanDoOrder(Order.RotateTile(r)) == OrderLegality.Legal))));
			Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(Order.DefaultAction));
			Assert.True(scene.State.gameIsOver);

			// Paid with no gem left over, a tier passed, the colour's cost above every other, the game's ends;
			// Specialist asks for the colour's cost below every other.
			var earned = new[] { "Transmuter", "Miner", "Evocator", "Rusher", "Solo" };
			Assert.True(StandInHost.RunUntil(() => earned.All(shown.Contains), 60f), string.Join(", ", shown));
			Assert.False(achs.achMgr["fspec"].Complete);
			Assert.Equal("", scene.errors.ToString());
		}

		[Fact]
		public void ListAndDetailShowProgressTiersAndMembers() {
			var achs = NewAchievements();
			AchievementManager achMgr = achs.achMgr;
			achMgr.NoteProgress("fobla", 3);
			achMgr.NoteProgress("points", 120);
			achMgr.NoteProgress("p2", 1);
			var list = NewList(achs);
			list.gameObject.SetActive(true);
			StandInHost.Frame();
			string[] entries = Entries(list);
			Assert.Equal(achMgr.Count, entries.Length);
			Assert.Equal("Introduction", entries[0]);
			Assert.Equal("25 / " + achMgr.Sum(a => a.Value), list.scoreText.text);

			// The detail of a tiered achievement shows its next tier and lists all of them.
			var detail = NewView<AchDetailView>("Detail");
			detail.tiersComplete = detail.gameObject.AddComponent<TextMeshProUGUI>();
			detail.tierList = NewList(achs, detail.transform);
			detail.collectionList = NewList(achs, detail.transform);
			detail.tierList.showInvisible = true;
			detail.tierList.updateOnEnable = detail.collectionList.updateOnEnable = false;
			detail.gameObject.SetActive(true);
			detail.ShowAchievement(achMgr["points"]);
			Assert.Equal("1 of 3", detail.tiersComplete.text);
			Assert.Equal("Miner", detail.nameText.text);
			Assert.Equal("120 / 500", detail.progressText.text);
			Assert.Equal(new[] { "Prospector", "Miner", "Mine Owner" }, Entries(detail.tierList));
			detail.ShowAchievement(achMgr["tables"]);
			Assert.Equal("1 / 3", detail.progressText.text);
			Assert.Equal(new[] { "Solo", "Duel", "Trio", "Quartet", "Quintet", "Sextet", "Full House" }, Entries(detail.collectionList));

			// A list with no manager, filled only by the view that holds it, shows nothing when switched on.
			var bare = NewList(null);
			var errors = new System.IO.StringWriter();
			var stderr = Console.Error;
			Console.SetError(errors);
			try {
				bare.gameObject.SetActive(true);
				StandInHost.Frame();
			} finally {
				Console.SetError(stderr);
			}
			Assert.Empty(Entries(bare));
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void AccountProgressIsSentAndLoadedAtLogin() {
			var server = new StandInServer();
			OnlineTests.StartOnFreePort(server);
			try {
				var request = LoginRequest.CreateWithPass("Erin", Auth.ClientHash("secret"));
				for (int run = 0; run < 2; ++run) {
					StandInHost.Reset();
					var achs = NewAchievements(typeof(AchLoaderPlayerPrefs), typeof(GemRushAchLoader));
					var netGo = new GameObject("Network");
					netGo.SetActive(false);
					var net = netGo.AddComponent<NetworkManager>();
					net.achMgrRef = achs;
					netGo.SetActive(true);
					LoginResult result = null;
					net.Login(request, false, r => result = r, r => throw new Exception(r == null ? "no reply" : r.message));
					Assert.True(StandInHost.RunUntil(() => result != null));
					// The account is read until it holds these lines.
					string stored = null;
					bool asking = false;
					Func<bool> serverHolds(params string[] lines) => () => {
						if (!asking) {
							asking = true;
							net.GetAchievements(d => { stored = d.data; asking = false; });
						}
						return stored != null && lines.All(stored.Split('\n').Contains);
					};
					string key = "Achievements.Q" + result.userID + ".";
					if (run == 0) {
						achs.achMgr.NoteProgress("points", 40);
						achs.achMgr.NoteProgress("turn1", 2);
						// The queued changes go out at the loader's next Update.
						Assert.True(StandInHost.RunUntil(serverHolds("points:40", "turn1:2")));
						request = LoginRequest.Pass("Erin", Auth.ClientHash("secret"));
						// This device then has points the server lacks, and lacks its turn1.
						PlayerPrefs.SetInt(key + "points", 55);
						PlayerPrefs.SetInt(key + "turn1", 1);
						PlayerPrefs.Save();
					} else {
						// Once both have answered, each holds the higher progress of the two.
						Assert.True(StandInHost.RunUntil(() => achs.achMgr["points"].Progress == 55 && achs.achMgr["turn1"].Progress == 2));
						Assert.Equal("Q" + result.userID, achs.achMgr.Profile.Name);
						Assert.True(StandInHost.RunUntil(serverHolds("points:55", "turn1:2")));
						Assert.Equal(2, PlayerPrefs.GetInt(key + "turn1"));

						// A change sent while the server is down goes out with the next change.
						Assert.True(StandInHost.RunUntil(() => !asking));
						server.Stop();
						achs.achMgr.NoteProgress("points", 5);
						StandInHost.RunUntil(() => false, 1f);
						server.Start(server.Url);
						achs.achMgr.NoteProgress("turn1", 3);
						Assert.True(StandInHost.RunUntil(serverHolds("points:60", "turn1:3")));

						// Once the server has ended the session, a refused send logs in again, and the account
						// then gets the change.
						using (var http = new System.Net.Http.HttpClient())
							http.PostAsync(server.Url + "api/login/logout", new System.Net.Http.StringContent(JsonUtility.ToJson(result.token))).Wait();
						StandInHost.RunUntil(() => false, 11f);
						achs.achMgr.NoteProgress("points", 10);
						Assert.True(StandInHost.RunUntil(() => net.lastLoginResult != result));
						Assert.True(StandInHost.RunUntil(serverHolds("points:70")));
					}
				}
			} finally {
				server.Stop();
			}
		}
	}
}
