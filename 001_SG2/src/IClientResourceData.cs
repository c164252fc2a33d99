/*
 * Exposes the file table of a client resource set as a MasterAssetFileDataMap.
 */
namespace SG2
{
    public interface IClientResourceData
    {
        MasterAssetFileDataMap files { get; }
    }
}
