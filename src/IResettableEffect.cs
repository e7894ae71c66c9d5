/// <summary>
/// プールされたエフェクトが再利用される際にリセットすべきインターフェース
/// </summary>
public interface IResettableEffect
{
    /// <summary>
    /// Must reset from any current state, since a pooled effect is reused as is.
    /// </summary>
    void ForceReset();
}
