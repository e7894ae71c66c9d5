/*
 * Plays the Stage01 setup frame by frame through the host: keys are held for a number of steps and
 * enemy bullets are placed on the player. Results are read from PlayerAccess, the
 * PlayerInfoManager statics, UI objects found by name and Time.timeScale. Several tests call Stage
 * again with a different run state set before start, so each half of a test begins on a fresh
 * stage. Most timings come from the hit sequence: a hit opens a grace window in slow motion, lands
 * about 15 steps later, and is followed by roughly 120 steps of invincibility. Movement figures
 * work out to about 60 steps per second.
 */
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>The Stage01 setup: input, movement, shots, hits, grace bomb, pickups, pool, pause, continue; then their rules.</summary>
    public class StageTests
    {
        /// <summary>
        /// GetComponentsInChildren skips inactive children by default, so this counts only the
        /// icons being shown.
        /// </summary>
        private static int ActiveIcons(string root) => GameObject.Find(root).GetComponentsInChildren<Image>().Length;

        [Fact]
        public void InputReachesThePlayer_AndShotAndBombInputCanBeSwitchedOff()
        {
            GameHost host = Stage();
            // Taken from the root, so the handler that gets switched off is the same one the
            // keyboard feeds.
            PlayerInputHandler input = PlayerAccess.GetRoot().InputHandler;
            // The player starts at x 0, so ten steps of left arrow must carry it past -1.
            host.Hold(Key.LeftArrow, 10);
            Assert.True(PlayerTransform.position.x < -1f);

            // With both inputs off, holding the shot and bomb keys creates no bullets and leaves
            // the bomb stock at its starting 2.
            input.SetShotInputEnabled(false);
            input.SetBombInputEnabled(false);
            host.Hold(Key.Z, 10);
            host.Hold(Key.C, 1);
            Assert.Empty(Object.FindObjectsOfType<NormalBullet>());
            Assert.Equal(2, PlayerAccess.GetBombManager().GetBombNum());

            input.SetShotInputEnabled(true);
            host.Hold(Key.Z, 10);
            Assert.NotEmpty(Object.FindObjectsOfType<NormalBullet>());
        }

        [Fact]
        public void MovesAtTheSpeedLevel_StaysWithinTheWalls_RecordsItsTrail_AndShowsTheLevel()
        {
            GameHost host = Stage();
            // At speed level 0, 30 steps (half a second) cover 3.5 units, which is 7 units a
            // second.
            host.Hold(Key.RightArrow, 30);
            Assert.Equal(3.5f, PlayerTransform.position.x, 2);
            // Sixty more steps would reach past the wall, so x is clamped 0.7 inside WallX. Moving
            // up is clamped 0.5 inside WallY.
            host.Hold(Key.RightArrow, 60);
            Assert.Equal(Stage01Scene.WallX - 0.7f, PlayerTransform.position.x, 3);
            host.Hold(Key.UpArrow, 30);
            Assert.Equal(Stage01Scene.WallY - 0.5f, PlayerTransform.position.y, 3);
            // The last history entry equals the current position, so the trail is up to date after
            // the last step.
            Assert.Equal(PlayerTransform.position, PlayerAccess.GetMovement().GetPositionHistory().Last());
            // One icon shows at level 0. The level up adds an icon and writes level 1 to the store
            // at once.
            Assert.Equal(1, ActiveIcons("SpeedLevel"));

            PlayerAccess.GetMovement().LevelupMoveSpeed();
            Assert.Equal(2, ActiveIcons("SpeedLevel"));
            Assert.Equal(1, PlayerInfoManager.g_SPEED_LV);
            Vector3 start = PlayerTransform.position;
            host.Hold(Key.LeftArrow, 30);
            // At level 1 the same 30 steps cover 4 units instead of 3.5, which is 8 units a
            // second.
            Assert.Equal(4f, start.x - PlayerTransform.position.x, 2);
        }

        [Fact]
        public void FiresWhileShotIsHeld_PowerFollowsTheShotLevel_AndAKilledDropEnemyRaisesIt()
        {
            GameHost host = Stage(quiet: false);
            // With TOTengukun removed, forty steps of fire kill Kooni1. Its drop raises the shot
            // level from 1 to 2 and the power from 1 to 2, and the new level is written to the
            // store.
            Object.Destroy(GameObject.Find("TOTengukun"));
            Assert.Equal(1f, PlayerAccess.GetShotManager().GetNormalShotPower());
            host.Hold(Key.Z, 40);
            Assert.True(Logged("Kooni1 を撃破しました。"));
            Assert.Equal(2, PlayerAccess.GetShotManager().GetNormalShotLevel());
            Assert.Equal(2, ActiveIcons("ShotLevel"));
            Assert.Equal(2f, PlayerAccess.GetShotManager().GetNormalShotPower());
            Assert.Equal(2, PlayerInfoManager.g_SHOT_LV);
            Assert.True(Object.FindObjectsOfType<NormalBullet>().All(b => b.transform.position.y < 3f));
        }

        [Fact]
        public void AHitCostsTheSourcesPower_AfterTheGraceWindow_ThenInvincibility()
        {
            GameHost host = Stage();
            // The third argument is the bullet's damage. A hit of 3 takes 6 health to 3, which
            // shows as a half heart in Heart2 and a hidden Heart3.
            Bullet(PlayerTransform.position, 3);
            host.Step(3);
            Assert.True(PlayerAccess.GetHealth().GraceBomb.IsGraceBombActive);
            // The grace window runs at time scale 0.1. Twelve more steps end it, land the hit and
            // put the scale back to 1.
            Assert.Equal(0.1f, Time.timeScale);
            host.Step(12);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(3, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Equal("heart_half", Find<Image>("Heart2").sprite.name);
            Assert.False(Find<Image>("Heart3").gameObject.activeSelf);

            // A second hit during the invincibility that follows costs nothing, and 120 steps
            // later the invincibility is over.
            Bullet(PlayerTransform.position, 2);
            host.Step(15);
            Assert.Equal(3, PlayerAccess.GetHealth().GetCurrentHealth());
            host.Step(120);
            Assert.False(PlayerAccess.GetHealth().GetSuperMode());
        }

        [Fact]
        public void TheShieldTakesOneHit_AndDeathComesAtZeroHealth()
        {
            // Starting at 1 of 6 health with a shield, the first hit of 3 only removes the shield,
            // changes its icon and clears the stored flag.
            GameHost host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 1, 0, 2, 1, 0, true));
            Assert.Equal("shield_full", Find<Image>("Shield").sprite.name);
            Bullet(PlayerTransform.position, 3);
            host.Step(15);
            Assert.Equal(1, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.False(PlayerAccess.GetHealth().IsShielded);
            Assert.Equal("shield_none", Find<Image>("Shield").sprite.name);
            Assert.False(PlayerInfoManager.g_IS_SHIELD);

            // 130 steps outlast the invincibility, so the next hit of 3 takes health from 1 to 0,
            // not below, and kills the player.
            host.Step(130);
            Bullet(PlayerTransform.position, 3);
            host.Step(15);
            Assert.Equal(0, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.True(PlayerAccess.GetHealth().IsDeath);
            Assert.True(Logged("自機死亡"));
        }

        [Fact]
        public void TouchingTheKameIsKnockedOneUnitTowardTheCentre()
        {
            GameHost host = Stage();
            // From (3, 4) the knockback moves one unit along the direction to the origin, (-0.6,
            // -0.8), and ends at (2.4, 3.2).
            PlayerTransform.position = new Vector3(3f, 4f, 0f);
            var kame = new GameObject("Kame");
            kame.tag = "Enemy";
            kame.transform.position = PlayerTransform.position;
            kame.AddComponent<BoxCollider2D>().isTrigger = true;
            kame.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            kame.AddComponent<EnemyBase>().enemyType = EnemyBase.ENEMY_TYPE.カメ;
            host.Step(20);
            // The Kame is removed after 20 steps, so no further contact moves the player during
            // the 30-step wait.
            Object.Destroy(kame);
            host.Step(30);
            Assert.True(Logged("ノックバック！"));
            Assert.Equal(2.4f, PlayerTransform.position.x, 2);
            Assert.Equal(3.2f, PlayerTransform.position.y, 2);
        }

        [Fact]
        public void BombInTheGraceWindowCancelsTheHit_WithoutStockTheHitLands()
        {
            GameHost host = Stage();
            Bullet(PlayerTransform.position, 1);
            host.Step(3);
            // A bomb 3 steps into the grace window cancels the hit of 1. Health stays at 6, the
            // stock drops from 2 to 1 and time runs at full speed again.
            host.Hold(Key.C, 1);
            host.Step(15);
            Assert.True(Logged("喰らいボム成功！"));
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Equal(1, PlayerAccess.GetBombManager().GetBombNum());
            Assert.Equal(1, ActiveIcons("Bombs"));
            Assert.Equal(1f, Time.timeScale);

            // With no stock the bomb fails and the hit lands, taking health from 6 to 5.
            host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 6, 0, 0, 1, 0, false));
            Bullet(PlayerTransform.position, 1);
            host.Step(3);
            host.Hold(Key.C, 1);
            host.Step(15);
            Assert.True(Logged("喰らいボム失敗..."));
            Assert.Equal(5, PlayerAccess.GetHealth().GetCurrentHealth());
        }

        [Fact]
        public void TheHealItemHealsTwo_OrPaysSoulsAtFullHealth_AndSoulItemsAddMoney()
        {
            // From 3 of 6 health the heal item adds 2 and is used up.
            GameHost host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 3, 0, 2, 1, 0, false));
            PlayerTransform.position = GameObject.Find("HealItem").transform.position;
            host.Step(3);
            Assert.Equal(5, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Null(GameObject.Find("HealItem"));

            PlayerTransform.position = GameObject.Find("LargeKon").transform.position;
            host.Step(3);
            PlayerTransform.position = GameObject.Find("SmallKon").transform.position;
            // The large and small soul items together come to 600 money. The 60 steps let the
            // money text catch up.
            host.Step(60);
            Assert.Equal(600, MoneyManager.Instance.GetMoney());
            Assert.Equal("600", Find<TMPro.TextMeshProUGUI>("Money").text);

            // On a fresh stage at full health the same item pays 300 souls into g_KONNUM instead.
            host = Stage();
            PlayerTransform.position = GameObject.Find("HealItem").transform.position;
            host.Step(3);
            Assert.True(Logged("体力が最大なので魂300を獲得しました！"));
            Assert.Equal(300, PlayerInfoManager.g_KONNUM);
        }

        [Fact]
        public void PooledBulletsAreReused_HomingBulletsChaseTheNearestEnemy_AndGameOverRecallsTheShots()
        {
            GameHost host = Stage();
            // After 50 steps of fire the pool already holds enough bullets. Ten more steps reuse
            // them, so the count that includes inactive objects stays the same.
            host.Hold(Key.Z, 50);
            NormalBullet[] first = Object.FindObjectsOfType<NormalBullet>(true);
            host.Hold(Key.Z, 10);
            Assert.Equal(first.Length, Object.FindObjectsOfType<NormalBullet>(true).Length);

            var target = new GameObject("Target");
            target.transform.position = new Vector3(4f, -3f, 0f);
            target.AddComponent<EnemyBase>();
            var homing = new GameObject("Homing");
            homing.transform.position = PlayerTransform.position;
            homing.AddComponent<PlayerHomingBullet>();
            // Ten steps are enough for the homing bullet's up axis to turn within about 25 degrees
            // of the nearest enemy (cosine above 0.9).
            host.Step(10);
            Vector3 toTarget = target.transform.position - homing.transform.position;
            Assert.True(Vector3.Dot(homing.transform.up, toTarget.normalized) > 0.9f);
            // The bullet still exists 175 steps after it was made and is gone by 185, which
            // brackets its lifetime.
            host.Step(165);
            Assert.NotNull(GameObject.Find("Homing"));
            host.Step(10);
            Assert.Null(GameObject.Find("Homing"));

            host.Hold(Key.Z, 5);
            // FindObjectsOfType leaves out inactive objects here, so this shows that every shot on
            // screen was either returned to the pool or destroyed at once.
            OnScreenPlayerBulletRegistry.ReturnOrDestroyAllRegistered();
            Assert.Empty(Object.FindObjectsOfType<NormalBullet>());
        }

        [Fact]
        public void PauseStopsThePlayerAndResumesIt_AndTheEraserClearsBulletsButNotBombResistantOnes()
        {
            GameHost host = Stage();
            Time.timeScale = 0.5f; // a slowdown in effect before the pause
            // Pausing saves the current scale of 0.5 and sets 0. Resuming restores 0.5, not 1.
            host.Hold(Key.Escape, 1);
            Assert.True(GameManager.Instance.GetPauseSwitch());
            Assert.Equal(0f, Time.timeScale);
            // Keys held during the pause leave the player at x 0.
            host.Hold(Key.LeftArrow, 20);
            Assert.Equal(0f, PlayerTransform.position.x);
            host.Hold(Key.Escape, 1);
            Assert.Equal(0.5f, Time.timeScale);
            Time.timeScale = 1f;
            host.Hold(Key.LeftArrow, 20);
            Assert.True(PlayerTransform.position.x < -1f);

            // A pause inside a grace window holds it: the hit lands after the resume, then full speed.
            Bullet(PlayerTransform.position, 1);
            // The pause comes one step into the grace window and freezes it for 30 steps with
            // health still at 6. After the resume, 30 steps land the hit and bring back full
            // speed.
            host.Step(1);
            host.Hold(Key.Escape, 1);
            host.Step(30);
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
            host.Hold(Key.Escape, 1);
            host.Step(30);
            Assert.Equal(5, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Equal(1f, Time.timeScale);

            // Both bullets lie inside the eraser's 4 by 4 trigger centred at (0, -2), so only the
            // BombResistant component decides which one survives.
            EnemyBullet plain = Bullet(new Vector3(0f, -2f, 0f), 1);
            EnemyBullet resistant = Bullet(new Vector3(0.5f, -2f, 0f), 1);
            resistant.gameObject.AddComponent<BombResistant>();
            var eraser = new GameObject("Eraser");
            eraser.transform.position = new Vector3(0f, -2f, 0f);
            eraser.AddComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
            eraser.GetComponent<BoxCollider2D>().isTrigger = true;
            // The tag list and eraseOnStart are set by field name before the first step, so the
            // eraser clears on its own start.
            SceneBuilder.Set(eraser.AddComponent<BulletEraser>(), "erasableTags", new[] { "EnemyBullet" });
            SceneBuilder.Set(eraser.GetComponent<BulletEraser>(), "eraseOnStart", true);
            host.Step(2);
            Assert.True(plain == null);
            Assert.True(resistant != null);
        }

        [Fact]
        public void DeathShowsTheContinuePrompt_ContinueRevives_AndGiveUpReturnsToTitle()
        {
            // The shot key is held through the death and released while the prompt shows. This
            // lets the test check that firing does not resume after the continue.
            GameHost host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 1, 700, 2, 1, 0, false));
            Keyboard.current.SetKey(Key.Z, true);
            Bullet(PlayerTransform.position, 1);
            // 130 steps cover the grace window and the death, after which the prompt stops time
            // and shows three stock icons.
            host.Step(130);
            Keyboard.current.SetKey(Key.Z, false);
            host.Step();
            Assert.True(GameObject.Find("ContinueUI") != null);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(3, GameObject.Find("Panel").GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Stock")));
            host.Hold(Key.Enter, 1);
            // After the continue the money has gone from 700 to 0, the continue count has dropped
            // to 2 and se/005 has played.
            host.Step(40);
            // The shot let go of while the prompt showed does not go on firing.
            Assert.Empty(Object.FindObjectsOfType<NormalBullet>());
            Assert.Null(GameObject.Find("ContinueUI"));
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.False(PlayerAccess.GetHealth().IsDeath);
            Assert.Equal(2, PlayerInfoManager.g_continueCount);
            Assert.Equal(0, MoneyManager.Instance.GetMoney());
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/005");

            // On a second stage, Down then Enter chooses give up. GameOver appears, and after 200
            // steps the game is back at Title with the continue count reset to its default.
            host = Stage(beforeStart: () => PlayerInfoManager.SetInfo(6, 1, 0, 2, 1, 0, false));
            Bullet(PlayerTransform.position, 1);
            host.Step(130);
            host.Hold(Key.DownArrow, 1);
            host.Hold(Key.Enter, 1);
            host.Step(30);
            Assert.True(GameObject.Find("GameOver") != null);
            host.Step(200);
            Assert.Equal("Title", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(PlayerInfoManager.DEFAULT_CONTINUE_COUNT, PlayerInfoManager.g_continueCount);
        }

        [Fact]
        public void Continue_IsLockedWithoutStockOutsideEasy()
        {
            GameHost host = Stage(beforeStart: () =>
            {
                PlayerInfoManager.SetInfo(6, 1, 0, 2, 1, 0, false);
                // No continues are left, so outside Easy the continue button is locked while give
                // up stays usable.
                PlayerInfoManager.g_continueCount = 0;
            });
            Bullet(PlayerTransform.position, 1);
            host.Step(130);
            Assert.False(Find<Button>("ContinueButton").interactable);
            Assert.True(Find<Button>("GiveUpButton").interactable);

            host = Stage(beforeStart: () =>
            {
                PlayerInfoManager.SetInfo(6, 1, 0, 2, 1, 0, false);
                PlayerInfoManager.g_continueCount = 0;
                // In Easy the button stays usable and an Easy marker shows, and continuing does
                // not use stock, so the count stays at 0.
                PlayerInfoManager.g_gameMode = PlayerInfoManager.GameMode.Easy;
            });
            Bullet(PlayerTransform.position, 1);
            host.Step(130);
            Assert.True(Find<Button>("ContinueButton").interactable);
            Assert.True(GameObject.Find("Easy") != null);
            GameHost.Click("Continue");
            host.Step(2);
            Assert.Equal(0, PlayerInfoManager.g_continueCount);
        }

        [Fact]
        public void SpeedAndShotLevels_StopAtTheirLimits()
        {
            GameHost host = Stage();
            PlayerMovement movement = PlayerAccess.GetMovement();
            // Level 0 is the floor and the maximum is 2, shown with three icons. At level 2, 30
            // steps cover 4.5 units, 9 units a second.
            movement.LeveldownMoveSpeed();
            Assert.True(Logged("これ以上スピードレベルが下がりません！"));
            movement.MaximizeSpeed();
            Assert.Equal(2, movement.GetSpeedLevel());
            Assert.Equal(3, ActiveIcons("SpeedLevel"));
            movement.LevelupMoveSpeed();
            Assert.True(Logged("これ以上スピードレベルが上がりません！"));
            Vector3 start = PlayerTransform.position;
            host.Hold(Key.LeftArrow, 30);
            Assert.Equal(4.5f, start.x - PlayerTransform.position.x, 2);

            PlayerShotManager shot = PlayerAccess.GetShotManager();
            // Maximizing the power brings the shot level to 3 with three icons, and a further
            // level up only logs.
            shot.MaximizePower();
            shot.LevelupNormalShot();
            Assert.Equal(3, shot.GetNormalShotLevel());
            Assert.Equal(3, ActiveIcons("ShotLevel"));
            Assert.True(Logged("これ以上ショットレベルが上がりません！"));
        }

        [Fact]
        public void GraceWindow_IsRefusedWhileInvincible_AndSlowMotionEndsWhenThePlayerIsDisabledInside()
        {
            GameHost host = Stage();
            // While invincible, a hit starts no grace window and costs nothing.
            PlayerAccess.GetHealth().SetSuperMode(true);
            Bullet(PlayerTransform.position, 1);
            host.Step(3);
            Assert.False(PlayerAccess.GetHealth().GraceBomb.IsGraceBombActive);
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());

            host = Stage();
            Bullet(PlayerTransform.position, 1);
            host.Step(3);
            Assert.Equal(0.1f, Time.timeScale);
            // Disabling the player mid-window ends the window and puts the time scale back to 1
            // within this same call, with no step needed.
            PlayerAccess.GetGameObject().SetActive(false);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PlayerAccess.GetHealth().GraceBomb.IsGraceBombActive);
        }

        [Fact]
        public void KonFieldDisabledDuringItsFadeIn_StaysHidden()
        {
            GameHost host = Stage();
            var view = PlayerAccess.GetGameObject().GetComponent<PlayerShotView>();
            SpriteRenderer field = Find<SpriteRenderer>("KonField");
            // The field is disabled 10 steps into its fade-in. Forty steps later it must still
            // have alpha 0 and no enabled collider, so the fade does not finish after the disable.
            view.BeginKonFieldChargeVisual();
            host.Step(10);
            view.ApplyKonFieldDisabledVisual();
            host.Step(40);
            Assert.Equal(0f, field.color.a);
            Assert.False(field.GetComponent<CircleCollider2D>().enabled);
        }

        [Fact]
        public void SelfDestroyer_RemovesItsObjectWhenTheLastChildGoes()
        {
            GameHost host = Stage();
            var holder = new GameObject("Holder");
            // The holder stays while it has a child and is gone within two steps of losing its
            // last one.
            holder.AddComponent<SelfDestroyer>();
            GameObject child = new GameObject("Child");
            child.transform.SetParent(holder.transform);
            host.Step(2);
            Assert.True(holder != null);
            Object.Destroy(child);
            host.Step(2);
            Assert.True(holder == null);
        }
    }
}
