/*
 * Extends a plan with sample draws, averaging their card counts and merging them on concatenation,
 * either pairing draws from both plans or keeping whichever plan has any.
 */
using Calvabex.GemRush.AI;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush.AI
{
  /// <summary>
  /// Represents a Plan that also keeps track of sample card draws
  /// </summary>
  public class PlanWithDraws : Plan
  {
    public List<SampleDraw> sampleDraws = new List<SampleDraw>();

    public PlanWithDraws() { }
    public PlanWithDraws(PlanWithDraws toCopy) : base(toCopy)
    {
      // A new list is built, so adding draws to the copy leaves the original's list unchanged,
      // though both lists hold the same SampleDraw objects.
      sampleDraws = new(toCopy.sampleDraws);
    }
    public float AverageDrawCount
    {
      get
      {
        // Without this guard, the float division 0/0 would yield NaN.
        if (sampleDraws.Count == 0) return 0;
        float totalDrawCount = 0;
        foreach (var draw in sampleDraws)
        {
          totalDrawCount += draw.Count;
        }
        return totalDrawCount / sampleDraws.Count;
      }
    }

    public override Plan Clone()
    {
      return new PlanWithDraws(this);
    }

    public override Plan Concat(Plan second)
    {
      // The new plan starts with no draws, so Combine's appends hold only the merged draws.
      PlanWithDraws plan = new PlanWithDraws();
      plan.Combine(this, second);
      return plan;
    }

    protected override void Combine(Plan first, Plan second)
    {
      base.Combine(first, second);
      PlanWithDraws firstDraws = first as PlanWithDraws;
      PlanWithDraws secondDraws = second as PlanWithDraws;
      if (firstDraws != null && firstDraws.sampleDraws.Count > 0)
      {
        if (secondDraws != null && secondDraws.sampleDraws.Count > 0)
        {
          // The shorter list wraps around by modulo: with 3 and 2 draws, the pairs are (0,0),
          // (1,1) and (2,0).
          int count = System.Math.Max(firstDraws.sampleDraws.Count, secondDraws.sampleDraws.Count);
          for (int i = 0; i < count; i++)
          {
            sampleDraws.Add(SampleDraw.Combine(
              firstDraws.sampleDraws[i % firstDraws.sampleDraws.Count],
              secondDraws.sampleDraws[i % secondDraws.sampleDraws.Count]));
          }
        }
        else
        {
          sampleDraws.AddRange(firstDraws.sampleDraws);
        }
      }
      else if (secondDraws != null && secondDraws.sampleDraws.Count > 0)
      {
        sampleDraws.AddRange(secondDraws.sampleDraws);
      }
    }
  }
}
