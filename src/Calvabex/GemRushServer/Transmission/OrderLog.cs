/*
 * Wraps a list of game orders with dataVersion 1; the params constructor appends the given orders
 * in order.
 */
using System;
using System.Collections.Generic;

namespace Calvabex.GemRushServer.Transmission {
	[Serializable]
	public class OrderLog { 
		public int dataVersion = 1;
		public List<Calvabex.GemRush.Order> orders = new List<Calvabex.GemRush.Order>();
		public OrderLog(){}
		public OrderLog(params Calvabex.GemRush.Order[] args){ orders.AddRange(args); }
	}
}
