/*
 * Moves the player from a 2D input axis at one of three fixed speeds, clamps the position inside
 * four wall objects, and keeps a rolling log of recent positions. BindRuntimeState and Bind must
 * run before Initialize and ProcessMovementInput, because Initialize reads the stored speed level
 * from the bound PlayerRuntimeState and movement dereferences the bound transform and walls. Each
 * speed-level change is pushed through PlayerInfoStateSync so the runtime state mirrors
 * speedLevel, a 0-based index into moveSpeed that players see as 1–3.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレイヤー移動の純粋ロジック。
/// トランスフォームとレベル参照は <see cref="PlayerInfoStateSync"/> 経由で <see cref="PlayerRuntimeState"/> を更新する。
/// </summary>
public class PlayerMovementLogic
{
    private const float MoveSpeedLv1 = 7f;
    private const float MoveSpeedLv2 = 8f;
    private const float MoveSpeedLv3 = 9f;

    /// <summary>
    /// Inset from every wall on both axes; SidetailWidth and the two biases only shift the
    /// horizontal limits built in ProcessMovementInput.
    /// </summary>
    private const float BodyHalfWidth = 0.5f;
    private const float SidetailWidth = 0.2f;
    private const float WallBias = 0.1f;
    private const float WallBias2 = 0.2f;
    private const int PositionHistoryMaxCount = 200;
    /// <summary>
    /// Compared with a squared length, so the cutoff is a vector length of 0.1.
    /// </summary>
    private const float MovingSqrMagnitudeThreshold = 0.01f;

    /// <summary>
    /// Indexed by speedLevel; all zeros until Initialize fills it, so movement before Initialize
    /// does not move the player.
    /// </summary>
    private readonly float[] moveSpeed = new float[3];
    private readonly List<Vector3> positionHistory = new List<Vector3>();

    private Transform playerTransform;
    private GameObject wallLeft;
    private GameObject wallRight;
    private GameObject wallTop;
    private GameObject wallBottom;

    private int speedLevel;
    private float horizontalInput;
    private float verticalInput;
    private Vector3 moveVector;
    private int horizontalCheck;
    private bool isInitialized;

    private PlayerRuntimeState runtimeState;

    public bool IsInitialized
    {
        get { return isInitialized; }
    }

    public void BindRuntimeState(PlayerRuntimeState state)
    {
        runtimeState = state;
    }

    public void Bind(
        Transform transform,
        GameObject leftWall,
        GameObject rightWall,
        GameObject topWall,
        GameObject bottomWall)
    {
        playerTransform = transform;
        wallLeft = leftWall;
        wallRight = rightWall;
        wallTop = topWall;
        wallBottom = bottomWall;
    }

    public void Initialize()
    {
        moveSpeed[0] = MoveSpeedLv1;
        moveSpeed[1] = MoveSpeedLv2;
        moveSpeed[2] = MoveSpeedLv3;

        // A stored level outside 0–2 is replaced with PlayerInfoManager.DEFAULT_SPEED_LV and
        // written back, keeping runtime state and speedLevel in step.
        speedLevel = SanitizeSpeedLevel(PlayerInfoStateSync.GetSpeedLevel(runtimeState));
        PlayerInfoStateSync.SetSpeedLevel(runtimeState, speedLevel);
        horizontalCheck = 0;
        moveVector = Vector3.zero;
        isInitialized = true;
    }

    private static int SanitizeSpeedLevel(int level)
    {
        if (level < 0 || level > 2)
        {
            return PlayerInfoManager.DEFAULT_SPEED_LV;
        }

        return level;
    }

    public void RefreshMoveSpeedForCurrentLevel()
    {
        // Rewrites only the current level's slot with its constant; a speedLevel outside 0–2
        // matches no case and changes nothing.
        switch (speedLevel)
        {
            case 0:
                moveSpeed[0] = MoveSpeedLv1;
                break;
            case 1:
                moveSpeed[1] = MoveSpeedLv2;
                break;
            case 2:
                moveSpeed[2] = MoveSpeedLv3;
                break;
        }
    }

    public void ProcessMovementInput(Vector2 inputAxis, float deltaTime, bool canMove)
    {
        // When movement is disabled, moveVector and horizontalCheck keep their last values, so
        // IsMoving still reports the last processed input until ResetMovementInput runs.
        if (!canMove)
        {
            return;
        }

        horizontalInput = inputAxis.x;
        verticalInput = inputAxis.y;

        if (horizontalInput > 0f)
        {
            horizontalCheck = 1;
        }
        else if (horizontalInput < 0f)
        {
            horizontalCheck = -1;
        }
        else
        {
            horizontalCheck = 0;
        }

        moveVector = new Vector3(horizontalInput, verticalInput, 0f);
        // Every non-zero input becomes full length, so diagonals are not faster and a partial tilt
        // such as (0.3, 0) moves at full speed; zero input stays zero. At index 1 (8 units/s) with
        // deltaTime 0.02 the step is 0.16 units.
        moveVector.Normalize();
        playerTransform.position += moveVector * moveSpeed[speedLevel] * deltaTime;

        // Two left limits chosen by game state below; with the left wall at x = -5, index 0 gives
        // -5 + 0.5 + 0.1 = -4.4 and index 1 gives -5 + 0.5 + 0.2 + 0.2 = -4.1.
        float[] minX = new float[2]
        {
            wallLeft.transform.position.x
                + BodyHalfWidth
                + WallBias,
            wallLeft.transform.position.x
                + BodyHalfWidth
                + SidetailWidth
                + WallBias2
        };

        // With the right wall at x = 5, index 0 gives 5 - 0.5 - 0.2 = 4.3 and index 1 gives 5 -
        // 0.5 + 0.2 = 4.7.
        float[] maxX = new float[2]
        {
            wallRight.transform.position.x - BodyHalfWidth - SidetailWidth,
            wallRight.transform.position.x - BodyHalfWidth + SidetailWidth
        };

        // Without a GameManager the GameMain limits apply; every other state is folded into
        // BeforeBossStaging. The state value indexes the two-element limit arrays directly, so
        // these two states have to be 0 and 1.
        int gameStateForClamp = (GameManager.Instance != null)
            ? GameManager.Instance.GetGameState()
            : (int)GameManager.GameState.GameMain;

        if (gameStateForClamp != (int)GameManager.GameState.GameMain &&
            gameStateForClamp != (int)GameManager.GameState.BeforeBossStaging)
        {
            gameStateForClamp = (int)GameManager.GameState.BeforeBossStaging;
        }

        playerTransform.position
            = new Vector3(
                Mathf.Clamp(
                playerTransform.position.x,
                minX[gameStateForClamp],
                maxX[gameStateForClamp]),
                Mathf.Clamp(
                playerTransform.position.y,
                wallBottom.transform.position.y + BodyHalfWidth,
                wallTop.transform.position.y - BodyHalfWidth),
                playerTransform.position.z);
    }

    public void ResetMovementInput()
    {
        horizontalInput = 0f;
        verticalInput = 0f;
        moveVector = Vector3.zero;
        horizontalCheck = 0;
    }

    public void RecordPositionHistory()
    {
        if (playerTransform == null)
        {
            return;
        }

        positionHistory.Add(playerTransform.position);

        // Drops the oldest entry, so the log never holds more than 200 positions.
        if (positionHistory.Count > PositionHistoryMaxCount)
        {
            positionHistory.RemoveAt(0);
        }
    }

    public List<Vector3> GetPositionHistory()
    {
        // Returns the live list rather than a copy, so a caller that modifies it changes the log
        // itself.
        return positionHistory;
    }

    public int GetSpeedLevel()
    {
        return speedLevel;
    }

    public void SetSpeedLevel(int level)
    {
        // An out-of-range value is logged and ignored; an unchanged level skips the sync call.
        if (level > 2 || level < 0)
        {
            Debug.LogError("スピードレベルに範囲外の数値が設定されています！");
            return;
        }

        if (level != speedLevel)
        {
            speedLevel = level;
            PlayerInfoStateSync.SetSpeedLevel(runtimeState, speedLevel);
        }
    }

    public int GetHorizontalCheck()
    {
        if (horizontalCheck > 2 || horizontalCheck < -2)
        {
            Debug.LogError("左右入力のフラグに範囲外の数値が入っています！");
        }

        return horizontalCheck;
    }

    public bool IsMoving()
    {
        return moveVector.sqrMagnitude > MovingSqrMagnitudeThreshold;
    }

    public Vector3 GetMoveVector()
    {
        return moveVector;
    }

    public bool TryMaximizeSpeed()
    {
        // Jumps straight to index 2 from any lower level; returns false only when already at 2.
        if (speedLevel >= 2)
        {
            Debug.Log("スピードレベルは既に最大です。");
            return false;
        }

        speedLevel = 2;
        PlayerInfoStateSync.SetSpeedLevel(runtimeState, speedLevel);
        Debug.Log("スピードレベルが最大（Lv3）まで全回復した！");
        return true;
    }

    public bool TryLevelUpMoveSpeed()
    {
        if (speedLevel < 2)
        {
            speedLevel++;
            PlayerInfoStateSync.SetSpeedLevel(runtimeState, speedLevel);
            // The logged number is speedLevel + 1, the 1-based level shown to the player.
            Debug.Log(string.Format("スピードレベルが１上がって{0}になった！", speedLevel + 1));
            return true;
        }

        Debug.Log("これ以上スピードレベルが上がりません！");
        return false;
    }

    public bool TryLevelDownMoveSpeed()
    {
        if (speedLevel > 0)
        {
            speedLevel--;
            PlayerInfoStateSync.SetSpeedLevel(runtimeState, speedLevel);
            Debug.Log(string.Format("スピードレベルが１下がって{0}になった！", speedLevel + 1));
            return true;
        }

        Debug.Log("これ以上スピードレベルが下がりません！");
        return false;
    }
}
