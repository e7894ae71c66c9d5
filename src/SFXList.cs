/// <summary>
/// SE の ID（AudioClipCatalog の sfxClips に対応）
/// </summary>
public enum SFXList : int
{
    SFX_GET_HEART = 35,              // ハートを取った（体力回復。HealItem と同じ音）
    SFX_KUCHINAWA_HEART = 36,        // 金ハート（大当たり）
    SFX_CONVERT_SHOT_FAIL = 17,      // 魂バート失敗（溜めキャンセルと同じ音）
    SFX_KURAMA_DRUMROLL_START = 65,  // クラマ戦の得点表示ドラムロール
    SFX_KURAMA_DRUMROLL_END = 66,    // ドラムロールの締め（カーン）
    Comfirm_01 = 5,                  // 決定（会話イベントのテキスト送り。メニューの決定と同じ音）
    /// <summary>
    /// SE の数（123）。常に最後に置く
    /// </summary>
    CLIP_MAX = 123
}
