/*
 * Bomb attack data: power comes from the bomb manager, or 0 when no manager is reachable, and the
 * bomb stays alive when it hits.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ボム攻撃の判定・ダメージ量を管理する
/// </summary>
/// <remarks>
/// 
/// ボムの攻撃力を変更したい時は
/// BombManager.csを見て下さい
/// 
/// </remarks>
public class PlayerAttack_Bomb : MonoBehaviour, IPlayerAttack
{
    private List<GameObject> damagedTargets;

    private void Awake() => damagedTargets = new List<GameObject>();

    /// <summary>
    /// Re-enabling starts a fresh hit list, so a reused bomb can strike the same targets again.
    /// </summary>
    private void OnEnable() => damagedTargets.Clear();

    /// <summary>ボムの威力を返します</summary>
    public float GetPower()
    {
        return PlayerAccess.GetBombManager()?.GetBombPower() ?? 0f;
    }

    public PlayerAttackType GetAttackType() => PlayerAttackType.Bomb;

    public bool CanDamage(GameObject target)
    {
        if (damagedTargets.Contains(target)) return false;
        
        damagedTargets.Add(target);
        return true;
    }

    public bool ShouldDestroyOnHit() => false;
}
