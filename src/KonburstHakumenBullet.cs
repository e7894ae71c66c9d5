/*
 * Makes a clone that trails a target transform and fires normal bullets whenever the player's shot
 * manager raises its normal-shot event. Initialize must run first: until it supplies the target
 * and shot manager, following, appearance swapping and firing all return early. Each frame, Update
 * moves the clone toward the target and then picks an animator controller from the game state and
 * the player's horizontal input. Meanwhile, FixedUpdate records the clone's own positions so other
 * objects can read them through IPlayerPositionHistory.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Konburst Hakumenの分身弾
/// プレイヤー（分身）が発射する通常弾
/// </summary>
public class KonburstHakumenBullet : MonoBehaviour, IPlayerPositionHistory
{
    [Header("弾の設定")]
    [SerializeField]
    [Tooltip("分身が発射する通常弾のプレハブ")]
    GameObject normalBulletPrefab;

    [SerializeField]
    [Tooltip("弾の発射点")]
    Transform firePoint;

    [Header("表示設定")]
    [SerializeField]
    [Tooltip("ザコ戦（手前向き）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerFront;

    [SerializeField]
    [Tooltip("ザコ戦（手前向き・左移動）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerFrontLeft;

    [SerializeField]
    [Tooltip("ザコ戦（手前向き・右移動）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerFrontRight;

    [SerializeField]
    [Tooltip("ボス戦（奥向き）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerBack;

    [SerializeField]
    [Tooltip("ボス戦（奥向き・左移動）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerBackLeft;

    [SerializeField]
    [Tooltip("ボス戦（奥向き・右移動）用のアニメーターコントローラー")]
    RuntimeAnimatorController animControllerBackRight;

    [Header("追従設定")]
    [SerializeField]
    [Tooltip("追従の滑らかさ。値が小さいほど機敏に、大きいほど滑らかに追従します。")]
    float followSmoothTime = 0.1f;

    [SerializeField]
    [Tooltip("追従対象との最小距離。これ以上は近づきません。")]
    float minDistance = 0.5f;

    Transform targetToFollow;
    PlayerShotManager playerShotManager;
    PlayerMovement playerMovement;
    IPlayerPositionHistory targetHistoryProvider;
    /// <summary>
    /// The newest position is last, and FixedUpdate caps the list at 200 entries.
    /// </summary>
    readonly List<Vector3> positionHistory = new List<Vector3>();
    Vector3 followVelocity = Vector3.zero; // SmoothDampが内部で使用するベロシティ
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        FollowTarget();
        UpdateAppearance();
    }

    void OnEnable()
    {
        // The event is static, so OnDisable must undo this subscription or a disabled or destroyed
        // clone would still be called on every shot.
        PlayerShotManager.OnNormalShotFired += FireShot;
    }

    void OnDisable()
    {
        PlayerShotManager.OnNormalShotFired -= FireShot;
    }

    public void Initialize(Transform target, PlayerShotManager playerManager)
    {
        targetToFollow = target;
        playerShotManager = playerManager;
        if (playerManager != null)
        {
            // PlayerMovement is read from the same object as the shot manager, and
            // UpdateAppearance skips every frame without it.
            playerMovement = playerManager.GetComponent<PlayerMovement>();
        }
        targetHistoryProvider = target.GetComponent<IPlayerPositionHistory>();
        
        // 初期位置もリセットしておくと安心
        if (targetToFollow != null)
        {
            // Starting on the target avoids a visible glide in from wherever the clone was
            // spawned.
            transform.position = targetToFollow.position;
        }
        
        if (normalBulletPrefab == null && playerManager != null)
        {
            normalBulletPrefab = playerManager.GetNormalBulletPrefabForClone();
        }
    }

    void FollowTarget()
    {
        // ターゲットが存在しない場合は処理を終了
        if (targetToFollow == null)
        {
            return;
        }

        // ターゲットの現在位置を取得
        Vector3 targetPosition = targetToFollow.position;

        // 自分とターゲットの距離を計算
        float distance = Vector3.Distance(transform.position, targetPosition);

        // 既に最小距離よりも近い場合は、移動をスキップ
        if (distance < minDistance)
        {
            return;
        }

        // SmoothDampを使って滑らかに位置を更新
        transform.position = Vector3.SmoothDamp(
            transform.position,
            targetPosition,
            ref followVelocity,
            followSmoothTime
        );
    }

    public List<Vector3> GetPositionHistory()
    {
        // This returns the live list, not a copy, so callers see it keep changing and any edit
        // they make alters the clone's own record.
        return positionHistory;
    }

    void FixedUpdate()
    {
        // 座標履歴をアップデート
        positionHistory.Add(transform.position);

        // 一定量の座標以上保持しない
        if (positionHistory.Count > 200)
        {
            // At Unity's default fixed step of 0.02 s, 200 samples cover about the last four
            // seconds, and removing index 0 drops the oldest.
            positionHistory.RemoveAt(0);
        }
    }

    // Animatorの差し替え処理
    void UpdateAppearance()
    {
        // All three come from Initialize, so until it runs the clone keeps whatever controller its
        // Animator started with.
        if (playerShotManager == null || animator == null || playerMovement == null) return;

        int currentStatus = playerShotManager.GameStatus;
        // 移動方向を取得 (-1:左, 0:停止, 1:右)
        int moveDir = playerMovement.GetHorizontalCheck();
        
        RuntimeAnimatorController target = null;

        // Only GameMain uses the front-facing set, and every other state uses the back-facing one.
        // For example, GameMain with moveDir 1 picks animControllerFrontRight, while any other
        // state with moveDir 0 picks animControllerBack.
        if (currentStatus == (int)GameManager.GameState.GameMain) 
        {
            // ザコ戦
            if (moveDir > 0) target = animControllerFrontRight;
            else if (moveDir < 0) target = animControllerFrontLeft;
            else target = animControllerFront;
        }
        else 
        {
            // ボス戦
            if (moveDir > 0) target = animControllerBackRight;
            else if (moveDir < 0) target = animControllerBackLeft;
            else target = animControllerBack;
        }

        // An unassigned controller leaves the current one in place rather than clearing the
        // Animator.
        if (target != null)
        {
            // Assigning a controller resets the Animator's state, so it is set only on a real
            // change; otherwise the animation would restart every frame.
            if (animator.runtimeAnimatorController != target)
            {
                animator.runtimeAnimatorController = target;
            }
        }
    }

    void FireShot()
    {
        // This runs once per normal shot event, so each enabled clone adds one bullet per player
        // shot.
        if (playerShotManager == null || normalBulletPrefab == null) return;

        int gameStatus = playerShotManager.GameStatus;

        if (firePoint == null) return;

        // The velocity is requested from the shot manager for the current game state, not computed
        // here.
        Vector3 reverseVelocity = playerShotManager.GetReverseVelocity(gameStatus);

        GameObject bulletObj;
        if (ObjectPooler.Instance != null)
        {
            // It falls back to Instantiate when the scene has no pooler.
            bulletObj = ObjectPooler.Instance.SpawnFromPool(normalBulletPrefab, firePoint.position, Quaternion.identity, true);
        }
        else
        {
            bulletObj = Instantiate(normalBulletPrefab, firePoint.position, Quaternion.identity);
        }

        if (bulletObj == null) return;

        NormalBullet bullet = bulletObj.GetComponent<NormalBullet>();
        if (bullet == null) return;

        // Giving the bullet its source prefab lets it return to the matching pool, and IsFromClone
        // marks it as a clone's shot.
        bullet.SetPoolPrefab(normalBulletPrefab);
        bullet.SetVelocity(reverseVelocity);
        bullet.IsFromClone = true;
    }
}
