namespace SG2
{
    /// <summary>
    /// Read side of UserItemInventoryData.
    /// </summary>
    public interface IUserItemInventoryData
    {
    }
}
