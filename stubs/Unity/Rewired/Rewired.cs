// Stand-in for Rewired (input library): player 0 with the keyboard map below, as Rewired's input manager data
// would hold it. A button action is down in the frame the host presses its key (StandInHost.PressKey) while the
// keyboard maps are enabled; an axis action reads the host's axis of the same name (StandInHost.SetAxis).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

	public static class ReInput {
		public sealed class PlayerHelper {
			readonly List<Player> all = new List<Player> { new Player() };
			public Player GetPlayer(int playerId) { return playerId >= 0 && playerId < all.Count ? all[playerId] : null; }
			public IList<Player> AllPlayers { get { return all; } }
		}

		public static PlayerHelper players { get; private set; } = new PlayerHelper();

		// A new run starts with the players' maps as the input manager data has them (StandInHost.Reset).
		internal static void Clear() { players = new PlayerHelper(); }
	}

	public class Player {
		/// <summary>The keyboard map: the key bound to each button action the game reads.</summary>
		public static readonly IReadOnlyDictionary<string, KeyCode> keyboardMap = new Dictionary<string, KeyCode> {
			{ "UIMenu", KeyCode.Escape }, { "UISubmit", KeyCode.Return }, { "UICancel", KeyCode.Backspace },
			{ "SizeUI", KeyCode.U }, { "HideUI", KeyCode.H }, { "PlayerList", KeyCode.P }, { "SkillDetail", KeyCode.K },
			{ "MapActivePlayer", KeyCode.Space }, { "MapViewpointPlayer", KeyCode.V },
		};

		public sealed class ControllerHelper {
			public sealed class MapHelper {
				internal bool keyboardEnabled = true;
				public void SetAllMapsEnabled(bool state, ControllerType controllerType) {
					if (controllerType == ControllerType.Keyboard) keyboardEnabled = state;
				}
			}
			public MapHelper maps { get; } = new MapHelper();
		}

		public ControllerHelper controllers { get; } = new ControllerHelper();
		public bool GetButtonDown(string actionName) {
			return controllers.maps.keyboardEnabled && keyboardMap.TryGetValue(actionName, out KeyCode key) && Input.GetKeyDown(key);
		}
		public float GetAxis(string actionName) { return Input.GetAxis(actionName); }
		public bool GetAnyButtonDown() { return controllers.maps.keyboardEnabled && StandInHost.keysDown.Count > 0; }
		// Every key of the map is bound to its action's positive side, so no negative button is ever pressed.
		public bool GetAnyNegativeButtonDown() { return false; }
	}
}
