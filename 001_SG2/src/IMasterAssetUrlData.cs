namespace SG2
{
    /// <summary>
    /// Read side of MasterAssetUrlData, as the game reads it.
    /// </summary>
    public partial interface IMasterAssetUrlData
    {
    }
}
