using System;
using UnityEngine;

/// <summary>
/// 自機のボム（ファサード）。ボム数と魂バーストゲージのロジック・View を束ね、ボム入力でストックを消費する。
/// 値は Start で PlayerRuntimeState から受け取る。
/// </summary>
[DisallowMultipleComponent]
public class PlayerBombManager : MonoBehaviour
{
    [SerializeField] private BombKonburstView bombKonburstView;

    [Header("ボム UI")]
    [SerializeField] private GameObject bombIconPrefab;
    [SerializeField] private Sprite gaugeDefaultSprite;

    [Header("コンバートショット")]
    [SerializeField] private ConvertShotData convertShotData;

    /// <summary>ボム演出の開始・終了を通知する（BombResistant など）</summary>
    public static event Action OnBombStart;
    public static event Action OnBombEnd;

    private readonly BombKonburstLogic bombKonburstLogic = new BombKonburstLogic();
    private PlayerSceneBindings sceneBindings;
    private PlayerInputHandler inputHandler;
    private PlayerConfig config;

    public bool IsBombInitialized { get; private set; }

    public void ApplySceneBindings(PlayerSceneBindings bindings)
    {
        sceneBindings = bindings;
    }

    void Start()
    {
        PlayerRoot root = PlayerAccess.GetRoot();
        config = root != null ? root.Config : null;
        inputHandler = root != null ? root.InputHandler : GetComponent<PlayerInputHandler>();
        if (inputHandler != null)
        {
            inputHandler.OnBombPerformed += _ => OnBombInput();
        }

        PlayerRuntimeState state = PlayerAccess.GetRuntimeState();
        bombKonburstLogic.BindRuntimeState(state);
        bombKonburstLogic.Bind(convertShotData, config != null ? config.BombMaxNum : 5, config != null ? config.BombPower : 0f);
        bombKonburstLogic.InitializeBombCount(PlayerInfoStateSync.GetBombCount(state));
        bombKonburstLogic.SetCanBomb(true);
        IsBombInitialized = true;

        if (bombKonburstView != null)
        {
            bombKonburstView.Bind(bombIconPrefab,
                sceneBindings != null ? sceneBindings.BombIconRoot : null,
                bombKonburstLogic.GetBombMaxNum(),
                sceneBindings != null ? sceneBindings.KonburstSlider : null,
                sceneBindings != null ? sceneBindings.KonburstLamp : null,
                sceneBindings != null ? sceneBindings.KonburstGaugeFill : null,
                gaugeDefaultSprite,
                config != null ? config.KonburstThreshold : 0.999f);
            bombKonburstView.BuildBombIcons();
            bombKonburstView.InitializeGaugeVisual();
            bombKonburstView.UpdateBombIcon(bombKonburstLogic.GetBombNum());
        }
    }

    private void OnBombInput()
    {
        // 喰らいボムの受付中は GraceBombController が同じ入力を受け取る
        PlayerHealth health = PlayerAccess.GetHealth();
        if (health == null || health.IsDeath || (health.GraceBomb != null && health.GraceBomb.IsGraceBombActive))
        {
            return;
        }

        if (bombKonburstLogic.GetCanBomb() && (GetBombNum() > 0 || GetKonburstGaugeValue() >= 1f))
        {
            ActivateBombOrKonburst();
        }
    }

    public int GetBombNum()
    {
        return bombKonburstLogic.GetBombNum();
    }

    public float GetKonburstGaugeValue()
    {
        return bombKonburstView != null ? bombKonburstView.GetGaugeValue() : 0f;
    }

    /// <summary>
    /// 魂バーストゲージが MAX なら魂バースト、そうでなければボムを1つ使う
    /// </summary>
    public void ActivateBombOrKonburst()
    {
        if (bombKonburstView != null && bombKonburstView.IsKonburstGaugeMax())
        {
            bombKonburstView.ResetGaugeVisual();
            Debug.Log("魂バースト発動！");
            return;
        }

        if (GetBombNum() <= 0 || !bombKonburstLogic.TryConsumeBomb(false))
        {
            return;
        }

        bombKonburstView?.UpdateBombIcon(GetBombNum());
        Debug.Log($"ボム発動！（残り{GetBombNum()}）");
    }

    /// <summary>
    /// コンバートショットの命中で魂バーストゲージを増やす（最大溜めか半溜めかで増加量が変わる）
    /// </summary>
    public void PlusKonburstGauge(bool full)
    {
        if (bombKonburstView != null && bombKonburstLogic.TryCalculateGaugeIncrease(full, false, out float increase))
        {
            bombKonburstView.AddGaugeValue(increase);
        }
    }

    /// <summary>ボムを1つ増やす（上限は PlayerConfig.BombMaxNum）</summary>
    public void AddBomb()
    {
        bombKonburstView?.UpdateBombIcon(bombKonburstLogic.AddBomb());
    }

    /// <summary>ボム1発の威力</summary>
    public float GetBombPower()
    {
        return bombKonburstLogic.GetBombPower();
    }

    /// <summary>魂バースト弾の威力（現在の妖術）</summary>
    public float GetKonburstShotPower()
    {
        return bombKonburstLogic.GetKonburstShotPower();
    }
}
