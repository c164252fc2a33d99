namespace SG2
{
    /// <summary>
    /// Read side of MasterBalloonIndexMap, as the game reads it.
    /// </summary>
    public partial interface IMasterBalloonIndexMap
    {
    }
}
