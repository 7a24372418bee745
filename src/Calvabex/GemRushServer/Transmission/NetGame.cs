/*
 * Holds a networked game's state: status, active user, players, chat, orders and lobby code, on
 * top of inherited settings. Its three DateTime fields are not serialized, so each is mirrored in
 * a round-trip "o" string: call CopyDatesToStrings before sending and CopyStringsToDates after
 * receiving. Status checks compare enum numbers, and the time checks measure from turnStartTime.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	
	[Serializable]
	public class NetGame : NetGameSettings {

		public enum Status {
      New       =   0,
      Open      =  10,
      Closed    =  11,
      Full      =  12,

	  Starting  =  20,
	  InProgress = 21,
      Paused    =  22,
      
	  Finished  = 100,
	}
	
	public Status status;
	public long activeUserID;

	public List<NetPlayer> players;
	public List<Chat> chat;

	[NonSerialized]
	public DateTime turnStartTime;

	[NonSerialized]
	public DateTime createdTime;
	[NonSerialized]
	public DateTime modifiedTime;

	public string turnStartTimeStr;

	public string createdTimeStr;
	public string modifiedTimeStr;

    public string ordersJson = string.Empty;
	public string lobbyCode = string.Empty;

	public NetGame() {}

	public void CopyDatesToStrings() {
		turnStartTimeStr = turnStartTime.ToString("o");
		createdTimeStr = createdTime.ToString("o");
		modifiedTimeStr = modifiedTime.ToString("o");
	}

	public void CopyStringsToDates() {
		// The times are read as UTC, as BankNeeded and TimeExpired compare them with UtcNow. A
		// string that fails to parse leaves the field as DateTime.MinValue, with no error.
		DateTime.TryParse(turnStartTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out turnStartTime);
			DateTime.TryParse(createdTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out createdTime);
			DateTime.TryParse(modifiedTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out modifiedTime);
	}

	public void SetModifiedNow() {
		modifiedTime = DateTime.UtcNow;
		modifiedTimeStr = modifiedTime.ToString("o");
	}

	public bool IsOpenable() {
		switch(status) {
			case Status.New:
			case Status.Closed:
				return true;
			default:
				return false;
		}
	}

	public bool IsJoinable() {
    switch (status) {
      case Status.Open:
        return true;
      default:
        return false;
    }
  }

    /// <summary>
    /// Starting, InProgress, Paused and Finished all count as started, as each is 20 or more;
    /// IsInProgress thus covers 20 to 99.
    /// </summary>
    public bool HasStarted() {
	  return status >= Status.Starting;
    }

    public bool HasEnded() {
      return status >= Status.Finished;
    }

    public bool IsInProgress() {
      return HasStarted() && !HasEnded();
    }

    /// <summary>
    /// Seconds since the turn began, truncated to a whole number, minus turnTime; negative while
    /// the turn still has time. With turnTime 86400 and 90000 seconds elapsed it gives 3600.
    /// </summary>
    public int BankNeeded(DateTime now) {
		var elapsed = now - turnStartTime;
		var needed = (int)elapsed.TotalSeconds;
		needed -= turnTime;
		return needed;
	}

	/// <summary>
	/// True only once the overrun exceeds gameTime, so a turn may last turnTime plus gameTime
	/// seconds.
	/// </summary>
	public bool TimeExpired(DateTime now) {
		return BankNeeded(now) > gameTime;
	}

	public int BankNeeded() => BankNeeded(DateTime.UtcNow);
	public bool TimeExpired() => TimeExpired(DateTime.UtcNow);

	  public static NetGame NewWithDefaultSettings() {
      	var game = new NetGame();
      	game.status = Status.New;
      		game.maxPlayers = 7;
      			game.turnTime = game.gameTime = 24*60*60; // 1 Day
      				// All three times share one UtcNow reading, then are copied to strings so a
      				// serialized new game keeps them.
      				game.createdTime = game.turnStartTime = game.modifiedTime = DateTime.UtcNow;
        			game.CopyDatesToStrings();
		return game;
	  }

	}
}
