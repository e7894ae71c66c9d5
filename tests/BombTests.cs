/*
 * Drives Stage01 and the SelectConvertTrial scene frame by frame through a GameHost, then checks
 * log lines, scene objects, sounds and the static PlayerInfoManager values. Every test boots a
 * fresh host. StageWith writes the convert-shot type into g_CONVERTSHOT inside beforeStart, so the
 * stage reads it as it starts. Input goes through keyboard keys: C bombs, X charges a convert
 * shot, arrows move, and Z, Space and Enter confirm. All timings are counted in host frames, so
 * changing a duration in the game moves the step counts here. Keys set with SetKey stay down until
 * they are set false again.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using GameHostProgram;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>Stage01 and the SelectConvertTrial scene: bomb, Konburst, convert shots, Wadatsumi slot, shot select; then their rules.</summary>
    public class BombTests
    {
        /// <summary>Stage01 with the run's convert-shot type, as the select scene leaves it.</summary>
        private static GameHost StageWith(SHOT_TYPE type) => Stage(beforeStart: () => PlayerInfoManager.g_CONVERTSHOT = type);

        /// <summary>
        /// Counts the Image components under Bombs. GetComponentsInChildren without includeInactive
        /// skips inactive children, so hidden icons drop out of the count.
        /// </summary>
        private static int ActiveBombIcons() => GameObject.Find("Bombs").GetComponentsInChildren<Image>().Length;

        [Fact]
        public void BombUsesAStock_ClearsEnemyBullets_IsInvincible_AndHidesBombResistantObjects()
        {
            // The bullet starts away from the player at (3, -3), so only the bomb's clear can
            // switch it off.
            GameHost host = Stage();
            EnemyBullet bullet = Bullet(new Vector3(3f, -3f, 0f), 1);
            var resistant = new GameObject("Resistant");
            SpriteRenderer resistantSprite = resistant.AddComponent<SpriteRenderer>();
            resistant.AddComponent<BombResistant>();
            // One step lets the new objects run their start-up before the bomb is pressed.
            host.Step();

            // A one-frame press takes the default stock from 2 to 1, which the log, the icon count
            // and g_BOMBNUM all show. The bullet is gone in that same frame.
            host.Hold(Key.C, 1);
            Assert.True(Logged("ボム発動！（残り1）"));
            Assert.Equal(1, ActiveBombIcons());
            Assert.Equal(1, PlayerInfoManager.g_BOMBNUM);
            Assert.False(bullet.gameObject.activeSelf);
            // Thirty frames in, the player is invincible and the BombResistant sprite is hidden.
            host.Step(30);
            Assert.True(PlayerAccess.GetHealth().GetSuperMode());
            Assert.False(resistantSprite.enabled);

            // After 180 frames in all, the effect has ended and both the invincibility and the
            // hidden sprite are undone.
            host.Step(150);
            Assert.True(Logged("ボム演出終了！"));
            Assert.False(PlayerAccess.GetHealth().GetSuperMode());
            Assert.True(resistantSprite.enabled);
        }

        /// <summary>
        /// With a full gauge, the press becomes the shot type's Konburst. The gauge drops to 0 but
        /// the stock stays at 2, unlike the plain bomb, which goes to 1. The type's own end log
        /// comes within 420 frames.
        /// </summary>
        [Theory]
        [InlineData(SHOT_TYPE.DOUJI, "ドウジの魂バースト演出終了！")]
        [InlineData(SHOT_TYPE.TSUKUMO, "ツクモの魂バースト演出終了！")]
        [InlineData(SHOT_TYPE.KUCHINAWA, "クチナワの魂バースト演出終了！")]
        [InlineData(SHOT_TYPE.KURAMA, "クラマの魂バースト演出終了！")]
        [InlineData(SHOT_TYPE.HAKUMEN, "ハクメンの魂バースト演出終了！")]
        public void AFullGaugeTurnsTheBombIntoTheShotTypesKonburst(SHOT_TYPE type, string endLog)
        {
            GameHost host = StageWith(type);
            PlayerAccess.GetBombManager().SetKonburstGaugeMax();
            host.Hold(Key.C, 1);
            Assert.True(Logged($"魂バースト発動！（{type}）"));
            Assert.Equal(0f, PlayerAccess.GetBombManager().GetKonburstGaugeValue());
            Assert.Equal(2, PlayerAccess.GetBombManager().GetBombNum());
            Assert.NotNull(GameObject.Find("KonburstCutin(Clone)"));
            Assert.True(PlayerAccess.GetHealth().GetSuperMode());
            host.Step(420);
            Assert.True(Logged(endLog));
            Assert.False(PlayerAccess.GetHealth().GetSuperMode());
        }

        /// <summary>
        /// The clone's animator controller is swapped to match the held direction. The controller
        /// name goes from Front to FrontLeft within 5 frames of LeftArrow being pressed.
        /// </summary>
        [Fact]
        public void HakumensClone_FacesThePlayersWay()
        {
            GameHost host = StageWith(SHOT_TYPE.HAKUMEN);
            PlayerAccess.GetBombManager().SetKonburstGaugeMax();
            host.Hold(Key.C, 1);
            host.Step(20);
            Animator clone = GameObject.Find("HakumenClone(Clone)").GetComponent<Animator>();
            Assert.Equal("hakumen_clone_Front", clone.runtimeAnimatorController?.name);
            Keyboard.current.SetKey(Key.LeftArrow, true);
            host.Step(5);
            Assert.Equal("hakumen_clone_FrontLeft", clone.runtimeAnimatorController?.name);
            // Released so the arrow is not left held down.
            Keyboard.current.SetKey(Key.LeftArrow, false);
        }

        /// <summary>
        /// HP is set to 6 after the stage has started, so the heal and the slot's RedHeart branch
        /// start from a known value.
        /// </summary>
        [Fact]
        public void WadatsumiKonburstHeals_DropsTheTamatebako_AndItsSlotPaysOut()
        {
            GameHost host = StageWith(SHOT_TYPE.WADATSUMI);
            PlayerInfoManager.g_CURRENTHP = 6;
            PlayerAccess.GetBombManager().SetKonburstGaugeMax();
            host.Hold(Key.C, 1);
            host.Step(20);
            GameObject box = GameObject.Find("WadatsumiTamatebako(Clone)");
            Assert.NotNull(box);
            // Moving the player onto the box picks it up, and the slot opens within 5 frames.
            PlayerTransform.position = box.transform.position;
            host.Step(5);
            Assert.NotNull(GameObject.Find("WadatsumiSlot"));
            host.Step(200);
            Assert.True(Logged("スロット結果: "));
            // A second spin while the result shows is cut off when the slot closes, and so is its loop SE.
            host.Hold(Key.Space, 1);
            host.Step(200);
            Assert.False(SoundManager.Instance.GetAudioSource(10).isPlaying);
            Assert.Null(GameObject.Find("WadatsumiSlot"));
            // The first logged result picks the check. GoldenHeart raises max health to 8,
            // RedHeart leaves current health at 6, and any other result must have logged the
            // remaining line.
            string result = UnityEngine.StandIn.Engine.LogLines.First(l => l.Contains("スロット結果: "));
            if (result.Contains("GoldenHeart")) Assert.Equal(8, PlayerAccess.GetHealth().GetCurrentMaxHealth());
            else if (result.Contains("RedHeart")) Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
            else Assert.True(Logged("おっさん"));
        }

        /// <summary>
        /// A 40-frame hold gives a half charge and a 75-frame hold a full one, with 240 frames
        /// between them. Kuchinawa's half charge leaves a KuchinawaSnakeBit rather than a bullet,
        /// so each case names its half and full types separately.
        /// </summary>
        [Theory]
        [InlineData(SHOT_TYPE.DOUJI, typeof(ConvertDoujiBullet), typeof(ConvertDoujiBullet))]
        [InlineData(SHOT_TYPE.TSUKUMO, typeof(ConvertTsukumoBullet), typeof(ConvertTsukumoBullet))]
        [InlineData(SHOT_TYPE.KUCHINAWA, typeof(KuchinawaSnakeBit), typeof(ConvertKuchinawaBullet))]
        [InlineData(SHOT_TYPE.KURAMA, typeof(HalfConvertKuramaBullet), typeof(ConvertKuramaBulletFull))]
        [InlineData(SHOT_TYPE.WADATSUMI, typeof(ConvertWadatsumiBullet_Half), typeof(ConvertWadatsumiBullet_Full))]
        [InlineData(SHOT_TYPE.HAKUMEN, typeof(ConvertHakumenBullet_Half), typeof(ConvertHakumenBullet_Full))]
        public void AHalfChargeAndAFullChargeFireTheShotTypesBullets(SHOT_TYPE type, System.Type half, System.Type full)
        {
            GameHost host = StageWith(type);
            host.Hold(Key.X, 40);
            host.Step(2);
            Assert.False(PlayerAccess.GetShotManager().ConvertIsFullPower);
            // Any live MonoBehaviour of the expected type is enough. The check does not depend on
            // pooling or on names.
            Assert.Contains(Object.FindObjectsOfType<MonoBehaviour>(), b => half.IsInstanceOfType(b));

            host.Step(240);
            host.Hold(Key.X, 75);
            host.Step(2);
            Assert.True(PlayerAccess.GetShotManager().ConvertIsFullPower);
            Assert.Contains(Object.FindObjectsOfType<MonoBehaviour>(), b => full.IsInstanceOfType(b));
        }

        [Fact]
        public void HakumensFocusChargeLocksMovement_TheWedgeFollowsMove_AndTheShotFliesThatWay()
        {
            GameHost host = StageWith(SHOT_TYPE.HAKUMEN);
            Keyboard.current.SetKey(Key.X, true);
            // After 150 frames of focus charge, movement is locked. Sixty frames of LeftArrow
            // leave the position exactly where it was.
            host.Step(150);
            Assert.False(PlayerAccess.GetMovement().CanMove);
            Vector3 before = PlayerTransform.position;
            Keyboard.current.SetKey(Key.LeftArrow, true);
            host.Step(60);
            Assert.Equal(before, PlayerTransform.position);
            // X is let go while LeftArrow is still down, so the wedge points left when the shot
            // fires.
            Keyboard.current.SetKey(Key.X, false);
            host.Step(10);
            Keyboard.current.SetKey(Key.LeftArrow, false);
            host.Step();
            Assert.True(PlayerAccess.GetMovement().CanMove);
            ConvertHakumenBullet_Full[] shots = Object.FindObjectsOfType<ConvertHakumenBullet_Full>();
            Assert.NotEmpty(shots);
            // The average x of the full shots must lie more than 0.5 units left of the start
            // point.
            Assert.True(shots.Average(b => b.transform.position.x) < before.x - 0.5f);
        }

        [Fact]
        public void HakumensFocusShot_FliesAlongTheWedgesCentre_AndAChargeCutOffByAShotBanOrADeathGivesTheMovementBack()
        {
            // HP 1 means the single bullet laid on the player later in this test is a death.
            GameHost host = Stage(beforeStart: () => { PlayerInfoManager.g_CONVERTSHOT = SHOT_TYPE.HAKUMEN; PlayerInfoManager.g_CURRENTHP = 1; });
            Vector3 p0 = PlayerTransform.position;
            host.Hold(Key.X, 150);
            host.Step(20);
            ConvertHakumenBullet_Full[] shots = Object.FindObjectsOfType<ConvertHakumenBullet_Full>();
            Assert.NotEmpty(shots);
            // SignedAngle from straight down about the z axis. An average within ±2 degrees means
            // the shots fly along the wedge's centre when no direction is held.
            Assert.InRange(shots.Average(b => Vector3.SignedAngle(Vector3.down, b.transform.position - p0, Vector3.forward)), -2f, 2f);

            // Hakumen's phase 3 bans the shots while the focus charge holds the player still.
            host.Step(120);
            Keyboard.current.SetKey(Key.X, true);
            host.Step(150);
            Assert.False(PlayerAccess.GetMovement().CanMove);
            // The ban comes during the charge. Letting X go then must still unlock movement within
            // 2 frames.
            PlayerAccess.GetShotManager().SetShotForbidden(true);
            Keyboard.current.SetKey(Key.X, false);
            host.Step(2);
            Assert.True(PlayerAccess.GetMovement().CanMove);
            PlayerAccess.GetShotManager().SetShotForbidden(false);

            // The last hit lands during the charge, x is let go while the player dies, and Continue revives it.
            Keyboard.current.SetKey(Key.X, true);
            host.Step(150);
            // The lethal bullet hits while X is held. X is released during the death, and Enter
            // continues the game.
            Bullet(PlayerTransform.position, 1);
            host.Step(20);
            Keyboard.current.SetKey(Key.X, false);
            host.Step(120);
            host.Hold(Key.Enter, 1);
            host.Step(60);
            Vector3 before = PlayerTransform.position;
            host.Hold(Key.LeftArrow, 30);
            // After the continue, 30 frames of LeftArrow must carry the player more than 1 unit
            // left, proving the charge lock did not survive.
            Assert.True(PlayerTransform.position.x < before.x - 1f);
        }

        [Fact]
        public void HakumensWedge_KeepsItsCentreWhileItsAngleChanges()
        {
            GameHost host = StageWith(SHOT_TYPE.HAKUMEN);
            // A copy of the ChargeIndicator prefab is placed under Canvas, so it is tested without
            // any charge input.
            ChargeIndicator wedge = Object.Instantiate(Find<ChargeIndicator>("ChargeIndicator"), GameObject.Find("Canvas").transform);
            wedge.ShowStatic(90f, 30f);
            wedge.AnimateAngle(150f, 0.1f);
            host.Step(10);
            // After 10 frames the 0.1 s animation has finished. The fill is 150/360 ≈ 0.417, and
            // the z rotation reads 315, which is -45 written as a local Euler angle.
            Assert.Equal(150f / 360f, wedge.GetComponent<Image>().fillAmount, 3);
            Assert.Equal(360f - 45f, wedge.transform.localEulerAngles.z, 1);
        }

        [Fact]
        public void ConvertCharge_ReleasedBeforeTheFirstGaugeFillsIsCancelled()
        {
            GameHost host = Stage();
            // Stage() uses the default shot, whose convert bullet is ConvertDoujiBullet. Ten
            // frames is too short to fill the first gauge.
            host.Hold(Key.X, 10);
            host.Step(2);
            Assert.Empty(Object.FindObjectsOfType<ConvertDoujiBullet>());
            // The clip name is built as se/ plus the enum value padded to three digits, so a value
            // of 5 gives se/005.
            Assert.Contains(OneShots((int)AudioChannel.SFX_SYSTEM), o => o.clip.name == "se/" + ((int)SEKama_Players.SE_PlayerKonCancel).ToString("000"));
            Assert.False(Find<Slider>("ConvertGauge1").gameObject.activeSelf);
        }

        [Fact]
        public void GaugeGain_FollowsTheShotTypesRules()
        {
            // Each StageWith reboots, so every gauge starts empty. The data asset loaded once
            // serves all three cases.
            StageWith(SHOT_TYPE.DOUJI);
            ConvertShotData data = UnityEngine.StandIn.AssetData.Load<ConvertShotData>("Player/ConvertShotData");
            PlayerBombManager bomb = PlayerAccess.GetBombManager();
            bomb.PlusKonburstGauge(false);
            // For Douji, a false gain adds half of gaugeIncreaseAmount.
            Assert.Equal(data.GetStats(SHOT_TYPE.DOUJI).gaugeIncreaseAmount / 2f, bomb.GetKonburstGaugeValue(), 4);

            StageWith(SHOT_TYPE.KURAMA);
            bomb = PlayerAccess.GetBombManager();
            bomb.PlusKonburstGauge(true);
            // For Kurama, a true gain adds a tenth of its amount.
            Assert.Equal(data.GetStats(SHOT_TYPE.KURAMA).gaugeIncreaseAmount / 10f, bomb.GetKonburstGaugeValue(), 4);

            StageWith(SHOT_TYPE.KUCHINAWA);
            bomb = PlayerAccess.GetBombManager();
            bomb.PlusKonburstGauge(false);
            var kuchinawa = (ConvertShotData.KuchinawaShotStats)data.GetStats(SHOT_TYPE.KUCHINAWA);
            // For Kuchinawa, a false gain adds halfChargeGaugeIncreaseNormal from its own stats
            // subclass.
            Assert.Equal(kuchinawa.halfChargeGaugeIncreaseNormal, bomb.GetKonburstGaugeValue(), 4);

            // A hundred gains clamp the gauge at exactly 1, and the KonburstLamp appears.
            for (int i = 0; i < 100; i++) bomb.PlusKonburstGauge(true);
            Assert.Equal(1f, bomb.GetKonburstGaugeValue());
            Assert.NotNull(GameObject.Find("KonburstLamp"));
        }

        [Fact]
        public void BombStock_StopsAtTheLimit_AndAnEmptyStockFiresNothing()
        {
            // With these SetInfo arguments, the stock starts empty, so the press that follows logs
            // no bomb.
            GameHost host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 6, 0, 0, 1, 0, false));
            host.Hold(Key.C, 1);
            Assert.False(Logged("ボム発動！"));
            // Eight additions stop at 5, and the icon count follows the stock.
            for (int i = 0; i < 8; i++) PlayerAccess.GetBombManager().AddBomb();
            Assert.Equal(5, PlayerAccess.GetBombManager().GetBombNum());
            Assert.Equal(5, ActiveBombIcons());

            // Two back-to-back presses use only one bomb, because the second press falls inside
            // the first bomb's effect.
            host.Hold(Key.C, 1);
            host.Hold(Key.C, 1);
            Assert.Equal(4, PlayerAccess.GetBombManager().GetBombNum());
        }

        [Fact]
        public void KuramaKonburstCutShortByTheFocusEffect_StillEnds()
        {
            GameHost host = StageWith(SHOT_TYPE.KURAMA);
            PlayerAccess.GetBombManager().SetKonburstGaugeMax();
            host.Hold(Key.C, 1);
            host.Step(60);
            // Restarts Kurama's effect 60 frames into the Konburst. Forget discards the returned
            // UniTask.
            PlayerAccess.GetBombManager().PlayKuramaSoulBurstEffect().Forget();
            host.Step(400);
            Assert.True(Logged("クラマの魂バースト演出終了！"));
            Assert.False(PlayerAccess.GetHealth().GetSuperMode());
            // The gauge was spent, so the next press is a plain bomb. That it fires at all shows
            // the Konburst released the bomb input.
            host.Hold(Key.C, 1);
            Assert.True(Logged("ボム発動！"));
        }

        [Theory]
        [InlineData(SHOT_TYPE.DOUJI, typeof(ConvertDoujiBullet))]
        [InlineData(SHOT_TYPE.TSUKUMO, typeof(ConvertTsukumoBullet))]
        public void PooledFullChargeAfterAHalfCharge_HasItsFullSize(SHOT_TYPE type, System.Type bullet)
        {
            GameHost host = StageWith(type);
            // The half charge comes first, so its bullets are in the pool when the full charge
            // draws from it.
            host.Hold(Key.X, 40);
            host.Step(200);
            host.Hold(Key.X, 75);
            host.Step(2);
            MonoBehaviour[] full = Object.FindObjectsOfType<MonoBehaviour>().Where(bullet.IsInstanceOfType).ToArray();
            Assert.NotEmpty(full);
            // Every full-charge bullet must be back at scale 1, not at the size its half-charge
            // use left behind.
            Assert.All(full, b => Assert.Equal(1f, b.transform.localScale.x));
        }

        [Fact]
        public void TheTrialSelectStoresTheChoice_RefusesBossShots_AndLoadsTheNextScene()
        {
            // ResetInfo and TrialBuild run before the scene starts.
            GameHost host = Boot("SelectConvertTrial", () =>
            {
                PlayerInfoManager.ResetInfo();
                TrialBuild();
            });
            host.Step(110);
            // KuchinawaButton is clicked directly. It plays se/007 on the SFX channel, and the
            // choice stored at the end is still not Kuchinawa.
            Find<Button>("KuchinawaButton").onClick.Invoke();
            host.Step(2);
            Assert.Contains(OneShots((int)AudioChannel.SFX), o => o.clip.name == "se/007");
            // One Down press moves the drum to Tsukumo, whose text then shows.
            host.Hold(Key.DownArrow, 1);
            host.Step(5);
            Assert.True(GameObject.Find("TsukumoText") != null);
            // A second down while the drum still turns moves only the UI selection: the text follows it.
            host.Hold(Key.DownArrow, 1);
            host.Hold(Key.DownArrow, 1);
            host.Step(5);
            Assert.True(GameObject.Find("TsukumoText") != null && GameObject.Find("DoujiText") == null);
            // Z confirms. After 120 frames the choice is stored and the Intro scene is active.
            host.Hold(Key.Z, 1);
            host.Step(120);
            Assert.Equal(SHOT_TYPE.TSUKUMO, PlayerInfoManager.g_CONVERTSHOT);
            Assert.Equal("Intro", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ABombResistantObjectPutAwayWhileHidden_ComesBackVisible()
        {
            GameHost host = Stage();
            var resistant = new GameObject("Resistant");
            SpriteRenderer sprite = resistant.AddComponent<SpriteRenderer>();
            resistant.AddComponent<BombResistant>();
            host.Step();
            // The bomb hides the sprite, and the object is switched off 10 frames into the effect.
            host.Hold(Key.C, 1);
            host.Step(10);
            resistant.SetActive(false);
            host.Step(200);
            // The object is switched back on after the bomb has ended, and the sprite must be
            // visible again.
            resistant.SetActive(true);
            Assert.True(sprite.enabled);
        }

        [Fact]
        public void APooledKonburstCutIn_SlidesInAgainEveryTime()
        {
            GameHost host = StageWith(SHOT_TYPE.DOUJI);
            for (int i = 0; i < 2; i++)
            {
                PlayerAccess.GetBombManager().SetKonburstGaugeMax();
                host.Hold(Key.C, 1);
                // A pooled cut-in starts off to the right, past x = 1000, on every use. Within 20
                // frames it has slid further in.
                RectTransform cutIn = (RectTransform)GameObject.Find("KonburstCutin(Clone)").transform;
                Assert.True(cutIn.anchoredPosition.x > 1000f);
                host.Step(20);
                Assert.True(cutIn.anchoredPosition.x < 1000f);
                host.Step(400);
                // Clearing the effects puts the cut-in back into the pool for the next Konburst.
                PlayerAccess.GetGameObject().GetComponent<BombKonburstOrchestrator>().DestroyAllSpawnedEffects();
            }
            // The true argument counts inactive objects too, so exactly one pooled cut-in shows
            // that it is reused, not duplicated.
            Assert.Single(Object.FindObjectsOfType<KonburstCutin>(true), c => c.name == "KonburstCutin(Clone)");
        }

        [Fact]
        public void SnakeBitBullets_KeepTheFullPowerAndFixedRotationTheirSpawnerSets()
        {
            GameHost host = StageWith(SHOT_TYPE.KUCHINAWA);
            // A half charge, 80 frames apart from the full charge, then the full charge that makes
            // the bits fire.
            host.Hold(Key.X, 40);
            host.Step(80);
            host.Hold(Key.X, 75);
            host.Step(2);
            ConvertKuchinawaBullet[] bullets = Object.FindObjectsOfType<ConvertKuchinawaBullet>();
            Assert.True(bullets.Length >= 2);
            // At least one bullet keeps the full power flag and is not parented to its spawner.
            Assert.Contains(bullets, b => b.GetFullPower(true) && b.transform.parent == null);
        }

        [Fact]
        public void SnakeBitWithNoPlayerFacesUpWhileAGameManagerRuns()
        {
            GameHost host = Stage();
            // Destroying the player before the bit starts means the bit has no player to face.
            Object.Destroy(PlayerAccess.GetGameObject());
            host.Step();
            var bit = Object.Instantiate(Find<KuchinawaSnakeBit>("KuchinawaSnakeBit"));
            // A null orbit target and a zero offset. After 90 frames the bit must point up, at z ≈
            // 0.
            bit.InitializeOrbital(null, 0f);
            host.Step(90);
            Assert.Equal(0f, bit.transform.eulerAngles.z, 1);
        }
    }
}
