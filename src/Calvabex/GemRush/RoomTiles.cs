/*
 * Builds the room-tile deck from delimited text and gives each tile its doors, tunnel kind,
 * ability cost and ability, with card predicates used as ability criteria, then supplies skill
 * extension methods for enabled status, targeting, rules text and flavor verse. LoadFromString
 * splits raw text into lines, and LoadFromLines rebuilds the shared static deck from them. For
 * each row it calls AddTile, RoomAbilityFromName and the door and special-column parsing.
 * Abilities are Subsequence objects whose criteria come from the predicate helpers or from lambdas
 * that read the GameState's discard and named-gem lists when evaluated. Everything here is static,
 * so each load replaces the deck that all callers see.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calvabex.GemRush
{
	/// <summary>
	/// Shared loader and rule helpers for room tiles; holds no state apart from the deck list.
	/// </summary>
	public static class RoomTiles
	{
		/// <summary>
		/// Every loader call clears and refills this one list, so references to earlier RoomTile
		/// objects from a previous load are no longer in it. The 8 * 10 argument only sets the
		/// starting capacity; the list grows past it if the data has more rows.
		/// </summary>
		public static readonly List<RoomTile> deck = new List<RoomTile>( 8 * 10 );
	
		/// <summary>
		/// Column indices into a split data row; a row needs at least 11 cells, because the highest
		/// index read is westDoorCol + 1 = 10, or indexing throws.
		/// </summary>
		private const int nameCol = 1;
		private const int descCol = 2;
		/// <summary>
		/// Each door uses two adjacent columns, its gem abbreviations here and its points one to
		/// the right, so north reads cells 3 and 4, east 5 and 6, south 7 and 8, west 9 and 10.
		/// </summary>
		private const int northDoorCol = 3;
		private const int eastDoorCol = 5;
		private const int southDoorCol = 7;
		private const int westDoorCol = 9;
		
		/// <summary>
		/// Column 0 holds the optional keyword that sets the tunnel kind and ability cost in
		/// LoadFromLines.
		/// </summary>
		private const int specialCol = 0;
	
		/// <summary>
		/// Splitting on both '\r' and '\n' with RemoveEmptyEntries handles either line ending and
		/// drops blank lines, so a blank line cannot be counted as a data row.
		/// </summary>
		public static bool LoadFromString( string dataString )
		{
			string[] lines = dataString.Split( new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries );
			return LoadFromLines( lines );
		}
		/// <summary>
		/// Rebuilds the deck from the given rows and returns true on every path that finishes; a
		/// malformed row fails by throwing, not by returning false.
		/// </summary>
		public static bool LoadFromLines( string[] lines )
		{
			// Clearing first resets deck.Count, so AddTile numbers the first data row 0 again on
			// every reload.
			deck.Clear();

			// skip header line, start at index 1.
			for ( int l = 1; l < lines.Length; l++ )
			{
				// Empty cells are kept, not removed, so a blank door column still holds its place
				// and the fixed column indices stay aligned; commas and tabs both count as
				// separators.
				string[] cells = lines[ l ].Split( new[] { ',', '\t' } );
				
				// The tile is already in the deck when its fields are filled in, so its index is
				// fixed by row order alone.
				RoomTile tile = AddTile( cells[ nameCol ] );
				tile.description = cells[descCol];
				// Names not matched in RoomAbilityFromName give a null ability, the same as the
				// no-action case.
				tile.ability = RoomAbilityFromName( tile.name );

				// Shared out variable for the four TryParse calls; each successful parse
				// overwrites it before the door is built, so no value leaks between sides.
				int doorPoints = 0;
				// The points column sits one to the right of each door's gem column; a blank or
				// non-numeric points value means that side gets no door at all.
				if ( int.TryParse( cells[ northDoorCol + 1 ], out doorPoints ) )
					tile.doors.Add( new Door( new GemGroup( Gems.FromAbbrevs( cells[ northDoorCol ] ) ), doorPoints, Direction.North ) );
				if ( int.TryParse( cells[ eastDoorCol + 1 ], out doorPoints ) )
					tile.doors.Add( new Door( new GemGroup( Gems.FromAbbrevs( cells[ eastDoorCol ] ) ), doorPoints, Direction.East ) );
				if ( int.TryParse( cells[ southDoorCol + 1 ], out doorPoints ) )
					tile.doors.Add( new Door( new GemGroup( Gems.FromAbbrevs( cells[ southDoorCol ] ) ), doorPoints, Direction.South ) );
				if ( int.TryParse( cells[ westDoorCol + 1 ], out doorPoints ) )
					tile.doors.Add( new Door( new GemGroup( Gems.FromAbbrevs( cells[ westDoorCol ] ) ), doorPoints, Direction.West ) );

				// Cell text that matches none of these keywords, including a blank cell, leaves
				// tunnel and abilityCost at whatever RoomTile's constructor set.
				switch( cells[ specialCol ] )
				{
					case "X":
						tile.tunnel = Tunnel.Overpass;
						tile.abilityCost = ActionCost.Free;
						break;
					case "LL":
						tile.tunnel = Tunnel.Turn;
						tile.abilityCost = ActionCost.Free;
						break;
					case "free":
						tile.abilityCost = ActionCost.Free;
						break;
					case "move":
						tile.abilityCost = ActionCost.Move;
						break;
				}

				// These blocking doors are added after any doors parsed from the row, so a tunnel
				// row that also had door columns ends up with two doors on those sides.
				if ( tile.tunnel != Tunnel.Normal )
				{
					// Tunnel has unenterable doors on all sides
					tile.doors.Add( new Door( new GemGroup(), 0, Direction.North ) );
					tile.doors.Add( new Door( new GemGroup(), 0, Direction.East ) );
					tile.doors.Add( new Door( new GemGroup(), 0, Direction.South ) );
					tile.doors.Add( new Door( new GemGroup(), 0, Direction.West ) );
				}
			}
			return true;
		}

		/// <summary>
		/// Maps a room name to its ability by exact, case-sensitive string match; the criteria
		/// lambdas look at the GameState only when called, not while the deck loads.
		/// </summary>
		private static Subsequence RoomAbilityFromName( string roomName )
		{
			// Starts as null so the Void case, which sets no ability, still returns null at the
			// end.
			Subsequence subseq = null;
			switch( roomName )
			{
				case "Auric Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 5, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Diamond, Gem.Orichalcum ) );
					break;
				}
				case "Chaos Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 5, discard: DiscardType.One );
					// Negated overlap: a card passes only when it shares no gem with the
					// previously discarded cards; when prevDiscardIDs is null the overlap test is
					// false, so every card passes.
					subseq.criteria = ( Card card, GameState gs ) => !RoomTiles.OverlapsDiscardedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Chaos Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 3, discard: DiscardType.One );
					subseq.criteria = ( Card card, GameState gs ) => !RoomTiles.OverlapsDiscardedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Crystal Garden":
				{
					// A fixed amount of 0 paired with specialDraw, so the count comes from the
					// special amount and not from the constructor.
					subseq = new Subsequence( SubseqType.Simple, 0 );
					subseq.specialDraw = SpecialDrawAmount.AmountInHand;
					break;
				}
				case "Crystalarium":
				{
					subseq = new Subsequence( SubseqType.Dig, 3, discard: DiscardType.One );
					// Same test as Chaos Vein but not negated, so here cards must share at least
					// one gem with the discards, and when prevDiscardIDs is null no card passes.
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsDiscardedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Dark Pit":
				{
					subseq = new Subsequence( SubseqType.Simple, 4 );
					subseq.points = PointEffect.MinusOne;
					break;
				}
				case "Diamond Refinery":
				{
					subseq = new Subsequence( SubseqType.Simple, 1, discard: DiscardType.Diamond );
					subseq.points = PointEffect.Two;
					break;
				}
				case "Diamond Splitter":
				{
					subseq = new Subsequence( SubseqType.NameDig, 1, discard: DiscardType.Diamond );
					subseq.gemsToName = 2;
					// minOverlap 2 counts matching pairs, not distinct gems: with named gems
					// [Diamond, Obsidian], a card holding one Diamond and one Obsidian reaches 2
					// and passes.
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 2 );
					subseq.points = PointEffect.One;
					break;
				}
				case "Diamond Spring":
				{
					subseq = new Subsequence( SubseqType.Rule, 9, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Diamond ) );
					break;
				}
				case "Diamond Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 2, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasOnlyGem( Gem.Diamond ) );
					break;
				}
				case "Dimensional Rift":
				{
					subseq = new Subsequence( SubseqType.Simple, 1, discard: DiscardType.None );
					// chain links a second Subsequence to this one, so this room's ability is two
					// steps and not one.
					subseq.chain = new Subsequence( SubseqType.DestroyRoom );

					break;
				}
				case "Dissonance Fountain":
				{
					subseq = new Subsequence( SubseqType.NameRule, 3 );
					subseq.gemsToName = 2;
					// Negated overlap: a card passes only when none of its gems matches a named
					// gem, and passes every time when namedGems is null.
					subseq.criteria = ( Card card, GameState gs ) => !RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Dream Shaft":
				{
					subseq = new Subsequence( SubseqType.Simple, 4, discard: DiscardType.OrichalcumOrDiamond );
					break;
				}
				case "Echo Chamber":
				{
					subseq = new Subsequence( SubseqType.FromDiscard, 4, discard: DiscardType.Echoglass );
					break;
				}
				case "Echoglass Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 2, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Echoglass ) );
					break;
				}
				case "Eddy":
				{
					subseq = new Subsequence( SubseqType.FromDiscard, 2 );
					break;
				}
				case "Electrum Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 7, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Electrum, Gem.Warpstone ) );
					break;
				}
				case "Electrum Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.Electrum );
					break;
				}
				case "Entropic Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 6, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Permafrost, Gem.Soulstone ) );
					break;
				}
				case "Fire Ruby Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.FireRuby );
					break;
				}
				case "Fire Ruby Vein":
				{
					subseq = new Subsequence( SubseqType.DigChoose, 3, 2, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.FireRuby ) );
					break;
				}
				case "Honeycomb":
				{
					subseq = new Subsequence( SubseqType.Choose, 6, 1, discard: DiscardType.None );
					break;
				}
				case "Hope Refinery":
				{
					subseq = new Subsequence( SubseqType.Simple, 1, discard: DiscardType.AnyAmount );
					subseq.points = PointEffect.PerRawHope;
					break;
				}
				case "Hope Spring":
				{
					subseq = new Subsequence( SubseqType.Rule, 12, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.RawHope ) );
					break;
				}
				case "Hope Well":
				{
					subseq = new Subsequence( SubseqType.Rule, 5, 1, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.RawHope ) );
					break;
				}
				case "Insight Well":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 2, discard: DiscardType.One );
					break;
				}
				case "Maelstrom":
				{
					subseq = new Subsequence( SubseqType.Simple, 3, discard: DiscardType.AnyAmount );
					subseq.specialDraw = SpecialDrawAmount.DrawUpTo;
					break;
				}
				case "Mine Shaft":
				{
					subseq = new Subsequence( SubseqType.Simple, 2 );
					break;
				}
				case "Mirror Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 6, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Echoglass, Gem.Diamond ) );
					break;
				}
				case "Mystic Elevator":
				{
					subseq = new Subsequence( SubseqType.MysticElevator, 0 );
					break;
				}
				case "Nexus":
				{
					subseq = new Subsequence( SubseqType.Rule, 4, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Echoglass, Gem.Diamond, Gem.Warpstone, Gem.Orichalcum ) );
					break;
				}
				case "Nova Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 2, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Electrum, Gem.StarTear, Gem.Diamond ) );
					break;
				}
				case "Observatory":
				{
					subseq = new Subsequence( SubseqType.CopyAbility, 0 );
					break;
				}
				case "Obsidian Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 6, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Obsidian, Gem.Diamond ) );
					break;
				}
				case "Obsidian Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.Obsidian );
					break;
				}
				case "Orichalcum Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 2, discard: DiscardType.One );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Orichalcum ) );
					break;
				}
				case "Patience Vein":
				{
					subseq = new Subsequence( SubseqType.PatienceVein, 0 );
					// Chained like Dimensional Rift; the PatienceVein step comes first in the
					// pair.
					subseq.chain = new Subsequence( SubseqType.Simple, 1 );
					break;
				}
				case "Permafrost Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.Permafrost );
					break;
				}
				case "Permafrost Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 2, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Permafrost, Gem.Diamond ) );
					break;
				}
				case "Portal":
				{
					subseq = new Subsequence( SubseqType.Portal, 0 );
					break;
				}
				case "Recycler":
				{
					subseq = new Subsequence( SubseqType.Simple, 0 );
					subseq.specialDraw = SpecialDrawAmount.PlayersAheadInScore;
					break;
				}
				case "Resonant Chamber":
				{
					subseq = new Subsequence( SubseqType.ChooseName, 4 );
					subseq.gemsToName = 1;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Rich Deposits":
				{
					subseq = new Subsequence( SubseqType.Choose, 3, 2 );
					break;
				}
				case "Ruins":
				{
					// Ruins passes its filter through the constructor's named criteria argument
					// instead of setting subseq.criteria afterward; HasNoSpecial is a method group
					// converted to the predicate ToFilter takes.
					subseq = new Subsequence( SubseqType.Choose, 4, criteria: CardFilterExt.ToFilter( HasNoSpecial ) );
					break;
				}
				case "Scrying Pool":
				{
					subseq = new Subsequence( SubseqType.ReorderTiles, 5 );
					break;
				}
				case "Soulstone Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 7, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Soulstone, Gem.Echoglass ) );
					break;
				}
				case "Soulstone Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.Soulstone );
					break;
				}
				case "Star Tear Fountain":
				{
					subseq = new Subsequence( SubseqType.Rule, 6, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.StarTear, Gem.Orichalcum ) );
					break;
				}
				case "Star Tear Shaft":
				{
					subseq = new Subsequence( SubseqType.Choose, 5, 3, discard: DiscardType.StarTear );
					break;
				}
				case "Temperance Vein":
				{
					subseq = new Subsequence( SubseqType.Simple, 3, discard: DiscardType.One );
					break;
				}
				case "Time Vein":
				{
					subseq = new Subsequence( SubseqType.RefillMovement, 3 );
					break;
				}
				case "Transmuter":
				{
					subseq = new Subsequence( SubseqType.NameDig, 0, discard: DiscardType.AnyAmount );
					subseq.specialDraw = SpecialDrawAmount.AmountDiscarded;
					subseq.gemsToName = 1;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Void":
				{
					// Explicitly null, so Void gives the same result as an unknown name; callers
					// cannot tell the two apart by the return value.
					subseq = null;
					//No actions!
					break;
				}
				case "Volcanic Well":
				{
					subseq = new Subsequence( SubseqType.Choose, 3, 1, discard: DiscardType.None );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.FireRuby, Gem.Obsidian ) );
					break;
				}
				case "Vortex":
				{
					subseq = new Subsequence( SubseqType.Simple, 4, discard: DiscardType.All );
					break;
				}
				case "Warp Stream":
				{
					subseq = new Subsequence( SubseqType.Portal, 0 );
					subseq.chain = new Subsequence( SubseqType.Simple, 2 );
					break;
				}
				case "Warped Mirror":
				{
					subseq = new Subsequence( SubseqType.SwapPlaces, 0 );
					break;
				}
				case "Warpstone Vein":
				{
					subseq = new Subsequence( SubseqType.Dig, 1 );
					subseq.criteria = CardFilterExt.ToFilter( HasGem( Gem.Warpstone ) );
					subseq.chain = new Subsequence( SubseqType.Simple, 1 );
					break;
				}
				case "Wish Fountain":
				{
					subseq = new Subsequence( SubseqType.NameRule, 3 );
					subseq.gemsToName = 2;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Wish Geyser":
				{
					subseq = new Subsequence( SubseqType.NameDig, 2 );
					subseq.gemsToName = 2;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Wish Spring":
				{
					subseq = new Subsequence( SubseqType.NameRule, 6 );
					subseq.gemsToName = 1;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Wish Vein":
				{
					subseq = new Subsequence( SubseqType.NameDig, 1 );
					subseq.gemsToName = 1;
					subseq.criteria = ( Card card, GameState gs ) => RoomTiles.OverlapsNamedGems( card, gs, minOverlap: 1 );
					break;
				}
				case "Workshop":
				{
					subseq = new Subsequence( SubseqType.Simple, 1 );
					subseq.points = PointEffect.One;
					break;
				}
				case "Mine Cart":
				{
					subseq = new Subsequence( SubseqType.MineCart, 0 );
					break;
				}
				// Unknown names return at once and skip the common return below.
				default:
					return null;
			}
			return subseq;
		}

		/// <summary>
		/// Creates the tile with an ID equal to its index in the deck and appends it, so deck[id]
		/// finds the tile until the next reload.
		/// </summary>
		private static RoomTile AddTile( string name )
		{
			RoomTile newTile = new RoomTile( name, deck.Count );
			deck.Add( newTile );
			return newTile;
		}

		/// <summary>
		/// Passes when the card holds at least one of the listed gems; with no gems listed it
		/// rejects every card.
		/// </summary>
		public static System.Predicate<Card> HasGem( params Gem[] gems )
		{
			return ( Card card )=> {
				foreach( var gem in gems )
					if ( card.gems.Contains( gem ) )
						return true;
				return false;
			};
		}
		/// <summary>
		/// Passes when the card holds none of the listed gems; with no gems listed it accepts every
		/// card.
		/// </summary>
		public static System.Predicate<Card> LacksGem( params Gem[] gems )
		{
			return ( Card card ) => {
				foreach ( var gem in gems )
					if ( card.gems.Contains( gem ) )
						return false;
				return true;
			};
		}
		/// <summary>
		/// Passes only when every listed gem is on the card; with no gems listed it accepts every
		/// card.
		/// </summary>
		public static System.Predicate<Card> HasAllGems( params Gem[] gems )
		{
			return ( Card card ) => {
				foreach ( var gem in gems )
					if ( !card.gems.Contains( gem ) )
						return false;
				return true;
			};
		}
		/// <summary>
		/// The reverse of HasGem: the card's gems are checked against the list, so a card with no
		/// gems passes. A card with Diamond and Echoglass fails HasOnlyGem(Diamond), while a card
		/// with two Diamonds passes.
		/// </summary>
		static System.Predicate<Card> HasOnlyGem( params Gem[] gems )
		{
			return ( Card card ) => {
				// gems.Contains here is the System.Linq extension on the array, which is why that
				// using is needed.
				foreach ( var gem in card.gems )
					if ( !gems.Contains( gem ) )
						return false;
				return true;
			};
		}
		
		/// <summary>
		/// A card passes when none of its gems report IsSpecial(); a card with no gems passes.
		/// </summary>
		static bool HasNoSpecial( Card card )
		{
			foreach ( var gem in card.gems )
				if ( gem.IsSpecial() )
					return false;
			return true;
		}
		
		/// <summary>
		/// Counts matching gem pairs between the card and each previously discarded card, looked up
		/// by ID in Cards.deck, and stops as soon as the count reaches minOverlap.
		/// </summary>
		public static bool OverlapsDiscardedGems( Card card, GameState gs, int minOverlap = 1 )
		{
			// No discard recorded means no overlap, so negated criteria accept every card in this
			// state.
			if ( gs.prevDiscardIDs == null )
				return false;
			
			// Duplicates count more than once: a card with two Diamonds against one discarded
			// Diamond gives 2, and the same card against two discarded cards with one Diamond each
			// gives 4.
			int numOverlapped = 0;
			foreach( int discID in gs.prevDiscardIDs )
			{
				// Each discard ID must be a valid index into Cards.deck, or this line throws.
				foreach( var discGem in Cards.deck[ discID ].gems )
				{
					foreach( var cardGem in card.gems )
					{
						// A minOverlap of 0 or less still needs one match to return true, because
						// the check runs only after a match.
						if ( discGem == cardGem )
						{
							numOverlapped++;
							if ( numOverlapped >= minOverlap )
								return true;
						}
					}
				}
			}
			return false;
		}
	
		/// <summary>
		/// Same pair-counting method as OverlapsDiscardedGems but against gs.namedGems. Repeated
		/// names count separately, so named [FireRuby, FireRuby] and a card with one FireRuby give
		/// 2.
		/// </summary>
		public static bool OverlapsNamedGems( Card card, GameState gs, int minOverlap = 1 )
		{
			// Null named gems counts as no overlap, which fails the positive Wish and Resonant
			// criteria and passes the negated Dissonance one.
			if ( gs.namedGems == null )
				return false;
			
			int numOverlapped = 0;
			// Loop order does not change the result, because the function returns as soon as the
			// running count reaches minOverlap.
			foreach( Gem nameGem in gs.namedGems )
			{
				foreach( var cardGem in card.gems )
				{
					if ( nameGem == cardGem )
					{
						numOverlapped++;
						if ( numOverlapped >= minOverlap )
							return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Extension methods on Skill for enabled status, card targeting and player-facing text.
	/// </summary>
	public static class Skills
	{
		/// <summary>
		/// Unassigned and None are placeholders and are not enabled; listed skills return true, and
		/// any Skill value not named in the switch falls through to false at the end.
		/// </summary>
		public static bool IsEnabled( this Skill skill )
		{
			switch( skill )
			{
				case Skill.Unassigned:
					return false;
				case Skill.None:
					return false;
					
				case Skill.Conjuration:
				case Skill.Evocation:
				case Skill.Excavation:
				case Skill.Prestidigitation:
				case Skill.Specialization:
				case Skill.Transmutation:
				
				case Skill.Ostentation:
				case Skill.Caffeination:
				case Skill.Improvisation:
				case Skill.Preservation:
				case Skill.Oblation:
				case Skill.Harmonization:
				case Skill.Decoration:
				case Skill.Duplication:
				case Skill.Contemplation:
				case Skill.Concentration:
				case Skill.Preparation:
				case Skill.Permeation:
				case Skill.Purification:
				case Skill.Divination:
					return true;
			}
			// Catches Skill values missing from every case, so a new enum member stays disabled
			// until it is added to the list above.
			return false;
		}
		
		/// <summary>
		/// Lazy iterator: the filter runs only as the result is enumerated, and each enumeration
		/// calls EnumUtil.GetValues again.
		/// </summary>
		public static IEnumerable<Skill> Enabled()
		{
			var values = EnumUtil.GetValues<Skill>();
			foreach( Skill s in values )
				if ( s.IsEnabled() )
					yield return s;
		}
		
		/// <summary>
		/// Only Harmonization and Purification return true; every other skill, including Unassigned
		/// and None, returns false.
		/// </summary>
		public static bool TargetsCard( this Skill skill )
		{
			switch( skill )
			{
				case Skill.Harmonization:
				case Skill.Purification:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the enum identifier text, so renaming an enum member changes the shown name.
		/// </summary>
		public static string Name( this Skill skill )
		{
			return skill.ToString();
		}

		/// <summary>
		/// Returns rules text for a skill; any skill without a case keeps its enum name as the
		/// description.
		/// </summary>
		public static string Description( this Skill skill )
		{
			// Default value that stays in place when no case below overwrites it.
			string desc = skill.ToString();
			
			switch( skill )
			{
				case Skill.Conjuration:
					desc = "At the end of your turn, if you have less than 3 cards, draw until you have 3.";
					break;
				case Skill.Evocation:
					desc = "Spend all your cards as if each one had an additional gem of your player color.";
					break;
				case Skill.Excavation:
					desc = "Once per turn, you may construct a 1-point door without paying gems.\n(You still score the point.)";
					break;
				case Skill.Prestidigitation:
					desc = "At the start of your turn (before discarding), you may draw one card and then discard one card.";
					break;
				case Skill.Specialization:
					// The bracketed letters are inline markers kept in the text; the \n escapes
					// put in line breaks wherever this text is shown.
					desc = "Gems of your player color may be used as [D] Diamond Dust.\n(But [G] Echoglass can only copy ones used as their natural color.)";
					break;
				case Skill.Transmutation:
					desc = "Any 2 identical gems (or [G] Echoglass + any standard gem) may be used as one [D] Diamond Dust.";
					break;
				
				case Skill.Ostentation:
					desc = "When you construct a door that is normally worth 4 or more points, score 2 additional points.";
					break;
				case Skill.Caffeination:
					desc = "You may move up to 3 extra steps each turn.";
					break;
				case Skill.Improvisation:
					desc = "You may ignore 1 gem of a door's cost if you pay 1 extra gem of another required color.";
					break;
				case Skill.Preservation:
					desc = "On the discard step of your turn, you may keep up to 5 cards in your hand (instead of 4).\nStart the game with 5 cards.";
					break;
				case Skill.Oblation:
					desc = "When constructing a room, you may ignore any number of required gems, but score 1 less point for each gem you ignore.";
					break;
				case Skill.Harmonization:
					desc = "Once per turn, you may play any card as [G][G] 2 Echoglass (instead of its normal value).";
					break;
				case Skill.Decoration:
					desc = "Score 1 extra point when constructing a room using at least one [A] Orichalcum or [W] Warpstone.";
					break;
				case Skill.Duplication:
					desc = "After constructing a room, return to your hand all cards you used that include a gem of your player color.";
					break;
				case Skill.Contemplation:
					desc = "If you have more cards at the end of your turn than you did at the start, draw another card.";
					break;
				case Skill.Concentration:
					desc = "Score 1 extra point when using every card in your hand to construct a room.";
					break;
				case Skill.Preparation:
					desc = "You may pay 2 extra movement when constructing a room to ignore 1 gem of its cost.";
					break;
				case Skill.Permeation:
					desc = "Spend cards with a gem of your player color as if they had an extra [A] Orichalcum.";
					break;
				case Skill.Purification:
					desc = "Once per turn, you may play any card as a [D] Diamond Dust (instead of its normal value).";
					break;
				case Skill.Divination:
					desc = "When revealing 5 or more cards,\nreveal 2 more.\nWhen revealing 1-4 cards,\nreveal 1 more.";
					break;
			
				// The placeholder skills return at once with fixed messages instead of setting
				// desc.
				case Skill.Unassigned:
					return "Skill not yet determined.";
				case Skill.None:
					return "You have no special abilities.";
			}
			return desc;
			
		}
		
		/// <summary>
		/// Returns a verse for each listed skill; the \n breaks and leading spaces set the indented
		/// line layout.
		/// </summary>
		public static string Flavor( this Skill skill )
		{
			switch( skill )
			{
				case Skill.Conjuration:
					return "You magic a door,\n      the mine to expand,\nand magic once more \n      appears in your hand.";
				case Skill.Evocation:
					return "With trace of this stone \n      the mountain is rife;\nits essence you hone,\n      and call it to life.";
				case Skill.Excavation:
					return "So far from the sky,\n      the tunnel is all,\nso raise your pick high \n      and bust down a wall.";
				case Skill.Prestidigitation:
					return "A trick of the eye \n      shall give you your druther \nas one says goodbye \n      and in pops another.";
				case Skill.Specialization:
					return "No matter what need \n      the dungeon may ask,\nthe stone of your creed \n      performs every task.";
				case Skill.Transmutation:
					return "Compared to some tools,\n      'tis lacking in glamour,\nbut two matching jewels \n      can strike like a hammer.";
				
				case Skill.Ostentation:
					return "Beholding your hall,\n      your praise all must render,\nfor from a bare wall \n      you conjure great splendor.";
				case Skill.Caffeination:
					return "The spell running through you \n      is simply the best;\nwith potions to fuel you,\n      you'll never need rest.";
				case Skill.Improvisation:
					return "The jewel that you spurn,\n      the mine shall forget,\nif quickly you turn \n      and repay the debt.";
				case Skill.Preservation:
					return "With promise of gold \n      the mine has been seeded;\nwith patience you'll hold \n      your magic 'til needed.";
				case Skill.Oblation:
					return "No challenge so grim \n      it could make you afraid \nas you raise a fond hymn \n      and beseech divine aid.";
				case Skill.Harmonization:
					return "In your travels you've found \n      none so brilliant a shine \nas the luminous mound \n      when the jewels all align.";
				case Skill.Decoration:
					return "When you finish a door \n      and its trim you embellish \nwith a bit something more \n      it's a task that you relish.";
				case Skill.Duplication:
					return "You burn cleanly through \n      all your magic and then \nyou can forge it anew \n      and bestow it again.";
				case Skill.Contemplation:
					return "When the latest loot drop \n      isn't what you expect,\none must know when to stop \n      and take time to reflect.";
				case Skill.Concentration:
					return "The best move you've sought \n      in a dizzy array \nis to use all you've got \n      and take nothing away.";
				case Skill.Preparation:
					return "To push through with speed \n      is a terrible fight \nbut if given a lead \n      you can get it just right.";
				case Skill.Permeation:
					return "One gem that you hold \n      is close to your heart;\nyou oft place it bold, \n      as you master its art.";
				case Skill.Purification:
					return "While others are stuck \n      in a mystical mire,\nyou cut through the muck \n      with a singular fire.";
				case Skill.Divination:
					return "A dark like the night \n      fills the mine round the clock \nbut your mystical sight \n      will reveal precious rock.";
				
				// Placeholders give an empty string, not their names, so they show no verse.
				case Skill.None: return string.Empty;
				case Skill.Unassigned: return string.Empty;
			}
			// Any skill without a case falls back to its enum name, the same fallback Description
			// uses.
			return skill.ToString();
		}
	}
}
