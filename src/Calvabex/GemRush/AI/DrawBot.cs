using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush.AI
{
	/// <summary>
	/// A ShortBot that looks into the draws: with predictDraws, a room's ability keeps its sampled
	/// draws in the plan and is also rated by the doors the hand could pay for after the best way to
	/// fill each one; with ratePredictedDraws the cards it would keep count by their gems instead of
	/// as average cards.
	/// </summary>
	public class DrawBot<TPlan> : ShortBot<TPlan> where TPlan : PlanWithDraws, new()
	{
		const int maxPickSets = 30;

		public bool predictDraws = true;
		public bool ratePredictedDraws = true;

		public DrawBot(IRand rand, int drawTrials) : base(rand, drawTrials)
		{
		}

		protected override void RateDraws(TPlan plan, Subsequence ability)
		{
			if (!predictDraws)
			{
				base.RateDraws(plan, ability);
				return;
			}
			float pointsNow = HandPoints(me.hand);
			float points = 0;
			float cards = 0;
			for (int i = 0; i < drawTrials; i++)
			{
				SampleDraw sample = SampleDrawFor(ability);
				plan.sampleDraws.Add(sample);
				float bestValue = float.MinValue;
				float bestPoints = 0;
				float bestCards = 0;
				foreach (IEnumerable<Card> picks in sample.PossiblePickSets().Take(maxPickSets))
				{
					List<Card> kept = sample.autoCards.Concat(picks).ToList();
					float keptCards = ratePredictedDraws ? kept.Sum(card => CardWeight(card)) : kept.Count;
					float keptPoints = Math.Max(0, HandPoints(me.hand.Concat(kept)) - pointsNow);
					float value = pointValue * keptPoints + CardValue * keptCards;
					if (value > bestValue)
					{
						bestValue = value;
						bestPoints = keptPoints;
						bestCards = keptCards;
					}
				}
				points += bestPoints;
				cards += bestCards;
			}
			plan.pointsDelta += points / drawTrials;
			plan.cardsDelta += cards / drawTrials;
		}
	}
}
