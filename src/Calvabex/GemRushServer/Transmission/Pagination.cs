/*
 * Selects a page of results by zero-based page number and page size, six by default.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class Pagination {
	  public int page;
	  public const int defaultResultsPerPage = 6;
	  public int perPage = defaultResultsPerPage;

	  public Pagination() {}
    public Pagination(int page, int perPage = defaultResultsPerPage) {
      this.page = page;
      this.perPage = perPage;
    }

    /// <summary>
    /// Page 2 with 6 per page starts at item 12.
    /// </summary>
    public int Offset() {
      return page * perPage;
    }
		
	}
}
