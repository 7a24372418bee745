using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {

///
/// Contains various text components for the Clock portion of GamePanel.
/// Will be dynamically updated with server information about time remaining
/// for each bot.
///
public class Clock : MonoBehaviour {

  /// Shared reference to read and write some values
  NetworkManager netMgr { get { return NetworkManager.one; }}

  /// Reference to a `NetGame` in the game running the display clock is showing.
  public NetGame Game { get; set;}

  /// Shows seconds remaining on the current turn's clock
  public TMP_Text turnTime;
  /// Shows seconds remaining in the overall clock
  public TMP_Text bankTime;

  /// Last value of `turnTime` updated from `Game`
  private int lastTurnSec = 7672320;
  /// Last value of `bankTime` updated from `Game`
  private int lastBankSec = 7672320;

  /// List of hideables to show when time has expired
  /// (called when bankTime goes negative)
  public List<Hideable> showOnExpire;

  public bool spaceAfterPlus = true;

  /// Set up a clock to show times from where we are now.
  void Update() {
    UpdateClock();
  }

  /// Sometimes we want to update the clock between frames,
  /// e.g. before adding 15 seconds.
  public void UpdateClock() {
    if ((Game != null) && (Game.IsInProgress())) {

      int rem = Game.turnTime;
      var elapsed = (netMgr.Now - Game.turnStartTime);
      // Whole elapsed seconds are subtracted, so the turn counter goes negative once the turn time
      // runs out.
      rem -= (int) elapsed.TotalSeconds;

      // The bank's prefix follows the turn's sign, so a change of that sign redraws the bank too.
      bool turnSignChanged = System.Math.Sign(rem) != System.Math.Sign(lastTurnSec);
      if (rem != lastTurnSec) {
        lastTurnSec = rem;
        if (turnTime != null) {
          ShowTime(rem, turnTime, false, false);
        }
      }

      int bank = Game.gameTime;
      // Overtime beyond the turn is taken out of the bank. Turn -5 with bank 60 shows 55.
      if (lastTurnSec < 0) { bank += lastTurnSec; }

      if (bank != lastBankSec || turnSignChanged) {
        lastBankSec = bank;
        SetExpired(bank < 0);
        // A plus appears while turn time remains, to mark the bank as extra time; a minus appears
        // only during overtime.
        if (bankTime != null) { ShowTime(bank, bankTime, lastTurnSec > 0, lastTurnSec < 0); }
      }

    } else {
      if (turnTime != null) {
        turnTime.text = string.Empty;
      }
      if (bankTime != null) {
        bankTime.text = string.Empty;
      }
      // Resetting to the unused start value forces a redraw when a game resumes, whatever its values.
      lastTurnSec = 7672320;
      lastBankSec = 7672320;
      SetExpired(false);
    }
  }

  void SetExpired(bool expired) {
    foreach(var hideable in showOnExpire) {
      hideable.SetVisible(expired);
    }
  }

  /// Show the given time
  private void ShowTime(int sec, TMP_Text text, bool showPlus = false, bool showNegative = false) {
    // A zero or negative value shows as "0" unless negatives are asked for.
    if ((sec <= 0) && ( ! showNegative)) { text.text = "0"; return; }
    var durStr = DenseTime(sec);
    if (showPlus) {
      if (spaceAfterPlus) { durStr = " " + durStr; }
      durStr = "+" + durStr;
    }
    text.text = durStr;
  }

  /// Show time as a sensible format for a short increment
  /// of time, describing as few digits as possible but more
  /// precision for longer times.
  public static string DenseTime(int durationInSeconds) {
    if (durationInSeconds < 0) { return "-" + DenseTime(-durationInSeconds); }
    // Switches unit once the number would reach 100. 150 s shows "2.5m", and 7200 s shows "2.0h".
    if (durationInSeconds < 100) { return string.Format("{0}s", durationInSeconds); }
    if (durationInSeconds < 100*60) { return string.Format("{0:f1}m", durationInSeconds/60.0f); }
    // Hours run up to 50 h (100*60*30 s), after which days are used.
    if (durationInSeconds < 100*60*30) { return string.Format("{0:f1}h", durationInSeconds/3600.0f); }
    return string.Format("{0:f1}d", durationInSeconds/(3600.0f*24));
  }

  /// Similar to `DenseTime` but a bit more out of game language,
  /// so someone reading it knows the duration described.
  public static string ShortTime(int durationInSeconds) {
    if (durationInSeconds < 100) { return string.Format("{0} sec", durationInSeconds); }
    // "#.#" drops a trailing zero, so 120 s shows "2 min".
    if (durationInSeconds < 100*60) { return string.Format("{0:#.#} min", durationInSeconds/60.0f); }
    if (durationInSeconds < 100*60*30) { return string.Format("{0:#.#} hr", durationInSeconds/3600.0f); }
    return string.Format("{0:#.#} days", durationInSeconds/(3600.0f*24));
  }
}
} // end namespace
