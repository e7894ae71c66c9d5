/// <summary>
/// 自機攻撃（Normal / Convert / Konburst / Bomb）の解決用インターフェース
/// </summary>
public interface IPlayerAttack
{
    float GetPower();
    PlayerAttackType GetAttackType();
    /// <summary>
    /// Only this member takes an argument, so the check can differ per target.
    /// </summary>
    bool CanDamage(UnityEngine.GameObject target);
    bool ShouldDestroyOnHit();
}
