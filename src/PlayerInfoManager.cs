/// <summary>
/// プレイヤーの進行状況をシーンをまたいで保持する。
/// </summary>
public static class PlayerInfoManager
{
    /// <summary>ステージ（Max 以外の名前はシーン名と一致させる）</summary>
    public enum StageInfo
    {
        Stage01,
        Stage02,
        Stage03,
        Stage04,
        Stage05,
        Stage06,
        Max
    }
}
