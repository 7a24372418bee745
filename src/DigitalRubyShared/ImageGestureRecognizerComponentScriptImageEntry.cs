using System;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// An image entry for image gestures
    /// </summary>
    [System.Serializable]
    public struct ImageGestureRecognizerComponentScriptImageEntry
    {
        /// <summary>
        /// Key
        /// </summary>
        [Tooltip("Key")]
        public string Key;

        /// <summary>
        /// Score padding, makes it easier to match
        /// </summary>
        [Tooltip("Score padding, makes it easier to match")]
        [Range(0.0f, 0.5f)]
        public float ScorePadding;

        /// <summary>
        /// Comma separated list of hex format ulong for each row, separated by newlines
        /// </summary>
        [TextArea(1, 8)]
        [Tooltip("Comma separated list of hex format ulong for each row, separated by newlines.")]
        public string Images;
    }
}
