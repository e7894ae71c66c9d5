/// <summary>
/// GameManager.GetGameState() と比べる状態の値（ゲーム中の状態は GameManager.GameState）
/// </summary>
public static class GameState
{
    /// <summary>タイトル画面（GameManager の持たない状態）</summary>
    public const int TitleScreen = -1;
}
