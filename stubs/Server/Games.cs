// Stand-in for the game's server: the online games (api/gemrush), kept in memory. A started game is
// played on an authoritative GameState here: it makes the draws and plays the bot seats, and the
// clients follow its log of completed orders (ordersJson).
using System;
using System.Collections.Generic;
using System.Linq;
using Calvabex.GemRush;
using Calvabex.GemRush.AI;
using Calvabex.GemRushServer.Transmission;
using UnityEngine;

namespace Calvabex.GemRushServer {
	public partial class StandInServer {
		/// <summary>
		/// A started game's authoritative state and the orders it completed.
		/// </summary>
		class Table {
			public GameState state;
			public OrderLog log = new OrderLog();
			public int turn = int.MinValue; // the turn turnStartTime belongs to
		}

		static readonly long[] botIDs = { BotFactory.NeophyteBotID, BotFactory.ApprenticeBotID, BotFactory.JourneymanBotID, BotFactory.AdeptBotID };
		static readonly string[] botNames = { "Neophyte Bot", "Apprentice Bot", "Journeyman Bot", "Adept Bot" };
		const string codeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		readonly List<NetGame> games = new List<NetGame>();
		readonly Dictionary<long, Table> tables = new Dictionary<long, Table>();

		string Games(string method, string[] seg, string body) {
			string action = string.Join("/", seg.Skip(2));
			if (method == "GET" && seg.Length == 3) return Ok(Game(seg[2]));
			if (method != "POST") throw new Refusal("Unknown request: " + method + " gemrush/" + action);
			switch (action) {
				case "active":
				case "archived":
				case "open": {
					var req = Read<SessionAnd<Pagination>>(body);
					long me = Me(req.token).id;
					var list = games.Where(g => action == "open" ? g.IsJoinable() && Seat(g, me) == null
						: Seat(g, me) != null && (action == "archived" ? g.HasEnded() : !g.HasEnded() || (Seat(g, me).flags & NetPlayer.Flags.Hide) == 0));
					return Ok(PageOf(list.OrderByDescending(g => g.modifiedTime).ToList(), req.data));
				}
				case "new": {
					var me = Me(Read<SessionToken>(body));
					var g = NetGame.NewWithDefaultSettings();
					g.gameID = NewID();
					g.description = me.displayName + "'s game";
					g.activeUserID = me.id;
					g.players = new List<NetPlayer>();
					g.chat = new List<Chat>();
					do g.lobbyCode = new string(Enumerable.Range(0, 5).Select(_ => codeLetters[random.Next(codeLetters.Length)]).ToArray());
					while (games.Any(o => o.lobbyCode == g.lobbyCode));
					Sit(g, me.id, me.displayName);
					games.Add(g);
					return Ok(g);
				}
				case "modify": {
					var req = Read<SessionAnd<NetGameSettings>>(body);
					var g = Lobby(Game(req.data.gameID.ToString()), Me(req.token), true);
					g.description = req.data.description;
					g.flags = req.data.flags;
					g.maxPlayers = Math.Clamp(req.data.maxPlayers, g.players.Count, 7);
					g.turnTime = req.data.turnTime;
					g.gameTime = req.data.gameTime;
					return Changed(g);
				}
				case "joincode": {
					var req = Read<SessionAnd<string>>(body);
					var me = Me(req.token);
					string code = (req.data ?? "").Trim();
					var g = games.Find(o => !o.HasStarted() && string.Equals(o.lobbyCode, code, StringComparison.OrdinalIgnoreCase));
					if (g == null) throw new Refusal("No game with that code");
					return Join(g, me);
				}
			}
			if (seg.Length != 4) throw new Refusal("Unknown request: gemrush/" + action);
			var game = Game(seg[2]);
			switch (seg[3]) {
				case "incr": {
					var req = Read<UpdateRequest>(body);
					return Ok(req.prevTimestamp == game.modifiedTimeStr ? null : game);
				}
				case "join": {
					var me = Me(Read<SessionToken>(body));
					if (Seat(game, me.id) == null && !game.IsJoinable()) throw new Refusal("This game is not open");
					return Join(game, me);
				}
				case "open":
				case "close": {
					var g = Lobby(game, Me(Read<SessionToken>(body)), true);
					if (seg[3] == "open" && g.IsOpenable()) g.status = NetGame.Status.Open;
					if (seg[3] == "close" && !g.IsOpenable()) g.status = NetGame.Status.Closed;
					return Changed(g);
				}
				case "addbot": {
					var req = Read<SessionAnd<long>>(body);
					var g = Lobby(game, Me(req.token), true);
					int kind = Array.IndexOf(botIDs, req.data);
					if (kind < 0) throw new Refusal("Unknown bot");
					if (g.players.Count >= g.maxPlayers) throw new Refusal("No Open Slot");
					Sit(g, req.data, botNames[kind]);
					return Changed(g);
				}
				case "kick": {
					var req = Read<SessionAnd<long>>(body);
					var me = Me(req.token);
					var seat = Lobby(game, me, true).players.Find(p => p.playerID == req.data);
					if (seat == null || seat.userID == me.id) throw new Refusal("No such player to remove");
					game.players.Remove(seat);
					return Changed(game);
				}
				case "color": {
					var req = Read<SessionAnd<ColorRequest>>(body);
					var seat = SeatToSet(game, Me(req.token), req.data.playerID);
					int color = req.data.color >= 0 && ((Gem)req.data.color).IsStandard() ? req.data.color : -1;
					if (color >= 0 && game.players.Any(p => p != seat && p.playerNum == color)) throw new Refusal("That colour is taken");
					seat.playerNum = color;
					return Changed(game);
				}
				case "skill": {
					var req = Read<SessionAnd<SkillRequest>>(body);
					var seat = SeatToSet(game, Me(req.token), req.data.playerID);
					seat.flags = (seat.flags & (NetPlayer.Flags)0xff) | (NetPlayer.Flags)((int)req.data.skill << (int)NetPlayer.Flags.SkillMaskOffset);
					return Changed(game);
				}
				case "start":
					return Start(Lobby(game, Me(Read<SessionToken>(body)), true));
				case "move": {
					var req = Read<SessionAnd<OrderLog>>(body);
					var me = Me(req.token);
					var table = Playing(game);
					string error = null;
					int before = table.log.orders.Count;
					foreach (Order order in req.data.orders) {
						if (SeatAt(game, table.state.currentPlayerNum).userID != me.id) {
							error = "It is not your turn";
							break;
						}
						OrderLegality result = table.state.DoOrder(order);
						if (result != OrderLegality.Legal) {
							error = result + ": " + order;
							break;
						}
					}
					if (table.log.orders.Count > before) Advance(game, table, null);
					if (error != null) throw new Refusal(error);
					return Ok(game);
				}
				case "timeout": {
					Me(Read<SessionToken>(body));
					var table = Playing(game);
					if (!game.TimeExpired()) throw new Refusal("Time has not expired");
					// No order drops a player, so a bot plays the timed-out turn.
					Advance(game, table, (table.state.currentPlayerNum, table.state.turnNum));
					return Ok(game);
				}
				case "chat": {
					var req = Read<SessionAnd<Chat>>(body);
					var me = Me(req.token);
					if (!game.players.Any(p => p.playerID == req.data.playerID && p.userID == me.id)) throw new Refusal("Couldn't find current player");
					if (string.IsNullOrWhiteSpace(req.data.content)) throw new Refusal("Empty message");
					game.chat.Add(new Chat(req.data.content, req.data.style) { playerID = req.data.playerID });
					Touch(game);
					return Ok(true);
				}
				case "hide": {
					var seat = Seat(game, Me(Read<SessionToken>(body)).id);
					if (seat == null) throw new Refusal("You are not in this game");
					seat.flags |= NetPlayer.Flags.Hide;
					Touch(game);
					return Ok(game.gameID);
				}
				case "leave": {
					var me = Me(Read<SessionToken>(body));
					var g = Lobby(game, me, false);
					g.players.RemoveAll(p => p.userID == me.id);
					var human = g.players.Find(p => p.userID > 0);
					if (human == null) games.Remove(g);
					else if (g.activeUserID == me.id) g.activeUserID = human.userID;
					Changed(g);
					return Ok(g.gameID);
				}
			}
			throw new Refusal("Unknown request: gemrush/" + action);
		}

		NetGame Game(string id) {
			var g = games.Find(o => o.gameID.ToString() == id);
			if (g == null) throw new Refusal("No such game");
			return g;
		}

		static NetPlayer Seat(NetGame g, long userID) {
			return g.players.Find(p => p.userID == userID);
		}

		/// <summary>
		/// The seat that plays as player seat of the GameState (playerNum is the seat once started).
		/// </summary>
		static NetPlayer SeatAt(NetGame g, int seat) {
			return g.players.Find(p => p.playerNum == seat);
		}

		/// <summary>
		/// The game, if it has not started, and me is in it (and its owner, when ownerOnly).
		/// </summary>
		static NetGame Lobby(NetGame g, Account me, bool ownerOnly) {
			if (g.HasStarted()) throw new Refusal("The game has started");
			if (Seat(g, me.id) == null) throw new Refusal("You are not in this game");
			if (ownerOnly && g.activeUserID != me.id) throw new Refusal("Only the game's owner can do that");
			return g;
		}

		/// <summary>
		/// A lobby seat me may set: my own, or a bot's when I own the game.
		/// </summary>
		static NetPlayer SeatToSet(NetGame g, Account me, long playerID) {
			var seat = Lobby(g, me, false).players.Find(p => p.playerID == playerID);
			if (seat == null || (seat.userID != me.id && !(seat.userID < 0 && g.activeUserID == me.id))) throw new Refusal("You cannot change that player");
			return seat;
		}

		Table Playing(NetGame g) {
			if (!g.IsInProgress()) throw new Refusal("The game is not in progress");
			return tables[g.gameID];
		}

		void Sit(NetGame g, long userID, string name) {
			g.players.Add(new NetPlayer { playerID = NewID(), userID = userID, playerNum = -1, name = name, timeBank = g.gameTime });
		}

		string Join(NetGame g, Account me) {
			if (Seat(g, me.id) != null) return Ok(g);
			if (g.players.Count >= g.maxPlayers) throw new Refusal("The game is full");
			Sit(g, me.id, me.displayName);
			return Changed(g);
		}

		/// <summary>
		/// Stamps a lobby change, a public game turning Open or Full by its seats.
		/// </summary>
		string Changed(NetGame g) {
			if (g.status == NetGame.Status.Open || g.status == NetGame.Status.Full)
				g.status = g.players.Count >= g.maxPlayers ? NetGame.Status.Full : NetGame.Status.Open;
			Touch(g);
			return Ok(g);
		}

		static void Touch(NetGame g) {
			var now = DateTime.UtcNow;
			g.modifiedTime = now > g.modifiedTime ? now : g.modifiedTime.AddTicks(1);
			g.modifiedTimeStr = Stamp(g.modifiedTime);
		}

		/// <summary>
		/// Seats in a random order, unpicked colours drawn from the free ones, then the NewGame and
		/// SetPlayerSkill orders played as GameView.StartGame does.
		/// </summary>
		string Start(NetGame g) {
			var free = Gems.Standard.Select(c => (int)c).Except(g.players.Select(p => p.playerNum)).ToList();
			var seats = g.players.OrderBy(_ => random.Next()).ToList();
			var colors = new List<Gem>();
			foreach (var seat in seats) {
				if (seat.playerNum < 0) {
					seat.playerNum = free[random.Next(free.Count)];
					free.Remove(seat.playerNum);
				}
				colors.Add((Gem)seat.playerNum);
				seat.playerNum = colors.Count - 1;
			}
			var table = new Table { state = new GameState() };
			table.state.OnOrderCompleted += table.log.orders.Add;
			var setup = (GameSetupFlags)(g.flags & GameFlags.SkillModeMask);
			int target = g.Mode() == GameMode.Rush ? (int)(g.flags & GameFlags.TargetScoreMask) >> (int)GameFlags.TargetScoreOffset : 0;
			table.state.DoOrder(Order.NewGame(g.Mode(), target, colors, (int)setup));
			if (setup == GameSetupFlags.SkillModeCustom)
				foreach (var seat in seats.Where(s => s.PreferredSkill() != Skill.None))
					table.state.DoOrder(Order.SetPlayerSkill(seat.playerNum, seat.PreferredSkill()));
			table.state.authoritative = true;
			table.state.AutoAdvance();
			tables[g.gameID] = table;
			g.maxPlayers = g.players.Count;
			g.status = NetGame.Status.InProgress;
			Advance(g, table, null);
			return Ok(g);
		}

		/// <summary>
		/// Plays the bots' turns (and a bot stands in for a timed-out player on the seat and turn
		/// standIn) until a human is to play or the game ends; then the game's turn, status, log and
		/// stamp follow.
		/// </summary>
		void Advance(NetGame g, Table table, (int seat, int turn)? standIn) {
			GameState gs = table.state;
			int stuck = 0;
			while (!gs.gameIsOver && stuck < 3) {
				long user = SeatAt(g, gs.currentPlayerNum).userID;
				if (Array.IndexOf(botIDs, user) < 0) {
					if (standIn != (gs.currentPlayerNum, gs.turnNum)) break;
					user = BotFactory.NeophyteBotID;
				}
				IBot bot = BotFactory.CreateBot((int)user, new SysIRand(new System.Random(random.Next())));
				bot.BeginThink(gs, 0, null);
				int before = table.log.orders.Count;
				foreach (Order order in (bot.PreferredMoves ?? new Order[0]).ToList())
					if (gs.DoOrder(order) != OrderLegality.Legal) break;
				// A bot that finds nothing to do is asked again, as GameView does, but not forever.
				stuck = table.log.orders.Count > before ? 0 : stuck + 1;
			}
			if (gs.turnNum != table.turn) {
				table.turn = gs.turnNum;
				g.turnStartTime = DateTime.UtcNow;
				g.turnStartTimeStr = Stamp(g.turnStartTime);
			}
			g.activeUserID = SeatAt(g, gs.currentPlayerNum).userID;
			if (gs.gameIsOver) g.status = NetGame.Status.Finished;
			g.ordersJson = JsonUtility.ToJson(table.log);
			Touch(g);
		}

		static PageOfNetGame PageOf(List<NetGame> list, Pagination pag) {
			int per = pag.perPage > 0 ? pag.perPage : Pagination.defaultResultsPerPage;
			int count = Math.Max(1, (list.Count + per - 1) / per);
			var page = new Pagination(Math.Clamp(pag.page, 0, count - 1), per);
			return new PageOfNetGame { number = page.page, pageCount = count, data = list.Skip(page.Offset()).Take(per).ToList() };
		}

		void RenameSeats(Account acc) {
			foreach (var seat in games.SelectMany(g => g.players).Where(p => p.userID == acc.id)) seat.name = acc.displayName;
		}

		/// <summary>
		/// A deleted account keeps its seats, under NetPlayer.deletedUserID.
		/// </summary>
		void AnonymiseSeats(Account acc) {
			foreach (var seat in games.SelectMany(g => g.players).Where(p => p.userID == acc.id)) seat.userID = NetPlayer.deletedUserID;
		}

		/// <summary>
		/// Removes the games in which acc is the only human, and answers how many.
		/// </summary>
		int DeleteGames(Account acc) {
			return games.RemoveAll(g => g.players.Any(p => p.userID == acc.id) && g.players.All(p => p.userID == acc.id || p.userID < 0));
		}
	}
}
