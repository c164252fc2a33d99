namespace SG2
{
    public partial interface IMasterQuestStoryData
    {
        /// <summary>
        /// ストーリー
        /// </summary>
        TranslatedString story { get; }

        /// <summary>
        /// リソースID
        /// </summary>
        uint resourceId { get; }
    }
}
