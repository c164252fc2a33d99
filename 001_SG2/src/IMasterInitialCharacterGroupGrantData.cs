namespace SG2
{
	public partial interface IMasterInitialCharacterGroupGrantData
	{
        /// <summary>
        /// 順序（小さいほど順序が若い）
        /// </summary>
        uint number { get; }

        /// <summary>
        /// キャラクターIDの集合
        /// </summary>
        uint[] characterIds { get; }
	}
}
