/*
 * Drives enemy, wave and stage-bullet behaviour through a GameHost that boots a scene and advances
 * it one frame per Step, or per frame of a held key with Hold. Each test boots Stage01 through
 * Stage, or the TestMode scene through TestMode, then acts on the live scene: it runs waves built
 * from SpawnEvent values, damages enemies directly, or lays bare bullet and effect objects.
 * Results are read from the enemy manager's list, from objects found by name, and from the
 * cumulative engine log that Logged and LogCount search. The manager singleton and the log persist
 * across steps, so tests clear enemies between phases to keep counts exact.
 */
using System.Collections.Generic;
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>Stage01's waves, the mid-bosses, the water dragon, the bubble trap, stage bullets, test mode, camera profiles; then their rules.</summary>
    public class EnemyTests
    {
        /// <summary>
        /// Reads the manager's list anew on every access. Loops that damage enemies copy it first
        /// into a new List, so the loop does not walk a list that kills may change.
        /// </summary>
        private static List<GameObject> Enemies => EnemyManager.Instance.GetEnemyObjectList();

        /// <summary>
        /// Counts matching lines, not matches: a line holding the fragment twice still counts once.
        /// The log keeps every line since boot, so a count of 2 means the event has happened a
        /// second time, as in the dragon's second run.
        /// </summary>
        private static int LogCount(string fragment) => Engine.LogLines.Count(l => l.Contains(fragment));

        /// <summary>
        /// Checks the predicate before every step and stops as soon as it holds, so a predicate
        /// that is already true takes no step at all. The predicate may carry side effects, such as
        /// clearing enemies, and these then run once per frame. If the limit runs out first, the
        /// final Assert fails the test.
        /// </summary>
        private static void StepUntil(GameHost host, System.Func<bool> done, int limit = 3000)
        {
            for (int i = 0; i < limit && !done(); i++) host.Step();
            Assert.True(done());
        }

        /// <summary>The TestMode scene on its own (as opened in the editor), its test waves skipped (deleted) up to the one given.</summary>
        private static GameHost TestMode(int wave)
        {
            // Boots the scene with PlayerInfoManager.ResetInfo as the boot callback, so every
            // TestMode run starts from the same player stats.
            GameHost host = Boot("TestMode", () => PlayerInfoManager.ResetInfo());
            // TestMode(3), for example, waits for the wave 1 start line, then clears and waits for
            // wave 2, then clears and waits for wave 3. The host is returned with that wave's
            // first enemies alive.
            for (int i = 1; i <= wave; i++)
            {
                // Wave 1 is never cleared. Each later wave is reached only by deleting the enemies
                // of the wave before it.
                if (i > 1) EnemyManager.Instance.DeleteAllEnemy();
                // The lambda captures the loop variable, but it runs only inside this iteration's
                // StepUntil, so it always sees the current i.
                StepUntil(host, () => Logged($"【TestMode】Wave {i}/6 開始") && Enemies.Count > 0);
            }
            return host;
        }

        /// <summary>The player's normal bullet laid on the target, as if it had just flown there.</summary>
        private static void Shoot(Transform target) => Object.Instantiate(Find<Transform>("NormalBullet").gameObject, target.position, Quaternion.identity);

        /// <summary>A wave made of the events given, run by the enemy manager as the mid-bosses' summons run theirs.</summary>
        private static void RunWave(params SpawnEvent[] events)
        {
            // A fresh WaveData holds only the given events, so nothing from a stage's own wave
            // assets runs with them.
            var wave = ScriptableObject.CreateInstance<WaveData>();
            wave.spawnEvents.AddRange(events);
            // The wave runs as a coroutine on the manager and goes on across later steps. The
            // formation tests read positions right after this call with no step, so a formation's
            // enemies appear during the coroutine's first synchronous run.
            EnemyManager.Instance.StartCoroutine(EnemyManager.Instance.StartWave(wave));
        }

        /// <summary>
        /// Only the position is set. Every other SpawnPositionData field keeps its default.
        /// </summary>
        private static SpawnPositionData At(Vector2 position) => new SpawnPositionData { position = position };

        /// <summary>A bubble (a trigger circle on a kinematic body that grows and bounces, and traps the player), as its spawner would lay it.</summary>
        private static GameObject Bubble(Vector3 position)
        {
            // The test that frees the player later finds this object by the name "Bubble" to check
            // that it is gone.
            var bubble = new GameObject("Bubble");
            bubble.transform.position = position;
            bubble.AddComponent<SpriteRenderer>();
            // A trigger collider reports overlaps without pushing bodies, and a kinematic body is
            // not moved by physics forces. The bubble can therefore sit over the player and trap
            // them instead of knocking them away.
            bubble.AddComponent<CircleCollider2D>().isTrigger = true;
            bubble.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bubble.AddComponent<BubbleMovement>();
            bubble.AddComponent<SimpleBubbleBullet>();
            return bubble;
        }

        /// <summary>A stage bullet or effect as its spawner would lay it: a sprite, a trigger circle on a kinematic body, the components.</summary>
        private static GameObject Effect(string name, Vector3 position, params System.Type[] components)
        {
            // The GameObject constructor adds the listed components in order. The behaviours are
            // added only after the collider is made a trigger and the body kinematic, so their
            // Awake already sees that setup.
            var go = new GameObject(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
            go.transform.position = position;
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            foreach (System.Type type in components) go.AddComponent(type);
            return go;
        }

        [Fact]
        public void Stage01sWavesSpawnTheirEnemies_WhichDieToTheShots_AndTheLastBringsTheFiringMidBoss()
        {
            // Stage01 waits before its first wave. The first enemies must show up between frame
            // 2100 (35 × 60) and five frames after it.
            GameHost host = Stage();
            StepUntil(host, () => Enemies.Count > 0);
            Assert.InRange(Time.frameCount, 35 * 60, 35 * 60 + 5);
            // Copied so the five V enemies can still be checked after the shots kill them and the
            // manager drops them from its list.
            var vee = new List<GameObject>(Enemies);
            Assert.Equal(5, vee.Count);
            // The head of the V sits at about (-0.5, -6.5). The 0.1 tolerance covers movement
            // during the spawn frame.
            Assert.True(Vector3.Distance(new Vector3(-0.5f, -6.5f, 0f), vee[0].transform.position) < 0.1f);

            // 360 frames of Z fire normal shots. Destroyed Unity objects compare equal to null
            // through Unity's overloaded ==, which is why the check uses e == null and not
            // Assert.Null.
            host.Hold(Key.Z, 360);
            Assert.All(vee, e => Assert.True(e == null));
            // The V and the column of three that follows 3 s later.
            Assert.Equal(8, LogCount("Kooni(Clone) を撃破しました。"));
            Assert.Equal(1, LogCount("パワーアップ効果: ショット強化"));
            // The single shot power-up takes the normal shot to level 2.
            Assert.Equal(2, PlayerAccess.GetShotManager().GetNormalShotLevel());

            // Deleting enemies every frame until the wave 3 line appears skips the fighting of
            // wave 2.
            StepUntil(host, () =>
            {
                EnemyManager.Instance.DeleteAllEnemy();
                return Logged("Wave 3/3 開始");
            });
            // Wave 3's mid-boss is on the field once its pen light bullets exist, and its own
            // object must be present too.
            StepUntil(host, () => GameObject.Find("PenLightA(Clone)") != null);
            Assert.NotNull(GameObject.Find("TOTengukun(Clone)"));
        }

        /// <summary>
        /// Each row gives the TestMode wave, the boss's prefab name, a bullet clone seen in phase
        /// 1, and a clone that must appear only after the phase change.
        /// </summary>
        [Theory]
        [InlineData(1, "Kame", "KameFire", "WildlyNormal")]          // phase 2: spin, charge at the player, 8-way counter shot
        [InlineData(2, "Maid", "WildlyNormal", "Kooni")]             // phase 2: dishes served from her hands (summoned waves)
        [InlineData(3, "Nuigurumi", "WildlyNormal", "Kooni")]        // phase 2: doll missiles (a summoned burst)
        [InlineData(4, "TOTengukun", "PenLightA", "PenLightB")]      // phase 2: rings of turning pen lights
        [InlineData(5, "WeakKuchinawa", "SnipeBar", "WildBar")]      // phase 1: funnels; phase 2: kaleidoscope bars
        public void EachMidBossAppears_FiresItsPhase1_ChangesPhaseAtHalfHp_AndFiresItsPhase2(int wave, string name, string phase1, string phase2)
        {
            GameHost host = TestMode(wave);
            // TestMode(wave) returns once the wave has an enemy, and the boss is taken as the
            // first entry.
            EnemyBase boss = Enemies[0].GetComponent<EnemyBase>();
            Assert.Equal(name + "(Clone)", boss.name);
            // The boss is invincible while it appears, then becomes vulnerable at (0, -2).
            Assert.True(boss.IsInvincible);
            StepUntil(host, () => !boss.IsInvincible);
            Assert.Equal(new Vector3(0f, -2f, 0f), boss.transform.position);

            StepUntil(host, () => GameObject.Find(phase1 + "(Clone)") != null);
            // The phase-2 clone must be absent while phase 1 fires.
            Assert.Null(GameObject.Find(phase2 + "(Clone)"));
            // 150 is half of the 300 HP the next test reads for TOTengukun. One step later the
            // boss logs its phase change and turns invincible again for the changeover.
            boss.Damage(150f);
            host.Step();
            Assert.True(Logged(name + "(Clone): フェーズ2へ移行します。"));
            Assert.True(boss.IsInvincible);
            StepUntil(host, () => GameObject.Find(phase2 + "(Clone)") != null);
            // Invincibility has ended by the time phase-2 bullets exist.
            Assert.False(boss.IsInvincible);
        }

        [Fact]
        public void AnAppearingMidBossTakesABombButNoShots_StaysInPhase1AboveHalfHp_AndADeathThereInPaysOnceWithoutPhase2()
        {
            // Removes the scene's two Kooni so the tengu is the only enemy, which lets the final
            // check expect an empty list.
            GameHost host = Stage(quiet: false);
            Object.Destroy(GameObject.Find("Kooni1"));
            Object.Destroy(GameObject.Find("Kooni2"));
            EnemyBase tengu = GameObject.Find("TOTengukun").GetComponent<EnemyBase>();
            // 40 frames of shots while the tengu is still appearing leave its HP at 300.
            host.Hold(Key.Z, 40);
            Assert.Equal(300f, tengu.GetHp());
            // One frame of C fires a bomb, which still hits during the appearance: 300 → 280.
            host.Hold(Key.C, 1);
            Assert.Equal(280f, tengu.GetHp());

            // 280 - 129 = 151, which stays above half of 300 (150). Even after 200 steps there is
            // no phase change.
            tengu.Damage(129f);
            host.Step(200);
            Assert.False(Logged("フェーズ2へ移行します。"));
            int money = MoneyManager.Instance.GetMoney();
            // 151 brings the HP to exactly 0. The extra 10 on a dead boss must not log a second
            // kill or pay a second time.
            tengu.Damage(151f);
            tengu.Damage(10f);
            host.Step(2);
            Assert.Equal(1, LogCount("TOTengukun を撃破しました。"));
            // The kill pays 1000 money once, and even though the HP passed through half on the way
            // down, no phase change is logged.
            Assert.Equal(money + 1000, MoneyManager.Instance.GetMoney());
            Assert.False(Logged("フェーズ2へ移行します。"));
            Assert.Empty(Enemies);
        }

        [Fact]
        public void SpawnPositions_FollowTheEventsShapeSpawnersAndFixedPoint()
        {
            GameHost host = Stage();
            // A V: the head on the point, the others in rows behind it (away from the centre), alternately right and left.
            RunWave(new SpawnEvent { spawnType = SpawnEvent.SpawnType.編隊, formationShape = SpawnEvent.FormationType.V字, formationCount = 3, spawnPosition = At(new Vector2(0f, -6f)) });
            Vector3[] vee = Enemies.Select(e => e.transform.position).ToArray();
            Assert.Equal(new Vector3(0f, -6f, 0f), vee[0]);
            // The second row is one unit further from the centre (y -7), with its first enemy one
            // unit to the right and its second one unit to the left.
            Assert.Equal(new Vector3(1f, -7f, 0f), vee[1]);
            Assert.Equal(new Vector3(-1f, -7f, 0f), vee[2]);
            EnemyManager.Instance.DeleteAllEnemy();

            // A burst comes from the listed spawners only; the doll ring surrounds the player at radius 4.
            RunWave(new SpawnEvent { spawnType = SpawnEvent.SpawnType.バースト, burstCount = 6, burstDuration = 0.5f,
                spawnPosition = new SpawnPositionData { positionType = SpawnPositionData.PositionType.ランダムなスポナーから出現, spawnerIds = { 0, 11 } } });
            var spawned = new List<Vector3>();
            for (int i = 0; i < 40; i++)
            {
                host.Step();
                // Skip(spawned.Count) takes only the enemies added since the last step, so each
                // one is recorded once at its spawn point. This relies on the list keeping spawn
                // order and on nothing dying during the 40 steps.
                spawned.AddRange(Enemies.Skip(spawned.Count).Select(e => e.transform.position));
            }
            Assert.Equal(6, spawned.Count);
            // Spawners 0 and 11 both lie at |x| between 5.4 and 5.5, so no enemy came from any
            // other spawner.
            Assert.All(spawned, p => Assert.InRange(Mathf.Abs(p.x), 5.4f, 5.5f));
            EnemyManager.Instance.DeleteAllEnemy();
            RunWave(new SpawnEvent { spawnType = SpawnEvent.SpawnType.人形包囲陣, formationCount = 4 });
            // The doll ring of 4 is checked at radius 4 around the player, to 2 decimal places.
            Assert.All(Enemies, e => Assert.Equal(4f, Vector3.Distance(PlayerTransform.position, e.transform.position), 2));
            EnemyManager.Instance.DeleteAllEnemy();

            // A wave at a point (the maid's hands) puts the event's offset on that point.
            EnemyManager.Instance.StartCoroutine(EnemyManager.Instance.StartWaveAtPosition(AssetData.Load<WaveData>("Enemy/Waves/MaidOmurice"), new Vector3(2f, 1f, 0f)));
            Assert.Equal(new Vector3(2f, 1f, 0f), Enemies.Single().transform.position);
        }

        [Fact]
        public void AnEventDropsItsPowerUpOnce_FromTheDropFormationsLastEnemy_OrADropTypeEnemy_NeverAPlainOne()
        {
            GameHost host = Stage();
            // A three-enemy column flagged as a drop formation, carrying a shot power-up.
            RunWave(new SpawnEvent { spawnType = SpawnEvent.SpawnType.編隊, formationShape = SpawnEvent.FormationType.単縦陣, formationCount = 3,
                isDropFormation = true, powerupItemToDrop = ePowerupItems.ショット強化, spawnPosition = At(new Vector2(0f, -6f)) });
            host.Step();
            List<GameObject> column = new List<GameObject>(Enemies);
            // 5 damage kills each enemy here. Killing the first two drops nothing, and only the
            // third, the last of the formation, drops.
            column[0].GetComponent<EnemyBase>().Damage(5f);
            column[1].GetComponent<EnemyBase>().Damage(5f);
            Assert.False(Logged("パワーアップ効果"));
            column[2].GetComponent<EnemyBase>().Damage(5f);
            Assert.True(Logged("パワーアップ効果: ショット強化"));

            // The same power-up on a plain 小鬼 event and on a 小鬼_ドロップ event. IsDropTypeEnemy
            // follows the enemy type.
            var single = new SpawnEvent { powerupItemToDrop = ePowerupItems.スピード強化, enemyType = EnemyBase.ENEMY_TYPE.小鬼, spawnPosition = At(Vector2.zero) };
            var drop = new SpawnEvent { powerupItemToDrop = ePowerupItems.スピード強化, enemyType = EnemyBase.ENEMY_TYPE.小鬼_ドロップ, spawnPosition = At(Vector2.zero) };
            Assert.False(single.IsDropTypeEnemy);
            Assert.True(drop.IsDropTypeEnemy);
            // One plain event and two drop-type events give exactly 2 speed drops once all three
            // die.
            RunWave(single, drop, drop);
            host.Step();
            foreach (GameObject enemy in new List<GameObject>(Enemies)) enemy.GetComponent<EnemyBase>().Damage(5f);
            Assert.Equal(2, LogCount("パワーアップ効果: スピード強化"));

            // A formation drops only as a drop formation (SpawnEvent.IsDropTypeEnemy), whatever its enemies' type.
            host.Step();
            // Drop-type enemies in a formation without isDropFormation must drop no bomb.
            RunWave(new SpawnEvent { spawnType = SpawnEvent.SpawnType.編隊, formationCount = 3, enemyType = EnemyBase.ENEMY_TYPE.小鬼_ドロップ,
                powerupItemToDrop = ePowerupItems.ボム, spawnPosition = At(new Vector2(0f, -6f)) });
            host.Step();
            foreach (GameObject enemy in new List<GameObject>(Enemies)) enemy.GetComponent<EnemyBase>().Damage(5f);
            Assert.False(Logged("パワーアップ効果: ボム"));
        }

        [Fact]
        public void TheWaterDragonsHeadKillChainsTheBodyAndDamagesWadatsumi_WhileTheBodyShrugsOffShots()
        {
            GameHost host = TestMode(6);
            StepUntil(host, () => Logged("龍開始"));
            // The dragon is built from 5 DragonBulletHealth pieces. The test treats index 0 as the
            // head and index 4 as the tail end.
            Assert.True(Logged("龍弾を作成: 頭部×1, 胴体×3, 尾部×1"));
            DragonBulletHealth[] dragon = GameObject.Find("DragonSpawner").GetComponentsInChildren<DragonBulletHealth>();
            // A shot on the last piece leaves its HP at 100, so the body ignores shots.
            Shoot(dragon[4].transform);
            host.Step(2);
            Assert.Equal(100f, dragon[4].GetHp());

            // The head is set to 1 HP so a single shot kills it and starts the chain.
            dragon[0].SetHp(1f);
            Shoot(dragon[0].transform);
            host.Step(2);
            Assert.True(dragon[0].IsDead());
            StepUntil(host, () => Logged("連鎖破壊が完了しました。"));
            Assert.All(dragon, d => Assert.True(d.IsDead()));
            // The chain deals 200 indirect damage to Wadatsumi and leaves it at 800.
            Assert.True(Logged("ワダツミに間接ダメージ 200（残り体力 800）"));
            StepUntil(host, () => LogCount("龍開始") == 2);
            // The second run reuses the same components, now alive again.
            Assert.All(dragon, d => Assert.False(d.IsDead()));

            // Wadatsumi takes shots as any enemy does, and a chain that brings it to 0 kills it: the test waves go on.
            BossWadatsumi boss = Object.FindObjectOfType<BossWadatsumi>();
            Shoot(boss.transform);
            host.Step(2);
            Assert.True(boss.GetHp() < 800f);
            // Leaves Wadatsumi at 200 HP, so the next chain's 200 brings it to exactly 0.
            boss.Damage(boss.GetHp() - 200f);
            dragon[0].SetHp(1f);
            Shoot(dragon[0].transform);
            StepUntil(host, () => Logged("を撃破しました。") && Enemies.Count == 0);
            // The dragon pieces are destroyed together with the boss, and TestMode then starts
            // again from wave 1, the second wave-1 line.
            Assert.True(dragon[0] == null);
            StepUntil(host, () => LogCount("【TestMode】Wave 1/6 開始") == 2);
        }

        [Fact]
        public void ADragonWhoseHeadDiesAsItLeaves_ComesBackWithALiveHead_AndDoesNotHurtWadatsumiAgain()
        {
            GameHost host = TestMode(6);
            StepUntil(host, () => Logged("龍開始"));
            DragonBulletHealth head = GameObject.Find("DragonSpawner").GetComponentInChildren<DragonBulletHealth>();
            // Waits until the head has moved past |x| 11.8, on its way off screen, before killing
            // it.
            StepUntil(host, () => Mathf.Abs(head.transform.position.x) > 11.8f);
            head.ForceDeath();
            StepUntil(host, () => Logged("龍終了"));
            // A head killed as it leaves ends the run without the chain line for piece 1.
            Assert.False(Logged("連鎖破壊: 弾1が破壊されました"));

            StepUntil(host, () => LogCount("龍開始") == 2);
            host.Step(120);
            // On the next run the same head is alive 120 steps in, and Wadatsumi was never
            // damaged.
            Assert.False(head.IsDead());
            Assert.False(Logged("ワダツミに間接ダメージ"));
        }

        [Fact]
        public void ABubbleTrapsThePlayer_TenAlternateFlicksFreeIt_ThenItIsImmuneForAWhile()
        {
            GameHost host = Stage();
            PlayerHealth health = PlayerAccess.GetHealth();
            // The bubble is laid on the player. Two steps are enough for the overlap to trap them
            // and show the struggle icon.
            Bubble(PlayerTransform.position);
            host.Step(2);
            Assert.True(health.IsTrapped());
            Assert.NotNull(GameObject.Find("StruggleIcon"));
            Vector3 held = PlayerTransform.position;

            // Holding one way counts once; only alternate flicks count.
            host.Hold(Key.LeftArrow, 10);
            host.Hold(Key.LeftArrow, 1);
            Assert.Equal(held, PlayerTransform.position);
            // Eight flicks, starting right, alternate with the last left hold, making 1 + 8 = 9
            // counts, still one short.
            for (int i = 0; i < 8; i++) host.Hold(i % 2 == 0 ? Key.RightArrow : Key.LeftArrow, 1);
            Assert.True(health.IsTrapped());
            // The tenth alternate flick frees the player. The bubble and the icon are removed, and
            // bubble immunity starts.
            host.Hold(Key.RightArrow, 1);
            Assert.False(health.IsTrapped());
            Assert.True(health.IsImmuneToBubbleTrap());
            Assert.Null(GameObject.Find("Bubble"));
            Assert.Null(GameObject.Find("StruggleIcon"));

            // A second bubble passes over the immune player without trapping them and logs its
            // passing.
            Bubble(PlayerTransform.position);
            host.Step(2);
            Assert.False(health.IsTrapped());
            Assert.True(Logged("泡は通り過ぎます"));
            host.Step(120);
            // 120 steps later the immunity has ended.
            Assert.False(health.IsImmuneToBubbleTrap());
        }

        [Fact]
        public void ABubbleSetToThreeBounces_BouncesThreeTimesAndBurstsOnTheFourthWall()
        {
            GameHost host = Stage();
            // A bubble at (0, -3) must log exactly 3 bounces and be gone within 1500 steps.
            GameObject bubble = Bubble(new Vector3(0f, -3f, 0f));
            StepUntil(host, () => bubble == null, 1500);
            Assert.Equal(3, LogCount("跳ね返り回数:"));
        }

        [Fact]
        public void AWeakKuchinawaKilledMidPattern_LeavesNoFrozenFunnels_NorAfterimages()
        {
            GameHost host = TestMode(5);
            // Counts only the SnipeBar clones, the weak Kuchinawa's funnels.
            System.Func<EnemyBullet[]> funnels = () => Object.FindObjectsOfType<EnemyBullet>().Where(b => b.name == "SnipeBar(Clone)").ToArray();
            StepUntil(host, () => funnels().Length == 6);
            host.Step(60);
            // 300 damage kills it in the middle of its funnel pattern. 60 steps later no funnel
            // may remain.
            Enemies[0].GetComponent<EnemyBase>().Damage(300f);
            host.Step(60);
            Assert.Empty(funnels());

            // Another one, killed in its first dash.
            Object.Instantiate(EnemyManager.Instance.GetEnemyPrefab(EnemyBase.ENEMY_TYPE.クチナワ)).name = "Second";
            StepUntil(host, () => GameObject.Find("Afterimage") != null);
            GameObject.Find("Second").GetComponent<EnemyBase>().Damage(300f);
            host.Step(60);
            Assert.Null(GameObject.Find("Afterimage"));
        }

        [Fact]
        public void StageBullets_BurstRainConvergeAndThrow_AsTheirCommentsSay()
        {
            GameHost host = Stage();
            // Each spawner below gets PenLightA as its bullet prefab, so drops counts the
            // PenLightA clones that carry an EnemyBullet.
            GameObject penLight = Find<Transform>("PenLightA").gameObject;
            System.Func<GameObject[]> drops = () => Object.FindObjectsOfType<EnemyBullet>().Select(b => b.gameObject).Where(b => b.name == "PenLightA(Clone)").ToArray();

            // Phase-2 bubble: grows to 2 in 2 s, 1 s later hides and bursts into 8 pooled bullets 45° apart, then goes.
            GameObject bubble = Effect("Phase2Bubble", Vector3.zero, typeof(Phase2_Bubble));
            // SceneBuilder.Set writes the named serialized field, under the name the component
            // uses.
            SceneBuilder.Set(bubble.GetComponent<Phase2_Bubble>(), "normalBubbleOrefab", penLight);
            // 125 steps cover the 2 s growth, and 60 more reach the burst.
            host.Step(125);
            Assert.Equal(2f, bubble.transform.localScale.x);
            host.Step(60);
            Assert.Null(GameObject.Find("Phase2Bubble"));
            Assert.Equal(8, drops().Length);
            // Evenly spread at one speed: equally far from the burst, and their positions cancel out.
            Assert.All(drops(), d => Assert.Equal(drops()[0].transform.position.magnitude, d.transform.position.magnitude, 3));
            Assert.True(drops().Aggregate(Vector3.zero, (sum, d) => sum + d.transform.position).magnitude < 0.01f);
            EnemyManager.Instance.ClearAllOnScreenBullets();

            // Rain: a drop every 0.2 s from y 6, straight down; a storm leans the live drops; stopping clears them.
            var rain = new GameObject("Rain").AddComponent<RainBulletSpawner>();
            SceneBuilder.Set(rain, "rainBulletPrefab", penLight);
            rain.StartSpawning();
            host.Step(59);
            // 59 steps, just under 1 s, give 5 drops.
            Assert.Equal(5, drops().Length);
            Vector3 before = drops()[0].transform.position;
            host.Step();
            // In the normal mode a drop keeps its x while falling.
            Assert.Equal(before.x, drops()[0].transform.position.x);
            rain.SetMode(RainBulletSpawner.RainMode.Stormy);
            // Stormy mode with direction 1 pushes the live drops toward +x.
            rain.SetStormDirection(1f);
            before = drops()[0].transform.position;
            host.Step();
            Assert.True(drops()[0].transform.position.x > before.x);
            rain.StopSpawning();
            host.Step();
            // StopSpawning removes the drops already falling, not just the future ones.
            Assert.Empty(drops());

            // Convergence: flies to the first wall, turns grey and waits; 6 s after its spawn it shrinks into its target and goes.
            var converge = Effect("Convergence", new Vector3(0f, -3f, 0f), typeof(ConvergenceBullet)).GetComponent<ConvergenceBullet>();
            converge.SetSpeed(5f);
            converge.SetVelocity(Vector3.down);
            converge.SetTargetPos(new Vector3(2f, 0f, 0f));
            host.Step(60);
            Assert.Equal(Color.gray, converge.GetComponent<SpriteRenderer>().color);
            Assert.True(converge.transform.position.y > -5f);
            // By 390 steps, 6.5 s, it has moved toward the target at x 2 and shrunk below scale 1.
            // 35 steps later it is gone.
            host.Step(330);
            Assert.True(converge.transform.position.x > 0f && converge.transform.localScale.x < 1f);
            host.Step(35);
            Assert.Null(GameObject.Find("Convergence"));

            // Pen lights: one thrown up-left falls back under gravity to the dead wall; a beam flies at where the player stood.
            GameObject thrown = Effect("Thrown", Vector3.zero, typeof(ThrowRandomPenLight));
            // The body is made dynamic so gravity pulls the thrown pen light back down.
            thrown.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
            // Min and max multipliers of 1 make the throw force fixed, thrown at 30° to the left.
            foreach (string field in new[] { "ForceMultiplierMin", "ForceMultiplierMax" }) SceneBuilder.Set(thrown.GetComponent<ThrowRandomPenLight>(), field, 1f);
            SceneBuilder.Set(thrown.GetComponent<ThrowRandomPenLight>(), "throwAngle", 30f);
            thrown.GetComponent<ThrowRandomPenLight>().SetThrowDirection(ThrowRandomPenLight.eThrowDirection.Left);
            GameObject beam = Effect("Beam", new Vector3(0f, -3f, 0f), typeof(ThrowBeamPenLight));
            SceneBuilder.Set(beam.GetComponent<ThrowBeamPenLight>(), "speed", 6f);
            host.Step(30);
            Assert.True(thrown.transform.position.x < 0f && thrown.transform.position.y > 0f);
            // The beam stays on x 0 and climbs. 30 steps at speed 6 cover about 3 units, taking it
            // from -3 to about 0, past -1.
            Assert.Equal(0f, beam.transform.position.x, 3);
            Assert.True(beam.transform.position.y > -1f);
            StepUntil(host, () => thrown == null, 600);
        }

        [Fact]
        public void StageEffects_HalfBeamsDangerLineAndMagicCircle_AsTheirCommentsSay()
        {
            GameHost host = Stage();
            // The half beam waits for its parent's turn to finish; the second kind turns at once.
            GameObject Beam<T>() where T : MonoBehaviour
            {
                // Each beam gets its own parent, which turns to 90° through RotateObject.
                var parent = new GameObject("Beams");
                SceneBuilder.Set(parent.AddComponent<RotateObject>(), "targetAngle", 90f);
                var beam = new GameObject(typeof(T).Name, typeof(UnityEngine.VFX.VisualEffect));
                // Unity does not run Awake on a component of an inactive object until the object
                // is activated. Keeping the beam inactive lets rotationDirection be set before the
                // component starts.
                beam.SetActive(false);
                beam.transform.SetParent(parent.transform, false);
                SceneBuilder.Set(beam.AddComponent<T>(), "rotationDirection", 1); // CounterClockwise
                beam.SetActive(true);
                return beam;
            }
            GameObject waiting = Beam<HalfBeamRotation>(), atOnce = Beam<HalfBeamRotation2>();
            // After 30 steps the waiting kind is still at 0°, while the other has already passed
            // 10°.
            host.Step(30);
            Assert.Equal(0f, waiting.transform.localEulerAngles.z);
            Assert.True(atOnce.transform.localEulerAngles.z > 10f);
            host.Step(60);
            Assert.True(waiting.transform.localEulerAngles.z > 10f);
            // Each clears its parent's "turned" flag once its own 5 s turn is done.
            host.Step(280);
            Assert.All(new[] { waiting, atOnce }, b => Assert.False(b.transform.parent.GetComponent<RotateObject>().GetOnComplete()));

            // The danger line grows from nothing twice in 1 s, its slider with it.
            var line = new GameObject("DangerLine", typeof(RectTransform), typeof(UnityEngine.UI.Slider));
            line.AddComponent<DangerLine>();
            // 16 steps into a growth, the scale lies between 0.2 and 0.8 and the slider value
            // matches it to 3 decimals.
            host.Step(16);
            float half = line.transform.localScale.x;
            Assert.InRange(half, 0.2f, 0.8f);
            Assert.Equal(half, line.GetComponent<UnityEngine.UI.Slider>().value, 3);
            host.Step(30);
            // 30 steps later the second growth has restarted from nothing, so the scale is
            // smaller. After 66 steps in all it sits at full scale 1.
            Assert.True(line.transform.localScale.x < half);
            host.Step(20);
            Assert.Equal(1f, line.transform.localScale.x);

            // The magic circle's radius goes 0 to 1 in 2 s, again and again.
            var circle = new GameObject("MagicCircle", typeof(SpriteRenderer));
            circle.GetComponent<SpriteRenderer>().material = (Material)Placeholders.Get(typeof(Material), "magic_circle");
            var magic = circle.AddComponent<MagicCircle>();
            // After 61 steps the radius is partway through a cycle. 120 more steps, one full 2 s
            // cycle, bring it back to the same value, to 2 places.
            host.Step(61);
            float radius = magic.radius;
            Assert.InRange(radius, 0.1f, 0.9f);
            host.Step(120);
            Assert.Equal(radius, magic.radius, 2);
        }

        [Fact]
        public void TheStageCameraProfileFollowsTheGameStateAndPause_AndTheLowSpecProfileDropsDepthAndColourTextures()
        {
            GameHost host = Stage();
            Camera vfx = Find<Camera>("VFXCamera"), pause = Find<Camera>("PauseCamera"), gauge = Find<Camera>("ConvertGaugeCamera");
            // In normal play all three cameras are off, and the VFX camera renders no
            // post-processing.
            Assert.False(vfx.enabled || pause.enabled || gauge.enabled);
            Assert.False(vfx.GetUniversalAdditionalCameraData().renderPostProcessing);
            // Each Escape toggles the pause camera.
            host.Hold(Key.Escape, 1);
            Assert.True(pause.enabled);
            host.Hold(Key.Escape, 1);
            Assert.False(pause.enabled);

            // Boss staging turns on the VFX and gauge cameras with post-processing, and returning
            // to GameMain turns them off again.
            GameManager.Instance.SetGameState(GameManager.GameState.BeforeBossStaging);
            Assert.True(vfx.enabled && gauge.enabled);
            Assert.True(vfx.GetUniversalAdditionalCameraData().renderPostProcessing);
            Assert.False(pause.enabled);
            GameManager.Instance.SetGameState(GameManager.GameState.GameMain);
            Assert.False(vfx.enabled || gauge.enabled);

            LowSpecQualityBootstrap.SetLowSpecProfile(true);
            // FindObjectsOfType(true) includes inactive cameras. The low-spec profile drops the
            // depth texture on every camera, and turning it off restores the colour texture.
            Assert.All(Object.FindObjectsOfType<Camera>(true), c => Assert.False(c.GetUniversalAdditionalCameraData().requiresDepthTexture));
            LowSpecQualityBootstrap.SetLowSpecProfile(false);
            Assert.All(Object.FindObjectsOfType<Camera>(true), c => Assert.True(c.GetUniversalAdditionalCameraData().requiresColorTexture));
        }

        [Fact]
        public void PauseOnTheSelectEntersTestMode_WhoseWavesRun_AndPauseReturnsWithTheStatsRestored()
        {
            GameHost host = Boot("SelectConvertTrial", () =>
            {
                PlayerInfoManager.ResetInfo();
                TrialBuild();
            });
            // The seven values map, in order, to the fields compared as a tuple when returning
            // from test mode. At the select screen there is no player after 110 steps.
            PlayerInfoManager.SetInfo(6, 3, 40, 1, 2, 1, true);
            host.Step(110);
            Assert.Null(GameObject.Find("Player"));

            // Escape on the select screen loads TestMode in place of the select scene and waits
            // for wave 1.
            host.Hold(Key.Escape, 1);
            Assert.Equal("TestMode", SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("SelectConvertTrialManager"));
            StepUntil(host, () => Enemies.Count > 0);
            Assert.True(Logged("【TestMode】Wave 1/6 開始"));
            // Healing 3 raises the current HP from 3 to 6 and the move speed goes up. These are
            // changes made inside test mode.
            PlayerAccess.GetHealth().Heal(3);
            PlayerAccess.GetMovement().LevelupMoveSpeed();
            Assert.Equal(6, PlayerInfoManager.g_CURRENTHP);

            // Escape leaves test mode: the one enemy left is cleared and the select scene is back
            // with no player.
            host.Hold(Key.Escape, 1);
            Assert.True(Logged("【TestMode】残っていた敵 1 体を消去しました。"));
            Assert.Equal("SelectConvertTrial", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("SelectConvertTrialManager"));
            Assert.Null(GameObject.Find("Player"));
            // The stats read exactly as they were before entering, so the changes made in test
            // mode were dropped.
            Assert.Equal((6, 3, 40, 1, 2, 1, true), (PlayerInfoManager.g_MAXHP, PlayerInfoManager.g_CURRENTHP, PlayerInfoManager.g_KONNUM,
                PlayerInfoManager.g_BOMBNUM, PlayerInfoManager.g_SHOT_LV, PlayerInfoManager.g_SPEED_LV, PlayerInfoManager.g_IS_SHIELD));
            // The select screen's music, stopped on entry, plays again.
            host.Step(5);
            Assert.Equal("bgm/04", SoundManager.Instance.GetAudioSource(0).clip.name);
            Assert.True(SoundManager.Instance.GetAudioSource(0).isPlaying);

            // Kame's fire, hidden with the TestMode scene, flies on when test mode is entered again.
            host.Hold(Key.Escape, 1);
            StepUntil(host, () => Object.FindObjectsOfType<EnemyBullet>().Length > 0);
            host.Hold(Key.Escape, 1);
            host.Hold(Key.Escape, 1);
            EnemyBullet fire = Object.FindObjectsOfType<EnemyBullet>().First();
            Vector3 at = fire.transform.position;
            host.Step(10);
            Assert.NotEqual(at, fire.transform.position);
        }
    }
}
