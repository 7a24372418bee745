using System;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace DigitalRubyShared
{
    #region Enumerations

	/// <summary>
	/// Values that represent DPad items
	/// </summary>
	[Flags]
	public enum FingersDPadItem
	{
		/// <summary>
		/// No item
		/// </summary>
		None = 0,

		/// <summary>
		/// Up item
		/// </summary>
		Up = 0x01,

		/// <summary>
		/// Right item
		/// </summary>
		Right = 0x02,

		/// <summary>
		/// Down item
		/// </summary>
		Down = 0x04,

		/// <summary>
		/// Left item
		/// </summary>
		Left = 0x08,

		/// <summary>
		/// Center item
		/// </summary>
		Center = 0x10,

	}

    #endregion Enumerations
}
