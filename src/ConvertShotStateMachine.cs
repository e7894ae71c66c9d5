/*
 * Runs the hold-to-charge convert shot as a state machine that is called once per frame.
 * ProcessConvertShot first moves the current state forward: it fills two gauge sliders, swaps the
 * HAKUMEN aim indicator and counts toward focus charge. It then reads the convert button: a press
 * in None starts Restore, and a release fires a mid- or full-power shot through the strategy for
 * the current SHOT_TYPE. Bind and BindRuntimeState must come first, and ResetChargeState must run
 * once before any press counts, because canConvert starts false. Each Release* state is cleared
 * back to None on the frame after the release.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// PlayerShot の KONビーム（空中コン）長押し・汎用チャージの状態遷移。
/// </summary>
public class ConvertShotStateMachine
{
    /// <summary>
    /// Path through the states: None, Restore (slider 1 fills), MidPower (slider 2 fills),
    /// FullPower, PreFocusCharge, FocusCharge. A release in Restore leads to ReleaseRestore, in
    /// MidPower to ReleaseMidPower, and in any of the last three to ReleaseFullPower.
    /// PreFocusCharge has no case in the switch; it only waits for the indicator animation callback
    /// to move it on.
    /// </summary>
    public enum ConvertShotState
    {
        None,
        Restore,
        ReleaseRestore,
        MidPower,
        PreFocusCharge,
        FocusCharge,
        ReleaseMidPower,
        FullPower,
        ReleaseFullPower
    }

    // チャージゲージの充填速度（1秒あたり）。
    private const float Gauge1Speed = 2f;
    /// <summary>
    /// Both gauges run from 0 to 1, so at 2 per second each stage takes about 0.5 s. At 60 fps that
    /// is about 0.033 per frame, or roughly 30 frames.
    /// </summary>
    private const float Gauge2Speed = 2f;

    // 集中チャージ中のインジケーターの方向追従速度（大きいほど機敏に向きを変える）
    private const float IndicatorRotationSpeed = 5f;
    /// <summary>チャージ付き演出の再生時間</summary>
    private const float FocusChargeAnimationDuration = 0.2f;
    /// <summary>移動入力のデッドゾーン（この二乗長を下回る入力は無視）</summary>
    private const float MoveInputDeadZoneSqr = 0.1f;

    /// <summary>
    /// Gives the machine the scene objects, inputs, settings and bullet counts it reads each frame.
    /// ConvertIsFullPower is the only property it sets, and it does so just before each shot.
    /// </summary>
    public interface IConvertShotHost
    {
        /// <summary>空中KON弾発射処理を持つ PlayerShotManager</summary>
        PlayerShotManager ShotManager { get; }
        /// <summary>集中チャージ方向補正など、プレイヤー位置座標系が必要な処理に使うTransform</summary>
        Transform PlayerTransform { get; }
        /// <summary>0=VS勘介, それ以外=VS兜丸など方向反転用</summary>
        int GameStatus { get; }
        PlayerShotView ShotView { get; }
        /// <summary>SHOT_TYPE→コンバート処理の実装</summary>
        Dictionary<SHOT_TYPE, IConvertShotStrategy> ConvertStrategies { get; }
        /// <summary>
        /// Polled with IsPressed and WasReleasedThisFrame; the release test is true only on the
        /// frame of release.
        /// </summary>
        InputAction ConvertShotAction { get; }
        /// <summary>
        /// Read as a Vector2 only during FocusCharge, to steer the indicator.
        /// </summary>
        InputAction MoveAction { get; }
        /// <summary>
        /// Gates the HAKUMEN indicator and the focus-charge timer; with it off, a hold stops at
        /// FullPower.
        /// </summary>
        bool EnableFocusCharge { get; }
        GameObject ChargeIndicatorPrefab { get; }
        Transform ConvertCanvasTransform { get; }
        /// <summary>
        /// While this is above zero, ProcessConvertShot returns at once, so no state advances and
        /// no press or release is handled.
        /// </summary>
        int ActiveKuramaFullChargeBulletCount { get; }
        /// <summary>
        /// Above zero blocks presses and releases, but the state switch still runs.
        /// </summary>
        int ActiveKuchinawaHalfChargeCount { get; }
        /// <summary>
        /// Set to false just before a mid-power shot and to true just before a full-power shot.
        /// </summary>
        bool ConvertIsFullPower { get; set; }
        PlayerMovement PlayerMovement { get; }
    }

    /// <summary>
    /// Stays null until Bind; until then ProcessConvertShot does nothing.
    /// </summary>
    private IConvertShotHost host;
    /// <summary>
    /// Seconds of holding in FullPower before focus charge starts.
    /// </summary>
    private float focusChargeDuration;

    private ConvertShotState convertState = ConvertShotState.None;
    /// <summary>
    /// Starts false, so input is ignored until ResetChargeState, ReleaseMidPower or
    /// ReleaseFullPower sets it true.
    /// </summary>
    private bool canConvert = false;
    /// <summary>
    /// Shared by both sliders: it is reset to 0 when slider 1 fills and then reused for slider 2.
    /// </summary>
    private float gaugeValue = 0f; // チャージゲージ（0〜1）
    /// <summary>
    /// Counts held time in FullPower. It is zeroed on held frames in other states, on release, and
    /// whenever it reaches the duration.
    /// </summary>
    private float focusChargeTimer = 0f;
    /// <summary>
    /// Exists only for HAKUMEN. It is created on entering MidPower and replaced on entering
    /// FullPower.
    /// </summary>
    private ChargeIndicator activeIndicator = null;
    /// <summary>
    /// Seeded to down or up when the focus animation finishes, then eased toward the stick; a
    /// focused shot launches along it.
    /// </summary>
    private Vector2 smoothIndicatorDirection = Vector2.zero; // 補間済みの方向ベクトル
    /// <summary>
    /// Read only through PlayerInfoStateSync.GetConvertShotType, to pick the strategy and test for
    /// HAKUMEN.
    /// </summary>
    private PlayerRuntimeState runtimeState;

    public void BindRuntimeState(PlayerRuntimeState state)
    {
        runtimeState = state;
    }

    public void Bind(IConvertShotHost convertShotHost, float focusChargeDurationSeconds)
    {
        host = convertShotHost;
        focusChargeDuration = focusChargeDurationSeconds;
    }

    /// <summary>クラス切り替え時などにチャージ関連の状態を初期化</summary>
    public void ResetChargeState()
    {
        // Setting canConvert to true here is what lets the first press be accepted.
        canConvert = true;
        gaugeValue = 0f;
        convertState = ConvertShotState.None;
        focusChargeTimer = 0f;
        // Drops the indicator reference so that the next MidPower entry spawns a fresh one.
        HideActiveIndicator();
    }

    /// <summary>
    /// 離しが届かなくなるとき（死亡・ショット禁止）に、撃たずに溜めを解く。集中チャージの移動ロックも解く
    /// </summary>
    public void CancelCharge()
    {
        // Only FocusCharge locks movement, so only that state is unlocked here. The check must
        // come before ResetChargeState, which sets the state to None.
        if (convertState == ConvertShotState.FocusCharge && host.PlayerMovement != null)
        {
            host.PlayerMovement.SetControllable(true);
        }
        host.ShotView.ApplyKonFieldDisabledVisual();
        ResetChargeState();
    }

    public void HideActiveIndicator()
    {
        // Hides the indicator and then clears the reference, so repeated calls do nothing.
        if (activeIndicator != null)
        {
            activeIndicator.Hide();
            activeIndicator = null;
        }
    }

    /// <summary>
    /// 入力・ゲージ・発射のフロー全体を司る。
    /// 呼び出し元から毎フレーム呼ぶ。
    /// </summary>
    public void ProcessConvertShot(bool flipY)
    {
        if (host == null)
        {
            return;
        }

        // フルチャージ弾が画面に残っている間はチャージ処理を行わない
        if (host.ActiveKuramaFullChargeBulletCount > 0)
        {
            // This return also skips release handling. WasReleasedThisFrame is true only on the
            // frame of release, so a release during this pause is not seen later.
            return;
        }

        PlayerShotView shotView = host.ShotView;
        int gameStatus = host.GameStatus;
        InputAction convertShotInput = host.ConvertShotAction;

        // The current state is advanced before input is read. A state set by input below is first
        // processed on the next frame.
        switch (convertState)
        {
            case ConvertShotState.None:
                // While idle, both sliders are reset every frame.
                shotView.ResetSlider1Visual();
                shotView.ResetSlider2Visual();
                break;
            case ConvertShotState.Restore:
                shotView.SetSlider1Active(true);
                // The test reads back the value written to the slider on an earlier frame, so
                // MidPower begins one frame after the gauge reaches 1.
                if (1f <= shotView.GetSlider1Value())
                {
                    shotView.SetSlider1Value(1f);
                    // Resets to 0 because slider 2 fills from the same field.
                    gaugeValue = 0f;
                    shotView.SetSlider2Active(true);
                    SoundManager.Instance.PlaySFX(SE_Category.Player, SEKama_Players.SE_PlayerKon);

                    // 白兵の場合のみ集中チャージ機能を有効化
                    if (host.EnableFocusCharge && PlayerInfoStateSync.GetConvertShotType(runtimeState) == SHOT_TYPE.HAKUMEN
                        && host.ChargeIndicatorPrefab != null)
                    {
                        // SetAsFirstSibling places the indicator first among the canvas children,
                        // so it draws behind the other UI there.
                        GameObject indicatorObj = Object.Instantiate(host.ChargeIndicatorPrefab, host.ConvertCanvasTransform);
                        indicatorObj.transform.SetAsFirstSibling();
                        activeIndicator = indicatorObj.GetComponent<ChargeIndicator>();

                        // プレイヤーの位置にインジケーターを表示
                        Vector2 playerScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, host.PlayerTransform.position);
                        // World position goes to screen space, then into the canvas's local space,
                        // both through Camera.main, so the indicator sits over the player.
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(host.ConvertCanvasTransform as RectTransform, playerScreenPos, Camera.main, out Vector2 localPos);
                        indicatorObj.GetComponent<RectTransform>().anchoredPosition = localPos;
                        HakumenShotStrategy hakumenStrategy = host.ConvertStrategies[SHOT_TYPE.HAKUMEN] as HakumenShotStrategy;

                        // 移動中はプレイヤーの移動方向を通常時の中心にする
                        PlayerMovement playerMovement = host.PlayerMovement;
                        Vector3 centerDirection;
                        // A moving player centres the fan on the move direction; for example,
                        // moving right gives (1,0,0).
                        if (playerMovement != null && playerMovement.IsMoving())
                        {
                            Vector3 moveVector = playerMovement.GetMoveVector();
                            // The move vector itself, as in the later stages.
                            centerDirection = moveVector.normalized;
                        }
                        else
                        {
                            // A still player aims down in GameMain and up in every other state.
                            centerDirection = (gameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
                        }

                        // 中心方向をZ軸回転角度に変換（Vector3.upを基準とした角度）
                        float rotationZ = Vector3.SignedAngle(Vector3.up, centerDirection, Vector3.forward);

                        // SignedAngle from up about the forward axis gives 180 for down, −90 for
                        // right and 90 for left. This mid-charge stage uses the half fan angle.
                        activeIndicator.ShowStatic(
                            hakumenStrategy.GetHalfFanAngle(),
                            rotationZ
                        );
                    }

                    shotView.TweenKonFieldColorToHalf();
                    convertState = ConvertShotState.MidPower;
                }
                else
                {
                    // For example, at 60 fps the gauge gains 2 × 0.0167 ≈ 0.033 per frame.
                    gaugeValue += Gauge1Speed * Time.deltaTime;
                    shotView.SetSlider1Value(gaugeValue);
                }
                break;
            case ConvertShotState.ReleaseRestore:
                // ReleaseRestore is the cancel path: no shot, a cancel sound, the gauge cleared
                // and back to None. canConvert is left as it is.
                shotView.ResetSlider1Visual();
                SoundManager.Instance.PlaySFX(SE_Category.System, SEKama_Players.SE_PlayerKonCancel);
                gaugeValue = 0f;
                convertState = ConvertShotState.None;
                break;
            case ConvertShotState.MidPower:
                if (1f <= shotView.GetSlider2Value())
                {
                    shotView.SetSlider2Value(1f);

                    // 中チャージ用のインジケーターを非表示
                    if (activeIndicator != null)
                    {
                        // The mid-charge indicator is removed before the full-charge one is
                        // created, so at most one exists at a time.
                        activeIndicator.Hide();
                        activeIndicator = null;
                    }

                    SoundManager.Instance.PlaySFX(SE_Category.Player, SEKama_Players.SE_PlayerKonFinish);

                    // 白兵の場合のみ集中チャージのインジケーターを 白兵撃ちの角度で表示
                    if (host.EnableFocusCharge && PlayerInfoStateSync.GetConvertShotType(runtimeState) == SHOT_TYPE.HAKUMEN
                        && host.ChargeIndicatorPrefab != null)
                    {
                        GameObject indicatorObj = Object.Instantiate(host.ChargeIndicatorPrefab, host.ConvertCanvasTransform);
                        indicatorObj.transform.SetAsFirstSibling();
                        activeIndicator = indicatorObj.GetComponent<ChargeIndicator>();

                        // プレイヤーの位置にインジケーターを表示
                        RectTransform indicatorRect = indicatorObj.GetComponent<RectTransform>();
                        Vector2 playerScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, host.PlayerTransform.position);
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(host.ConvertCanvasTransform as RectTransform, playerScreenPos, Camera.main, out Vector2 localPos);
                        indicatorRect.anchoredPosition = localPos;

                        HakumenShotStrategy hakumenStrategy = host.ConvertStrategies[SHOT_TYPE.HAKUMEN] as HakumenShotStrategy;
                        // Uses the same convention in degrees: 180 in GameMain, otherwise 0. At
                        // creation it does not follow movement.
                        float rotationZ = (gameStatus == (int)GameManager.GameState.GameMain) ? 180f : 0f;

                        activeIndicator.ShowStatic(
                            hakumenStrategy.GetNormalFanAngle(),
                            rotationZ
                        );
                    }

                    shotView.TweenKonFieldColorToMax();
                    convertState = ConvertShotState.FullPower;
                }
                else
                {
                    gaugeValue += Gauge2Speed * Time.deltaTime;
                    shotView.SetSlider2Value(gaugeValue);
                }

                // フィニッシュ状態にスキップした直後にインジケーターを非表示にしないように
                if (convertState != ConvertShotState.FullPower && host.EnableFocusCharge
                    && PlayerInfoStateSync.GetConvertShotType(runtimeState) == SHOT_TYPE.HAKUMEN
                    && activeIndicator != null)
                {
                    // While still in MidPower, the indicator follows both the player's screen
                    // position and the move direction every frame.
                    PlayerMovement playerMovement = host.PlayerMovement;
                    Vector3 centerDirection;
                    if (playerMovement != null && playerMovement.IsMoving())
                    {
                        Vector3 moveVector = playerMovement.GetMoveVector();
                        centerDirection = moveVector.normalized;
                    }
                    else
                    {
                        centerDirection = (gameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
                    }

                    // プレイヤーの現在地に追従
                    RectTransform indicatorRect = activeIndicator.GetComponent<RectTransform>();
                    Vector2 playerScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, host.PlayerTransform.position);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(host.ConvertCanvasTransform as RectTransform, playerScreenPos, Camera.main, out Vector2 localPos);
                    indicatorRect.anchoredPosition = localPos;
                    activeIndicator.UpdateDirection(centerDirection);
                }
                break;
            case ConvertShotState.ReleaseMidPower:
                canConvert = true;
                shotView.ResetSlider1Visual();
                gaugeValue = 0f;
                shotView.SetSlider1Value(gaugeValue);
                convertState = ConvertShotState.None;
                break;
            case ConvertShotState.FullPower:
                // フルパワー状態の間もプレイヤーの方向を追従し続ける
                if (host.EnableFocusCharge && PlayerInfoStateSync.GetConvertShotType(runtimeState) == SHOT_TYPE.HAKUMEN
                    && activeIndicator != null)
                {
                    // In FullPower only the direction follows the player; the indicator's position
                    // stays where it was set.
                    PlayerMovement playerMovement = host.PlayerMovement;
                    Vector3 centerDirection;
                    if (playerMovement != null && playerMovement.IsMoving())
                    {
                        Vector3 moveVector = playerMovement.GetMoveVector();
                        centerDirection = moveVector.normalized;
                    }
                    else
                    {
                        centerDirection = (gameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
                    }

                    activeIndicator.UpdateDirection(centerDirection);
                }

                // Held time counts only while EnableFocusCharge is set. The early return for
                // FullPower in the press handling below is what keeps this timer from being zeroed
                // each frame.
                if (convertShotInput.IsPressed()
                    && convertState != ConvertShotState.PreFocusCharge
                    && host.EnableFocusCharge)
                {
                    focusChargeTimer += Time.deltaTime;

                    // For example, with a 0.5 s duration this fires after about 30 frames at 60
                    // fps. The timer is zeroed whether or not the HAKUMEN test passes, so other
                    // shot types restart the count each time.
                    if (focusChargeTimer >= focusChargeDuration)
                    {
                        // 白兵の場合のみ集中チャージ
                        if (PlayerInfoStateSync.GetConvertShotType(runtimeState) == SHOT_TYPE.HAKUMEN && activeIndicator != null)
                        {
                            SoundManager.Instance.PlaySFX(SE_Category.Player, SEKama_Players.SE_PlayerKonFinishCharge);
                            // Set before the animation starts. This stops the FullPower case from
                            // running again, and a release made before the callback fires an
                            // unfocused full shot.
                            convertState = ConvertShotState.PreFocusCharge;
                            HakumenShotStrategy hakumenStrategy = host.ConvertStrategies[SHOT_TYPE.HAKUMEN] as HakumenShotStrategy;
                            float fromAngle = hakumenStrategy.GetNormalFanAngle();
                            float toAngle = hakumenStrategy.GetFocusFanAngle();
                            bool isZakoGameState = (gameStatus == (int)GameManager.GameState.GameMain);

                            // チャージ付き演出
                            activeIndicator.ShowAnimation(fromAngle, toAngle, FocusChargeAnimationDuration, isZakoGameState,
                                () => {
                                    // This callback, passed to ShowAnimation, enters FocusCharge
                                    // and seeds the aim to down in GameMain, otherwise up.
                                    convertState = ConvertShotState.FocusCharge;
                                    Vector3 initialDir = isZakoGameState ? Vector3.down : Vector3.up;
                                    smoothIndicatorDirection = initialDir;
                                }
                            );
                        }

                        focusChargeTimer = 0f;
                    }
                }
                break;
            case ConvertShotState.FocusCharge:
                // 集中チャージ中：プレイヤーの移動をロック
                if (host.PlayerMovement != null && host.PlayerMovement.CanMove)
                {
                    // Movement stays locked through FocusCharge; the release branch and
                    // CancelCharge unlock it.
                    host.PlayerMovement.SetControllable(false);
                }

                // プレイヤー入力でインジケーター方向を更新（滑らかに補間）
                if (activeIndicator != null)
                {
                    // The raw input is checked against the dead zone, and only its direction is
                    // followed.
                    Vector2 inputDir = host.MoveAction.ReadValue<Vector2>();
                    // A squared length of 0.1 is a stick magnitude of about 0.32. Smaller input
                    // leaves the aim where it is.
                    if (inputDir.sqrMagnitude > MoveInputDeadZoneSqr)
                    {
                        // The lerp factor is Time.deltaTime × 5, about 0.083 at 60 fps, so each
                        // frame closes roughly 8% of the gap to the stick direction.
                        smoothIndicatorDirection = Vector2.Lerp(
                            smoothIndicatorDirection,
                            inputDir.normalized,
                            Time.deltaTime * IndicatorRotationSpeed
                        );
                    }
                    // The indicator is refreshed every frame, even when the stick is inside the
                    // dead zone.
                    activeIndicator.UpdateDirection(smoothIndicatorDirection);
                }
                break;
            case ConvertShotState.ReleaseFullPower:
                // Runs on the frame after a full-power shot: it re-enables input and clears both
                // sliders. The state is None before the input check below, so a press on this same
                // frame can start a new charge.
                canConvert = true;
                shotView.ResetSlider2Visual();
                shotView.ResetSlider1Visual();
                gaugeValue = 0f;
                convertState = ConvertShotState.None;
                break;
        }

        // 射線中の場合はチャージ入力を受け付けない
        if (!canConvert)
        {
            // canConvert is false from a mid-power release until the next frame's ReleaseMidPower
            // case.
            return;
        }

        // 空中攻撃でチャージ中の場合はチャージ入力を無効化
        if (IsKuchinawaSaberChargeLocked())
        {
            // Any active Kuchinawa half-charge blocks both presses and releases.
            return;
        }

        // チャージ押下
        if (convertShotInput.IsPressed())
        {
            // 集中チャージ系もワントリガー化を適用
            if (convertState == ConvertShotState.FullPower ||
                convertState == ConvertShotState.PreFocusCharge ||
                convertState == ConvertShotState.FocusCharge)
            {
                // Holding through the full-power and focus stages returns here, so
                // focusChargeTimer keeps counting.
                return;
            }

            // On every other held frame the focus timer is zeroed; only None moves on to Restore.
            focusChargeTimer = 0f;
            if (convertState == ConvertShotState.None)
            {
                shotView.BeginKonFieldChargeVisual();
                SoundManager.Instance.PlaySFX(SE_Category.Player, SEKama_Players.SE_PlayerKonCharge);
                convertState = ConvertShotState.Restore;
            }
        }

        // チャージ解放。
        if (convertShotInput.WasReleasedThisFrame())
        {
            // 集中チャージ機能のインジケーターを非表示にする
            if (activeIndicator != null)
            {
                // Hidden before the strategy lookup, so the indicator also disappears when no
                // strategy is found.
                activeIndicator.Hide();
            }
            focusChargeTimer = 0f;
            shotView.EndKonFieldChargeVisual();

            // The strategy is looked up by the current SHOT_TYPE. If none is found, the code logs
            // an error, takes the ReleaseRestore cancel path without firing, and returns.
            if (!host.ConvertStrategies.TryGetValue(PlayerInfoStateSync.GetConvertShotType(runtimeState), out IConvertShotStrategy strategy))
            {
                Debug.LogError($"{PlayerInfoStateSync.GetConvertShotType(runtimeState)}に対応するStrategyが見つかりません。");
                convertState = ConvertShotState.ReleaseRestore;
                return;
            }

            if (convertState == ConvertShotState.Restore)
            {
                convertState = ConvertShotState.ReleaseRestore;
            }
            else if (convertState == ConvertShotState.MidPower)
            {
                // Stays false until the ReleaseMidPower case runs on the next frame.
                canConvert = false;

                // 集中チャージ機能のインジケーターを非表示
                if (activeIndicator != null)
                {
                    activeIndicator.Hide();
                    activeIndicator = null;
                }

                shotView.ResetSlider2Visual(); // フィニッシュのスライダー(2番)のみリセット

                host.ConvertIsFullPower = false;
                // Mid-power shot: full power off, flipY passed through, focus off and no
                // direction.
                strategy.Execute(
                    host.ShotManager,
                    false,
                    flipY,
                    false, // 中チャージでは集中チャージOFF
                    Vector3.zero
                );

                convertState = ConvertShotState.ReleaseMidPower;
            }
            else if (convertState == ConvertShotState.FullPower ||
                     convertState == ConvertShotState.PreFocusCharge ||
                     convertState == ConvertShotState.FocusCharge)
            {
                // Only a completed FocusCharge counts as focused; releasing during PreFocusCharge
                // gives an unfocused full shot.
                bool isFocusCharged = (convertState == ConvertShotState.FocusCharge);
                if (host.PlayerMovement != null)
                {
                    // Unlocks movement in all three states, including those that never locked it.
                    host.PlayerMovement.SetControllable(true);
                }

                // インジケーターの現在の方向を白兵の発射方向に渡す
                Vector3 launchDirection = Vector3.zero;
                if (isFocusCharged && activeIndicator != null)
                {
                    // transform.up is the wedge's edge (it is turned back by half its angle), so
                    // the direction the wedge is centred on is passed.
                    launchDirection = smoothIndicatorDirection.normalized;
                }
                // This fallback also covers a zero direction and any full-power shot without
                // focus charge.
                if (launchDirection == Vector3.zero)
                {
                    // The default launch direction is (0,−1,0) in GameMain and (0,1,0) in every
                    // other state.
                    launchDirection = (gameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
                }

                // 発射直後にインジケーターを即消灯
                if (activeIndicator != null)
                {
                    activeIndicator.Hide();
                }

                // The flag is set before Execute, so it already holds true while the shot is being
                // fired.
                host.ConvertIsFullPower = true;
                strategy.Execute(
                    host.ShotManager,
                    true,
                    flipY,
                    isFocusCharged,
                    launchDirection
                );

                convertState = ConvertShotState.ReleaseFullPower;
            }
        }
    }

    private bool IsKuchinawaSaberChargeLocked()
    {
        // Any active Kuchinawa half-charge counts as a lock.
        return host.ActiveKuchinawaHalfChargeCount > 0;
    }
}
