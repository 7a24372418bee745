using System.Collections.Generic;

namespace DigitalRubyShared
{
	#region Enumerations

	/// <summary>
	/// Gesture recognizer states
	/// </summary>
	public enum GestureRecognizerState
	{
        Possible = 1,
        Began = 2,
        Executing = 4,
        Ended = 8,
        EndPending = 16,
        Failed = 32
    }

	#endregion Enumerations

	/// <summary>
	/// Called when a gesture recognizer changes state
	/// </summary>
	public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

	/// <summary>
	/// Called when a gesture recognizer is updated with touches
	/// </summary>
	public delegate void GestureRecognizerUpdated(GestureRecognizer gesture, ICollection<GestureTouch> touches);
}
