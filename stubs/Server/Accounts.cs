// Stand-in for the game's server: accounts and sessions (api/login), notification receivers,
// achievements and the server time.
using System;
using System.Collections.Generic;
using System.Linq;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRushServer {
	public partial class StandInServer {
		class Account {
			public long id;
			public string loginName, displayName, password, email;
			public LoginTypes types;
			public Dictionary<string, int> achievements = new Dictionary<string, int>();
			public DateTime achModified = DateTime.UtcNow;
		}

		const int minApiVer = 1;
		readonly List<Account> accounts = new List<Account>();
		readonly Dictionary<long, Account> sessions = new Dictionary<long, Account>();
		readonly List<Receiver> receivers = new List<Receiver>();

		string Login(string method, string[] seg, string body) {
			string action = string.Join("/", seg.Skip(2));
			if (method != "POST") throw new Refusal("Unknown request: " + method + " login/" + action);
			switch (action) {
				case "":
					return Ok(Login(Read<LoginRequest>(body)));
				case "logout": {
					// An unknown session answers false, so a client can always log out.
					return Ok(sessions.Remove(Read<SessionToken>(body).key));
				}
				case "changename": {
					var req = Read<SessionAnd<string>>(body);
					var me = Me(req.token);
					if (req.data == null || !LoginRequest.LegalDisplayName(req.data)) throw new Refusal("Names need 2 to 32 characters");
					me.displayName = req.data;
					RenameSeats(me);
					return Ok(me.displayName);
				}
				case "changeemail": {
					var req = Read<StrongSessionAnd<string>>(body);
					var me = Strong(req);
					if (req.data == null || !LoginRequest.LegalEmail(req.data)) throw new Refusal("Enter Email");
					me.email = req.data;
					return Ok(me.id);
				}
				case "changepassword": {
					var req = Read<StrongSessionAnd<string>>(body);
					var me = Strong(req);
					if (string.IsNullOrEmpty(req.data)) throw new Refusal("Enter Password");
					me.password = req.data;
					return Ok(me.id);
				}
				case "addpassword": {
					var req = Read<SessionAnd<LoginRequest>>(body);
					var me = Me(req.token);
					string name = req.data.loginname ?? "";
					if (!LoginRequest.LegalLoginName(name)) throw new Refusal("Names need 2 to 32 characters");
					if (string.IsNullOrEmpty(req.data.password)) throw new Refusal("Enter Password");
					var holder = Find(name);
					if (holder != null && holder != me) throw new Refusal("That name is taken");
					me.loginName = name;
					me.password = req.data.password;
					me.types |= LoginTypes.Password;
					return Ok(Result(req.token.key, me));
				}
				case "passreset": {
					// Answered as if a mail went out; none is sent here.
					var req = Read<PassResetRequest>(body);
					if (req.email == null || !LoginRequest.LegalEmail(req.email)) throw new Refusal("Enter Email");
					return Ok(req.email);
				}
				case "delete": {
					var me = Strong(Read<StrongSession>(body));
					accounts.Remove(me);
					foreach (var key in sessions.Where(s => s.Value == me).Select(s => s.Key).ToList()) sessions.Remove(key);
					receivers.RemoveAll(r => r.userID == me.id);
					AnonymiseSeats(me);
					return Ok(me.id);
				}
				case "receivers": {
					var me = Me(Read<SessionToken>(body));
					return Ok(receivers.FindAll(r => r.userID == me.id));
				}
				case "receivers/add": {
					var req = Read<SessionAnd<ReceiverCreationRequest>>(body);
					var me = Me(req.token);
					var rec = receivers.Find(r => r.userID == me.id && r.style == req.data.style && r.address == req.data.address);
					if (rec == null) {
						rec = new Receiver { id = NewID(), userID = me.id, style = req.data.style, address = req.data.address, createdTime = DateTime.UtcNow };
						rec.CopyDatesToStrings();
						receivers.Add(rec);
					}
					rec.flags = req.data.flags;
					rec.nickname = req.data.nickname;
					return Ok(rec.id);
				}
				case "receivers/modify": {
					var req = Read<SessionAnd<ReceiverConfig>>(body);
					var rec = OwnReceiver(Me(req.token), req.data.id);
					rec.flags = req.data.flags;
					rec.nickname = req.data.nickname;
					return Ok(rec.id);
				}
				case "receivers/delete": {
					var req = Read<SessionAnd<long>>(body);
					receivers.Remove(OwnReceiver(Me(req.token), req.data));
					return Ok(req.data);
				}
			}
			throw new Refusal("Unknown request: login/" + action);
		}

		LoginResult Login(LoginRequest req) {
			if (req.apiVer < minApiVer) throw new Refusal("Please update the game", RespCode.UpdateRequired);
			switch (req.requestType) {
				case LoginRequest.RequestType.CheckAvailability:
					return Find(req.loginname) != null ? LoginResult.NameExists(req.loginname) : LoginResult.NameAvailable(req.loginname);
				case LoginRequest.RequestType.Login: {
					if (string.IsNullOrEmpty(req.loginname) && !string.IsNullOrEmpty(req.steamTicket)) break;
					var acc = Find(req.loginname);
					if (acc == null || string.IsNullOrEmpty(acc.password) || acc.password != req.password) throw new Refusal("Incorrect name or password");
					return Result(NewSession(acc), acc);
				}
				case LoginRequest.RequestType.Create: {
					req.loginname = req.loginname ?? "";
					if (!req.MeetsNameLengthRequirements()) throw new Refusal("Names need 2 to 32 characters");
					if (string.IsNullOrEmpty(req.password)) throw new Refusal("Enter Password");
					if (!string.IsNullOrEmpty(req.email) && !LoginRequest.LegalEmail(req.email)) throw new Refusal("Enter Email");
					if (Find(req.loginname) != null) throw new Refusal("That name is taken");
					var acc = new Account {
						id = NewID(), loginName = req.loginname, password = req.password, email = req.email, types = LoginTypes.Password,
						displayName = string.IsNullOrEmpty(req.displayname) ? req.loginname : req.displayname,
					};
					accounts.Add(acc);
					return Result(NewSession(acc), acc);
				}
			}
			// CreateOrLogin and ticket logins need Steam to vouch for the ticket.
			throw new Refusal("Steam sign-in is not available on this server");
		}

		Account Find(string loginName) {
			return accounts.Find(a => string.Equals(a.loginName, loginName, StringComparison.OrdinalIgnoreCase));
		}

		long NewSession(Account acc) {
			long key;
			do key = random.NextInt64(1, 1L << 53); while (sessions.ContainsKey(key));
			sessions[key] = acc;
			return key;
		}

		static LoginResult Result(long key, Account acc) {
			return new LoginResult(new SessionToken { key = key }, acc.id, acc.displayName) { loginTypes = acc.types };
		}

		Account Me(SessionToken token) {
			Account acc;
			if (token == null || !sessions.TryGetValue(token.key, out acc)) throw new Refusal("Not logged in", RespCode.NotLoggedIn);
			return acc;
		}

		/// <summary>
		/// The session's account, for actions that re-confirm its password.
		/// </summary>
		Account Strong(StrongSession req) {
			var me = Me(req.token);
			if (string.IsNullOrEmpty(me.password) || me.password != req.password) throw new Refusal("Incorrect password");
			return me;
		}

		Receiver OwnReceiver(Account me, long id) {
			var rec = receivers.Find(r => r.id == id && r.userID == me.id);
			if (rec == null) throw new Refusal("No such device");
			return rec;
		}

		/// <summary>
		/// Answers time, achievements and delete-all; the rest of api/gemrush are games.
		/// </summary>
		string GemRush(string method, string[] seg, string body) {
			string action = string.Join("/", seg.Skip(2));
			if (method == "GET" && action == "time") return Ok(Stamp(DateTime.UtcNow));
			if (method == "GET" && seg.Length == 4 && seg[2] == "ach") {
				var acc = accounts.Find(a => a.id.ToString() == seg[3]);
				if (acc == null) throw new Refusal("No such user");
				string data = new AchSerializer().SerializePairs(acc.achievements);
				return Ok(new AchievementData(acc.id, data, Stamp(acc.achModified)));
			}
			if (method == "POST" && action == "ach/add") {
				var req = Read<SessionAnd<string>>(body);
				var me = Me(req.token);
				foreach (string line in (req.data ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
					int sep = line.LastIndexOf(':');
					int progress;
					if (sep < 1 || !int.TryParse(line.Substring(sep + 1), out progress)) throw new Refusal("Bad achievement line: " + line);
					me.achievements[line.Substring(0, sep)] = progress;
				}
				me.achModified = DateTime.UtcNow;
				return Ok(me.achievements.Count);
			}
			if (method == "POST" && action == "ach/reset") {
				var me = Me(Read<SessionToken>(body));
				int removed = me.achievements.Count;
				me.achievements.Clear();
				me.achModified = DateTime.UtcNow;
				return Ok(removed);
			}
			if (method == "POST" && action == "deleteall") return Ok(DeleteGames(Strong(Read<StrongSession>(body))));
			return Games(method, seg, body);
		}
	}
}
