/*
 * Holds one player's state: hand, skill, score, turn counters and position, and raises events when
 * the position changes or points are added. The skill and the patience and prestidigitation
 * settings feed the derived move count and hand limits.
 */
using System;

namespace Calvabex.GemRush {
	public class Player {
		public enum Status {
			Playing = 0,
			Dropped,
			TimedOut,
		}

		public int playerNum;
		/// <summary>
		/// -1 means no cap; any value from 0 upward caps CurrentHandLimit.
		/// </summary>
		public int prestidigitationLimit = -1;
		public Gem colorGem;

		public CardPile hand;
		public Skill skill;
		public int score;
		public int turnsTaken;
		public int turnsScoring2plus;
		public int turnsScoring4plus;
		public GemGroup combinedDoorCost;
		public int[] recentDoorScores;
		const int recentDoorScoresCount = 3;
		public bool skillExhausted;
		public bool patience;
		public int cardsAtTurnStart;

		Loc _loc;
		public Status status;

		public event Action<Player> OnPlayerMoved;
		public event Action<Player, int> OnPointsEarned;

		public Player() {
			hand = new CardPile();
			skill = Skill.Unassigned;
			score = 0;
			_loc = Loc.Zero;
			turnsTaken = 0;
			turnsScoring2plus = 0;
			turnsScoring4plus = 0;
			combinedDoorCost = new GemGroup();
			recentDoorScores = new int[recentDoorScoresCount];
		}

		public Player(Gem color, int playerNum) : this() {
			this.playerNum = playerNum;
			colorGem = color;
		}

		public Loc Loc {
			get => _loc;
			// Raises OnPlayerMoved on every assignment, even when the value is unchanged.
			set {
				_loc = value;
				OnPlayerMoved?.Invoke(this);
			}
		}

		public int MovesPerTurn {
			get {
				if (HasSkill(Skill.Caffeination)) return 6;
				else return 3;
			}
		}

		public int MaxHandSize {
			get {
				int result = 4;
				if (HasSkill(Skill.Preservation)) ++result;
				return result;
			}
		}

		public int CurrentHandLimit {
			get {
				// Patience lifts the size cap, but a prestidigitation cap still applies: with
				// patience and a cap of 2, the limit is 2.
				int result = (patience ? int.MaxValue : MaxHandSize);
				if (prestidigitationLimit >= 0) {
					result = Math.Min(result, prestidigitationLimit);
				}
				return result;
			}
		}

		public bool IsPlaying() => status == Status.Playing;
		public bool HasSkill(Skill s) => skill == s;

		public void AddPoints(int amount) {
			score += amount;
			OnPointsEarned?.Invoke(this, amount);
		}

		public void RecordDoorScore(int pointsEarned) {
			// Shifts the scores one slot toward the end and drops the oldest, so index 0 is the
			// newest: [5,3,1] plus 7 gives [7,5,3].
			for (int i = recentDoorScores.Length - 1; i >= 1; --i) {
				recentDoorScores[i] = recentDoorScores[i-1];
			}
			recentDoorScores[0] = pointsEarned;
		}
	}
}
