/// <summary>
/// UI 操作の SE（AudioClipCatalog 上の SFX ID）
/// </summary>
public enum SFXType : int
{
    SELECT = 4,      // カーソル移動・ページ送り
    CANCEL = 6,      // キャンセル
    BAD_SELECT = 7,  // 選択できない項目
    PAUSE = 8,       // ポーズ・決定
}
