/*
 * Runs a singing boss. At start it creates lyric and call-and-response bubbles under a scene
 * canvas, binds them to named Timeline tracks, and starts the Timeline looping once the boss BGM
 * has loaded and started. Combat runs through the Phase1, Phase2 and Phase3 overrides, each
 * cycling a fixed sequence of bullet patterns until phaseCts is cancelled; the
 * OperationCanceledException is then logged and rethrown. Most patterns spawn bullets at the boss,
 * register them with AddBulletToList, and await delays on phaseCts.Token, re-checking `this ==
 * null` after awaits because the boss can be destroyed partway through. Phase 2's karaoke attack
 * shares the bKaraokePointDisplay flag with outside callers through SetKaraokePointFlag and
 * GetKaraokePointFlag.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Playables; // Playable関連
using UnityEngine.Timeline;  // Timelineのトラック操作用
using DG.Tweening.Core;

/// <summary>
/// Boss that adds Timeline-driven lyric UI, a periodic sprite flip and its own attack patterns on
/// top of BossBase.
/// </summary>
public class BossKurama : BossBase
{
    /// <summary>
    /// The two prefabs are instantiated under children of the "KuramaCanvas" object rather than
    /// under the boss. If either is unset, that bubble is never created and its Timeline tracks
    /// stay unbound.
    /// </summary>
    [Header("歌詞UI設定")]
    [SerializeField, Tooltip("クラマの歌詞を表示するUIのプレハブ")]
    private GameObject lyricBubblePrefab;
    [SerializeField, Tooltip("合いの手を表示するUIのプレハブ")]
    private GameObject ainoteBubblePrefab;

    /// <summary>
    /// Seconds between flips of sp.flipX in FlipSpriteLoop; it is read on every loop pass, so a
    /// change takes effect on the next wait.
    /// </summary>
    [Header("クラマ独自設定")]
    [SerializeField, Tooltip("スプライトをX軸で反転させる間隔（秒）")]
    private float flipInterval = 1f;

    /// <summary>
    /// These names must match the track names inside the Timeline asset exactly. A track is bound
    /// only when both its name and its track type match, so a renamed track silently stays unbound.
    /// </summary>
    [Header("Timeline Track Names")]
    [SerializeField, Tooltip("歌詞UIを有効化するActivationTrackの名前")]
    private string lyricActivationTrackName = "LyricBubbleActivationTrack";
    [SerializeField, Tooltip("歌詞テキストを制御するLyricTrackの名前")]
    private string lyricContentTrackName = "LyricContentTrack";
    [SerializeField, Tooltip("合いの手UIを有効化するActivationTrackの名前")]
    private string ainoteActivationTrackName = "AinoteActivationTrack";
    [SerializeField, Tooltip("合いの手テキストを制御するAinoteTrackの名前")]
    private string ainoteContentTrackName = "AinoteTrack";

    //--------------------------------------------------------
    //ペンライト投擲パラメータ
    //--------------------------------------------------------
    private readonly float PenLightSpawnInterval = 0.5f;         //ペンライトの生成間隔
    /// <summary>
    /// ThrowPenLight keeps spawning while its timer is at most this value. With the 0.5 s interval
    /// that gives spawns at 0, 0.5, …, 5.0 s, which is 11 rounds.
    /// </summary>
    private readonly float PenLightThrowDuration = 5f;         //ペンライトの生成時間
    /// <summary>
    /// Spawn points for the pen lights: the left point throws rightward and the right point throws
    /// leftward, and the sniping pen light uses whichever point is picked at random.
    /// </summary>
    private readonly Vector3 RightSpawnPosition = new Vector3(9, -2, 0);    //右からの投擲場所
    private readonly Vector3 LeftSpawnPosition = new Vector3(-9, -2, 0);   //左からの投擲場所

    /// <summary>
    /// Follow component on the lyric bubble, pointed at this boss's transform so the bubble tracks
    /// it on screen.
    /// </summary>
    private UIFollowTarget lyricBubbleInstance; // 生成した歌詞UIのインスタンスを保持

    /// <summary>
    /// Taken from the first PlayableDirector found in the scene, not from this object. It stays
    /// null if none exists, and later uses check for that.
    /// </summary>
    private PlayableDirector director; // Timelineを再生・制御するためのコンポーネント

    /// <summary>
    /// Bubble instances owned by this boss. They live under KuramaCanvas, so OnDestroy must destroy
    /// them explicitly or they would outlive the boss.
    /// </summary>
    private GameObject lyricBubbleGameObject;
    private GameObject ainoteBubbleGameObject;
    /// <summary>
    /// Parent for the karaoke score text, fetched from EnemyManager in Start. It stays null if
    /// EnemyManager is missing, and the text is then parented to nothing.
    /// </summary>
    private Transform bossCanvasTransform;                      //ボスをシーンに出す際にボスのキャンバスの情報を探索して取得しておく用

    /// <summary>
    /// Created lazily by the first ShootKaraokeCrossBullet and reused after that; DisplayPoint
    /// shows it and HiddenPoint hides it.
    /// </summary>
    private GameObject KaraokePointTextObj;                     //カラオケ点数表示用のテキスト情報
    [SerializeField]
    private GameObject KaraokePointTextPrefab;                  //カラオケ点数表示用のテキスト情報

    /// <summary>
    /// True while a karaoke score round is waiting to be closed. ShootKaraokeCrossBullet waits
    /// until something sets it false, and then sets it true again for the next round.
    /// </summary>
    private bool bKaraokePointDisplay;                          //カラオケ点数表示フラグ

    /// <summary>
    /// Only forwards to BossBase; kept as an override point.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// The order matters: the bubbles must exist before InitializeTimelineBindings runs, or their
    /// tracks would be bound to null objects. The Timeline is started later by the coroutine, after
    /// the BGM, not here.
    /// </summary>
    protected override void Start()
    {
        // 歌詞UIプレハブを生成し、アクティブ状態を初期化
        InitializeLyricUI();
        // Timelineの初期バインド
        InitializeTimelineBindings();
        // ★BGM再生とTimeline再生を同期させるコルーチンを開始
        StartCoroutine(PlayTimelineSyncedWithBossBgm());

        // The canvas lookup runs after the Timeline setup but before any attack starts, so
        // bossCanvasTransform is ready by the time phase 2 first shows the score.
        if (EnemyManager.Instance != null)
        {
            bossCanvasTransform = EnemyManager.Instance.GetBossCanvasTransform(); // 参照を保持
        }
        else
        {
            Debug.LogError("EnemyManagerのインスタンスが見つかりません。bossCanvasTransformが設定できませんでした。", this);
        }

        // Starts out true so the first karaoke round begins in the "score showing" state; the
        // round's wait only ends when an outside caller clears it.
        bKaraokePointDisplay = true;
        //ボスの行動を開始
        StartAction().Forget();
        //スプライトを一定感覚で反転させるメソッドを呼び出し
        FlipSpriteLoop().Forget();
    }

    /// <summary>
    /// Finds KuramaCanvas by name and places each bubble under its named child parent. Both
    /// instances start inactive because the Timeline's activation tracks decide when they appear. A
    /// missing canvas aborts both bubbles; a missing prefab or parent only skips that one.
    /// </summary>
    private void InitializeLyricUI()
    {
        /*UIを自身が持つのではなく、「KuramaCanvas」内にUIプレハブを生成し、それを配置して進行を行なう*/
        // UIの生成・配置先となる「KuramaCanvas」を検索
        GameObject kuramaCanvasObject = GameObject.Find("KuramaCanvas");

        // GameObject.Find only returns active objects, so an inactive KuramaCanvas is reported as
        // missing here too.
        if (kuramaCanvasObject == null)
        {
            Debug.LogError("シーン内に 'KuramaCanvas' という名前のCanvasオブジェクトが見つかりません！UIの生成をスキップします。", this);
            return;
        }

        // --- 1. 歌詞UIの生成と配置 ---
        if (lyricBubblePrefab != null)
        {
            // 生成先の親は KuramaCanvas の子の "KuramaLyricBubbleParent"
            Transform parentTransform = kuramaCanvasObject.transform.Find("KuramaLyricBubbleParent");
            if (parentTransform != null)
            {
                // Instantiated with the parent transform, so the bubble inherits the canvas layout
                // instead of world space.
                this.lyricBubbleGameObject = Instantiate(lyricBubblePrefab, parentTransform);
                this.lyricBubbleGameObject.SetActive(false);

                // The follow component is optional: without it the bubble still shows, but at
                // whatever position the prefab gives it.
                this.lyricBubbleInstance = this.lyricBubbleGameObject.GetComponent<UIFollowTarget>();
                if (this.lyricBubbleInstance != null)
                {
                    this.lyricBubbleInstance.SetTarget(this.transform);
                    // UIFollowTargetのOffsetやその他の追従設定は、生成されたUIのPrefab側で調整
                }
            }
            else
            {
                Debug.LogError("'KuramaCanvas'内に 'KuramaLyricBubbleParent' が見つかりません！", this);
            }
        }
        else
        {
            Debug.LogWarning("lyricBubblePrefabが設定されていません。", this);
        }


        // --- 2. 合いの手UIの生成と配置 ---
        if (ainoteBubblePrefab != null)
        {
            // 生成先の親は KuramaCanvas の子の "AinoteBubbleParent"
            Transform parentTransform = kuramaCanvasObject.transform.Find("AinoteBubbleParent");
            if (parentTransform != null)
            {
                // The call-and-response bubble gets no follow target; it stays where its parent
                // places it.
                this.ainoteBubbleGameObject = Instantiate(ainoteBubblePrefab, parentTransform);
                this.ainoteBubbleGameObject.SetActive(false);
            }
            else
            {
                Debug.LogError("'KuramaCanvas'内に 'AinoteBubbleParent' が見つかりません！", this);
            }
        }
        else
        {
            Debug.LogWarning("ainoteBubblePrefabが設定されていません。", this);
        }
    }


    /// <summary>
    /// Walks every output track of the director's TimelineAsset and binds each one whose name and
    /// type match one of the four configured pairs. Activation tracks get the whole bubble
    /// GameObject so they can toggle it; the lyric and call-and-response content tracks get the
    /// LyricDisplay and AinoteDisplayGroup components on those same objects. Unmatched tracks keep
    /// whatever binding they had.
    /// </summary>
    private void InitializeTimelineBindings()
    {
        // シーン内のPlayableDirectorコンポーネントを取得
        director = FindObjectOfType<PlayableDirector>();
        if (director == null)
        {
            Debug.LogError("PlayableDirectorがシーンに見つかりません！", this);
            return;
        }

        // The `as` cast yields null for any playable asset that is not a TimelineAsset, which is
        // treated the same as no asset at all.
        TimelineAsset timeline = director.playableAsset as TimelineAsset;
        if (timeline == null)
        {
            Debug.LogError("PlayableDirectorにTimelineAssetが設定されていません！", this);
            return;
        }

        // Timelineアセット内のすべてのトラック情報を取得
        foreach (TrackAsset track in timeline.GetOutputTracks())
        {
            // トラック名が一致するか、かつ型がActivationTrackであるかを確認
            if (track.name == lyricActivationTrackName && track is ActivationTrack)
            {
                // Content tracks below skip a null bubble silently, while activation tracks log an
                // error.
                if (lyricBubbleGameObject != null)
                {
                    director.SetGenericBinding(track, lyricBubbleGameObject); // GameObject全体をバインド
                }
                else
                {
                    Debug.LogError($"Track '{track.name}' にバインドするlyricBubbleGameObjectがnullです。", this);
                }
            }
            else if (track.name == ainoteActivationTrackName && track is ActivationTrack)
            {
                if (ainoteBubbleGameObject != null)
                {
                    director.SetGenericBinding(track, ainoteBubbleGameObject); // GameObject全体をバインド
                }
                else
                {
                    Debug.LogError($"Track '{track.name}' にバインドするainoteBubbleGameObjectがnullです。", this);
                }
            }
            // LyricTrack (実際のテキスト進行を制御) のバインド
            else if (track.name == lyricContentTrackName && track is LyricTrack)
            {
                // lyricBubbleGameObjectにアタッチされているLyricDisplayコンポーネントをバインドする
                if (lyricBubbleGameObject != null)
                {
                    // GetComponent returns null when the bubble prefab lacks LyricDisplay, and the
                    // track is then bound to nothing.
                    director.SetGenericBinding(track, lyricBubbleGameObject.GetComponent<LyricDisplay>());
                }
            }
            else if (track.name == ainoteContentTrackName && track is AinoteTrack)
            {
                if (ainoteBubbleGameObject != null)
                {
                    director.SetGenericBinding(track, ainoteBubbleGameObject.GetComponent<AinoteDisplayGroup>());
                }
            }
        }

        // 再生モードを「Loop」に設定
        director.extrapolationMode = DirectorWrapMode.Loop;
    }

    /// <summary>
    /// BGMの開始とTimelineの再生を同期させる（クラマ専用）
    /// </summary>
    private IEnumerator PlayTimelineSyncedWithBossBgm()
    {
        // まずBGMを再生
        if (SoundManager.Instance != null)
        {
            // Waits for the BGM with id 12 to load and then yields on the play call, so the
            // Timeline's time 0 lines up with the music start. Without a SoundManager both waits
            // are skipped and the Timeline starts at once.
            yield return SoundManager.Instance.EnsureBgmLoaded(12);
            yield return SoundManager.Instance.PlayBgmAndWait(12, true);
        }

        // Director may be missing if InitializeTimelineBindings found none; the music still plays
        // in that case.
        if (director == null) yield break;

        // Timelineを先頭から再生
        director.time = 0d;
        // Rewinding to 0 before Play makes the lyrics start from the top even if the director had
        // already advanced.
        director.Play();
    }

    /// <summary>
    /// Tears down everything the boss started outside its own hierarchy: the Timeline, the music
    /// channel, and both bubble instances under KuramaCanvas.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Stop is only issued while playing; a paused or stopped director is left as is.
        if (director != null && director.state == PlayState.Playing)
        {
            director.Stop();
        }

        // BGM停止
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Stop((int)AudioChannel.MUSIC);
        }

        // Unity's overloaded null check also treats already-destroyed bubbles as null, so a bubble
        // destroyed with its canvas is skipped.
        if (lyricBubbleGameObject != null)
        {
            Destroy(lyricBubbleGameObject);
        }
        if (ainoteBubbleGameObject != null)
        {
            Destroy(ainoteBubbleGameObject);
        }
    }

    /// <summary>
    /// Only forwards to BossBase; kept as an override point.
    /// </summary>
    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Toggles the sprite's flipX every flipInterval seconds until bDeath is set. The delay is tied
    /// to lifeTimeCts rather than phaseCts, so flipping continues across phase changes and stops
    /// only when that lifetime token is cancelled.
    /// </summary>
    async UniTaskVoid FlipSpriteLoop()
    {
        while (!bDeath)
        {
            // `this == null` uses Unity's destroyed-object check, so the loop exits quietly if the
            // boss was destroyed between passes.
            if (this == null) return;

            // Cancelling lifeTimeCts makes this await throw OperationCanceledException, which ends
            // the fire-and-forget task.
            await UniTask.Delay(System.TimeSpan.FromSeconds(flipInterval), cancellationToken: lifeTimeCts.Token);
            if (sp != null)
            {
                sp.flipX = !sp.flipX;
            }
        }
    }

    /// <summary>
    /// Phase 1の攻撃パターンを継続的に実行する非同期メソッド
    /// </summary>
    protected override async UniTask Phase1()
    {
        // Loops a move step and then a full Shot sequence. Each await is tied to phaseCts, so
        // cancellation interrupts whichever step is running.
        Debug.Log("フェーズ１開始");

        try
        {
            // The explicit ThrowIfCancellationRequested calls after each await turn a cancellation
            // that lands between steps into the same exception path as one inside a step.
            while (!phaseCts.Token.IsCancellationRequested)
            {
                //移動とショットを交互に行う
                await LoopMove(1.5f, 0.5f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
                await Shot().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
            }
        }
        catch (System.OperationCanceledException)
        {
            Debug.Log("Phase1が終了しました。");
            throw;
        }
    }

    /// <summary>
    /// Phase 2の攻撃パターンを継続的に実行する非同期メソッド
    /// </summary>
    protected override async UniTask Phase2()
    {
        // Starts the warning and the background dimming as fire-and-forget tasks, glides to (0,
        // 2), and then alternates the pen-light barrage with the karaoke cross attack.
        Debug.Log("フェーズ２開始");
        Warning().Forget();
        // --- 1. 世界が静まる (背景が暗くなる) ---
        GameManager.Instance.ChangeBackGroundBrightness(0.2f).ToUniTask(PlayerLoopTiming.Update, phaseCts.Token).Forget();

        try
        {
            // MoveToCenterOfOrigin kills any running transform tween first, so a leftover phase 1
            // move cannot drag the boss off the target.
            await MoveToCenterOfOrigin().AttachExternalCancellation(phaseCts.Token);
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            while (!phaseCts.Token.IsCancellationRequested)
            {

                // 両サイドからペンライトを投擲
                await ThrowPenLight().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();

                // カラオケ十字架弾と点数表示
                await ShootKaraokeCrossBullet().AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();

            }
        }
        catch (System.OperationCanceledException)
        {
            Debug.Log("Phase2が終了しました。");
            throw;
        }
        finally
        {
            // --- 2. 世界が明るくなる (背景が明るくなる) ---
            // フェーズ2はキャンセル（フェーズ移行・撃破）でしか終わらないので、終わるときにここで戻す
            GameManager.Instance?.ChangeBackGroundBrightness(1.0f).ToUniTask(PlayerLoopTiming.Update).Forget();
        }
    }

    /// <summary>
    /// Phase 3の攻撃パターンを継続的に実行する非同期メソッド
    /// </summary>
    protected override async UniTask Phase3()
    {
        Debug.Log("フェーズ３開始");

        // This opening move sits outside the try, so a cancellation during it propagates without
        // the "Phase3 ended" log.
        await MoveToCenter(1.0f).AttachExternalCancellation(phaseCts.Token);
        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        try
        {
            // One cycle is a 30-way ring repeated 10 times, a 30-way ring repeated 5 times, a
            // three-way berserk volley with a 2.5 s wait, and a one-second return to the centre.
            while (!phaseCts.Token.IsCancellationRequested)
            {
                //乱射、乱射、狂化弾、中央に移動...
                await Phase3WildlyShot(30, 10).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
                await Phase3WildlyShot(30, 5).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
                await GenerateBerserkBullet(2.5f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
                await MoveToCenter(1.0f).AttachExternalCancellation(phaseCts.Token);
                if (this == null) return;
                phaseCts.Token.ThrowIfCancellationRequested();
            }
        }
        catch (System.OperationCanceledException)
        {
            Debug.Log("Phase3が終了しました。");
            throw;
        }
    }

    /// <summary>
    /// フェーズ移行時に以前のフェーズのエフェクトやUIをクリアする
    /// </summary>
    protected override void CleanupForNextPhase()
    {
        // Runs BossBase's cleanup first and then hides the karaoke score text, which BossBase does
        // not know about.
        base.CleanupForNextPhase();
        //ボスポイントを非表示にする
        HiddenPoint();
    }

    /// <summary>
    /// 敵弾を生成し、ボスが撃つ
    /// </summary>
    protected override async UniTask Shot()
    {
        //乱射
        await WildlyShot(7f).AttachExternalCancellation(phaseCts.Token);
        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();
        //スナイプ
        await SnipeShot().AttachExternalCancellation(phaseCts.Token);
        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();
        //オリジナル
        await OriginalShot().AttachExternalCancellation(phaseCts.Token);
        if (this == null) return;
    }

    /// <summary>
    /// Fires two alternating 15-bullet fans twice, then three chains of single bullets sweeping 36°
    /// per step, and ends with a short wait. speed applies only to the fans; the chains use a fixed
    /// speed of 7, doubled in the last chain. The shared vector array is only scratch space for the
    /// current bullet's direction.
    /// </summary>
    protected override async UniTask WildlyShot(float speed)
    {
        //生成する弾の情報を取得しておく
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.BEAM_STAR);

        //360 / 2 ∴ 180 ÷ (弾の数 - 1)　弾を打つ間隔
        float degree = 180f / (15 - 1);                //扇の範囲な

        int wayNum = 15;             //弾の数

        float AttackInterval = 0.3f;       //弾を撃つ間隔

        //弾情報の配列を作成しておく
        Vector3[] vector = new Vector3[wayNum];

        // Two rounds, each made of a left-leaning fan, a 0.3 s wait, the mirrored fan, and another
        // 0.3 s wait.
        for (int i = 0; i < 2; i++)
        {
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //1stAttack-----------------------------------------------//

            for (int a = 0; a < wayNum; ++a)
            {
                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, -60f) * -this.transform.up;    //挙動変化をさせる基準方向
                vector[a] = Quaternion.Euler(0, 0, (-degree * wayNum / 2) + a * degree) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {
                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定
                    // The fire sound plays once per fan, on the first bullet, instead of once per
                    // bullet.
                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);

                }
            }


            if (this == null) return;

            //AttackInterval秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(AttackInterval), cancellationToken: phaseCts.Token);
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //2ndAttack-----------------------------------------------//

            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            for (int a = 0; a < wayNum; ++a)
            {
                phaseCts.Token.ThrowIfCancellationRequested();

                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, 60f) * -this.transform.up;    //挙動変化をさせる基準方向
                vector[a] = Quaternion.Euler(0, 0, (degree * wayNum / 2) - a * degree) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {

                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }

            }



            if (this == null) return;

            //AttackInterval秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(AttackInterval), cancellationToken: phaseCts.Token);
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();
        }

        //180 ÷ 連鎖回数　弾を打つ間隔
        float degree2 = 180 / 5;                //扇の範囲な

        int chain = 5;       //攻撃の連鎖回数

        float speed2 = 7f;       //弾速

        // The chain delay reuses the inherited DAMAGE_SFX_COOLDOWN value, so changing that
        // constant also changes the chain timing here and in SnipeShot.
        float chainInterval2 = DAMAGE_SFX_COOLDOWN;

        // Sweep one: the base is −up turned 90°, and bullet i is turned −36·i more, so five shots
        // step 0°, −36°, …, −144° from that base.
        for (int i = 0; i < chain; i++)
        {
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //1stAttack-----------------------------------------------//

            for (int a = 0; a < 1; ++a)
            {
                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, 90) * -this.transform.up;    //挙動変化をさせる基準方向
                // Only vector[0] is used in these single-bullet chains, because the inner loop
                // runs once.
                vector[a] = Quaternion.Euler(0, 0, i * -degree2) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {
                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed2);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }
            }


            if (this == null) return;

            //chainInterval2秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval2), cancellationToken: phaseCts.Token);
        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //2stAttack-----------------------------------------------//

        //1秒待つ
        await UniTask.Delay(System.TimeSpan.FromSeconds(1f), cancellationToken: phaseCts.Token);

        for (int i = 0; i < chain; i++)
        {
            phaseCts.Token.ThrowIfCancellationRequested();

            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            for (int a = 0; a < 1; ++a)
            {
                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, 90 - 180) * -this.transform.up;    //挙動変化をさせる基準方向
                vector[a] = Quaternion.Euler(0, 0, i * degree2) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {
                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed2);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }
            }


            if (this == null) return;

            //chainInterval2秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval2), cancellationToken: phaseCts.Token);
        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //2.5stAttack-----------------------------------------------//

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        // Sweep three interleaves both sides: each pass fires one double-speed bullet from the
        // −90° base, waits, then fires one from the +90° base, so five passes give ten bullets and
        // ten waits.
        for (int i = 0; i < chain; i++)
        {
            phaseCts.Token.ThrowIfCancellationRequested();

            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            for (int a = 0; a < 1; ++a)
            {
                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, -90) * -this.transform.up;    //挙動変化をさせる基準方向
                vector[a] = Quaternion.Euler(0, 0, i * degree2) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {
                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    // speed2 * 2 makes these bullets fly at 14.
                    data.SetSpeed(speed2 * 2);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }
            }

            if (this == null) return;

            //chainInterval2秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval2), cancellationToken: phaseCts.Token);

            for (int a = 0; a < 1; ++a)
            {
                //弾の方向をきめる
                Vector3 BaseDir = Quaternion.Euler(0f, 0f, 90) * -this.transform.up;    //挙動変化をさせる基準方向
                vector[a] = Quaternion.Euler(0, 0, i * -degree2) * BaseDir;  //挙動変化後の方向
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {
                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed2 * 2);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }
            }

            if (this == null) return;

            //chainInterval2秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval2), cancellationToken: phaseCts.Token);
        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        // The final 0.3 s wait gives a gap before the next pattern in Shot starts.
        await UniTask.Delay(System.TimeSpan.FromSeconds(AttackInterval), cancellationToken: phaseCts.Token);
    }

    /// <summary>
    /// 敵弾を生成し、プレイヤーに狙いを定める
    /// </summary>
    protected override async UniTask SnipeShot()
    {
        //発射する弾のPrefabの情報を取得しておく

        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.NORMAL);

        //(弾が生成される方向)
        //扇の角度 ÷ (弾の数 - 1)　弾を打つ間隔
        float degree = 30 / (3 - 1);                //扇の範囲な

        int wayNum = 3;      //1回の攻撃の弾の発射数

        int chain = 10;       //攻撃の連鎖回数

        float speed = 9f;       //弾速

        float chainInterval = DAMAGE_SFX_COOLDOWN;          //弾を撃つ間隔

        for (int i = 0; i < chain; i++)
        {
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //弾情報の配列を作成しておく
            Vector3[] vector = new Vector3[wayNum];

            for (int a = 0; a < wayNum; ++a)
            {
                //弾の方向をきめる
                Vector3 baseDir = (PlayerAccess.GetGameObject().transform.position - transform.position);
                // When the player stands exactly on the boss the difference is zero and cannot be
                // normalised, so the shot falls back to straight down.
                if (baseDir == Vector3.zero) { baseDir = Vector3.down; }
                baseDir = baseDir.normalized;
                vector[a] = Quaternion.Euler(0, 0, (-degree + a * degree)) * baseDir;
                vector[a].z = 0;

                //弾生成
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null) continue;

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //生成された弾の挙動設定
                {

                    //EnemyBulletコンポで処理をするタイプ
                    EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();
                    data.SetSpeed(speed);           //スピード設定
                    data.SetVelocity(vector[a]);    //方向ベクトルを代入
                    data.SetPower(enemyData.Attack);       //パワーを設定

                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }

            }

            if (this == null) return;

            //chainInterval秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval), cancellationToken: phaseCts.Token);
        }
    }

    /// <summary>
    /// 3秒かけて画面中央へ移動するメソッド
    /// </summary>
    async UniTask MoveToCenterOfScreen()
    {
        float duration = 3.0f;                  //How long does it take to reach a specified location?

        Vector3 target = EnemyManager.Instance.GetControlPointPos(CENTER_CONTROL_POINT_ID);

        //以前の移動処理が残作していたら削除する
        transform.DOKill();
        //DOTween方式
        await transform.DOMove(target, duration).SetLink(gameObject).ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, phaseCts.Token);

        if (this == null) return;
    }

    /// <summary>
    /// 3秒かけて原点の上へ移動するメソッド
    /// </summary>
    async UniTask MoveToCenterOfOrigin()
    {
        float duration = 3.0f;                  //How long does it take to reach a specified location?

        Vector3 target = new Vector3(0.0f, 2.0f, 0);    //中心上

        //以前の移動処理が残作していたら削除する
        transform.DOKill();
        //DOTween方式
        await transform.DOMove(target, duration).SetLink(gameObject).ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, phaseCts.Token);

        if (this == null) return;
    }

    /// <summary>
    /// 画面中央に移動し、曲がる弾を全方位に撃つ
    /// </summary>
    protected override async UniTask OriginalShot()
    {
        //生成する弾の情報を取得しておく
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_499);

        if (bullet == null)
        {
            Debug.LogError("OriginalShotで弾のPrefab(Stage04_PenLightBullet_B)が取得できませんでした。", this.gameObject);
            return;
        }

        // 画面中央に移動する
        await MoveToCenterOfScreen();

        //360 ÷ 弾の数　弾を打つ間隔
        float degree = 360f / 16;                //扇の範囲な

        int wayNum = 16;             //弾の数

        int chain = 10;      //攻撃の連鎖回数

        float chainInterval = 0.5f;          //弾を撃つ間隔

        float speed = 5f;       //弾速

        float wait_time = 9;    //何秒間生成するのを待つか

        float life_time = 6.8f;   //弾の生存時間

        //上方向のベクトルをrand度ずらしたベクトルを基準のベクトルとして扱う
        int rand = UnityEngine.Random.Range(-90, 90);

        Vector3 baseDir = Quaternion.Euler(0, 0, rand) * this.transform.up; //挙動変化をさせる基準方向

        //弾情報の配列を作成しておく
        Vector3[] vector = new Vector3[wayNum];

        for (int i = 0; i < chain; i++)
        {
            // The ring loop does not check the token itself; cancellation is picked up by the
            // checks and delay after each ring.
            if (this == null) return;

            for (int a = 0; a < wayNum; ++a)
            {
                if (this == null) return;

                //弾の方向をきめる
                vector[a] = Quaternion.Euler(0, 0, degree * a) * baseDir;
                vector[a].z = 0;

                //弾生成
                //----------------------------//
                if (bullet == null) continue;

                GameObject obj = Instantiate(bullet, this.transform.position, this.transform.rotation);
                // The bullet must carry a TurnBullet component, because data is used below without
                // a null check.
                TurnBullet data = obj.GetComponent<TurnBullet>();

                // リストに弾を登録
                AddBulletToList(obj);

                {
                    // Atan2 turns the direction into an angle from +x; the −90 makes the sprite's
                    // up axis point along the direction. Example: direction (0, 1) gives 90°, so
                    // the rotation is 0° and the bullet faces straight up.
                    float degreeFly = Mathf.Atan2(vector[a].y, vector[a].x) * Mathf.Rad2Deg;
                    data.transform.rotation = Quaternion.Euler(new Vector3(0, 0, degreeFly - 90));

                    // Even-indexed bullets turn right and odd ones left, so neighbouring bullets
                    // curl in opposite directions.
                    if (a % 2 == 0) data.SetTurnDirection(TurnBullet.eDirection.Right);
                    else data.SetTurnDirection(TurnBullet.eDirection.Left);

                    data.SetSpeed(speed);           //スピード設定
                    data.SetPower(enemyData.Attack);       //パワーを設定
                    data.SetLifeTime(life_time);
                    if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
                }
                //----------------------------//

            }

            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //chainInterval秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval), cancellationToken: phaseCts.Token);
        }

        //弾が消えるまでこの球を作らない処理
        await UniTask.Delay(System.TimeSpan.FromSeconds(wait_time), cancellationToken: phaseCts.Token);

    }

    /// <summary>
    /// 両サイドから一定時間ペンライトを投擲する
    /// </summary>
    private async UniTask ThrowPenLight()
    {

        // Timer of elapsed spawn time in seconds, advanced by PenLightSpawnInterval per round
        // instead of being read from a clock.
        float timer = 0.0f;

        //狙い撃ちペンライトの生成間隔（5秒 ÷ 3 を切り上げた2秒ごと：0, 2, 4秒の3回）
        int snipeInterval = Mathf.CeilToInt(PenLightThrowDuration / 3); //3回

        //生成するオブジェクトの情報を取得しておく
        GameObject bulletPrefab = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_PENLLIGHT_B);

        // Each round throws one pen light from each side, maybe adds a sniping one, plays one fire
        // sound and waits 0.5 s; with the ≤ test, rounds run for timer 0 through 5.0.
        while(timer <= PenLightThrowDuration)
        {
            if(this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //両サイドから生成する
            SpawnPenLight(bulletPrefab,LeftSpawnPosition,ThrowRandomPenLight.eThrowDirection.Right,phaseCts.Token);
            SpawnPenLight(bulletPrefab,RightSpawnPosition,ThrowRandomPenLight.eThrowDirection.Left,phaseCts.Token);



            //一定間隔で狙い撃つタイプも配置する
            if (timer % snipeInterval == 0)
            {
                //左右どちらかからトリッキーペンライトをSPAWNさせる
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    SpawnSnipePenLight(LeftSpawnPosition);
                    if (this == null) return;
                }
                else
                {
                    SpawnSnipePenLight(RightSpawnPosition);
                    if (this == null) return;
                }
            }

            //SEを鳴らす
            SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
            timer += PenLightSpawnInterval;

            if (this == null) return;
            //ここで一定間隔待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(PenLightSpawnInterval), cancellationToken: phaseCts.Token);
        }
    }

    /// <summary>
    /// Spawns one sniping pen light at the given point. It is created with identity rotation
    /// because its prefab holds the orientation, and the prefab must carry ThrowBeamPenLight for
    /// the power to be set.
    /// </summary>
    private void SpawnSnipePenLight(Vector3 spawnPosition)
    {
        //生成する弾の情報を取得しておく
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_PENLLIGHT_D);
        if (bullet == null)
        {
            Debug.LogError("SpawnSnipePenLightで弾のPrefab(Stage04_PenLightBullet_D)が取得できませんでした。", this.gameObject);
            return;
        }

        //弾生成 ＊Prefabの向きで制御しているのでIdentity
        GameObject obj = Instantiate(bullet, spawnPosition, Quaternion.identity);

        // リストに弾を登録
        AddBulletToList(obj);

        {
            ThrowBeamPenLight data = obj.GetComponent<ThrowBeamPenLight>();

            data.SetPower(enemyData.Attack);    //パワーを代入
        }
    }

    /// <summary>
    /// ThrowRandomPenLight管理のゲームオブジェクトの生成メソッド
    /// </summary>
    /// <param name="spawnPosition"></param>
    /// <param name="direction"></param>
    private void SpawnPenLight(GameObject bulletPrefab, Vector3 spawnPosition, ThrowRandomPenLight.eThrowDirection direction, System.Threading.CancellationToken ct)
    {
        GameObject obj = InstantiateAndRegisterBullet(bulletPrefab, spawnPosition, Quaternion.identity);

        if (obj == null) return;

        ThrowRandomPenLight data = obj.GetComponent<ThrowRandomPenLight>();

        data.SetPower(enemyData.Attack);        //パワーを代入
        data.SetThrowDirection(direction);      //弾の方向を設定
    }

    /// <summary>
    /// カラオケ十字架弾のメソッド
    /// </summary>
    private async UniTask ShootKaraokeCrossBullet()
    {
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.BEAM_STAR);

        //弾が生成される方向
        //360 ÷ 弾の数　弾を打つ間隔
        float degree = 360 / 5;                //扇の範囲な

        int wayNum = 5;             //弾の数
        float speed = 7f;             //弾速
        Vector3[] vector = new Vector3[wayNum];        // 各弾の方向
        float[] targetDistance = new float[wayNum];   // 各弾が飛ぶ距離
        Vector3[] targetPos = new Vector3[wayNum];    // 各弾の目標座標
        float pointPopTime = 1.0f;

        // 等間隔の方向に弾を発射
        for (int i = 0; i < wayNum; ++i)
        {//基準ベクトルは自分の上向き
            Vector3 baseDir = transform.up;
            {
                //弾の方向を決める
                vector[i] = Quaternion.Euler(0, 0, i * degree) * baseDir;
                vector[i].z = 0;

                //弾生成
                GameObject obj = InstantiateAndRegisterBullet(bullet, transform.position, transform.rotation);
                
                // 生成直後にボスの子にして、スケール再計算（ローカルスケール1 | 親スケール50 = グローバル50倍）
                obj.transform.SetParent(this.transform);
                
                // リストに弾を登録
                AddBulletToList(obj);

                float minDis = 5.0f;
                float maxDis = 6.0f;

                if (this == null) return;
                // float Random.Range includes both ends here, so each bullet gets a target
                // distance between 5 and 6, and its target is its unit direction times that
                // distance. Example: i = 1 with distance 5.5 gives a direction 72° from up, scaled
                // to 5.5.
                targetDistance[i] = Random.Range(minDis, maxDis);
                targetPos[i] = vector[i] * targetDistance[i];

                //KaraokeCrossBulletが付いてるかどうかでロジックが決まってくるので、そっちをつけるために先にEnemyBulletを削除しておく。
                UnityEngine.Object.Destroy(obj.GetComponent<EnemyBullet>());
                KaraokeCrossBullet data = obj.AddComponent<KaraokeCrossBullet>();
                data.SetSpeed(speed);
                data.SetVelocity(vector[i]);
                data.SetPower(enemyData.Attack);
                data.SetId(i);
                data.SetFirstTarget(targetPos[i]);

                if (i == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);
            }
        }
        //--------------------------------------------------------//
        //ボスポイントを表示する

        //ボスポイントのテキスト情報が生成されてなかったら生成しておく
        if (!KaraokePointTextObj)
        {
            KaraokePointTextObj = UnityEngine.Object.Instantiate(KaraokePointTextPrefab);
            // 生成時にボスのキャンバスの子にする
            KaraokePointTextObj.transform.SetParent(bossCanvasTransform, false);
        }

        // The count-up tween lasts pointPopTime seconds, and the delay below waits exactly that
        // long before the drumroll stops.
        DisplayPoint(pointPopTime);

        SoundManager.Instance.PlaySFX((int)eSoundType.SFX_POINT_DISPLAY, 65);

        //ドラムロールを停止させる処理
        //---------------------------------------------------------//
        await UniTask.Delay(System.TimeSpan.FromSeconds(pointPopTime), cancellationToken: phaseCts.Token);
        if (this == null) return;

        // ドラムロールを完全に止めてからカーン音を流したいのでTCSで同期させる
        UniTaskCompletionSource drumrollStopTcs = new UniTaskCompletionSource();
        Coroutine drumrollCoroutine = StartCoroutine(PlayDrumrollEndSFXCoroutine(drumrollStopTcs));
        
        try
        {
            await drumrollStopTcs.Task.AttachExternalCancellation(phaseCts.Token);
        }
        catch (System.OperationCanceledException)
        {
            // フェーズ中断時にドラムロール停止を待っていて中断された場合は、コルーチンも停止させる
            StopCoroutine(drumrollCoroutine);
            throw;
        }
        if (this == null) return;

        //プレイヤーがカット操作を終えるまで待機
        await UniTask.WaitUntil(() => GetKaraokePointFlag() == false, cancellationToken: phaseCts.Token);

        HiddenPoint();

        phaseCts.Token.ThrowIfCancellationRequested();
        await UniTask.Delay(System.TimeSpan.FromSeconds(5f), cancellationToken: phaseCts.Token);

        // Resetting to true prepares the next round, whose wait again needs an outside caller to
        // clear it.
        SetKaraokePointFlag(true);
    }

    /// <summary>
    /// Stops the sound, waits one frame so the stop takes effect, plays the ending sound at volume
    /// 66, and then completes tcs. TrySetResult does nothing if the source has already completed.
    /// </summary>
    private IEnumerator PlayDrumrollEndSFXCoroutine(UniTaskCompletionSource tcs)
    {
        SoundManager.Instance.Stop((int)eSoundType.SFX_BULLET_FIRE);
        yield return null; // 1フレーム待たせてドラムロールが止まるのを確実にしてから

        SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 66);
        tcs.TrySetResult(); // カーン音が鳴ったら完了
    }

    /// <summary>
    /// クラマのカラオケ十字架弾の撃破得点を表示する
    /// </summary>
    /// <param name="duration"></param>
    private void DisplayPoint(float duration)
    {
        KaraokePointTextObj.SetActive(true);
        TextMeshProUGUI contentTextUI = KaraokePointTextObj.GetComponent<TextMeshProUGUI>();
        // The int overload of Random.Range excludes the maximum, so the score is 80 to 94.
        int point = Random.Range(80, 95);
        int shownPoint = 0;
        // The getter always starts from 0, and the setter only stores into shownPoint; the
        // OnUpdate callback copies that value into the text every tween update.
        DOTween.To(() => 0, x => shownPoint = x, point, duration)
        .SetLink(KaraokePointTextObj)
        .OnUpdate(
        () =>
        {
            contentTextUI.text = string.Format($"{shownPoint.ToString()}点");
        }
        )
        .OnComplete(
        () =>
        {
            contentTextUI.text = string.Format($"{shownPoint.ToString()}点");
            // SetLoops(4, Yoyo) plays up to 1.2, back, up and back, 0.3 s each, so the pulse lasts
            // 1.2 s and ends where it started; the final assignment forces the scale back to
            // exactly one.
            KaraokePointTextObj.transform
            .DOScale(1.2f, 0.3f)
            .SetLoops(4, LoopType.Yoyo)
            .SetLink(KaraokePointTextObj)
            .OnComplete(() =>
            {
                KaraokePointTextObj.transform.localScale = Vector3.one;
            }
            );
        }
        );
    }

    private void HiddenPoint()
    {
        // Safe to call before the text has ever been created, which happens when
        // CleanupForNextPhase runs before the first karaoke round.
        if (KaraokePointTextObj != null)
        {
            KaraokePointTextObj.SetActive(false);
        }
    }

    /// <summary>
    /// Phase3でのみ使用する弾撃ち
    /// </summary>
    /// <returns></returns>
    private async UniTask Phase3WildlyShot(int wayNum, int chainNum)
    {
        //生成する弾の情報を取得しておく
        GameObject[] bullet = new GameObject[]
        {EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_C),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_G),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_S),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_L),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_Y),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_N),
         EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_H),
        };

        //360 ÷ 弾の数　弾を打つ間隔（一周なので最初と最後の弾が重ならないように弾の数で割る）
        float degree = 360f / wayNum;                //扇の範囲な

        float speed = 2.0f;     //弾スピード

        float changingSpeedTime = 3.0f; //何秒かけて遷移するか

        float chainInterval = 0.02f;          //薄く弾を撃つ間隔

        float afterInterval = 0.5f;       //全体攻撃間隔

        //弾情報の配列を作成しておく
        Vector3[] vector = new Vector3[wayNum];

        for (int i = 0; i < chainNum; i++)
        {
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //発射毎の回転に多少のランダム性を持たせる
            float rand = Random.Range(10.0f, 20.0f);

            Vector3 baseDir = Quaternion.Euler(0, 0, rand * i) * this.transform.up;     //挙動変化をさせる基準方向

            for (int a = 0; a < wayNum; ++a)
            {
                //弾の方向をきめる
                vector[a] = Quaternion.Euler(0, 0, a * degree) * baseDir;
                vector[a].z = 0;

                //弾生成
                int randomIndex = UnityEngine.Random.Range(0, 7);

                GameObject attackbullet = InstantiateAndRegisterBullet(bullet[randomIndex], transform.position, transform.rotation);

                if (attackbullet == null)
                {
                    continue;
                }

                EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();

                //スピードの緩急遷移を実装
                float rand_speed = UnityEngine.Random.Range(speed, speed * 3);
                data.AnimateSpeed(rand_speed, speed, changingSpeedTime);

                data.SetVelocity(vector[a]);
                data.SetPower(enemyData.Attack);
                data.SetIsAdjustedVelocity(false);

                // リストに弾を登録
                AddBulletToList(attackbullet);

                if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);

                //次の弾が生成される時間
                await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval), cancellationToken: phaseCts.Token);
                if (this == null) return;
            }

            if (this == null) return;

            //連鎖の合間に
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval), cancellationToken: phaseCts.Token);

        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //全体攻撃終了後の間隔
        await UniTask.Delay(System.TimeSpan.FromSeconds(afterInterval), cancellationToken: phaseCts.Token);
    }

    /// <summary>
    /// Phase3専用狂化状態を開始するメソッド
    /// リセイターはここに一定間隔で生成する挙動も組み込んでいたため
    /// </summary>
    protected override async UniTask GenerateBerserkBullet(float duration)
    {
        // Fires three bullets aimed around the player, −45°, 0° and +45° from the direct line,
        // each slowing from 12 to 4 over 1.5 s, and then waits duration seconds. The duration
        // parameter only sets that trailing wait.
        float speed = 4f;

        float angleRange = 90.0f;
        int wayNum = 3;
        float changingSpeedTime = 1.5f; //何秒かけて遷移するか
        // 90 / (3 − 1) = 45° between the three shots.
        float angleStep = angleRange / (wayNum - 1);

        //生成する弾の情報を取得しておく
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.CLAMA_P3_RISETTER);

        //プレイヤーへの方向を基準にする
        Vector3 targetDir = (PlayerAccess.GetGameObject().transform.position - transform.position);
        // Same zero-vector guard as SnipeShot: a player standing on the boss gets a straight-down
        // shot instead of a normalised zero.
        if (targetDir == Vector3.zero) { targetDir = Vector3.down; }
        targetDir = targetDir.normalized;

        Vector3[] vector = new Vector3[wayNum];

        for (int i = 0; i < wayNum; ++i)
        {
            //弾生成
            GameObject attackbullet = Instantiate(bullet, transform.position, Quaternion.identity);

            //生成されない場合はスキップ
            if (attackbullet == null) continue;

            // リストに弾を登録
            AddBulletToList(attackbullet);

            // ベクトルを角度をずらした方向に再度求める
            vector[i] = Quaternion.Euler(0, 0, -angleRange / 2 + angleStep * i) * targetDir;
            vector[i].z = 0;

            // The prefab must carry KuramaPhase3Bullet, because data is used without a null check.
            KuramaPhase3Bullet data = attackbullet.GetComponent<KuramaPhase3Bullet>();

            data.SetVelocity(vector[i]);    //方向ベクトルを代入

            // speed * 3 gives a start speed of 12, which AnimateSpeed eases to 4.
            data.AnimateSpeed(speed * 3, speed, changingSpeedTime);
            data.SetPower(enemyData.Attack);       //パワーを設定

            if (i == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 56);

        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //弾が消えるまで一定間隔
        await UniTask.Delay(System.TimeSpan.FromSeconds(duration), cancellationToken: phaseCts.Token);
    }

    /// <summary>
    /// Y座標固定状態のままランダムに左、はたまた右に移動するメソッド(原点に近い方にこなくなる＝画面中央側に絶対こない)
    /// </summary>
    protected override async UniTask  LoopMoveBerserk(float duration = 0, float interval = .5f)
    {
        //ボスの動きを決める変数
        int nowNum = 0;
        List<int> idlist = new List<int>();

        int targetNum = 2;
        Vector3 targetPos = Vector3.down;
        //右側の反射壁から距離を計測
        Vector3 targetRPos = EnemyManager.Instance.GetControlPointPos(0);
        //左側の反射壁から距離を計測
        Vector3 targetLPos = EnemyManager.Instance.GetControlPointPos(2);

        float reflectionRDistance = Vector3.Distance(targetRPos, this.transform.position);
        float reflectionLDistance = Vector3.Distance(targetLPos, this.transform.position);

        //判定に使う値を格納する配列
        List<float> distanceList = new List<float>();
        //現在の値のクリア
        distanceList.Clear();

        //値を代入していく
        distanceList.Add(reflectionRDistance);
        distanceList.Add(reflectionLDistance);

        //近い方は不適とする、近い方を対象にしないよう強制的に遠い方になるようソートする

        //昇順ソート
        distanceList.Sort();

        // After the ascending sort, index 0 holds the smaller distance, so these checks mark which
        // side is nearer.
        if (distanceList[0] == reflectionRDistance)
        {
            nowNum = 0;
        }
        if (distanceList[0] == reflectionLDistance)
        {
            nowNum = 2;
        }

        idlist.Clear();

        // The candidate list only ever holds the opposite point, so the random pick below always
        // returns it.
        if (nowNum == 0)
        {
            idlist.Add(2);
        }
        else if (nowNum == 2)
        {
            idlist.Add(0);
        }

        targetNum = idlist[UnityEngine.Random.Range(0, idlist.Count)];

        //決まったターゲット番号を元に、結局行き先を決める
        targetPos = EnemyManager.Instance.GetControlPointPos(targetNum);

        // X軸方向に移動させる

        transform.DOKill();

        // Only X is tweened, so the Y position stays as it is. The default duration of 0 makes the
        // move finish at once, and the interval wait then sets the pacing.
        await transform.DOLocalMoveX(targetPos.x, duration).SetEase(Ease.Linear).SetLink(gameObject)
        .ToUniTask(TweenCancelBehaviour.KillAndCancelAwait, phaseCts.Token);
        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //今回行った場所を次の移動開始地点にする
        nowNum = targetNum;

        await UniTask.Delay(System.TimeSpan.FromSeconds(interval), cancellationToken: phaseCts.Token); //次の移動までの時間
    }

    /// <summary>
    /// クラマ狂化状態専用ガトリング
    /// </summary>
    /// <returns></returns>
    protected override async UniTask BerserkGatling()
    {
        //生成する弾の情報を取得しておく
        GameObject bullet = EnemyManager.Instance.GetBulletPrefab((int)eBulletType.NORMAL);

        int wayNum = 3;      //1回の攻撃の弾の発射数

        float Degree = 20;                //扇の範囲な

        int chain = 2;       //攻撃の連鎖回数

        float speed = 8.0f;       //弾速

        float chainInterval = 0.5f;          //薄く弾を撃つ間隔

        for (int i = 0; i < chain; i++)
        {
            if (this == null) return;
            phaseCts.Token.ThrowIfCancellationRequested();

            //弾情報の配列を作成しておく
            Vector3[] vector = new Vector3[wayNum];

            for (int a = 0; a < wayNum; ++a)
            {
                //弾の方向をきめる
                Vector3 baseDir = (PlayerAccess.GetGameObject().transform.position - transform.position).normalized; //挙動変化をさせる基準方向
                // Offsets are −Degree + a·Degree with Degree = 20, giving −20°, 0° and +20°.
                vector[a] = Quaternion.Euler(0, 0, (-Degree + a * Degree)) * baseDir;
                vector[a].z = 0;

                //弾生成
                //----------------------------//
                GameObject attackbullet = Instantiate(bullet, this.transform.position, this.transform.rotation);

                if (attackbullet == null)
                {
                    continue;
                }

                // リストに弾を登録
                AddBulletToList(attackbullet);

                //EnemyBulletコンポで処理をするタイプ
                EnemyBullet data = attackbullet.GetComponent<EnemyBullet>();

                data.SetSpeed(speed);           //スピード設定
                data.SetVelocity(vector[a]);    //方向ベクトルを代入
                data.SetPower(enemyData.Attack);       //パワーを設定

                if (a == 0) SoundManager.Instance.PlaySFX((int)eSoundType.SFX_BULLET_FIRE, 40);

                //----------------------------//

            }



            //chainInterval秒間待つ
            await UniTask.Delay(System.TimeSpan.FromSeconds(chainInterval), cancellationToken: phaseCts.Token);

            if (this == null) return;
        }

        if (this == null) return;
        phaseCts.Token.ThrowIfCancellationRequested();

        //待機
        await UniTask.Delay(System.TimeSpan.FromSeconds(1f), cancellationToken: phaseCts.Token);

    }



    //--------------------------------------------------------//
    //--------------------------------------------------------//


    public void SetKaraokePointFlag(bool flag)
    {
        bKaraokePointDisplay = flag;
    }

    public bool GetKaraokePointFlag()
    {
        return bKaraokePointDisplay;
    }
}
