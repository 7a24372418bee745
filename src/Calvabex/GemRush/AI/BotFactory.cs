/*
 * Builds configured bots for four difficulty levels, each reached through a fixed negative ID that
 * CreateBot maps to its builder. Each builder makes an EasyBot or a DrawBot<PlanWithDraws>,
 * passing a number to the constructor, and then sets tuning fields. Any field a builder leaves
 * unassigned keeps whatever default that bot class gives it.
 */
using UnityEngine;

namespace Calvabex.GemRush.AI
{
	public static class BotFactory
	{
		public const int NeophyteBotID = -990;
		public const int ApprenticeBotID = -980;
		public const int JourneymanBotID = -970;
		public const int AdeptBotID = -960;

		public static IBot NeophyteBot( IRand rand )
		{
			EasyBot bot = new EasyBot( rand, 20 );
			bot.noiseLevel = 1000f;
			bot.noiseLayers = 1;
			bot.usePatience = false;
			bot.countCards = false;
			bot.considerSpareMove = false;
			bot.considerSpareCards = false;
			bot.considerCardsSpent = false;
			bot.rotateForDoors = false;
			bot.rotateForDoorType = false;
			bot.rotateForHand = false;
			bot.rotateForSkills = false;
			return bot;
		}

		public static IBot ApprenticeBot( IRand rand )
		{
			EasyBot bot = new EasyBot( rand, 5 );
			bot.noiseLevel = 300f;
			bot.targetPointsPerTurn = 1.6f;
			bot.banding = 300f;
			bot.usePatience = false;
			bot.countCards = false;
			bot.considerSpareMove = false;
			bot.considerSpareCards = false;
			bot.considerCardsSpent = true;
			bot.rotateForDoors = true;
			bot.rotateForDoorType = false;
			bot.rotateForHand = false;
			bot.rotateForSkills = false;
			bot.useAdvancedPathing = false;
			return bot;
		}

		public static IBot JourneymanBot( IRand rand )
		{
			DrawBot<PlanWithDraws> bot = new DrawBot<PlanWithDraws>( rand, 10 );
			bot.noiseLevel = 200f;
			bot.targetPointsPerTurn = 2f;
			bot.banding = 150f;
			bot.usePatience = true;
			bot.countCards = false;
			bot.rotateForDoors = true;
			bot.rotateForDoorType = true;
			bot.rotateForHand = true;
			bot.rotateForSkills = false;
			bot.useAdvancedPathing = true;
			bot.predictDraws = false;
			return bot;
		}

		public static IBot OriginalAdeptBot( IRand rand )
		{
			EasyBot bot = new EasyBot( rand, 20 );
			bot.noiseLevel = 50f;
			bot.actionPenalty = 200f;
			return bot;
		}

		public static IBot AdeptBot( IRand rand )
		{
			// Only noise, action penalty and the draw options are set here. Every other flag keeps
			// the DrawBot default rather than the values JourneymanBot sets.
			DrawBot<PlanWithDraws> bot = new DrawBot<PlanWithDraws>( rand, 20 );
			bot.noiseLevel = 50f;
			bot.actionPenalty = 200f;
			bot.useMysticElevator = true;
			bot.predictDraws = true;
			bot.ratePredictedDraws = false;
			return bot;
		}

		public static IBot TestBot( IRand rand )
		{
			DrawBot<PlanWithDraws> bot = new DrawBot<PlanWithDraws>( rand, 20 );
			bot.noiseLevel = 50f;
			bot.actionPenalty = 200f;
			bot.useMysticElevator = true;
			bot.predictDraws = true;
			bot.ratePredictedDraws = false;
			return bot;
		}

		/// <summary>
		/// Matches the ID by exact equality with the four constants. Any other value, such as -950
		/// or 0, throws ArgumentException instead of returning null.
		/// </summary>
		public static IBot CreateBot( int botID, IRand rand )
		{
			if( botID == NeophyteBotID )
				return NeophyteBot( rand );
			else if( botID == ApprenticeBotID )
				return ApprenticeBot( rand );
			else if( botID == JourneymanBotID )
				return JourneymanBot( rand );
			else if( botID == AdeptBotID )
				return AdeptBot( rand );
			else
				throw new System.ArgumentException( "Unrecognized bot ID: " + botID );
		}
	}
}
