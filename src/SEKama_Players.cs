/// <summary>
/// プレイヤーの魂バート溜めの SE（AudioClipCatalog 上の SFX ID）
/// </summary>
public enum SEKama_Players : int
{
    SE_PlayerKonCharge = 13,        // 溜め開始
    SE_PlayerKon = 14,              // 1段目（半チャージ）完了
    SE_PlayerKonFinish = 15,        // 2段目（フルチャージ）完了
    SE_PlayerKonFinishCharge = 16,  // 集中チャージ開始（ハクメン）
    /// <summary>
    /// 1段目が溜まる前に離したときの失敗音。スロットのハズレ音（SFXList.SFX_CONVERT_SHOT_FAIL）と同じ番号
    /// </summary>
    SE_PlayerKonCancel = 17,
}
