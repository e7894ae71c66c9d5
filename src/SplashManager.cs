/*
 * Runs the splash screen: one page is shown at a time with its video, while the Title scene
 * preloads and a slider shows progress. Start resolves the admin code, hides the skip text and
 * arrow, caches each page's media and shows the first page. It then loads Addressables and several
 * sound effects before asking LoadingScene to preload Title. Once loading completes, horizontal
 * navigation pages through the splash, and moving right past the last page or pausing activates
 * the preloaded scene. Typed letters feed a cheat-code buffer that turns on the admin debug flag
 * when the configured code is entered.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SplashManager : MonoBehaviour
{
    private const string DefaultAdminDebugCode = "topgapgg";
    private const string DefaultAdminDebugMessage = "デバッグ機能が有効になりました！";

    [SerializeField, Tooltip("Splash で入力する管理コマンド（英字・大文字小文字は区別しません）")]
    private string adminDebugCode = DefaultAdminDebugCode;

    [SerializeField, Tooltip("管理コマンド成功時にパネルへ表示するメッセージ")]
    private string adminDebugMessage = DefaultAdminDebugMessage;

    [SerializeField, Tooltip("ページ送りとみなす横入力の絶対値閾値（Title の 0.5 に合わせる）")]
    private float navigateHorizontalThreshold = 0.5f;

    /// <summary>
    /// Trimmed, lower-case form of the active code, compared against lower-cased letters; an empty
    /// value disables code entry.
    /// </summary>
    private string normalizedAdminDebugCode = DefaultAdminDebugCode;

    [SerializeField]
    private PlayerInput playerInput;

    private CheatCodeBuffer cheatCodeBuffer;

    [SerializeField] private GameObject[] _pages;
    [SerializeField] private Slider _loadingSlider;
    [SerializeField] private TextMeshProUGUI _skipText;
    [SerializeField] private GameObject _rightArrowRoot;
    [SerializeField] private Image _rightArrowImage;
    [SerializeField] private TextMeshProUGUI _skipToTitleText;
    [SerializeField] private AdminDebugMessagePanel _adminDebugMessagePanel;

    private int _currentPageIndex = 0;
    private bool _isLoaded = false;
    private bool _isTransitioningToTitle = false;
    /// <summary>
    /// Direction of the last accepted horizontal push (-1, 0 or 1), so that a held stick or key
    /// turns only one page.
    /// </summary>
    private int _lastNavigateHorizontalSign;

    private Tween _textFadeTween;
    private Tween _arrowFadeTween;
    private SplashPageMedia[] _pageMediaCache;
    private CanvasGroup _arrowRootGroup;

    private sealed class SplashPageMedia
    {
        public UnityEngine.Video.VideoPlayer VideoPlayer;
        public RawImage RawImage;
    }

    private void Awake()
    {
        RefreshCheatCodeBuffer();
    }

    private void OnValidate()
    {
        RefreshCheatCodeBuffer();
    }

    /// <summary>
    /// The code from GameFeatureGate takes precedence over the inspector field. For example, a gate
    /// value of " Abc " becomes "abc" with a three-slot buffer. If both values are blank, the
    /// buffer stays null and all typed input is ignored.
    /// </summary>
    private void RefreshCheatCodeBuffer()
    {
        string fromGate = GameFeatureGate.GetAdminDebugCode();
        if (string.IsNullOrWhiteSpace(fromGate))
        {
            fromGate = adminDebugCode;
        }

        normalizedAdminDebugCode = string.IsNullOrWhiteSpace(fromGate)
            ? string.Empty
            : fromGate.Trim().ToLowerInvariant();
        cheatCodeBuffer = string.IsNullOrEmpty(normalizedAdminDebugCode)
            ? null
            : new CheatCodeBuffer(normalizedAdminDebugCode.Length);
    }

    private string GetAdminDebugMessage()
    {
        if (!string.IsNullOrWhiteSpace(adminDebugMessage))
        {
            return adminDebugMessage;
        }

        return DefaultAdminDebugMessage;
    }

    /// <summary>
    /// Because Start is a coroutine, the Title preload begins only after the sound effects have
    /// loaded. When no SoundManager exists, it begins right after Addressables initialization.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        RefreshCheatCodeBuffer();
        // 初期設定（最初のページ以外は非表示）
        if (_skipText)
        {
            _skipText.gameObject.SetActive(false);
        }

        // 矢印は最初からシーンに存在させない
        if (_rightArrowRoot)
        {
            _rightArrowRoot.SetActive(false);
            _arrowRootGroup = _rightArrowRoot.GetComponent<CanvasGroup>();
            // The arrow fade tweens a CanvasGroup's alpha, so one is added when the root lacks it.
            if (_arrowRootGroup == null)
            {
                _arrowRootGroup = _rightArrowRoot.AddComponent<CanvasGroup>();
            }
        }

        if (_adminDebugMessagePanel == null)
        {
            _adminDebugMessagePanel = FindObjectOfType<AdminDebugMessagePanel>(true);
        }

        BuildPageMediaCache();
        UpdatePageDisplay();

        // Addressables は先に初期化してから SE を読み込む
        yield return PreloadSplashSfxRoutine();

        LoadingScene.Instance.PreloadScene("Title");
    }

    private System.Collections.IEnumerator PreloadSplashSfxRoutine()
    {
        var init = UnityEngine.AddressableAssets.Addressables.InitializeAsync();
        yield return init;

        var sm = SoundManager.Instance;
        if (sm == null)
        {
            yield break;
        }

        yield return sm.EnsureSfxLoaded((int)SFXType.SELECT);
        yield return sm.EnsureSfxLoaded((int)SFXType.CANCEL);
        yield return sm.EnsureSfxLoaded((int)SFXType.BAD_SELECT);
        yield return sm.EnsureSfxLoaded((int)SFXType.PAUSE);
    }

    /// <summary>
    /// Text input is subscribed here and unsubscribed in both OnDisable and OnDestroy; removing a
    /// handler that is not attached has no effect.
    /// </summary>
    void OnEnable() {
        if (Keyboard.current != null) {
            Keyboard.current.onTextInput += OnKeyboardTextInput;
        }
    }

    void OnDestroy() {
        _textFadeTween?.Kill();
        _arrowFadeTween?.Kill();

        if (Keyboard.current != null) {
            Keyboard.current.onTextInput -= OnKeyboardTextInput;
        }
    }

    void OnDisable() {
        if (Keyboard.current != null) {
            Keyboard.current.onTextInput -= OnKeyboardTextInput;
        }
    }

    void Update()
    {
        // ローディングゲージ更新
        float targetProgress = LoadingScene.Instance.GetLoadProgress();
        // Reaching 0.9 counts as complete, so progress is rescaled to that point. For example,
        // 0.45 becomes 0.5 and fills the slider halfway, and anything from 0.9 up shows it full.
        float normalizedProgress = Mathf.Clamp01(targetProgress / 0.9f);

        if (_loadingSlider)
        {
            _loadingSlider.value = normalizedProgress * _loadingSlider.maxValue;
        }

        // ロード完了（90%以上で到達としている場合）
        if (!_isLoaded && targetProgress >= 0.9f)
        {
            OnLoadComplete();
        }
    }

    /// <summary>
    /// Input is ignored when the build forbids admin commands, when debug is already unlocked, or
    /// when no code is set. Only letters a to z, after lower-casing, reach the buffer, so digits
    /// and symbols neither advance nor reset it.
    /// </summary>
    private void OnKeyboardTextInput(char input)
    {
        if (!GameFeatureGate.IsAdminDebugCommandAllowed())
        {
            return;
        }

        if (DebugSettings.IsAdminDebugUnlocked)
        {
            return;
        }

        if (cheatCodeBuffer == null || string.IsNullOrEmpty(normalizedAdminDebugCode))
        {
            return;
        }

        char lower = char.ToLowerInvariant(input);
        if (lower < 'a' || lower > 'z')
        {
            return;
        }

        // Progress carries the matched prefix length, which selects the typing sound.
        // FailedAtLength plays the wrong sound, and Matched unlocks debug; any other result does
        // nothing.
        CheatCodeInputState state = cheatCodeBuffer.TryConsumeInput(lower, normalizedAdminDebugCode);
        if (state.Result == CheatCodeInputResult.Progress)
        {
            CheatCodeAudioFeedback.PlayTyping(state.MatchedPrefixLength);
            return;
        }

        if (state.Result == CheatCodeInputResult.FailedAtLength)
        {
            CheatCodeAudioFeedback.PlayWrong();
            return;
        }

        if (state.Result == CheatCodeInputResult.Matched)
        {
            UnlockAdminDebug();
        }
    }

    /// <summary>
    /// Checks the gate again before setting the global DebugSettings flag. It then looks up the
    /// panel if the serialized reference is empty, plays the PAUSE sound and shows the configured
    /// or default message.
    /// </summary>
    private void UnlockAdminDebug()
    {
        if (!GameFeatureGate.IsAdminDebugCommandAllowed())
        {
            return;
        }

        DebugSettings.IsAdminDebugUnlocked = true;

        if (_adminDebugMessagePanel == null)
        {
            _adminDebugMessagePanel = FindObjectOfType<AdminDebugMessagePanel>(true);
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySFX(2, (int)SFXType.PAUSE);
        }

        if (_adminDebugMessagePanel != null)
        {
            _adminDebugMessagePanel.Show(GetAdminDebugMessage());
        }
        else
        {
            Debug.LogWarning("[SplashManager] AdminDebugMessagePanel が見つかりません。Canvas 配下の UI を確認してください。");
        }
    }

    /// <summary>
    /// The skip text pulses between its current alpha and 0.3 over one second in an endless yoyo,
    /// until OnDestroy kills the tween.
    /// </summary>
    private void OnLoadComplete()
    {
        _isLoaded = true;

        // "Skip" テキストを活性化し、フェードイン開始
        if (_skipText)
        {
            _skipText.gameObject.SetActive(true);

            // .SetLoops の戻り値を Tween 型に代入
            _textFadeTween = _skipText
                .DOFade(0.3f, 1f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine);
        }

        // 矢印の有無をロード完了直後に一度だけ判定
        UpdateArrowDisplay();
    }

    // 矢印の有効判定とフェード処理を独立させる
    private void UpdateArrowDisplay()
    {
        if (!_rightArrowRoot) return;

        // The arrow shows only after loading completes and while the last page is displayed. A
        // fade already running is kept rather than restarted, and hiding resets alpha to 1 so the
        // next fade starts fully visible.
        var lastPageIndex = _pages.Length - 1;
        var isLastPage = _currentPageIndex == lastPageIndex;
        var shouldShowArrow = _isLoaded && isLastPage;

        _rightArrowRoot.SetActive(shouldShowArrow);

        if (shouldShowArrow)
        {
            // フェードツウィンを開始
            if (_arrowFadeTween == null || !_arrowFadeTween.IsActive()) // まだ始まっていなければ開始
            {
                // _arrowRootGroup に対して DOFade を実行
                _arrowFadeTween = _arrowRootGroup
                    .DOFade(0.3f, 1f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.InOutSine);
            }
        }
        else
        {
            _arrowFadeTween?.Kill();
            if (_arrowRootGroup)
            {
                _arrowRootGroup.alpha = 1f;
            }
        }
    }

    // PlayerInput から呼ばれるメソッド
    public void OnNavigate(InputAction.CallbackContext context)
    {
        // Navigation is ignored before loading completes and once a title transition has begun.
        if (!_isLoaded || _isTransitioningToTitle)
        {
            return;
        }

        if (context.canceled)
        {
            _lastNavigateHorizontalSign = 0;
            return;
        }

        if (!context.performed)
        {
            return;
        }

        Vector2 nav = context.ReadValue<Vector2>();
        // With a threshold of 0.5, x = 0.8 gives sign 1 and turns one page. Further performed
        // events at 0.9 repeat sign 1 and are ignored until the input falls within ±0.5 or is
        // released, which clears the stored sign.
        int sign = ResolveNavigateHorizontalSign(nav.x);
        if (sign == 0)
        {
            _lastNavigateHorizontalSign = 0;
            return;
        }

        if (sign == _lastNavigateHorizontalSign)
        {
            return;
        }

        _lastNavigateHorizontalSign = sign;

        int prevIndex = _currentPageIndex;
        if (sign > 0)
        {
            // Pushing right on the last page leaves the splash instead of wrapping. Pushing left
            // on the first page changes nothing and plays no sound.
            if (_currentPageIndex >= _pages.Length - 1)
            {
                GoToTitle();
                return;
            }

            _currentPageIndex++;
        }
        else if (_currentPageIndex > 0)
        {
            _currentPageIndex--;
        }

        if (_currentPageIndex != prevIndex && SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySFX(2, (int)SFXType.SELECT);
        }

        UpdatePageDisplay();
        UpdateArrowDisplay();
    }

    private int ResolveNavigateHorizontalSign(float horizontal)
    {
        if (horizontal > navigateHorizontalThreshold)
        {
            return 1;
        }

        if (horizontal < -navigateHorizontalThreshold)
        {
            return -1;
        }

        return 0;
    }

    // PlayerInput から呼ばれるメソッド
    public void OnPause(InputAction.CallbackContext context)
    {
        // ロード完了時のみ進行
        if (context.performed && _isLoaded && !_isTransitioningToTitle)
        {
            // Pause skips the remaining pages, but only after loading completes.
            GoToTitle();
        }
    }

    /// <summary>
    /// Only the current page is active; its video plays and its target texture is assigned to the
    /// page's RawImage. Every other page's video is stopped and its RawImage texture is cleared.
    /// </summary>
    void UpdatePageDisplay()
    {
        for (int i = 0; i < _pages.Length; i++)
        {
            bool isActive = i == _currentPageIndex;
            // 空のスロットは BuildPageMediaCache と同じく飛ばす
            if (_pages[i] != null)
            {
                _pages[i].SetActive(isActive);
            }

            SplashPageMedia media = _pageMediaCache != null && i < _pageMediaCache.Length
                ? _pageMediaCache[i]
                : null;
            var videoPlayer = media != null ? media.VideoPlayer : null;
            var rawImage = media != null ? media.RawImage : null;

            if (videoPlayer != null)
            {
                if (isActive)
                {
                    if (rawImage != null)
                    {
                        rawImage.texture = videoPlayer.targetTexture;
                    }

                    videoPlayer.Play();
                }
                else
                {
                    videoPlayer.Stop();
                    if (rawImage != null)
                    {
                        rawImage.texture = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Searches each non-null page and its children for a VideoPlayer and a RawImage. Either may be
    /// missing, and UpdatePageDisplay checks both for null.
    /// </summary>
    private void BuildPageMediaCache()
    {
        if (_pages == null)
        {
            _pageMediaCache = null;
            return;
        }

        _pageMediaCache = new SplashPageMedia[_pages.Length];
        for (int i = 0; i < _pages.Length; i++)
        {
            GameObject page = _pages[i];
            if (page == null)
            {
                continue;
            }

            _pageMediaCache[i] = new SplashPageMedia
            {
                VideoPlayer = page.GetComponentInChildren<UnityEngine.Video.VideoPlayer>(),
                RawImage = page.GetComponentInChildren<RawImage>()
            };
        }
    }

    void GoToTitle()
    {
        if (_isTransitioningToTitle)
        {
            return;
        }

        // The flag is set before the coroutine starts, so repeated navigate or pause events cannot
        // begin a second transition.
        _isTransitioningToTitle = true;
        StartCoroutine(GoToTitleNextFrame());
    }

    private System.Collections.IEnumerator GoToTitleNextFrame()
    {
        // Waits one frame after the input callback, then activates the preloaded Title scene and
        // destroys the LoadingScene object.
        yield return null;
        LoadingScene.Instance.ActivatePreloadedScene();
        Destroy(LoadingScene.Instance.gameObject);
    }
}
