/*
 * Read-only evolution entry: the coins required plus a list of uint materials.
 */
using System.Collections.Generic;

namespace SG2
{
    public interface IMasterCharacterEvolutionData
    {
        uint coinsRequired { get; }

        List<uint> materials { get; }
    }
}
