/*
 * Runs the ending scene: it spawns the player, fades in, opens the scroll, starts the background
 * music and slides the credit container sideways with a DOTween sequence. When that sequence
 * completes, FinalSequence hides the decorations, waits for the player's ExitScene (or a fixed
 * delay), then hands off to EndScene, which closes the scroll and loads "Conclusion". The Pause
 * action, read from the spawned player's PlayerInput, jumps straight to EndScene once canCommand
 * has been set at the end of StartInit. EndScene clears canCommand first, so Pause cannot start it
 * again.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class EndingManager : MonoBehaviour
{
    #region インスペクタ設定
    [SerializeField] private FadeIO Fade;
    [SerializeField] private ScrollAnimation Scroll;
    [SerializeField, Tooltip("四隅で踊っているおっさんの親オブジェクト")] private GameObject dancingOssanObject;
    [SerializeField, Tooltip("操作説明UI")] private GameObject operationInstructionUI;

    [Header("クレジット設定")]
    [SerializeField, Tooltip("クレジットのテキストをまとめているUIコンテナ")] private RectTransform creditContainer;
    [SerializeField, Tooltip("クレジットの開始X座標")] private float creditStartX = -9352f;
    [SerializeField, Tooltip("クレジットの終了X座標")] private float creditEndX = 8070f;
    /// <summary>
    /// Tween length in seconds. StartInit overwrites it with 93 in Hard mode, so the inspector
    /// value only applies to other modes.
    /// </summary>
    [SerializeField] private float endingDuration = 78f;

    [Header("プレイヤー設定")]
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private Transform playerSpawnPoint;

    [Header("タイミング設定")]
    [SerializeField, Tooltip("フェードイン後の待機時間")] private float waitAfterFadeIn = 1.0f;
    [SerializeField, Tooltip("巻物アニメーション後の待機時間")] private float waitAfterScrollOpen = 1.0f;
    [SerializeField, Tooltip("プレイヤーがいない場合の待機時間")] private float waitIfNoPlayer = 2f;
    [SerializeField, Tooltip("巻物が閉じた後の待機時間")] private float waitAfterScrollClose = 1f;

    [Header("UI設定")]
    [SerializeField, Tooltip("UI表示用のカメラ")] private Camera uiCamera;

    // 内部変数
    private GameObject playerInstance;
    private PlayerEndingController playerController;
    private PlayerInput _input;
    private InputAction pause;
    /// <summary>
    /// Gates the Pause skip in Update. It is false until StartInit has built the credit tween, and
    /// false again once EndScene starts.
    /// </summary>
    private bool canCommand;
    #endregion
    void Start()
    {
        playerInstance = Instantiate(playerPrefab, playerSpawnPoint.position, Quaternion.identity);
        playerController = playerInstance.GetComponent<PlayerEndingController>();
        _input = playerInstance.GetComponent<PlayerInput>();
        // Requires the player prefab to carry a PlayerInput with an action named "Pause". Update
        // reads it every frame with no null check.
        pause = _input.actions["Pause"];

        if (dancingOssanObject != null)
        {
            dancingOssanObject.SetActive(true);
        }
        if (operationInstructionUI != null)
        {
            operationInstructionUI.SetActive(true);
        }
        canCommand = false;
        StartCoroutine(StartInit());
    }

    #region エンディング演出制御
    /// <summary>
    /// シーン開始時の初期化演出
    /// </summary>
    private IEnumerator StartInit()
    {
        yield return StartCoroutine(Fade.StartFadeIn(1));

        yield return new WaitForSeconds(waitAfterFadeIn);

        yield return StartCoroutine(Scroll.OpenScroll());

        yield return new WaitForSeconds(waitAfterScrollOpen);

        int track = PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Hard ? 25 : 24;
        SoundManager.Instance.PlayBGM(track, false);

        if (PlayerInfoManager.g_gameMode == PlayerInfoManager.GameMode.Hard)
        {
            endingDuration = 93f;
        }

        // クレジットスクロール開始
        if (creditContainer != null)
        {
            // 初期位置設定
            Vector2 p = creditContainer.anchoredPosition;
            p.x = creditStartX;
            creditContainer.anchoredPosition = p;

            // The credits travel linearly from creditStartX to creditEndX. With the defaults that
            // is 17422 units over 78 s, about 223 units per second.
            Sequence sequence = DOTween.Sequence();
            float ejectDuration = 0.5f;

            // クレジット移動
            sequence.Append(
                creditContainer.DOAnchorPosX(creditEndX, endingDuration)
                              .SetEase(Ease.Linear)
            );

            // 終了直前のプレイヤー操作無効化
            sequence.InsertCallback(endingDuration - ejectDuration, () =>
            {
                playerController?.DisablePlayerInput();
            });

            // 演出終了
            sequence.OnComplete(() =>
            {
                StartCoroutine(FinalSequence()); // Coroutine開始
            });
        }

        // This is set even when creditContainer is null. In that case nothing starts
        // FinalSequence, and only Pause ends the scene.
        canCommand = true;
    }

    /// <summary>
    /// 終了演出
    /// </summary>
    private IEnumerator FinalSequence()
    {
        if (dancingOssanObject != null)
        {
            dancingOssanObject.SetActive(false);
        }
        if (operationInstructionUI != null)
        {
            operationInstructionUI.SetActive(false);
        }

        if (playerController != null)
        {
            yield return StartCoroutine(playerController.ExitScene());
        }
        else
        {
            yield return new WaitForSeconds(waitIfNoPlayer);
        }
        // EndScene stops the music channel again after closing the scroll.
        SoundManager.Instance.Stop((int)AudioChannel.MUSIC);
        StartCoroutine(EndScene());
    }

    private void Update()
    {
        if (pause.WasPressedThisFrame() && canCommand)
        {
            // Kills every running DOTween tween, including any player DOMove. StopAllCoroutines
            // also stops ExitScene, because it was started on this component.
            DOTween.KillAll();
            StopAllCoroutines();
            StartCoroutine(EndScene());
        }
    }

    /// <summary>
    /// シーンの終了演出
    /// </summary>
    private IEnumerator EndScene()
    {
        canCommand = false;
        yield return StartCoroutine(Scroll.CloseScroll());

        yield return new WaitForSeconds(waitAfterScrollClose);

        SoundManager.Instance.Stop((int)AudioChannel.MUSIC);

        LoadingScene.Instance.LoadNextScene("Conclusion");
    }
    #endregion
    #region 他スクリプトとの連携メソッド
    /// <summary>
    /// 外部からクレジットの情報を取得するためのメソッド
    /// </summary>
    public (RectTransform credit, Camera camera) GetCreditInfo()
    {
        // コンテナと、ここでアサインされているカメラを返す
        return (creditContainer, uiCamera);
    }
    #endregion
}
