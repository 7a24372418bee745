using Calvabex.GemRush.AI;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush.AI
{
  /// <summary>
  /// Represents a way of calculating a draw (or subset of a draw)
  /// </summary>
  public class SampleDraw
  {
    public List<Card> autoCards;
    public List<Card> pickableCards;
    public int pickLimit;
    public const int specialPickChooseName = -1;

    public SampleDraw()
    {
      autoCards = new();
      pickableCards = new();
    }

    public int Count
    {
      get
      {
        // In name-choosing mode every pickable card of one gem is taken, so the count uses the gem
        // shared by the most pickable cards.
        if (pickLimit == specialPickChooseName)
        {
          int maxBestChoice = 0;
          foreach (var gem in Gems.All)
          {
            int bestChoice = pickableCards.Count(card => card.gems.Contains(gem));
            maxBestChoice = System.Math.Max(maxBestChoice, bestChoice);
          }
          return autoCards.Count + maxBestChoice;
        }
        // Picks are capped by the cards available. A limit of 3 with 2 pickable cards adds 2.
        return autoCards.Count + System.Math.Min(pickLimit, pickableCards.Count);
      }
    }

    /// <summary>
    /// All possible permutations of ways to fill this draw
    /// </summary>
    public IEnumerable<IEnumerable<Card>> PossiblePickSets()
    {
      if (pickLimit == specialPickChooseName) return PossibleNameSets();
      // When every pickable card fits within the limit there is only one way to pick: take them
      // all.
      if (pickableCards.Count <= pickLimit)
      {
        return pickableCards.Yield();
      }
      else
      {
        return pickableCards.SubsequencesOfLength(pickLimit);
      }
    }

    private IEnumerable<IEnumerable<Card>> PossibleNameSets()
    {
      foreach (var gem in Gems.All)
      {
        // A card with several gems appears in several of these sets.
        yield return pickableCards.Where(card => card.gems.Contains(gem));
      }
    }

    /// <summary>
    /// Create a new SampleDraw where all the keepCards are automatically included,
    /// and no more cards will be chosen
    /// </summary>
    public static SampleDraw All(IEnumerable<Card> keepCards)
    {
      SampleDraw sample = new SampleDraw();
      sample.autoCards.AddRange(keepCards);
      return sample;
    }

    /// <summary>
    /// Create a new SampleDraw where the player can choose any
    /// <c>pickAmount</c> of cards from <c>pickCards</c>
    /// </summary>
    public static SampleDraw Pick(IEnumerable<Card> pickCards, int pickAmount)
    {
      SampleDraw sample = new SampleDraw();
      sample.pickableCards.AddRange(pickCards);
      sample.pickLimit = pickAmount;
      return sample;
    }

    public static SampleDraw Combine(SampleDraw first, SampleDraw second)
    {
      SampleDraw newDraw = new SampleDraw();
      newDraw.autoCards.AddRange(first.autoCards);
      newDraw.autoCards.AddRange(second.autoCards);
      newDraw.pickableCards.AddRange(first.pickableCards);
      newDraw.pickableCards.AddRange(second.pickableCards);

      // A name-choosing limit counts as one pick, so a combined draw never ends up in
      // name-choosing mode. Limits 2 and -1 combine to 3.
      if (first.pickLimit >= 0) newDraw.pickLimit += first.pickLimit;
      else newDraw.pickLimit++;

      if (second.pickLimit >= 0) newDraw.pickLimit += second.pickLimit;
      else newDraw.pickLimit++;

      return newDraw;
    }
  }
}
