/*
 * Plays BGM and sound effects through the AudioSource components on one persistent singleton
 * object, using each channel number as an index into that array. BGM clips come from a
 * BgmAudioLoader: PlayBGM loads a clip and then plays it on the MUSIC source, while CrossFadeBGM
 * loads a clip and then fades between two music sources, tracking which one is active. Sound
 * effects come from an LRU SfxAudioCache. Cached clips play in the same frame, others load in a
 * coroutine first, and looping clips stay pinned until their channel is stopped. Request counters
 * let a newer call or a stop cancel a load still in progress.
 */
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{
    // シングルトン
    public static SoundManager Instance { get; private set; }

    /// <summary>
    /// ゲームシーン事前ロードの SFX ID。
    /// 既にロード済みの ID はスキップされます。
    /// </summary>
    private static readonly int[] StageCombatPreloadSfxIds = {
        12, // PlayerShoot
        40, // PlayerDamaged
        41, // PlayerBomb
        42, // BossDamaged
        92  // BossShotCharge
    };

    /// <summary>
    /// Title タイトル画面事前ロードの SFX ID。
    /// ゲームシーンへの遷移をもたつかせないため、決定・キャンセル・メニュー移動・カーソル移動を事前に読み込みます。
    /// </summary>
    private static readonly int[] TitleUiPreloadSfxIds = {
        4,  // SelectMenu
        5,  // DecisionMenu
        6,  // CancelMenu
        0   // CursorMove
    };

    /// <summary>
    /// プレイヤー戦闘用 SE のチャンネル。
    /// </summary>
    private static readonly int[] PlayerCombatSfxChannels = { 8, 9, 10, 7, 6, 13 };

    /// <summary>
    /// Passed to SfxAudioCache as its LRU size.
    /// </summary>
    private const int SfxCacheCapacity = 40;

    [SerializeField]
    private AudioClipCatalog _catalog;

    // 各オーディオソースに割り当てるAudio Mixer Group
    [SerializeField]
    List<AudioMixerGroup> audioMixerGroups;

    /// <summary>
    /// Filled in Awake from every AudioSource on this object in GetComponents order, so channel
    /// numbers depend on component order. An index past the end throws.
    /// </summary>
    private AudioSource[] _AudioSource;

    // BGM再生専用ソースの管理用変数
    private int _activeMusicChannel = 0; // 現在使用しているBGMチャンネットのソース(0か1)

    // BGMフェード再生用コルーチン（再生中は値が入る、再生終了時はnull）
    private Coroutine _bgmFadeCoroutine = null;

    // BGMロード再生用コルーチン（再生中は値が入る、再生終了時はnull）
    private Coroutine _bgmLoadCoroutine = null;

    // クロスフェード用のロードコルーチン（再生中は値が入る、再生終了時はnull）
    private Coroutine _crossFadeLoadCoroutine = null;

    // ループ再生中のチャンネルが何の clip を pin しているかを追跡する。
    // Stop / 再生終了時に pin 解除するために使う。
    private readonly Dictionary<int, int> _loopChannelClipIds = new Dictionary<int, int>();

    // SFX のランタイムキャッシュ（LRU 40）。
    private SfxAudioCache _sfxCache;

    // ロード中の BGM キャンセル判定用 世代番号。
    private int _bgmRequestId = 0;
    /// <summary>
    /// Only CrossFadeBGM increments this and only StartCrossFadeRoutine checks it, so a newer
    /// crossfade makes an older pending one do nothing once its load ends.
    /// </summary>
    private int _crossFadeRequestId = 0;

    private readonly BgmAudioLoader _bgmLoader = new BgmAudioLoader();

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before it can replace Instance
        // or build a cache. Its OnDestroy then releases only its own loader, and its cache is
        // still null.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        // Keeps the manager and its sources across scene loads, so coroutines started on it also
        // survive scene changes.
        DontDestroyOnLoad(gameObject);
        _AudioSource = GetComponents<AudioSource>(); // AudioSourceを取得する
        _sfxCache = new SfxAudioCache(SfxCacheCapacity);
        // 必ずAudio Mixer GroupのBGMを00,SEを01…に置くようしてください
        if (audioMixerGroups != null)
        {
            // Mixer groups are assigned by index up to the shorter of the two lists. Sources
            // without a matching group keep their current output.
            for (var i = 0; i < _AudioSource.Length && i < audioMixerGroups.Count; i++)
            {
                _AudioSource[i].outputAudioMixerGroup = audioMixerGroups[i];
            }
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        _bgmLoader?.ReleaseAll();
        _sfxCache?.ReleaseAll();
    }

    private void Start()
    {
        // Start only reports a missing catalog. Every load path checks _catalog itself and does
        // nothing when it is null.
        if (SceneManager.GetActiveScene().name == "TestMode")
        {
            return;
        }
        if (_catalog == null)
        {
            Debug.LogError("SoundManager: AudioClipCatalog is not assigned.");
            return;
        }
    }

    /// <summary>
    /// ゲームシーン進入時にゲーム中の主要 SFX を一括ロードする。
    /// ロード済み ID はスキップし、1 件ずつ yield で次フレームに委譲する。
    /// </summary>
    public void PreloadStageCombatSfx()
    {
        if (_catalog == null || _sfxCache == null)
        {
            return;
        }
        // Runs on this persistent object, so the caller does not wait while the clips load one
        // after another.
        StartCoroutine(PreloadStageCombatSfxRoutine());
    }

    private IEnumerator PreloadStageCombatSfxRoutine()
    {
        for (var i = 0; i < StageCombatPreloadSfxIds.Length; i++)
        {
            var clipId = StageCombatPreloadSfxIds[i];
            if (_sfxCache.TryGetLoadedClip(clipId, out var cached))
            {
                continue;
            }
            // The empty callback discards the clip, because only filling the cache matters.
            // Yielding here makes each load finish before the next one begins.
            yield return _sfxCache.GetClipRoutine(clipId, _catalog, _ => { });
        }
    }

    /// <summary>
    /// タイトル UI の主要 SFX をシーン開始時にロードする。
    /// </summary>
    public IEnumerator PreloadTitleUiSfxRoutine()
    {
        // Unlike PreloadStageCombatSfx, this is an iterator: nothing loads until the caller yields
        // it or passes it to StartCoroutine.
        if (_catalog == null || _sfxCache == null)
        {
            yield break;
        }
        for (var i = 0; i < TitleUiPreloadSfxIds.Length; i++)
        {
            var clipId = TitleUiPreloadSfxIds[i];
            if (_sfxCache.TryGetLoadedClip(clipId, out _))
            {
                continue;
            }
            yield return _sfxCache.GetClipRoutine(clipId, _catalog, _ => { });
        }
    }

    /// <summary>
    /// 指定 BGM ID が reservoir に載るまで待つ（シーン進入前の事前ロード用）。
    /// 呼び出し後に <see cref="PlayBgmAndWait"/> を呼ぶと busy-yield なく再生に入る。
    /// </summary>
    public IEnumerator EnsureBgmLoaded(int clipId)
    {
        if (_catalog == null)
        {
            yield break;
        }

        // A cached ID returns without waiting a frame, so callers can yield this unconditionally.
        if (_bgmLoader.TryGetCached(clipId, out _))
        {
            yield break;
        }

        yield return _bgmLoader.Preload(clipId, _catalog);
    }

    /// <summary>
    /// 呼び出し元から <c>yield return</c> するための BGM 再生（完了まで待機）。
    /// 未ロード時は非同期ロードしてから再生する。
    /// </summary>
    public IEnumerator PlayBgmAndWait(int clipId, bool loop = true)
    {
        // The load runs inside the caller's coroutine instead of _bgmLoadCoroutine, so
        // StopCoroutine cannot reach it. Only a later bump of the request ID can make it stale.
        if (_bgmFadeCoroutine != null)
        {
            StopCoroutine(_bgmFadeCoroutine);
            _bgmFadeCoroutine = null;
        }
        if (_bgmLoadCoroutine != null)
        {
            StopCoroutine(_bgmLoadCoroutine);
            _bgmLoadCoroutine = null;
        }
        var requestId = ++_bgmRequestId;
        yield return PlayBgmRoutine(clipId, loop, requestId);
    }

    /// <summary>
    /// 指定した SFX ID をキャッシュロードする（ゲーム内事前ロード用）。
    /// </summary>
    public IEnumerator EnsureSfxLoaded(int clipId)
    {
        if (_catalog == null || _sfxCache == null)
        {
            yield break;
        }
        if (_sfxCache.TryGetLoadedClip(clipId, out _))
        {
            yield break;
        }
        yield return _sfxCache.GetClipRoutine(clipId, _catalog, _ => { });
    }

    /// <summary>
    /// 管理しているAudioSourceを取得する
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public AudioSource GetAudioSource(int index)
    {
        // There is no bounds check, so an index outside the AudioSource array throws.
        return _AudioSource[index];
    }

    /// <summary>
    /// 再生種別（BGM は現在鳴っている側の BGM チャンネル）
    /// </summary>
    public enum PlayType
    {
        BGM
    }

    /// <summary>
    /// 再生種別に対応する AudioSource を取得する（BGM はクロスフェード後に鳴っている側）
    /// </summary>
    public AudioSource GetAudioSource(PlayType playType)
    {
        // The argument is not read. PlayType has only BGM, so the active music source is returned
        // for every value.
        return _AudioSource[_activeMusicChannel];
    }

    /// <summary>
    /// 再生種別のサウンドを停止する（BGM は <see cref="StopBGM"/>）
    /// </summary>
    public void Stop(PlayType playType)
    {
        // The argument is not read; stopping BGM is the only action.
        StopBGM();
    }

    /// <summary>
    /// SE の再生チャンネル種別
    /// </summary>
    public enum eSoundSfx
    {
        /// <summary>
        /// Same value as SE_Type.SFX, for callers that pass the channel as an enum.
        /// </summary>
        UI = (int)AudioChannel.SFX
    }

    /// <summary>
    /// UI 用 SE の ID（AudioClipCatalog 上の SFX ID）
    /// </summary>
    public enum eUISfx
    {
        CardFocus = 0
    }

    /// <summary>
    /// SE の再生チャンネル（int のまま PlaySFX に渡せる）
    /// </summary>
    public static class SE_Type
    {
        public const int SFX = (int)AudioChannel.SFX;
    }

    /// <summary>
    /// 泡・無効化演出の SE の ID（AudioClipCatalog 上の SFX ID）
    /// </summary>
    public enum SE_SFX
    {
        PlayerBalloonBubble1 = 43,
        POW = 44,
        Nodamage01 = 45
    }

    /// <summary>
    /// 音楽を再生する
    /// </summary>
    /// <param name="clipId">AudioClipCatalog 上の BGM ID</param>
    public void PlayBGM(int clipId)
    {
        PlayBGM(clipId, true);
    }

    /// <summary>
    /// 音楽を再生する（ループON・OFF指定）
    /// </summary>
    /// <param name="clipId">AudioClipCatalog 上の BGM ID</param>
    /// <param name="loop"></param>
    public void PlayBGM(int clipId, bool loop)
    {
        // Stops a running crossfade. PlayBgmRoutine later sets both music volumes to 1, which
        // undoes any partial fade.
        if (_bgmFadeCoroutine != null)
        {
            StopCoroutine(_bgmFadeCoroutine);
            _bgmFadeCoroutine = null;
        }
        if (_bgmLoadCoroutine != null)
        {
            StopCoroutine(_bgmLoadCoroutine);
        }
        // Bumping the ID also invalidates a PlayBgmAndWait load still running in another
        // coroutine.
        var requestId = ++_bgmRequestId;
        _bgmLoadCoroutine = StartCoroutine(PlayBgmRoutine(clipId, loop, requestId));
    }

    /// <summary>
    /// 音楽(BGM)を再生する（文字列指定）
    /// </summary>
    /// <param name="bgmName">再生する音楽名を指定してください</param>
    public void PlayBGM(string bgmName, bool loop = true)
    {
        try
        {
            // The lookup is case-insensitive, so a name that differs only in case still matches.
            // An unknown, empty or null name throws an ArgumentException or a subclass of it,
            // which is caught below, and no BGM plays.
            MusicList musicEnum = (MusicList)Enum.Parse(typeof(MusicList), bgmName, true);
            PlayBGM((int)musicEnum, loop);
        }
        catch (ArgumentException e)
        {
            Debug.LogError("Specified BGM name '" + bgmName + "' not found.: " + e.Message);
        }
    }

    /// <summary>
    /// BGMをクロスフェード再生する（フェードイン/アウト）（IDで指定する場合）
    /// </summary>
    /// <param name="clipId">AudioClipCatalog 上の BGM ID</param>
    /// <param name="duration">CrossFade時間</param>
    /// <param name="loop">ループ再生する場合はtrue</param>
    /// <param name="syncTime"> 流れている方のBGMと同じポジションから再生する場合はtrue</param>
    public void CrossFadeBGM(int clipId, float duration, bool loop = true, bool syncTime = false)
    {
        // Stops a fade still in progress. The next DoCrossFade then starts the outgoing source
        // from its current volume rather than from 1.
        if (_bgmFadeCoroutine != null)
        {
            StopCoroutine(_bgmFadeCoroutine);
        }
        if (_crossFadeLoadCoroutine != null)
        {
            StopCoroutine(_crossFadeLoadCoroutine);
        }
        var requestId = ++_crossFadeRequestId;
        _crossFadeLoadCoroutine = StartCoroutine(StartCrossFadeRoutine(clipId, duration, loop, syncTime, requestId));
    }

    /// <summary>
    /// BGMをクロスフェード再生する（文字列指定）
    /// </summary>
    /// <param name="bgmName">再生する音楽名を指定してください</param>
    public void CrossFadeBGM(string bgmName, float duration, bool loop = true, bool syncTime = false)
    {
        try
        {
            MusicList musicEnum = (MusicList)Enum.Parse(typeof(MusicList), bgmName, true);
            CrossFadeBGM((int)musicEnum, duration, loop, syncTime);
        }
        catch (ArgumentException e)
        {
            Debug.LogError("Specified BGM name '" + bgmName + "' not found.: " + e.Message);
        }
    }

    /// <summary>
    /// 再生している全てのBGM/SEを一時停止する。
    /// </summary>
    public void PauseBGM()
    {
        // Pauses only the two music channels, the two SFX_LOOP channels and the player combat
        // channels; any other channel keeps playing.
        PauseAudioChannel((int)AudioChannel.MUSIC);
        PauseAudioChannel((int)AudioChannel.MUSIC2);
        PauseAudioChannel((int)AudioChannel.SFX_LOOP_RAIN);
        PauseAudioChannel((int)AudioChannel.SFX_LOOP_WIND);
        for (var i = 0; i < PlayerCombatSfxChannels.Length; i++)
        {
            PauseAudioChannel(PlayerCombatSfxChannels[i]);
        }
    }

    /// <summary>
    /// 一時停止中の全てのBGM/SEを再開する。
    /// </summary>
    public void UnPauseBGM()
    {
        UnPauseAudioChannel((int)AudioChannel.MUSIC);
        UnPauseAudioChannel((int)AudioChannel.MUSIC2);
        UnPauseAudioChannel((int)AudioChannel.SFX_LOOP_RAIN);
        UnPauseAudioChannel((int)AudioChannel.SFX_LOOP_WIND);
        for (var i = 0; i < PlayerCombatSfxChannels.Length; i++)
        {
            UnPauseAudioChannel(PlayerCombatSfxChannels[i]);
        }
    }

    private void PauseAudioChannel(int channel)
    {
        // Skips a missing source, but the channel must still be inside the array.
        if (_AudioSource[channel] == null)
        {
            return;
        }
        _AudioSource[channel].Pause();
    }

    private void UnPauseAudioChannel(int channel)
    {
        if (_AudioSource[channel] == null)
        {
            return;
        }
        _AudioSource[channel].UnPause();
    }

    /// <summary>
    /// 音楽(BGM)を停止する
    /// </summary>
    public void StopBGM()
    {
        // Stops all three BGM coroutines, so no pending fade or load started through them can
        // restart music after this call.
        if (_bgmFadeCoroutine != null)
        {
            StopCoroutine(_bgmFadeCoroutine);
            _bgmFadeCoroutine = null;
        }
        if (_bgmLoadCoroutine != null)
        {
            StopCoroutine(_bgmLoadCoroutine);
            _bgmLoadCoroutine = null;
        }
        if (_crossFadeLoadCoroutine != null)
        {
            StopCoroutine(_crossFadeLoadCoroutine);
            _crossFadeLoadCoroutine = null;
        }
        // A PlayBgmAndWait still loading in its caller's coroutine is made stale, so it does not
        // start the BGM after this stop.
        ++_bgmRequestId;
        Stop((int)AudioChannel.MUSIC);
        Stop((int)AudioChannel.MUSIC2);
        // Releases every loaded BGM clip after both sources have dropped theirs, so the next play
        // or preload loads from the catalog again.
        _bgmLoader.ReleaseAll();
    }

    /// <summary>
    /// SEを再生する
    /// </summary>
    /// <param name="channel"></param>
    /// <param name="clipId">AudioClipCatalog 上の SFX ID</param>
    public void PlaySFX(int channel, int clipId)
    {
        // A clip already in the cache plays in this frame. Otherwise the coroutine loads it and
        // plays it once loaded, or drops the request if the load fails.
        if (TryPlayCachedSfxImmediate(channel, clipId, 1f))
        {
            return;
        }
        StartCoroutine(PlaySfxRoutine(channel, clipId, false, 1f));
    }

    /// <summary>
    /// SEを再生する（プレイヤーの魂バート溜めの SE を種類で指定する場合）
    /// </summary>
    /// <param name="category">再生カテゴリ（値がそのままチャンネル）</param>
    /// <param name="clip">SE の種類（値が AudioClipCatalog 上の SFX ID）</param>
    public void PlaySFX(SE_Category category, SEKama_Players clip)
    {
        PlaySFX((int)category, (int)clip);
    }

    /// <summary>
    /// SEをピッチ指定で再生する（ピッチで差別化する場合）
    /// </summary>
    /// <param name="channel"></param>
    /// <param name="clipId">AudioClipCatalog 上の SFX ID</param>
    /// <param name="pitch">再生ピッチ</param>
    public void PlaySFXWithPitch(int channel, int clipId, float pitch)
    {
        // Example: a requested pitch of 5 plays at 3, and 0.05 plays at 0.1.
        float clampedPitch = Mathf.Clamp(pitch, MinPitch, MaxPitch);
        if (TryPlayCachedSfxImmediate(channel, clipId, clampedPitch))
        {
            return;
        }
        StartCoroutine(PlaySfxRoutine(channel, clipId, false, clampedPitch));
    }

    /// <summary>
    /// ループSEを再生する
    /// </summary>
    /// <param name="channelType"></param>
    /// <param name="clipId">AudioClipCatalog 上の SFX ID</param>
    public void PlayLoopSFX(int channelType, int clipId)
    {
        // Same split as PlaySFX, but the looping paths also pin the clip and record it against
        // this channel.
        if (TryPlayCachedLoopSfxImmediate(channelType, clipId))
        {
            return;
        }
        StartCoroutine(PlaySfxRoutine(channelType, clipId, true, 1f));
    }

    /// <summary>
    /// 指定したチャネルのサウンドを再生停止する
    /// </summary>
    /// <param name="channel"></param>
    public void Stop(int channel)
    {
        if (_AudioSource[channel] == null)
        {
            return;
        }
        // Releases the pin held by this channel's loop clip and forgets the mapping. Channels that
        // only played one-shots have no entry.
        if (_loopChannelClipIds.TryGetValue(channel, out var pinnedClipId))
        {
            _sfxCache.SetPinned(pinnedClipId, false);
            _loopChannelClipIds.Remove(channel);
        }
        _AudioSource[channel].Stop();
        // With the clip cleared, a later Play() on this channel does not replay the old loop.
        _AudioSource[channel].clip = null;
    }

    public void StopPlayerCombatSfx()
    {
        for (var i = 0; i < PlayerCombatSfxChannels.Length; i++)
        {
            Stop(PlayerCombatSfxChannels[i]);
        }
    }

    #region コルーチン処理

    /// <summary>
    /// BGM を非同期ロードしてから再生する。
    /// </summary>
    private IEnumerator PlayBgmRoutine(int clipId, bool loop, int requestId)
    {
        if (_catalog == null)
        {
            yield break;
        }

        AudioClip loadedClip = null;
        // loadedClip stays null unless the loader hands back a clip.
        yield return _bgmLoader.LoadForPlayback(clipId, _catalog, clip => loadedClip = clip);

        // A newer PlayBGM, PlayBgmAndWait or StopBGM bumped the ID during the load, or the load
        // failed; either way this request does nothing.
        if (requestId != _bgmRequestId || loadedClip == null)
        {
            yield break;
        }

        // Restarts on BGM_1 at full volume and marks it active; BGM_2, where the last crossfade may
        // have ended, is stopped so the old track does not keep playing.
        Stop((int)AudioChannel.MUSIC2);
        // MUSIC2's volume is set back to 1 as well, since an interrupted crossfade can leave it
        // lowered.
        _AudioSource[(int)AudioChannel.MUSIC2].volume = 1f;
        var source = _AudioSource[(int)AudioChannel.MUSIC];
        source.volume = 1f;
        source.loop = loop;
        source.clip = loadedClip;
        source.Play();
        // The next CrossFadeBGM treats this channel as the outgoing one.
        _activeMusicChannel = (int)AudioChannel.MUSIC;
        // Cleared only on success. A stale or failed request leaves the field alone, because it
        // may already hold a newer coroutine.
        _bgmLoadCoroutine = null;
    }

    /// <summary>
    /// 新しい BGM を非同期ロードしてからクロスフェード開始する。
    /// </summary>
    private IEnumerator StartCrossFadeRoutine(int clipId, float duration, bool loop, bool syncTime, int requestId)
    {
        if (_catalog == null)
        {
            yield break;
        }

        AudioClip loadedClip = null;
        yield return _bgmLoader.LoadForCrossfade(clipId, _catalog, clip => loadedClip = clip);

        // A failed load, or an older crossfade whose load finishes after a newer CrossFadeBGM,
        // does nothing.
        if (requestId != _crossFadeRequestId || loadedClip == null)
        {
            yield break;
        }

        _crossFadeLoadCoroutine = null;
        // Stored so that CrossFadeBGM, PlayBGM and StopBGM can stop the fade midway.
        _bgmFadeCoroutine = StartCoroutine(DoCrossFade(clipId, loadedClip, duration, loop, syncTime));
    }

    private IEnumerator DoCrossFade(int clipId, AudioClip newClip, float duration, bool loop, bool syncTime)
    {
        // どちらが手前で鳴っているソースか決める
        int oldIndex = _activeMusicChannel;
        // Flips between sources 0 and 1. With 0 active, the new track goes to 1, and the next
        // crossfade goes back to 0.
        int newIndex = (_activeMusicChannel == 0) ? 1 : 0;

        AudioSource oldSource = _AudioSource[oldIndex];
        AudioSource newSource = _AudioSource[newIndex];

        // 元の曲の再生位置を記録しておく
        float playbackTime = 0f;
        // A stopped old source contributes position 0 here and start volume 0 below.
        if (oldSource.isPlaying)
        {
            playbackTime = oldSource.time;
        }

        // 新しいBGMをセットして準備（最初は音量0）
        newSource.clip = newClip;
        newSource.loop = loop;
        newSource.volume = 0f;

        if (syncTime && newSource.clip != null)
        {
            // Wraps the position into the new clip's length. For example, an old source at 95 s
            // with a 60 s new clip starts the new one at 35 s.
            newSource.time = playbackTime % newSource.clip.length;
        }

        newSource.Play();

        // アクティブチャンネル更新（次回のクロスフェード用）
        _activeMusicChannel = newIndex;

        // クロスフェードのメインループ
        float timer = 0f;

        // 開始時のボリュームを保存
        float startVolume = (oldSource.isPlaying) ? oldSource.volume : 0f;

        // With a duration of zero or less the loop is skipped; the volume is set to full after it.
        while (timer < duration)
        {
            // Uses scaled Time.deltaTime, so the fade does not advance while Time.timeScale is 0.
            timer += Time.deltaTime;
            // Example: duration 2 and timer 0.5 give t = 0.25, so the new source is at 0.25 and an
            // old one that started at 1 is at 0.75.
            float t = Mathf.Clamp01(timer / duration); // 0 〜 1

            newSource.volume = Mathf.Lerp(0f, 1f, t);
            if (oldSource.isPlaying)
            {
                oldSource.volume = Mathf.Lerp(startVolume, 0f, t);
            }

            yield return null;
        }

        newSource.volume = 1f;
        // The old source is stopped, returned to full volume and emptied, so a later PlayBGM or
        // crossfade starts it clean.
        oldSource.Stop();
        oldSource.volume = 1f;
        oldSource.clip = null;
        // Tells the loader that the fade to this clip ID has finished. This runs only if the fade
        // was not stopped midway.
        _bgmLoader.CompleteCrossfade(clipId);
        _bgmFadeCoroutine = null;
    }

    #endregion

    private IEnumerator PlaySfxRoutine(int channel, int clipId, bool loop, float pitch)
    {
        if (_catalog == null)
        {
            yield break;
        }

        AudioClip loadedClip = null;
        yield return _sfxCache.GetClipRoutine(clipId, _catalog, clip => loadedClip = clip);

        // A failed load plays nothing and pins nothing.
        if (loadedClip == null)
        {
            yield break;
        }

        if (loop)
        {
            // Switching a channel to a different loop unpins the previous clip. Replaying the same
            // ID just sets the pin again.
            if (_loopChannelClipIds.TryGetValue(channel, out var oldClipId) && oldClipId != clipId)
            {
                _sfxCache.SetPinned(oldClipId, false);
            }
            _loopChannelClipIds[channel] = clipId;
            _sfxCache.SetPinned(clipId, true);

            _AudioSource[channel].loop = true;
            // Loops play at pitch 1; only one-shots take a custom pitch.
            _AudioSource[channel].pitch = 1.0f;
            _AudioSource[channel].clip = loadedClip;
            _AudioSource[channel].Play();
        }
        else
        {
            // The channel's pitch is set for this call only and put back to 1 right after, so
            // later plays on the channel start from 1.
            _AudioSource[channel].pitch = pitch;
            _AudioSource[channel].PlayOneShot(loadedClip);
            _AudioSource[channel].pitch = 1.0f;
        }
    }

    /// <summary>
    /// Returns false when there is no catalog or cache or the clip is not loaded. The caller then
    /// falls back to the load coroutine.
    /// </summary>
    private bool TryPlayCachedSfxImmediate(int channel, int clipId, float pitch)
    {
        if (_catalog == null || _sfxCache == null)
        {
            return false;
        }
        if (!_sfxCache.TryGetLoadedClip(clipId, out var clip) || clip == null)
        {
            return false;
        }
        _AudioSource[channel].pitch = pitch;
        _AudioSource[channel].PlayOneShot(clip);
        _AudioSource[channel].pitch = 1.0f;
        return true;
    }

    private bool TryPlayCachedLoopSfxImmediate(int channel, int clipId)
    {
        if (_catalog == null || _sfxCache == null)
        {
            return false;
        }
        if (!_sfxCache.TryGetLoadedClip(clipId, out var clip) || clip == null)
        {
            return false;
        }
        // Mirrors the loop branch of PlaySfxRoutine, for a clip that is already cached.
        if (_loopChannelClipIds.TryGetValue(channel, out var oldClipId) && oldClipId != clipId)
        {
            _sfxCache.SetPinned(oldClipId, false);
        }
        _loopChannelClipIds[channel] = clipId;
        _sfxCache.SetPinned(clipId, true);

        _AudioSource[channel].loop = true;
        _AudioSource[channel].pitch = 1.0f;
        _AudioSource[channel].clip = clip;
        _AudioSource[channel].Play();
        return true;
    }

    /// <summary>
    /// ピッチ変更時の下限値
    /// </summary>
    private const float MinPitch = 0.1f;

    /// <summary>
    /// ピッチ変更時の上限値
    /// </summary>
    private const float MaxPitch = 3.0f;

}
