/*
 * Drives the player's movement visuals: animator speed and move parameters, speed level icons, and
 * the level-up effect with its sound. Bind must run first, since every other method reads the
 * references it stores and the parameter flags it caches. BuildSpeedLevelIcons then creates the
 * icons that UpdateSpeedLevelIcon shows or hides. Methods return quietly when the animator,
 * prefabs or roots are missing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレイヤー移動の見た目（アニメーター・速度レベルアイコン・エフェクト・SE）を担当する。PlayerBaseから分離して責務を縮小している。
/// </summary>
/// <remarks>
/// アニメーションの速度レベルを変えると、弾の移動距離にも影響が出る場合があります。
/// 移動距離変更が必要な場合は、プレイヤーが存在するシーンに「RitualCharacter」のプレハブを配置し、
/// Character のインスペクターで以下の値を調整してください。
/// ・Speed_00 (0.0f)
/// ・Speed_01 (0.5f)
/// ・Speed_02 (1.0f)
/// ・mastarSpeed_X (0.4f)
/// ・mastarSpeed_Y (0.4f)
/// </remarks>
[DisallowMultipleComponent]
public class PlayerMovementView : MonoBehaviour
{
    /// <summary>
    /// Three icons, matching the valid speed levels 0 to 2 accepted by UpdateSpeedLevelIcon.
    /// </summary>
    private const int SpeedLevelIconCount = 3;
    // 速度レベル別アニメーター速度
    private const float AnimSpeedLv1 = 0.7f;
    private const float AnimSpeedLv2 = 0.8f;
    private const float AnimSpeedLv3 = 0.9f;

    private Animator animator;
    private GameObject speedLevelIconPrefab;
    private GameObject speedLevelIconRootObj;
    private GameObject speedLevelUpEffectPrefab;
    private Transform effectParent;
    /// <summary>
    /// Hashed once so parameter checks and SetFloat calls avoid string lookups.
    /// </summary>
    private static readonly int HorizontalMoveParamHash = Animator.StringToHash("Horizontal");
    private static readonly int VerticalMoveParamHash = Animator.StringToHash("Vertical");
    private readonly List<GameObject> speedLevelIconList = new List<GameObject>();
    private bool hasHorizontalMoveParam;
    private bool hasVerticalMoveParam;

    /// <summary>表示に使う参照を受け取り、アニメーターの移動パラメータの有無をキャッシュする。</summary>
    public void Bind(
        Animator targetAnimator,
        GameObject speedIconPrefab,
        GameObject speedIconRoot,
        GameObject speedUpEffectPrefab,
        Transform ownerTransform)
    {
        animator = targetAnimator;
        speedLevelIconPrefab = speedIconPrefab;
        speedLevelIconRootObj = speedIconRoot;
        speedLevelUpEffectPrefab = speedUpEffectPrefab;
        effectParent = ownerTransform;
        // Re-run on every Bind so the flags always describe the animator just passed in.
        CacheAnimatorMoveParamFlags();
    }

    private void CacheAnimatorMoveParamFlags()
    {
        hasHorizontalMoveParam = false;
        hasVerticalMoveParam = false;
        if (animator == null)
        {
            return;
        }

        // Checking the parameters up front lets ResetAnimatorMoveParams skip SetFloat on
        // controllers that lack them, which Unity would otherwise report as warnings.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            int nameHash = param.nameHash;
            if (nameHash == HorizontalMoveParamHash)
            {
                hasHorizontalMoveParam = true;
            }
            else if (nameHash == VerticalMoveParamHash)
            {
                hasVerticalMoveParam = true;
            }
        }
    }

    /// <summary>
    /// 速度レベルを表すアイコンを生成または初期化して作成する。
    /// </summary>
    public void BuildSpeedLevelIcons()
    {
        // The list is emptied without destroying earlier icon objects; with no prefab or root it
        // stays empty, and UpdateSpeedLevelIcon then changes nothing.
        speedLevelIconList.Clear();
        if (speedLevelIconPrefab == null || speedLevelIconRootObj == null)
        {
            return;
        }

        for (int i = 0; i < SpeedLevelIconCount; i++)
        {
            GameObject iconObj = Instantiate(speedLevelIconPrefab);
            RectTransform rect = iconObj.GetComponent<RectTransform>();
            // Scale and position are reset after parenting so each icon sits at the root's origin
            // at unit scale.
            rect.SetParent(speedLevelIconRootObj.transform);
            rect.localScale = Vector3.one;
            rect.anchoredPosition3D = Vector3.zero;

            speedLevelIconList.Add(iconObj);
        }
    }

    public void UpdateSpeedLevelIcon(int speedLevel)
    {
        int clampedLevel = speedLevel;
        // Levels outside 0 to 2 are shown as the default level after a warning.
        if (clampedLevel < 0 || clampedLevel > 2)
        {
            Debug.LogWarning(
                $"speedLevel が範囲外です（{speedLevel}）。" +
                $"デフォルト（{PlayerInfoManager.DEFAULT_SPEED_LV}）で表示します。");
            clampedLevel = PlayerInfoManager.DEFAULT_SPEED_LV;
        }

        for (int i = 0; i < speedLevelIconList.Count; i++)
        {
            speedLevelIconList[i].SetActive(true);
        }

        // Example: level 1 leaves icons 0 and 1 visible and hides icon 2, while level 0 shows only
        // icon 0.
        for (int i = speedLevelIconList.Count - 1; i > clampedLevel; i--)
        {
            speedLevelIconList[i].SetActive(false);
        }
    }

    /// <summary>
    /// Speed Lv に応じて Animator.speed を設定する（0:0.7 / 1:0.8 / 2:0.9）。
    /// </summary>
    public void ApplyAnimatorSpeedForLevel(int speedLevel)
    {
        if (animator == null)
        {
            return;
        }

        switch (speedLevel)
        {
            case 0:
                animator.speed = AnimSpeedLv1;
                return;
            case 1:
                animator.speed = AnimSpeedLv2;
                return;
            case 2:
                animator.speed = AnimSpeedLv3;
                return;
            // Any other level leaves the current animator speed unchanged.
            default:
                return;
        }
    }

    /// <summary>移動パラメータを 0 にリセットする。</summary>
    public void ResetAnimatorMoveParams()
    {
        if (animator == null)
        {
            return;
        }

        if (hasHorizontalMoveParam)
        {
            animator.SetFloat(HorizontalMoveParamHash, 0f);
        }

        if (hasVerticalMoveParam)
        {
            animator.SetFloat(VerticalMoveParamHash, 0f);
        }
    }

    /// <summary>速度レベルアップ時のエフェクト生成と SE 再生。</summary>
    public void PlaySpeedLevelUpEffect()
    {
        if (speedLevelUpEffectPrefab != null && effectParent != null)
        {
            // The effect is parented to the owner, so it follows the player while it plays.
            Instantiate(speedLevelUpEffectPrefab, effectParent.position, Quaternion.identity, effectParent);
        }

        // The sound plays on the system SFX channel even when no effect prefab is set.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM, 114);
        }
    }
}
