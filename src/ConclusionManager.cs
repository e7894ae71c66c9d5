/*
 * Plays the ending: after a fade-in and the scroll opening, it shows six text pages over three
 * background images, irises out and in on a character portrait, bounces the title logo, optionally
 * pops an unlock notice, then closes the scroll and loads the Title scene. Every wait in
 * StartInit, StartScene and the popup takes _sceneCts, so destroying the object or pressing Pause
 * once control is allowed cancels the chain. OnSkipButtonDown then jumps straight to
 * EndConclusionScene, which is also the normal last step of StartScene.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// エンディング演出
/// </summary>
public class ConclusionManager : MonoBehaviour
{
    /// <summary>
    /// Switched on in StartInit before any animation; it holds the iris mask used at the end.
    /// </summary>
    [SerializeField]
    private GameObject UICanvas; //マスクを被せるためのキャンバス
    /// <summary>
    /// Turned off after the sixth page, so the story text and image vanish before the iris
    /// sequence.
    /// </summary>
    [SerializeField]
    private GameObject Canvas; // エンディングテキスト用のキャンバス

    /// <summary>
    /// Each fade spends half of this hiding the old content and half showing the new, e.g. 3.0
    /// gives 1.5 s out and 1.5 s in.
    /// </summary>
    [SerializeField]
    [CustomLabel("画面切り替え時のフェード時間（秒）")]
    private float fade_duraiton = 3.0f;
    [SerializeField]
    private FadeIO Fade;  // 画面切り替え時のフェード処理
    [SerializeField]
    private ScrollAnimation Scroll; // 前後の帯が閉じるアニメーション
    /// <summary>
    /// Stays false through the intro, so Pause is ignored until the scroll opens and the two-second
    /// wait ends. It is set false again on skip so the skip runs once, and before the unlock popup,
    /// where Pause only closes the popup.
    /// </summary>
    private bool canContorol = false; // プレイヤーの操作可能フラグ

    /// <summary>
    /// Scene01 to Scene06 map to 0 to 5 and index both the text array and the image array.
    /// </summary>
    private enum SceneType
    {
        Scene01 = 0,
        Scene02,
        Scene03,
        Scene04,
        Scene05,
        Scene06,
        Max,
    }
    // 表示するテキスト
    string[] text = {
        "次期妖怪王の座を巡る戦いは\r\n\r\n妖怪王の子 千姫の勝利で幕を閉じた",
        "かに思われた\r\n\r\n",
        "しかし戦いに敗れた彼女達は思い出したのだ\r\nこれは戦いではなく\r\n『魂活』だということに",
        "かくして\r\n\r\n千姫を巡る争いは\r\n\r\nまだまだ続いてゆくのであった",
        "いつしか\r\n\r\n千姫の心を射止める女性が現れる\r\n\r\nその時まで",
        "千姫はどこまでも逃げ続けるのだった",
    };
    // 表示する画像
    [SerializeField]
    private TextMeshProUGUI sceneText;
    /// <summary>
    /// Its sprite is only changed while it is fully faded out.
    /// </summary>
    [SerializeField]
    private Image sceneImage;        
    /// <summary>
    /// Together with the next two constants, GetReadingDuration sets the pause after each page: 30
    /// readable characters give 30 × 0.11 = 3.3 s, 5 give 0.55 s raised to 1.2 s, and 80 give 8.8 s
    /// capped at 7.0 s.
    /// </summary>
    private const float secondsPerReadableCharacter = 0.11f;
    private const float readingDurationMin = 1.2f;
    private const float readingDurationMax = 7.0f;

    // マスク関連
    [Header("最終演出関連")]
    [SerializeField]
    [CustomLabel("千姫くん顔画像")]
    private Image chihimeImage; // 千姫の顔画像
    [SerializeField]
    [CustomLabel("千姫くんのイーズ時間")]
    private float chihimeEaseDuration = 0.5f; // 千姫の顔を画面外から左下まで移動する時間
    [SerializeField]
    [CustomLabel("マスク画像")]
    private RectTransform maskImage; // マスクの切り閉じ判定用の画像
    /// <summary>
    /// IrisIn scales the mask up to this; IrisOut always returns it to zero.
    /// </summary>
    [SerializeField]
    [CustomLabel("マスクの目標スケール")]
    private float irisInScale = 2.2f; // マスクを広げるときの目標スケール
    /// <summary>
    /// Shared by IrisIn and IrisOut, so opening and closing take the same time.
    /// </summary>
    [SerializeField]
    [CustomLabel("マスクのスケール時間")]
    private float irisInScaleDuration = 1.0f; // マスクを広げる時間
    [SerializeField]
    [CustomLabel("テキストボックス")]
    private GameObject textBox; // ビックリマーク
    [SerializeField]
    [CustomLabel("タイトルロゴ")]
    private RectTransform titleLogo; // タイトルロゴのRectTransform
    [SerializeField]
    [CustomLabel("タイトルロゴのアニメ時間")]
    private float titleLogoAnimeDuration = 2.5f; // ロゴ演出の持続時間
    /// <summary>
    /// Upper bound on how long the portrait and text box stay up; Submit ends it earlier.
    /// </summary>
    [SerializeField]
    [CustomLabel("最終演出の待機時間")]
    private float finalWaitDuration = 2.0f; // 千姫くん演出後の待機時間

    [Header("解放通知メッセージ")]
    [SerializeField]
    [CustomLabel("メッセージウィンドウ")]
    private GameObject unlockMessageWindow;
    [SerializeField]
    [CustomLabel("メッセージテキスト")]
    private TMPro.TextMeshProUGUI unlockMessageText;
    /// <summary>
    /// Used for both the open and the close scale tween of the popup.
    /// </summary>
    [SerializeField]
    [CustomLabel("ウィンドウ表示アニメ時間")]
    private float windowAnimDuration = 0.4f;

    /// <summary>
    /// StartScene uses indices 0 to 2 (Scene01 to Scene03), so at least three sprites are needed.
    /// </summary>
    [SerializeField] private Sprite[] image; // 表示用画像

    private PlayerInput _input;
    private InputAction pause;                  // スキップ判定(Pause)
    private InputAction submit;                 // テキスト送り入力(Submit)
    /// <summary>
    /// Linked to this object's destroy token in Start, so either destruction or a skip cancels
    /// every pending await.
    /// </summary>
    private CancellationTokenSource _sceneCts;  //停止処理用
    private Sequence _logoBounceSequence;       // バウンド演出用シーケンス

    /// <summary>
    /// Cancels before disposing so tasks still waiting on the token end instead of outliving the
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        _sceneCts?.Cancel();
        _sceneCts?.Dispose();
        if (submit != null)
        {
            submit.Disable();
        }
    }

    // 初期化処理
    private void Start()
    {
        //破棄されたとき用
        _sceneCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
        StartInit().Forget();
    }

    private async UniTask StartInit()// アタッチされているPlayerInput
    {
        // Needs a PlayerInput on the same GameObject whose action map has actions named Pause and
        // Submit.
        _input = GetComponent<PlayerInput>();
        pause = _input.actions["Pause"];
        submit = _input.actions["Submit"];
        submit.Enable();
        // Image and text are set first and then made transparent, so the first StartFadeText hides
        // nothing visible and only fades the first page in.
        sceneImage.sprite = image[0]; // 最初のシーンの画像を表示
        sceneText.text = text[0]; // 最初のシーンのテキストを表示
                                                        
        UICanvas.SetActive(true); // UIキャンバスを有効化

        // 表示する画像とテキストの初期化
        await UniTask.WhenAll(
        sceneImage.DOFade(0f, 0f).ToUniTask(),
        sceneText.DOFade(0f, 0f).ToUniTask()
        );

        // Fade and scroll are run as coroutines on this component and awaited in turn, so the
        // scroll opens only after the fade-in finishes.
        await Fade.StartFadeIn(1f).ToUniTask(this);
        await Scroll.OpenScroll().ToUniTask(this); // 帯が開くアニメーション再生
        // 2秒待つ
        await UniTask.Delay(System.TimeSpan.FromSeconds(2), cancellationToken: _sceneCts.Token);

        SoundManager.Instance.PlayBGM(2);
        canContorol = true; // プレイヤーの操作を許可

        // ウィンドウ非表示
        if (unlockMessageWindow != null)
        {
            // Scale zero makes the later DOScale to 1 in ShowUnlockMessageSequence grow the window
            // from nothing.
            unlockMessageWindow.SetActive(false);
            unlockMessageWindow.transform.localScale = Vector3.zero;
        }

        // Not awaited; its cancellation is driven only by _sceneCts.
        StartScene().Forget(); // シーンの開始処理を呼び出し
    }

    // 更新処理
    private void Update()
    {
        // プレイヤーの操作が許可されていない場合は処理を行わない
        if(!canContorol) return;

        // Skipping is handled only here, so it is inert during the intro and the unlock popup.
        if (pause.WasPressedThisFrame()) // スキップボタンが押されたら
            OnSkipButtonDown();          // スキップボタンが押されたときの処理
        
    }


    // シーンを開始(固定のためSwitchで分岐)
    private async UniTaskVoid StartScene()
    {
        //背景切替
        StartFadeImage(SceneType.Scene01, fade_duraiton).Forget();
        // The image fade is not awaited and runs alongside the text fade of the same length, so
        // both swap together; pages 2, 5 and 6 change text only and keep the current image.
        await StartFadeText(SceneType.Scene01, fade_duraiton);//テキスト出力
        //時間を少し開けてから次の文章へ変える
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene01)), cancellationToken: _sceneCts.Token);


        await StartFadeText(SceneType.Scene02, fade_duraiton);
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene02)), cancellationToken: _sceneCts.Token);

        StartFadeImage(SceneType.Scene02, fade_duraiton).Forget();
        await StartFadeText(SceneType.Scene03, fade_duraiton);
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene03)), cancellationToken: _sceneCts.Token);

        StartFadeImage(SceneType.Scene03, fade_duraiton).Forget();
        await StartFadeText(SceneType.Scene04, fade_duraiton);
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene04)), cancellationToken: _sceneCts.Token);

        await StartFadeText(SceneType.Scene05, fade_duraiton);
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene05)), cancellationToken: _sceneCts.Token);

        await StartFadeText(SceneType.Scene06, fade_duraiton);
        await UniTask.Delay(System.TimeSpan.FromSeconds(GetReadingDuration(SceneType.Scene06)), cancellationToken: _sceneCts.Token);

        StopBGM();
        Canvas.SetActive(false); // エンディング演出用のキャンバスを無効化

        // アイリス・インアウト演出（霧が晴れる感じ）
        await IrisOut(99);                // アイリス・アウト（霧がかかる感じ）
        await IrisIn();                   // アイリス・イン（霧が晴れる感じ）

        chihimeImage.gameObject.SetActive(true); // 千姫の顔画像を有効化

        // 千姫に関する処理を行う
        await chihimeImage.GetComponent<RectTransform>()
            .DOAnchorPos(Vector2.zero, chihimeEaseDuration)
            .WithCancellation(_sceneCts.Token);

        textBox.SetActive(true);

         // Continues on Submit or after finalWaitDuration, whichever comes first; both waits take
         // _sceneCts, so a skip ends them.
         await UniTask.WhenAny(
            UniTask.WaitUntil(() => submit.WasPressedThisFrame(), cancellationToken: _sceneCts.Token),
            UniTask.Delay(System.TimeSpan.FromSeconds(finalWaitDuration), cancellationToken: _sceneCts.Token)
        );
        textBox.SetActive(false);

        // The second iris-out closes on the portrait; the logo bounce is then started without
        // awaiting and the following fixed delay of titleLogoAnimeDuration + 5 s (7.5 s with 2.5)
        // lets it finish before control is locked for the popup.
        await IrisOut(101);

        // ロゴバウンド演出
        PlayTitleLogoBounceAnimation();

        // バウンド演出終了後に待機
        await UniTask.Delay(System.TimeSpan.FromSeconds(titleLogoAnimeDuration + 5f), cancellationToken: _sceneCts.Token);

        // ここから先はスキップを受け付けない（解放通知は Submit か Pause で閉じる）
        canContorol = false;

        // 解放通知メッセージの表示
        await ShowUnlockMessageSequence();

        // エンディングシーン終了
        await EndConclusionScene();

    }

    /// <summary>
    /// 読む猶予時間を計算する。下限値と上限値を設ける。
    /// </summary>
    private float GetReadingDuration(SceneType sceneType)
    {
        // Only the page text is measured; the fade time itself is not part of the reading pause.
        float readableCharacterCount = GetReadableCharacterCount(text[(int)sceneType]);
        return Mathf.Clamp(readableCharacterCount * secondsPerReadableCharacter, readingDurationMin, readingDurationMax);
    }

    /// <summary>
    /// 読める文字数を計算する（改行やスペースなどの空白文字は除く）。
    /// </summary>
    private static int GetReadableCharacterCount(string pageText)
    {
        int count = 0;
        foreach (char c in pageText)
        {
            // Line breaks and spaces are ignored, so a page of only blank lines counts 0 and gets
            // the 1.2 s minimum.
            if (!char.IsWhiteSpace(c))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 画像を入れ替える処理（暗転中に入れ替え、ふんわり表示し直す）
    /// </summary>
    private async UniTask StartFadeImage(SceneType sceneType, float duration)
    {
        // Hides the old sprite first so the swap on the next line is never seen.
        await sceneImage.DOFade(0f, duration / 2).WithCancellation(_sceneCts.Token); // 前シーンの画像を隠す
        sceneImage.sprite = image[(int)sceneType];                       // 新シーンの画像を表示
        await sceneImage.DOFade(1f, duration / 2).WithCancellation(_sceneCts.Token); // 新シーンの画像をふんわり表示し直す
    }
    /// <summary>
    /// テキストを入れ替える処理（暗転中に入れ替え、ふんわり表示し直す）
    /// </summary>
    private async UniTask StartFadeText(SceneType sceneType, float duration)
    {
        // Same half-out, swap, half-in order as StartFadeImage.
        await sceneText.DOFade(0f, duration / 2).WithCancellation(_sceneCts.Token); // 前シーンのテキストを隠す
        sceneText.text = text[(int)sceneType];                      // 新シーンのテキストを表示
        await sceneText.DOFade(1f, duration / 2).WithCancellation(_sceneCts.Token); // 新シーンのテキストをふんわり表示し直す
    }
    /// <summary>
    /// 解放通知演出（表示・カーソル点滅・入力待ち・閉じる）
    /// </summary>
    private async UniTask ShowUnlockMessageSequence()
    {
        // With no manager or nothing newly unlocked, no popup is shown and StartScene goes
        // straight on to EndConclusionScene.
        if (GameClearStatusManager.Instance == null || !GameClearStatusManager.Instance.JustUnlockedFeatures)
            return;

        string baseMessage = "Normalモード初回クリア！\n" + "・ハードモード\n" + "・ギャラリーモード\n" + "・ミュージックモード\n" + "を開放しました！";
        unlockMessageText.text = baseMessage;

        // ウィンドウを表示（ポコンとポップ）
        unlockMessageWindow.SetActive(true);
        // OutBack overshoots slightly past scale 1 before settling, giving the pop effect.
        await unlockMessageWindow.transform.DOScale(1f, windowAnimDuration)
            .SetEase(Ease.OutBack)
            .WithCancellation(_sceneCts.Token);

        // 入力待機（カーソル点滅）
        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_sceneCts.Token))
        {
            // カーソル点滅を非同期でループ開始
            BlinkTextMessageCursor(baseMessage, cts.Token).Forget();

            // ボタン入力（Submit/Skip）を待つ
            await UniTask.WaitUntil(() => submit.WasPressedThisFrame() || pause.WasPressedThisFrame(), cancellationToken: cts.Token);
            
            // 入力されたら点滅をストップ
            cts.Cancel();
        }

        // 効果音を再生
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, (int)SFXList.Comfirm_01);

        // カーソル点滅は消しておく
        unlockMessageText.text = baseMessage;

        // ウィンドウを閉じる（ポコン）
        await unlockMessageWindow.transform.DOScale(0f, windowAnimDuration)
            .SetEase(Ease.InBack)
            .WithCancellation(_sceneCts.Token);
            
        // The flag is cleared only after the window closes, so a cancellation earlier in the popup
        // leaves it set.
        unlockMessageWindow.SetActive(false);

        // 二重ポップアップ防止
        GameClearStatusManager.Instance.JustUnlockedFeatures = false;
        
        // 少し余韻を持たせるため待つ
        await UniTask.Delay(System.TimeSpan.FromSeconds(0.5), cancellationToken: _sceneCts.Token);
    }

    /// <summary>
    /// 解放通知のカーソルを点滅させる
    /// </summary>
    private async UniTaskVoid BlinkTextMessageCursor(string baseMessage, CancellationToken token)
    {
        // Each half-cycle lasts 500 ms, so the marker blinks once per second;
        // SuppressCancellationThrow returns true on cancel, so the loop returns instead of
        // throwing when the popup's linked token is cancelled.
        while (!token.IsCancellationRequested)
        {
            // カーソル(▼)有り
            unlockMessageText.text = baseMessage + "▼";
            // 待つ（キャンセルされたらループ終了）
            if (await UniTask.Delay(System.TimeSpan.FromMilliseconds(500), cancellationToken: token).SuppressCancellationThrow()) return;

            // カーソル(▼)無し
            unlockMessageText.text = baseMessage;
            // 待つ（キャンセルされたらループ終了）
            if (await UniTask.Delay(System.TimeSpan.FromMilliseconds(500), cancellationToken: token).SuppressCancellationThrow()) return;
        }
    }


    /// <summary>
    /// マスクを外す（画面を広げる）
    /// </summary>
    private async UniTask IrisIn()
    {
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, 100);
        // InCubic starts slowly and speeds up as the mask opens.
        await maskImage.DOScale(irisInScale, irisInScaleDuration) // マスクのスケールを広げる
            .SetEase(Ease.InCubic)
            .WithCancellation(_sceneCts.Token);
    }

    /// <summary>
    /// マスクを掛ける（画面を狭める）
    /// </summary>
    /// <param name="clip_id">演出中に流したい音</param>
    private async UniTask IrisOut(int clip_id)
    {
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, clip_id);
        // OutCubic starts fast and slows as the mask reaches zero.
        await maskImage.DOScale(Vector3.zero, irisInScaleDuration) // マスクのスケールを縮める
            .SetEase(Ease.OutCubic)
            .WithCancellation(_sceneCts.Token);
    }

    /// <summary>
    /// エンディングシーンを終了
    /// </summary>
    private async UniTask EndConclusionScene()
    {
        // ロゴの演出中断
        if (_logoBounceSequence != null) _logoBounceSequence.Kill();

        // Awaited without _sceneCts, so it still runs after a skip has cancelled that token.
        await Scroll.CloseScroll().ToUniTask(this); // 帯が閉じるアニメーション再生

        // Music is stopped here too because a skip reaches this method without passing the earlier
        // StopBGM in StartScene.
        StopBGM();
        await SceneManager.LoadSceneAsync("Title").ToUniTask();
    }

    /// <summary>
    /// スキップボタンが押されたときの処理
    /// </summary>
    public void OnSkipButtonDown()
    {     
          // Also guards direct calls, such as from a UI button, while control is locked.
          if (!canContorol) return;

        // Cleared before cancelling, so a second Pause in the same or later frames cannot start
        // EndConclusionScene twice.
        canContorol = false;
        _sceneCts?.Cancel(); //処理中断したら停止する
        // スキップで解放通知も飛ばす（残すと次のエンディングで違うクリアの通知が出る）
        GameClearStatusManager.Instance.JustUnlockedFeatures = false;
         // Runs independently of StartScene, whose awaits are now cancelled.
         EndConclusionScene().Forget();
    }

    /// <summary>
    /// ロゴのバウンド演出
    /// </summary>
    private void PlayTitleLogoBounceAnimation()
    {
        // The five moves use 0.5 + 0.15 + 0.15 + 0.1 + 0.1 = 1.0 of titleLogoAnimeDuration: with
        // 2.5 s the logo falls for 1.25 s, rises to 150 and falls back in 0.375 s each, then rises
        // to 75 and falls in 0.25 s each.
        _logoBounceSequence = DOTween.Sequence();
        _logoBounceSequence
            .Append(titleLogo.DOAnchorPosY(0f, titleLogoAnimeDuration * 0.5f).SetEase(Ease.InQuad))
            .AppendCallback(() => {SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, 102);})
            .Append(titleLogo.DOAnchorPosY(150f, titleLogoAnimeDuration * 0.15f).SetEase(Ease.OutQuad))
            .Append(titleLogo.DOAnchorPosY(0f, titleLogoAnimeDuration * 0.15f).SetEase(Ease.InQuad))
             .AppendCallback(() => {SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, 103);})
            .Append(titleLogo.DOAnchorPosY(75f, titleLogoAnimeDuration * 0.1f).SetEase(Ease.OutQuad))
            .Append(titleLogo.DOAnchorPosY(0f, titleLogoAnimeDuration * 0.1f).SetEase(Ease.InQuad));

        // The sequence is tied to _sceneCts; EndConclusionScene also kills it through
        // _logoBounceSequence.
        _logoBounceSequence.ToUniTask(cancellationToken: _sceneCts.Token).Forget();
        
    }

     /// <summary>
    /// BGMを停止
    /// </summary>
    private void StopBGM()
    {
        // Called both after the last page and in EndConclusionScene.
        SoundManager.Instance.Stop((int)AudioChannel.MUSIC);
    }

}
