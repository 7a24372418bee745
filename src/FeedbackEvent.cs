/*
 * Event whose subscribers each return a value, and Invoke folds those values into one result.
 * Subscribers run in the order they were added. After each step, conditionToContinue decides on
 * the running result whether the next subscriber is called, and combinationRule merges the running
 * result with each new value. The nested Sub wraps the event so holders can add or remove
 * subscribers through its operators without being able to call Invoke.
 */
using System;
using System.Collections.Generic;

public class FeedbackEvent<R, P>
{
	public delegate R Subscriber(P arg);
	public delegate R Binary(R first, R second);

	protected List<Subscriber> subscribers;
	protected Predicate<R> conditionToContinue;
	protected Binary combinationRule;
	protected R defaultResult;
	public Sub sub { get; protected set; }

	public FeedbackEvent(R defaultResult)
	{
		subscribers = new List<Subscriber>();
		// By default every subscriber is called and the last result wins.
		conditionToContinue = _ => true;
		combinationRule = (a, b) => b;
		this.defaultResult = defaultResult;
		sub = new Sub(this);
	}
	public FeedbackEvent(Predicate<R> conditionToContinue, Binary combinationRule, R defaultResult)
	{
		subscribers = new List<Subscriber>();
		this.conditionToContinue = conditionToContinue;
		this.combinationRule = combinationRule;
		this.defaultResult = defaultResult;
		sub = new Sub(this);
	}

	/// <summary>
	/// This mutates and returns the same instance, so ev += s adds to the shared list instead of
	/// building a new event.
	/// </summary>
	public static FeedbackEvent<R, P> operator+(FeedbackEvent<R, P> ev, Subscriber subscriber)
    {
		ev.subscribers.Add(subscriber);
		return ev;
    }
	public static FeedbackEvent<R, P> operator -(FeedbackEvent<R, P> ev, Subscriber subscriber)
	{
		// List.Remove drops only the first matching delegate and ignores a delegate that is
		// absent.
		ev.subscribers.Remove(subscriber);
		return ev;
	}
	public R Invoke(P arg)
	{
		// Performs like bool[] result = Array.ConvertAll(subscribers, subscriber => subscriber(arg)) but with early out
		if (subscribers.Count == 0) return defaultResult;
		// The first subscriber's value is taken as it is, without combining it with defaultResult.
		R result = subscribers[0](arg);
		for (int a = 1; a < subscribers.Count; a++)
		{
			// The test runs on the combined running result; e.g. with BoolEvent, the results
			// false, true, false stop after the second subscriber and return true.
			if (!conditionToContinue(result))
				break;
			R nextResult = subscribers[a](arg);
			result = combinationRule(result, nextResult);
		}
		return result;
	}

	public class Sub
    {
		private FeedbackEvent<R, P> ev;
		public Sub(FeedbackEvent<R, P> ev)
        {
			this.ev = ev;
        }

		public static Sub operator +(Sub s, Subscriber subscriber)
		{
			s.ev += subscriber;
			return s;
		}
		public static Sub operator -(Sub s, Subscriber subscriber)
		{
			s.ev -= subscriber;
			return s;
		}
	}
}
