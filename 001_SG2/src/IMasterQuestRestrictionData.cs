namespace SG2
{
    /// <summary>
    /// クエスト進行制限のマスタデータ
    /// </summary>
    public partial interface IMasterQuestRestrictionData
    {
        /// <summary>
        /// キャラレア度下限
        /// </summary>
        uint minCharacterRarity { get; }

        /// <summary>
        /// キャラレア度上限
        /// </summary>
        uint maxCharacterRarity { get; }

        /// <summary>
        /// 銃キャラ出撃許可
        /// </summary>
        bool allowGunCharacter { get; }

        /// <summary>
        /// BITキャラ出撃許可
        /// </summary>
        bool allowBitCharacter { get; }

        /// <summary>
        /// 剣キャラ出撃許可
        /// </summary>
        bool allowSwordCharacter { get; }

        /// <summary>
        /// 盾キャラ出撃許可
        /// </summary>
        bool allowShieldCharacter { get; }

        /// <summary>
        /// ユーザーランク下限
        /// </summary>
        uint minUserRank { get; }

        /// <summary>
        /// ユーザーランク上限
        /// </summary>
        uint maxUserRank { get; }

        /// <summary>
        /// 助っ人許可
        /// </summary>
        bool allowHelper { get; }

        /// <summary>
        /// ユーザーランクで制限を判定
        /// </summary>
        bool RestrictByUserRank(uint rank);

        /// <summary>
        /// キャラクターのレア度で制限を判定
        /// </summary>
        bool RestrictByCharacterRarity(uint rarity);

        /// <summary>
        /// キャラクターの武器タイプで制限を判定
        /// </summary>
        bool RestrictByCharacterWeaponType(uint weaponType);
    }
}
