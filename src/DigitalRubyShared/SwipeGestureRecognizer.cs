using UnityEngine;

namespace DigitalRubyShared
{
    #region Enumerations

	/// <summary>
	/// The directions a swipe gesture can occur in
	/// </summary>
	public enum SwipeGestureRecognizerDirection
	{
		/// <summary>
		/// Left to right
		/// </summary>
		Left,

		/// <summary>
		/// Right to left
		/// </summary>
		Right,

		/// <summary>
		/// Up to down
		/// </summary>
		Down,

		/// <summary>
		/// Down to up
		/// </summary>
		Up,

		/// <summary>
		/// Any direction
		/// </summary>
		Any
	}

	/// <summary>
	/// How a swipe should work talk with velocity. If velocity is not enabled, this setting is ignored.
	/// </summary>
	public enum SwipeGestureRecognizerEndMode
	{
		/// <summary>
		/// If velocity is enabled, the swipe event ends immediately as it occurs, callback is not sent again until a new swipe occurs
		/// </summary>
		EndImmediately,

		/// <summary>
		/// If velocity and threshold seconds is enabled, the swipe event never ends (IsContinuous returns true), but the velocity
		///  changes over time -- start to receive events continuously with updated velocity and translation.
		/// </summary>
		EndContinusously,

		/// <summary>
		/// If velocity is enabled, the swipe event ends after the touch ends and a swipe threshold has been met - the
		///  distance and speed of the swipe are given to the handler one time along with the touch ending.
		/// </summary>
		EndWhenTouchEnds
	}

    #endregion Enumerations
}
