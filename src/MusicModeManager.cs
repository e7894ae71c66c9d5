/*
 * Drives a grid of music buttons. The buttons are collected once from a parent, wired for pointer
 * and Submit input, and labelled from a music database. Short presses and pointer taps both go to
 * PlayOrPauseTrack, which starts a track, toggles pause on the one already playing, or ignores a
 * locked track. Holding for one second calls StopMusic instead, and the following release or click
 * is swallowed. Each track's playback time is saved when another track replaces it, so returning
 * to it resumes there. The selected button's overlay mark is tweened by AnimateTransition and then
 * settled by UpdateOverlayImages from _currentPlayingIndex and _isPaused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;

// 音楽モード管理の実装
public class MusicModeManager : MonoBehaviour
{

    [Header("UI Components")]
    [SerializeField] [Tooltip("MusicButtonsオブジェクト（GridLayoutGroupがついている親）")]
    private Transform musicButtonsParent; // MusicButtonsオブジェクトを指定

    [Header("Data")]
    [SerializeField]
    private MusicDatabase musicDatabase;

    [Header("Icons")]
    [SerializeField]
    private Sprite playMark;   // 再生ボタン
    [SerializeField]
    private Sprite pauseMark;  // 一時停止ボタン
    [SerializeField]
    private Sprite stopMark;   // ストップボタン（長押し）

    // 楽曲ボタン情報
    private List<Button> _buttons = new List<Button>();
    /// <summary>
    /// Parallel to _buttons: entry i holds every text component under button i, and all of them
    /// receive the same title.
    /// </summary>
    private List<TextMeshProUGUI[]> _buttonTexts = new List<TextMeshProUGUI[]>();
    /// <summary>
    /// Holds null for buttons without an "Overlay" child so that indexes stay aligned with
    /// _buttons; AnimateTransition and UpdateOverlayImages skip those null entries.
    /// </summary>
    private List<Image> _overlayImages = new List<Image>();

    // 音楽モードの状態管理
    private int _currentPlayingIndex = -1; // 現在再生中の楽曲インデックス
    /// <summary>
    /// Resolved again on every OnEnable; Update reads only _submitAction.
    /// </summary>
    private PlayerInput _playerInput;
    private InputAction _submitAction; // Submitアクション参照
    /// <summary>
    /// Only meaningful while _currentPlayingIndex is not -1; StopMusic and OnEnable clear it.
    /// </summary>
    private bool _isPaused = false; // 現在一時停止中か
    
    // 長押し検出用
    private float _submitPressTimer = 0f;
    /// <summary>
    /// Stays true after a long-press stop until the next StartPress, which makes the release and
    /// the pointer click of the same hold skip PlayOrPauseTrack.
    /// </summary>
    private bool _isLongPressDetected = false;

    // 入力状態管理（誤作動防止）
    private bool _isInputActive = false;
    /// <summary>
    /// Compared against the EventSystem selection every frame, so a cursor move is handled once, in
    /// the frame it happens.
    /// </summary>
    private GameObject _lastSelectedObj = null; // 最後に選択されたオブジェクトを記憶

    // 現在実行中のトランジションアニメーション
    private Tween _currentTransitionTween = null;

    /// <summary>
    /// Seconds used by every tween in AnimateTransition.
    /// </summary>
    private const float ANIMATION_DURATION = 0.3f; // アニメーション時間

    // 各楽曲の再生位置を保存
    private float[] _playbackPositions;

    /// <summary>
    /// Runs once, so the button lists, event triggers and navigation are fixed for the object's
    /// lifetime; OnEnable only relabels and resets state.
    /// </summary>
    void Awake()
    {
        // 子オブジェクトからボタンをリストアップと設定
        if (musicButtonsParent != null)
        {
            // Counts only children that carry a Button, so it matches the position in _buttons
            // rather than the sibling index.
            int index = 0;
            foreach (Transform child in musicButtonsParent)
            {
                Button btn = child.GetComponent<Button>();
                if (btn != null)
                {
                    _buttons.Add(btn);
                    _buttonTexts.Add(child.GetComponentsInChildren<TextMeshProUGUI>());
                    
                    // マーク表示用の画像を取得（Hierarchy上の "Overlay" を参照）
                    Transform overlay = child.Find("Overlay");
                    if (overlay != null)
                    {
                        _overlayImages.Add(overlay.GetComponent<Image>());
                    }
                    else
                    {
                        // A null placeholder, not a skip, keeps overlay index i paired with button
                        // i.
                        _overlayImages.Add(null);
                    }

                    // マウスなどのイベント設定
                    // ボタンに EventTrigger がついているか確認
                    EventTrigger events = btn.gameObject.GetComponent<EventTrigger>();
                    if (events == null)
                    {
                        // An existing EventTrigger keeps its own entries, and the three entries
                        // below are appended to them.
                        events = btn.gameObject.AddComponent<EventTrigger>();
                    }

                    // ループ内参照回避のため currentIndex を使用
                    int currentIndex = index;

                    // PointerDown
                    EventTrigger.Entry entryDown = new EventTrigger.Entry();
                    entryDown.eventID = EventTriggerType.PointerDown;
                    // The lambda captures currentIndex, a fresh copy made on each iteration, so
                    // each button reports its own index.
                    entryDown.callback.AddListener((data) => { OnPointerDown(currentIndex); });
                    events.triggers.Add(entryDown);

                    // PointerUp
                    EventTrigger.Entry entryUp = new EventTrigger.Entry();
                    entryUp.eventID = EventTriggerType.PointerUp;
                    entryUp.callback.AddListener((data) => { OnPointerUp(currentIndex); });
                    events.triggers.Add(entryUp);

                    // PointerClick
                    EventTrigger.Entry entryClick = new EventTrigger.Entry();
                    entryClick.eventID = EventTriggerType.PointerClick;
                    entryClick.callback.AddListener((data) => { OnPointerClick(currentIndex); });
                    events.triggers.Add(entryClick);

                    // Advanced only for children with a Button, in step with _buttons.Count.
                    index++;
                }
            }
        }

        if (_buttons.Count > 0)
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                Navigation nav = _buttons[i].navigation;
                // Explicit mode means only the four links set here move the cursor. Left and right
                // wrap through the whole list, so with 10 buttons index 0 goes left to 9 and index
                // 9 goes right to 0, crossing rows.
                nav.mode = Navigation.Mode.Explicit;

                // 左右の設定
                nav.selectOnLeft = (i > 0) ? _buttons[i - 1] : _buttons[_buttons.Count - 1];  // 左端なら右端へ
                nav.selectOnRight = (i < _buttons.Count - 1) ? _buttons[i + 1] : _buttons[0]; // 右端なら左端へ

                // 上下の設定
                // 一段に4個並んでいる前提 (Index / 4) の商で行判定
                int buttonsPerRow = 4;

                // 上ボタン: 2行目以降（Index >= 4）で有効
                nav.selectOnUp = (i >= buttonsPerRow) ? _buttons[i - buttonsPerRow] : null;
                    
                // 下ボタン: 下の行にボタンがある場合に有効
                nav.selectOnDown = (i + buttonsPerRow < _buttons.Count) ? _buttons[i + buttonsPerRow] : null;
                    

                // Navigation is a struct, so the edited copy must be assigned back. Up and down
                // assume four per row: with 10 buttons, index 5 goes up to 1 and down to 9, while
                // index 6 gets no down link because 10 is past the end.
                _buttons[i].navigation = nav;
            }
        }

        // 再生位置配列の初期化
        if (musicDatabase != null)
        {
            // One saved time per database item, all starting at zero. It stays null without a
            // database, but PlayOrPauseTrack returns before touching it in that case.
            _playbackPositions = new float[musicDatabase.items.Count];
        }
    }


    /// <summary>
    /// Prefers the PlayerInput on the player object and falls back to any PlayerInput in the scene;
    /// with neither, Submit handling is skipped and only pointer input works.
    /// </summary>
    void OnEnable()
    {
        // 入力アクションのセットアップ
        if (GameManager.Instance != null && PlayerAccess.GetGameObject() != null)
        {
            _playerInput = PlayerAccess.GetGameObject().GetComponent<PlayerInput>();
        }
        if (_playerInput == null)
        {
            _playerInput = FindObjectOfType<PlayerInput>();
        }
        
        if (_playerInput != null)
        {
            _submitAction = _playerInput.actions["Submit"];
        }

        // Runs on every enable so a hard-mode clear gained since the last visit unlocks the masked
        // title.
        RefreshTrackList();

        // 1曲目のボタンを選択状態に
        if (_buttons.Count > 0)
        {
            EventSystem.current.SetSelectedGameObject(_buttons[0].gameObject);
        }
        // 再生状態と入力状態を初期化してマークの見た目を戻しておく処理
        _currentPlayingIndex = -1;
        // Starts from a clean state with nothing playing; OnDisable already stopped the BGM and
        // zeroed the saved times.
        _isPaused = false;
        _submitPressTimer = 0f;
        _isLongPressDetected = false;
        _isInputActive = false;

        // Draws the play mark on the newly selected first button and hides every other overlay.
        UpdateOverlayImages();
    }

    /// <summary>
    /// Leaving the mode kills any transition, stops the BGM and forgets all saved times, so every
    /// track starts from zero on the next visit.
    /// </summary>
    void OnDisable()
    {
        // 実行中のアニメーションを即時かつ完全に終了（コールバックを実行させないことでマークを残さない）
        if (_currentTransitionTween != null && _currentTransitionTween.IsActive())
        {
            // Kill(false) does not invoke OnComplete, so UpdateOverlayImages is not run from here,
            // but the OnKill callback still destroys the fading clone.
            _currentTransitionTween.Kill(false);
            _currentTransitionTween = null;
        }
        
        // 非アクティブ化時にBGMを停止
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Stop(SoundManager.PlayType.BGM);
        }

        if (_playbackPositions != null)
        {
            // Zeroes every slot; the array itself is kept for the next enable.
            System.Array.Clear(_playbackPositions, 0, _playbackPositions.Length);
        }
    }
    
    // テキストの更新を管理する処理
    void RefreshTrackList()
    {
        // ゲームクリアステータスの参照
        bool isHardModeCleared = false;
        // Without a GameClearStatusManager, index 17 stays masked here, although PlayOrPauseTrack
        // would still let it play.
        if (GameClearStatusManager.Instance != null)
        {
            isHardModeCleared = GameClearStatusManager.Instance.IsHardModeCleared();
        }

        if (musicDatabase == null)
        {
            return;
        }

        // Walks the smaller of the item count and the button count; buttons beyond the database
        // keep whatever text they already have.
        for (int i = 0; i < musicDatabase.items.Count; i++)
        {
            // データベースの項目数よりボタンが多い場合などの対策
            if (i >= _buttons.Count) break;

            // クリアしていないかつ対象の番号がDetermination = 17の場合
            // クリア状態に応じてテキストを変更
            if (i == 17 && !isHardModeCleared)
            {
                // Index 17 shows a masked title until hard mode is cleared; PlayOrPauseTrack
                // refuses to play it under the same condition.
                SetButtonText(i, "？？？");
            }
            else
            {
                SetButtonText(i, musicDatabase.items[i].musicName);
            }
        }
    }

    // ボタン内のTextの配列の一つにテキストをセットする処理
    void SetButtonText(int index, string text)
    {
        // Out-of-range indexes are ignored.
        if (index < 0 || index >= _buttonTexts.Count) return;
        
        var textComponents = _buttonTexts[index];
        if (textComponents == null) return;

        foreach(var txt in textComponents)
        {
            if(txt != null) txt.text = text;
        }
    }

    // 毎フレームの入力処理
    void Update()
    {
        HandleInput();
    }
    
    // 入力や待機のタイマー処理
    void HandleInput()
    {
        // --- Submit Action Handling ---
        if (_submitAction != null)
        {
            // ボタン押下を検知
            if (_submitAction.WasPressedThisFrame())
            {
                // A new press restarts the hold timer and clears the long-press latch.
                StartPress();
            }
            
            // ボタン解除を検知
            if (_submitAction.WasReleasedThisFrame())
            {
                // A release counts only while a press is active. Because OnEnable clears
                // _isInputActive, a button still held when the mode opens does not trigger a play.
                if (_isInputActive)
                {
                    EndPress();
                    
                    // カウントしてから1秒経ってない場合
                    // 長押しでなければ決定処理（通常の決定）
                    if (!_isLongPressDetected)
                    {
                        // A short press (under one second) plays or pauses whatever button is
                        // selected.
                        HandleSubmitRelease();
                    }
                }
            }
        }
        
        // ボタン押下時間のカウント
        if (_isInputActive)
        {
            // Unscaled time keeps the hold timer running when Time.timeScale is 0. Pointer down
            // also sets _isInputActive, so a held mouse or touch stops music the same way.
            _submitPressTimer += Time.unscaledDeltaTime;
            //カウントが1秒に達したら
            if (_submitPressTimer >= 1.0f && !_isLongPressDetected)
            {
                // Latched so the stop fires once per hold; the latch also blocks the release and
                // click that end this hold.
                _isLongPressDetected = true;
                
                // 現在カーソルがあるボタンで停止実行するか否か判定
                GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
                int index = -1;
                if (selectedObj != null)
                {
                    index = _buttons.FindIndex(b => b.gameObject == selectedObj);
                }
                
                // Decides whether the stopped track rewinds. Example: track 3 is playing. With the
                // cursor on button 3, its saved time is reset to zero. With the cursor on button
                // 5, track 3's current time is saved so it can resume later.
                bool isCursorOnPlaying = (index != -1 && index == _currentPlayingIndex);
                
                StopMusic(isCursorOnPlaying);
                // SEを再生
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, (int)SFXType.CANCEL);
                
                Debug.Log("Music Stopped (Long Press)");
            }
        }

        // --- Button Highlight Transition ---
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != _lastSelectedObj)
        {
            // Any change of selection, including to null or to an object outside the grid,
            // triggers a redraw.
            _lastSelectedObj = EventSystem.current.currentSelectedGameObject;
            
            // 実行中のアニメーションを強制終了（これによりアニメーション中の見た目のまま固定され、後続のリセット処理が走らなくなる）
            if (_currentTransitionTween != null && _currentTransitionTween.IsActive())
            {
                // Killing leaves the overlay at its mid-tween look, but UpdateOverlayImages right
                // after resets sprite, colour and scale for every button.
                _currentTransitionTween.Kill(false);
                _currentTransitionTween = null;
            }

            UpdateOverlayImages();
        }
    }

    private void StartPress()
    {
        _isInputActive = true;
        _submitPressTimer = 0f;
        _isLongPressDetected = false;
    }

    private void EndPress()
    {
        // Only the active flag is cleared; the timer and the latch are left for the next
        // StartPress to reset.
        _isInputActive = false;
    }

    // カーソルがついているときの制御処理
    void HandleSubmitRelease()
    {
        // Uses the EventSystem selection rather than the pressed button, so Submit acts on
        // wherever the cursor is.
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if (selectedObj == null) return;

        // 選択中のボタンを特定
        int index = _buttons.FindIndex(b => b.gameObject == selectedObj);
        
        // Selections that are not music buttons are ignored.
        if (index != -1)
        {
            // 音楽再生のトリガー処理
            PlayOrPauseTrack(index);
        }
    }
    
    // ボタン直押しにも対応
    void OnPointerDown(int index)
    {
        // The index is unused because the hold timer is shared between pointer and Submit input.
        StartPress();
    }

    void OnPointerUp(int index)
    {
        EndPress();
    }

    void OnPointerClick(int index)
    {
        // 長押し検知していなければタップ処理 
        if (!_isLongPressDetected)
        {
            // A click arrives after pointer up; a hold that already reached one second leaves the
            // latch set, so its click does nothing.
            PlayOrPauseTrack(index);
        }
    }

    // 音楽の制御処理
    void PlayOrPauseTrack(int index)
    {
        // 長押し停止直後のクリックは無視する
        if (_isLongPressDetected) return;

        // Determination (Index 17) のロック解除
        if (index == 17 && GameClearStatusManager.Instance != null && !GameClearStatusManager.Instance.IsHardModeCleared())
        {
            // A locked track returns before any sound, state change or animation.
            return; // 再生させない
        }

        if (musicDatabase == null)
        {
            return;
        }
        // Buttons beyond the database size do nothing.
        if (index >= musicDatabase.items.Count)
        { 
            return;
        }

        // タップ時にもトランジションを強制終了（見た目の固定用）
        if (_currentTransitionTween != null && _currentTransitionTween.IsActive())
        {
            // Stops the previous transition so its clone is destroyed through OnKill before a new
            // transition is stored below.
            _currentTransitionTween.Kill(false);
        }

        // 1. 同じボタンが選択されている場合
        if (_currentPlayingIndex == index)
        {
            // Pressing the playing track toggles pause without touching its saved time.
            if (_isPaused)
            {
                // 一時停止 -> 再生（ポーズ解除）
                SoundManager.Instance.UnPauseBGM(); // UnPauseBGMを使用
                
                _isPaused = false;
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 47);
            }
            else
            {
                // 再生 -> 一時停止
                SoundManager.Instance.PauseBGM();
                
                _isPaused = true;
                SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 47);
            }
        }
        else
        {
            // 2. 別のボタン（または未再生）が操作された場合
            
            // 再生中の曲があれば時間を保存
            if (_currentPlayingIndex != -1)
            {
                // Records the outgoing track's time before the new track replaces the BGM source's
                // clip.
                SaveCurrentPlaybackTime();
            }
            
            // 楽曲の再生を行う
            MusicDatabase.MusicData data = musicDatabase.items[index];
            
            // Hard Mode Determination（専用アセット）の再生処理
            if (data.fullVersionClip != null)
            {
                // BGMスロットのソースを取得して直接クリップを差し替え＆再生
                AudioSource bgmSource = SoundManager.Instance.GetAudioSource(SoundManager.PlayType.BGM);
                // A track with its own clip bypasses the ID-based path and is played directly on
                // the BGM source, looping, with the seek done after Play.
                bgmSource.loop = true;
                bgmSource.clip = data.fullVersionClip;
                bgmSource.Play();
                // 保存された位置からシーク
                bgmSource.time = _playbackPositions[index];
            }
            else
            {
                // 通常の音楽（エナムで指定されたID）の再生。非同期ロードの完了後にシークする
                StartCoroutine(PlayBgmFromSavedTime((int)data.musicId, _playbackPositions[index]));
            }
            
            // Set right away, even though the ID-based path starts its coroutine and seeks later.
            _currentPlayingIndex = index;
            _isPaused = false;

            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 47);
        }

        // 表示（共通処理）
        if (gameObject.activeInHierarchy)
        {
            // 再生中なら再生マーク、一時停止中なら一時停止マーク
            Sprite mark = _isPaused ? pauseMark : playMark;
            // The tween flashes the state just entered (the play mark when starting or resuming,
            // the pause mark when pausing). When it completes, UpdateOverlayImages swaps in the
            // opposite icon, the action the next press would take.
            _currentTransitionTween = AnimateTransition(index, mark);
        }
        else
        {
            // 非アクティブ時はアニメーションなしで即座に更新
            UpdateOverlayImages();
        }
    }
    
    // 停止処理
    void StopMusic(bool resetTime = true)
    {
        // ストップ時の再生位置の保存
        if (resetTime && _currentPlayingIndex != -1)
        {
            // カーソルが再生中の曲にあるなら0に戻す
            _playbackPositions[_currentPlayingIndex] = 0f;
        }
        else if (!resetTime && _currentPlayingIndex != -1)
        {
            // それ以外はここで保存
            SaveCurrentPlaybackTime();
        }

        // BGM（音楽）を停止
        if (SoundManager.Instance != null)
        {
            // Before stopping, the saved times are settled. With resetTime the playing track's
            // slot is zeroed; otherwise its current time is saved so it can resume later.
            SoundManager.Instance.Stop(SoundManager.PlayType.BGM);
        }
        
        // After a stop no track counts as playing, so the next press on any button, the old one
        // included, goes through the start branch.
        _currentPlayingIndex = -1;
        _isPaused = false;

        // 実行中のアニメーションを終了（2回目以降のストップ時も同様）
        if (_currentTransitionTween != null && _currentTransitionTween.IsActive())
        {
            _currentTransitionTween.Kill(false);
        }

        // ストップマークのアニメーション再生
        GameObject selectedObj = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        // The stop mark is drawn on the selected button, which may not be the button of the track
        // that was stopped.
        int index = -1;
        if (selectedObj != null)
        {
            index = _buttons.FindIndex(b => b.gameObject == selectedObj);
        }

        if (index != -1)
        {
            // Hierarchyが有効な場合のみアニメーションを実行する
            // アクティブでない中でDOTween Sequenceを開始しないため
            if (gameObject.activeInHierarchy)
            {
                _currentTransitionTween = AnimateTransition(index, stopMark);
            }
            else
            {
                // When the object is inactive or the selection is not a music button, the overlays
                // are settled without animation.
                UpdateOverlayImages();
            }
        }
        else
        {
            UpdateOverlayImages();
        }
    }
    
    // BGM のロードと再生開始を待ってから保存された位置へシークする処理
    IEnumerator PlayBgmFromSavedTime(int musicId, float time)
    {
        // The seek must wait for the load and play to finish, or the time would be set on the
        // previous clip; a track never played before seeks to 0.
        yield return SoundManager.Instance.PlayBgmAndWait(musicId);

        AudioSource source = SoundManager.Instance.GetAudioSource(SoundManager.PlayType.BGM);
        if (source != null)
        {
            source.time = time;
        }
    }

    // 再生時間の保存
    void SaveCurrentPlaybackTime()
    {
        // Reads the shared BGM source, so it is correct only while that source still holds the
        // current track's clip.
        if (_currentPlayingIndex != -1 && SoundManager.Instance != null)
        {
            AudioSource source = SoundManager.Instance.GetAudioSource(SoundManager.PlayType.BGM);
            if (source != null)
            {
                _playbackPositions[_currentPlayingIndex] = source.time;
            }
        }
    }

    // オーバーレイ画像のアニメーション処理
    Tween AnimateTransition(int index, Sprite mark)
    {
        // Returns null for a button without an overlay, after settling the overlays directly;
        // callers then store null as the current tween.
        Image foregroundImg = _overlayImages[index];
        if (foregroundImg == null)
        {
            UpdateOverlayImages();
            return null;
        }

        // 背景用（フェードアウト用）に複製を作成
        GameObject backEffectObj = Instantiate(foregroundImg.gameObject, foregroundImg.transform.parent);
        backEffectObj.transform.SetAsFirstSibling(); // 前面画像の背後に配置

        Image backgroundImg = backEffectObj.GetComponent<Image>();

        // 複製オブジェクトが親のEventTriggerを拾わないように、またレイキャスト干渉を防ぐためにEventTriggerを削除
        if (backEffectObj.TryGetComponent<EventTrigger>(out var trigger))
        {
            // Destroy takes effect at the end of the frame, so the clone carries the EventTrigger
            // component briefly.
            Destroy(trigger);
        }

        // アニメーションシーケンス
        Sequence seq = DOTween.Sequence();

        // フォアグラウンド（実データ）の初期化
        foregroundImg.sprite = mark;
        foregroundImg.color = Color.white; // Alpha=1
        foregroundImg.gameObject.SetActive(true);

        // 前面画像：スケール変化
        seq.Append(foregroundImg.rectTransform.DOPunchScale(Vector3.one * 0.5f, ANIMATION_DURATION, 1, 1f));

        // 背景画像：拡大＆フェードアウト
        backgroundImg.sprite = mark;
        // While the real overlay punches to 1.5x and back, the clone grows to 2x and fades to
        // transparent over the same 0.3 seconds, leaving an expanding ghost behind it.
        backgroundImg.color = Color.white;
        backgroundImg.gameObject.SetActive(true);

        seq.Join(backgroundImg.rectTransform.DOScale(2.0f, ANIMATION_DURATION).SetEase(Ease.OutQuad)); // 拡大しながら
        seq.Join(backgroundImg.DOFade(0f, ANIMATION_DURATION).SetEase(Ease.OutQuad));

        // アニメーション完了時の後始末（OnKill で確実に破棄する）
        seq.OnKill(() =>
        {
            // OnKill fires on natural completion as well as on Kill, so the clone is destroyed in
            // both cases.
            if (backEffectObj != null)
            {
                GameObject.Destroy(backEffectObj);
            }
        });

        // 完了時に表示を確定する
        seq.OnComplete(() =>
        {
            // Settles the final icon; UpdateOverlayImages also kills any leftover tweens on the
            // overlay images.
            UpdateOverlayImages();
            _currentTransitionTween = null;
        });

        return seq;
    }
    
    // 保存された_currentPlayingIndexだけを見てオーバーレイ画像を制御する
    void UpdateOverlayImages()
    {
        // The settled overlay state comes only from the selection, _currentPlayingIndex and
        // _isPaused.
        GameObject selectedObj = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

        for (int i = 0; i < _overlayImages.Count; i++)
        {
            if (_overlayImages[i] == null) continue;
            
            // 完了直前のアニメーションコールバックによる再描画などが原因でトランジション演出がリセットされるのを防止
            if (_overlayImages[i] != null)
            {
                // Removes any tween still driving the image or its scale so it cannot override the
                // values set below.
                _overlayImages[i].DOKill();
                _overlayImages[i].rectTransform.DOKill();
            }

            // Only the selected button shows an overlay; all the others are hidden.
            bool isSelected = (_buttons[i].gameObject == selectedObj);

            if (isSelected)
            {
                // カーソルが置かれているボタンのオーバーレイを表示
                
                // 再生中の楽曲インデックスと一致するか
                if (i == _currentPlayingIndex)
                {
                    // 一致したなら、再生中 or 一時停止中かを判定
                    if (_isPaused)
                    {
                        // The icon shows the action a press would take. Example: with track 2
                        // playing, the cursor on button 2 shows pause, and after pausing it shows
                        // play. The cursor on button 4 always shows play.
                        _overlayImages[i].sprite = playMark;
                    }
                    else
                    {
                        _overlayImages[i].sprite = pauseMark;
                    }
                }
                else
                {
                    // 違ったなら、
                    // 現在再生中でない楽曲にカーソルが当たっている or
                    // どの楽曲も再生されていない状態でカーソルが当たっている
                    _overlayImages[i].sprite = playMark;
                }

                // Undoes whatever colour or scale a killed transition left behind.
                _overlayImages[i].color = Color.white;
                _overlayImages[i].rectTransform.localScale = Vector3.one;
                _overlayImages[i].gameObject.SetActive(true);
            }
            else
            {
                // カーソルが置かれていないボタンのオーバーレイを非表示
                _overlayImages[i].gameObject.SetActive(false);
            }
        }
    }
}
