/*
 * Weapon kinds numbered for array use, bounded by Min and Max.
 */
using UnityEngine;

namespace SG2
{
    public enum WeaponType
    {
        /// <summary>
        ///  配列の開始番号.
        /// </summary>
        Min = 0,
        Gun = 1,
        Bit = 2,
        Sword = 3,
        Shield = 4,

        /// <summary>
        ///  配列の終了番号
        /// </summary>
        Max = 5,
        /// <summary>
        /// Shares 5 with Max; Rainbow and Mine exceed it.
        /// </summary>
        Heal = 5,
        Rainbow = 6,
        Mine = 7,
    }
}
