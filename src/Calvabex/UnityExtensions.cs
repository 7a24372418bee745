/*
 * Vector extension helpers for rotation and per-component arithmetic, plus Calvabex wrappers that
 * pass selection, shuffling and random removal to the generic IEnumerableExt and IListExt routines
 * with UnityIRand.Instance as the random source.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using Calvabex;

public static class UnityExtensions
{
	// Extension method on Vector2
	// returns a Vector2 that is v rotated by a certain number of degrees counterclockwise
	public static Vector2 Rotate(this Vector2 v, float degrees)
	{
		// This is the standard 2D rotation matrix, so positive degrees turn counterclockwise; e.g.
		// (1,0) rotated by 90 gives about (0,1).
		float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
		float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

		// Both components are copied first because v.x is overwritten before v.y is computed from
		// the old x.
		float tx = v.x;
		float ty = v.y;
		v.x = (cos * tx) - (sin * ty);
		v.y = (sin * tx) + (cos * ty);
		return v;
	}
	public static Vector2 ComponentMultiply(this Vector2 v, Vector2 other)
    {
		return new Vector2(v.x * other.x, v.y * other.y);
    }
	public static Vector2 ComponentDivide(this Vector2 v, Vector2 other)
	{
		// This is plain float division, so a zero component in other gives an infinite or NaN
		// component in the result.
		return new Vector2(v.x / other.x, v.y / other.y);
	}
	public static Vector3 ComponentMultiply(this Vector3 v, Vector3 other)
	{
		return new Vector3(v.x * other.x, v.y * other.y, v.z * other.z);
	}
	public static Vector3 ComponentDivide(this Vector3 v, Vector3 other)
	{
		return new Vector3(v.x / other.x, v.y / other.y, v.z / other.z);
	}
}

namespace Calvabex
{
    public static class UnityIEnumerableExt
    {
		/// <summary>
		/// The default count of 1 still returns an array rather than a single element.
		/// </summary>
		public static T[] SelectRandom<T>(this System.Collections.Generic.IEnumerable<T> collection, int count = 1)
		{
			return IEnumerableExt.SelectRandom(collection, UnityIRand.Instance, count);
		}
	}
	public static class UnityIListExt
	{
		public static void Shuffle<T>(this System.Collections.Generic.IList<T> list, int start_inclusive = 0, int end_exclusive = -1)
		{
			IListExt.Shuffle(list, UnityIRand.Instance, start_inclusive, end_exclusive);
		}
		public static T RemoveRandom<T>(this System.Collections.Generic.IList<T> list)
		{
			return IListExt.RemoveRandom(list, UnityIRand.Instance);
		}
	}
}
