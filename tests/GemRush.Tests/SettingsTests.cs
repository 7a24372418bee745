/*
 * Checks that settings changed through their controls survive a restart, and how
 * GameSpeeds.Closest maps a turn time to a speed. A restart is played out by quitting through
 * TitleScreen, resetting StandInHost, then building the pref manager and speed dropdown again, so
 * the values must come back from PlayerPrefs.
 */
using System.Collections.Generic;
using Calvabex.GemRush;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SettingsTests {
  // Builds the settings object as a scene would: the pref lists are filled before Awake loads them.
  static void StartPrefs() {
    var go = new GameObject("Prefs");
    // Inactive while the lists are filled, so Awake finds them set when the object is activated.
    go.SetActive(false);
    var prefs = go.AddComponent<GemRushPrefManager>();
    prefs.floatPrefs = new List<FloatPref>();
    prefs.intPrefs = new List<IntPref>();
    prefs.boolPrefs = new List<BoolPref> { new BoolPref { name = "UI.Enlarge" } };
    prefs.speedPref = new GemRushPrefManager.SpeedPref { name = "Game.Speed", defaultValue = GameSpeed.Hr24 };
    go.SetActive(true);
  }

  static TMP_Dropdown StartSpeedDropdown() {
    var go = new GameObject("Speed");
    var dropdown = go.AddComponent<TMP_Dropdown>();
    go.AddComponent<GameSpeedDropdown>().prefName = "Game.Speed";
    StandInHost.Frame();
    return dropdown;
  }

  [Fact]
  public void SettingChangedThroughItsControlIsBackAtNextStart() {
    StandInHost.Reset();
    // Deleting the saved keys first makes the first start show the defaults, such as Hr24 as
    // "Async Slow".
    PlayerPrefs.DeleteKey("Pref.0.UI.Enlarge");
    PlayerPrefs.DeleteKey("Pref.0.Game.Speed");
    PlayerPrefs.Save();
    StartPrefs();
    var dropdown = StartSpeedDropdown();
    Assert.Equal("Async Slow", dropdown.options[dropdown.value].text);
    dropdown.value = 1;
    PrefManager.Get<bool>("UI.Enlarge").Value = true;
    // Quit runs before Reset so the changes are stored when the second start reads them.
    new GameObject("Title").AddComponent<TitleScreen>().Quit();
    StandInHost.Reset();

    StartPrefs();
    dropdown = StartSpeedDropdown();
    Assert.Equal(GameSpeed.Min1, PrefManager.Get<GameSpeed>("Game.Speed").Value);
    Assert.Equal("Experienced", dropdown.options[dropdown.value].text);
    Assert.True(PrefManager.Get<bool>("UI.Enlarge").Value);
  }

  [Fact]
  public void ClosestSpeedToATurnTime() {
    // Each time maps to the nearest speed, with very large times landing on Hr24.
    Assert.Equal(GameSpeed.Min1, GameSpeeds.Closest(100));
    Assert.Equal(GameSpeed.Min3, GameSpeeds.Closest(150));
    Assert.Equal(GameSpeed.Sec20, GameSpeeds.Closest(5));
    Assert.Equal(GameSpeed.Hr24, GameSpeeds.Closest(100000));
  }
}
