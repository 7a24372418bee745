using Calvabex.GemRush.AI;
using Calvabex.GemRushServer.Transmission;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calvabex.GemRush {
    /// <summary>
    /// Maps each seat to a controller. The one localHuman object is shared by every local seat, so
    /// a reference check on it finds them all.
    /// </summary>
    public class ControlManager {
        public List<PlayerController> allControllers;
        public List<PlayerController> controllerForPlayer;
        public PlayerController localHuman;

        /// <summary>
        /// True if we are not sure how many players or what type each is
        /// For example, at the start of an online game before all players have joined
        /// </summary>
        public bool UnknownPlayers { get; protected set; }

        /// <summary>
        /// Each bot gets its own System.Random, seeded from one shared generator so the bots draw
        /// from separate random streams even when made within one clock tick.
        /// </summary>
        static readonly System.Random seeds = new System.Random();
        public IBot NeophyteBot = BotFactory.NeophyteBot(new SysIRand(new System.Random(seeds.Next())));
        public IBot ApprenticeBot = BotFactory.ApprenticeBot(new SysIRand(new System.Random(seeds.Next())));
        public IBot JourneymanBot = BotFactory.JourneymanBot(new SysIRand(new System.Random(seeds.Next())));
        public IBot AdeptBot = BotFactory.AdeptBot(new SysIRand(new System.Random(seeds.Next())));
        

        /// <summary>
        /// Until an Init call runs, controllerForPlayer is null and TypeOfPlayer returns Undefined.
        /// </summary>
        public ControlManager() {
            localHuman = new PlayerController(PlayerControlType.LocalHuman);
            allControllers = new List<PlayerController>(localHuman.Yield());
        }

        /// <summary>
        /// Fetch the control type of a player number, without modifying any existing state.
        /// Returns Undefined if no lookup is available.
        /// </summary>
        /// <param name="playerNum"></param>
        /// <returns></returns>
        public PlayerControlType TypeOfPlayer(int playerNum) {
            // Guards against a missing list, a seat number out of range, and a null slot.
            if (controllerForPlayer != null &&
                playerNum >= 0 &&
                playerNum < controllerForPlayer.Count &&
                controllerForPlayer[playerNum] != null) {
                return controllerForPlayer[playerNum].controlType;
            }
            return PlayerControlType.Undefined;
        }

        /// <summary>
        /// Initialize to a hotseat game of N local players
        /// </summary>
        /// <param name="playerCount"></param>
        public void InitHotseat(int playerCount) {
            UnknownPlayers = false;
            // Rebuilding allControllers drops the controllers from the last game, but localHuman
            // stays the same object.
            allControllers = new List<PlayerController>(localHuman.Yield());
            // Every seat holds the same localHuman, so allControllers keeps a single entry.
            controllerForPlayer = new List<PlayerController>(playerCount);
            for (int i = 0; i < playerCount; i++) {
                controllerForPlayer.Add(localHuman);
            }
        }

        /// <summary>
        /// Initialize to one or more hotseat players plus any number of bots
        /// </summary>
        /// <param name="controlTypes"></param>
        public void InitHotseat(IEnumerable<PlayerControlType> controlTypes) {
            UnknownPlayers = false;
            allControllers = new List<PlayerController>(localHuman.Yield());
            controllerForPlayer = new List<PlayerController>();
            foreach (PlayerControlType controlType in controlTypes) {
                if (controlType == PlayerControlType.LocalHuman) {
                    controllerForPlayer.Add(localHuman);
                } else {
                    // Each non-local seat gets its own controller, even when two seats share a bot
                    // type.
                    PlayerController con = new PlayerController(controlType);
                    allControllers.Add(con);
                    controllerForPlayer.Add(con);
                }
            }
        }

        /// <summary>
        /// Initialize to an online game where we already know how many players are in the game,
        /// what their IDs and control types are, and we don't want to burn a lot of memory on references to non-local human players.
        /// </summary>
        /// <param name="game"></param>
        public void InitFromNetGame(NetGame game, long ourUserID) {
            UnknownPlayers = false;
            // The local user ID is set before the seats are matched, so our seat reuses
            // localHuman.
            localHuman.userID = ourUserID;
            allControllers = new List<PlayerController>(localHuman.Yield());
            controllerForPlayer = new List<PlayerController>(game.players.Count);
            // Seats are filled in playerNum order whatever order the server lists them in. The
            // list index is the seat only if the numbers run 0..N-1 with no gaps.
            foreach (NetPlayer np in game.players.OrderBy(p => p.playerNum)) {
                if (np.userID == ourUserID) {
                    controllerForPlayer.Add(localHuman);
                } else {
                    PlayerController con = new PlayerController(PlayerControlType.RemoteHuman, np.userID);
                    allControllers.Add(con);
                    controllerForPlayer.Add(con);
                }
            }
        }

        /// <summary>
        /// Initialize to a set number of unknown players.  This should be followed up later with Init calls,
        /// as when an online game host says that all matchmaking players have joined.
        /// Or we are just viewing an online game as a replay or spectator and don't have 100% accurate knowledge.
        /// </summary>
        /// <param name="playerCount"></param>
        public void InitUnknown(int playerCount) {
            UnknownPlayers = true;
            allControllers = new List<PlayerController>(localHuman.Yield());
            // A single placeholder fills every seat. It has type Undefined and user ID 0, so
            // changing it changes every seat.
            PlayerController unknown = new PlayerController(id: 0);
            controllerForPlayer = new List<PlayerController>(Enumerable.Repeat(unknown, playerCount));
        }

        public string PlayersDescription() {
            if (controllerForPlayer == null || controllerForPlayer.Count == 0) {
                return "No players";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < controllerForPlayer.Count; i++) {
                AppendInfo(sb, controllerForPlayer[i]);
                sb.Append("\n");
            }
            if (localHuman == null) {
                sb.Append("No local");
            } else {
                sb.Append("Local: ");
                AppendInfo(sb, localHuman);
            }
            return sb.ToString();
        }

        private void AppendInfo(StringBuilder sb, PlayerController con) {
            // Writes one line per seat as "Type: userID", then the local player.
            sb.Append(con.controlType.ToString());
            sb.Append(": ");
            sb.Append(con.userID);
        }

        public IBot GetBot(PlayerController controller) {
            return GetBot(controller.controlType);
        }

        /// <summary>
        /// Human or Undefined types give null, so callers must null-check before asking a bot for a
        /// move.
        /// </summary>
        public IBot GetBot(PlayerControlType controlType) {
            switch (controlType) {
                case PlayerControlType.BotNeophyte:
                    return NeophyteBot;
                case PlayerControlType.BotApprentice:
                    return ApprenticeBot;
                case PlayerControlType.BotJourneyman:
                    return JourneymanBot;
                case PlayerControlType.BotAdept:
                    return AdeptBot;
            }
            return null;
        }
    }
}
