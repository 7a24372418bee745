/// <summary>
/// Runs subscribers until one returns true, ORing the results; returns false with no subscribers.
/// </summary>
public class BoolEvent<P> : FeedbackEvent<bool, P>
{
	public BoolEvent() : base(false)
	{
		conditionToContinue = handled => !handled;
		combinationRule = (a, b) => a || b;
	}
}
