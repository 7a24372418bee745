using System.Collections.Generic;

using System;


namespace Calvabex.GemRush.AI
{
	// a plan of one or more orders for the shuffler to carry out
	// every plan starts and ends in your hand, maybe shuffling, maybe making a request to get cards, possibly using flames...
	// plans get scored and combined...
	
	public class Plan
	{
		//stored state
		public List<Order> orders; //the orders in the plan
		public List<int> cardIDsNeeded; // the set of card ID's that will be needed for the first order in the plan to be legal
		
		// completion positions 
		// recorded at the end of validation.
		public Loc? loc;
		public Direction? dir;
		
		
		// change in state
		public float  pointsDelta = 0;
		public float  cardsDelta = 0;
		public int movesDelta = 0;
		// newly acheived state
		public Loc? clearedLoc;
		public Loc? blockedLoc;
		
		public float rating;
		public float noise;
		
		public Plan()
		{
			orders = new List<Order>(); 
			cardIDsNeeded = new List<int>();
		}
		
		public Plan (List<Order> orders, List<int> cardIDsNeeded = null)
		{
			// The passed lists are kept, not copied, so later edits by the caller show in this
			// plan.
			this.orders = orders == null ? new List<Order>() : orders;
			this.cardIDsNeeded = (cardIDsNeeded == null) ? new List<int>() : cardIDsNeeded;
		}
		
		public Plan (Plan toCopy)
		{
			// The lists are copied but the Order objects are shared; noise is not copied and stays
			// 0.
			orders = new List<Order> (toCopy.orders);
			cardIDsNeeded = new List<int> (toCopy.cardIDsNeeded);
			
			this.loc = toCopy.loc;
			this.dir = toCopy.dir;
			
			this.pointsDelta = toCopy.pointsDelta;
			this.cardsDelta = toCopy.cardsDelta;
			this.movesDelta = toCopy.movesDelta;
			this.clearedLoc = toCopy.clearedLoc;
			this.blockedLoc = toCopy.blockedLoc;
			this.rating = toCopy.rating;
		}
		
		
		public Plan (params Order[] orders)
		{
			this.orders = new List<Order>(orders);
			cardIDsNeeded = new List<int>();
		}

		#region cloning, testing and combining
		public virtual Plan Clone()
		{
			return new Plan (this);
		}
		
		public virtual bool Overlaps(Plan otherPlan)
		{
			foreach (int cardID in cardIDsNeeded)
			{
				if (otherPlan.cardIDsNeeded.Contains(cardID))
					return true;
			}
			return false;
		}
		
		public virtual bool CanPreceed(Plan followup)
		{
			return !Overlaps(followup);
		}
		
		public virtual Plan Concat(Plan second)
		{
			Plan combo = new Plan();
			combo.Combine(this, second);
			return combo;
		}
		
		protected virtual void Combine(Plan first, Plan second)
		{
			// This appends to this plan's lists, so it is meant for a fresh plan as in Concat;
			// first's orders come before second's.
			this.orders.AddRange(first.orders);
			orders.AddRange(second.orders);
			cardIDsNeeded.AddRange(first.cardIDsNeeded);
			cardIDsNeeded.AddRange(second.cardIDsNeeded);

			// if one plan ends with, for example, a move count, but that card is not used in the second plan, then
			// combining the plans would cause a mismatch - this code remembers to preserve the state of the first plan if that happens
			this.loc = (second.loc == null) ? first.loc : second.loc;
			this.dir = (second.dir == null) ? first.dir : second.dir;
			
			
			this.pointsDelta = first.pointsDelta + second.pointsDelta;
			this.cardsDelta = first.cardsDelta + second.cardsDelta;
			this.movesDelta = first.movesDelta + second.movesDelta;
			// Ratings add, so a combo of 2 and 3 rates 5; clearedLoc, blockedLoc and noise are not
			// carried into the combo.
			this.rating = first.rating + second.rating;
		} 
		#endregion
		
		
		public static IEnumerable<Plan> LegalCombos(IEnumerable<Plan> starts, IEnumerable<Plan> ends)
		{
			// only passes through combinations that can be shuffled 
			foreach (Plan end in ends)
			{
				// starts is enumerated again for every end, and results come grouped by end;
				// nothing runs until the caller iterates.
				foreach (Plan start in starts)
				{
					// Pairs that share any needed card ID are skipped, so a plan that needs no
					// cards can join any other.
					if (start.CanPreceed(end))
					{
						yield return start.Concat(end);
					}
				}
			}

		}

		
	}
}
