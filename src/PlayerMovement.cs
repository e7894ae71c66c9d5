/*
 * Moves the player as a MonoBehaviour that hands the work to a PlayerMovementLogic and two
 * optional view components. ApplySceneBindings must supply walls and the icon root before Start
 * runs. Start then binds the runtime state and walls into the logic, initializes it, binds the
 * views and only then starts input listening. Each Update passes the move input to the logic,
 * records position history and picks the sprite set for the current game state. Every speed-level
 * change goes through the logic first and then through RefreshSpeedView, which keeps the move
 * speed, the icon and the animator speed in step.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 自機の移動（ファサード）。移動ロジック・見た目・アニメーターを束ね、入力から毎フレーム動かす。
/// 値は Start で PlayerRuntimeState から受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerMovement : MonoBehaviour, IPlayerPositionHistory
{
    [Header("見た目")]
    [SerializeField] private Animator animator;
    [SerializeField] private PlayerMovementView movementView;
    [SerializeField] private PlayerAnimatorView animatorView;
    [SerializeField] private GameObject speedLevelIconPrefab;
    [SerializeField] private GameObject speedLevelUpEffectPrefab;

    [Header("アニメーター（表向き・裏向き・被弾・死亡・盾）")]
    [SerializeField] private RuntimeAnimatorController animPlayerFront;
    [SerializeField] private RuntimeAnimatorController animPlayerFrontLeft;
    [SerializeField] private RuntimeAnimatorController animPlayerFrontRight;
    [SerializeField] private RuntimeAnimatorController animPlayerFrontDamage;
    [SerializeField] private RuntimeAnimatorController animPlayerBack;
    [SerializeField] private RuntimeAnimatorController animPlayerBackLeft;
    [SerializeField] private RuntimeAnimatorController animPlayerBackRight;
    [SerializeField] private RuntimeAnimatorController animPlayerBackDamage;
    [SerializeField] private RuntimeAnimatorController animPlayerDeath1;
    [SerializeField] private RuntimeAnimatorController animPlayerDeath2;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldFront;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldFrontLeft;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldFrontRight;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldBack;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldBackLeft;
    [SerializeField] private RuntimeAnimatorController animPlayerShieldBackRight;

    /// <summary>
    /// Created together with the component. It holds the speed level, move vector and position
    /// history, and the getters below only forward to it.
    /// </summary>
    private readonly PlayerMovementLogic movementLogic = new PlayerMovementLogic();
    /// <summary>
    /// Stays null until ApplySceneBindings is called. While it is null, Update does nothing and
    /// Start binds no walls.
    /// </summary>
    private PlayerSceneBindings sceneBindings;
    private PlayerInputHandler inputHandler;
    private PlayerHealth playerHealth;

    /// <summary>操作を受け付けるか（演出中・死亡中は false）</summary>
    public bool CanMove { get; private set; } = true;

    /// <summary>
    /// Becomes true only after Start has called Initialize, so other code can tell when the
    /// forwarded getters reflect bound state.
    /// </summary>
    public bool IsMovementLogicInitialized { get; private set; }

    public PlayerAnimatorView AnimatorView => animatorView;

    /// <summary>
    /// This only takes effect on walls and the icon root if it is called before Start. A later call
    /// only lets Update run.
    /// </summary>
    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRoot root = PlayerAccess.GetRoot();
        // Falls back to a PlayerInputHandler on the same GameObject when no PlayerRoot is found.
        inputHandler = root != null ? root.InputHandler : GetComponent<PlayerInputHandler>();
        playerHealth = GetComponent<PlayerHealth>();

        // Runtime state and walls are bound before Initialize is called.
        movementLogic.BindRuntimeState(PlayerAccess.GetRuntimeState());
        if (sceneBindings != null)
        {
            movementLogic.Bind(transform, sceneBindings.WallLeft, sceneBindings.WallRight, sceneBindings.WallTop, sceneBindings.WallBottom);
        }
        movementLogic.Initialize();
        IsMovementLogicInitialized = true;

        if (movementView != null)
        {
            // When there are no scene bindings, the icon root is null.
            movementView.Bind(animator, speedLevelIconPrefab, sceneBindings != null ? sceneBindings.SpeedLevelIconRoot : null, speedLevelUpEffectPrefab, transform);
            movementView.BuildSpeedLevelIcons();
        }

        if (animatorView != null)
        {
            // Passes this component so the animator view can refer back to the movement facade.
            animatorView.Bind(animator,
                animPlayerFront, animPlayerFrontLeft, animPlayerFrontRight, animPlayerFrontDamage,
                animPlayerBack, animPlayerBackLeft, animPlayerBackRight, animPlayerBackDamage,
                animPlayerDeath1, animPlayerDeath2,
                animPlayerShieldFront, animPlayerShieldFrontLeft, animPlayerShieldFrontRight,
                animPlayerShieldBack, animPlayerShieldBackLeft, animPlayerShieldBackRight,
                this);
        }

        // Applies the move speed, icon and animator speed for whatever level the logic holds after
        // Initialize.
        RefreshSpeedView();
        // Listening starts last, so the first input arrives after the logic and views are bound.
        inputHandler?.StartListening();
    }

    void Update()
    {
        // This early return also skips the position-history record for the frame.
        if (sceneBindings == null || inputHandler == null)
        {
            return;
        }

        // CanMove is passed into the logic rather than checked here, so history is still recorded
        // while control is locked.
        movementLogic.ProcessMovementInput(inputHandler.CurrentMoveValue, Time.deltaTime, CanMove);
        movementLogic.RecordPositionHistory();

        // While the player is dead, sprite selection is skipped, so nothing here replaces the
        // death controllers.
        if (animatorView != null && (playerHealth == null || !playerHealth.IsDeath))
        {
            // ザコ戦（GameMain）は表向き、それ以外は裏向き
            bool facingFront = GameManager.Instance == null || GameManager.Instance.GetGameState() == (int)GameManager.GameState.GameMain;
            animatorView.UpdateSpriteForGameState(facingFront, playerHealth != null && playerHealth.GetSuperMode(), playerHealth != null && playerHealth.IsShielded);
        }
    }

    /// <summary>
    /// 操作可否を切り替える。止めるときは移動入力を捨てる
    /// </summary>
    public void SetControllable(bool controllable)
    {
        CanMove = controllable;
        if (!controllable)
        {
            // Clears stored input as well as the animator move parameters, so the player does not
            // keep drifting or animating once control is given back.
            movementLogic.ResetMovementInput();
            movementView?.ResetAnimatorMoveParams();
        }
    }

    public List<Vector3> GetPositionHistory()
    {
        return movementLogic.GetPositionHistory();
    }

    public int GetHorizontalCheck()
    {
        return movementLogic.GetHorizontalCheck();
    }

    public bool IsMoving()
    {
        return movementLogic.IsMoving();
    }

    public Vector3 GetMoveVector()
    {
        return movementLogic.GetMoveVector();
    }

    public int GetSpeedLevel()
    {
        return movementLogic.GetSpeedLevel();
    }

    /// <summary>スピードレベルを設定する（範囲外はエラー）</summary>
    public void SetSpeedLevel(int level)
    {
        movementLogic.SetSpeedLevel(level);
        // Refreshes even when the level did not change, so the speed and view are applied again.
        RefreshSpeedView();
    }

    /// <summary>スピードレベルを1上げる（上がったときはエフェクトと SE）</summary>
    public void LevelupMoveSpeed()
    {
        // The effect and refresh run only when the logic reports that the level actually rose. At
        // the cap nothing happens.
        if (movementLogic.TryLevelUpMoveSpeed())
        {
            movementView?.PlaySpeedLevelUpEffect();
            RefreshSpeedView();
        }
    }

    /// <summary>スピードレベルを1下げる</summary>
    public void LeveldownMoveSpeed()
    {
        // Lowering the level plays no effect and only refreshes the speed, icon and animator
        // speed.
        if (movementLogic.TryLevelDownMoveSpeed())
        {
            RefreshSpeedView();
        }
    }

    /// <summary>スピードレベルを最大にする</summary>
    public void MaximizeSpeed()
    {
        if (movementLogic.TryMaximizeSpeed())
        {
            movementView?.PlaySpeedLevelUpEffect();
            RefreshSpeedView();
        }
    }

    private void RefreshSpeedView()
    {
        // Speed is recomputed first, and then the icon and animator are given the same level read
        // from the logic.
        movementLogic.RefreshMoveSpeedForCurrentLevel();
        movementView?.UpdateSpeedLevelIcon(movementLogic.GetSpeedLevel());
        movementView?.ApplyAnimatorSpeedForLevel(movementLogic.GetSpeedLevel());
    }
}
