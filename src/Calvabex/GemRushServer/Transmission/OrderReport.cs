/*
 * Pairs one game order with the legality result found for it.
 */
using System;

namespace Calvabex.GemRushServer.Transmission {
	[Serializable]
	public class OrderReport {
		public Calvabex.GemRush.Order order;
		public Calvabex.GemRush.OrderLegality result;
	}
}
