/*
 * Carries one page of results: its number, the total page count and the items. PageOfNetGame fixes
 * the item type to NetGame as a non-generic class.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;
	using System.Collections.Generic;
	
	[Serializable]
	public class Page<T> {
	  public int number;
	  public int pageCount;
	  public List<T> data;

	public Page() {}
    public Page(int index, int pageCount, List<T> elements) {
        this.number = index;
        this.pageCount = pageCount;
        this.data = elements;
    }

	}

	[Serializable]
	public class PageOfNetGame : Page<NetGame> {
		public PageOfNetGame() : base() {}
	}
}
