using System;
using System.Collections.Generic;

namespace Calvabex.GemRush.AI
{
	/// <summary>
	/// A computer player. BeginThink works out what the current player should do next in the given
	/// state (without changing it) and then calls onFinished, possibly on the caller's worker
	/// thread; PreferredMoves then holds the orders to give, in order.
	/// </summary>
	public interface IBot
	{
		bool Thinking { get; }

		/// <summary>
		/// seed 0 uses the bot's own random numbers; any other value makes the choice repeatable.
		/// onFinished may be null.
		/// </summary>
		void BeginThink(GameState gs, int seed, Action<IBot> onFinished);

		IEnumerable<Order> PreferredMoves { get; }
	}
}
