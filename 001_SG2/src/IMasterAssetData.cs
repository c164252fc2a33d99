/*
 * Read-only view of a master/asset table: a version, URL data, a file map, uint update times keyed
 * by string, and a validity flag.
 */
using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Masterデータ/アセット種別管理テーブルデータのインターフェース。
    /// </summary>
    public interface IMasterAssetData
    {
        string version { get; }

        MasterAssetUrlData urls { get; }

        MasterAssetFileDataMap files { get; }

        Dictionary<string, uint> updateTimes { get; }

        bool IsValid { get; }
    }
}
