/*
 * Shows a continue-or-give-up panel and plays a short effect in which soul objects fly from the
 * soul counter to the player. ShowAsync opens the panel and refreshes the stock display from
 * PlayerInfoManager. It then awaits a completion source that the button listeners fill with true
 * for continue or false for give up, plays the hide animation and deactivates the root.
 * PlaySoulAbsorptionEffect splits a soul total into large, small and remainder pieces, spawns them
 * one after another and waits until every AnimateSoulMovement task ends, all on unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using System;
using System.Collections.Generic;
using System.Threading;

public class ContinueUIManager : MonoBehaviour
{
    // 演出用の定数
    private const float SoulEffectTotalDuration = 0.5f; // 演出全体の時間
    /// <summary>
    /// Caps on spawned pieces, so a very large total such as 10000 souls, 20 large by division,
    /// still shows only 15 large souls.
    /// </summary>
    private const int MaxVisualLargeSouls = 15;         // 大魂の最大見た目数
    private const int MaxVisualSmallSouls = 15;         // 中魂の最大見た目数

    [Header("UIコンポーネント")]
    [SerializeField] private GameObject rootObject;      
    [SerializeField] private GameObject panelObject;     
    [SerializeField] private Button continueButton;      
    [SerializeField] private Button giveUpButton;        
    [SerializeField] private TextMeshProUGUI easyIcon;   
    [SerializeField] private GameObject[] stockIcons;

    [Header("魂吸収演出")]
    [SerializeField] private GameObject largeSoulPrefab; 
    [SerializeField] private GameObject smallSoulPrefab; 
    [SerializeField] private TextMeshProUGUI soulCountText;

    private Animator panelAnimator;
    /// <summary>
    /// Created anew on each ShowAsync call, completed by OnButtonPressed or cancelled by OnDestroy,
    /// and null until the first show.
    /// </summary>
    private UniTaskCompletionSource<bool> ucs; 
    private bool isInitialized = false;
    /// <summary>
    /// Set just before ShowAsync selects the continue button, so the Select event raised by that
    /// programmatic selection is swallowed instead of playing the sound.
    /// </summary>
    private bool ignoreNextSelectSound;

    private void Initialize()
    {
        // The guard keeps the click listeners and Select trigger entries from being added again on
        // later shows, which would stack duplicate callbacks.
        if (isInitialized) return;

        if (panelObject != null) panelAnimator = panelObject.GetComponent<Animator>();
        continueButton.interactable = true;
        giveUpButton.interactable = true;
        continueButton.onClick.AddListener(() => OnButtonPressed(true));
        giveUpButton.onClick.AddListener(() => OnButtonPressed(false));

        isInitialized = true;
        
        // ボタンに対するサウンド設定
        SetupButtonSound(continueButton);
        SetupButtonSound(giveUpButton);
    }

    private void SetupButtonSound(Button btn)
    {
        var trigger = btn.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (trigger == null) trigger = btn.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        
        var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
        entry.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
        entry.callback.AddListener((data) => {
            if (ignoreNextSelectSound)
            {
                ignoreNextSelectSound = false;
                return;
            }
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 4); // UI(2), start1_02(4)
        });
        trigger.triggers.Add(entry);
    }

    public async UniTask PlaySoulAbsorptionEffect(Transform playerTransform, int totalSouls, CancellationToken ct)
    {
        if (largeSoulPrefab == null || smallSoulPrefab == null || soulCountText == null)
        {
            Debug.LogWarning("魂吸収演出に必要なコンポーネントが設定されていません。演出をスキップします。");
            // With missing parts the effect is replaced by a one-second unscaled wait; a zero or
            // negative total below returns at once with no wait.
            await UniTask.Delay(1000, DelayType.UnscaledDeltaTime, cancellationToken: ct);
            // UIとインベントリの更新は呼び出し元で行われる想定
            return;
        }
        if (totalSouls <= 0) return;

        // --- 演出に登場させる魂の数を計算 ---
        int fullLargeSouls = totalSouls / 500;
        // Example: 1234 souls gives 2 full large souls of 500, 2 full small souls of 100 and a
        // remainder of 34, which is shown as one extra small soul.
        int fullSmallSouls = (totalSouls % 500) / 100;
        int remainderSouls = totalSouls % 100;

        int largeSoulCount = Mathf.Min(fullLargeSouls, MaxVisualLargeSouls);
        int smallSoulCount = Mathf.Min(fullSmallSouls, MaxVisualSmallSouls);

        // 100未満の魂を小魂として1個に集約して表示
        if (largeSoulCount == 0 && smallSoulCount == 0 && remainderSouls == 0 && totalSouls > 0)
        {
            if (fullLargeSouls > 0) largeSoulCount = 1;
            else if (fullSmallSouls > 0) smallSoulCount = 1;
            else remainderSouls = totalSouls;
        }

        var tasks = new List<UniTask>();
        Vector3 startPosition = soulCountText.transform.position;

        // 召喚する魂の総数を計算
        int totalSoulsToSpawn = largeSoulCount + smallSoulCount + (remainderSouls > 0 ? 1 : 0);
        if (totalSoulsToSpawn <= 0)
        {
             await UniTask.Delay(TimeSpan.FromSeconds(SoulEffectTotalDuration), DelayType.UnscaledDeltaTime, cancellationToken: ct);
             return;
        }

        // 各魂の出現間隔と移動時間を均等に計算
        float totalDuration = SoulEffectTotalDuration;
        // Spawns are spaced evenly across the 0.5-second window: for 1234 souls there are 5
        // pieces, so one every 0.1 s.
        float spawnInterval = totalDuration / totalSoulsToSpawn;
        float elapsedTime = 0f;

        // --- 大魂を順番に召喚 ---
        for (int i = 0; i < largeSoulCount; i++)
        {
            // Each piece moves for the time left in the window. The first large soul flies for 0.5
            // s, and the remainder soul spawned at 0.4 s flies for 0.1 s, so all arrive near the
            // 0.5-second mark.
            float remainingDuration = totalDuration - elapsedTime;
            var soul = Instantiate(largeSoulPrefab, startPosition, Quaternion.identity);
            // 残り時間を移動時間に設定
            tasks.Add(AnimateSoulMovement(soul.transform, playerTransform, remainingDuration, ct));
            
            // Cancellation here throws out of the method, while pieces already started remove
            // themselves in AnimateSoulMovement.
            await UniTask.Delay(TimeSpan.FromSeconds(spawnInterval), DelayType.UnscaledDeltaTime, cancellationToken: ct);
            elapsedTime += spawnInterval;
        }

        // --- 中魂を順番に召喚 ---
        for (int i = 0; i < smallSoulCount; i++)
        {
            float remainingDuration = totalDuration - elapsedTime;
            var soul = Instantiate(smallSoulPrefab, startPosition, Quaternion.identity);
            tasks.Add(AnimateSoulMovement(soul.transform, playerTransform, remainingDuration, ct));

            await UniTask.Delay(TimeSpan.FromSeconds(spawnInterval), DelayType.UnscaledDeltaTime, cancellationToken: ct);
            elapsedTime += spawnInterval;
        }
        
        // --- 端数の魂を召喚 ---
        if (remainderSouls > 0)
        {
            float remainingDuration = totalDuration - elapsedTime;
            // The remainder uses the small prefab and gets no trailing delay, since no piece
            // follows it.
            var soul = Instantiate(smallSoulPrefab, startPosition, Quaternion.identity);
            tasks.Add(AnimateSoulMovement(soul.transform, playerTransform, remainingDuration, ct));
        }

        // 全ての魂が目的地に到達するのを待つ
        await UniTask.WhenAll(tasks);

        // UIとインベントリの更新は呼び出し元で行われる想定
    }

    /// <summary>
    /// Follows a target that may move by reading its position every frame and interpolating by
    /// elapsed unscaled time over duration. The piece is destroyed on arrival, on cancellation or
    /// when the target is gone, and a duration of zero or less destroys it at once.
    /// </summary>
    private async UniTask AnimateSoulMovement(Transform soulTransform, Transform target, float duration, CancellationToken ct)
    {
        float timer = 0f;
        Vector3 startPos = soulTransform.position;

        while (timer < duration)
        {
            // Cancellation seen here, or a destroyed target, removes the piece and ends normally
            // without throwing.
            if (ct.IsCancellationRequested || target == null)
            {
                if (soulTransform != null) Destroy(soulTransform.gameObject);
                return;
            }

            Vector3 targetPos = target.position;
            float progress = timer / duration;
            // Progress stays below 1 inside the loop, so the piece is destroyed just short of the
            // target rather than placed on it.
            soulTransform.position = Vector3.Lerp(startPos, targetPos, progress);

            timer += Time.unscaledDeltaTime;
            try
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }
            catch (OperationCanceledException)
            {
                // 待機中にキャンセルされたら、魂を消してからキャンセルを伝える
                if (soulTransform != null) Destroy(soulTransform.gameObject);
                // Rethrown so UniTask.WhenAll in the caller observes the cancellation.
                throw;
            }
        }

        if (soulTransform != null)
        {
            Destroy(soulTransform.gameObject);
        }
    }

    public async UniTask<bool> ShowAsync(CancellationToken ct)
    {
        Initialize();

        ucs = new UniTaskCompletionSource<bool>();
        UpdateDisplay();
        // Re-enabled because OnButtonPressed disabled both buttons on the previous show;
        // continueButton is set by UpdateDisplay instead.
        giveUpButton.interactable = true;
        rootObject.SetActive(true);

        ignoreNextSelectSound = true; // 最初の選択音は無視する
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(continueButton.gameObject);

        if (panelAnimator != null)
        {
            panelAnimator.Play("Show");
        }

        // AttachExternalCancellation lets ct end the wait with OperationCanceledException,
        // skipping the hide animation and Hide.
        bool result = await ucs.Task.AttachExternalCancellation(ct);

        if (panelAnimator != null)
        {
            panelAnimator.Play("Hide");
            await UniTask.DelayFrame(30, cancellationToken: ct);
        }

        Hide();

        return result;
    }

    public void Hide()
    {
        rootObject.SetActive(false);
    }

    private void UpdateDisplay()
    {
        bool isEasyMode = PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Easy;
        easyIcon.gameObject.SetActive(isEasyMode);

        for (int i = 0; i < stockIcons.Length; i++)
        {
            if (isEasyMode)
            {
                stockIcons[i].SetActive(false);
            }
            else
            {
                // Outside easy mode the first g_continueCount icons are shown: with 3 icons and a
                // count of 2, icons 0 and 1 are active.
                stockIcons[i].SetActive(i < PlayerInfoManager.g_continueCount);
            }
        }

        // Easy mode always allows continuing; otherwise at least one stock is needed.
        bool canContinue = PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Easy || PlayerInfoManager.g_continueCount > 0;
        continueButton.interactable = canContinue;
    }

    private void OnButtonPressed(bool isContinue)
    {
        // 演出中の連打防止のためにボタンを無効化
        continueButton.interactable = false;
        giveUpButton.interactable = false;

        // 決定音
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, (int)SFXList.Comfirm_01); // 2=UI, 5=start1_01

        // TrySetResult ignores any press after the first result, and the null check covers presses
        // before the first show.
        ucs?.TrySetResult(isContinue);
    }

    private void OnDestroy()
    {
        // Ends a pending ShowAsync with cancellation instead of leaving it waiting.
        ucs?.TrySetCanceled();
    }
}
