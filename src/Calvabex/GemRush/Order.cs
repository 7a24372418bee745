using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {

    /// <summary>
    /// One step of a game: a player's decision, or a draw the authoritative state made. Saves
    /// (BinaryFormatter) and the server's logs (JSON) carry only the two public fields, and orders
    /// are compared by value, so an order read back equals the one written.
    /// </summary>
    [Serializable]
    public class Order {
        public OrderType type;
        public int[] args;

        public Order() {
            args = new int[0];
        }

        /// <summary>
        /// Null args become empty: a ChooseCard with null args chooses no cards.
        /// </summary>
        public Order(OrderType type, params int[] args) {
            this.type = type;
            this.args = args ?? new int[0];
        }

        public Order(OrderType type, IEnumerable<int> args) : this(type, args == null ? null : args.ToArray()) {
        }

        /// <summary>
        /// Args: game mode, target score (0 for the mode's default), GameSetupFlags, then one
        /// colour per seat in seat order.
        /// </summary>
        public static Order NewGame(GameMode mode, IEnumerable<Gem> colors) {
            return NewGame(mode, 0, colors, (int)GameSetupFlags.SkillModeNormal);
        }

        public static Order NewGame(GameMode mode, IEnumerable<Gem> colors, int setupFlags) {
            return NewGame(mode, 0, colors, setupFlags);
        }

        public static Order NewGame(GameMode mode, int targetScore, IEnumerable<Gem> colors, int setupFlags) {
            var newArgs = new List<int> { (int)mode, targetScore, setupFlags };
            newArgs.AddRange(colors.Select(gem => (int)gem));
            return new Order(OrderType.NewGame, newArgs);
        }

        public static Order SetPlayerSkill(int playerNum, Skill skill) {
            return new Order(OrderType.SetPlayerSkill, playerNum, (int)skill);
        }

        public static Order BuildInDir(Direction dir) {
            return new Order(OrderType.Build, (int)dir);
        }

        public static Order RotateTile(int rotation) {
            return new Order(OrderType.ChooseRotation, rotation);
        }

        public static Order ToLoc(Loc loc) {
            return new Order(OrderType.ChooseLocation, loc.x, loc.y);
        }

        public static Order UseRoom => new Order(OrderType.UseRoom);

        public static Order DefaultAction => new Order(OrderType.DefaultAction);

        public Loc GetArgsAsLoc() {
            return new Loc(args[0], args[1]);
        }

        public static bool operator ==(Order a, Order b) {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.type == b.type && (a.args ?? new int[0]).SequenceEqual(b.args ?? new int[0]);
        }

        public static bool operator !=(Order a, Order b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return this == (obj as Order);
        }

        public override int GetHashCode() {
            int hash = (int)type;
            if (args != null) {
                foreach (int arg in args) {
                    hash = hash * 31 + arg;
                }
            }
            return hash;
        }

        public override string ToString() {
            return type + "(" + string.Join(", ", args ?? new int[0]) + ")";
        }
    }
}
