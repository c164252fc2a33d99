namespace SG2
{
	/// <summary>
	/// サウンド設定
	/// </summary>
	public partial interface ISoundPrefData
	{
        /// <summary>
        /// BGMの消音フラグ
        /// </summary>
        bool isBGMMuted { get; }

        /// <summary>
        /// SEの消音フラグ
        /// </summary>
        bool isSEMuted { get; }
    }
}
