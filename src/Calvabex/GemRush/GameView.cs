/*
 * Drives the game screen: it owns the current GameState, turns player input into orders, applies
 * orders from the server, bots and replays to that state, and keeps every UI panel in step with
 * it. Each way of starting a game (net load, local save, tutorial, hotseat, bot loop, test
 * screens) builds or adopts a GameState, subscribes handlers with ConnectGameStateData, seats the
 * controllers, then calls ConnectGameStateUI and InitUI in that order. In a net game, local orders
 * go to unsentOrders, Update submits them into pendingOrders, and LoadNetGame moves them into
 * completedOrders once the server's log matches. Orders from the server or a bot wait in
 * inProgressOrders until Update applies them one per interval. Replay mode re-applies the combined
 * history with handlers muted, and achievement handlers record progress only for the local human
 * outside replays and unfinished tutorials.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.UI;
using Calvabex.GemRush.AI;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {

    // The MonoBehaviour attached to the game, containing all the
    // links to the player view and the interactive controls.
    public class GameView : MonoBehaviour {

        // This is the anchor point for all non-static references to a GameView
        public static GameView one;

        // How often to update the UI in the absence of other events, to work around
        // any failures in refresh triggers (or for animation through a range that
        // isn't directly controlled by this script, e.g. via an animator).
        public float refreshUIEvery = 5f;

        // Debug options
        public bool printOrders;
        /// <summary>
        /// printPhases logs each phase and the discard type of each subsequence; useThreadsForBots
        /// makes Update run each bot's BeginThink on a new Thread instead of inline.
        /// </summary>
        public bool printPhases;
        public bool useThreadsForBots;
        /// <summary>
        /// Set by UponBotFinishedThinking and read and cleared by Update on its next tick, which is
        /// where the message or log line for them appears.
        /// </summary>
        protected bool botStuck;
        protected bool botSkipped;

        // Time of last UI update (for periodic update purposes)
        private float lastUIRefreshTime;

        // Direct UI control references
        public Hideable uiOverlay;
        public MapView mapView;
        public PlayerList playerList;
        public Hideable playerListExpand;
        public CardSpread playerHand;
        public ContextInstruction contextInstruction;
        public ErrorMessage errorMessage;
        public GameObject viewpointSwitchButton;
        public GameObject actionButtonGroup;
        public GameObject burnButton;
        public GameObject burnArea;
        public Hideable skillUseIndicator;
        public Clock gameClock;
        public Hideable gameClockHideable;
        public ConstructionPanel constructionPanel;
        public RevealedCardsPanel revealedCardsPanel;
        public NameGemsPanel nameGemsPanel;
        public ScryingPoolPanel scryingPoolPanel;
        public YesNoPanel skillConfirmPanel;
        public WarpPanel warpPanel;
        public SwitchViewpointPanel switchViewpointPanel;
        public WinRushPanel winRushPanel;
        public WinCrisisPanel winCrisisPanel;
        public SkillDetail skillDetail;
        public RoomDetail roomDetail;
        public CardDetail cardDetail;
        public GameplayBasics gameplayBasics;
        public DiscardView discardView;
        public SoundEffect cardSelectSound;
        public SoundEffect roomAbilitySound;
        public SoundEffect warpSound;
        /// <summary>
        /// Fetched in Start, so all three are null before it runs. The replay interval is the
        /// number of seconds Update waits between applying queued orders and between automatic
        /// replay steps; the enlarge preference is flipped by the SizeUI button.
        /// </summary>
        private FloatPref replayIntervalPref;
        private Pref<bool> replayOnLoadPref;
        private Pref<bool> uiEnlargePref;

        // The game, network, and card view data
        public NetworkManager networkManager;
        /// <summary>
        /// Falls back to CardAreaManager.one in Start when not assigned; its AnimationFinishTime
        /// also holds back queued orders during a bot loop.
        /// </summary>
        public CardAreaManager cardAreaManager;
        /// <summary>
        /// string.Format patterns filled by ShowReplayTime, {0} with the 1-based position and {1}
        /// with the total.
        /// </summary>
        public string replayTurnPhrase = "Turn {0}/{1}";
        public string replayMovePhrase = "Move {0}/{1}";
        /// <summary>
        /// completedOrders is the confirmed history: offline, every order DidOrder sees; online,
        /// orders the server has acknowledged. pendingOrders were submitted and await confirmation,
        /// unsentOrders await submission in Update, and inProgressOrders hold server or bot orders
        /// that Update still has to apply one at a time.
        /// </summary>
        protected List<Order> completedOrders = new List<Order>();
        protected Queue<Order> inProgressOrders = new Queue<Order>();
        protected List<Order> pendingOrders = new List<Order>();
        protected List<Order> unsentOrders = new List<Order>();
        public Tutorial mainTutorial;
        private Tutorial activeTutorial;
        public GameObject demoOverlay;

        // Achievement Tracking
        public AchMgrMono achievementRef;
        /// <summary>
        /// True only while LoadNetGame rebuilds history, so orders replayed then earn no mid-game
        /// progress.
        /// </summary>
        protected bool loadingNetGame;
        /// <summary>
        /// Cleared by UponAchGameComplete and by LoadNetGame for an ended game this account had
        /// already hidden; every new game or load sets it again.
        /// </summary>
        protected bool gameEndAchievementsAvailable;

        // Returning [empty] if not in a context to check achievements
        protected AchievementManager achMgr {
            // Null whenever no achievementRef is assigned; AchievementsPossiblyAllowed checks this
            // before any handler calls NoteProgress.
            get {
                return achievementRef == null ? null : achievementRef.achMgr;
            }
        }

        // False if it's certain not to be an offline player on a local achievement device
        protected bool MidGameAchievementsAllowed(int achievingPlayerNum) {
            // During history reconstruction mid-game events are always refused; otherwise the
            // shared checks decide.
            if (loadingNetGame) return false;
            return AchievementsPossiblyAllowed(achievingPlayerNum);
        }

        // False if it's certain not to be an offline player on a local achievement device
        protected bool EndGameAchievementsAllowed(int achievingPlayerNum) {
            // End-of-game progress also requires the once-per-game flag to still be set.
            if (!gameEndAchievementsAvailable) return false;
            return AchievementsPossiblyAllowed(achievingPlayerNum);
        }

        /// <summary>
        /// Every condition must hold: no replay, an achievement manager, a game, controllers, the
        /// achieving seat controlled by the local human, and either no tutorial or a finished one.
        /// controllerForPlayer is indexed directly, so the player number must be in range.
        /// </summary>
        protected bool AchievementsPossiblyAllowed(int achievingPlayerNum) {
            if (replayMode) return false;
            if (achMgr == null) return false;
            if (gameState == null) return false;
            if (controlManager == null) return false;
            if (controlManager.controllerForPlayer[achievingPlayerNum] != controlManager.localHuman) return false;
            if (activeTutorial != null && !activeTutorial.TutorialIsOver()) return false;
            return true;
        }

        // The state of the game's rules
        public GameState gameState;
        /// <summary>
        /// Real time of the latest applied or attempted order; Update uses it to pace queued orders
        /// and replay steps, to delay autosave by three seconds, and to wait ten seconds after a
        /// bot-loop game ends before starting another.
        /// </summary>
        protected float lastOrderTimestamp;
        public ControlManager controlManager;
        /// <summary>
        /// Set only by StartBotGameLoop; it makes the viewpoint follow the current player, removes
        /// client control, and lets Update start a fresh bot game after one ends.
        /// </summary>
        public bool botLoop { get; protected set; }

        // Local resume functionality
        protected LocalSave localSave;
        /// <summary>
        /// Drive the autosave in Update; saveNeeded is raised by DidOrder and InitUI for offline
        /// non-tutorial games and cleared by LoadNetGame.
        /// </summary>
        protected float lastSavedTime;
        protected bool saveNeeded;

        // Replay functionality
        public GameObject replayToggle;
        public Hideable replayOverlay;
        public Hideable replayPausedDisplay;
        public TMP_Text replayTurnDisplay;
        public TMP_Text replayMoveDisplay;
        public TMP_Text replayIndexDisplay;
        public TMP_Text replayPrevOrderDisplay;
        public TMP_Text replayNextOrderDisplay;
        /// <summary>
        /// replayMode blocks client control and the queued-order loop, and makes DidOrder stop
        /// recording.
        /// </summary>
        protected bool replayMode;
        /// <summary>
        /// Stops only the timed auto-advance in Update; manual replay navigation still works while
        /// paused.
        /// </summary>
        protected bool replayPaused;
        /// <summary>
        /// While set, every GameState event handler below returns at once, so a jump produces no
        /// animations, sounds or history records.
        /// </summary>
        protected bool performingReplayJump;
        /// <summary>
        /// -1 means no order has been applied yet; otherwise this is the index of the last order of
        /// the combined history that gameState reflects.
        /// </summary>
        protected int replayIndex; // an index into Order history
        /// <summary>
        /// Filled together by PrecalculateReplayTurnBoundaries: entry k holds the first order index
        /// of turn k, and the matching entry of replayTurnPlayerNum holds the player taking that
        /// turn.
        /// </summary>
        protected List<int> replayTurnStarts; // indices of orders that start each turn
        protected List<int> replayTurnPlayerNum; // which player is taking a move

        /// <summary>
        /// Length of the combined history: confirmed orders, then pending, then unsent, the same
        /// sequence ReplayOrder indexes.
        /// </summary>
        protected int ReplayOrderCount {
            get {
                return completedOrders.Count + pendingOrders.Count + unsentOrders.Count;
            }
        }

        /// <summary>
        /// Maps one index across the three lists in that order by subtracting each list's length.
        /// With 10 completed, 2 pending and 1 unsent order, index 11 gives pendingOrders[1], index
        /// 12 gives unsentOrders[0], and index 13 throws with "Accessing replay 1 past the end".
        /// </summary>
        protected Order ReplayOrder(int index) {
            int compCount = completedOrders.Count;
            if (index < compCount) {
                return completedOrders[index];
            }
            index -= compCount;
            int pendCount = pendingOrders.Count;
            if (index < pendCount) {
                return pendingOrders[index];
            }
            index -= pendCount;
            int unsentCount = unsentOrders.Count;
            if (index < unsentCount) {
                return unsentOrders[index];
            }
            index -= unsentCount;
            throw new System.IndexOutOfRangeException("Accessing replay " + (index + 1) + " past the end");
        }

        // Overlays that hide the game
        public Hideable[] otherScreens;
        // This is different from overlays because it's customized game-leaving UI rather than
        // a generic informational overlay
        public PauseMenu pauseMenu;
        // Clicking any of these will usually hide them
        public Hideable[] hideOnAnyKey;

        // The player whose point of view is being presented (not necessarily the acting player).
        // -1 if they are a nonplaying viewer, or we currently are between games.
        private int _currentViewpoint = -1;
        /// <summary>
        /// Reports -1 whenever there is no game, even if _currentViewpoint still holds an older
        /// seat.
        /// </summary>
        public int ViewpointPlayerNum {
            get {
                if (gameState == null) return -1;
                return _currentViewpoint;
            }
        }

        /// <summary>
        /// Null for a nonplaying viewer or without a game; otherwise the Player at the viewpoint
        /// seat.
        /// </summary>
        public Player ViewpointPlayer {
            get {
                int num = ViewpointPlayerNum;
                if (num >= 0) {
                    return gameState.players[num];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when the controller list is missing or the seat lies outside it.
        /// </summary>
        public PlayerController ViewpointController {
            get {
                int num = ViewpointPlayerNum;
                if (controlManager != null && controlManager.controllerForPlayer != null && num >= 0 && num < controlManager.controllerForPlayer.Count) {
                    return controlManager.controllerForPlayer[num];
                }
                return null;
            }
        }

        /// <summary>
        /// In a bot loop the view simply follows the current player. Otherwise seats are scanned
        /// starting at the current player and wrapping round, and the first local human wins: with
        /// 4 players, current player 2 and local humans at 0 and 3, the candidates are 2 then 3, so
        /// 3 is chosen. Returns -1 without a game, controllers or any local human.
        /// </summary>
        public int DesiredViewpoint {
            get {
                if (gameState != null && controlManager != null) {
                    if (botLoop) {
                        return gameState.currentPlayerNum;
                    }
                    for (int i = 0; i < gameState.players.Count; i++) {
                        int candidate = (gameState.currentPlayerNum + i) % gameState.players.Count;
                        if (controlManager.TypeOfPlayer(candidate) == PlayerControlType.LocalHuman) {
                            return candidate;
                        }
                    }
                }
                return -1;
            }
        }

        // Whether local user interaction is currently valid
        public bool ClientHasControl {
            // Most input methods below check this first; a nonplaying viewer never matches the
            // current player, so it never has control.
            get {
                return gameState != null && !replayMode && ViewpointPlayerNum == gameState.currentPlayerNum && !gameState.gameIsOver && !botLoop;
            }
        }

        // Whether the local user is allowed to use keyboard commands
        public bool HasFocus { get; private set; }

        /// <summary>
        /// First hideOnAnyKey entry that is shown and active in the hierarchy, or null; Update
        /// hides it on any button press.
        /// </summary>
        private Hideable VisibleModal {
            get {
                foreach (Hideable hideable in hideOnAnyKey) {
                    if (!hideable.Hidden && hideable.gameObject.activeInHierarchy) {
                        return hideable;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same search over otherScreens; a visible one only takes focus away in Update.
        /// </summary>
        private Hideable VisibleOtherScreen {
            get {
                foreach (Hideable hideable in otherScreens) {
                    if (!hideable.Hidden && hideable.gameObject.activeInHierarchy) {
                        return hideable;
                    }
                }
                return null;
            }
        }

        // The player whose controls we're using
        private bool autoCamera = true;
        /// <summary>
        /// Set only by manual pans while the client lacks control; Update turns autoCamera back on
        /// ten seconds later.
        /// </summary>
        private float lastManualMoveTimestamp;
        /// <summary>
        /// Rewired player 0, fetched in Start; every button check in Update reads it through
        /// ViewpointInput.
        /// </summary>
        private Rewired.Player rewiredPlayer;
        public Rewired.Player ViewpointInput { get { return rewiredPlayer; } }

        // List of cards currently selected for a non-move action
        public List<CardView> selectedHandCards = new List<CardView>();

        /// <summary>
        /// A bot separate from the ones the control manager assigns to seats; only CheckBot and
        /// ExecuteLastBotPlan use it.
        /// </summary>
        private DrawBot<PlanWithDraws> testBot = new DrawBot<PlanWithDraws>(UnityIRand.Instance, 20);

        /// <summary>
        /// Assigns the static anchor on construction, so GameView.one points at the most recently
        /// constructed instance.
        /// </summary>
        public GameView() {
            one = this;
        }

        // Use this for initialization
        void Start() {
            // Instantiate
            controlManager = new ControlManager();
            // Input for every seat is read from Rewired player 0.
            rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
            if (cardAreaManager == null) {
                cardAreaManager = CardAreaManager.one;
            }

            // Falls back to the viewpoint player's hand. That hand gets both click handlers, and
            // each checks the phase itself: SelectHand acts for skill targets, discards, builds
            // and warps, SelectBurn only in an uninterrupted Burn phase. The other dwarves' hands
            // take only burn clicks.
            if (playerHand == null) playerHand = playerList.viewpointPlayer.hand;
            playerList.viewpointPlayer.hand.spread.onClick += SelectHand;
            playerList.viewpointPlayer.hand.spread.onClick += SelectBurn;
            foreach (DwarfStatus dd in playerList.dwarfDisplays) {
                dd.hand.spread.onClick += SelectBurn;
            }

            // Activate complex UI elements, hiding the detail views
            constructionPanel.gameObject.SetActive(true);
            // Panels are activated so their scripts run, and the detail views are then hidden with
            // Hide(0f) so they start out invisible.
            revealedCardsPanel.gameObject.SetActive(true);
            nameGemsPanel.gameObject.SetActive(true);
            scryingPoolPanel.gameObject.SetActive(true);
            skillConfirmPanel.gameObject.SetActive(true);
            warpPanel.gameObject.SetActive(true);
            switchViewpointPanel.gameObject.SetActive(true);
            winRushPanel.gameObject.SetActive(true);
            winCrisisPanel.gameObject.SetActive(true);
            skillDetail.gameObject.SetActive(true);
            skillDetail.Hide(0f);
            roomDetail.gameObject.SetActive(true);
            roomDetail.Hide(0f);
            cardDetail.gameObject.SetActive(true);
            cardDetail.Hide(0f);
            gameplayBasics.gameObject.SetActive(true);
            gameplayBasics.Hide(0f);
            discardView.gameObject.SetActive(true);
            discardView.Hide(0f);

            // Collect UI preferences
            replayIntervalPref = PrefManager.fPref("ReplayInterval");
            replayOnLoadPref = PrefManager.Get<bool>("ReplayOnLoad");
            uiEnlargePref = PrefManager.Get<bool>("UI.Enlarge");

            // Load save data if exists
            localSave = new LocalSave("localSave.dat");
            // Any existing save is read now; IsLocalSaveDataAvailable and LoadLocalSave use the
            // result later.
            localSave.LoadFile();
            // A far-past save time makes the fifteen-second check in Update true from the start,
            // so the first autosave happens on the first Update after saveNeeded is raised.
            lastSavedTime = -9999f;
            saveNeeded = false;

            // Synchronize Graphic models
            UpdateEntireUI();
        }

        /// <summary>
        /// Runs thingToDo once after the delay through a coroutine on this component; a null action
        /// ends the coroutine without waiting.
        /// </summary>
        public void DoAfterDelay(float delayInSeconds, System.Action thingToDo) {
            StartCoroutine(CoDoAfterDelay(delayInSeconds, thingToDo));
        }

        IEnumerator CoDoAfterDelay(float delayInSeconds, System.Action thingToDo) {
            if (thingToDo != null) {
                yield return new WaitForSeconds(delayInSeconds);
                thingToDo();
            }
        }

        // Request an exit from the game application
        public void QuitToDesktop() {
            // The title screen handles quitting when one exists; otherwise the application quits
            // directly.
            if (TitleScreen.one != null) {
                TitleScreen.one.Quit();
            } else {
                Application.Quit();
            }
        }

        // Resync all components with updated GameState, or the lack of one
        public void UpdateEntireUI() {
            // The full update rebuilds map state from scratch and skips pawn animations, whereas
            // SoftUpdateUI only refreshes views that track the state incrementally. Card panels,
            // hands and pile sizes are resynced after the soft update.
            if (gameState != null) {
                mapView.SyncToGameView(this);
                mapView.UpdateAllPawnPositions(gameState);
                mapView.SkipAllAnimations();
                if (replayMode) {
                    ShowReplayTime();
                }
            }
            // The soft update already syncs the player list and panels
            SoftUpdateUI();
            revealedCardsPanel.SyncCards(this);
            nameGemsPanel.SyncGems(this);
            if (gameState != null) {
                playerList.SetMode(gameState.mode);
                playerList.SyncCards(gameState);
                cardAreaManager.SyncPileSizes(gameState);
                cardAreaManager.SyncTopDiscard(gameState);
            }
        }

        /// <summary>
        /// Called after order follow-ups, viewpoint changes and by the periodic timer in Update;
        /// the timestamp is taken first so Update measures refreshUIEvery from here.
        /// </summary>
        public void SoftUpdateUI() {
            lastUIRefreshTime = Time.realtimeSinceStartup;
            // Sync items that have an infrastructure for it
            playerList.UpdateFromGameState(gameState);
            contextInstruction.UpdateFromGameView(this);
            skillUseIndicator.SetVisible(UsingSkill);
            constructionPanel.UpdateFromGameView(this);
            revealedCardsPanel.UpdateFromGameView(this);
            nameGemsPanel.UpdateFromGameView(this);
            scryingPoolPanel.UpdateFromGameView(this);
            skillConfirmPanel.UpdateFromGameView(this);
            warpPanel.UpdateFromGameView(this);
            switchViewpointPanel.UpdateFromGameView(this);
            winRushPanel.UpdateFromGameView(this);
            winCrisisPanel.UpdateFromGameView(this);
            // Get card areas to recalculate if still valid
            RemoveIllegalHandSelections();

            if (gameState != null) {
                mapView.SyncConstruction(gameState);
                mapView.UpdateAllDoors(gameState);
                // Pawns are clickable only during a Swap subsequence.
                mapView.SetPawnsClickable(gameState.subseq != null && gameState.subseqPhase == SubseqPhase.Swap);
                mapView.CreateRoute(gameState);
                // Move buttons show only for the controlling client in the Move phase; the burn
                // button only in Crisis mode during an uninterrupted Burn phase.
                actionButtonGroup.SetActive(ClientHasControl && gameState.Phase == TurnPhase.Move);
                burnButton.SetActive(ClientHasControl && gameState.Phase == TurnPhase.Burn && gameState.subseq == null && gameState.mode == GameMode.Crisis);
                // We must lock burnArea away if Rush Mode; see note about turn indicators on WinCrisisPanel's prefab for the nuance
                burnArea.SetActive(gameState.mode == GameMode.Crisis);

                // Burn marks come from gameState.consideredCardIDs, so every displayed hand marks
                // the same cards. Each DisplayAllMarks call sits left of the OR so it still runs
                // after sound is already true, and one sound plays if any call returns true.
                if (gameState.Phase == TurnPhase.Burn && gameState.subseq == null) {
                    bool sound = false;
                    System.Predicate<Card> everConsidered = (card) => {
                        return gameState.consideredCardIDs.Contains(card.id);
                    };
                    foreach (DwarfStatus dwarfDisplay in playerList.dwarfDisplays) {
                        sound = dwarfDisplay.hand.DisplayAllMarks(everConsidered) || sound;
                    }
                    sound = playerList.viewpointPlayer.hand.DisplayAllMarks(everConsidered) || sound;
                    sound = playerList.currentPlayer.hand.DisplayAllMarks(everConsidered) || sound;
                    if (sound && cardSelectSound != null) cardSelectSound.PlaySound();
                }

                // The clock shows only for a net game outside replay.
                gameClockHideable.SetVisible(networkManager.PlayingNetGame && !replayMode);
                // The replay toggle is hidden during tutorials; the parent layout is rebuilt only
                // when its active state actually flips.
                if (replayToggle != null && replayToggle.activeSelf != (activeTutorial == null)) {
                    replayToggle.SetActive(activeTutorial == null);
                    LayoutRebuilder.MarkLayoutForRebuild(replayToggle.transform.parent as RectTransform);
                }
            }
            // In Rush mode the switch button is offered when the viewpoint differs from
            // DesiredViewpoint, no switch panel is open and the game is running. Outside Rush, or
            // without a button, the viewpoint is allowed to change directly.
            if (viewpointSwitchButton != null && gameState != null && gameState.mode == GameMode.Rush) {
                viewpointSwitchButton.SetActive(_currentViewpoint != DesiredViewpoint && !switchViewpointPanel.Open && !gameState.gameIsOver);
            } else {
                if (viewpointSwitchButton != null) viewpointSwitchButton.SetActive(false);
                AllowViewpointChange();
            }

            if (!discardView.Hidden) {
                discardView.RedrawFromGameView(this);
            }
        }

        /// <summary>
        /// Moves _currentViewpoint toward DesiredViewpoint and re-renders. In Rush mode an assigned
        /// viewpoint is only cleared to -1 here, and the desired seat is set by a later call, so a
        /// Rush switch passes through a nonplayer view. Outside Rush it jumps directly, and the
        /// nested SoftUpdateUI call stops recursing once the values match.
        /// </summary>
        public void AllowViewpointChange() {
            int desired = DesiredViewpoint;
            if (_currentViewpoint != desired) {
                if (gameState != null && gameState.mode == GameMode.Rush && _currentViewpoint != -1) {
                    _currentViewpoint = -1;
                } else {
                    _currentViewpoint = desired;
                }
                SoftUpdateUI();
                PanMapToCurrentPlayer(false);
            }
        }

        /// <summary>
        /// Only pans made while the client lacks control suspend the automatic camera; Update
        /// restores it after ten seconds and PanMapToCurrentPlayer restores it at once.
        /// </summary>
        public void ManualMovement() {
            if (!ClientHasControl) {
                autoCamera = false;
                lastManualMoveTimestamp = Time.realtimeSinceStartup;
            }
        }

        public void StartingTurn(Player player) {
            // This has to be done async in the UI, because the move route may not be reset for the animations
            // to complete
            if (performingReplayJump) {
                // Skip all animations
                return;
            }
            mapView.UpdateAllPawnPositions(null);
            // The camera follows only when the viewpoint has already settled; a controlling client
            // always regains the automatic camera at the start of its own turn.
            if (DesiredViewpoint == _currentViewpoint) {
                if (ClientHasControl) autoCamera = true;
                if (autoCamera) PanMapToCurrentPlayer();
            }
        }

        // Load a NetGame into being the current GameState and display it. Any orders which were already in the GameView are matched first
        // in case they coincide. forceNew true/false indicates whether the GameView should be refreshed even if the orders sent coincide
        // with existing plans
        public void LoadNetGame(NetGame newNetGame, bool forceNew = false, bool suggestReplay = false) {
            // A null game is ignored. Otherwise the load either extends the current history in
            // place and returns early, or rebuilds the whole GameState from the server's order
            // log.
            if (newNetGame == null) {
                return;
            }

            // If this load stops the forward advancement of the game, set up special states accordingly
            ClearSpecialStates();

            // No reason to save a net game
            saveNeeded = false;
            // The clock is bound to this game and shown; the other entry points hide it.
            gameClock.Game = newNetGame;
            gameClockHideable.Show();

            // It's only possible we haven't seen the end of the game until the server confirms we did
            gameEndAchievementsAvailable = true;

            // If this user hid the game, and the game is over, they aren't due any achievement for a notification they'll never see
            NetPlayer ourAccountRec = null;
            // This account's record is found by user ID. For an ended game, the game is hidden
            // through the network manager if it wasn't already; if it was already hidden,
            // end-of-game achievements are withheld.
            if (newNetGame.players != null) {
                ourAccountRec = newNetGame.players.Find((p) => {
                    return p.userID == networkManager.OurUserID;
                });
                if (newNetGame.HasEnded() && ourAccountRec != null) {
                    if ((ourAccountRec.flags & NetPlayer.Flags.Hide) == 0) {
                        networkManager.HideGame(newNetGame.gameID);
                    } else {
                        gameEndAchievementsAvailable = false;
                    }
                }
            }

            // Parse game history
            string json = newNetGame.ordersJson;
            // An unparsable log leaves the current state untouched and clears end-game eligibility
            // before returning.
            OrderLog log = JsonUtility.FromJson<OrderLog>(json);
            if (log == null) {
                // Valid even on failure - protects against subtle race condition
                gameEndAchievementsAvailable = false;
                return;
            }

            // If we haven't been forced and it seems like we have a superset of game history, just fill in the rest,
            // meanwhile logging warnings about actually conflicting history.
            if (!forceNew && gameState != null && log.orders != null && completedOrders.Count <= log.orders.Count) {
                // Controllers are rebuilt only while seats are unknown and the server now lists
                // players, followed by a viewpoint update.
                if (controlManager.UnknownPlayers && newNetGame.players != null && newNetGame.players.Count > 0) {
                    // Because this is perceptible, only update control types when necessary
                    controlManager.InitFromNetGame(newNetGame, networkManager.OurUserID);
                    AllowViewpointChange();
                }
                bool continuable = true;
                // Every order the client already holds must equal the server's at the same index,
                // compared with !=; the first mismatch logs a warning and disables the incremental
                // path.
                for (int i = 0; i < completedOrders.Count; i++) {
                    if (completedOrders[i] != log.orders[i]) {
                        continuable = false;
                        Debug.LogWarning(string.Format("Server disagrees with game history at #{0}; client has {1} but server has {2}", i, completedOrders[i], log.orders[i]));
                        break;
                    }
                }
                if (continuable) {
                    // Walks the server log from the end of confirmed history. With 5 confirmed, 2
                    // pending, 1 in progress and a log of 10: log orders 5 and 6 confirm the
                    // pending ones, order 7 matches the in-progress one, and orders 8 and 9 are
                    // queued.
                    int index = completedOrders.Count;
                    // Move any pending orders now confirmed into the game history
                    while (index < log.orders.Count && pendingOrders.Count > 0) {
                        // A pending order that differs from the server's forces a full rebuild; a
                        // match moves it from pendingOrders into completedOrders.
                        if (pendingOrders[0] != log.orders[index]) {
                            Debug.LogError(string.Format("Server order ({0}) conflicts with pending order ({1}); discarding {2} pending orders and reloading", log.orders[index], pendingOrders[0], pendingOrders.Count));
                            continuable = false;
                            break;
                        } else {
                            completedOrders.Add(pendingOrders[0]);
                            pendingOrders.RemoveAt(0);
                        }
                        index++;
                    }
                    // Assume the in-progress orders will catch up the rest of the way
                    foreach (Order iproc in inProgressOrders) {
                        // In-progress orders are only compared here, not applied; they stay queued
                        // for Update.
                        if (index >= log.orders.Count) {
                            break;
                        }
                        if (log.orders[index] != iproc) {
                            Debug.LogError(string.Format("Server order ({0}) conflicts with in-progress order ({1}); discarding {2} in-progress orders and reloading", log.orders[index], iproc, inProgressOrders.Count));
                            continuable = false;
                            break;
                        }
                        index++;
                    }
                    // New server orders are queued rather than applied now, so Update plays them
                    // out at the paced interval.
                    if (continuable) {
                        // Everything added fits in the in-progress orders
                        while (index < log.orders.Count) {
                            inProgressOrders.Enqueue(log.orders[index]);
                            index++;
                        }
                        return;

                    }
                    // Any conflict shows this message and falls through to the full rebuild below.
                    errorMessage.ShowMessage("Synchronizing with server...");
                } else {
                    errorMessage.ShowMessage("Synchronizing with server...");
                }
            }

            // Full GameState generation
            try {
                // Any orders processed between the start of this block and the end are from history reconstruction; don't yell about them
                loadingNetGame = true;
                // History is replayed into a fresh state before ConnectGameStateData subscribes
                // handlers, so DidOrder and the view handlers see none of these orders. Illegal
                // orders are logged and reported, but loading continues.
                gameState = new GameState();
                gameState.trackAchievements = true;
                foreach (Order o in log.orders) {
                    OrderLegality legality = gameState.DoOrder(o);
                    if (legality != OrderLegality.Legal) {
                        // This is always a program bug - the server should never let this history through
                        Debug.LogError(legality + " when loading net order " + o);
                        errorMessage.ShowMessage("Server sent invalid game instructions");
                    }
                }
                // Convert the net data to a view of dwarves and teams
                if (newNetGame.players == null || newNetGame.players.Count == 0) {
                    // This game wasn't ready to commit to teams yet; show the current state as unknown game state
                    controlManager.InitUnknown(gameState.players.Count);
                } else {
                    // There's a place for every color to sit down and look at the results
                    controlManager.InitFromNetGame(newNetGame, networkManager.OurUserID);
                }
                // Reconstruction is finished before subscriptions, seating and UI setup;
                // ConnectGameStateData also empties all four order lists.
                ConnectGameStateData();
                ConnectGameStateUI();
                InitUI();
                // Assigned after ConnectGameStateData replaced completedOrders with an empty list;
                // the parsed log list itself becomes the confirmed history.
                completedOrders = log.orders;
                Debug.Log(string.Format("Loaded net game ID {0} on turn {1} with {2} orders", newNetGame.gameID, gameState.turnNum, log.orders.Count));
                // A replay starts only for forced or suggested loads with the ReplayOnLoad
                // preference enabled, and it begins after the viewpoint player's last turn.
                if (forceNew || suggestReplay) {
                    if (replayOnLoadPref.Value) {
                        ReplaySinceLastViewpointTurn();
                    }
                }
            } finally {
                // Cleared in finally so an exception during reconstruction can't leave mid-game
                // achievements switched off.
                loadingNetGame = false;
            }
        }

        /// <summary>
        /// Resets all order lists and subscribes the history and phase handlers. Orders applied
        /// after this call reach DidOrder, which is why StartGame calls it before the new-game
        /// order.
        /// </summary>
        private void ConnectGameStateData() {
            completedOrders = new List<Order>();
            inProgressOrders.Clear();
            pendingOrders.Clear();
            unsentOrders.Clear();
            gameState.OnOrderCompleted += DidOrder;
            gameState.OnOrderGenerated += GenOrder;
            gameState.OnBeginPhase += StartingPhase;
        }

        /// <summary>
        /// Resets replay, selection and skill state, then subscribes the view and achievement
        /// handlers, so orders applied before this call produce no animation or achievement
        /// progress. When the discard area is a CardStack it is cleared on every gem shuffle.
        /// </summary>
        private void ConnectGameStateUI() {
            SetReplayModeWithoutUpdates(false);
            selectedHandCards.Clear();
            UsingSkill = false;
            // Needs to be reset to -1 separate from InitUI() so that SoftUpdateUI() can be
            // called before the effects of the current viewpoint changes are fully finalized.
            // This is necessary due to the way constructing ongoing games from orders involves
            // each GameState it passes through and doing SoftUpdateUI(), but we can't allow
            // briefly-passed-through GameStates to initialize the viewpoint.
            _currentViewpoint = -1;
            gameState.OnOrderFollowupCompleted += FinishedOrderFollowup;
            gameState.OnStartTurn += StartingTurn;
            gameState.OnBeginSubsequence += StartingSubsequence;
            gameState.OnWarp += UponWarp;
            gameState.OnSkillUsed += UponSkillUsed;
            gameState.map.OnRoomAdded += UponRoomAdded;
            gameState.OnTentativeMove += UponTentativeMove;
            gameState.OnRealMove += UponRealMove;
            gameState.OnCardsMoved += UponCardsMoved;
            CardStack cards = cardAreaManager.discard as CardStack;
            if (cards != null) {
                gameState.OnShuffleGems += cards.Clear;
            }
            // Achievements
            gameState.OnConstructionFinished += UponAchConstructionFinished;
            gameState.OnPointsEarned += UponAchPoints;
            gameState.OnCardsKept += UponAchCardsKept;
            gameState.OnTurnComplete += UponAchTurnComplete;
            gameState.OnGameComplete += UponAchGameComplete;
        }

        /// <summary>
        /// Clears the map, rebuilds everything, centres instantly on the current player and settles
        /// the viewpoint. Offline non-tutorial games then copy seating and history into the local
        /// save and flag an autosave.
        /// </summary>
        private void InitUI() {
            mapView.Clear();
            UpdateEntireUI();
            PanMapToCurrentPlayer(true);
            AllowViewpointChange();

            if (activeTutorial == null && !networkManager.PlayingNetGame) {
                localSave.Sync(controlManager, completedOrders);
                saveNeeded = true;
            }
        }

        /// <summary>
        /// A tutorial game leaves any net game, is authoritative, and seats every player as
        /// hotseat; the tutorial then filters input in TryOrder. End-of-game achievements stay
        /// possible, but AchievementsPossiblyAllowed refuses all progress until the tutorial is
        /// over.
        /// </summary>
        public void StartTutorial() {
            ClearSpecialStates();

            // When this happens, an online game isn't being played anymore
            networkManager.ForgetNetGame();

            activeTutorial = mainTutorial;
            activeTutorial.Begin();

            gameClockHideable.Hide();

            gameState = new GameState();
            ConnectGameStateData();
            // They invited you to try this, so my assumption is it wasn't expected to spoil the game
            gameEndAchievementsAvailable = true;

            gameState.trackAchievements = true;
            gameState.authoritative = true;
            gameState.StartTutorialGame();
            controlManager.InitHotseat(gameState.players.Count());
            ConnectGameStateUI();

            InitUI();
        }

        /// <summary>
        /// Dropping the tutorial re-enables the replay toggle, autosave and achievement checks that
        /// test activeTutorial.
        /// </summary>
        private void ClearTutorial() {
            if (activeTutorial != null) {
                activeTutorial.Suspend();
                activeTutorial = null;
            }
        }

        /// <summary>
        /// Every entry point calls this first: it ends bot-loop mode, hides the demo overlay and
        /// suspends any tutorial.
        /// </summary>
        private void ClearSpecialStates() {
            botLoop = false;
            if (demoOverlay != null) demoOverlay.SetActive(false);
            ClearTutorial();
        }

        // Quickie testing function to start game immediately.
        public void StartBotGameLoop() {
            ClearSpecialStates();

            // When this happens, an online game isn't being played anymore
            networkManager.ForgetNetGame();

            GameMode mode = GameMode.Crisis;
            // Integer Random.Range excludes its upper bound, so these games have 1 to 7 players,
            // each with a randomly selected standard gem and an adept bot.
            int playerCount = Random.Range(1, 8);
            var gems = Gems.Standard.SelectRandom(playerCount);
            List<PlayerControlType> types = new List<PlayerControlType>();
            for (int i = 0; i < playerCount; i++) {
                types.Add(PlayerControlType.BotAdept);
            }
            StartGame(mode, gems, types, null);
            // Set after StartGame, because StartGame calls ClearSpecialStates, which resets it.
            botLoop = true;
            if (demoOverlay != null) demoOverlay.SetActive(true);
        }

        // Quickie testing function to start game immediately.
        public void StartGame() {
            // Two-seat Crisis game with default hotseat seating.
            Gem[] gems = new Gem[] { Gem.Soulstone, Gem.Electrum };
            StartGame(GameMode.Crisis, gems);
        }

        /// <summary>
        /// Wraps mode and colors in a new-game order.
        /// </summary>
        public void StartGame(GameMode mode, IEnumerable<Gem> colors, IEnumerable<PlayerControlType> controlTypes = null, IEnumerable<Skill> preAssignedSkills = null) {
            StartGame(Order.NewGame(mode, colors), controlTypes, preAssignedSkills);
        }

        /// <summary>
        /// Builds an authoritative local game: subscribe handlers, apply the new-game order, apply
        /// optional skill orders, then AutoAdvance. Without controlTypes every seat gets default
        /// hotseat control.
        /// </summary>
        public void StartGame(Order newGameOrder, IEnumerable<PlayerControlType> controlTypes = null, IEnumerable<Skill> preAssignedSkills = null) {
            ClearSpecialStates();

            gameClockHideable.Hide();

            selectedHandCards.Clear();
            UsingSkill = false;

            gameState = new GameState();
            ConnectGameStateData();
            gameEndAchievementsAvailable = true;
            gameState.trackAchievements = true;
            // Needs to be reset to -1 separate from InitUI() so that SoftUpdateUI() can be
            // called before the effects of the current viewpoint changes are fully finalized
            _currentViewpoint = -1;

            // Handlers are already subscribed, so when no net game is active this order enters
            // completedOrders through DidOrder.
            gameState.DoOrder(newGameOrder);
            if (preAssignedSkills != null) {
                // Position in preAssignedSkills is the seat, and Skill.None only skips that seat:
                // the list [None, X, None] assigns X to player 1 alone. Entries beyond the player
                // count log a warning and stop the loop; a rejected skill order is only logged.
                int i = -1;
                foreach (Skill skill in preAssignedSkills) {
                    i++;
                    if (skill == Skill.None) continue;
                    if (i >= gameState.players.Count) {
                        Debug.LogWarning("More skill assignments than players; p = " + i, gameObject);
                        break;
                    }
                    Order skillOrder = Order.SetPlayerSkill(i, skill);
                    OrderLegality skillLegality = gameState.DoOrder(skillOrder);
                    if (skillLegality != OrderLegality.Legal) {
                        Debug.LogWarning("Couldn't set player skill with order: " + skillOrder + " because " + skillLegality);
                    }
                }
            }
            // Authority is granted only after the setup orders; Update starts bots only for an
            // authoritative state.
            gameState.authoritative = true;
            gameState.AutoAdvance();
            if (controlTypes != null) {
                controlManager.InitHotseat(controlTypes);
            } else {
                controlManager.InitHotseat(gameState.players.Count);
            }

            ConnectGameStateUI();
            InitUI();
        }

        /// <summary>
        /// True when the file read in Start yielded data.
        /// </summary>
        public bool IsLocalSaveDataAvailable() {
            return (localSave.data != null);
        }

        /// <summary>
        /// Rebuilds an offline game from saved orders. Missing save data returns false before
        /// anything is cleared; an illegal order aborts with gameState set to null and an optional
        /// "Save data is corrupt" message.
        /// </summary>
        public bool LoadLocalSave(ErrorMessage errorDisplay = null) {
            if (localSave == null || localSave.data == null || localSave.data.orders == null) {
                return false;
            }
            ClearSpecialStates();
            gameClockHideable.Hide();
            gameState = new GameState();
            ConnectGameStateData();
            gameEndAchievementsAvailable = true;
            gameState.trackAchievements = true;
            Debug.LogFormat("Loading local save with {0} players and {1} orders", localSave.data.controlTypes.Count, localSave.data.orders.Count);
            // This loop is very similar to the one which generates a game history from the server,
            // as used by LoadNetGame(), but flagged as local only
            for (int i = 0; i < localSave.data.orders.Count; i++) {
                // Handlers are already subscribed, so when no net game is active each reloaded
                // order is recorded again by DidOrder.
                Order o = localSave.data.orders[i];
                OrderLegality legality = gameState.DoOrder(o);
                if (legality != OrderLegality.Legal) {
                    Debug.LogError(string.Format("Local load attempt failed on order #{0} ({1}) because {2}", i, o, legality));
                    if (errorDisplay != null) {
                        errorDisplay.ShowMessage("Save data is corrupt");
                    }
                    gameState = null;
                    return false;
                }
            }
            gameState.authoritative = true;
            gameState.AutoAdvance();
            controlManager.InitHotseat(localSave.data.controlTypes);
            ConnectGameStateUI();
            InitUI();
            return true;
        }

        /// <summary>
        /// Adopts the given state as it is, without touching its authoritative flag, and wires it
        /// up like any new game.
        /// </summary>
        public void LoadGameState(GameState newGameState, IEnumerable<PlayerControlType> controlTypes = null) {
            ClearSpecialStates();
            gameClockHideable.Hide();
            selectedHandCards.Clear();
            UsingSkill = false;
            gameState = newGameState;
            ConnectGameStateData();
            if (controlTypes != null) {
                controlManager.InitHotseat(controlTypes);
            } else {
                controlManager.InitHotseat(gameState.players.Count);
            }
            ConnectGameStateUI();
            InitUI();
        }

        // Create a winning Crisis game and start it showing realistic results on the win screen
        // @param playerCount Size of the game, between 2 and 7
        public void TestCrisisWinScreen(int playerCount) {
            // Seating is set before the new-game order here. The gems are the first playerCount
            // Gem values, cast from 0 upward. Scores are 10 to 20 because integer Random.Range(0,
            // 11) yields 0 to 10, and the game is forced over so the win panel shows.
            ClearSpecialStates();
            gameClockHideable.Hide();
            selectedHandCards.Clear();
            UsingSkill = false;

            List<Gem> gems = new List<Gem>();
            for (int i = 0; i < playerCount; i++) {
                gems.Add((Gem)i);
            }
            gameState = new GameState();
            ConnectGameStateData();
            gameState.authoritative = true;
            controlManager.InitHotseat(gems.Count());
            gameState.DoOrder(Order.NewGame(GameMode.Crisis, gems));
            for (int i = 0; i < gameState.players.Count; i++) {
                gameState.players[i].score = 10 + Random.Range(0, 11);
            }
            gameState.gameIsOver = true;
            ConnectGameStateUI();
            InitUI();
        }

        // Create a winning Rush game and start it showing realistic results on the win screen
        // @param playerCount Size of the game, between 2 and 7
        public void TestRushWinScreen(int playerCount) {
            // Same construction as the Crisis test, in Rush mode.
            ClearSpecialStates();
            gameClockHideable.Hide();
            selectedHandCards.Clear();
            UsingSkill = false;

            List<Gem> gems = new List<Gem>();
            for (int i = 0; i < playerCount; i++) {
                gems.Add((Gem)i);
            }
            gameState = new GameState();
            ConnectGameStateData();
            gameState.authoritative = true;
            controlManager.InitHotseat(gems.Count());
            gameState.DoOrder(Order.NewGame(GameMode.Rush, gems));
            for (int i = 0; i < gameState.players.Count; i++) {
                gameState.players[i].score = 10 + Random.Range(0, 11);
            }
            gameState.gameIsOver = true;
            ConnectGameStateUI();
            InitUI();
        }

        // Create a tied Rush game and start it showing the results on the win screen
        // @param playerCount Size of the game, between 2 and 7
        public void TestTieWinScreen(int playerCount) {
            ClearSpecialStates();
            gameClockHideable.Hide();
            selectedHandCards.Clear();
            UsingSkill = false;

            List<Gem> gems = new List<Gem>();
            for (int i = 0; i < playerCount; i++) {
                gems.Add((Gem)i);
            }
            gameState = new GameState();
            ConnectGameStateData();
            gameState.authoritative = true;
            controlManager.InitHotseat(gems.Count());
            gameState.DoOrder(Order.NewGame(GameMode.Rush, gems));
            for (int i = 0; i < gameState.players.Count; i++) {
                // Every player gets exactly 10, so all scores are equal.
                gameState.players[i].score = 10;
            }
            gameState.gameIsOver = true;
            ConnectGameStateUI();
            InitUI();
        }

        /// <summary>
        /// Single gateway for local orders. With a tutorial, an order must be legal and also what
        /// the tutorial expects, and every rejection returns WrongPhase whatever the real cause.
        /// AdvanceTutorial orders only step the tutorial and never reach the game state. Accepted
        /// orders are applied, and in a net game queued in unsentOrders for Update to submit.
        /// </summary>
        public OrderLegality TryOrder(Order order) {
            if (activeTutorial != null) {
                OrderLegality tutorialLegality = gameState.CanDoOrder(order);
                if (tutorialLegality != OrderLegality.Legal) {
                    ReportIllegalOrder(tutorialLegality, order);
                    return OrderLegality.WrongPhase;
                } else if (activeTutorial.OrderAllowed(order)) {
                    activeTutorial.AdvanceWithOrder(order);
                    if (order.type == OrderType.AdvanceTutorial) {
                        return OrderLegality.Legal;
                    }
                } else {
                    if (activeTutorial.ExpectedOrderType() == OrderType.AdvanceTutorial) {
                        errorMessage.ShowMessage("Click \"Continue\" to proceed");
                    } else {
                        errorMessage.ShowMessage("Follow the tutorial instructions");
                    }
                    Debug.Log("Tutorial expected " + activeTutorial.requiredOrders[activeTutorial.currentStep]);
                    return OrderLegality.WrongPhase;
                }
            } else if (order.type == OrderType.AdvanceTutorial) {
                errorMessage.ShowMessage("Trying to advance tutorial, but no tutorial is active");
                return OrderLegality.WrongPhase;
            }
            OrderLegality result = gameState.DoOrder(order);
            if (result != OrderLegality.Legal) {
                Debug.LogFormat("{0} stopped {1}", result, order);
                ReportIllegalOrder(result, order);
                SoftUpdateUI();
            } else {
                // The timestamp is refreshed in both branches so pacing and autosave count from
                // this order.
                if (networkManager.PlayingNetGame) {
                    lastOrderTimestamp = Time.realtimeSinceStartup;
                    unsentOrders.Add(order);
                } else {
                    lastOrderTimestamp = Time.realtimeSinceStartup;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a legality code to a player-facing message; codes the UI normally prevents also log
        /// a warning, and WrongPhase, Subsequence and NeedReverseDoor choose their wording from the
        /// current phase or subsequence.
        /// </summary>
        private void ReportIllegalOrder(OrderLegality problem, Order order) {
            switch (problem) {
                case OrderLegality.UnrecognizedOrder:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("Unrecognized: " + order.type);
                    break;
                case OrderLegality.ProcessingFailure:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("Processing Failure: " + order);
                    break;
                case OrderLegality.WrongPhase:
                    switch (gameState.Phase) {
                        case TurnPhase.Discard:
                            errorMessage.ShowMessage("First, discard down to your hand limit");
                            break;
                        case TurnPhase.Build:
                            errorMessage.ShowMessage("Either pay for construction or cancel");
                            break;
                        case TurnPhase.Burn:
                            errorMessage.ShowMessage("You must burn cards to continue");
                            break;
                        default:
                            errorMessage.ShowMessage("You can't do that right now");
                            break;
                    }
                    break;
                case OrderLegality.Subsequence:
                    if (gameState.subseq == GameState.buildDraw) {
                        errorMessage.ShowMessage("Choose the new room's rotation");
                    } else {
                        errorMessage.ShowMessage("Must resolve the current ability first");
                    }
                    break;
                case OrderLegality.SubsequenceType:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("That order doesn't apply to this subsequence type");
                    break;
                case OrderLegality.WrongMode:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("You can't do that in " + gameState.mode + " mode");
                    break;
                case OrderLegality.MovementInsufficient:
                    errorMessage.ShowMessage("Not enough movement");
                    break;
                case OrderLegality.NoPath:
                    errorMessage.ShowMessage("There is no valid movement path to there");
                    break;
                case OrderLegality.NoDoor:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("There is no door in that direction");
                    break;
                case OrderLegality.NoRoom:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("There is no room at that location");
                    break;
                case OrderLegality.Tunnel:
                    errorMessage.ShowMessage("You can't stop in a tunnel");
                    break;
                case OrderLegality.AlreadyBuilt:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("There is already a room there");
                    break;
                case OrderLegality.TileUnspecified:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("First choose a room tile");
                    break;
                case OrderLegality.NeedReverseDoor:
                    if (gameState.subseq != null && gameState.subseqPhase == SubseqPhase.MysticElevator) {
                        errorMessage.ShowMessage("The Mystic Elevator must connect to an existing room");
                    } else {
                        errorMessage.ShowMessage("You need a door facing the way you came in");
                    }
                    break;
                case OrderLegality.TooManyChoices:
                    errorMessage.ShowMessage("You've selected too many");
                    break;
                case OrderLegality.TooFewChoices:
                    errorMessage.ShowMessage("You haven't selected enough");
                    break;
                case OrderLegality.DuplicateChoice:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("You can't select the same thing more than once");
                    break;
                case OrderLegality.CardMissing:
                    Debug.LogWarning(problem + " legality - this probably indicates a bug");
                    errorMessage.ShowMessage("That card is not available");
                    break;
                case OrderLegality.WrongCardCount:
                // Both deprecated codes share one message.
                case OrderLegality.WrongNameCount:
                    Debug.LogWarning(problem + " legality is deprecated");
                    errorMessage.ShowMessage("You've selected the wrong amount");
                    break;
                case OrderLegality.GemsInsufficient:
                    errorMessage.ShowMessage("The gems on the selected cards do not cover the cost");
                    break;
                case OrderLegality.IrrelevantCard:
                    errorMessage.ShowMessage("Every card must include a relevant gem");
                    break;
                case OrderLegality.MustBeEmpty:
                    errorMessage.ShowMessage("The selected room must be empty");
                    break;
                case OrderLegality.MustHavePlayer:
                    errorMessage.ShowMessage("The selected room must contain a player");
                    break;
                case OrderLegality.MustHaveAbility:
                    errorMessage.ShowMessage("That room has no ability");
                    break;
                case OrderLegality.InvalidTarget:
                    errorMessage.ShowMessage("That target is not valid");
                    break;
                case OrderLegality.SkillAlreadyUsed:
                    errorMessage.ShowMessage("You can only use that skill once per turn");
                    break;
                case OrderLegality.SkillPassive:
                    errorMessage.ShowMessage("That skill will be used automatically (hold for info)");
                    break;
                case OrderLegality.GameOver:
                    errorMessage.ShowMessage("The game has ended");
                    break;
                default:
                    errorMessage.ShowMessage(problem + "");
                    break;
            }
        }

        /// <summary>
        /// Runs after an order and its follow-up effects: dismisses any error, refreshes the soft
        /// UI, plays the room ability sound for UseRoom and, with the automatic camera, pans to a
        /// chosen location or to the room being built.
        /// </summary>
        private void FinishedOrderFollowup(Order order) {
            if (performingReplayJump) {
                return;
            }
            errorMessage.Dismiss();
            SoftUpdateUI();
            switch (order.type) {
                case OrderType.UseRoom:
                    if (roomAbilitySound != null) roomAbilitySound.PlaySound();
                    break;
            }
            if (autoCamera) {
                switch (order.type) {
                    case OrderType.ChooseLocation:
                        mapView.PanTo(order.GetArgsAsLoc());
                        break;
                    case OrderType.Build:
                    case OrderType.ChooseRotation:
                        if (gameState.Phase == TurnPhase.Build || gameState.Phase == TurnPhase.Enter) {
                            // The room being built lies one step from the tentative position in
                            // buildDirection; GoFrom returns null when there is no neighbor there,
                            // and then the camera stays put.
                            Loc? builtAt = gameState.map.GoFrom(gameState.tentativeMove, gameState.buildDirection);
                            if (builtAt != null) {
                                mapView.PanTo((Loc)builtAt);
                            }
                        }
                        break;
                }
            }
        }

        private void DidOrder(Order order) {
            if (performingReplayJump) {
                // We don't need to record actions to replay or save game when they're
                // part of a replay
                return;
            }
            // Offline and outside replays every completed order joins the history used for saving
            // and replays, and an autosave is flagged unless a tutorial is active. Net games fill
            // completedOrders from server confirmations instead.
            if (!networkManager.PlayingNetGame && !replayMode) {
                completedOrders.Add(order);
                if (activeTutorial == null) saveNeeded = true;
            }
            if (printOrders) Debug.Log("Did: " + order);
        }

        // Separating completed and generated order announcements allows for
        // an important interstitial step where the client chooses whether
        // to send the message to the server and for the server to assess
        // whether the order is valid
        private void GenOrder(Order order) {
            if (performingReplayJump) {
                // We don't need to record actions to replay or save game when they're
                // part of a replay
                return;
            }
        }

        private void StartingPhase(TurnPhase phase) {
            if (performingReplayJump) {
                return;
            }
            if (printPhases) Debug.Log("Phase: " + phase);
        }

        private void StartingSubsequence(Subsequence sub) {
            if (performingReplayJump) {
                return;
            }
            if (printPhases) Debug.Log("Subsequence with discard: " + sub.discard);
            revealedCardsPanel.UpdateFromGameView(this);
            // A subsequence that discards the whole hand preselects every card, but only for the
            // controlling client.
            if (ClientHasControl && sub.discard == DiscardType.All) {
                SelectWholeHand();
            }
        }

        /// <summary>
        /// Every handler below returns at once during a replay jump, so jumps are silent and leave
        /// the map to the full rebuild that follows them.
        /// </summary>
        private void UponWarp(Player player) {
            if (performingReplayJump) {
                return;
            }
            if (warpSound != null) {
                warpSound.PlaySound();
            }
        }

        private void UponSkillUsed(Player player, Skill skill) {
            if (performingReplayJump) {
                return;
            }
            playerList.ShineSkill(player, skill);
        }

        private void UponRoomAdded(Loc loc, IRoom room) {
            if (performingReplayJump) {
                // We don't need to record actions to replay or save game when they're
                // part of a replay
                return;
            }
            mapView.AddRoom(loc, room);
        }
         
        /// <summary>
        /// Tentative and real moves animate the pawn the same way, passing the state for route
        /// context.
        /// </summary>
        private void UponTentativeMove(Player player, Loc loc) {
            if (performingReplayJump) {
                return;
            }
            mapView.MovePawn(player.playerNum, loc, gameState);
        }

        private void UponRealMove(Player player, Loc loc) {
            if (performingReplayJump) {
                return;
            }
            mapView.MovePawn(player.playerNum, loc, gameState);
        }

        /// <summary>
        /// Card moves between locations are animated by the card area manager.
        /// </summary>
        private void UponCardsMoved(IEnumerable<int> cardIDs, CardLocation from, CardLocation to) {
            if (performingReplayJump) {
                return;
            }
            cardAreaManager.MoveCards(cardIDs, from, to, gameState);
        }
         
        /// <summary>
        /// Scripted coroutine that tries a fixed order sequence through TryOrder, half a second
        /// between steps and one second after each completed build. Results are ignored, so a
        /// rejected step only shows its error and the script carries on.
        /// </summary>
        IEnumerator DemoOrders() {
            WaitForSeconds beat = new WaitForSeconds(0.5f);
            WaitForSeconds pause = new WaitForSeconds(1f);
            yield return pause;
            TryOrder(Order.BuildInDir(Direction.East));
            yield return beat;
            TryOrder(new Order(OrderType.ChooseCard, (int[])null));
            yield return beat;
            TryOrder(Order.RotateTile(1));
            yield return beat;
             
            TryOrder(Order.BuildInDir(Direction.North));
            yield return beat;
            TryOrder(new Order(OrderType.ChooseCard, (int[])null));
            yield return beat;
            TryOrder(Order.RotateTile(0));
            yield return beat;
             
            TryOrder(Order.BuildInDir(Direction.East));
            yield return beat;
            TryOrder(new Order(OrderType.ChooseCard, (int[])null));
            yield return beat;
            TryOrder(Order.RotateTile(2));
            yield return beat;
            TryOrder(new Order(OrderType.DefaultAction));
            yield return pause;
             
            TryOrder(Order.BuildInDir(Direction.South));
            yield return beat;
            TryOrder(new Order(OrderType.ChooseCard, (int[])null));
            yield return beat;
            TryOrder(Order.RotateTile(3));
            yield return beat;
            TryOrder(new Order(OrderType.DefaultAction));
            yield return pause;
             
            TryOrder(Order.ToLoc(new Loc(1, 1)));
            yield return beat;
            TryOrder(Order.BuildInDir(Direction.North));
            yield return beat;
            TryOrder(new Order(OrderType.ChooseCard, (int[])null));
            yield return beat;
            TryOrder(Order.RotateTile(0));
            yield return beat;
            TryOrder(new Order(OrderType.DefaultAction));
        }

        /// <summary>
        /// For the current player the camera targets tentativeMove, the planned position, rather
        /// than the pawn's committed Loc. Out-of-range seats do nothing.
        /// </summary>
        public void PanMapToPlayer(int playerNum, bool instant = false) {
            if (gameState != null && mapView != null && playerNum >= 0 && playerNum < gameState.players.Count) {
                if (playerNum == gameState.currentPlayerNum) {
                    mapView.PanTo(gameState.tentativeMove, instant);
                } else {
                    mapView.PanTo(gameState.players[playerNum].Loc, instant);
                }
            }
        }

        public void PanMapToCurrentPlayer(bool instant = false) {
            if (gameState != null) {
                // Explicitly panning to the current player re-enables the automatic camera.
                autoCamera = true;
                PanMapToPlayer(gameState.currentPlayerNum, instant);
            }
        }

        public void PanMapToViewpointPlayer(bool instant = false) {
            int viewpointNum = ViewpointPlayerNum;
            if (viewpointNum >= 0) {
                PanMapToPlayer(viewpointNum, instant);
            }
        }

        public void Confirm() {
            if (ClientHasControl) {
                TryOrder(new Order(OrderType.Confirm));
            }
        }

        /// <summary>
        /// While a card-targeting skill is pending, Cancel withdraws it with a UseSkill order
        /// carrying -1 instead of a card ID. Otherwise a legal Cancel order also clears the hand
        /// selection.
        /// </summary>
        public void Cancel() {
            if (ClientHasControl) {
                if (UsingSkill) {
                    UsingSkill = false;
                    skillUseIndicator.Hide();
                    if (Skills.TargetsCard(gameState.CurrentPlayer.skill)) {
                        TryOrder(new Order(OrderType.UseSkill, -1));
                    } else {
                        Debug.LogWarning("Canceling skill with unexpected targeting requirements");
                    }
                    contextInstruction.UpdateFromGameView(this);
                } else {
                    OrderLegality orderResult = TryOrder(new Order(OrderType.Cancel));
                    if (orderResult == OrderLegality.Legal) {
                        UnselectWholeHand();
                    }
                }
            }
        }

        public void MoveTo(Loc loc) {
            if (ClientHasControl) {
                if (gameState != null && gameState.tentativeMove != loc) {
                    TryOrder(Order.ToLoc(loc));
                }
            }
        }

        /// <summary>
        /// A door into empty space means building: the pawn first moves to the room when it isn't
        /// there, and the build order is sent only if that move was legal. A door into an existing
        /// room is a plain move there.
        /// </summary>
        public void UseDoor(Loc roomLoc, Direction doorDirection) {
            if (ClientHasControl) {
                Loc? neighbor = gameState.map.GoFrom(roomLoc, doorDirection);
                if (neighbor == null) {
                    Debug.LogWarning("Tried to use non-traversable door");
                } else if (gameState.map[(Loc)neighbor] == null) {
                    if (gameState.tentativeMove != roomLoc) {
                        OrderLegality orderResult = TryOrder(Order.ToLoc(roomLoc));
                        if (orderResult == OrderLegality.Legal) {
                            TryOrder(Order.BuildInDir(doorDirection));
                        }
                    } else {
                        TryOrder(Order.BuildInDir(doorDirection));
                    }
                } else {
                    MoveTo((Loc)neighbor);
                }
            }
        }

        public bool UsingSkill { get; protected set; }

        public void BeginUseSkill() {
            if (ClientHasControl) {
                // An exhausted skill is refused first; card-targeting skills toggle targeting
                // mode, and any other skill only shows a message because it acts on its own.
                if (gameState.CurrentPlayer.skillExhausted) {
                    errorMessage.ShowMessage("You can only use that skill once per turn");
                    return;
                }
                if (Skills.TargetsCard(gameState.CurrentPlayer.skill)) {
                    if (UsingSkill) {
                        Cancel();
                    } else {
                        UsingSkill = true;
                        skillUseIndicator.Show();
                        contextInstruction.UpdateFromGameView(this);
                    }
                } else {
                    errorMessage.ShowMessage("That skill will be used automatically (hold for info)");
                }
            }
        }

        public void SelectHand(GameObject go) {
            SelectHandCard(go.GetComponent<CardView>());
        }

        /// <summary>
        /// The click applies in the first matching mode: a pending card-targeting skill takes the
        /// card as its target; discard and build contexts toggle the card in a multi-card
        /// selection; in the Move phase a card currently showing Warpstone toggles as the single
        /// warp card. overrideControlLock lets Update display a bot's choices without client
        /// control.
        /// </summary>
        public void SelectHandCard(CardView cardView, bool overrideControlLock = false) {
            if (!ClientHasControl && !overrideControlLock) {
                return;
            }
            if (cardView == null) {
                Debug.LogWarning("Tried to select null card");
                return;
            }
            if (UsingSkill && Skills.TargetsCard(gameState.CurrentPlayer.skill)) {
                UsingSkill = false;
                skillUseIndicator.Hide();
                TryOrder(new Order(OrderType.UseSkill, cardView.card.id));
                contextInstruction.UpdateFromGameView(this);
            } else if (HandSelectionHypotheticallyActive()) {
                // Toggling flips both the mark and the list membership; the construction panel is
                // refreshed in the Build phase because its totals depend on the selection.
                if (selectedHandCards.Contains(cardView)) {
                    playerHand.DisplayMarked(cardView, false);
                    selectedHandCards.Remove(cardView);
                } else {
                    playerHand.DisplayMarked(cardView, true);
                    selectedHandCards.Add(cardView);
                }
                if (gameState.Phase == TurnPhase.Build) {
                    constructionPanel.UpdateFromGameView(this);
                }
                if (cardSelectSound != null) cardSelectSound.PlaySound();
            } else if (WarpPossible() && cardView.card.CurrentGems(gameState, gameState.CurrentPlayer).Contains(Gem.Warpstone)) {
                if (selectedHandCards.Contains(cardView)) {
                    playerHand.DisplayMarked(cardView, false);
                    selectedHandCards.Remove(cardView);
                } else {
                    // Only one card can be selected to Warp - selecting clears the currently selected card
                    selectedHandCards.Clear();
                    selectedHandCards.Add(cardView);
                    playerHand.DisplayAllMarks(selectedHandCards);
                }
                warpPanel.UpdateFromGameView(this);
                if (cardSelectSound != null) cardSelectSound.PlaySound();
            }
        }

        /// <summary>
        /// The warp panel is refreshed too, since its state follows the selection.
        /// </summary>
        public void UnselectWholeHand() {
            selectedHandCards.Clear();
            playerHand.DisplayAllMarks(selectedHandCards);
            warpPanel.UpdateFromGameView(this);
        }

        public void SelectWholeHand() {
            selectedHandCards.Clear();
            // Adds every CardView in the viewpoint hand.
            selectedHandCards.AddRange(playerHand);
            playerHand.DisplayAllMarks(selectedHandCards);
        }

        // Remove any stale references to cards that are no longer in the client's hand
        public void RemoveIllegalHandSelections() {
            // Without control, selection and skill targeting are dropped entirely. Otherwise the
            // list is walked from the end so RemoveAt doesn't shift unvisited entries, and null
            // views or cards no longer in the viewpoint hand are removed.
            if (ViewpointPlayer == null || !ClientHasControl) {
                selectedHandCards.Clear();
                UsingSkill = false;
                skillUseIndicator.Hide();
            } else {
                for (int i = selectedHandCards.Count - 1; i >= 0; i--) {
                    if (selectedHandCards[i] == null || !ViewpointPlayer.hand.Contains(selectedHandCards[i].card)) {
                        selectedHandCards.RemoveAt(i);
                    }
                }
            }
        }

        public void ConfirmHandSelection() {
            if (ClientHasControl) {
                // The Warpstone toggle on the open construction panel switches the order to
                // ConstructWithWarpstone. Card IDs go in selection order, and a rejected order
                // keeps the selection so the player can adjust it.
                OrderType construct = OrderType.ChooseCard;
                if (constructionPanel.Open && constructionPanel.forceUseWarpstone != null && constructionPanel.forceUseWarpstone.isOn) {
                    construct = OrderType.ConstructWithWarpstone;
                }
                Order decision = new Order(construct, selectedHandCards.Select((cv) => { return cv.card.id; }));
                OrderLegality orderResult = TryOrder(decision);
                if (orderResult != OrderLegality.Legal) {
                    return;
                }
                UnselectWholeHand();
            }
        }

        public void ConfirmWarp() {
            if (ClientHasControl) {
                Order decision = new Order(OrderType.Warp, selectedHandCards.Select((cv) => { return cv.card.id; }));
                OrderLegality orderResult = TryOrder(decision);
                // Selection clears only on success, but the warp panel is refreshed either way.
                if (orderResult == OrderLegality.Legal) {
                    selectedHandCards.Clear();
                }
                warpPanel.UpdateFromGameView(this);
            }
        }

        public void CancelWarp() {
            if (ClientHasControl) {
                UnselectWholeHand();
                warpPanel.UpdateFromGameView(this);
            }
        }

        public bool HandSelectionActive() {
            if (!ClientHasControl) return false;
            return HandSelectionHypotheticallyActive();
        }

        // Check if hand selection applies, regardless of whether this client is the active player
        public bool HandSelectionHypotheticallyActive() {
            // Subsequences may accept hand select even outside of a specific turn phase
            if (gameState.subseq != null) {
                // An active subsequence decides alone: only its Discard phase accepts hand
                // selections, whatever the turn phase.
                switch (gameState.subseqPhase) {
                    case SubseqPhase.Discard:
                        return true;
                    default:
                        return false;
                }
            }
            switch (gameState.Phase) {
                case TurnPhase.Discard:
                case TurnPhase.Build:
                    return true;
                default:
                    return false;
            }
        }

        public bool WarpPossible() {
            if (!ClientHasControl) {
                return false;
            }
            // Warping needs control, no subsequence, the Move phase and a tentative room at a
            // nonzero distance from the player.
            if (gameState.subseq == null && gameState.Phase == TurnPhase.Move && gameState.TentativeRoom.distFromPlayer != 0) {
                return true;
            }
            return false;
        }

        public void UseRoom() {
            if (ClientHasControl) {
                TryOrder(Order.UseRoom);
            }
        }

        public void DefaultAction() {
            if (ClientHasControl) {
                TryOrder(Order.DefaultAction);
            }
        }

        public void SelectBurn(GameObject go) {
            SelectBurnCard(go.GetComponent<CardView>());
        }

        /// <summary>
        /// Toggles the clicked card in gameState.consideredCardIDs through a ConsiderCards order,
        /// so the selection lives in the game state and SoftUpdateUI draws it. With [4, 7]
        /// considered, clicking 7 sends [4] and clicking 9 sends [4, 7, 9]. Cards in any displayed
        /// hand can be clicked.
        /// </summary>
        public void SelectBurnCard(CardView cv) {
            if (ClientHasControl && gameState.Phase == TurnPhase.Burn && gameState.subseq == null && cv != null) {
                int clicked = cv.card.id;
                // Used booleans only to indicate set membership
                bool foundIt = false;
                List<int> newSelect = new List<int>();
                foreach (int sel in gameState.consideredCardIDs) {
                    if (sel == clicked) {
                        foundIt = true;
                    } else {
                        newSelect.Add(sel);
                    }
                }
                if (!foundIt) {
                    newSelect.Add(clicked);
                }
                TryOrder(new Order(OrderType.ConsiderCards, newSelect));
            }
        }

        /// <summary>
        /// Burns exactly the considered set as a ChooseCard order.
        /// </summary>
        public void BurnConsideredCards() {
            if (ClientHasControl) {
                TryOrder(new Order(OrderType.ChooseCard, gameState.consideredCardIDs));
            }
        }

        public void MoveElevator(Loc destination) {
            if (ClientHasControl) {
                TryOrder(Order.ToLoc(destination));
            }
        }

        public void ShowSkillDetail(Skill skill) {
            skillDetail.Set(skill);
            skillDetail.Show();
        }

        public void ShowRoomDetail(RoomTile tile) {
            roomDetail.Set(tile);
            roomDetail.Show();
        }

        /// <summary>
        /// Card details are shown relative to the viewpoint player, which is null for a nonplaying
        /// viewer.
        /// </summary>
        public void ShowCardDetail(Card card, bool reverse = false) {
            cardDetail.Set(card, ViewpointPlayer, reverse);
            cardDetail.Show();
        }

        public void ShowGameplayBasics() {
            gameplayBasics.Show();
        }

        /// <summary>
        /// Redrawn before showing; SoftUpdateUI keeps it current while it stays visible.
        /// </summary>
        public void ShowDiscards() {
            discardView.RedrawFromGameView(this);
            discardView.Show();
        }

        protected void ShowReplayTime() {
            if (replayTurnDisplay != null) {
                // turnNum is shown 1-based against the number of turns
                // PrecalculateReplayTurnBoundaries found.
                int turnNum = gameState.turnNum + 1;
                int turnTotal = replayTurnStarts.Count;
                replayTurnDisplay.text = string.Format(replayTurnPhrase, turnNum, turnTotal);
            }
            if (replayMoveDisplay != null) {
                // Move numbers count from the first turn start, leaving setup orders out. With
                // turn starts [3, 10, 18], replayIndex 12 and 25 orders, the display reads move 10
                // of 22.
                int offset = 0;
                if (replayTurnStarts != null && replayTurnStarts.Count > 0) {
                    offset -= replayTurnStarts[0];
                }
                int moveNum = (replayIndex + offset) + 1;
                int moveTotal = ReplayOrderCount + offset;
                replayMoveDisplay.text = string.Format(replayMovePhrase, moveNum, moveTotal);
            }
            if (replayIndexDisplay != null) {
                replayIndexDisplay.text = replayIndex + "";
            }
            if (replayPrevOrderDisplay != null) {
                // The previous order is the last one applied and the next is the one a step would
                // apply; each is empty at its end of the history.
                replayPrevOrderDisplay.text = replayIndex < 0 ? string.Empty : ReplayOrder(replayIndex).ToString();
            }
            if (replayNextOrderDisplay != null) {
                replayNextOrderDisplay.text = replayIndex + 1 >= ReplayOrderCount ? string.Empty : ReplayOrder(replayIndex + 1).ToString();
            }
        }

        /// <summary>
        /// Re-applies the combined history to a throwaway GameState and records the index and
        /// current player whenever turnNum rises. An illegal order stops the scan, leaving lists
        /// that cover only the turns found so far.
        /// </summary>
        protected void PrecalculateReplayTurnBoundaries() {
            replayTurnStarts = new List<int>();
            replayTurnPlayerNum = new List<int>();
            int lastTurn = -1;
            GameState testState = new GameState();
            for (int i = 0; i < ReplayOrderCount; i++) {
                Order o = ReplayOrder(i);
                OrderLegality legality = testState.DoOrder(o);
                if (legality != OrderLegality.Legal) {
                    Debug.LogError("Invalid replay: recreation failed on order #" + i + " (" + o + ") because " + legality);
                    return;
                }
                if (testState.turnNum > lastTurn) {
                    replayTurnStarts.Add(i);
                    replayTurnPlayerNum.Add(testState.currentPlayerNum);
                    lastTurn = testState.turnNum;
                }
            }
        }

        /// <summary>
        /// Brings gameState to the state just after targetStep. Targets past the end clamp to the
        /// last order, and the current position returns at once.
        /// </summary>
        protected void JumpToReplayStep(int targetStep) {
            if (!replayMode) {
                Debug.LogWarning("Using replay jump when replay is not active!");
            }
            // Jump if the target is within range; if the end is targeted, stop there
            if (targetStep >= ReplayOrderCount) {
                targetStep = ReplayOrderCount-1;
            }
            // Allow targeting a position where you already are
            if (targetStep == replayIndex) {
                return;
            }

            // During the jump performingReplayJump mutes every event handler and authoritative is
            // switched off; finally restores both even when a replay order fails and the method
            // returns early.
            bool authBackup = gameState.authoritative;
            try {
                performingReplayJump = true;
                gameState.authoritative = false;
                // This is very inefficient but likely not a bottleneck with the way we're using it
                if (targetStep < replayIndex) {
                    // Going backward sets replayIndex to -1, so the loop re-applies every order
                    // from the first one up to the target; the work grows with the target
                    // position.
                    replayIndex = -1;
                }
                while (replayIndex < targetStep) {
                    Order o = ReplayOrder(replayIndex + 1);
                    OrderLegality legality = gameState.DoOrder(o);
                    if (legality != OrderLegality.Legal) {
                        Debug.LogError("Invalid replay: recreation failed on order #" + (replayIndex + 1) + " (" + o + ") because " + legality);
                        return;
                    }
                    ++replayIndex;
                }
                // The whole UI is rebuilt because the muted handlers drew nothing, and the
                // timestamp delays the next automatic replay step.
                lastOrderTimestamp = Time.realtimeSinceStartup;
                UpdateEntireUI();
                if (autoCamera) {
                    PanMapToCurrentPlayer();
                }
            } finally {
                performingReplayJump = false;
                gameState.authoritative = authBackup;
            }
        }

        public void ToggleReplayMode() {
            SetReplayMode(!replayMode);
        }

        /// <summary>
        /// Entering starts at the last order, where gameState already is, and precomputes turn
        /// boundaries; an empty history refuses to enter. Leaving first jumps to the end while
        /// replayMode is still set, so the live state is complete again.
        /// </summary>
        public void SetReplayMode(bool active = true) {
            if (replayMode != active) {
                if (active) {
                    // Set replay state
                    if (ReplayOrderCount <= 0) {
                        Debug.LogError("Can't play a replay with zero orders");
                        return;
                    }
                    replayIndex = ReplayOrderCount - 1;
                    PrecalculateReplayTurnBoundaries();

                    ShowReplayTime();
                } else {
                    ReplayJumpToEnd();
                }
                SetReplayModeWithoutUpdates(active);
                SoftUpdateUI();
            }
        }

        /// <summary>
        /// SetReplayPaused() uses its default of true, so every change of replay mode leaves replay
        /// paused until something unpauses it.
        /// </summary>
        protected void SetReplayModeWithoutUpdates(bool active) {
            replayMode = active;
            replayOverlay.SetVisible(active);
            SetReplayPaused();
        }

        public void ToggleReplayPaused() {
            SetReplayPaused(!replayPaused);
        }

        public void SetReplayPaused(bool paused = true) {
            replayPaused = paused;
            replayPausedDisplay.SetVisible(replayPaused);
        }

        /// <summary>
        /// Applies one order without the muting used by jumps, so the view handlers react to it;
        /// authority is restored in finally. A failed order is logged, and replayIndex has already
        /// advanced past it.
        /// </summary>
        public void ReplayNextMove() {
            if (replayIndex < ReplayOrderCount - 1) {
                bool authBackup = gameState.authoritative;
                try {
                    gameState.authoritative = false;
                    Order o = ReplayOrder(++replayIndex);
                    OrderLegality legality = gameState.DoOrder(o);
                    if (legality != OrderLegality.Legal) {
                        Debug.LogError("Invalid replay: recreation failed on order #" + replayIndex + " (" + o + ") because " + legality);
                    }
                } finally {
                    gameState.authoritative = authBackup;
                }
                lastOrderTimestamp = Time.realtimeSinceStartup;
                ShowReplayTime();
            }
        }

        /// <summary>
        /// Jumps to the first turn start after the current position, or to the end when none
        /// follows.
        /// </summary>
        public void ReplayNextTurn() {
            for (int i = 0; i < replayTurnStarts.Count; i++) {
                if (replayTurnStarts[i] > replayIndex) {
                    JumpToReplayStep(replayTurnStarts[i]);
                    return;
                }
            }
            ReplayJumpToEnd();
        }

        public void ReplayJumpToEnd() {
            JumpToReplayStep(ReplayOrderCount-1);
        }

        public void ReplayPrevMove() {
            // Never steps back before the first turn start, so setup orders stay out of reach;
            // replayTurnStarts must be non-empty.
            if (replayIndex > replayTurnStarts[0]) {
                JumpToReplayStep(replayIndex - 1);
            }
        }

        /// <summary>
        /// Finds the latest turn start at or before the position and jumps to the turn start before
        /// it. With starts [3, 10, 18] and replayIndex 12, start 10 matches and the jump goes to 3.
        /// Inside the first turn it falls back to ReplayJumpToStart.
        /// </summary>
        public void ReplayPrevTurn() {
            for (int i = replayTurnStarts.Count - 1; i > 0; i--) {
                if (replayTurnStarts[i] <= replayIndex) {
                    JumpToReplayStep(replayTurnStarts[i-1]);
                    return;
                }
            }
            ReplayJumpToStart();
        }

        public void ReplayJumpToStart() {
            if (replayTurnStarts.Count < 1) {
                Debug.LogWarning("Replay with no turns");
                return;
            }
            JumpToReplayStep(replayTurnStarts[0]);
        }

        /// <summary>
        /// Enters replay and plays from the turn after the viewpoint player's last completed turn.
        /// With turn players [0, 1, 2, 0, 1] and viewpoint 0, the search starts at the
        /// second-to-last turn, matches turn 3, and play begins at turn 4. With no earlier turn of
        /// that player the index ends at -1 and becomes 0.
        /// </summary>
        public void ReplaySinceLastViewpointTurn() {
            SetReplayMode();
            // With fewer than two turns there is no completed turn to search, so replay starts
            // from the first turn.
            if (replayTurnStarts.Count < 2) {
                ReplayJumpToStart();
                SetReplayPaused(false);
                return;
            }
            int viewpointNum = ViewpointPlayerNum;
            if (viewpointNum < 0) {
                // A nonplaying viewer uses the player of the final turn.
                viewpointNum = replayTurnPlayerNum[replayTurnPlayerNum.Count - 1];
            }
            int i;
            for (i = replayTurnStarts.Count - 2; i >= 0; i--) {
                if (replayTurnPlayerNum[i] == viewpointNum) {
                    // This is the viewpoint player's last completed turn
                    break;
                }
            }
            i++;
            JumpToReplayStep(replayTurnStarts[i]);
            SetReplayPaused(false);
        }

        // Unity game loop
        void Update() {

            // Send orders if there are any
            if (unsentOrders.Count > 0) {
                // Local orders go to the network manager once per frame and stay pending until
                // LoadNetGame sees them confirmed.
                networkManager.SubmitOrders(unsentOrders);
                pendingOrders.AddRange(unsentOrders);
                unsentOrders.Clear();
            }

            // Allow manual movements to override automatic camera movement
            if (Time.realtimeSinceStartup > lastManualMoveTimestamp + 10) {
                // Ten seconds after a manual pan the camera follows play again.
                autoCamera = true;
            }

            // SizeUI works in every focus state, and is excluded from the any-button dismissal
            // below so it doesn't also close a modal.
            if (ViewpointInput.GetButtonDown("SizeUI")) {
                if (uiEnlargePref != null) uiEnlargePref.Value = !uiEnlargePref.Value;
            }

            // Focus goes to the first of: a visible modal, which any button hides; another screen;
            // the pause menu, which only UIMenu toggles; otherwise the game, which handles every
            // shortcut.
            Hideable modal = VisibleModal;
            if (modal != null) {
                HasFocus = false;
                if (ViewpointInput.GetAnyButtonDown() || ViewpointInput.GetAnyNegativeButtonDown()) {
                    if (!ViewpointInput.GetButtonDown("SizeUI")) {
                        modal.Hide();
                    }
                }
            } else if (VisibleOtherScreen != null) {
                HasFocus = false;
            } else if (!pauseMenu.Hidden && pauseMenu.gameObject.activeInHierarchy) {
                HasFocus = false;
                if (ViewpointInput.GetButtonDown("UIMenu")) {
                    pauseMenu.Toggle();
                }
            } else {
                // We have priority over all normal input handling
                HasFocus = true;
                // Treat resync as lower priority than everything that's a singular input option
                if (Input.GetKeyDown(KeyCode.F5)) {
                    // F5 forces a full UI rebuild and, in a net game, asks the network manager for
                    // an update.
                    UpdateEntireUI();
                    if (networkManager.PlayingNetGame) {
                        networkManager.UpdateGame(true);
                    }
                }
                if (ViewpointInput.GetButtonDown("UIMenu")) {
                    pauseMenu.Toggle();
                }
                if (ViewpointInput.GetButtonDown("MapActivePlayer")) {
                    PanMapToCurrentPlayer();
                }
                if (ViewpointInput.GetButtonDown("MapViewpointPlayer")) {
                    PanMapToViewpointPlayer();
                }
                if (ViewpointInput.GetButtonDown("PlayerList")) {
                    playerListExpand.Toggle();
                }
                if (ViewpointInput.GetButtonDown("SkillDetail")) {
                    int p = ViewpointPlayerNum;
                    if (p >= 0) {
                        ShowSkillDetail(gameState.players[p].skill);
                    }
                }
                if (ViewpointInput.GetButtonDown("HideUI")) {
                    uiOverlay.Toggle();
                }
                // Cancel and submit go to the warp panel when it is open; otherwise they are sent
                // only when the game reports the order legal, so a stray key shows no error.
                if (ClientHasControl) {
                    if (ViewpointInput.GetButtonDown("UICancel")) {
                        if (warpPanel.Open) {
                            CancelWarp();
                        } else if (gameState.CanDoOrder(new Order(OrderType.Cancel)) == OrderLegality.Legal) {
                            Cancel();
                        }
                    }
                    if (ViewpointInput.GetButtonDown("UISubmit")) {
                        if (warpPanel.Open) {
                            ConfirmWarp();
                        } else if (gameState.CanDoOrder(new Order(OrderType.Confirm)) == OrderLegality.Legal) {
                            Confirm();
                        }
                    }
                }
            }

            // Queued server or bot orders are applied one per replayIntervalPref seconds, only
            // while this view has focus or a net game runs, and never during replay. Bot loops
            // also wait until card animations have finished.
            if (HasFocus || networkManager.PlayingNetGame) {
                if (inProgressOrders.Count > 0 && !replayMode && Time.realtimeSinceStartup > lastOrderTimestamp + replayIntervalPref.Value) {
                    if (!botLoop || Time.realtimeSinceStartup > cardAreaManager.AnimationFinishTime) {
                        Order next = inProgressOrders.Peek();
                        // For a bot's ChooseCard order the chosen cards are first marked in the
                        // hand without dequeuing; the non-empty selection lets the following pass
                        // apply the order. If no card was found, a null entry fills the selection
                        // so the order still goes through next time.
                        if (botLoop && next.type == OrderType.ChooseCard && next.args.Length > 0 && HandSelectionHypotheticallyActive()
                            && selectedHandCards.Count == 0) {
                            // Show the bot's chosen cards as selected before the order is applied
                            foreach (int cardID in next.args) {
                                CardView card = playerHand.FindID(cardID);
                                if (card != null) {
                                    SelectHandCard(card, true);
                                }
                            }
                            if (selectedHandCards.Count == 0) {
                                Debug.LogWarning("Failed to select hand cards");
                                selectedHandCards.Add(null);
                            }
                        } else {
                            inProgressOrders.Dequeue();
                            // Net games add each applied queued order to the confirmed history,
                            // because DidOrder doesn't record during net play.
                            OrderLegality result = gameState.DoOrder(next);
                            if (result != OrderLegality.Legal) {
                                Debug.LogError(result + " when applying in-progress order " + next);
                                errorMessage.ShowMessage("Problem with game instructions from server");
                            } else {
                                if (networkManager.PlayingNetGame) {
                                    completedOrders.Add(next);
                                }
                            }
                        }
                        // Refreshed after the selection-only pass as well, so both steps are
                        // paced.
                        lastOrderTimestamp = Time.realtimeSinceStartup;
                    }
                } else if (replayMode && !replayPaused && HasFocus && Time.realtimeSinceStartup > lastOrderTimestamp + replayIntervalPref.Value) {
                    // Automatic replay advances one order per interval while unpaused and focused,
                    // and leaves replay mode once the last order is reached.
                    if (replayIndex + 1 < ReplayOrderCount) {
                        ReplayNextMove();
                    } else {
                        // Time to shut off.
                        SetReplayMode(false);
                    }
                }
            }
            // Run bots, but not simultaneously
            if (botStuck) {
                // Flags raised by the bot callback are reported here once each, then cleared.
                errorMessage.ShowMessage("Bot couldn't make up its mind");
                botStuck = false;
            }
            if (botSkipped) {
                Debug.Log("Ignoring bot result because we don't need one right now");
                botSkipped = false;
            }
            // A bot is started only for an authoritative, unfinished game with no queued orders
            // and no replay, when the current seat's controller is a bot that isn't already
            // thinking. Its moves come back through UponBotFinishedThinking into inProgressOrders.
            if (gameState != null && gameState.authoritative && inProgressOrders.Count==0 && !replayMode) {
                if (!gameState.gameIsOver) {
                    var playerController = controlManager.controllerForPlayer[gameState.currentPlayerNum];
                    if (playerController.IsBot()) {
                        IBot currentBot = controlManager.GetBot(playerController);
                        if (currentBot == null) {
                            errorMessage.ShowMessage("Couldn't locate bot for current player");
                        } else {
                            if (!currentBot.Thinking) {
                                // With useThreadsForBots the same BeginThink call runs on a new
                                // thread; otherwise it runs inline here.
                                if (useThreadsForBots) {
                                    Thread thinker = new Thread(new ThreadStart(() => {
                                        currentBot.BeginThink(gameState, 0, UponBotFinishedThinking);
                                    }));
                                    thinker.Start();
                                } else {
                                    currentBot.BeginThink(gameState, 0, UponBotFinishedThinking);
                                }
                            }
                        }
                    }
                } else if (botLoop && HasFocus && Time.realtimeSinceStartup > lastOrderTimestamp + 10) {
                    // A finished bot-loop game is replaced by a new one ten seconds after the last
                    // order, while focused.
                    StartBotGameLoop();
                }
            }

            // Check if a UI refresh is long overdue
            if (HasFocus && refreshUIEvery > 0 && Time.realtimeSinceStartup > lastUIRefreshTime + refreshUIEvery) {
                // Periodic refresh while focused, refreshUIEvery seconds after the last soft
                // update; zero or less turns it off.
                SoftUpdateUI();
            }
            
            // Automatic saves
            if (saveNeeded && activeTutorial == null) {
                // Saves three seconds after the last order or fifteen seconds after the last save,
                // whichever comes first; a finished game deletes the save instead, so only
                // unfinished games can be resumed. Tutorials never save.
                if (Time.realtimeSinceStartup > lastOrderTimestamp + 3 || Time.realtimeSinceStartup > lastSavedTime + 15) {
                    if (gameState != null && gameState.gameIsOver) {
                        localSave.DeleteFile();
                    } else {
                        localSave.SaveFile();
                    }
                    saveNeeded = false;
                    lastSavedTime = Time.realtimeSinceStartup;
                }
            }
            // This event parameter is yucky, but needed so we can check that the bot
            // is still relevant before it logs its results and submits them as a suggested
            // move to the GameView. Also, the function re-checks the game's status because
            // the player might have queued up actions in the meantime, in which case we
            // don't need to suggest the bot's plans.
        }

        /// <summary>
        /// Accepts the bot's moves only if the game is still authoritative, unfinished, idle and
        /// outside replay, since the player or server may have changed things while the bot
        /// thought. An empty plan sets botStuck and a discarded result sets botSkipped; Update
        /// reports both.
        /// </summary>
        protected void UponBotFinishedThinking(IBot bot) {
            if (gameState != null && gameState.authoritative && !gameState.gameIsOver && inProgressOrders.Count == 0 && !replayMode) {
                foreach (Order cpOrder in bot.PreferredMoves) {
                    inProgressOrders.Enqueue(cpOrder);
                }
                if (inProgressOrders.Count == 0) {
                    botStuck = true;
                }
            } else {
                botSkipped = true;
            }
        }

        // Call this when ANY construction finishes to check all the construction achievements.
        // *** Restricted to cases where the door will NOT suddenly be removed (see rush mode call below)
        protected void UponAchConstructionFinished(Player player, Door door, int[] cardIDs, int pointsEarned, GemGroup leftoverGems) {
            // Runs per construction by a local human outside reconstruction, replay and tutorial.
            // Running turn totals go straight to NoteProgress, and each remaining check notes 1
            // when its condition on the door, cards or points holds.
            if (MidGameAchievementsAllowed(player.playerNum)) {
                // Update fobla and foste
                achMgr.NoteProgress("fobla", gameState.doorsBuiltThisTurn);
                achMgr.NoteProgress("foste", player.recentDoorScores.Sum());
                achMgr.NoteProgress("fpuri", gameState.diamondOnlyPointsThisTurn);
                // numGemTypes is door.cost.Count, while numAllGemTypes counts how many members of
                // Gems.All appear in the cost.
                int numGemTypes = door.cost.Count;
                int numAllGemTypes = 0;
                foreach (Gem gem in Gems.All) {
                    if (door.cost.Contains(gem)) {
                        numAllGemTypes++;
                    }
                }
                if (numAllGemTypes >= 6) {
                    achMgr.NoteProgress("fimpr", 1);
                }
                if (numAllGemTypes == 1 && door.points == 5) {
                    achMgr.NoteProgress("fharm", 1);
                }
                if (door.points == 6) {
                    achMgr.NoteProgress("fprep", 1);
                }
                if (numGemTypes >= 2 && player.hand.Count >= 3) {
                    achMgr.NoteProgress("fdupl", 1);
                }
                if (cardIDs.Length == 4) {
                    achMgr.NoteProgress("fconc", 1);
                }
                // Needs positive points of at least double the door's value: a 3-point door needs
                // 6 or more.
                if (pointsEarned > 0 && pointsEarned >= 2 * door.points) {
                    achMgr.NoteProgress("fdeco", 1);
                }

                Loc tentMove = gameState.tentativeMove;
                Loc? lastBuilt = gameState.lastBuiltLoc;
                // Noted when the tentative position is the location recorded as built last.
                if (lastBuilt != null && tentMove == (Loc)lastBuilt) {
                    achMgr.NoteProgress("fexca", 1);
                }

                if (numGemTypes > 0) {
                    // For a door with a cost, checks for at least two points per card used: 3
                    // cards need 6 points.
                    if (pointsEarned >= 2 * cardIDs.Length) {
                        achMgr.NoteProgress("fperm", 1);
                    }

                    // Get Transmuter (Backstory/Introduction)
                    bool hasLeftovers = false;
                    // Leftovers are any standard gem, Diamond or Echoglass remaining, or more than
                    // one Warpstone; a single leftover Warpstone still counts as none.
                    foreach (Gem gem in Gems.Standard) {
                        if (leftoverGems[gem] > 0) {
                            hasLeftovers = true;
                            break;
                        }
                    }
                    if (leftoverGems[Gem.Diamond] > 0) {
                        hasLeftovers = true;
                    }
                    if (leftoverGems[Gem.Echoglass] > 0) {
                        hasLeftovers = true;
                    }
                    if (leftoverGems[Gem.Warpstone] > 1) {
                        hasLeftovers = true;
                    }
                    if (!hasLeftovers) {
                        achMgr.NoteProgress("ftran", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Every point gain by an eligible player is added under one key.
        /// </summary>
        protected void UponAchPoints(Player player, int pointsEarned) {
            if (MidGameAchievementsAllowed(player.playerNum)) {
                achMgr.NoteProgress("points", pointsEarned);
            }
        }

        protected void UponAchCardsKept(Player player, int cardsKept) {
            if (MidGameAchievementsAllowed(player.playerNum)) {
                achMgr.NoteProgress("fdivi", cardsKept);
            }
        }

        protected void UponAchTurnComplete(Player player) {
            if (MidGameAchievementsAllowed(player.playerNum)) {
                // turnScore is the gain this turn: a score of 17 after starting the turn at 12
                // notes 5. The later checks note the running score while turnsTaken is within 5, 6
                // or 7.
                int turnScore = player.score - gameState.scoreAtTurnStart;
                // Update Turnscore, Turn 1 
                achMgr.NoteProgress("turnscore", turnScore);
                if (player.turnsTaken <= 1) {
                    achMgr.NoteProgress("turn1", turnScore);
                }

                // Handling the five-, six-, and seven-turn speed runs (Backstory/Apprentice)
                if (player.turnsTaken <= 5) {
                    achMgr.NoteProgress("fast15_5", player.score);
                }

                if (player.turnsTaken <= 6) {
                    achMgr.NoteProgress("fast20_6", player.score);
                }

                if (player.turnsTaken <= 7) {
                    achMgr.NoteProgress("fast20_7", player.score);
                }

                // Handling speed achievements (Expert),
                // specifically the special hand-size achievement
                achMgr.NoteProgress("fcont", player.hand.Count);

                // Handling in-a-row achievements (Expert)
                achMgr.NoteProgress("fprest", player.turnsScoring2plus);
                achMgr.NoteProgress("fpres", player.turnsScoring4plus);

                // Track rooms visited each turn
                achMgr.NoteProgress("fcaff", gameState.roomsEnteredThisTurn.Count);

                // Noted only on turns where a construction emptied the hand.
                if (gameState.handEmptiedOnConstructionThisTurn) {
                    achMgr.NoteProgress("fconj", player.hand.Count);
                }
            }
        }

        /// <summary>
        /// Runs once per finished game. Every player's score is summed for the Crisis total
        /// regardless of eligibility, while the gem-cost checks run per eligible player; ended
        /// becomes true if any player is eligible, and only then are the online, mode and
        /// player-count entries noted.
        /// </summary>
        protected void UponAchGameComplete() {
            // Regardless of whether this client did end-of-game sequences (maybe they weren't at the keyboard), check costs
            bool ended = false;
            int cumulativeScore = 0;
            foreach (Player player in gameState.players) {
                cumulativeScore += player.score;
                if (EndGameAchievementsAllowed(player.playerNum)) {
                    Debug.Log(string.Format("Player {0} combined costs: {1}", player.playerNum, player.combinedDoorCost.TotalsString()));
                    ended = true;
                    int specialGemCost = player.combinedDoorCost[player.colorGem];
                    bool special = true;
                    bool evocOne = true;
                    // evocOne means the color gem cost is strictly the highest, and special means
                    // it is strictly below every other standard gem. With cost 5 against 4 and 3,
                    // only evocOne is true. A tie at 5 clears both.
                    foreach (Gem gem in Gems.Standard) {
                        if (gem != player.colorGem) {
                            if (player.combinedDoorCost[gem] >= specialGemCost) {
                                evocOne = false;
                            }
                            if (player.combinedDoorCost[gem] <= specialGemCost) {
                                special = false;
                            }
                        }
                    }
                    // Evocator/Specialist/Generalist (Backstory/Introduction)
                    if (evocOne) {
                        achMgr.NoteProgress("fevoc", 1);
                    }
                    if (special) {
                        achMgr.NoteProgress("fspec", 1);
                    }
                }
            }

            if (ended) {
                if (networkManager.PlayingNetGame) {
                    // Online Gamer (Backstory/Beginner)
                    achMgr.NoteProgress("olgames", 1);
                }
                // Busy Bee, Rusher, Crisis Survivor, Crisis Scorer (Backstory/Intermediate)
                if (gameState.mode == GameMode.Rush) {
                    achMgr.NoteProgress("rush", 1);
                } else if (gameState.mode == GameMode.Crisis) {
                    achMgr.NoteProgress("criscore", cumulativeScore);
                    achMgr.NoteProgress("crisis", 1);
                }
                // The player count forms the key, so a four-player game notes "p4".
                achMgr.NoteProgress("p" + gameState.players.Count, 1);
            }
            // Since end-of-game stuff only happens once per client, this member acts as a quick
            // flag to indicate doing it again is unhealthy, possibly for achievement data.
            gameEndAchievementsAvailable = false;
        }

        /// <summary>
        /// Writes only completedOrders to orders.json under persistentDataPath, replacing any
        /// earlier file, in the OrderLog JSON form that LoadNetGame parses.
        /// </summary>
        public void SaveOrdersToFile() {
            OrderLog log = new OrderLog();
            log.orders = completedOrders;
            string json = JsonUtility.ToJson(log);
            string path = Application.persistentDataPath + "/orders.json";
            using (StreamWriter writer = new StreamWriter(path, false)) {
                writer.Write(json);
                writer.Close();
                Debug.Log("Saved to " + path);
            }
        }

        /// <summary>
        /// Starts a verbose think of the test bot on the current state, passing a random value
        /// where Update passes 0, and with no callback.
        /// </summary>
        public void CheckBot() {
            testBot.verbose = true;
            testBot.BeginThink(gameState, UnityIRand.Instance.RandInt(int.MaxValue), null);
        }

        /// <summary>
        /// Queues the test bot's preferred moves, which Update then applies at the normal pace like
        /// any other queued order.
        /// </summary>
        public void ExecuteLastBotPlan() {
            foreach (Order cpOrder in testBot.PreferredMoves) {
                inProgressOrders.Enqueue(cpOrder);
            }
        }
    }
}
