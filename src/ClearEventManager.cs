/*
 * Plays a scripted clear cutscene: after a fade-in and scroll opening, it reads a text asset line
 * by line, running bracketed commands such as [Face(...)] or [Wait(1)] that drive camera tweens,
 * face sprites, flashes, fades and sound, and shows the rest of each line in the message box.
 * Update advances one line per TextNext press, but only once the current line has shown its text.
 * ProcessLine restarts itself for blank, comment and command-only lines, so input is blocked until
 * a line with text appears. The flags isEventReady, isProcessingLine and isEventFinished gate
 * input. Once the script runs out of lines, or Pause is pressed, FinishEvent closes the scroll,
 * saves clear status and loads the Ending scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Globalization;
using UnityEngine.InputSystem;
using System.Text.RegularExpressions;
using NaughtyAttributes;


public class ClearEventManager : MonoBehaviour
{
    [Header("UI参照")]
    [SerializeField, Tooltip("会話テキストを表示するUI")]
    private TextMeshProUGUI conversationText;
    [SerializeField, Tooltip("テキストボックスの枠（Frame）")]
    private GameObject frameObject;
    [SerializeField, Tooltip("顔グラフィックを表示するUI")]
    private Image faceImage;
    /// <summary>
    /// Indexed by the integer value of FaceType, so the array order must follow the enum order.
    /// UpdateFaceImage checks the length before indexing.
    /// </summary>
    [SerializeField, ShowAssetPreview(64, 64), EnumIndex(typeof(FaceType)), Tooltip("顔グラフィックを表示するUI")]
    private Sprite[] faceSprite;

    [Header("演出用オブジェクト参照")]
    [SerializeField, Tooltip("背景画像オブジェクト（SpriteRendererを持つ）")]
    private Image backgroundImage;
    [SerializeField]
    private Sprite backgroundSprite;
    [SerializeField, Tooltip("画面を覆う白い板UI（Image）")]
    private Image whiteBoardImage;
    [SerializeField, Tooltip("主人公（千姫）の画像UI")]
    private Image chihimeImage;
    [SerializeField, Tooltip("千姫のアニメーションを管理する")]
    private ChihimeSwap chihimeSwap;

    [Header("演出用オブジェクト参照（追加）")]
    [SerializeField, Tooltip("背景画像のフェードイン・アウト用オブジェクト")]
    private Image backFadeImage;
    [SerializeField, Tooltip("フェードイン・アウト用オブジェクト")]
    private FadeIO fade;
    [SerializeField, Tooltip("巻物アニメーション用オブジェクト")]
    private ScrollAnimation scroll;

    [Header("アイリスアウト演出用")]
    [SerializeField, Tooltip("アイリスアウト用の黒い板UI（Unmaskコンポーネントを持つ）")]
    private Image irisOutImage;
    [SerializeField, Tooltip("アイリスアウト用の円形マスクUI（Unmask Targetを持つ）")]
    private RectTransform irisMaskTransform;

    [Header("イベント設定")]
    [SerializeField, Tooltip("カメラのズームイン先リスト")]
    private List<ZoomTarget> zoomTargets = new List<ZoomTarget>();
    [SerializeField, Tooltip("会話テキストファイル")]
    private TextAsset eventTextFile;

    /// <summary>
    /// Holds every raw line of the text file, including blank and comment lines, and
    /// currentTextIndex points into it.
    /// </summary>
    private List<string> textData = new List<string>();

    private int currentTextIndex = 0;
    /// <summary>
    /// Once true, input is ignored and PlayClearEvent moves on to FinishEvent.
    /// </summary>
    private bool isEventFinished = false;
    /// <summary>
    /// True while a line's commands are running. Update ignores TextNext until a line with visible
    /// text has been shown.
    /// </summary>
    private bool isProcessingLine = false;
    /// <summary>
    /// Set only after the text is loaded, so presses during the opening fade and scroll do nothing.
    /// </summary>
    private bool isEventReady = false;

    private Camera mainCamera;
    /// <summary>
    /// Captured in Start and restored by NoFace and ZoomOut. Zoom commands keep this z value so the
    /// camera stays in front of the scene.
    /// </summary>
    private Vector3 initialCameraPosition;
    private float initialCameraSize;

    PlayerInput playerInput;
    InputAction textNextAction;

    private void Awake()
    {
        playerInput = FindObjectOfType<PlayerInput>();

        if(playerInput != null)
        {
            textNextAction = playerInput.actions["TextNext"];

            InputAction pauseAction = playerInput.actions["Pause"];
            if(pauseAction != null)
            {
                pauseAction.Enable();
            }
            textNextAction.Enable();
        }
        else
        {
            Debug.LogWarning("PlayerInputコンポーネントが見つかりませんでした。ClearEventSceneを直接実行している場合、テキスト送りは機能しません。");
            // With no PlayerInput the event counts as finished at once. PlayClearEvent's wait then
            // passes right after the opening animation and goes on to FinishEvent. The flag also
            // keeps Update away from the unset textNextAction.
            isEventFinished = true;
        }
    }

    void Start()
    {
        // Camera.main must exist when Start runs, since its position and orthographic size are
        // read straight away.
        mainCamera = Camera.main;
        initialCameraPosition = mainCamera.transform.position;
        initialCameraSize = mainCamera.orthographicSize;

        if (frameObject != null)
        {
            frameObject.SetActive(false);
        }
        if (backgroundImage != null)
        {
            // The background starts black; Flash later turns it white.
            backgroundImage.color = Color.black;
        }
        if (whiteBoardImage != null)
        {
            whiteBoardImage.gameObject.SetActive(false);
            Color whiteColor = whiteBoardImage.color;
            // The board is hidden but kept fully opaque.
            whiteColor.a = 1.0f;
            whiteBoardImage.color = whiteColor;
        }
        if (chihimeImage != null)
        {
            // Chihime is fully transparent until a ChihimeMove command sets alpha to 1.
            chihimeImage.color = new Color(chihimeImage.color.r, chihimeImage.color.g, chihimeImage.color.b, 0f);
        }

        if (irisOutImage != null)
        {
            irisOutImage.gameObject.SetActive(false);
        }
        if (irisMaskTransform != null)
        {
            // The mask stays active while the black board is hidden; IrisOut turns the board on.
            irisMaskTransform.gameObject.SetActive(true);
        }

        if (faceImage != null)
        {
            faceImage.sprite = null;
            faceImage.gameObject.SetActive(false);
            // The face stays hidden and transparent until a Face command calls UpdateFaceImage.
            faceImage.color = new Color(1, 1, 1, 0);
        }

        StartCoroutine(StartEventWithAnimation());
    }

    /// <summary>
    /// Runs a 1 second fade-in, then opens the scroll, then pauses 0.5 seconds. A step is skipped
    /// if its reference is not set.
    /// </summary>
    private IEnumerator StartEventWithAnimation()
    {
        if (fade != null)
        {
            yield return StartCoroutine(fade.StartFadeIn(1f));
        }

        if (scroll != null)
        {
            yield return StartCoroutine(scroll.OpenScroll());
        }

        yield return new WaitForSeconds(0.5f);

        // Started rather than yielded, so this coroutine ends here while the event keeps running.
        StartCoroutine(PlayClearEvent());
    }


    private void Update()
    {
        // TextNext counts only after the text is loaded, before the end, and once the current line
        // is waiting with its text shown.
        if (isEventReady && !isEventFinished && !isProcessingLine)
        {
            if (textNextAction.WasPressedThisFrame()) 
            {
                // Voices and system sounds from the previous line are cut before the confirm sound
                // plays.
                SoundManager.Instance.Stop(SfxCategory.BossVoice);
                SoundManager.Instance.Stop(SfxCategory.BossVoice2);
                SoundManager.Instance.Stop(SfxCategory.BossVoice3);
                SoundManager.Instance.Stop(SfxCategory.System);

                SoundManager.Instance.PlaySFX(SfxCategory.System, (int)SFXList.Comfirm_01);
                if (currentTextIndex < textData.Count)
                {
                    currentTextIndex++;
                }
                StartCoroutine(ProcessLine());
            }
        }
        // Pause works as skip at any time until the event has finished, including during the
        // opening animation and while a line is running.
        if(playerInput != null && !isEventFinished && playerInput.actions["Pause"].WasPressedThisFrame())
        {
            Debug.Log("ポーズボタンが押されました。クリアイベントをスキップします。");
            // Tweens are killed without completing, so the camera and fades stop where they are.
            // StopAllCoroutines halts ProcessLine and PlayClearEvent, so only the FinishEvent
            // started here carries on. Setting the flag first keeps a second Pause press from
            // starting it again.
            DOTween.KillAll(false);
            isEventFinished = true;
            StopAllCoroutines();
            StartCoroutine(FinishEvent());
        }
    }

    private IEnumerator PlayClearEvent()
    {
        // If the file is missing, the flag is already set, and the empty textData makes
        // ProcessLine end the event at once.
        LoadTextData();

        // isProcessingLine, set as ProcessLine starts, blocks input until the first text line is
        // shown.
        isEventReady = true;
        StartCoroutine(ProcessLine());

        // Ended by ProcessLine running out of lines. On a Pause press this coroutine is stopped
        // instead, and Update starts FinishEvent itself.
        yield return new WaitUntil(() => isEventFinished);
        StartCoroutine(FinishEvent());
    }

    private void LoadTextData()
    {
        if (eventTextFile == null)
        {
            Debug.LogError("イベントテキストファイルが設定されていません！");
            isEventFinished = true;
            return;
        }

        // Reads until Peek reports the end, so a trailing newline does not add an extra empty
        // line. Blank lines in the middle are kept.
        StringReader reader = new StringReader(eventTextFile.text);
        while (reader.Peek() != -1)
        {
            textData.Add(reader.ReadLine());
        }
    }

    /// <summary>
    /// Takes the text between the first '(' and the last ')', splits it on commas and trims each
    /// part. For example, "ZoomIn(Boss, 1.5)" gives ["Boss", "1.5"]. Both "Wait()" and "Face" give
    /// an empty array, since the range is empty or there are no parentheses.
    /// </summary>
    private string[] ParseArgs(string commandAndArgs)
    {
        // 括弧の内容を取得
        if (commandAndArgs.Contains("(") && commandAndArgs.Contains(")"))
        {
            int startIndex = commandAndArgs.IndexOf('(') + 1;
            int endIndex = commandAndArgs.LastIndexOf(')');
            if (endIndex > startIndex)
            {
                string argsString = commandAndArgs.Substring(startIndex, endIndex - startIndex);
                // カンマで分割し、各要素の前後の空白を削除
                return argsString.Split(',').Select(s => s.Trim()).ToArray();
            }
        }
        // 引数がない場合は空の配列を返す
        return new string[0];
    }

    /// <summary>
    /// Blank lines, comment lines and lines with only commands bump the index and start a fresh
    /// ProcessLine without clearing isProcessingLine. This keeps input blocked until a line with
    /// text is reached or the script ends.
    /// </summary>
    private IEnumerator ProcessLine()
    {
        isProcessingLine = true;

        if (currentTextIndex >= textData.Count)
        {
            isEventFinished = true;
            isProcessingLine = false;
            yield break;
        }

        string currentLine = textData[currentTextIndex];

        if (string.IsNullOrWhiteSpace(currentLine))
        {
            currentTextIndex++;
            StartCoroutine(ProcessLine());
            yield break;
        }

        if (currentLine.TrimStart().StartsWith("//"))
        {
            currentTextIndex++;
            StartCoroutine(ProcessLine());
            yield break;
        }

        // Non-greedy matching takes each [..] group in order, and the text left after removing
        // them is what gets shown. For example, "[Wait(1)]Hello" runs Wait with args ["1"] and
        // then shows "Hello". A command that yields delays the commands after it and the text.
        MatchCollection matches = Regex.Matches(currentLine, @"\[(.*?)\]");
        string textToShow = Regex.Replace(currentLine, @"\[(.*?)\]", "").Trim();

        if (matches.Count > 0)
        {
            foreach (Match match in matches)
            {
                string command = match.Groups[1].Value;
                // The command name is everything before '('. A name that no case matches does
                // nothing.
                string commandName = command.Split('(')[0];
                string[] args = ParseArgs(command);

                switch (commandName)
                {
                    // The camera reset runs only when faceImage is set. Both 0.5 second tweens
                    // start together, so waiting on one and then the other ends when both are
                    // done.
                    case "NoFace":
                        if (faceImage != null)
                        {
                            faceImage.gameObject.SetActive(false);

                            // カメラを元の位置に戻Sし、ズームを解除する
                            var moveTween = mainCamera.transform.DOMove(initialCameraPosition, 0.5f).SetEase(Ease.InQuad);
                            var sizeTween = mainCamera.DOOrthoSize(initialCameraSize, 0.5f).SetEase(Ease.InQuad);
                            yield return moveTween.WaitForCompletion();
                            yield return sizeTween.WaitForCompletion();
                        }
                        break;
                    case "Face":
                        // Commands that read args[0], args[1] or args[2] without a length check
                        // throw if the script gives fewer arguments. Numbers are read with the
                        // invariant culture, so "1.5" means 1.5 on every machine.
                        string faceTypeName = args[0];
                        // The second argument is compared in lower case, so "NoZoom" and "nozoom"
                        // both skip the zoom.
                        bool noZoom = args.Length > 1 && args[1].ToLower() == "nozoom";

                        if (Enum.TryParse<FaceType>(faceTypeName, out FaceType newFaceType))
                        {
                            UpdateFaceImage(newFaceType);
                            if (noZoom) break;
                            // The character key is the FaceType name up to its first underscore,
                            // so a name like "Chihime_Smile" zooms using "Chihime".
                            string characterName = faceTypeName.Split('_')[0];
                            yield return StartCoroutine(ZoomToCharacter(characterName));
                        }
                        else
                        {
                            Debug.LogWarning("指定されたFaceType('" + faceTypeName + "')が見つかりません。");
                        }
                        break;

                    case "HideMessageBox":
                        frameObject.SetActive(false);
                        break;
                    case "BackGroundSwap":
                        if (backgroundImage != null)
                        {
                            // Switches to the single serialized backgroundSprite; this command
                            // takes no arguments.
                            backgroundImage.sprite = backgroundSprite;
                        }
                        break;

                    case "ChihimeSwap":
                        if (chihimeSwap != null)
                        {
                            // Waits a fixed 3 seconds whatever arguments are given.
                            chihimeSwap.gameObject.SetActive(true);
                            yield return new WaitForSeconds(3.0f); // アニメーションを3秒見せる
                        }
                        break;

                    case "ZoomIn":
                        string zoomName = args[0];
                        // The camera jumps instantly, then the line waits zoomDelay seconds.
                        // Targets are matched by exact name, and the first match wins.
                        float zoomDelay = float.Parse(args[1], CultureInfo.InvariantCulture);
                        ZoomTarget targetZoom = zoomTargets.FirstOrDefault(t => t.name == zoomName);
                        if (targetZoom != null)
                        {
                            // カメラをテレポートさせる
                            mainCamera.transform.position = new Vector3(targetZoom.position.x, targetZoom.position.y, initialCameraPosition.z);
                            mainCamera.orthographicSize = targetZoom.size;
                        }
                        else
                        {
                            Debug.LogWarning("指定されたZoomInの名前('" + zoomName + "')が見つかりません。");
                        }
                        yield return new WaitForSeconds(zoomDelay);
                        break;

                    case "ZoomOut":
                        float zoomOutDuration = float.Parse(args[0], CultureInfo.InvariantCulture);
                        // カメラを元の位置に戻す
                        mainCamera.transform.DOMove(initialCameraPosition, zoomOutDuration);
                        mainCamera.DOOrthoSize(initialCameraSize, zoomOutDuration);
                        yield return new WaitForSeconds(zoomOutDuration);
                        break;

                    case "Flash":
                        // The background stays white after this. The white board appears fully
                        // opaque and fades to 0 over the duration, then hides itself. For example,
                        // Flash(0.8) gives a 0.8 second fade, and the line waits the same time.
                        float flashDuration = float.Parse(args[0], CultureInfo.InvariantCulture);

                        // 1. 背景を白くする
                        if (backgroundImage != null)
                        {
                            backgroundImage.color = Color.white;
                        }

                        if (whiteBoardImage != null)
                        {
                            whiteBoardImage.gameObject.SetActive(true);
                            Color flashColor = whiteBoardImage.color;
                            flashColor.a = 1f;
                            whiteBoardImage.color = flashColor;

                            whiteBoardImage.DOFade(0, flashDuration).OnComplete(() => whiteBoardImage.gameObject.SetActive(false));
                        }

                        yield return new WaitForSeconds(flashDuration);
                        break;

                    case "ChihimeMove":
                        // The arguments are the target anchored position and the duration. Chihime
                        // becomes fully visible before the move starts.
                        float targetX = float.Parse(args[0], CultureInfo.InvariantCulture);
                        float targetY = float.Parse(args[1], CultureInfo.InvariantCulture);
                        float moveDuration = float.Parse(args[2], CultureInfo.InvariantCulture);

                        if (chihimeImage != null)
                        {
                            chihimeImage.color = new Color(chihimeImage.color.r, chihimeImage.color.g, chihimeImage.color.b, 1.0f);
                            Vector2 targetPos = new Vector2(targetX, targetY);
                            chihimeImage.rectTransform.DOAnchorPos(targetPos, moveDuration).SetEase(Ease.InQuad);
                        }
                        yield return new WaitForSeconds(moveDuration);
                        break;
                    case "IrisOut":
                        // ExecuteIrisOut returns right after starting the tween, so this case does
                        // the waiting itself.
                        float targetScale = float.Parse(args[0], CultureInfo.InvariantCulture);
                        float duration = float.Parse(args[1], CultureInfo.InvariantCulture);
                        StartCoroutine(ExecuteIrisOut(targetScale, duration));
                        yield return new WaitForSeconds(duration);
                        break;

                    case "Wait":
                        float waitTime = float.Parse(args[0], CultureInfo.InvariantCulture);
                        yield return new WaitForSeconds(waitTime);
                        break;

                    case "FadeToBlack":
                        // Alpha is reset to 0 before fading to 1. The wait happens only when
                        // backFadeImage is set.
                        float blackFadeDuration = float.Parse(args[0], CultureInfo.InvariantCulture);

                        // 暗転を開始する
                        if (backFadeImage != null)
                        {
                            backFadeImage.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
                            backFadeImage.GetComponent<Image>().DOFade(1f, blackFadeDuration);

                            // 次の処理まで待機する
                            yield return new WaitForSeconds(blackFadeDuration);
                        }
                        break;

                    // Sound関係
                    case "PlaySE":
                        if (args.Length > 0)
                        {
                            string seName = args[0];
                            if (Enum.TryParse<SFXList>(seName, out SFXList seToPlay))
                            {
                                // Stopping the System category first also cuts off the confirm
                                // sound that Update plays when this line is reached.
                                SoundManager.Instance.Stop(SfxCategory.System);
                                SoundManager.Instance.PlaySFX(SfxCategory.System, (int)seToPlay);
                            }
                            else
                            {
                                Debug.LogWarning($"PlaySEコマンドで指定されたSE名 '{seName}' がSFXListに見つかりません。");
                            }
                        }
                        else
                        {
                            Debug.LogWarning("PlaySEコマンドにSE名が指定されていません。");
                        }
                        break;

                    case "PlayBGM":
                        if (args.Length > 0)
                        {
                            string bgmName = args[0];
                            SoundManager.Instance.PlayBGM(bgmName, true);
                        }
                        else
                        {
                            Debug.LogWarning("PlayBGMコマンドにBGM名が指定されていません。");
                        }
                        break;
                }
            }
        }

        // A line with text stops here and clears isProcessingLine to wait for input. A literal
        // "\n" in the file becomes a line break. A command-only line moves straight on to the next
        // line.
        if (!string.IsNullOrEmpty(textToShow))
        {
            frameObject.SetActive(true);
            conversationText.text = textToShow.Replace("\\n", "\n");
            isProcessingLine = false;
        }
        else
        {
            currentTextIndex++;
            StartCoroutine(ProcessLine());
        }
    }

    /// <summary>
    /// アイリスアウトのアニメーションを再生するコルーチン
    /// </summary>
    private IEnumerator ExecuteIrisOut(float targetScale, float duration)
    {
        // Both references are needed. Without them only a warning is logged, and the IrisOut
        // command still waits its duration.
        if (irisOutImage != null && irisMaskTransform != null)
        {
            // 黒い板を表示させる
            irisOutImage.gameObject.SetActive(true);
            irisMaskTransform.gameObject.SetActive(true);

            // 円のスケールをアニメーションさせる
            irisMaskTransform.DOScale(targetScale, duration).SetEase(Ease.OutQuint);
        }
        else
        {
            Debug.LogWarning("IrisOutを実行しようとしましたが、UIが設定されていません。");
        }
        // The scale tween keeps running after this coroutine ends.
        yield return null; // 即座にコルーチンを終了
    }

    /// <summary>
    /// Maps the key to a Japanese name and looks up a ZoomTarget with that exact name, so
    /// zoomTargets entries must use those names. The camera then tweens over 0.5 seconds.
    /// </summary>
    private IEnumerator ZoomToCharacter(string characterName)
    {
        string japaneseCharacterName = GetJapaneseCharacterName(characterName);
        if (string.IsNullOrEmpty(japaneseCharacterName))
        {
            Debug.LogWarning($"キャラクター名 '{characterName}' に対応する日本語名が見つかりませんでした。");
            yield break;
        }

        ZoomTarget target = zoomTargets.FirstOrDefault(t => t.name == japaneseCharacterName);
        if (target != null)
        {
            // カメラを移動させる
            var moveTween = mainCamera.transform.DOMove(new Vector3(target.position.x, target.position.y, initialCameraPosition.z), 0.5f).SetEase(Ease.InQuad);
            var sizeTween = mainCamera.DOOrthoSize(target.size, 0.5f).SetEase(Ease.InQuad);

            yield return moveTween.WaitForCompletion();
            yield return sizeTween.WaitForCompletion();
        }
        else
        {
            Debug.LogWarning($"キャラクター名 '{japaneseCharacterName}' に対応するZoomTargetが見つかりませんでした。");
        }
    }

    private string GetJapaneseCharacterName(string characterName)
    {
        // Matching is case-insensitive. An unknown key returns null, and ZoomToCharacter then
        // warns and skips the zoom.
        switch (characterName.ToUpper())
        {
            case "CHIHIME": return "千姫";
            case "HONEG": return "骨G";
            case "DOUJI": return "ドウジ";
            case "TSUKUMO": return "ツクモ";
            case "KUCHINAWA": return "クチナワ";
            case "KURAMA": return "クラマ";
            case "WADATSUMI": return "ワダツミ";
            case "HAKUMEN": return "ハクメン";
            default: return null;
        }
    }

    private void UpdateFaceImage(FaceType faceType)
    {
        // faceSpriteが設定されていること、かつ要素数が足りていることを確認
        if (faceImage != null && faceSprite != null && faceSprite.Length > (int)faceType)
        {
            // 1. GameObjectを有効化する
            //    クリアイベント開始時などにfalseになっている可能性があるため
            faceImage.gameObject.SetActive(true);

            // 2. enumの値を配列のインデックスに変換して、対応する画像をセットする
            faceImage.sprite = faceSprite[(int)faceType];

            // 3. 画像の色を標準（白）に戻して完全に見えるようにする
            faceImage.color = Color.white;
        }
        else
        {
            Debug.LogWarning($"FaceImageまたはFaceSpriteが正しく設定されていません。FaceType: {faceType}");
        }
    }


    
    /// <summary>
    /// 巻物を閉じ、次のシーンに進む処理
    /// </summary>
    private IEnumerator FinishEvent()
    {
        Debug.Log("クリアイベント終了。");

        // The scroll must finish closing before the clear status is saved and the Ending scene is
        // requested, in that order.
        SoundManager.Instance.StopBGM();
        if (scroll != null)
        {
            yield return StartCoroutine(scroll.CloseScroll());
        }

        GameClearStatusManager.Instance.Save();

        LoadingScene.Instance.LoadNextScene("Ending");
    }
}
