/// <summary>
/// PlayerInput の文字列アクション名。InputSystem_Actions.inputactions の Player マップと一致させる。
/// </summary>
public static class PlayerInputActions
{
    /// <summary>
    /// A mismatch with the action map is not caught at compile time.
    /// </summary>
    public const string Move = "Move";
    public const string Shot = "Shot";
    public const string ConvertShot = "ConvertShot";
    public const string Bomb = "Bomb";
}
