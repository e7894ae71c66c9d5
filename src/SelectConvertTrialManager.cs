/*
 * Runs the stage-select screen for the conversion trial, where the player chooses one of two shot
 * types. Awake hides the boss stage entries and makes the two trial buttons wrap onto each other.
 * Start plays the fade-in and the opening scroll before it enables input. After that, stick input
 * and EventSystem selection changes both go through menuIndex, which keeps the highlighted button,
 * the explanation text, the preview video and the 3D menu in step. Pressing a button sets
 * canDecision to false, applies the shot, closes the scroll and loads the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using System.Collections;
using DG.Tweening;

/// <summary>
/// 変換体験ゲームのステージ選択
/// </summary>
public class SelectConvertTrialManager : MonoBehaviour, ISelectConvertSceneController
{

    [SerializeField] private Button doujiButton;
    [SerializeField] private Button tsukumoButton;
    /// <summary>
    /// Indexed by menuIndex, so it needs at least TrialShotCount entries.
    /// </summary>
    [SerializeField] private GameObject[] explanationTextObj = new GameObject[2];
    [SerializeField] private GameObject explanationMovieBack;
    [SerializeField] private FadeIO fade;
    [SerializeField] private ScrollAnimation scroll;
    [SerializeField] private GameObject soundManager;
    [SerializeField] private VideoPlayer videoPlayer;
    /// <summary>
    /// Indexed by menuIndex like explanationTextObj, so it also needs TrialShotCount clips.
    /// </summary>
    [SerializeField] private VideoClip[] videoClip = new VideoClip[2];

    [SerializeField] private Image backgroundImage;
    [SerializeField] private Sprite bgDefault;

    [SerializeField] private Image upArrow;
    [SerializeField] private Image downArrow;

    /// <summary>
    /// Filled in Awake, before Start or any handler reads it.
    /// </summary>
    private readonly Button[] trialButtons = new Button[2];

    private const float FrontButtonScale = 1.2f;
    private const float NormalButtonScale = 1.0f;
    private const float NavigationInitialDelay = 0.4f;
    private const float NavigationRepeatDelay = 0.25f;
    private const float ArrowBlinkDuration = 0.5f;
    private const float ScrollCloseWaitSeconds = 1f;
    private const int TrialShotCount = 2;
    private const float NavigationAxisDeadzone = 0.4f;
    private const int SfxChannel = 2;
    private const int SfxSelectId = 4;
    private const int SfxDecisionId = 5;
    private const int SfxIncorrectId = 7;
    /// <summary>
    /// Matched by exact name against every object in the scene, including inactive ones.
    /// </summary>
    private static readonly string[] HiddenObjectNames =
    {
       "KuchinawaButton",
        "KuramaButton",
        "WadatsumiButton",
        "HakumenButton",
        "KuchinawaCanvas",
        "KuramaCanvas",
        "WadatsumiCanvas",
        "HakumenCanvas",
        "KuchinawaText",
        "KuramaText",
        "WadatsumiText",
        "HakumenText"
    };
    /// <summary>
    /// The boss buttons also appear in HiddenObjectNames, so they are hidden as well as locked.
    /// </summary>
    private static readonly string[] LockedBossButtonNames =
    {
        "KuchinawaButton",
        "KuramaButton",
        "WadatsumiButton",
        "HakumenButton"
    };

    /// <summary>
    /// Stays false until Start finishes its intro, so Update and the button handlers ignore input
    /// while the intro plays.
    /// </summary>
    private bool canDecision;
    private PlayerInput input;
    private InputAction navigate;
    /// <summary>
    /// Starts at -1 so the first UpdateVideoPlayer call always loads a clip.
    /// </summary>
    private int currentVideoIndex = -1;

    private float navigationHoldTimer;
    private int navigationDirection;

    private GameObject preSelectedObject;
    private int menuIndex;

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        trialButtons[0] = doujiButton;
        trialButtons[1] = tsukumoButton;
        HideNonTrialObjects();
        ConfigureTrialButtonNavigation();
        ConfigureLockedBossButtons();
    }

    /// <summary>
    /// Start
    /// </summary>
    private IEnumerator Start()
    {
        // SoundManager生成
        if (GameObject.Find("SoundManager") == null)
        {
            Instantiate(soundManager);
        }

        // 通常背景に設定
        if (GameClearStatusManager.Instance != null && backgroundImage != null)
        {
            backgroundImage.sprite = bgDefault;
        }

        // SelectPlayerInput returns null until this line runs.
        input = GetComponent<PlayerInput>();
        navigate = input.actions["Navigate"];
        menuIndex = 0;

        // フェードイン
        yield return StartCoroutine(WaitForFadeIn());

        // 外枠の演出
        yield return StartCoroutine(WaitForOpeningScroll());

        SoundManager.Instance.PlayBGM(4);

        // 選択状態にする
        EventSystem.current.SetSelectedGameObject(trialButtons[menuIndex].gameObject);

        // Set before canDecision turns on, so the first Update does not treat the initial
        // selection as a change.
        preSelectedObject = trialButtons[menuIndex].gameObject;
        UpdateButtonScale(trialButtons[menuIndex].gameObject);

        // 最初のビデオを再生
        UpdateVideoPlayer(menuIndex);
        explanationMovieBack.SetActive(true);

        StartArrowAnimation();
        canDecision = true;
        SelectButtonByMenuIndex();
        Sync3DMenuRotation();
    }

    /// <summary>
    /// currentSelectionをチェック。変わったら選択状態を更新
    /// </summary>
    private void Update()
    {
        if (!canDecision) return;
        // A stick move changes the EventSystem selection here, and the check below sees it in the
        // same frame. OnSelectionChanged then plays the select sound, and its UpdateVideoPlayer
        // call returns early because the index did not change.
        HandleNavigationInput();
        

        if (EventSystem.current == null) return;

        if (preSelectedObject != EventSystem.current.currentSelectedGameObject)
        {
            OnSelectionChanged(EventSystem.current.currentSelectedGameObject);
            preSelectedObject = EventSystem.current.currentSelectedGameObject;
        }
    }

    private void ConfigureLockedBossButtons()
    {
        var scene = gameObject.scene;
        foreach (var root in scene.GetRootGameObjects())
        {
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
            {
                var buttonObject = transform.gameObject;
                if (!IsLockedBossButtonName(buttonObject.name)) continue;

                var button = buttonObject.GetComponent<Button>();
                if (button != null)
                {
                    // Navigation mode None stops the EventSystem's own navigation from reaching
                    // the button. Its click listener is also replaced with the locked-button
                    // handler.
                    button.interactable = false;

                    var navigation = button.navigation;
                    navigation.mode = Navigation.Mode.None;
                    button.navigation = navigation;
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnLockedBossButtonDown);
                }

                buttonObject.SetActive(false);
            }
        }
    }

    private void ConfigureTrialButtonNavigation()
    {
        if (doujiButton == null || tsukumoButton == null) return;

        // With only two buttons, up and down both lead to the other button, so the selection wraps
        // around.
        var firstNavigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = tsukumoButton,
            selectOnDown = tsukumoButton
        };
        doujiButton.navigation = firstNavigation;

        var secondNavigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = doujiButton,
            selectOnDown = doujiButton
        };
        tsukumoButton.navigation = secondNavigation;
    }

    private static bool IsLockedBossButtonName(string objectName)
    {
        for (int i = 0; i < LockedBossButtonNames.Length; i++)
        {
            if (objectName == LockedBossButtonNames[i]) return true;
        }
        return false;
    }

    private void RestoreTrialSelection(bool playIncorrectSfx)
    {
        if (playIncorrectSfx)
        {
            PlayIncorrectSfx();
        }

        SelectButtonByMenuIndex();
        Sync3DMenuRotation();
        RefreshAllButtonScales();
        // Set last so the next Update does not see this re-selection as a change. Without it,
        // OnSelectionChanged would run again and play the select sound.
        preSelectedObject = trialButtons[menuIndex].gameObject;
    }

    private void PlayIncorrectSfx()
    {
        if (SoundManager.Instance == null) return;
        SoundManager.Instance.PlaySFX(SfxChannel, SfxIncorrectId);
    }

    private void HideNonTrialObjects()
    {
        var scene = gameObject.scene;
        foreach (var root in scene.GetRootGameObjects())
        {
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
            {
                var go = transform.gameObject;
                for (int i = 0; i < HiddenObjectNames.Length; i++)
                {
                    if (go.name != HiddenObjectNames[i]) continue;
                    go.SetActive(false);
                    break;
                }
            }
        }
    }

    private void HandleNavigationInput()
    {
        // Only the vertical axis is read, and values below the deadzone reset the hold state.
        float moveYValue = navigate.ReadValue<Vector2>().y;

        if (Mathf.Abs(moveYValue) < NavigationAxisDeadzone)
        {
            navigationDirection = 0;
            return;
        }

        // The first push moves at once. Holding the stick moves again after 0.4 s and then every
        // 0.25 s, because each frame subtracts deltaTime from the timer.
        int input = moveYValue > 0 ? 1 : -1;
        if (navigationDirection == 0)
        {
            navigationDirection = input;
            navigationHoldTimer = NavigationInitialDelay;
            HandleMenuMove(input > 0);
            return;
        }

        // A reversal with no neutral frame in between does nothing. The stick must return inside
        // the deadzone before the new direction moves.
        if (navigationDirection != input) return;

        navigationHoldTimer -= Time.deltaTime;
        if (navigationHoldTimer >= 0f) return;

        navigationHoldTimer = NavigationRepeatDelay;
        HandleMenuMove(input > 0);
    }

    private void HandleMenuMove(bool isUp)
    {
        // Input is dropped while the 3D menu is still turning, so a new index never starts in the
        // middle of a rotation.
        if (Rotate3DMenu.Instance != null && Rotate3DMenu.Instance.IsRotating())
        {
            return;
        }

        // The index wraps in both directions. With a count of 2, up from 0 gives (0+2-1)%2 = 1 and
        // down from 1 gives (1+1)%2 = 0.
        int newIndex = isUp
            ? (menuIndex + TrialShotCount - 1) % TrialShotCount
            : (menuIndex + 1) % TrialShotCount;

        if (newIndex == menuIndex) return;

        menuIndex = newIndex;
        Sync3DMenuRotation();
        SelectButtonByMenuIndex();
        RefreshAllButtonScales();
        UpdateVideoPlayer(menuIndex);
    }

    // ===== 選択変更処理 =====
    private void OnSelectionChanged(GameObject currentSelected)
    {
        int newIndex = FindTrialButtonIndex(currentSelected);
        // Covers a null selection, such as a click on empty space, and any object that is not a
        // trial button. The player is put back on the current trial button and the incorrect sound
        // plays.
        if (newIndex < 0)
        {
            RestoreTrialSelection(true);
            return;
        }

        SoundManager.Instance.PlaySFX(SfxChannel, SfxSelectId);
        menuIndex = newIndex;
        SelectButtonByMenuIndex();
        Sync3DMenuRotation();
        UpdateVideoPlayer(newIndex);
        RefreshAllButtonScales();
    }

    private void Sync3DMenuRotation()
    {
        if (Rotate3DMenu.Instance == null) return;
        Rotate3DMenu.Instance.SetSlotIndex(menuIndex);
    }
    private int FindTrialButtonIndex(GameObject currentSelected)
    {
        if (currentSelected == null) return -1;

        var selected = currentSelected.transform;
        for (int i = 0; i < TrialShotCount; i++)
        {
            if (trialButtons[i] == null) continue;
            var button = trialButtons[i].transform;
            // A selected child of a button also counts as that button.
            if (selected == button || selected.IsChildOf(button))
            {
                return i;
            }
        }

        return -1;
    }

    private void UpdateVideoPlayer(int index)
    {
        if (currentVideoIndex == index) return;
        currentVideoIndex = index;

        // Looks under explanationMovieBack for a RawImage and resets its texture to the player's
        // target texture around the clip change.
        var rawImage = explanationMovieBack.GetComponentInChildren<RawImage>();

        // 再生前に黒くする
        if (rawImage != null)
        {
            rawImage.texture = null;
        }

        videoPlayer.clip = videoClip[index];
        videoPlayer.Play();

        // 再生開始後に再表示
        if (rawImage != null)
        {
            rawImage.texture = videoPlayer.targetTexture;
        }
    }
    public void OnDoujiButtonDown()
    {
        StartCoroutine(ProcessShotSelection(SHOT_TYPE.DOUJI));
    }

    public void OnTsukumoButtonDown()
    {
        StartCoroutine(ProcessShotSelection(SHOT_TYPE.TSUKUMO));
    }

    public void OnLockedBossButtonDown()
    {
        if (!canDecision) return;
        // Passes false below so the incorrect sound plays only once.
        PlayIncorrectSfx();
        RestoreTrialSelection(false);
    }

    

    private IEnumerator ProcessShotSelection(SHOT_TYPE selectedShot)
    {
        if (!canDecision) yield break;
        // Cleared before any yield, so double clicks or pressing both buttons start only one
        // selection. This also stops navigation in Update.
        canDecision = false;

        if (!GameFeatureGate.IsConvertShotAllowed(selectedShot))
        {
            PlayIncorrectSfx();
            // If the shot is not allowed, input is turned back on and the player stays on the
            // select screen.
            canDecision = true;
            RestoreTrialSelection(false);
            yield break;
        }

        for (int i = 0; i < TrialShotCount; i++)
        {
            if (trialButtons[i] != null)
            {
                trialButtons[i].interactable = false;
            }
        }

        if (upArrow != null)
        {
            upArrow.gameObject.SetActive(false);
        }

        if (downArrow != null)
        {
            downArrow.gameObject.SetActive(false);
        }

        SoundManager.Instance.PlaySFX(SfxChannel, SfxDecisionId);

        // The shot is applied before the closing scroll, and the next scene loads only after the
        // scroll closes plus one more second.
        ConvertShotSelectFlow.ApplySelectedShot(selectedShot);
        yield return StartCoroutine(WaitForClosingScroll());
        ConvertShotSelectFlow.LoadNextSceneAfterSelection();
    }

    private void StartArrowAnimation()
    {
        if (upArrow != null)
        {
            // Each yoyo loop fades the arrow from its alpha to 0 in 0.5 s and back, repeating
            // without end. SetLink stops the tween when the arrow's object is destroyed.
            upArrow.DOFade(0f, ArrowBlinkDuration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.Linear)
                .SetLink(upArrow.gameObject);
        }

        if (downArrow != null)
        {
            downArrow.DOFade(0f, ArrowBlinkDuration)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.Linear)
                .SetLink(downArrow.gameObject);
        }
    }

    private IEnumerator WaitForFadeIn()
    {
        yield return StartCoroutine(fade.StartFadeIn(1f));
    }

    private IEnumerator WaitForOpeningScroll()
    {
        yield return StartCoroutine(scroll.OpenScroll());
    }

    private IEnumerator WaitForClosingScroll()
    {
        yield return StartCoroutine(scroll.CloseScroll());
        yield return new WaitForSeconds(ScrollCloseWaitSeconds);
    }

    private void UpdateButtonScale(GameObject obj)
    {
        if (obj == EventSystem.current.currentSelectedGameObject)
        {
            // Moving the button to last sibling draws the enlarged button over the other one.
            obj.transform.SetAsLastSibling();
            obj.transform.DOScale(FrontButtonScale, 0.05f).SetEase(Ease.InOutElastic);
        }
        else
        {
            obj.transform.DOScale(NormalButtonScale, 0.05f).SetEase(Ease.InOutElastic);
        }
    }

    private void RefreshAllButtonScales()
    {
        for (int i = 0; i < TrialShotCount; i++)
        {
            if (trialButtons[i] != null)
            {
                UpdateButtonScale(trialButtons[i].gameObject);
            }
        }
    }

    private void SelectButtonByMenuIndex()
    {
        for (int i = 0; i < TrialShotCount; i++)
        {
            if (i == menuIndex)
            {
                // Selects the button and shows the text for menuIndex, and hides the text for
                // every other index.
                EventSystem.current.SetSelectedGameObject(trialButtons[menuIndex].gameObject);
                explanationTextObj[menuIndex].SetActive(true);
            }
            else
            {
                explanationTextObj[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Exposed through ISelectConvertSceneController along with SelectPlayerInput.
    /// </summary>
    public int MenuIndex => menuIndex;

    public PlayerInput SelectPlayerInput => input;
}
