/*
 * Runs the player's bomb and konburst presentations as Unity coroutines. References come in once
 * through Bind, and the player's transform, health, bomb logic, snake manager and shot manager
 * come through a host interface. BombAnimation is one self-contained sequence. Each character
 * konburst coroutine instead wraps its own effect between StartingKonBurst, which raises the start
 * event, turns on the konburst collider, enables super mode, darkens the screen and shows a
 * cut-in, and EndingKonBurst, which reverses these. Effects spawned through SpawnEffect are
 * recorded so DestroyAllSpawnedEffects can stop and return them. Kurama's effect is a UniTask with
 * its own cancellation source, and Hakumen clones persist across bursts up to a cap.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine.VFX;

/// <summary>
/// ボム演出専用クラス（リファクタリング用）
/// これまで PlayerBombManager 内に混在していたコルーチン群を
/// GameManager が直接見ることのない場所に移動することで、
/// コードの見通しを良くする。  
///  
/// あくまで「モジュール化」の第一歩であり、挙動は変更しない。  
/// 依存する参照は PlayerBombManager から渡してもらう形。
/// </summary>
[DisallowMultipleComponent]
public class BombKonburstOrchestrator : MonoBehaviour
{
    /// <summary>
    /// Every non-null result of SpawnEffect is added here, and the list is emptied only by
    /// DestroyAllSpawnedEffects. Entries therefore pile up across bombs, and some may already have
    /// been destroyed by their own fade callbacks.
    /// </summary>
    private readonly List<GameObject> spawnedEffectObjects = new();

    /// <summary>
    /// Anchored Y values for the white-out image: it waits off screen at -360 and BombAnimation
    /// slides it to 1070 over 0.5 s before snapping it back.
    /// </summary>
    private const float WhiteOutHiddenPosY = -360f;
    private const float WhiteOutActiveTargetPosY = 1070f;
    private const float WhiteOutTweenDuration = 0.5f;
    /// <summary>
    /// Both boom sprites reach these scales over BoomScaleDuration, using the eases passed to
    /// BombAnimation.
    /// </summary>
    private const float HoneGBoomTargetScale = 3f;
    private const float BombBoomTargetScale = 17f;
    private const float BoomScaleDuration = 0.5f;
    private const float BoomExplosionWaitDuration = 0.3f;
    private const float BoomSpriteFadeDuration = 0.2f;
    private const float ScreenFadeDuration = 0.2f;
    private const float BombParticleWaitDuration = 1.5f;
    private const float SpriteFadeAlphaMin = 0f;
    private const float TsukumoDollSpreadDuration = 1f;
    private const float TsukumoDollSideOffset = 2f;
    private const float KuchinawaZakoVerticalOffset = -2f;
    private const float KuchinawaBossVerticalOffset = 2f;
    private const float KuchinawaBossRotationZ = 180f;
    /// <summary>
    /// An icon's collect time is max(0.1, kuramaIconCollectDuration * (1 - i / total * 0.7)). For
    /// example, with a collect duration of 1 s and 10 icons, icon 5 takes 1 * (1 - 0.5 * 0.7) =
    /// 0.65 s.
    /// </summary>
    private const float KuramaCollectDurationMinimum = 0.1f;
    private const float KuramaCollectDurationShrinkFactor = 0.7f;
    private const float KuramaIconIntervalBaseSeconds = 1f;
    private const float WadatsumiZakoSpawnY = -5f;
    private const float WadatsumiBossSpawnY = 8.23f;
    private const float WadatsumiSpawnDepthZ = 0f;
    private const int WadatsumiDefaultHealOnStart = 1;
    /// <summary>
    /// The cap is checked against activeHakumenClones, which keeps its entries between bursts until
    /// ResetHakumenClones clears it.
    /// </summary>
    private const int MaxHakumenClones = 2;
    private const float HakumenKonburstWaitDuration = 5f;
    /// <summary>
    /// Null until Bind runs. Every sequence except EndingKonBurst ends immediately while it is
    /// null.
    /// </summary>
    private IBombKonburstHost host;

    private GameObject bombFadePanelObject;
    private Transform canvasTransform;
    private Transform mainCanvasTransform;
    private GameObject bombCollisionObject;
    private GameObject konBurstCollisionObject;
    private GameObject whiteOutImageObject;
    private GameObject honeGBoomPrefab;
    private GameObject bombBoomPrefab;
    private GameObject bombParticlePrefab;
    private GameObject konburstCutinPrefab;
    private GameObject doujiKonburstPrefab;
    private GameObject tsukumoKonburstPrefab;
    private GameObject kuchinawaKonburstPrefab;
    private GameObject[] kuramaSoulBurstIconPrefabs;
    private float kuramaEffectRadius;
    private int kuramaIconsPerSecond;
    private float kuramaIconGenerationDuration;
    private float kuramaIconCollectDuration;
    private GameObject wadatsumiTamatebakoPrefab;
    private ReelManager reelManager;
    private ConvertShotData convertShotData;
    private GameObject hakumenClonePrefab;
    private readonly List<GameObject> activeHakumenClones = new();
    private float konburstEffectDuration;
    /// <summary>
    /// Set by StartingKonBurst and read by EndingKonBurst. This pairing is what lets the ending
    /// fade back in the same panel the start darkened.
    /// </summary>
    private GameObject fadeObjectInstance;
    private BombFade bombFadeComponent;
    /// <summary>
    /// Replaced on each PlayKuramaSoulBurstEffect run. It is cancelled and disposed by the next run
    /// or by CancelKuramaEffect.
    /// </summary>
    private CancellationTokenSource effectCts = null;
    /// <summary>
    /// Set together with the VFX camera request so that ReleaseKuchinawaVfxCameraOverride releases
    /// it at most once per request.
    /// </summary>
    private bool isKuchinawaVfxCameraOverrideActive;

    /// <summary>
    /// ボム演出に必要な参照をまとめて渡す
    /// (コンポーネントが複数あるのでここには GameObject / Transform を残す)
    /// </summary>
    public void Bind(
        IBombKonburstHost bombHost,
        GameObject fadePanelObject,
        Transform canvasRoot,
        Transform mainCanvasRoot,
        GameObject bombCollision,
        GameObject konBurstCollision,
        GameObject whiteOutImage,
        GameObject honeGBoom,
        GameObject bombBoom,
        GameObject bombParticle,
        GameObject konburstCutin,
        GameObject doujiKonburst,
        GameObject tsukumoKonburst,
        GameObject kuchinawaKonburst,
        float konburstDurationSeconds,
        GameObject[] kuramaSoulBurstIcons,
        float kuramaRadius,
        int kuramaIconsPerSec,
        float kuramaGenerationDuration,
        float kuramaCollectDuration,
        GameObject wadatsumiTamatebako,
        ReelManager wadatsumiReel,
        ConvertShotData shotData,
        GameObject hakumenClone)
    {
        // Bind only stores what it is given and checks nothing. A few members are null-checked
        // where they are used, but most are dereferenced directly by the sequences.
        host = bombHost;
        bombFadePanelObject = fadePanelObject;
        canvasTransform = canvasRoot;
        mainCanvasTransform = mainCanvasRoot;
        bombCollisionObject = bombCollision;
        konBurstCollisionObject = konBurstCollision;
        whiteOutImageObject = whiteOutImage;
        honeGBoomPrefab = honeGBoom;
        bombBoomPrefab = bombBoom;
        bombParticlePrefab = bombParticle;
        konburstCutinPrefab = konburstCutin;
        doujiKonburstPrefab = doujiKonburst;
        tsukumoKonburstPrefab = tsukumoKonburst;
        kuchinawaKonburstPrefab = kuchinawaKonburst;
        konburstEffectDuration = konburstDurationSeconds;
        kuramaSoulBurstIconPrefabs = kuramaSoulBurstIcons;
        kuramaEffectRadius = kuramaRadius;
        kuramaIconsPerSecond = kuramaIconsPerSec;
        kuramaIconGenerationDuration = kuramaGenerationDuration;
        kuramaIconCollectDuration = kuramaCollectDuration;
        wadatsumiTamatebakoPrefab = wadatsumiTamatebako;
        reelManager = wadatsumiReel;
        convertShotData = shotData;
        hakumenClonePrefab = hakumenClone;
    }

    // ------------------------------------------------------------------
    //  ホワイトアウト用のエフェクト
    // ------------------------------------------------------------------
    /// <summary>
    /// ホワイトアウトのエフェクトを生成
    /// </summary>
    /// <param name="prefab">エフェクトのプレハブ</param>
    /// <param name="canvasParent">親となるCanvasのTransform</param>
    /// <returns>生成したGameObject</returns>
    public GameObject CreateWhiteOutImage(GameObject prefab, Transform canvasParent)
    {
        GameObject whiteOutImage = Instantiate(prefab);
        // With worldPositionStays false, the image keeps canvas-local layout values instead of
        // being converted from world space. It is then parked at the same hidden Y that
        // BombAnimation's tween restores.
        whiteOutImage.transform.SetParent(canvasParent, false);
        whiteOutImage.GetComponent<RectTransform>().anchoredPosition3D =
            new Vector3(0f, WhiteOutHiddenPosY, 0f); // 画面の外で待機
        return whiteOutImage;
    }


    public GameObject SpawnEffect(
        GameObject prefab,
        Vector3 position,
        Quaternion rotation)
    {
        // VFX Graph prefabs go through the VFX spawn path and all others through the regular pool.
        // Both are spawned with no parent.
        var instance = PlayerBulletPoolHelper.UsesVfxGraph(prefab)
            ? PlayerBulletPoolHelper.SpawnVfxEffect(prefab, position, rotation, null)
            : PlayerBulletPoolHelper.Spawn(prefab, position, rotation, null);

        if (instance != null)
        {
            spawnedEffectObjects.Add(instance);
        }

        return instance;
    }

    /// <summary>
    /// このオーケストレータが生成したエフェクトをすべて削除する
    /// </summary>
    public void DestroyAllSpawnedEffects()
    {
        // Releasing the camera override here means that clearing effects in the middle of a
        // Kuchinawa burst does not leave the VFX camera request held. The coroutine's own later
        // release then does nothing, because of the flag.
        ReleaseKuchinawaVfxCameraOverride();

        foreach (var instance in spawnedEffectObjects)
        {
            if (instance == null) continue;

            // DOTweenで動いているものを止める
            DOTween.Kill(instance);
            // This kills tweens targeted at either the GameObject or its Transform, such as the
            // DOScale and DOMove tweens this class starts on spawned effects.
            DOTween.Kill(instance.transform);

            // クチナワの EndEffect で無効化されたままの SpriteRenderer を復帰させる
            SpriteRenderer spriteRenderer = instance.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = true;
            }

            // IResettableEffect を実装したコンポーネントならリセットを呼ぶ
            var resettable = instance.GetComponent<IResettableEffect>();
            resettable?.ForceReset();

            // VFX Graph のエフェクトでリセットしないと、同じインスタンスを再利用した際に
            // ループが再生されず、既に Stop 済みでスポーンだけ復帰すると
            // フレームを進められず1枚絵のように見えてしまう。
            if (instance.GetComponent<VisualEffect>() != null)
            {
            // VFX Graph instances are destroyed rather than released, for the reason in the
            // comment above. Everything else goes back to the pool.
            PlayerBulletPoolHelper.DestroyEffect(instance);
            }
            else
            {
                PlayerBulletPoolHelper.Release(instance);
            }
        }

        spawnedEffectObjects.Clear();
    }

    /// <summary>
    /// 光線技の演出
    /// </summary>
    /// <returns></returns>
    public IEnumerator BombAnimation(Ease honeGEase = Ease.OutBack, Ease bombEase = Ease.InCirc)
    {
        // Returning here skips the whole sequence, including re-enabling the bomb at the end.
        if (host == null)
        {
            yield break;
        }

        // The start event is raised before anything else and the end event only after the final
        // fade. Listeners therefore see the whole sequence, including invincibility.
        host.InvokeOnBombStart();

        EnemyManager.Instance.ClearAllOnScreenBullets(); // 画面内のすべての敵弾をクリア

        if (bombCollisionObject != null)
        {
            bombCollisionObject.SetActive(true);
        }
        var healthManager = host.PlayerHealth;
        // Super mode stays on through the particle wait and is the invincibility window the
        // comments below refer to.
        healthManager.SetSuperMode(true);

        // ボムの演出SE
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 26);
        // 黒塗りの画像を画面全体にフェードアウトさせる
        var fadePanel = bombFadePanelObject;
        fadePanel.transform.SetParent(canvasTransform);
        // As first sibling under canvasTransform, the panel is drawn before and therefore behind
        // that canvas's other UI children. Zeroing its local position centres it.
        fadePanel.transform.SetAsFirstSibling();
        fadePanel.GetComponent<RectTransform>().localPosition = Vector3.zero;

        // 白塗りの画像を登場させる
        if (whiteOutImageObject != null)
        {
            whiteOutImageObject.SetActive(true);
            var whiteOutRect = whiteOutImageObject.GetComponent<RectTransform>();
            // The tween runs from wherever the image currently sits up to 1070. Its completion
            // snaps it back to the hidden Y, so the next bomb starts from the same place.
            whiteOutRect.DOAnchorPosY(WhiteOutActiveTargetPosY, WhiteOutTweenDuration)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() => whiteOutRect.anchoredPosition3D = new Vector3(0, WhiteOutHiddenPosY, 0)); // 初期位置に戻す
        }
        // The position is captured once. Both boom sprites and the particle effect appear where
        // the player was at bomb start, even if the player moves afterwards.
        Vector3 spawnPosition = host.PlayerTransform.position;
        // 光線となるHoneGBoomを大きくして非表示にしつつ消去
        GameObject honeGBoomObj = SpawnEffect(honeGBoomPrefab, spawnPosition, Quaternion.identity);
        honeGBoomObj.transform.DOScale(HoneGBoomTargetScale, BoomScaleDuration).SetEase(honeGEase);

        // 爆発となるBombBoomを大きくして非表示にしつつ消去
        GameObject bombBoomObj = SpawnEffect(bombBoomPrefab, spawnPosition, Quaternion.identity);
        bombBoomObj.transform.DOScale(BombBoomTargetScale, BoomScaleDuration).SetEase(bombEase);

        // The fades start after 0.3 s and last 0.2 s, so they finish exactly when the 0.5 s scale
        // tweens end.
        yield return new WaitForSeconds(BoomExplosionWaitDuration);

        // フェード
        honeGBoomObj.GetComponent<SpriteRenderer>().DOFade(SpriteFadeAlphaMin, BoomSpriteFadeDuration)
            .OnComplete(() => Destroy(honeGBoomObj));

        bombBoomObj.GetComponent<SpriteRenderer>().DOFade(SpriteFadeAlphaMin, BoomSpriteFadeDuration)
            .OnComplete(() => Destroy(bombBoomObj));

        // フェード演出の実行
        var bombFade = fadePanel.GetComponent<BombFade>();
        // The coroutine waits for the fade-out to finish and then holds a further 0.2 s. The fixed
        // waits in the whole sequence add up to 2.2 s on top of the two fade coroutines.
        yield return StartCoroutine(bombFade.StartFadeOut(fadePanel, ScreenFadeDuration));

        yield return new WaitForSeconds(ScreenFadeDuration);

        // エフェクトの生成
        SpawnEffect(bombParticlePrefab, spawnPosition, Quaternion.identity);

        // 無敵時間
        yield return new WaitForSeconds(BombParticleWaitDuration);

        if (bombCollisionObject != null)
        {
            bombCollisionObject.SetActive(false);
        }
        // When the debug immortality setting is on, super mode is left on after the bomb.
        if (!DebugSettings.IsPlayerImmortal)
        {
            healthManager.SetSuperMode(false);
        }

        yield return StartCoroutine(bombFade.StartFadeIn(fadePanel, ScreenFadeDuration));
        yield return new WaitForSeconds(ScreenFadeDuration);

        // ボムの使用可能判定をリセット
        host.BombLogic.SetCanBomb(true);

        host.InvokeOnBombEnd();

        Debug.Log("ボム演出終了！");
        yield return null;
    }

    /// <summary>
    /// 魂バースト演出の基本シーケンス
    /// 個別の演出に先立ってカットインなどをインスタンス化している
    /// </summary>
    /// <returns></returns>
    public IEnumerator StartingKonBurst(PlayerHealth playerHealth)
    {
        // Returning here leaves fadeObjectInstance untouched, so a following EndingKonBurst may
        // find it still null and skip.
        if (host == null)
        {
            yield break;
        }

        host.InvokeOnBombStart();

        EnemyManager.Instance.ClearAllOnScreenBullets(); // 画面内のすべての敵弾をクリア

        if (konBurstCollisionObject != null)
        {
            konBurstCollisionObject.SetActive(true);
        }

        // 画面全体にフェードアウトさせる
        playerHealth.SetSuperMode(true);

        fadeObjectInstance = bombFadePanelObject;
        fadeObjectInstance.transform.SetParent(canvasTransform);
        fadeObjectInstance.transform.SetAsFirstSibling();
        fadeObjectInstance.GetComponent<RectTransform>().localPosition = Vector3.zero;

        // カットインの表示
        var cutinInstance = SpawnEffect(
            konburstCutinPrefab, 
            host.PlayerTransform.position, 
            Quaternion.identity
        );
        // The cut-in is spawned at the player's world position but then reparented with
        // worldPositionStays false. Its placement therefore comes from its own local values under
        // the main canvas.
        cutinInstance.transform.SetParent(mainCanvasTransform, false);

        // 魂バーストの開始SE（魂バースト開始用の効果音）
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 27);

        // フェード演出の実行
        bombFadeComponent = fadeObjectInstance.GetComponent<BombFade>();
        yield return StartCoroutine(bombFadeComponent.StartFadeOut(fadeObjectInstance, ScreenFadeDuration));

        // エフェクトの生成（反射エフェクト）
        var particleInstance = SpawnEffect(
            bombParticlePrefab, 
            host.PlayerTransform.position, 
            Quaternion.identity
        );
        // The system is stopped before its duration is changed because Unity only allows changing
        // a particle system's duration while it is stopped. It is then replayed, so it lasts
        // konburstEffectDuration.
        var ps = particleInstance.GetComponent<ParticleSystem>();
        ps.Stop();
        var main = ps.main;
        main.duration = konburstEffectDuration; // 魂バーストの継続時間に合わせる
        ps.Play();
    }

    /// <summary>
    /// 魂バースト演出の基本終了シーケンス
    /// </summary>
    /// <returns></returns>
    public IEnumerator EndingKonBurst(PlayerHealth playerHealth)
    {
        // fadeObjectInstance is never cleared after the first StartingKonBurst, so this guard only
        // catches an ending that runs before any start.
        if (fadeObjectInstance == null)
        {
            Debug.LogWarning("EndingKonBurst: FadeObjがnullのため、終了演出をスキップします。");
            yield break;
        }

        // Unlike BombAnimation, the end event here is raised before the fade-in rather than after
        // it.
        host.InvokeOnBombEnd();

        if (konBurstCollisionObject != null)
        {
            konBurstCollisionObject.SetActive(false);
        }

        // フェード演出の実行
        yield return StartCoroutine(bombFadeComponent.StartFadeIn(fadeObjectInstance, ScreenFadeDuration));

        // Super mode is turned off here regardless of the debug immortality setting that
        // BombAnimation checks.
        playerHealth.SetSuperMode(false);
        host.BombLogic.SetCanBomb(true);
    }

    public IEnumerator DoujiKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        var playerHealth = host.PlayerHealth;

        // Yielding the nested enumerator makes Unity run the start sequence to its end, including
        // the fade-out, before the effect spawns.
        yield return StartingKonBurst(playerHealth);
        // エフェクトの生成
        var doujiEffectInstance = SpawnEffect(
            doujiKonburstPrefab, 
            host.PlayerTransform.position, 
            Quaternion.identity
        );
        var spriteRenderer = doujiEffectInstance.GetComponent<SpriteRenderer>();
        // flipY mirrors the effect sprite vertically. The other konbursts use the same flag for
        // sprites or for choosing placement.
        spriteRenderer.flipY = flipY;

        yield return new WaitForSeconds(konburstEffectDuration);

        yield return EndingKonBurst(playerHealth);
        Debug.Log("ドウジの魂バースト演出終了！");

        yield return null;
    }

    public IEnumerator TsukumoKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        var playerHealth = host.PlayerHealth;
        var playerTransform = host.PlayerTransform;

        yield return StartingKonBurst(playerHealth);
        // エフェクトの生成（LのBullet
        var konburstBulletLeft = SpawnEffect(
            tsukumoKonburstPrefab, 
            playerTransform.position, 
            Quaternion.identity
        );
        // Two instances of the same prefab are spawned on the player and then told which side they
        // belong to.
        var konburstBulletRight = SpawnEffect(
            tsukumoKonburstPrefab, 
            playerTransform.position, 
            Quaternion.identity
        );

        // Lにする
        var comLeft = konburstBulletLeft.GetComponent<KonburstTsukumoBullet>();
        var comRight = konburstBulletRight.GetComponent<KonburstTsukumoBullet>();

        comLeft.SetIsL(true);
        comRight.SetIsL(false);

        // プレイヤーの左右2.0unitに移動する
        Vector3 leftOffset = -playerTransform.right; // プレイヤーの左方向（X軸負方向）
        Vector3 rightOffset = playerTransform.right; // プレイヤーの右方向（X軸正方向）
        // Targets are 2 units along the player's right axis each way, measured from the player's
        // position at this moment. An unrotated player at (0, 0) sends them to (-2, 0) and (2, 0).
        Vector3 leftPosition = playerTransform.position + leftOffset * TsukumoDollSideOffset;
        Vector3 rightPosition = playerTransform.position + rightOffset * TsukumoDollSideOffset;
        konburstBulletLeft.transform.DOMove(leftPosition, TsukumoDollSpreadDuration);
        konburstBulletRight.transform.DOMove(rightPosition, TsukumoDollSpreadDuration);

        var spriteRenderer = konburstBulletLeft.GetComponent<SpriteRenderer>();
        spriteRenderer.flipY = flipY;

        var spriteRendererRight = konburstBulletRight.GetComponent<SpriteRenderer>();
        spriteRendererRight.flipY = flipY;

        // The wait covers the 1 s spread first and then the full konburst duration, so this burst
        // lasts 1 s longer than Douji's before the ending.
        yield return new WaitForSeconds(TsukumoDollSpreadDuration);

        yield return new WaitForSeconds(konburstEffectDuration);

        yield return EndingKonBurst(playerHealth);
        Debug.Log("ツクモの魂バースト演出終了！");

        yield return null;
    }

    public IEnumerator KuchinawaKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        // The camera request is made before the start sequence, and the flag is set immediately.
        // This lets DestroyAllSpawnedEffects release it even if this coroutine never reaches its
        // own release.
        StageCameraQualityController.RequestVfxCameraForGameplay();
        isKuchinawaVfxCameraOverrideActive = true;

        var playerHealth = host.PlayerHealth;
        var playerTransform = host.PlayerTransform;

        yield return StartingKonBurst(playerHealth);
        Quaternion rotation;
        Vector3 offset;

        // With flipY true the effect keeps the player's rotation and sits 2 units below. Otherwise
        // it is turned 180 degrees about Z and sits 2 units above.
        if (flipY)
        {
            rotation = playerTransform.rotation * Quaternion.Euler(0, 0, 0);
            offset = new Vector3(0, KuchinawaZakoVerticalOffset, 0);  // プレイヤーから下方向に2.0unit移動
        }
        else
        {
            rotation = playerTransform.rotation * Quaternion.Euler(0, 0, KuchinawaBossRotationZ);
            offset = new Vector3(0, KuchinawaBossVerticalOffset, 0);   // プレイヤーから上方向に2.0unit移動
        }

        var effect = SpawnEffect(
            kuchinawaKonburstPrefab,
            playerTransform.position + offset,
            rotation
        );

        // エフェクトをプレイヤーの子オブジェクトにする
        effect.transform.SetParent(playerTransform, true);

        var snakeManager = host.SnakeBitManager;
        // Snakes that already exist get the same duration and prefab, so their bursts run
        // alongside the player's.
        if (snakeManager != null && snakeManager.HasActiveSnakes)
        {
            // 既存の蛇に対しても同時にバースト演出を開始
            snakeManager.BeginSnakeKonbursts(
                playerTransform,
                flipY,
                konburstEffectDuration,
                kuchinawaKonburstPrefab
            );
        }

        yield return new WaitForSeconds(konburstEffectDuration);

        yield return EndingKonBurst(playerHealth);
        Debug.Log("クチナワの魂バースト演出終了！");

        // The release runs only if the coroutine reaches this point. If it is stopped earlier,
        // DestroyAllSpawnedEffects is where the override is released.
        ReleaseKuchinawaVfxCameraOverride();

        yield return null;
    }

    private void ReleaseKuchinawaVfxCameraOverride()
    {
        // The guard makes repeated calls harmless. Only the first call after a request reaches the
        // controller.
        if (!isKuchinawaVfxCameraOverrideActive)
        {
            return;
        }

        isKuchinawaVfxCameraOverrideActive = false;
        StageCameraQualityController.ReleaseVfxCameraForGameplay();
    }

    public IEnumerator KuramaKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        var playerHealth = host.PlayerHealth;

        yield return StartingKonBurst(playerHealth);
        // 魂バースト演出の実行
        // A new run of the effect (the Kurama focus shot) cancels this one; the cancel is caught so
        // the ending below still lifts invincibility, the dark screen and the bomb lock.
        yield return PlayKuramaSoulBurstEffect().SuppressCancellationThrow().ToCoroutine();

        // The ending also runs straight away when the effect returns early because there are no
        // icon prefabs or no host.
        yield return EndingKonBurst(playerHealth);
        Debug.Log("クラマの魂バースト演出終了！");
    }

    /// <summary>
    /// クラマ用魂バースト演出
    /// </summary>
    /// <returns></returns>
    public async UniTask PlayKuramaSoulBurstEffect()
    {
        // With no prefabs the method returns at once. KuramaKonBurst then ends immediately after
        // its start sequence, with no wait.
        if (host == null
            || kuramaSoulBurstIconPrefabs == null
            || kuramaSoulBurstIconPrefabs.Length == 0)
        {
            return;
        }

        // Any run still in progress is cancelled before its source is replaced. That run stops at
        // its next delay or at the check at the top of its loop.
        effectCts?.Cancel();
        effectCts?.Dispose();
        effectCts = new CancellationTokenSource();
        var token = effectCts.Token;

        float duration = kuramaIconGenerationDuration;
        // With 20 icons per second the interval is 0.05 s. If kuramaIconsPerSecond is 0, the float
        // division gives infinity without throwing, and totalIcons becomes 0, so the loop never
        // runs.
        float interval = KuramaIconIntervalBaseSeconds / kuramaIconsPerSecond; // 1秒間に生成するアイコンの数
        // The icon count is the generation time multiplied by the rate, rounded down. For example,
        // 2 s at 20 per second gives 40 icons.
        int totalIcons = Mathf.FloorToInt(duration * kuramaIconsPerSecond);

        var playerTransform = host.PlayerTransform;

        for (int i = 0; i < totalIcons; i++)
        {
            if (token.IsCancellationRequested) return;
            float ratio = (float)i / (totalIcons);
            // speed is a duration, not a rate. Later icons get shorter collect times, down to 30%
            // of the base, with a floor of 0.1 s, so the icons converge faster as the burst goes
            // on.
            float speed = Mathf.Max(KuramaCollectDurationMinimum, kuramaIconCollectDuration * (1f - ratio * KuramaCollectDurationShrinkFactor));

            // Prefabs are used in turn by index modulo the array length. A null entry is skipped
            // but still uses up its interval.
            var prefab = kuramaSoulBurstIconPrefabs[i % kuramaSoulBurstIconPrefabs.Length]; // アイコンを順番に生成する
            if (prefab != null)
            {
                // Icons are children of the player, so they travel with the player while they fly
                // in toward local zero.
                var icon = PlayerBulletPoolHelper.SpawnAsChild(prefab, playerTransform, Vector3.zero, Quaternion.identity, null);
                // TryGetComponent returns only the first MonoBehaviour found, so only that one
                // script on the icon is disabled.
                if (icon.TryGetComponent(out MonoBehaviour mb))
                {
                    mb.enabled = false;
                }

                // ランダム位置を決定し即時適用
                Vector2 offset2 = UnityEngine.Random.insideUnitCircle * kuramaEffectRadius;
                Vector3 randomOffset = new Vector3(offset2.x, offset2.y, 0f);
                icon.transform.localPosition = randomOffset;

                // アニメーション実行
                icon.transform.localScale = prefab.transform.localScale;

                // SetLink ties each tween's life to the icon GameObject. Move and scale share a
                // duration, so an icon reaches the centre just as it vanishes.
                icon.transform.DOLocalMove(Vector3.zero, speed)
                    .SetEase(Ease.Linear)
                    .SetLink(icon);
                icon.transform.DOScale(Vector3.zero, speed)
                    .SetEase(Ease.Linear)
                    .SetLink(icon)
                    .OnComplete(() =>
                    {
                        // ターゲットに到達したら破棄
                        if (icon != null)
                        {
                            PlayerBulletPoolHelper.Release(icon);
                        }
                    });
            }

            // 次のアイコンを生成するまでの間隔
            await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: token);
        }

        // No icon takes longer than kuramaIconCollectDuration, or 0.1 s if that value is smaller.
        // Waiting this long after the last spawn therefore lets nearly all icons finish before the
        // speed boost.
        await UniTask.Delay(TimeSpan.FromSeconds(kuramaIconCollectDuration), cancellationToken: token);

        // 最高速度まで加速する
        if (PlayerAccess.GetMovement() != null)
        {
            // The speed boost is skipped whenever the run was cancelled, because the delay above
            // throws first.
            PlayerAccess.GetMovement().MaximizeSpeed();
        }
    }

    /// <summary>
    /// クラマ用魂バースト演出のキャンセル
    /// </summary>
    public void CancelKuramaEffect()
    {
        // Setting the field to null lets the next run's null-conditional cancel and dispose calls
        // do nothing.
        effectCts?.Cancel();
        effectCts?.Dispose();
        effectCts = null;
    }

    public IEnumerator WadatsumiKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        var playerHealth = host.PlayerHealth;

        yield return StartingKonBurst(playerHealth);
        // If the shot data is missing, or its stats are not the Wadatsumi type, the as cast gives
        // null and the heal falls back to 1.
        var wadatsumiStats = convertShotData != null
            ? convertShotData.GetStats(SHOT_TYPE.WADATSUMI) as ConvertShotData.WadatsumiShotStats
            : null;

        int healAmount = wadatsumiStats != null ? wadatsumiStats.healOnStart : WadatsumiDefaultHealOnStart;
        playerHealth.Heal(healAmount);
        // Only X follows the player. Y is a fixed world height chosen by flipY, and Z is 0.
        float spawnY = flipY ? WadatsumiZakoSpawnY : WadatsumiBossSpawnY;
        var playerPos = host.PlayerTransform.position;
        Vector3 spawnPosition = new Vector3(playerPos.x, spawnY, WadatsumiSpawnDepthZ);
        if (wadatsumiTamatebakoPrefab != null)
        {
            SpawnEffect(wadatsumiTamatebakoPrefab, spawnPosition, Quaternion.identity);
        }
        else
        {
            Debug.LogError("ワダツミの玉手箱プレハブが設定されていません！");
        }

        yield return new WaitForSeconds(konburstEffectDuration);

        yield return EndingKonBurst(playerHealth);

        yield break;
    }

    /// <summary>
    /// スロットシーケンスを通知するためのリスナー
    /// PlayerBombManager 内のコールバック実装で使用する
    /// </summary>
    public void NotifySlotSequenceFinished()
    {
        // 結果表示が終わった（またはリールがなく回せなかった）ので、スロットの表示を閉じる
        HideWadatsumiSlot();
    }

    /// <summary>
    /// The slot sequence is separate from WadatsumiKonBurst and is started and finished through
    /// these methods by other code.
    /// </summary>
    public void StartWadatsumiSlotSequence()
    {
        if (reelManager == null)
        {
            Debug.LogError("PlayerBombManagerにReelManagerが設定されていません！ Inspectorで参照を確認してください。");
            // With no reel, HideWadatsumiSlot does nothing either, so this call only keeps the
            // notify step in the same order as a normal run.
            NotifySlotSequenceFinished(); // エラー時も終了を通知する
            return;                      // 処理を中断
        }

        // ReelManagerの上位親を表示
        if(reelManager.transform.parent != null && reelManager.transform.parent.parent != null)
        {
            // The slot UI shown and hidden is the reel's grandparent. If that object does not
            // exist, the spin still starts but nothing is shown.
            reelManager.transform.parent.parent.gameObject.SetActive(true);
        }

        reelManager.StartSpin();
    }

    public void HideWadatsumiSlot()
    {
        if (reelManager != null)
        {
            // ReelManagerの上位親を非表示
            if (reelManager.transform.parent?.parent != null)
            {
                reelManager.transform.parent.parent.gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator HakumenKonBurst(bool flipY)
    {
        if (host == null)
        {
            yield break;
        }

        var playerHealth = host.PlayerHealth;

        yield return StartingKonBurst(playerHealth);

        // ハクメンの分身生成SE（魂バースト演出発動の効果音）
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_BOMB, 31); 

        Transform targetToFollow;

        // Clones form a chain: the first follows the player and each later one follows the
        // previous clone. With the cap of 2, the second clone trails the first.
        if (activeHakumenClones.Count < MaxHakumenClones)
        {
            Debug.Log($"ハクメンの分身を生成します。現在の数: {activeHakumenClones.Count}");

            // 追従するターゲットを決定
            if (activeHakumenClones.Count == 0)
            {
                targetToFollow = host.PlayerTransform; // プレイヤーに初期追従
            }
            else
            {
                // 最後のクローンの位置を追従先に
                targetToFollow = activeHakumenClones[activeHakumenClones.Count - 1].transform;
            }

            // クローンを生成・プールから取得し、追従スクリプトに参照を渡す
            GameObject newClone = PlayerBulletPoolHelper.Spawn(
                hakumenClonePrefab,
                targetToFollow.position,
                Quaternion.identity,
                (instance) =>
                {
                    var hakumenBullet = instance.GetComponent<KonburstHakumenBullet>();
                    if (hakumenBullet != null)
                    {
                      hakumenBullet.Initialize(targetToFollow, host.PlayerShotManager); // 追従先ターゲットのTransformを渡す
                    }
                }
            );
            activeHakumenClones.Add(newClone);
        }
        else
        {
            Debug.Log("ハクメンの分身は最大数に達しています。");
            // 最大数に達している場合は生成処理を行わない
        }

        // This burst always waits a fixed 5 s, not konburstEffectDuration.
        yield return new WaitForSeconds(HakumenKonburstWaitDuration);

        yield return EndingKonBurst(playerHealth);
        Debug.Log("ハクメンの魂バースト演出終了！");
    }

    public void ResetHakumenClones()
    {
        // 分身プレハブの生成数に制約をかけるので、再度戦闘に入ったらリセットを行う
        foreach (GameObject clone in activeHakumenClones)
        {
            if (clone != null)
            {
                // Clones go back to the pool, and clearing the list lets the cap count from zero
                // again.
                PlayerBulletPoolHelper.Release(clone);
            }
        }
        activeHakumenClones.Clear();
        Debug.Log("ハクメンの分身をリセットしました。");
    }

    /// <summary>
    /// プレイヤーボムの演出が必要とする依存関係を切り離すためのインターフェース
    /// </summary>
    public interface IBombKonburstHost
    {
        /// <summary>
        /// The player transform is read fresh each time a sequence spawns an effect, so every
        /// effect starts where the player is at that moment.
        /// </summary>
        Transform PlayerTransform { get; }
        PlayerHealth PlayerHealth { get; }
        BombKonburstLogic BombLogic { get; }
        KuchinawaSnakeBitManager SnakeBitManager { get; }
        PlayerShotManager PlayerShotManager { get; }
        /// <summary>
        /// Every sequence that gets past its host check raises the start event, and EndingKonBurst
        /// or BombAnimation's final step raises the end event.
        /// </summary>
        void InvokeOnBombStart();
        void InvokeOnBombEnd();
    }
}
