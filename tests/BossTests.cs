/*
 * Boots Stage04 with Kurama and Stage06 with Hakumen through BossStage, each with a fresh run.
 * BossStage also sets the debug start phase and disables the player's collider, so patterns can
 * run for thousands of frames. The tests watch the boss through its HP slider, its log lines,
 * counts of named objects, TextMeshPro texts and one-shot sounds. StepUntil waits for events whose
 * frame is not fixed, and it fails once its frame limit passes. Phases are advanced by calling
 * Damage directly, or by laying copies of the player's NormalBullet on a target.
 */
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>The Stage04 (Kurama) and Stage06 (Hakumen) setups; then their rules and mended faults.</summary>
    public class BossTests
    {
        /// <summary>A boss stage with a new run's state, starting at the debug start phase given; the player cannot be hit.</summary>
        private static GameHost BossStage(string scene, int phase = 1)
        {
            GameHost host = Boot(scene, () =>
            {
                PlayerInfoManager.ResetInfo();
                PlayerInfoManager.g_gameMode = PlayerInfoManager.GameMode.Normal;
            });
            // Admin debug is unlocked only when a later phase is requested, so phase 1 starts as
            // in normal play.
            DebugSettings.IsAdminDebugUnlocked = phase > 1;
            DebugSettings.BossStartPhase = phase;
            // With the collider off, enemy bullets cannot end the run while a test waits.
            PlayerTransform.GetComponent<Collider2D>().enabled = false;
            host.Step();
            return host;
        }

        private static Slider HpBar => Find<Slider>("BossHP");

        /// <summary>
        /// Counts objects by exact name. FindObjectsOfType skips inactive objects by default, so
        /// pooled, hidden copies are not counted.
        /// </summary>
        private static int Active(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

        /// <summary>
        /// Steps until done() holds or maxFrames have passed. The final assert turns a timeout into
        /// a failure.
        /// </summary>
        private static void StepUntil(GameHost host, System.Func<bool> done, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames && !done(); i++) host.Step();
            Assert.True(done());
        }

        /// <summary>
        /// Degrees from the +x axis, in the range -180 to 180.
        /// </summary>
        private static float Angle(Vector3 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;

        /// <summary>
        /// The true argument also collects texts on inactive children.
        /// </summary>
        private static string[] Texts(string name) => Find<Transform>(name).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text).ToArray();

        [Fact]
        public void TheHpBarFollowsDamage_PhasesChangeAtTheThresholds_AndTheBossDies()
        {
            GameHost host = BossStage("Stage04");
            var boss = Object.FindObjectOfType<BossKurama>();
            Assert.Equal(1f, HpBar.value);
            host.Step(120);
            Assert.True(Active("Wildly_Long(Clone)") > 0);

            // Each Damage call is checked against the slider value it must leave: 0.7 after the
            // first, 0.35 after the second.
            boss.Damage(200f);
            Assert.Equal(0.7f, HpBar.value, 3);
            Assert.True(Logged("フェーズ1からフェーズ2へ移行します。"));
            // During the phase change the boss is invincible. Phase 1's Wildly_Long bullets are
            // cleared within 3 frames.
            Assert.True(boss.IsInvincible);
            host.Step(3);
            Assert.Equal(0, Active("Wildly_Long(Clone)"));
            // Invincibility ends within 123 frames, once phase 2 has begun.
            host.Step(120);
            Assert.False(boss.IsInvincible);
            Assert.Equal(2, boss.GetCurrentPhase());
            Assert.True(Logged("フェーズ２開始"));

            boss.Damage(200f);
            Assert.Equal(0.35f, HpBar.value, 3);
            host.Step(125);
            Assert.True(Logged("フェーズ３開始"));

            boss.Damage(9999f);
            host.Step();
            Assert.True(Logged("ボス撃破: Kurama (ボス_クラマ)"));
            Assert.False(HpBar.gameObject.activeSelf);
            Assert.Null(GameObject.Find("Kurama"));
        }
    
        [Fact]
        public void KuramaPhase1_LyricAndCallBubblesFollowTheBossBgm_WhileKuramaShoots()
        {
            GameHost host = BossStage("Stage04");
            var director = Object.FindObjectOfType<PlayableDirector>();
            AudioSource bgm = SoundManager.Instance.GetAudioSource(0);
            // Waits for the boss BGM on audio source 0 to pass 3 s. The timeline time must match
            // it when both are rounded to one decimal place.
            StepUntil(host, () => bgm.isPlaying && bgm.time >= 3f);
            Assert.Equal("bgm/12", bgm.clip.name);
            Assert.Equal(bgm.time, (float)director.time, 1);
            Assert.Equal(new[] { "（歌詞1）" }, Texts("LyricBubble(Clone)"));
            Assert.Equal(0, Active("AinoteBubbles(Clone)"));
            Assert.True(Active("Wildly_Long(Clone)") > 0);

            // The call bubbles are checked at fixed BGM times: four at 6 s, a different four at
            // 7.6 s, none at 8.5 s, while the lyric bubble moves on.
            StepUntil(host, () => Active("Snipe_Normal(Clone)") > 0);
            StepUntil(host, () => bgm.time >= 6f);
            Assert.Equal(new[] { "ハイ！", "ハイ！", "ハイ！", "ハイ！" }, Texts("AinoteBubbles(Clone)"));
            StepUntil(host, () => bgm.time >= 7.6f);
            Assert.Equal(new[] { "せーの", "ハイ", "ハイ", "ハイ" }, Texts("AinoteBubbles(Clone)"));
            StepUntil(host, () => bgm.time >= 8.5f);
            Assert.Equal(0, Active("AinoteBubbles(Clone)"));
            Assert.Equal(new[] { "（歌詞3）" }, Texts("LyricBubble(Clone)"));

            StepUntil(host, () => Active("Stage04_PenLightBullet_B(Clone)") > 0, 300);
        }
    
        [Fact]
        public void KuramaPhase2_PenLightsFromBothSides_ThenTheKaraokeCrossPentagonWithItsScore_AndTheLightComesBack()
        {
            GameHost host = BossStage("Stage04", 2);
            var boss = Object.FindObjectOfType<BossKurama>();
            SpriteRenderer background = Find<SpriteRenderer>("BackGround");
            StepUntil(host, () => Logged("フェーズ２開始"));
            host.Step();
            // The Warning shows one frame after phase 2 starts. The background's red channel falls
            // to 0.2 within 90 frames.
            Assert.Equal(1, Active("Warning(Clone)"));
            host.Step(90);
            Assert.Equal(0.2f, background.color.r, 2);

            // 11 rounds of pen lights from both sides; the aimed one comes three times (every 2 s).
            var thrown = new System.Collections.Generic.HashSet<int>();
            var aimed = new System.Collections.Generic.HashSet<int>();
            StepUntil(host, () =>
            {
                foreach (var p in Object.FindObjectsOfType<ThrowRandomPenLight>()) thrown.Add(p.GetInstanceID());
                foreach (var p in Object.FindObjectsOfType<ThrowBeamPenLight>()) aimed.Add(p.GetInstanceID());
                return Object.FindObjectsOfType<KaraokeCrossBullet>().Length == 5;
            });
            Assert.Equal(22, thrown.Count);
            Assert.Equal(3, aimed.Count);

            // Five bullets fly at a steady speed to the points of a pentagon round the origin, which then shows.
            KaraokeCrossBullet[] cross = Object.FindObjectsOfType<KaraokeCrossBullet>();
            Vector3 start = cross[0].transform.position;
            host.Step(30);
            Vector3 half = cross[0].transform.position;
            host.Step(30);
            Vector3 end = cross[0].transform.position;
            // Halfway through the 60 frames, about half the distance is covered (ratio 0.47 to
            // 0.53), which shows a steady speed. The end point lies 5 to 6 units from the origin.
            Assert.InRange(Vector3.Distance(start, half) / Vector3.Distance(start, end), 0.47f, 0.53f);
            Assert.InRange(end.magnitude, 5f, 6f);
            MeshRenderer pentagon = Find<MeshRenderer>("Pentagon");
            Assert.True(pentagon.enabled);
            // Six vertices means the five points plus one more.
            Assert.Equal(6, pentagon.GetComponent<MeshFilter>().mesh.vertices.Length);
            string score = Texts("KaraokePointText(Clone)")[0];
            // The score is an integer from 80 to 94 followed by 点.
            Assert.Matches("^(8[0-9]|9[0-4])点$", score);
            Assert.Contains(OneShots(4), o => o.clip.name == "se/065");
            StepUntil(host, () => OneShots(4).Any(o => o.clip.name == "se/066"), 10);

            // After their stop all five start tracing the edges together (within a frame), then cross at the boss and the score goes.
            Vector3[] landed = cross.Select(c => c.transform.position).ToArray();
            StepUntil(host, () => cross.Any(c => c.transform.position != landed[System.Array.IndexOf(cross, c)]));
            host.Step();
            Assert.All(cross, c => Assert.NotEqual(landed[System.Array.IndexOf(cross, c)], c.transform.position));
            // The score flag clears within 300 frames. The pentagon and the score text then go
            // away.
            StepUntil(host, () => !boss.GetKaraokePointFlag(), 300);
            host.Step();
            Assert.False(pentagon.enabled);
            Assert.Equal(0, Active("KaraokePointText(Clone)"));

            // Leaving phase 2 brings the background back to full light.
            boss.Damage(200f);
            StepUntil(host, () => Logged("フェーズ３開始"), 200);
            Assert.Equal(1f, background.color.r, 2);
        }
    
        [Fact]
        public void AKaraokeVolleyBrokenBeforeItsEdgeWalk_GoesAwayWhole()
        {
            GameHost host = BossStage("Stage04", 2);
            StepUntil(host, () => Object.FindObjectsOfType<KaraokeCrossBullet>().Length == 5);
            // Sixty-two frames after all five exist, the volley has landed but not yet begun its
            // edge walk.
            host.Step(62);
            // One landed bullet is erased (a shield bubble, say): the other four can never make five, so they go too.
            Object.Destroy(Object.FindObjectsOfType<KaraokeCrossBullet>()[0].gameObject);
            host.Step(2);
            Assert.Empty(Object.FindObjectsOfType<KaraokeCrossBullet>());
        }

        [Fact]
        public void KuramaPhase3_SoundBulletRingsAndBerserkBullets_ThenBerserkAtLowHp()
        {
            GameHost host = BossStage("Stage04", 3);
            var boss = Object.FindObjectOfType<BossKurama>();
            EnemyBullet[] Notes() => Object.FindObjectsOfType<EnemyBullet>().Where(b => b.name.StartsWith("Kurama_Sound")).ToArray();

            // A ring of 30 notes, each in its own direction, 12 degrees apart.
            StepUntil(host, () => Notes().Length == 30);
            host.Step();
            // The ring is fired from ControlPoints[4].
            Assert.Equal(GameHostProgram.BossStage.ControlPoints[4], (Vector2)boss.transform.position);
            // Adding 360 before % 360 maps the angles into 0 to 359, so -90 becomes 270. Thirty
            // distinct angles with neighbouring gaps of 11 to 13 degrees make the 12-degree ring.
            int[] angles = Notes().Select(n => n.transform.position - boss.transform.position)
                .Select(d => Mathf.RoundToInt(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + 360f) % 360).OrderBy(a => a).ToArray();
            Assert.Equal(30, angles.Distinct().Count());
            Assert.All(angles.Zip(angles.Skip(1)), p => Assert.InRange(p.Second - p.First, 11, 13));

            StepUntil(host, () => Active("Kurama_Berserk_Bullet(Clone)") == 3);
            StepUntil(host, () => OneShots(4).Any(o => o.clip.name == "se/056"), 10);

            // Eighty damage brings Kurama to low HP. The berserk log follows within 5 frames, and
            // later a three-shot snipe from x = ±4.
            boss.Damage(80f);
            StepUntil(host, () => Logged("Kurama が狂化しました！"), 5);
            StepUntil(host, () => Active("Snipe_Normal(Clone)") == 3, 120);
            Assert.Equal(4f, Mathf.Abs(boss.transform.position.x), 2);
        }
    
        private static BossHakumen Hakumen => Find<BossHakumen>("Hakumen");

        /// <summary>
        /// Clones are BossHakumen objects marked isClone. The real body is found by name instead.
        /// </summary>
        private static BossHakumen[] Clones => Object.FindObjectsOfType<BossHakumen>().Where(h => h.isClone).ToArray();

        /// <summary>One of the player's normal shots, laid on the target (it hits on the next physics step).</summary>
        private static void Shoot(Component target) =>
            Object.Instantiate(Find<NormalBullet>("NormalBullet").gameObject, target.transform.position, Quaternion.identity);

        [Fact]
        public void HakumenPhase1_IsUntouchableWhileItsPartnerLives_AndThePartnersDeathCostsAThird()
        {
            // With its partner alive, Hakumen ignores a hit of 50 and the bar stays full.
            GameHost host = BossStage("Stage06");
            var partner = Object.FindObjectOfType<SubBossKuchinawa>();
            host.Step(30);
            Assert.True(Hakumen.IsInvincible);
            Hakumen.Damage(50f);
            Assert.Equal(1f, HpBar.value);
            StepUntil(host, () => Active("Wildly_Normal(Clone)") > 0);
            Assert.Equal(1f, Find<Slider>("PartnerHP").value);

            // Stage06 is set before the partner dies.
            PlayerInfoManager.stageInfo = PlayerInfoManager.StageInfo.Stage06; // the last stage: the partner's fall is no clear
            partner.Damage(999f);
            Assert.True(Logged("パートナー(朽縄)が死亡!白面に即座にダメージを与え、フェーズ2に移行します。"));
            // The partner's death takes a third of Hakumen's bar, hides PartnerHP, and leads into
            // phase 2 within 200 frames without leaving the scene.
            Assert.Equal(2f / 3f, HpBar.value, 3);
            Assert.False(Find<Slider>("PartnerHP").gameObject.activeSelf);
            Assert.False(Hakumen.IsDead());
            StepUntil(host, () => Logged("ハクメン フェーズ2 本編開始"), 200);
            Assert.Equal("Stage06", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void HakumenPhase2_ClonesAreShuffled_AHitCloneFadesAndIsRefilled_AndAHitOnTheBodyIsNoticed()
        {
            GameHost host = BossStage("Stage06", 2);
            StepUntil(host, () => Logged("全体シャッフルを開始します。"));
            // Two clones exist during the shuffle, and the body and the clones are all invincible.
            Assert.Equal(2, Clones.Length);
            Assert.True(Hakumen.IsInvincible && Clones.All(c => c.IsInvincible));
            StepUntil(host, () => Logged("全体シャッフルが完了しました。"), 60);
            Vector2[] slots = { GameHostProgram.BossStage.ControlPoints[0], GameHostProgram.BossStage.ControlPoints[1], GameHostProgram.BossStage.ControlPoints[2] };
            // After the shuffle, the three positions sorted by x must lie within 0.05 of
            // ControlPoints 0 to 2.
            Assert.Equal(slots.OrderBy(v => v.x), Clones.Append(Hakumen).Select(h => (Vector2)h.transform.position).OrderBy(v => v.x),
                (a, b) => Vector2.Distance(a, b) < 0.05f);

            Clones[0].Damage(20f);
            StepUntil(host, () => Logged("分身が1体破壊されました。残数: 1"), 130);
            // Shots are laid on the body every 10 frames, up to 60 times, until the body-hit log
            // appears. The refill then brings the clone count back to 2.
            for (int i = 0; i < 60 && !Logged("本体が被弾!"); i++)
            {
                Shoot(Hakumen);
                host.Step(10);
            }
            Assert.True(Logged("本体が被弾!指定時間後に分身をチェックします。"));
            StepUntil(host, () => Logged("分身が破壊されたため、補充します。"), 200);
            host.Step(40);
            Assert.Equal(2, Clones.Length);
        }

        [Fact]
        public void HakumenTakesNoHitFromTheEndOfPhase2UntilPhase3Runs()
        {
            GameHost host = BossStage("Stage06", 2);
            StepUntil(host, () => Logged("全体シャッフルが完了しました。"));
            // The phase change is logged at once. The HP read right after is what phase 2 leaves
            // behind.
            Hakumen.Damage(9999f);
            Assert.True(Logged("フェーズ2からフェーズ3へ移行します。"));
            float hp = Hakumen.GetHp();
            TMPro.TextMeshProUGUI count = Find<TMPro.TextMeshProUGUI>("CountText");
            // Shots land every frame until the countdown shows, so any hit let through before
            // phase 3 runs would lower the HP.
            for (int i = 0; i < 300 && !count.gameObject.activeSelf; i++)
            {
                Shoot(Hakumen);
                host.Step();
            }
            Assert.True(count.gameObject.activeSelf);
            // As phase 2 left it, less the first frame of phase 3's run-down with its 60 s.
            Assert.Equal(hp * (1f - 1f / 3600f), Hakumen.GetHp(), 3);
        }

        [Fact]
        public void HakumenPhase3_SixtySecondsOfFireConveyorVortexAndFans_CountedDown_ThenHakumenFalls()
        {
            GameHost host = BossStage("Stage06", 3);
            TMPro.TextMeshProUGUI count = Find<TMPro.TextMeshProUGUI>("CountText");
            StepUntil(host, () => count.gameObject.activeSelf, 200);
            host.Step();
            // The countdown starts at 60, and Hakumen is invincible for the whole phase.
            Assert.Equal("60", count.text);
            Assert.True(Hakumen.IsInvincible);

            // Waits in turn for 20 conveyor fires, 16 vortex bullets and one MoonEffect.
            StepUntil(host, () => Active("ConveyorFire(Clone)") == 20, 90);
            StepUntil(host, () => Active("HakumenVortexBullet(Clone)") == 16, 90);
            StepUntil(host, () => Active("MoonEffect(Clone)") == 1, 300);

            // The fan: 36 shots within 45 degrees of the line to the player, with a gap of at least 15 degrees to escape through.
            StepUntil(host, () => Active("HakumenFanBullet(Clone)") > 0, 120);
            Vector3 from = Hakumen.transform.position;
            Vector3 aim = PlayerTransform.position - from;
            var angles = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 90; i++)
            {
                // Each shot is seen once, on its first step out (0.2 a frame).
                angles.AddRange(Object.FindObjectsOfType<EnemyBullet>().Where(b => b.name == "HakumenFanBullet(Clone)")
                    .Select(b => b.transform.position - from).Where(d => d.magnitude > 0f && d.magnitude < 0.3f).Select(d => Angle(d) - Angle(aim)));
                host.Step();
            }
            Assert.Equal(36, angles.Count);
            float[] sorted = angles.OrderBy(a => a).ToArray();
            Assert.InRange(sorted[0], -45f, 45f);
            Assert.InRange(sorted[35], -45f, 45f);
            // The largest gap between sorted neighbouring angles is the escape gap.
            Assert.True(sorted.Zip(sorted.Skip(1)).Max(p => p.Second - p.First) >= 15f);

            // Lasting the full 60 s takes up to 3700 frames. The countdown then reads 0 and hides,
            // Hakumen falls, and the conveyor fires are cleared.
            StepUntil(host, () => Logged("Phase3の耐久成功！"), 3700);
            Assert.Equal("0", count.text);
            Assert.False(count.gameObject.activeSelf);
            Assert.True(Logged("ボス撃破: Hakumen (ボス_ハクメン)"));
            Assert.Equal(0, Active("ConveyorFire(Clone)"));
        }
    
        [Fact]
        public void TheDebugMenusStartPhase_AppliedOnAStageJump_StartsHakumenInPhase3WithoutItsPartner()
        {
            GameHost host = Boot("Splash", PlayerInfoManager.ResetInfo);
            // A scripted input run from the splash screen. It clicks the phase 3 start, then jumps
            // to Stage06.
            host.Run(new[] { "wait 12", "type topgapgg", "press rightArrow", "press rightArrow", "press rightArrow", "press f12", "click フェーズ3", "click Stage06" });
            host.Step(2);
            Assert.Equal("Stage06", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Starting in phase 3 destroys the partner, and the bar sits at 0.35.
            Assert.True(Logged("[デバッグ] Phase3から開始するため、パートナーのクチナワを強制的に破棄します。"));
            Assert.Null(Object.FindObjectOfType<SubBossKuchinawa>());
            StepUntil(host, () => Hakumen.GetCurrentPhase() == 3, 200);
            Assert.Equal(0.35f, HpBar.value, 3);
        }

        [Fact]
        public void AVortexBulletKeepsTurningTheSameWayWhenItStartsToStraighten()
        {
            GameHost host = BossStage("Stage06");
            var bullet = Object.Instantiate(Find<HakumenVortexBullet>("HakumenVortexBullet").gameObject, new Vector3(0f, -2f, 0f), Quaternion.identity)
                .GetComponent<HakumenVortexBullet>();
            // Fire, Stop and StartHomingAndCurve are called in this order, so the bullet begins
            // its curve from a standstill.
            bullet.Fire(Vector2.down, 10f, 3f, 0.5f);
            bullet.Stop();
            bullet.StartHomingAndCurve(new Vector3(0f, 2f, 0f), 10f, 210f);
            var body = bullet.GetComponent<Rigidbody2D>();
            host.Step(2);
            float heading = Angle(body.velocity);
            for (int i = 0; i < 150; i++)
            {
                host.Step();
                // Adding 540 keeps the sum positive before % 360, and subtracting 180 maps the
                // turn into -180 to 180. A heading change from -170 to 170 comes out as -20,
                // clockwise.
                float next = Angle(body.velocity), turn = (next - heading + 540f) % 360f - 180f;
                heading = next;
                // A turn above 0.001 in any of 150 frames would be anticlockwise, and fails the
                // test.
                Assert.True(turn <= 0.001f, $"frame {i}: turned {turn} degrees anticlockwise");
            }
        }

        [Fact]
        public void TheFansEscapeGapIsPlacedAtRandomOnTheLeftAsOnTheRight()
        {
            BossStage("Stage06");
            // Calls the private pattern method by reflection 300 times with fixed arguments, then
            // reads SegmentGapCenters from each result.
            var pattern = typeof(BossHakumen).GetMethod("CalculateBarragePattern", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var centers = Enumerable.Range(0, 300)
                .Select(_ => pattern.Invoke(Hakumen, new object[] { 8f, 0.25f, 0.25f, 7f, 45f }))
                .Select(p => (float[])p.GetType().GetField("SegmentGapCenters").GetValue(p))
                .Where(c => c.Length == 1 && c[0] != 0f).Select(c => c[0]).ToArray();
            // More than three distinct gap centres on each side shows the placement varies on both
            // the left and the right.
            Assert.True(centers.Where(c => c < 0f).Distinct().Count() > 3);
            Assert.True(centers.Where(c => c > 0f).Distinct().Count() > 3);
        }
    }
}
