using UnityEngine;

/// <summary>
/// ショットの種別
/// </summary>
public enum SHOT_TYPE : int
{
    /// <summary>ドウジ</summary>
    [InspectorName("ドウジ")]
    DOUJI = 0,
    /// <summary>ツクモ</summary>
    [InspectorName("ツクモ")]
    TSUKUMO = 1,
    /// <summary>クチナワ</summary>
    [InspectorName("クチナワ")]
    KUCHINAWA = 2,
    /// <summary>クラマ</summary>
    [InspectorName("クラマ")]
    KURAMA = 3,
    /// <summary>ワダツミ</summary>
    [InspectorName("ワダツミ")]
    WADATSUMI = 4,
    /// <summary>ハクメン</summary>
    [InspectorName("ハクメン")]
    HAKUMEN = 5,
    /// <summary>種別数</summary>
    TYPE_MAX
};
