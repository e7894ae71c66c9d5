/// <summary>目標シーケンスとの入力比較結果</summary>
public enum CheatCodeInputResult
{
    /// <summary>
    /// Ignored is 0, so it is the default for an unset result.
    /// </summary>
    Ignored,         // 現在のカーソルで使えない入力
    Progress,        // マッチ継続中
    FailedAtLength,  // 入力長に達したがシーケンス不一致
    Matched,         // シーケンス一致
}
