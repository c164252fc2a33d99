namespace SG2
{
	public partial interface IMasterQuestNpcHelperData
	{
        /// <summary>
        /// 表示プロフィール情報
        /// </summary>
        MasterQuestNpcHelperProfileData profile { get; }

        /// <summary>
        /// ストーリー（クエストのStoryプロパティを上書きする）
        /// </summary>
        MasterQuestStoryData story { get; }
    }
}
