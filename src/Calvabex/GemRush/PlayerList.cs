using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {
	public class PlayerList : MonoBehaviour {
		/// <summary>
		/// Set in the constructor, so the most recently constructed list wins.
		/// </summary>
		public static PlayerList one;
		
		public GameObject rushCriteria;
		public TextMeshProUGUI rushText;
		public GameObject crisisCriteria;
		public TextMeshProUGUI crisisText;
		
		public DwarfStatus viewpointPlayer;		// Might just be the player whose port is open
		public DwarfStatus currentPlayer;
		public List<DwarfStatus> dwarfDisplays;
		public RoundEndBar roundEndBar;		
		public Hideable expandControl;
		
		public float heightPerDwarf = 45;
		public float heightForBar = 6;
		public int layoutObjectsAboveDwarves;	// How many immediate child objects come before the dwarf statuses in the local space, which means they need sibling indexes to move around the laid out objects
		public Vector2 padding;
		public float slideTime = .4f;
		public LeanTweenType ease = LeanTweenType.easeInOutQuart;
		public SoundEffect skillSound;
		
		protected List<int> dwarfTweenID;	// Need one per dwarf
		protected int roundBarTweenID;

		public PlayerList() {
			one = this;
		}
		
		protected virtual void Start() {
			Button button;
			if (viewpointPlayer != null) {
				button = viewpointPlayer.portrait.GetComponent<Button>();
				if (button != null) {
					button.onClick.AddListener(() => { GameView.one.PanMapToViewpointPlayer(); });
				}
			}
			if (currentPlayer != null) {
				button = currentPlayer.portrait.GetComponent<Button>();
				if (button != null) {
					button.onClick.AddListener(() => { GameView.one.PanMapToCurrentPlayer(); });
				}
			}
			dwarfTweenID = new List<int>(dwarfDisplays.Count);
			for (int i = 0; i < dwarfDisplays.Count; i++) {
				button = dwarfDisplays[i].portrait.GetComponent<Button>();
				if (button != null) {
					// Copied per iteration so each listener pans to its own player, not the final
					// loop value.
					int playerNum = i;
					button.onClick.AddListener(() => { GameView.one.PanMapToPlayer(playerNum); });
				}
				dwarfTweenID.Add(0);
			}
			// Applied at start so the control begins in its hidden state.
			expandControl.Hide();	// Initialize to the state we want it hidden in
		}
		
		public void UpdateFromGameState(GameState gs = null) {
			if (gs == null) {
				gs = GameView.one.gameState;
			}
			if (gs == null) {
				return;
			}
			rushCriteria.SetActive(gs.mode == GameMode.Rush);
			rushText.text = gs.targetScore.ToString();
			crisisCriteria.SetActive(gs.mode == GameMode.Crisis);
			
			//   Create/hide/reposition DwarfStatus instances as needed
			int i = 0;
			// Extra displays are hidden when there are fewer players than displays.
			for (; i < dwarfDisplays.Count; i++) {
				if (i >= gs.players.Count) {
					dwarfDisplays[i].gameObject.SetActive(false);
				} else {
					dwarfDisplays[i].Set(i, gs);
				}
			}
			// Missing displays are cloned from the first one and get a tween slot each, keeping
			// dwarfTweenID index-aligned with dwarfDisplays.
			for (; i < gs.players.Count; i++) {
				DwarfStatus copy = GameObject.Instantiate(dwarfDisplays[0], dwarfDisplays[0].transform.parent, false);
				dwarfDisplays.Add(copy);
				copy.Set(i, gs);
				dwarfTweenID.Add(0);
			}
			
			// Check for cards being transmogrified
			foreach (var displayer in AllDwarfDisplays()) {
				if (displayer.hand != null) {
					foreach (var cardView in displayer.hand) {
						cardView.CheckTransmogrification(gs);
					}
				}
			}
			
			UpdateCurrentPlayer(gs);
		}
		
		/// <summary>
		/// Order matters. Hands are copied out of the shared current and viewpoint displays before
		/// they are reassigned, so the regular displays keep those cards.
		/// </summary>
		public void UpdateCurrentPlayer(GameState gs) {
			if (gs == null) {
				return;
			}
			// Crisis shows turns left out of 25, e.g. turn 20 shows 5.
			crisisText.text = (GameState.crisisTurns - gs.turnNum).ToString();
			bool changedCurrentPlayer = false;
			if (currentPlayer != null) {
				changedCurrentPlayer = (currentPlayer.playerNum != gs.currentPlayerNum);
				// Copy over the cards of the former current player, incase that wasn't the viewpoint player (since we are just going to throw away that display)
				if (changedCurrentPlayer && currentPlayer.hand != null && currentPlayer.playerNum >= 0) {
					if (viewpointPlayer == null || currentPlayer.playerNum != viewpointPlayer.playerNum) {
						dwarfDisplays[currentPlayer.playerNum].SyncHandTo(currentPlayer.hand.Cards());
						dwarfDisplays[currentPlayer.playerNum].gameObject.SetActive(true);
					}
				}
				currentPlayer.Set(gs.currentPlayerNum, gs);
			}
			if (viewpointPlayer != null) {
				// Copy over the cards of the former viewpoint player if they aren't going to be visible via the regular display after the switch
				if (viewpointPlayer.playerNum != GameView.one.ViewpointPlayerNum && viewpointPlayer.hand != null && viewpointPlayer.playerNum >= 0) {
					dwarfDisplays[viewpointPlayer.playerNum].SyncHandTo(viewpointPlayer.hand.Cards());
				}
				viewpointPlayer.Set(GameView.one.ViewpointPlayerNum, gs);
			}
			
			// Hide the regular display of the current player, since that dwarf is shown in the current player area
			dwarfDisplays[gs.currentPlayerNum].gameObject.SetActive(false);
			
			int siblingIndex = layoutObjectsAboveDwarves;
			Vector2 pos = padding;
			// The round-end bar goes on top when the current player closes the round.
			if (IsLastPlayerNum(gs.currentPlayerNum, gs)) {
				roundEndBar.transform.SetSiblingIndex(siblingIndex++);
				LeanTween.cancel(roundBarTweenID);
				roundBarTweenID = LeanTween.moveLocal(roundEndBar.gameObject, pos, slideTime).setEase(ease).uniqueId;
				pos.y -= heightForBar;
				roundEndBar.DisplayLastRound(gs.InFinalRound);
			}
			// Lays out the other players in turn order after the current one. Each gets a sibling
			// slot and slides to a stacked position; the bar goes after the round's last player.
			for (int i = 1; i < gs.players.Count; i++) {
				int j = (gs.currentPlayerNum + i) % gs.players.Count;
				dwarfDisplays[j].UpdateFromGameState(gs);	// Ordering is imporant here, hand spreading positions and sizes are managed by this call
				if (!dwarfDisplays[j].gameObject.activeSelf) {
					dwarfDisplays[j].gameObject.SetActive(true);
					dwarfDisplays[j].SyncHand(gs);
				}
				dwarfDisplays[j].transform.SetSiblingIndex(siblingIndex++);
				// Cancels the dwarf's previous slide so rapid turn changes don't fight over its
				// position.
				LeanTween.cancel(dwarfTweenID[j]);
				dwarfTweenID[j] = LeanTween.moveLocal(dwarfDisplays[j].gameObject, pos, slideTime).setEase(ease).uniqueId;
				pos.y -= heightPerDwarf;
				if (IsLastPlayerNum(j, gs)) {
					roundEndBar.transform.SetSiblingIndex(siblingIndex++);
					LeanTween.cancel(roundBarTweenID);
					roundBarTweenID = LeanTween.moveLocal(roundEndBar.gameObject, pos, slideTime).setEase(ease).uniqueId;
					pos.y -= heightForBar;
					roundEndBar.DisplayLastRound(gs.InFinalRound);
				}
			}
			LeanTween.cancel(expandControl.gameObject);
			LeanTween.moveLocal(expandControl.gameObject, pos, slideTime).setEase(ease);
			
			// Shine any active Caffeination skill when the current player changes to a player who has it
			if (changedCurrentPlayer && gs.CurrentPlayer.HasSkill(Skill.Caffeination)) {
				ShineSkill(gs.currentPlayerNum);
			}
		}
		
		/// <summary>
		/// The skill argument is ignored; whatever shine that player's display has is played.
		/// </summary>
		public void ShineSkill(Player player, Skill skill) {
			ShineSkill(player.playerNum);
		}
		
		public void ShineSkill(int playerNum) {
			foreach (var dwarfStatus in AllDwarfDisplays()) {
				if (dwarfStatus.playerNum == playerNum && dwarfStatus.skillShine != null) {
					dwarfStatus.skillShine.Play();
				}
			}
			if (skillSound != null) {
				skillSound.PlaySound();
			}
		}

		//  Due to the way things are structured, the spread objects used for
		//  card displays are managed within dwarf status objects.
		public void SyncCards(GameState gs) {
			foreach (var dwarfStatus in AllDwarfDisplays()) {
				dwarfStatus.SyncHand(gs);
			}
		}
		
		/// <summary>
		/// Crisis shows hands face up and Rush face down. An unknown mode changes nothing.
		/// </summary>
		public void SetMode(GameMode mode) {
			bool faceUp;
			switch (mode) {
			case GameMode.Crisis:		faceUp = true;	break;
			case GameMode.Rush:			faceUp = false; break;
			default:
			{
				Debug.LogError("Unrecognized game mode: " + mode, gameObject);
				return;
			}
			}
			if (currentPlayer != null) {
				currentPlayer.hand.faceUp = faceUp;
			}
			foreach (var dwarfStatus in dwarfDisplays) {
				dwarfStatus.hand.faceUp = faceUp;
			}
		}

		/// <summary>
		/// The viewpoint and current displays come first, then the regular ones. A player can
		/// appear more than once.
		/// </summary>
		private IEnumerable<DwarfStatus> AllDwarfDisplays() {
			if (viewpointPlayer != null) {
				yield return viewpointPlayer;
			}
			if (currentPlayer != null) {
				yield return currentPlayer;
			}
			foreach (var dwarfStatus in dwarfDisplays) {
				yield return dwarfStatus;
			}
		}
		
		/// <summary>
		/// Rush rounds end with the last seat. Crisis marks seat 24 mod player count, e.g. 4
		/// players gives seat 0.
		/// </summary>
		private bool IsLastPlayerNum(int playerNum, GameState gs) {
			switch (gs.mode) {
			case GameMode.Rush:
				{
				return playerNum + 1 == gs.players.Count;
				}
			case GameMode.Crisis:
				{
				return ((GameState.crisisTurns - 1) % gs.players.Count) == playerNum;
				}
			}
			Debug.LogError("Unrecognized game mode: " + gs.mode, gameObject);
			return playerNum + 1 == gs.players.Count;
		}
	}
}
