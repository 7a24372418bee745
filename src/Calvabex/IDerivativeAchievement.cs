using System.Collections.Generic;

namespace Calvabex {
    /// <summary>
    /// An achievement whose state comes from others (tiers, collections); loaders don't save it by
    /// default.
    /// </summary>
    public interface IDerivativeAchievement : IAchievement {
        IEnumerable<string> SubCodes { get; }
    }
}
