/*
 * Runs a debug window that lets a tester change player state, saved unlock flags, static debug
 * settings, shot type, difficulty and skip mode, or jump straight to a stage scene. F12 shows or
 * hides the window, and showing it freezes scaled time. Awake, Update and OnGUI do nothing unless
 * DebugSettings.IsDebugActive is set. Update flips isMenuVisible and Time.timeScale. OnGUI builds
 * a cloned skin on first display, swaps it in around GUILayout.Window, and DrawDebugWindow calls
 * the section drawers in a fixed order. The 1x1 textures MakeTex creates for the skin are owned by
 * this component and destroyed with the skin in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

/// <summary>
/// kontsune910ver1.1/kontsune910とUIデザインを統一しつつ、
/// 必要な910ver設定（魂バースト増減や魂付与など）を統合したランタイムデバッグメニュー
/// </summary>
public class RuntimeDebugMenu : MonoBehaviour
{
    /// <summary>
    /// Shared by Update, DrawDebugWindow and LoadStage. Every path that clears it also sets
    /// Time.timeScale back to 1 so the game is not left frozen.
    /// </summary>
    private bool isMenuVisible = false;
    
    // ウィンドウ設定
    private Rect windowRect = new Rect(20, 20, 500, 680);
    /// <summary>
    /// Kept between frames because BeginScrollView returns the new offset, which must be stored
    /// back on every OnGUI pass.
    /// </summary>
    private Vector2 scrollPosition = Vector2.zero;

    // 画面を閉じるのに使用するキー（F12）
    private const Key ToggleKey = Key.F12;

    // --- 初期化 ---
    
    private void Awake()
    {
        // A disabled MonoBehaviour gets no Update or OnGUI calls from Unity, so the per-method
        // checks below only matter if the component is re-enabled.
        if (!DebugSettings.IsDebugActive)
        {
            // Shipping / Release 等では無効化
            enabled = false;
        }
    }

    // --- 更新処理 ---
    
    void Update()
    {
        if (!DebugSettings.IsDebugActive) return;

        // メニュー表示切り替え
        if (Keyboard.current != null && Keyboard.current[ToggleKey].wasPressedThisFrame)
        {
            // Opening sets the scale to 0 and closing always sets it to 1, not to the value in
            // force before opening.
            isMenuVisible = !isMenuVisible;
            Time.timeScale = isMenuVisible ? 0f : 1f;
        }

        // ポーズ中(timeScale = 0)でもマウスやキーボードの入力を検知して再描画できるように
        if (Time.timeScale == 0f)
        {
            // This runs whenever the time scale is exactly 0, including pauses this menu did not
            // cause.
            InputSystem.Update();
        }
    }

    // デバッグメニュー用のカスタムGUIスキン
    private GUISkin customSkin;

    /// <summary>
    /// Unity may call this several times per frame, once for each GUI event such as layout and
    /// repaint, so the lazy skin setup and the skin swap happen on each call.
    /// </summary>
    void OnGUI()
    {
        if (!DebugSettings.IsDebugActive) return;
        if (!isMenuVisible) return;

        // The skin and its textures are created only the first time the menu is shown, so nothing
        // is allocated if it is never opened.
        if (customSkin == null)
        {
            SetupCustomSkin();
        }

        // The previous skin is captured so other scripts' OnGUI drawing later in the frame is not
        // affected by this skin.
        GUISkin originalSkin = GUI.skin;
        if (customSkin != null)
        {
            GUI.skin = customSkin;
        }

        // ウィンドウの描画
        windowRect = GUILayout.Window(0, windowRect, DrawDebugWindow, $"910デバッグEX mini ({ToggleKey}キーで閉じる)");

        // 描画後に必ず元のスキンに戻す
        GUI.skin = originalSkin;
    }

    /// <summary>
    /// Cloning the current skin keeps every style not set here at its existing look. Each styled
    /// state gets its own 1x1 texture, which IMGUI stretches over the element. Every texture
    /// created here must also appear in OnDestroy's list, or it is never freed.
    /// </summary>
    private void SetupCustomSkin()
    {
        // 現在の標準スキンを複製してベースにする
        customSkin = UnityEngine.Object.Instantiate(GUI.skin);
        customSkin.name = "RuntimeDebugGUISkin";
        
        // --- カスタムスキンとして再定義 ---
        
        // 1. Windowの設定（明るく清潔さのあるホワイトの背景）
        // 不透明度(Alpha)を調整して半透明にしながら明るく
        customSkin.window.normal.background = MakeTex(1, 1, new Color(1f, 1f, 1f, 0.98f));
        customSkin.window.normal.textColor = Color.black;
        // onNormal reuses the same texture object as normal, which is why OnDestroy frees only the
        // normal one.
        customSkin.window.onNormal.background = customSkin.window.normal.background;
        customSkin.window.onNormal.textColor = customSkin.window.normal.textColor;
        // The order is left, right, top, bottom; the 25-pixel top leaves room for the title bar,
        // whose top 20 pixels are the drag strip set in DrawDebugWindow.
        customSkin.window.padding = new RectOffset(10, 10, 25, 10);
        
        // 2. Boxの設定（明るい枠）
        customSkin.box.normal.background = MakeTex(1, 1, new Color(0.92f, 0.92f, 0.92f, 1f));
        customSkin.box.normal.textColor = Color.black;
        
        // 3. Buttonの設定（鮮やかな青）
        Color btnBlue = new Color(0.1f, 0.5f, 1f);
        Color btnHoverBlue = new Color(0.3f, 0.7f, 1f);
        Color btnActiveBlue = new Color(0.05f, 0.4f, 0.9f);
        
        customSkin.button.normal.background = MakeTex(1, 1, btnBlue);
        customSkin.button.normal.textColor = Color.white;
        
        customSkin.button.hover.background = MakeTex(1, 1, btnHoverBlue);
        customSkin.button.hover.textColor = Color.white;
        
        customSkin.button.active.background = MakeTex(1, 1, btnActiveBlue);
        customSkin.button.active.textColor = Color.white;
        
        customSkin.button.fontStyle = FontStyle.Bold;

        // 4. Labelの設定
        customSkin.label.normal.textColor = Color.black;
        // Needed for the <b> headers and the <color> tags in the unlock status line.
        customSkin.label.richText = true;
        
        // 5. Toggleの設定
        customSkin.toggle.normal.textColor = Color.black;
        // All eight on/off, hover, active and focused states are set to black so toggle text stays
        // readable on the near-white window in any state.
        customSkin.toggle.onNormal.textColor = Color.black;
        customSkin.toggle.hover.textColor = Color.black;
        customSkin.toggle.onHover.textColor = Color.black;
        customSkin.toggle.active.textColor = Color.black;
        customSkin.toggle.onActive.textColor = Color.black;
        customSkin.toggle.focused.textColor = Color.black;
        customSkin.toggle.onFocused.textColor = Color.black;

        // 6. Scrollbarの設定（青く）
        customSkin.verticalScrollbarThumb.normal.background = MakeTex(1, 1, btnBlue);
        // Both thumbs use the same color but receive separate textures, so each one is destroyed
        // on its own.
        customSkin.horizontalScrollbarThumb.normal.background = MakeTex(1, 1, btnBlue);
        
        Color barColor = new Color(0.85f, 0.85f, 0.85f, 1f);
        customSkin.verticalScrollbar.normal.background = MakeTex(1, 1, barColor);
        customSkin.horizontalScrollbar.normal.background = MakeTex(1, 1, barColor);
    }
    
    /// <summary>
    /// Fills a width*height array with one color and uploads it with Apply. For the 1x1 calls here
    /// that is a single pixel. The caller owns the result and must Destroy it.
    /// </summary>
    private Texture2D MakeTex(int width, int height, Color col)
    {
        Color[] pix = new Color[width * height];
        for(int i = 0; i < pix.Length; i++)
        {
            pix[i] = col;
        }
        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Frees the nine textures made in SetupCustomSkin and then the cloned skin itself. This only
    /// runs if the menu was ever shown.
    /// </summary>
    void OnDestroy()
    {
        if (customSkin != null)
        {
            UnityEngine.Object.Destroy(customSkin.window.normal.background);
            UnityEngine.Object.Destroy(customSkin.box.normal.background);
            UnityEngine.Object.Destroy(customSkin.button.normal.background);
            UnityEngine.Object.Destroy(customSkin.button.hover.background);
            UnityEngine.Object.Destroy(customSkin.button.active.background);
            UnityEngine.Object.Destroy(customSkin.verticalScrollbar.normal.background);
            UnityEngine.Object.Destroy(customSkin.horizontalScrollbar.normal.background);
            UnityEngine.Object.Destroy(customSkin.verticalScrollbarThumb.normal.background);
            UnityEngine.Object.Destroy(customSkin.horizontalScrollbarThumb.normal.background);
            UnityEngine.Object.Destroy(customSkin);
        }
    }

    /// <summary>
    /// Window callback from GUILayout.Window. The sections sit inside the scroll view, while the
    /// close button comes after EndScrollView so it stays visible however far the content scrolls.
    /// </summary>
    void DrawDebugWindow(int windowID)
    {
        // Built on every pass as a copy of the label style, so rich text stays on with amber text.
        // It is used for the notes in the boss phase and skip sections.
        GUIStyle warningStyle = new GUIStyle(GUI.skin.label);
        warningStyle.normal.textColor = new Color(0.8f, 0.6f, 0f);

        // スクロールビュー
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);

        // プレイヤー操作
        DrawPlayerActionsUI();
        
        GUILayout.Space(5);

        // デバッグ設定（トグル）
        DrawDebugTogglesUI();

        GUILayout.Space(5);

        // ボス開始フェーズ設定
        DrawBossPhaseUI(warningStyle);

        GUILayout.Space(5);

        // ショット変換
        DrawConvertShotUI();

        GUILayout.Space(5);
        
        // 難易度切替
        DrawDifficultyUI();

        GUILayout.Space(5);

        // スキップ設定
        DrawSkipModeUI(warningStyle);

        GUILayout.Space(5);

        // ステージジャンプ
        DrawStageJumpUI();

        GUILayout.EndScrollView();
        
        // 最下部の余白
        GUILayout.FlexibleSpace();
        
        // Follows the same path as pressing F12 to close: hidden, and time scale back to 1.
        if (GUILayout.Button("メニューを閉じる"))
        {
            isMenuVisible = false;
            Time.timeScale = 1f;
        }

        // The 10000 width covers the full width of any window size. The 20-pixel height limits
        // dragging to the title strip.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
    }

    /// <summary>
    /// Player actions look up each component through PlayerAccess and do nothing when the lookup
    /// returns null. The unlock buttons act on GameClearStatusManager.Instance.
    /// </summary>
    private void DrawPlayerActionsUI()
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>プレイヤー操作 (即時反映)</b>", GUI.skin.label);

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("体力全回復"))
        {
            if (PlayerAccess.GetHealth() != null)
            {
                PlayerAccess.GetHealth().HealToMax();
            }
        }

        // ショット＆移動速度最大
        if (GUILayout.Button("性能最大化"))
        {
            if (PlayerAccess.GetShotManager() != null)
            {
                PlayerAccess.GetShotManager().MaximizePower();
            }

            if (PlayerAccess.GetMovement() != null)
            {
                PlayerAccess.GetMovement().MaximizeSpeed();
            }

            // Logged even when neither component was found.
            Debug.Log("プレイヤーの性能を最大化しました。");
        }

        if (GUILayout.Button("魂バーストゲージMAX（単発）"))
        {
            if (PlayerAccess.GetBombManager() != null)
            {
                PlayerAccess.GetBombManager().SetKonburstGaugeMax();
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("ボムを1個増やす"))
        {
            if (PlayerAccess.GetBombManager() != null)
            {
                PlayerAccess.GetBombManager().AddBomb();
            }
        }

        if (GUILayout.Button("魂を99999999にする"))
        {
            if (MoneyManager.Instance != null)
            {
                // Runs only when a MoneyManager instance exists; otherwise the click does nothing
                // and nothing is logged.
                MoneyManager.Instance.SetMoneyAndTarget(99999999);
                Debug.Log("[Debug] 魂を99999999に設定しました。");
            }
        }
        GUILayout.EndHorizontal();
        
        GUILayout.Space(5);
        GUILayout.Label("<b>解放状態設定 (個別)</b>", GUI.skin.label);
        
        if (GameClearStatusManager.Instance != null)
        {
            // Rebuilt on every pass, so a flag set by a button below shows as green on the next
            // GUI pass.
            GUILayout.Label($"Normalクリア: {(GameClearStatusManager.Instance.IsGameCleared() ? "<color=green>済</color>" : "未")}  Hard解放: {(GameClearStatusManager.Instance.IsHardModeUnlocked() ? "<color=green>済</color>" : "未")}  Hardクリア: {(GameClearStatusManager.Instance.IsHardModeCleared() ? "<color=green>済</color>" : "未")}\nGallery: {(GameClearStatusManager.Instance.IsGalleryUnlocked() ? "<color=green>済</color>" : "未")}  Music: {(GameClearStatusManager.Instance.IsMusicUnlocked() ? "<color=green>済</color>" : "未")}");
        }
        
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Normalクリア"))
        {
            GameClearStatusManager.Instance.UnlockGameClear();
            // Each single unlock is saved at once so the flag survives a restart.
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] Normalモードクリア状態にしました。");
        }
        if (GUILayout.Button("Gallery解放"))
        {
            GameClearStatusManager.Instance.UnlockGallery();
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] Galleryを解放しました。");
        }
        if (GUILayout.Button("Music解放"))
        {
            GameClearStatusManager.Instance.UnlockMusic();
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] Musicを解放しました。");
        }
        if (GUILayout.Button("Hard解放"))
        {
            GameClearStatusManager.Instance.UnlockHardMode();
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] Hardモードを解放しました。");
        }
        if (GUILayout.Button("Hardクリア"))
        {
            GameClearStatusManager.Instance.UnlockHardModeCleared();
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] Hardモードクリア状態にしました。");
        }
        GUILayout.EndHorizontal();
        
        if (GUILayout.Button("解放通知フラグON (テスト用)"))
        {
            GameClearStatusManager.Instance.JustUnlockedFeatures = true;
            Debug.Log("[Debug] 解放通知フラグをONにしました。Conclusionシーンでメッセージが表示されます。");
        }

        if (GUILayout.Button("クリア・解放状態をリセット"))
        {
            // No Save call follows Reset here, unlike the unlock buttons.
            GameClearStatusManager.Instance.Reset();
            Debug.Log("[Debug] ゲームのクリア状態・解放状況をすべてリセットしました。タイトルに戻ると反映されます。");
        }

        // Sets all five flags first and then saves once.
        if (GUILayout.Button("全解放して保存 (Save Test)"))
        {
            GameClearStatusManager.Instance.UnlockGameClear();
            GameClearStatusManager.Instance.UnlockGallery();
            GameClearStatusManager.Instance.UnlockMusic();
            GameClearStatusManager.Instance.UnlockHardMode();
            GameClearStatusManager.Instance.UnlockHardModeCleared();
            GameClearStatusManager.Instance.Save();
            Debug.Log("[Debug] 全ての要素を解放し、セーブデータを更新しました。");
        }

        GUILayout.EndVertical();
    }

    private void DrawDebugTogglesUI()
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>デバッグ設定 (トグル・即時反映)</b>", GUI.skin.label);

        // GUILayout.Toggle returns the current state on each pass, so writing it back updates the
        // static flags the moment they are clicked.
        DebugSettings.IsPlayerImmortal = GUILayout.Toggle(DebugSettings.IsPlayerImmortal, "プレイヤー無敵");
        DebugSettings.IsBossWeakened = GUILayout.Toggle(DebugSettings.IsBossWeakened, "ボス弱体化");
        DebugSettings.IsInfiniteKonBurst = GUILayout.Toggle(DebugSettings.IsInfiniteKonBurst, "魂バースト撃ち放題");
        DebugSettings.IsInfiniteBomb = GUILayout.Toggle(DebugSettings.IsInfiniteBomb, "ボム無限");

        GUILayout.EndVertical();
    }

    private void DrawBossPhaseUI(GUIStyle style)
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>ボス開始フェーズ</b>", GUI.skin.label);

        GUILayout.BeginHorizontal();
        // One button per enum value, labeled with its integer value. The chosen integer is stored
        // and, as the note below says, applied on the next stage jump.
        foreach (DebugSettings.BossStartPhaseValue phase in Enum.GetValues(typeof(DebugSettings.BossStartPhaseValue)))
        {
            if (GUILayout.Button($"フェーズ{(int)phase}"))
            {
                DebugSettings.BossStartPhase = (int)phase;
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.Label($"現在: フェーズ{DebugSettings.BossStartPhase}");
        GUILayout.Label("<b>※ステージジャンプ実行時に反映されます。</b>", style);
        GUILayout.EndVertical();
    }

    private void DrawConvertShotUI()
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>魂バート弾 切り替え (即時反映)</b>", GUI.skin.label);

        // 表示用スプライトは使わず、シンプルにテキストで表示する
        foreach (SHOT_TYPE shotType in Enum.GetValues(typeof(SHOT_TYPE)))
        {
            // TYPE_MAX is skipped and gets no button.
            if (shotType == SHOT_TYPE.TYPE_MAX) continue;

            string label = shotType switch
            {
                SHOT_TYPE.DOUJI => "ドウジ",
                SHOT_TYPE.TSUKUMO => "ツクモ",
                SHOT_TYPE.KUCHINAWA => "クチナワ",
                SHOT_TYPE.KURAMA => "クラマ",
                SHOT_TYPE.WADATSUMI => "ワダツミ",
                SHOT_TYPE.HAKUMEN => "ハクメン",
                _ => shotType.ToString()
            };

            // Works as a radio group. Clicking the checked entry returns false and is ignored, and
            // clicking another entry returns true and switches both the live shot and the stored
            // debug choice.
            if (GUILayout.Toggle(PlayerInfoManager.g_CONVERTSHOT == shotType, label))
            {
                PlayerInfoManager.g_CONVERTSHOT = shotType;
                DebugSettings.SelectedConvertShot = shotType;
            }
        }

        GUILayout.Space(5);
        GUILayout.Label("<b>クチナワ半チャージモード</b>", GUI.skin.label);

        // Saber counts as on only when the mode is unlocked and the active mode is Saber.
        bool saberModeEnabled =
            KuchinawaHalfChargeModeState.IsUnlocked &&
            KuchinawaHalfChargeModeState.ActiveMode == KuchinawaHalfChargeMode.Saber;

        bool nextSaberModeEnabled = GUILayout.Toggle(
            saberModeEnabled,
            "Saberモードを有効化");

        // The service is called only when the checkbox changes state. Turning it on unlocks with
        // Saber as default, and turning it off requests Normal.
        if (nextSaberModeEnabled && !saberModeEnabled)
        {
            KuchinawaHalfChargeModeService.UnlockWithSaberDefault(true);
        }
        else if (!nextSaberModeEnabled && saberModeEnabled)
        {
            KuchinawaHalfChargeModeService.RequestMode(KuchinawaHalfChargeMode.Normal, true);
        }

        string chargeModeLabel = KuchinawaHalfChargeModeState.IsUnlocked
            ? KuchinawaHalfChargeModeState.ActiveMode.ToString()
            : "未解除 (Normal固定)";
        // Adds the requested mode to the label while it has not yet been applied.
        if (KuchinawaHalfChargeModeState.PendingMode.HasValue)
        {
            chargeModeLabel += $" (適用待ち: {KuchinawaHalfChargeModeState.PendingMode.Value})";
        }

        GUILayout.Label("現在: " + chargeModeLabel);
        GUILayout.EndVertical();
    }

    private void DrawDifficultyUI()
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>難易度設定 (即時反映)</b>", GUI.skin.label);

        foreach (PlayerInfoManager.GameMode mode in Enum.GetValues(typeof(PlayerInfoManager.GameMode)))
        {
            string modeLabel = mode switch
            {
                PlayerInfoManager.GameMode.Easy => "Sweet (Easy)",
                PlayerInfoManager.GameMode.Normal => "Mild (Normal)",
                PlayerInfoManager.GameMode.Hard => "Gekikara (Hard)",
                _ => mode.ToString()
            };

            if (GUILayout.Toggle(PlayerInfoManager.g_gameMode == mode, modeLabel))
            {
                // The checked toggle returns true on every pass, so without this guard SetGameMode
                // and the log would run every frame for the current mode.
                if (PlayerInfoManager.g_gameMode != mode)
                {
                    PlayerInfoManager.SetGameMode(mode);
                    Debug.Log($"[Debug] 難易度を {modeLabel} に変更しました。");
                }
            }
        }

        GUILayout.EndVertical();
    }

    private void DrawSkipModeUI(GUIStyle style)
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>ステージスキップ設定</b>", GUI.skin.label);

        foreach (DebugSettings.SkipMode mode in Enum.GetValues(typeof(DebugSettings.SkipMode)))
        {
            string modeLabel = mode switch
            {
                DebugSettings.SkipMode.None => "スキップしない",
                DebugSettings.SkipMode.SkipZako => "ザコ戦のみスキップ",
                DebugSettings.SkipMode.SkipZakoAndMidBoss => "ザコ戦と中ボス戦をスキップ",
                _ => mode.ToString()
            };

            // Unlike the difficulty section, this writes the same value again on each pass for the
            // checked mode.
            if (GUILayout.Toggle(DebugSettings.SkipModeSetting == mode, modeLabel))
            {
                DebugSettings.SkipModeSetting = mode;
            }
        }

        GUILayout.Label("<b>※ステージジャンプ実行時に反映されます。</b>", style);
        GUILayout.EndVertical();
    }

    private void DrawStageJumpUI()
    {
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.Label("<b>ステージジャンプ</b>", GUI.skin.label);

        // Buttons are laid out three per row by enum index.
        var stages = Enum.GetValues(typeof(PlayerInfoManager.StageInfo));
        
        for (int i = 0; i < stages.Length; i++)
        {
            // A new row opens at index 0, 3, 6 and so on, closing the previous row first. With
            // seven values the rows hold indices 0–2, 3–5 and 6.
            if (i % 3 == 0)
            {
                if (i > 0) GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }

            var stage = (PlayerInfoManager.StageInfo)stages.GetValue(i);
            // Max still uses an index, so its row shows one button fewer.
            if (stage != PlayerInfoManager.StageInfo.Max)
            {
                if (GUILayout.Button(stage.ToString()))
                {
                    LoadStage(stage);
                }
            }
        }
        // Closes the last row the loop opened. The guard avoids calling EndHorizontal with no
        // matching Begin when the enum is empty.
        if (stages.Length > 0)
        {
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// The order matters: stop music, close the menu, restore time scale, reset stage info, store
    /// the chosen stage, then load.
    /// </summary>
    private void LoadStage(PlayerInfoManager.StageInfo stage)
    {
        // メニューを閉じてから遷移
        // BGM停止処理
        if (SoundManager.Instance != null) 
        {
            SoundManager.Instance.StopBGM();
        }
        
        Debug.Log($"[Debug] Jumping to stage: {stage.ToString()}");
        isMenuVisible = false;
        // Without this the new scene would start with time frozen.
        Time.timeScale = 1f;
        PlayerInfoManager.ResetInfoStage();
        // Assigned after ResetInfoStage so the reset cannot replace the chosen stage.
        PlayerInfoManager.stageInfo = stage;
        // Loads by the enum name, so each StageInfo name must match a scene name in the build.
        SceneManager.LoadScene(stage.ToString());
    }
}
