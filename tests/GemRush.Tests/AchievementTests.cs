/*
 * Checks the achievement system on its own. The shipped definitions must parse with no problem
 * text and hold every code the game notes progress on. Completion must be announced once, with
 * tiers following in order. Progress must persist through PlayerPrefs and merge by keeping the
 * higher value, and the serializer must round-trip noted progress. Each test starts from
 * StandInHost.Reset. The class sits in the Engine collection, so xUnit runs it apart from the
 * other engine tests rather than in parallel with them.
 */
using System.Collections.Generic;
using Calvabex;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
    [Collection("Engine")]
    public class AchievementTests {
        const string PointsKey = "Achievements.Default.points";
        static string Definitions => GameViewScene.DataFile("Achievements.txt");

        public AchievementTests() {
            StandInHost.Reset();
            // Clears the default profile's saved points so that no earlier test's progress is
            // loaded into a new scene manager.
            PlayerPrefs.DeleteKey(PointsKey);
        }

        // The scene's set-up: a loader component with the shipped definitions and the PlayerPrefs loader.
        static AchievementManager NewSceneManager() {
            var go = new GameObject("Achievements");
            // Kept inactive while the loader's fields are set, so its activation finds the
            // definitions and loaders in place; achMgr is read only once the object is switched
            // back on.
            go.SetActive(false);
            var loader = go.AddComponent<UnityAchievementLoader>();
            loader.achievementDefinitions = new TextAsset(Definitions);
            loader.loaders = new UnityAchLoader[] { go.AddComponent<AchLoaderPlayerPrefs>() };
            loader.OnAchComplete = new UnityEngine.Events.UnityEvent();
            go.SetActive(true);
            return loader.achMgr;
        }

        [Fact]
        public void ShippedDefinitionsLoadWithoutProblems() {
            var achMgr = new AchievementManager();
            Assert.Equal(string.Empty, achMgr.LoadDefinitionsFromString(Definitions));
            // The codes GameView notes progress on.
            foreach (string code in ("fobla foste fpuri fimpr fharm fprep fdupl fconc fdeco fexca fperm ftran points fdivi turnscore turn1 fast15_5 "
                    + "fast20_6 fast20_7 fcont fprest fpres fcaff fconj fevoc fspec olgames rush criscore crisis p1 p2 p3 p4 p5 p6 p7").Split(' ')) {
                Assert.NotNull(achMgr[code]);
            }
        }

        [Fact]
        public void CompletionIsAnnouncedOnceAndTiersFollow() {
            var achMgr = new AchievementManager();
            achMgr.LoadDefinitionsFromString(Definitions);
            var completed = new List<string>();
            achMgr.OnAchievementCompleted += ach => completed.Add(ach.Code);
            achMgr.NoteProgress("fobla", 3);
            achMgr.NoteProgress("fobla", 4);
            Assert.Equal(new[] { "fobla" }, completed);
            achMgr.NoteProgress("points", 120);
            // Progress adds up: 120 completes the first points tier, and 120 + 400 = 520 passes
            // Miner's 500, so points500 is announced right after points.
            achMgr.NoteProgress("points", 400);
            Assert.Equal(new[] { "fobla", "points", "points500" }, completed);
        }

        [Fact]
        public void ProgressSavedToPlayerPrefsLoadsBackKeepingTheHigher() {
            NewSceneManager().NoteProgress("points", 40);
            // Quitting saves PlayerPrefs; after the reset they are read again as in a new run.
            StandInHost.Quit();
            StandInHost.Reset();
            var achMgr = NewSceneManager();
            Assert.Equal(40, achMgr["points"].Progress);
            PlayerPrefs.SetInt(PointsKey, 25);
            // Reloading the same profile with a lower saved value (25) keeps the 40 already held,
            // since the higher of the two wins.
            achMgr.LoadProfile(achMgr.Profile);
            Assert.Equal(40, achMgr["points"].Progress);
            // A different profile reads its own keys, so progress drops to 0 instead of carrying
            // over the default profile's 40.
            achMgr.LoadProfile(new AchProfile("Q5", 5));
            Assert.Equal(0, achMgr["points"].Progress);
        }

        [Fact]
        public void SerializerWritesAndReadsProgress() {
            var achMgr = new AchievementManager();
            achMgr.LoadDefinitionsFromString(Definitions);
            achMgr.NoteProgress("points", 40);
            achMgr.NoteProgress("p2", 1);
            var serializer = new AchSerializer();
            string text = serializer.SerializeAll(achMgr);
            // Only noted codes are expected in the text: tables, which the detail view shows at 1
            // / 3 once p2 is noted, is not written itself.
            Assert.DoesNotContain("tables", text);
            IDictionary<string, int> read = serializer.DeserializeAll(text);
            Assert.Equal(40, read["points"]);
            Assert.Equal(1, read["p2"]);
        }
    }
}
