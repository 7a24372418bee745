/*
 * Runs the pre-game lobby panel for both online and offline play. Offline, the slot array itself
 * is the game setup. Online, the panel mirrors the NetGame held by netMgr and sends the user's
 * edits back to it. Server data comes in through LoadNetGame, which rewrites the displayed
 * settings while updatingUI is set, so the UI's own change handlers do not echo that data back to
 * the server. When the local user owns an online lobby, game setting edits only set dataChanged,
 * and Update then packs the whole UI into one NetGameSettings and sends it with ModifyGame. A
 * start asked for in a mode the server does not show yet is held in startOnRush or startOnCrisis
 * until a later load shows that mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Calvabex.GemRushServer.Transmission;
using Calvabex;

namespace Calvabex.GemRush
{
    /// <summary>
    /// This might serve as Lobby for online and LocalSetup for local multi
    /// </summary>
    public class Lobby : HideActive
    {
        public NetworkManager netMgr;
        public MainMenu mainMenu;
        public ErrorMessage errorMessage;
        public TextMeshProUGUI onlineText, title;
        public TMP_InputField editableTitle;
        public Button startGameButton;
        public Toggle publicToggle, rushToggle, crisisToggle;
        public TMP_Text skillModeDisplay; // non-editable text when not Owner
        public TMP_Dropdown skillModeDropdown; // editable pulldown when Owner
        public TMP_Text targetScoreDisplay; // non-editable text
        public TMP_InputField editableTargetScore; // editable text
        public Hideable onlineControls; // online dependent controls like turn timer
        public GameObject speedControl;
        public TMP_Text turnTime, bankTime, lobbyCode;
        public Hideable botSelect;
        public ColorSelect colorSelect;
        public SkillSelect skillSelect;
        /// <summary>
        /// Slot index doubles as the index into the loaded game's player list, so FillSlot and
        /// ChooseSkill can look up the matching NetPlayer by slot number.
        /// </summary>
        public Slot[] slots;
        public Hideable soloConfirmation;
        public Hideable publicTip;
        /// <summary>
        /// Allows the public tip to be shown once, on the first owner load after entering an online
        /// lobby; ShowOnline and ShowNewOnline set it, LoadNetGame and ShowPublicTip clear it.
        /// </summary>
        private bool canShowPublicTip = false;
        public GameObject[] onlineOnlyObjects;

        /// <summary>
        /// May be null if the pref is missing, in which case LoadNetGame retries the lookup before
        /// writing the game's speed into it.
        /// </summary>
        private Pref<GameSpeed> speedPref;
        /// <summary>
        /// Kept in step with speedPref so the listener added in Start only marks dataChanged on a
        /// real change; LoadNetGame writes it before the pref so loading a game's speed does not
        /// count as a local edit.
        /// </summary>
        private GameSpeed lastSpeed;
        private bool onlineMode;
        /// <summary>
        /// True only when the game's activeUserID is our user ID; it gates every owner-only control
        /// and the settings push in Update.
        /// </summary>
        private bool lobbyOwner = false;
        private bool updatingUI = false; // stops updates loops when we are changing the data
        /// <summary>
        /// False until LoadNetGame sees a game with maxPlayers above zero and at least one player;
        /// until then Update sends nothing and online starts are ignored.
        /// </summary>
        private bool successfullyLoaded = false;
        /// <summary>
        /// Set by owner-side edits and read once per frame by Update, which sends one ModifyGame
        /// for all edits made since the last send and then clears it.
        /// </summary>
        private bool dataChanged = false; // game player is lobby owner and local settings don't match netGame
        private bool startOnRush = false; // delayed start
        private bool startOnCrisis = false;
        private NetGame lastLoadedGame; // we need this for userIDs

        protected override void Start()
        {
            base.Start();

            // The speed listener is attached here rather than per load, so it lives as long as
            // this component.
            speedPref = PrefManager.Get<GameSpeed>("Game.Speed");
            if (speedPref != null)
            {
                lastSpeed = speedPref.Value;
                speedPref.OnValueChanged += (newSpeed) =>
                {
                    if (lastSpeed != newSpeed)
                    {
                        lastSpeed = newSpeed;
                        dataChanged = true;
                    }
                };
            }

            // Wires each slot's two buttons once; ComplexClick components on the skill button also
            // open the slot's skill details.
            for (int i = 0; i < slots.Length; i++)
            {
                // each slot needs its own variable for the listener to see, so we don't just use i
                int slotNum = i;
                slots[i].button.onClick.AddListener(() => SlotClicked(slotNum));
                slots[i].skillButton.onClick.AddListener(() => SlotSkillClicked(slotNum));
                var complexClicks = slots[i].skillButton.GetComponents<ComplexClick>();
                foreach (var c in complexClicks)
                {
                    c.onClick.AddListener(slots[slotNum].ShowSkillDetails);
                }
            }

            if (publicTip != null)
            {
                // assumes lobby panel is initially hidden
                publicTip.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The tip and the solo confirmation are hidden at zero time so neither lingers over the
        /// next panel once the lobby fades out.
        /// </summary>
        protected override void _Hide(float time, LeanTweenType ease)
        {
            base._Hide(time, ease);
            if (publicTip != null)
                publicTip.Hide(0f);
            if (soloConfirmation != null)
                soloConfirmation.Hide(0f);
        }

        /// <summary>
        /// Online, what a click does depends on the slot's status and whether we own the lobby.
        /// Toggling Empty and Blocked only marks dataChanged, so the new maxPlayers goes out in the
        /// next Update. Remote slots ignore clicks. Offline, every slot opens the colour picker.
        /// </summary>
        private void SlotClicked(int slotNum)
        {
            if (onlineMode)
            {
                switch (slots[slotNum].Status)
                {
                    case Slot.SlotStatus.Local:
                        // UpdateColorOptions runs after opening so the picker's buttons reflect
                        // the colours other slots already hold.
                        colorSelect.OpenForSlot(slotNum, false);
                        UpdateColorOptions();
                        break;
                    case Slot.SlotStatus.Remote:
                        break;
                    case Slot.SlotStatus.Empty:
                        // lobby owner can block
                        if (lobbyOwner)
                        {
                            slots[slotNum].Status = Slot.SlotStatus.Blocked;
                            dataChanged = true;
                        }
                        break;
                    case Slot.SlotStatus.Blocked:
                        // lobby owner can unblock
                        if (lobbyOwner)
                        {
                            slots[slotNum].Status = Slot.SlotStatus.Empty;
                            dataChanged = true;
                        }
                        break;
                    case Slot.SlotStatus.BotNeophyte:
                    case Slot.SlotStatus.BotApprentice:
                    case Slot.SlotStatus.BotJourneyman:
                    case Slot.SlotStatus.BotAdept:
                        // lobby owner can empty bot slot
                        if (lobbyOwner)
                        {
                            colorSelect.OpenForSlot(slotNum, true);
                            UpdateColorOptions();
                        }
                        break;
                    default:
                        Debug.LogWarning("Unrecognized slot status: " + slots[slotNum].Status, gameObject);
                        break;
                }
            }
            else
            {
                // offline: clear this slot, pick up anybody else when they pick a color
                colorSelect.OpenForSlot(slotNum, true);
                UpdateColorOptions();
            }
        }

        /// <summary>
        /// Skill picking only works while the skill mode is Custom, because UpdateUIForSkillMode
        /// sets AllowSkillSelect on every slot from that mode. Your own slot is always editable,
        /// and bot slots are editable offline or by the lobby owner.
        /// </summary>
        private void SlotSkillClicked(int slotNum)
        {
            if (!slots[slotNum].AllowSkillSelect)
            {
                return;
            }

            if (slots[slotNum].Status == Slot.SlotStatus.Local)
            {
                skillSelect.OpenForSlot(slotNum);
            }
            else if (slots[slotNum].Status.IsBot())
            {
                if (!onlineMode || lobbyOwner)
                {
                    skillSelect.OpenForSlot(slotNum);
                }
            }
        }

        /// <summary>
        /// Each popup is activated and then hidden at zero time, so every popup starts closed
        /// whenever the lobby is re-enabled. Pending delayed starts from an earlier visit are
        /// dropped.
        /// </summary>
        private void OnEnable()
        {
            colorSelect.gameObject.SetActive(true);
            colorSelect.Hide(0f);
            skillSelect.gameObject.SetActive(true);
            skillSelect.Hide(0f);
            botSelect.gameObject.SetActive(true);
            botSelect.Hide(0f);
            if (soloConfirmation != null)
            {
                // laziness
                soloConfirmation.gameObject.SetActive(true);
                soloConfirmation.Hide(0f);
            }
            startOnRush = false;
            startOnCrisis = false;
        }

        /// <summary>
        /// When an online owner has pending edits and the game has loaded, the settings are rebuilt
        /// from the current controls and sent in one call. For example, with four slots and one of
        /// them blocked, maxPlayers is sent as 3. Escape leaves the lobby in any mode.
        /// </summary>
        private void Update()
        {
            if (lobbyOwner && onlineMode && successfullyLoaded && dataChanged)
            {
                // Built from netMgr.netGame so any fields not set below keep the server's values.
                NetGameSettings settings = new NetGameSettings(netMgr.netGame);
                settings.description = editableTitle.text;
                settings.flags = GameFlags.None;
                if (rushToggle.isOn)
                {
                    // clear the crisis bit
                    settings.flags &= ~GameFlags.Crisis;
                }
                if (crisisToggle.isOn)
                {
                    settings.flags |= GameFlags.Crisis;
                }
                // The flag word is assembled from scratch: the mode bit, then the target score
                // bits, then the skill mode bits. That is the same layout LoadNetGame unpacks.
                settings.flags |= TargetScoreAsFlags();
                GameSetupFlags skillFlags = SkillDropdownToFlags(skillModeDropdown.value);
                settings.flags |= (GameFlags)skillFlags;
                settings.maxPlayers = slots.Count(slot => slot.Status != Slot.SlotStatus.Blocked);
                // Turn and bank times come from the speed preference rather than from the game, so
                // a speed change by the owner reaches the server here.
                settings.turnTime = speedPref.Value.Turn();
                settings.gameTime = speedPref.Value.Bank();
                netMgr.ModifyGame(settings);
                dataChanged = false;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Leave();
            }
        }

        /// <summary>
        /// Switches which controls are shown for online versus offline play. Owner-specific
        /// visibility online is set later by LoadNetGame, so only the offline branch sets the
        /// editable controls directly.
        /// </summary>
        private void SetOnline(bool online)
        {
            onlineMode = online;

            if (onlineText != null)
            {
                if (online)
                {
                    onlineText.text = "Online";
                }
                else
                {
                    onlineText.text = "Offline";
                }
            }

            title.gameObject.SetActive(online);
            publicToggle.gameObject.SetActive(online);

            foreach (var onlineOnlyObject in onlineOnlyObjects)
            {
                onlineOnlyObject.SetActive(online);
            }

            if (onlineControls != null)
            {
                onlineControls.SetVisible(online);
            }
            
            // Offline, the local user is always in charge, so all editable controls are shown and
            // the network-only texts are blanked.
            if (!online)
            {
                // getting started in offline mode
                startGameButton.gameObject.SetActive(true);
                editableTitle.gameObject.SetActive(false);
                speedControl.SetActive(false);
                turnTime.text = string.Empty;
                bankTime.text = string.Empty;
                lobbyCode.text = string.Empty;
                rushToggle.interactable = true;
                crisisToggle.interactable = true;
                skillModeDisplay.gameObject.SetActive(false);
                skillModeDropdown.gameObject.SetActive(true);
                targetScoreDisplay.gameObject.SetActive(false);
                editableTargetScore.gameObject.SetActive(true);
            }
        }

        public void EnableTip()
        {
            canShowPublicTip = true;
        }

        /// <summary>
        /// Shows the lobby at once in a loading state and asks netMgr to refresh the game with this
        /// ID. The slots fill in when the reply reaches LoadNetGame. ClearDisplay runs before
        /// SetOnline so the placeholder texts are in place as soon as the online controls appear.
        /// </summary>
        public void ShowOnline(long gameID, bool updateData = true)
        {
            successfullyLoaded = false;
            canShowPublicTip = true;
            startOnRush = false;
            startOnCrisis = false;
            if (publicTip != null)
                publicTip.Hide(0f);
            Show();
            ClearDisplay();
            SetOnline(true);

            netMgr.currentNetGameID = gameID;
            if (updateData)
            {
                // show lobby now and update the display when there's new information
                netMgr.UpdateGame(false);
            }
            // otherwise, assumes netMgr.netGame is the current game
        }

        /// <summary>
        /// Same entry sequence as ShowOnline, but the game is created on the server. If creation
        /// fails, the lobby closes and the error is shown on the main menu's error message.
        /// </summary>
        public void ShowNewOnline()
        {
            successfullyLoaded = false;
            canShowPublicTip = true;
            startOnRush = false;
            startOnCrisis = false;
            if (publicTip != null)
                publicTip.Hide(0f);
            Show();
            ClearDisplay();
            SetOnline(true);

            netMgr.CreateGame(null, UponCreateGameFailure);
        }

        private void UponCreateGameFailure(Response response)
        {
            // Leave runs first, so the error is shown on the main menu's error message, which
            // stays visible, rather than on this panel's.
            Leave();
            ShowNetError(response, mainMenu.errorMessage);
        }

        /// <summary>
        /// Offline lobbies never show the public tip. Forgetting the network game first means no
        /// stale online game stays attached. ResetSlots then places the local player in slot 0.
        /// </summary>
        public void ShowNewOffline()
        {
            canShowPublicTip = false;
            startOnRush = false;
            startOnCrisis = false;
            if (publicTip != null)
                publicTip.Hide(0f);
            Show();
            SetOnline(false);
            netMgr.ForgetNetGame();
            ResetSlots();
        }

        /// <summary>
        /// Fill text fields with a waiting message
        /// </summary>
        public void ClearDisplay()
        {
            try
            {
                updatingUI = true;
                // Dropping lastLoadedGame and successfullyLoaded here blocks Update's settings
                // push and any online start until fresh data arrives.
                lastLoadedGame = null;
                successfullyLoaded = false;
                title.text = "Loading...";
                editableTitle.gameObject.SetActive(false);
                speedControl.SetActive(false);
                turnTime.text = string.Empty;
                bankTime.text = string.Empty;
                lobbyCode.text = string.Empty;
                startGameButton.gameObject.SetActive(false);
                for (int slotNum = 0; slotNum < slots.Length; slotNum++)
                {
                    slots[slotNum].Set(Slot.SlotStatus.Empty, Gem.Warpstone);
                }
            }
            finally
            {
                updatingUI = false;
            }
        }

        /// <summary>
        /// Takes the given netGame and fills all the display fields.
        /// </summary>
        public void LoadNetGame(NetGame game, bool changedID = false)
        {
            try
            {
                updatingUI = true;
                lastLoadedGame = game;
                // A game with no players or no capacity is shown but not treated as loaded. That
                // keeps the owner from pushing settings or starting based on incomplete data.
                successfullyLoaded = game.maxPlayers > 0 && game.players != null && game.players.Count > 0;
                SetOnline(true);
                // Ownership is worked out again on every load, so the owner controls follow the
                // server if the active user changes.
                lobbyOwner = game.activeUserID == netMgr.OurUserID;
                title.text = game.description;
                editableTitle.text = game.description;
                if ((game.flags & GameFlags.Crisis) == GameFlags.None)
                {
                    rushToggle.isOn = true;
                }
                else
                {
                    crisisToggle.isOn = true;
                }
                // Bits 4-7 of the game flags carry the skill mode; masking with SkillModeMask drops
                // the mode bit below and the target score above before the dropdown mapping.
                GameSetupFlags skillFlags = (GameSetupFlags)(game.flags & GameFlags.SkillModeMask);
                int skillIndex = FlagsToSkillDropdown(skillFlags);
                skillModeDropdown.value = skillIndex;
                // The read-only text copies the dropdown's option label, so owner and guest see
                // the same wording.
                skillModeDisplay.text = skillModeDropdown.options[skillIndex].text;
                UpdateUIForSkillMode(skillFlags);
                // Reverses TargetScoreAsFlags: the score field is masked out and shifted down. For
                // example, a score of 20 stored at the offset reads back as 20. Zero means no
                // target and is shown as Default.
                int targetScore = (int)(game.flags & GameFlags.TargetScoreMask) >> (int)GameFlags.TargetScoreOffset;
                if (targetScore >= 1)
                {
                    string targetScoreString = targetScore.ToString();
                    targetScoreDisplay.text = targetScoreString;
                    editableTargetScore.text = targetScoreString;
                }
                else
                {
                    targetScoreDisplay.text = "Default";
                    editableTargetScore.text = string.Empty;
                }
                // The enum's zero value and Closed both show as not public; Open and Full show as
                // public. Any other status is logged and shown as not public.
                switch (game.status)
                {
                    default:
                        Debug.LogWarning("Unexpected game status: " + game.status, gameObject);
                        publicToggle.isOn = false;
                        break;
                    case default(NetGame.Status):
                    case NetGame.Status.Closed:
                        publicToggle.isOn = false;
                        break;
                    case NetGame.Status.Open:
                    case NetGame.Status.Full:
                        publicToggle.isOn = true;
                        break;
                }
                // Each slot takes one of three sources. With maxPlayers 3, two players and four
                // slots, slots 0 and 1 show those players, slot 2 is Empty and slot 3 is Blocked.
                for (int slotNum = 0; slotNum < slots.Length; slotNum++)
                {
                    if (game.players != null && game.players.Count > slotNum)
                    {
                        if (game.players[slotNum].playerNum >= 0)
                        {
                            slots[slotNum].ColorGem = (Gem)game.players[slotNum].playerNum;
                        }
                        else
                        {
                            // not picked a color yet, awaiting server choice
                            slots[slotNum].ColorGem = Gem.Warpstone;
                        }
                        // A negative user ID is used directly as the slot status. That is the same
                        // numbering AddBot sends to the server as the bot type.
                        if (game.players[slotNum].userID == netMgr.OurUserID)
                            slots[slotNum].Status = Slot.SlotStatus.Local;
                        else if (game.players[slotNum].userID < 0)
                            slots[slotNum].Status = (Slot.SlotStatus)game.players[slotNum].userID;
                        else
                            slots[slotNum].Status = Slot.SlotStatus.Remote;
                        slots[slotNum].Caption = game.players[slotNum].name;
                        slots[slotNum].playerId = game.players[slotNum].playerID;
                        slots[slotNum].AssignedSkill = game.players[slotNum].PreferredSkill();
                    }
                    else if (game.maxPlayers <= slotNum)
                    {
                        slots[slotNum].Set(Slot.SlotStatus.Blocked, Gem.Warpstone);
                    }
                    else
                    {
                        slots[slotNum].Set(Slot.SlotStatus.Empty, Gem.Warpstone);
                    }
                }
                turnTime.text = Clock.ShortTime(game.turnTime) + " per turn";
                bankTime.text = Clock.ShortTime(game.gameTime) + " time bank";
                lobbyCode.text = game.lobbyCode ?? "-----";
                // The owner's speed preference is set to the nearest speed to the game's turn
                // time, so the speed control shows the game's setting.
                if (lobbyOwner)
                {
                    // set to the game's speed
                    var recordedSpeed = GameSpeeds.Closest(game.turnTime);
                    // set but don't trigger BN callback
                    if (recordedSpeed != lastSpeed)
                    {
                        lastSpeed = recordedSpeed;
                        if (speedPref == null)
                        {
                            speedPref = PrefManager.Get<GameSpeed>("Game.Speed");
                        }
                        if (speedPref != null)
                        {
                            speedPref.Value = recordedSpeed;
                        }
                    }
                }
                // Owner and guest see different controls for title, mode, skill mode and target
                // score. The owner gets the editable versions and the start button.
                title.gameObject.SetActive(!lobbyOwner);
                editableTitle.gameObject.SetActive(lobbyOwner);
                speedControl.SetActive(lobbyOwner);
                startGameButton.gameObject.SetActive(lobbyOwner);
                rushToggle.interactable = lobbyOwner;
                crisisToggle.interactable = lobbyOwner;
                publicToggle.interactable = lobbyOwner;
                skillModeDisplay.gameObject.SetActive(!lobbyOwner);
                skillModeDropdown.gameObject.SetActive(lobbyOwner);
                targetScoreDisplay.gameObject.SetActive(!lobbyOwner);
                editableTargetScore.gameObject.SetActive(lobbyOwner);

                // The tip is offered only when the lobby is private. The flag is still cleared
                // when the lobby is already public, so the tip does not appear later in the same
                // visit.
                if (lobbyOwner && canShowPublicTip)
                {
                    if (!publicToggle.isOn)
                    {
                        StartCoroutine(ShowPublicTip());
                    }
                    // reset our flag except when we know the game or other players aren't there yet
                    canShowPublicTip = false;
                }

                UpdateColorOptions();
                // The values just taken from the server count as in sync, so any flag raised while
                // filling the controls is dropped before the checks below.
                dataChanged = false;

                if (lobbyOwner && successfullyLoaded)
                {
                    // sync lobby and game speed
                    if (lastSpeed.Turn() != game.turnTime || lastSpeed.Bank() != game.gameTime)
                    {
                        dataChanged = true;
                    }

                    // A delayed start only fires when nothing is left to send and the requested
                    // mode is now showing, so the game starts with the settings the server already
                    // has.
                    if (!dataChanged)
                    {
                        // a start was requested before the game mode change came back from the server
                        if (startOnRush && rushToggle.isOn
                            || startOnCrisis && crisisToggle.isOn)
                        {
                            ConfirmStartGame();
                        }
                    }
                }
            }
            finally
            {
                updatingUI = false;
            }
        }

        /// <summary>
        /// Only the lobby owner can tell which colors the players can choose,
        /// so "finalize" the color choices on all colors already in the game.
        /// </summary>
        private void UpdateColorOptions()
        {
            foreach (Button button in colorSelect.colorButtons)
            {
                button.interactable = true;
            }

            for (int slotNum = 0; slotNum < slots.Length; slotNum++)
            {
                if (slotNum == colorSelect.activeSlot)
                {
                    continue;
                }
                if (slots[slotNum].Occupied())
                {
                    int colorIndex = (int)slots[slotNum].ColorGem;
                    if (colorIndex >= 0 && colorIndex < colorSelect.colorButtons.Length)
                    {
                        colorSelect.colorButtons[colorIndex].interactable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the tip for four real-time seconds and then fades it out over three seconds. Real
        /// time is used so a paused or scaled time scale does not stretch the delay.
        /// </summary>
        private IEnumerator ShowPublicTip()
        {
            // guard against any sneaky calls to start multiple tips at once
            if (publicTip != null && canShowPublicTip)
            {
                canShowPublicTip = false;
                publicTip.Show();
                yield return new WaitForSecondsRealtime(4f);
                publicTip.Hide(3f);
            }
        }

        /// <summary>
        /// In Rush, a single occupied slot shows the solo confirmation instead of starting. Crisis,
        /// or any other player count, goes straight to ConfirmStartGame.
        /// </summary>
        public void StartGame()
        {
            // Match has to load before players can join.
            if (onlineMode && !successfullyLoaded)
            {
                // Loaded is set to false when the local player changes lobbies
                // Loaded is set to true when NetGame is retrieved successfully (update or FCM message)
                return;
            }

            if (rushToggle.isOn)
            {
                // check player count
                int occupied = 0;
                foreach (Slot slot in slots)
                {
                    if (slot.Occupied())
                    {
                        ++occupied;
                    }
                }
                if (occupied == 1 && soloConfirmation != null)
                {
                    // show pop query
                    soloConfirmation.Show();
                    return;
                }
            }
            ConfirmStartGame();
        }

        /// <summary>
        /// If Rush is already on, the game starts now. Otherwise the toggle is switched. Offline,
        /// the game starts at once. Online, the start waits until LoadNetGame sees the mode
        /// confirmed by the server.
        /// </summary>
        public void StartInRush()
        {
            if (rushToggle.isOn)
            {
                ConfirmStartGame();
            }
            else
            {
                rushToggle.isOn = true;
                if (onlineMode)
                {
                    // online updates "state" via network callback, check there
                    startOnRush = true;
                }
                else
                {
                    ConfirmStartGame();
                }
            }
        }

        /// <summary>
        /// Mirrors StartInRush for Crisis, using startOnCrisis as the pending marker.
        /// </summary>
        public void StartInCrisis()
        {
            if (crisisToggle.isOn)
            {
                ConfirmStartGame();
            }
            else
            {
                crisisToggle.isOn = true;
                if (onlineMode)
                {
                    // online updates "state" via network callback, check there
                    startOnCrisis = true;
                }
                else
                {
                    ConfirmStartGame();
                }
            }
        }

        /// <summary>
        /// Clearing both pending flags first keeps a later load from starting the game a second
        /// time. Online, a non-owner gets no effect.
        /// </summary>
        private void ConfirmStartGame()
        {
            startOnRush = false;
            startOnCrisis = false;
            if (onlineMode)
            {
                if (lobbyOwner)
                {
                    StartOnlineGame();
                }
            }
            else
            {
                StartOfflineGame();
            }
        }

        private void StartOnlineGame()
        {
            if (successfullyLoaded)
            {
                netMgr.BeginGame();
            }
        }

        /// <summary>
        /// Builds an offline game from the non-empty slots. The slots are shuffled into turn order,
        /// then the colour, controller and optional custom skill for each player are taken in that
        /// same order, so the three lists line up by index.
        /// </summary>
        private void StartOfflineGame()
        {
            List<int> playerIndices = new List<int>();
            int num;
            for (num = 0; num < slots.Length; num++)
            {
                if (slots[num].Status != Slot.SlotStatus.Empty)
                {
                    playerIndices.Add(num);
                }
            }
            if (playerIndices.Count == 0)
            {
                errorMessage.ShowMessage("Add at least one player or bot");
                return;
            }
            // shuffle up the turn order
            playerIndices.Shuffle();

            // pull out the player colors and who's AI
            List<PlayerControlType> controlTypes = new List<PlayerControlType>();
            List<Gem> playerGems = new List<Gem>();
            int i;
            Slot player;
            for (i = 0; i < playerIndices.Count; ++i)
            {
                player = slots[playerIndices[i]];
                if (player.Status != Slot.SlotStatus.Empty)
                {
                    playerGems.Add(player.ColorGem);
                    if (player.Status.IsBot())
                    {
                        // Bot statuses are cast straight to PlayerControlType, so the two enums
                        // share values for the bot kinds.
                        controlTypes.Add((PlayerControlType)player.Status);
                    }
                    else
                    {
                        controlTypes.Add(PlayerControlType.LocalHuman);
                    }
                }
            }

            // fill in warpstones, which stand for a color not chosen yet
            List<Gem> availableColors = new List<Gem>(Gems.Standard);
            // remove gems already selected in full game
            for (i = 0; i < playerGems.Count; i++)
            {
                if (playerGems[i] != Gem.Warpstone)
                {
                    availableColors.Remove(playerGems[i]);
                }
            }
            for (num = 0; num < playerGems.Count; num++)
            {
                if (playerGems[num] == Gem.Warpstone)
                {
                    if (availableColors.Count <= 0)
                    {
                        Debug.LogWarning("Available color list exceeded", gameObject);
                        availableColors.AddRange(Gems.Standard);
                    }
                    playerGems[num] = availableColors.RemoveRandom();
                }
            }

            // Crisis wins when its toggle is on; otherwise the game is Rush. Both toggles being
            // on, or both off, is only logged.
            GameMode gameMode = GameMode.Rush;
            if (crisisToggle.isOn)
            {
                gameMode = GameMode.Crisis;
            }
            if (rushToggle.isOn == crisisToggle.isOn)
            {
                Debug.LogError(string.Format("Issue with game mode: rush {0}, crisis {1}",
                    rushToggle.isOn, crisisToggle.isOn));
            }

            // send orders and then display the game UI
            GameSetupFlags flags = GameSetupFlags.SkillModeNormal;
            List<Skill> skillList = null;
            if (skillModeDropdown != null)
            {
                GameSetupFlags skillFlags = SkillDropdownToFlags(skillModeDropdown.value);
                flags |= skillFlags;

                // Custom mode is the only one that sends a skill list. Other modes pass null.
                if (skillFlags == GameSetupFlags.SkillModeCustom)
                {
                    skillList = new List<Skill>();
                    for (i = 0; i < playerIndices.Count; ++i)
                    {
                        player = slots[playerIndices[i]];
                        skillList.Add(player.AssignedSkill);
                    }
                }
            }
            // A target score is only passed for Rush with a positive integer in the field. Crisis,
            // or a blank or invalid field, uses the order without a score.
            if (gameMode == GameMode.Rush
                && int.TryParse(editableTargetScore.text, out int scoreTarget)
                && scoreTarget > 0)
            {
                Order playOrder = Order.NewGame(gameMode, scoreTarget, playerGems, (int) flags);
                GameView.one.StartGame(playOrder, controlTypes, skillList);
            }
            else
            {
                Order playOrder = Order.NewGame(gameMode, playerGems, (int)flags);
                GameView.one.StartGame(playOrder, controlTypes, skillList);
            }
            Hide();
        }

        /// <summary>
        /// Underflow or parse error sets the field to blank and nullifies score requirement.
        /// Overflow sets to the maximum value.
        /// </summary>
        public void CheckTargetScore()
        {
            if (!updatingUI)
            {
                try
                {
                    updatingUI = true;
                    if (int.TryParse(editableTargetScore.text, out int scoreTarget))
                    {
                        // overflow
                        if (scoreTarget > 255)
                        {
                            editableTargetScore.text = "255";
                        }
                        // underflow
                        else if (scoreTarget < 1)
                        {
                            editableTargetScore.text = string.Empty;
                        }
                    }
                    // parse error
                    else
                    {
                        editableTargetScore.text = string.Empty;
                    }

                    if (onlineMode)
                    {
                        dataChanged = true;
                    }
                }
                finally
                {
                    updatingUI = false;
                }
            }
        }

        public void ResetSlots()
        {
            // Local player is always in the 1st slot
            slots[0].Set(Slot.SlotStatus.Local, (Gem)Random.Range(0, 7));
            for (int i = 1; i < slots.Length; i++)
            {
                ClearSlot(i);
            }
        }

        /// <summary>
        /// Online, nothing changes locally: a colour request goes to the server only for your own
        /// slot or, for the owner, a bot slot, and only if the colour differs. The display updates
        /// on the next load. Offline, the slot takes the colour at once.
        /// </summary>
        public void FillSlot(int slotNum, Gem colorGem)
        {
            if (onlineMode)
            {
                if (slots[slotNum].Status == Slot.SlotStatus.Local 
                    || (slots[slotNum].Status.IsBot()
                        && lobbyOwner))
                {
                    // Uses the slot number as the index into the last loaded player list, so this
                    // relies on LoadNetGame having filled this slot from that list.
                    NetPlayer player = lastLoadedGame.players[slotNum];
                    if (player.playerNum != (int)colorGem)
                    {
                        netMgr.ChooseColor(player.playerID, (int)colorGem, null, UponRequestFailed);
                    }
                }
            }
            else
            {
                switch (slots[slotNum].Status)
                {
                    case Slot.SlotStatus.Empty:
                    case Slot.SlotStatus.Blocked:
                        slots[slotNum].Status = Slot.SlotStatus.Local;
                        break;
                }
                slots[slotNum].ColorGem = colorGem;

                // remove any slots with the same color
                if (colorGem != Gem.Warpstone)
                {
                    for (int num = 0; num < slots.Length; num++)
                    {
                        if (num != slotNum)
                        {
                            if (slots[num].ColorGem == colorGem)
                            {
                                ClearSlot(num);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Online, clearing a slot means kicking its player on the server. A zero playerId sends
        /// nothing. Offline, the slot is simply reset to Empty with no colour.
        /// </summary>
        public void ClearSlot(int slotNum)
        {
            if (onlineMode)
            {
                if (slots[slotNum].playerId != 0)
                {
                    netMgr.KickPlayer(slots[slotNum].playerId, null, UponRequestFailed);
                }
            }
            else
            {
                slots[slotNum].Set(Slot.SlotStatus.Empty, Gem.Warpstone);
            }
        }

        /// <summary>
        /// The updatingUI check ignores dropdown events raised while LoadNetGame sets the value.
        /// The nested guard around UpdateUIForSkillMode keeps re-entrant UI events from acting
        /// during the change.
        /// </summary>
        public void ChooseSkillMode(int mode)
        {
            if (!updatingUI)
            {
                if (onlineMode && !lobbyOwner)
                {
                    Debug.LogWarning("Skill mode dropdown should be disabled");
                }
                else
                {
                    if (onlineMode)
                    {
                        dataChanged = true;
                    }
                    try
                    {
                        updatingUI = true;
                        UpdateUIForSkillMode(SkillDropdownToFlags(mode));
                    }
                    finally
                    {
                        updatingUI = false;
                    }
                }
            }
        }

        /// <summary>
        /// Dropdown index to flag: 0 None, 1 Normal, 2 Same, 3 Custom. An unknown index is logged
        /// and treated as Normal.
        /// </summary>
        protected GameSetupFlags SkillDropdownToFlags(int dropdownSelection)
        {
            switch (dropdownSelection)
            {
                case 0:
                    return GameSetupFlags.SkillModeNone;
                case 1:
                    return GameSetupFlags.SkillModeNormal;
                case 2:
                    return GameSetupFlags.SkillModeSame;
                case 3:
                    return GameSetupFlags.SkillModeCustom;
                default:
                    Debug.LogError("Skill mode dropdown unhandled index: " + dropdownSelection, gameObject);
                    return GameSetupFlags.SkillModeNormal;
            }
        }
        /// <summary>
        /// Inverse of SkillDropdownToFlags after masking away other bits. Unknown flags are logged
        /// and map to index 0, which is None.
        /// </summary>
        protected int FlagsToSkillDropdown(GameSetupFlags flags)
        {
            switch (flags & GameSetupFlags.SkillModeMask)
            {
                case GameSetupFlags.SkillModeNone:
                    return 0;
                case GameSetupFlags.SkillModeNormal:
                    return 1;
                case GameSetupFlags.SkillModeSame:
                    return 2;
                case GameSetupFlags.SkillModeCustom:
                    return 3;
                default:
                    Debug.LogError("Unhandled skill mode: " + (flags & GameSetupFlags.SkillModeMask), gameObject);
                    return 0;
            }
        }

        /// <summary>
        /// Packs a valid score of 1 to 255 into the flag word at TargetScoreOffset. A blank or
        /// out-of-range field packs as zero, which LoadNetGame shows as Default.
        /// </summary>
        protected GameFlags TargetScoreAsFlags()
        {
            if (int.TryParse(editableTargetScore.text, out int targetScore) 
                && targetScore >= 1 && targetScore <= 0xff)
            {
                return (GameFlags)(targetScore << (int)GameFlags.TargetScoreOffset);
            }
            else
            {
                return GameFlags.None;
            }
        }

        protected void UpdateUIForSkillMode(GameSetupFlags mode)
        {
            bool customSkills = mode == GameSetupFlags.SkillModeCustom;
            foreach (var slot in slots)
            {
                slot.AllowSkillSelect = customSkills;
            }
        }

        /// <summary>
        /// Online, a skill request goes to the server only for your own slot or, for the owner, a
        /// bot slot, and only if the skill differs from the player's preferred one. Offline, the
        /// slot's skill is set directly.
        /// </summary>
        public void ChooseSkill(int slotNum, Skill skill)
        {
            if (onlineMode)
            {
                if (slots[slotNum].Status == Slot.SlotStatus.Local || 
                    (slots[slotNum].Status.IsBot() && lobbyOwner))
                {
                    NetPlayer player = lastLoadedGame.players[slotNum];
                    if (player.PreferredSkill() != skill)
                    {
                        netMgr.ChooseSkill(player.playerID, skill, null, UponRequestFailed);
                    }
                }
            }
            else
            {
                slots[slotNum].AssignedSkill = skill;
            }
        }

        // alows bot codes to be hooked to buttons in the editor
        public void AddBot(int botCode)
        {
            AddBot((Slot.SlotStatus)botCode);
        }

        /// <summary>
        /// Online, a bot is requested only if some slot is Empty locally, but the server decides
        /// where it goes. Offline, the first empty slot gets the bot with no colour, and
        /// StartOfflineGame fills the colour in later.
        /// </summary>
        public void AddBot(Slot.SlotStatus botType)
        {
            // this works for online and offline bots, which only occupy one slot in both cases
            int slotNum = OpenSlotIndex();
            if (slotNum >= 0)
            {
                if (onlineMode)
                {
                    netMgr.AddBot((int)botType, null, UponRequestFailed);
                }
                else
                {
                    slots[slotNum].Set(botType, Gem.Warpstone);
                }
            }
            else
            {
                errorMessage.ShowMessage("No Open Slot");
            }
        }

        /// <summary>
        /// Returns the first Empty slot in index order, or -1 when none is empty; Blocked slots
        /// don't count as open.
        /// </summary>
        protected int OpenSlotIndex()
        {
            for (int i = 0; i < slots.Length; ++i)
            {
                if (slots[i].Status == Slot.SlotStatus.Empty)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The updatingUI check stops LoadNetGame's writes to publicToggle from being sent back as
        /// requests.
        /// </summary>
        public void SetOpen(bool open)
        {
            if (onlineMode && !updatingUI)
            {
                Debug.Log("SetOpen " + open);
                netMgr.SetGameOpen(open);
            }
        }

        public void Change()
        {
            dataChanged = true;
        }

        private void UponRequestFailed(Response response)
        {
            ShowNetError(response, this.errorMessage);
        }

        /// <summary>
        /// A null response means no reply from the server, so a generic message is shown; otherwise
        /// the server's own message is shown.
        /// </summary>
        private void ShowNetError(Response response, ErrorMessage err)
        {
            if (response == null)
            {
                err.ShowMessage("Problem communicating with server");
            }
            else
            {
                err.ShowMessage(response.message);
            }
        }

        /// <summary>
        /// Forgets the network game last, after switching panels, so the lobby no longer tracks the
        /// game it left.
        /// </summary>
        public void Leave()
        {
            mainMenu.Show();
            Hide();
            netMgr.ForgetNetGame();
        }

        /// <summary>
        /// Online, this leaves the game on the server before closing the panel. Offline, there is
        /// nothing to leave, so it only logs and closes.
        /// </summary>
        public void AbandonGame()
        {
            // gamewide abandonment
            if (onlineMode)
            {
                netMgr.LeaveCurrentGame();
            }
            else
            {
                Debug.LogWarning("Abandoning an offline lobby", gameObject);
            }
            Leave();
        }
    }

}
