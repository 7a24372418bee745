// Stand-in for Rewired (input library) on a machine with no input device: player 0 exists, no button is ever
// down and every axis reads 0; enabling or disabling maps is accepted.
using System.Collections.Generic;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

	public static class ReInput {
		public sealed class PlayerHelper {
			readonly List<Player> all = new List<Player> { new Player() };
			public Player GetPlayer(int playerId) { return playerId >= 0 && playerId < all.Count ? all[playerId] : null; }
			public IList<Player> AllPlayers { get { return all; } }
		}

		public static PlayerHelper players { get; } = new PlayerHelper();
	}

	public class Player {
		public sealed class ControllerHelper {
			public sealed class MapHelper {
				public void SetAllMapsEnabled(bool state, ControllerType controllerType) { }
			}
			public MapHelper maps { get; } = new MapHelper();
		}

		public ControllerHelper controllers { get; } = new ControllerHelper();
		public bool GetButtonDown(string actionName) { return false; }
		public float GetAxis(string actionName) { return 0f; }
		public bool GetAnyButtonDown() { return false; }
		public bool GetAnyNegativeButtonDown() { return false; }
	}
}
