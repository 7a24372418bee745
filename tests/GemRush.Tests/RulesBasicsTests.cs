/*
 * Checks the board rules: loading the shipped room sheet, distances and routes over a Map, build
 * sites and removals, and paying door costs with gems under the Evocation and Transmutation
 * skills. Most tests build small maps by hand, with Tile giving each listed side a free one-point
 * door and MapOf placing a new Room for each tile at its Loc. Because rooms share their RoomTile
 * objects, a test can change a tile after the map is built and recalculate. Distances read below
 * zero mark rooms that cannot be reached.
 */
using System.Linq;
using Calvabex.GemRush;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
    [Collection("Engine")]
    public class RulesBasicsTests {
        public RulesBasicsTests() {
            // The constructor runs before each test, so each one starts from a reset host.
            StandInHost.Reset();
        }

        // The scene's set-up: a loader component given the shipped sheet as its TextAsset.
        internal static void LoadShippedRooms() {
            var go = new GameObject("Rooms");
            // The object stays inactive while the TextAsset is assigned, so the loader's start-up,
            // run on activation, finds roomDefinitions already set.
            go.SetActive(false);
            var loader = go.AddComponent<UnityRoomTileLoader>();
            loader.roomDefinitions = new TextAsset(GameViewScene.DataFile("RoomTiles.csv"));
            go.SetActive(true);
        }

        static RoomTile Tile(string name, params Direction[] doors) {
            // Every door costs an empty GemGroup, so reaching a room depends only on which sides
            // have doors.
            return new RoomTile(name, doors.Select(d => new Door(new GemGroup(), 1, d)), 0);
        }

        static Map MapOf(params (int x, int y, RoomTile tile)[] cells) {
            var map = new Map();
            foreach (var c in cells) map[new Loc(c.x, c.y)] = new Room(c.tile);
            return map;
        }

        [Fact]
        public void ShippedSheetLoadsEveryRoomWithItsAbilityAndDoors() {
            LoadShippedRooms();
            // 67 is the number of tiles the shipped sheet must yield.
            Assert.Equal(67, RoomTiles.deck.Count);
            // Void and tunnel tiles are the only ones let off having an ability.
            Assert.All(RoomTiles.deck.Where(t => t.name != "Void" && t.tunnel == Tunnel.None), t => Assert.NotNull(t.ability));
            Assert.All(RoomTiles.deck, t => Assert.NotEmpty(t.doors));
            RoomTile fountain = RoomTiles.deck.First(t => t.name == "Chaos Fountain");
            Door east = fountain.doors.Single(d => d.direction == Direction.East);
            Assert.Equal(4, east.points);
            Assert.Equal(new GemGroup(Gem.RawHope, Gem.StarTear, Gem.FireRuby, Gem.Warpstone).ToString(), east.cost.ToString());
            Assert.True(new Room(RoomTiles.deck.First(t => t.name == "Portal")).IsPortal());
            Assert.Equal(Tunnel.Turn, RoomTiles.deck.Single(t => t.name == "Winding Tunnel").tunnel);
        }

        [Fact]
        public void DistancesAndRoutesFollowMatchingDoorsThroughATunnel() {
            // The turn tunnel has no doors of its own; its routing comes from Tunnel.Turn.
            var turn = Tile("Turn");
            turn.tunnel = Tunnel.Turn;
            // Start -> east into the turn tunnel, which bends north into the end room.
            // The room north of the start has a door back, but the start has none north.
            Map map = MapOf((0, 0, Tile("Start", Direction.East)), (1, 0, turn),
                (1, 1, Tile("End", Direction.South)), (0, 1, Tile("Closed", Direction.South)));
            // From (0,0): End is reached at distance 1, so passing through the tunnel adds no
            // step; Closed stays below zero because Start has no north door to leave by.
            map.CalculateDistancesFrom(Loc.Zero);

            Assert.Equal(1, map[new Loc(1, 1)].distFromPlayer);
            Assert.Equal(Loc.Zero, map[new Loc(1, 1)].cameFrom);
            Assert.True(map[new Loc(0, 1)].distFromPlayer < 0);
            // Both steps face North: the step in the tunnel already records the direction after
            // the bend.
            var trace = map.TraceRoute(Loc.Zero, Direction.East).ToArray();
            Assert.Equal(new[] { new Loc(1, 0), new Loc(1, 1) }, trace.Select(s => s.loc));
            Assert.Equal(new[] { Direction.North, Direction.North }, trace.Select(s => s.facing));
            // GoFrom gives null here because the room to the south, Start, has no door facing back
            // north.
            Assert.Null(map.GoFrom(new Loc(0, 1), Direction.South));
        }

        [Fact]
        public void MineCartsAndAMoveCostPortalLinkDistantRooms() {
            RoomTile cart = Tile("Mine Cart", Direction.North);
            cart.ability = new Subsequence(SubseqType.MineCart);
            RoomTile portal = Tile("Portal");
            portal.ability = new Subsequence(SubseqType.Portal);
            portal.abilityCost = ActionCost.Move;
            Map map = MapOf((0, 0, Tile("Start", Direction.South)), (0, -1, cart), (9, 9, cart), (20, 0, portal), (30, 30, Tile("Far")));

            // Start (0) leads south to the first cart (1), which links to the other cart (2),
            // recorded as reached from the first cart; the doorless Far stays unreachable.
            map.CalculateDistancesFrom(Loc.Zero);
            Assert.Equal(2, map[new Loc(9, 9)].distFromPlayer);
            Assert.Equal(new Loc(0, -1), map[new Loc(9, 9)].cameFrom);
            Assert.True(map[new Loc(30, 30)].distFromPlayer < 0);

            // A portal whose ability costs a move puts Far one step away despite Far having no
            // doors.
            map.CalculateDistancesFrom(new Loc(20, 0));
            Assert.Equal(1, map[new Loc(30, 30)].distFromPlayer);
            // The placed portal room shares this RoomTile, so the new cost reaches it without
            // rebuilding the map; costing an action, the portal gives no path.
            portal.abilityCost = ActionCost.Action;
            map.CalculateDistancesFrom(new Loc(20, 0));
            Assert.True(map[new Loc(30, 30)].distFromPlayer < 0);
        }

        [Fact]
        public void BuildSitesAndRemovalsAreSeenByTheMap() {
            var over = Tile("Over");
            over.tunnel = Tunnel.Overpass;
            Map map = MapOf((0, 0, Tile("Start", Direction.East, Direction.West)), (1, 0, over));
            // The overpass passes straight through, so east of Start the site is (2,0) rather than
            // the overpass's own cell; the sort only fixes the order.
            Assert.Equal(new[] { new Loc(2, 0), new Loc(-1, 0) }, map.AllBuildSites().OrderByDescending(l => l.x));
            Assert.True(map.HasAnyEntrance(new Loc(2, 0)));
            Assert.False(map.HasAnyEntrance(new Loc(0, 1)));

            // Both start at values the handler must overwrite, so the asserts show it ran.
            Loc removedAt = new Loc(5, 5);
            IRoom removed = map[Loc.Zero];
            map.OnRoomAdded += (loc, room) => { removedAt = loc; removed = room; };
            // Clearing a cell also raises OnRoomAdded, with a null room; one room, the overpass,
            // is left.
            map[Loc.Zero] = null;
            Assert.Equal(Loc.Zero, removedAt);
            Assert.Null(removed);
            Assert.Single(map);
        }

        [Fact]
        public void DoorCostIsPaidWithCardGemsIncludingTheEvocationGem() {
            var cost = new GemGroup(Gems.FromAbbrevs("HTRW"));
            var cards = new[] { Gem.RawHope, Gem.StarTear, Gem.Warpstone }
                .Select(g => Cards.deck.First(c => c.gems.Length == 1 && c.gems[0] == g)).ToArray();
            var gs = new GameState();
            var player = new Player(Gem.FireRuby, 0);
            player.skill = Skill.Evocation;
            // With Evocation the three cards cover the four-gem cost with none missing; with
            // Skill.None exactly one gem is missing.
            Assert.Equal(0, new GemGroup(cards, gs, player).MissingGemsWhenPayingFor(cost, player));
            player.skill = Skill.None;
            Assert.Equal(1, new GemGroup(cards, gs, player).MissingGemsWhenPayingFor(cost, player));
        }

        [Fact]
        public void TransmutationConvertsOnlyGemsThatAreThere() {
            // TryPayFor returns how many gems are missing and hands back the unused ones; both
            // checks below pay with Transmutation.
            var player = new Player(Gem.FireRuby, 0);
            player.skill = Skill.Transmutation;
            // Spare Diamonds make no Orichalcum, which would score as extras.
            Assert.Equal(0, new GemGroup(Gem.FireRuby, Gem.Diamond, Gem.Diamond).TryPayFor(new GemGroup(Gem.FireRuby), player, false, out GemGroup leftovers));
            Assert.Equal(0, leftovers[Gem.Orichalcum]);
            // A missing Warpstone is missing once, and leaves none spare.
            Assert.Equal(1, new GemGroup(Gem.FireRuby).TryPayFor(new GemGroup(Gem.FireRuby, Gem.Warpstone), player, false, out leftovers));
            Assert.True(leftovers[Gem.Warpstone] < 1);
        }
    }
}
