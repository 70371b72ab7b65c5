using System.Collections.Generic;

namespace Melnovia
{
    /// <summary>
    /// The save fields the framework reads and writes, whatever the game's save type.
    /// </summary>
    public interface SerializedSaveType
    {
        long SaveCount { get; set; }
        double LastUpdateTime { get; set; }
        Dictionary<string, double> PastPromotions { get; set; }
    }
}
