namespace Calvabex.GemRush {
    // What should be done about an action by a particular player
    public class PlayerController {
        public PlayerControlType controlType;
        public long userID;

        public PlayerController(PlayerControlType type = PlayerControlType.Undefined, long id = 0) {
            this.controlType = type;
            this.userID = id;
        }

        public bool IsBot() {
            // Only bot control types have negative enum values, so this works as long as bots keep
            // below zero and all other types stay at zero or above.
            return (int)controlType < 0;
        }
    }
}
