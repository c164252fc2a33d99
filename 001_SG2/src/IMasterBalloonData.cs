/*
 * Read-only balloon master entry: an id plus from and to values.
 */
namespace SG2
{
    /// <summary>
    /// "Master/Balloon"のインターフェース。
    /// </summary>
    public interface IMasterBalloonData
    {
        uint balloonId { get; }
        uint from { get; }
        uint to { get; }
    }
}
