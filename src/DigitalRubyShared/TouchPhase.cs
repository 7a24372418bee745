using System.Runtime.CompilerServices;
using UnityEngine;

namespace DigitalRubyShared
{
	#region Enumerations

	/// <summary>
	/// Phases a touch input can be in, similar to the Unity struct, but added an unknown case for non-touch input from devices like a mouse
	/// </summary>
	public enum TouchPhase
	{
        Unknown,
        Began,
        Stationary,
        Moved,
        Ended,
        Cancelled,
	}

	#endregion
}
