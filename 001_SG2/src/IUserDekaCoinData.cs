namespace SG2
{
	/// <summary>
	/// デカコイン
	/// </summary>
	public partial interface IUserDekaCoinData
	{
        /// <summary>
        /// デカコイン
        /// </summary>
        uint amount { get; }

        /// <summary>
        /// デカコイン交換済み
        /// </summary>
        uint provision { get; }
    }
}
