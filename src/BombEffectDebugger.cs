/*
 * Plays bomb and soul-burst effect coroutines from inspector buttons in Play mode, and forces
 * Time.timeScale to an adjustable playback speed. Each button fetches the bomb manager through
 * PlayerAccess and passes its coroutine to PlayEffect. PlayEffect starts the coroutine on that
 * manager inside EffectWrapper and tracks it in _activeBombCoroutine, so a second effect is
 * refused until the first ends. The timescale captured in Awake is written back in OnDisable.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using DG.Tweening;

public class BombEffectDebugger : MonoBehaviour
{
    [Header("再生速度")]
    [Tooltip("ゲーム全体の再生速度を調整します。")]
    [Range(0.1f, 2f)] public float playbackSpeed = 1.0f;

    [Header("ボム演出イージング設定")]
    [Tooltip("骨G爆風の拡大アニメーション")]
    public Ease honeGBoomEase = Ease.OutBack;
    [Tooltip("ボム爆風の拡大アニメーション")]
    public Ease bombBoomEase = Ease.InCirc;

    /// <summary>
    /// Time scale seen at Awake; OnDisable restores it after Update has been overriding it.
    /// </summary>
    private float originalTimeScale;

    // アクティブなボムコルーチンを参照するための変数
    private Coroutine _activeBombCoroutine = null;

    void Awake()
    {
        originalTimeScale = Time.timeScale;
    }

    /// <summary>
    /// This runs every frame, so any other code that changes Time.timeScale is overwritten on the
    /// next frame. The 0.01 tolerance only skips redundant writes: playbackSpeed 0.5 against
    /// timeScale 1.0 differs by 0.5 and is written, while 0.505 is left alone.
    /// </summary>
    void Update()
    {
        // 再生速度を常に適用
        if (Mathf.Abs(Time.timeScale - playbackSpeed) > 0.01f)
        {
            Time.timeScale = playbackSpeed;
        }
    }
    /// <summary>
    /// Nothing starts when no bomb manager exists or an effect is still tracked. Otherwise the
    /// coroutine runs on the bomb manager's MonoBehaviour, so disabling this debugger does not stop
    /// it.
    /// </summary>
    private void PlayEffect(IEnumerator effectCoroutine)
    {
        // BombManagerへの参照を確認
        var bombManager = PlayerAccess.GetBombManager();
        if (bombManager == null)
        {
            Debug.LogError("PlayerAccess.GetBombManager()が見つかりません。シーンにPlayerプレハブが配置されているか確認してください。");
            return;
        }

        // 現在再生中の演出があれば、警告を出して実行を中止
        if (_activeBombCoroutine != null)
        {
            Debug.LogWarning("現在、別のボム演出が再生中です。終了するまでお待ちください。");
            return;
        }

        // StartCoroutineの戻り値を、内部ラッパーコルーチンで捕捉し、_activeBombCoroutineに格納
        _activeBombCoroutine = bombManager.StartCoroutine(EffectWrapper(effectCoroutine));
    }

    /// <summary>
    /// ボム演出コルーチンを実行し、終了を監視するラッパーコルーチン。
    /// _activeBombCoroutineがPlayEffectの実行をガードできるようにする。
    /// </summary>
    private IEnumerator EffectWrapper(IEnumerator effectCoroutine)
    {
        // 実際のボム演出コルーチンが終了するのを待つ
        yield return effectCoroutine;

        // 演出が終了したら、参照をクリア（これにより次の演出の開始が許可される）
        _activeBombCoroutine = null;
    }

    [Button("通常ボム 再生", EButtonEnableMode.Playmode)]
    private void PlayNormalBomb()
    {
        // Without a bomb manager nothing is called here, and PlayEffect logs the error.
        PlayEffect(PlayerAccess.GetBombManager()?.BombAnimation(honeGBoomEase, bombBoomEase));
    }

    [Button("ドウジ魂バースト 再生", EButtonEnableMode.Playmode)]
    private void PlayDoujiKonburst()
    {
        PlayEffect(PlayerAccess.GetBombManager()?.DoujiKonBurst(false));
    }

    [Button("ツクモ魂バースト 再生", EButtonEnableMode.Playmode)]
    private void PlayTsukumoKonburst()
    {
        PlayEffect(PlayerAccess.GetBombManager()?.TsukumoKonBurst(false));
    }

    [Button("クチナワ魂バースト 再生", EButtonEnableMode.Playmode)]
    private void PlayKuchinawaKonburst()
    {
        PlayEffect(PlayerAccess.GetBombManager()?.KuchinawaKonBurst(false));
    }

    [Button("クラマ魂バースト 再生", EButtonEnableMode.Playmode)]
    private void PlayKuramaKonburst()
    {
        // Unlike the buttons above, this button and the Wadatsumi button start the coroutine
        // directly. Neither sets _activeBombCoroutine, and neither is blocked by an effect already
        // running.
        var bm = PlayerAccess.GetBombManager();
        if (bm != null) bm.StartCoroutine(bm.KuramaKonBurst(false));
    }

    [Button("ワダツミ魂バースト 再生", EButtonEnableMode.Playmode)]
    private void PlayWadatsumiKonburst()
    {
        var bm = PlayerAccess.GetBombManager();
        if (bm != null) bm.StartCoroutine(bm.WadatsumiKonBurst(false));
    }

    void OnDisable()
    {
        if (Time.timeScale != originalTimeScale)
        {
            Time.timeScale = originalTimeScale;
        }
        // スクリプトが無効になる場合、進行中の演出参照をクリア
        _activeBombCoroutine = null;
    }
}
