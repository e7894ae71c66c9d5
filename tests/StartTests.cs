/*
 * Boots the game into Splash and checks three things there. The first is the build variant applied
 * at boot and what GameFeatureGate reports afterwards. The second is the paged loading screen,
 * driven by host commands. The third is typed input matched against the admin debug code. The last
 * test uses CheatCodeBuffer directly to show the counting rules the typed code relies on. Boot
 * with no arguments lands in Splash.
 */
using System.Linq;
using GameHostProgram;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>Boot, the Splash pages and the admin code.</summary>
    public class StartTests
    {
        /// <summary>
        /// Steps the loading gauge needs to reach 1. Until then Escape does nothing and the skip
        /// text stays hidden.
        /// </summary>
        private const int LoadFrames = 12;

        [Fact]
        public void BootResetsDebugSettingsAndAppliesTheShippedProductVariant()
        {
            // Set before boot, so the test shows that boot itself clears this static flag.
            DebugSettings.IsAdminDebugUnlocked = true;
            Boot();
            Assert.True(Logged("[DebugSettings] PalyModeの実行でStatic変数がリセットされました！"));
            Assert.True(Logged("[GameFeatureGate] ビルド種別 Product を適用しました。"));
            Assert.False(DebugSettings.IsAdminDebugUnlocked);
            Assert.Equal("topgapgg", GameFeatureGate.GetAdminDebugCode());
            Assert.Equal("SelectConvert", GameFeatureGate.GetSelectConvertSceneName());
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ReviewVariantUnlocksGalleryMusicAndHardAtBoot()
        {
            // The variant is swapped before start, so all three unlocks happen during boot.
            Boot("Splash", () => SetShippedVariant("Review"));
            Assert.True(GameClearStatusManager.Instance.IsGalleryUnlocked());
            Assert.True(GameClearStatusManager.Instance.IsMusicUnlocked());
            Assert.True(GameClearStatusManager.Instance.IsHardModeUnlocked());
            Assert.Equal("admin", GameFeatureGate.GetAdminDebugCode());
        }

        [Fact]
        public void VariantGate_TrialLimitsShotsAndSelectScene_AndAMissingConfigFallsBackToProduct()
        {
            Boot("Splash", TrialBuild);
            Assert.Equal("SelectConvertTrial", GameFeatureGate.GetSelectConvertSceneName());
            Assert.True(GameFeatureGate.IsConvertShotAllowed(SHOT_TYPE.TSUKUMO));
            Assert.False(GameFeatureGate.IsConvertShotAllowed(SHOT_TYPE.KURAMA));

            // With the active config cleared, the loader warns and falls back to product rules:
            // every shot is allowed and the full select scene is used.
            Boot("Splash", () => AssetData.Load<BuildVariantActiveConfig>("BuildVariant/BuildVariantActiveConfig").SetActiveConfig(null));
            Assert.True(Logged("WARN [BuildVariantConfigLoader] 適用中のビルド種別設定を取得できませんでした。"));
            Assert.True(GameFeatureGate.IsConvertShotAllowed(SHOT_TYPE.KURAMA));
            Assert.Equal("SelectConvert", GameFeatureGate.GetSelectConvertSceneName());
        }

        [Fact]
        public void PagesTurnWithSelectSe_GaugeFills_AndRightOnTheLastPageGoesToTitleOnce()
        {
            GameHost host = Boot();
            Slider gauge = Find<Slider>("LoadingGauge");
            // This press comes before loading ends: Page1 shows but the gauge is still below 1.
            host.Execute("press rightArrow");
            Assert.True(Find<RectTransform>("Page1").gameObject.activeSelf);
            Assert.True(gauge.value < 1f);

            host.Step(LoadFrames);
            Assert.Equal(1f, gauge.value);
            Assert.True(Find<TextMeshProUGUI>("SkipText").gameObject.activeSelf);

            // Turning a page shows it, starts its video, stops the previous page's video and plays
            // se/004.
            host.Execute("press rightArrow");
            Assert.True(Find<RectTransform>("Page2").gameObject.activeSelf);
            Assert.False(Find<RectTransform>("Page1").gameObject.activeSelf);
            Assert.True(Find<RectTransform>("Page2").GetComponentInChildren<UnityEngine.Video.VideoPlayer>().isPlaying);
            Assert.False(Find<RectTransform>("Page1").GetComponentInChildren<UnityEngine.Video.VideoPlayer>(true).isPlaying);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/004");

            host.Execute("press leftArrow");
            Assert.True(Find<RectTransform>("Page1").gameObject.activeSelf);
            host.Execute("press leftArrow");
            // Of the four presses so far, only two played the select SE.
            Assert.Equal(2, OneShots(2).Count(o => o.clip.name == "se/004"));

            int loads = 0;
            // Counts scene loads from here on, to show that Title is loaded once even though a
            // right press on the last page and an Escape both ask to leave.
            SceneManager.sceneLoaded += (s, m) => loads++;
            host.Execute("press rightArrow");
            host.Execute("press rightArrow");
            Assert.True(Find<RectTransform>("RightArrow").gameObject.activeSelf);
            host.Execute("press rightArrow");
            host.Execute("press escape");
            host.Step(3);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Assert.Equal(1, loads);
            // Leaving Splash tears down the loading singleton and every SplashManager.
            Assert.Null(LoadingScene.Instance);
            Assert.Empty(Object.FindObjectsOfType<SplashManager>());
        }

        [Fact]
        public void PauseGoesToTitleOnlyAfterLoading()
        {
            GameHost host = Boot();
            // Escape before the gauge fills is ignored. After LoadFrames steps it goes straight to
            // Title.
            host.Execute("press escape");
            host.Step(LoadFrames);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            host.Execute("press escape");
            host.Step(2);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TypingTheCodeUnlocksDebugWithRisingSeAndThePanel()
        {
            GameHost host = Boot();
            host.Step();
            // After three matching characters the progress SE plays 2^(2/12) ≈ 1.122 times higher,
            // two semitones up.
            host.Execute("type top");
            host.Step(2);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/120" && System.Math.Abs(o.pitch - Mathf.Pow(2f, 2f / 12f)) < 1e-4f);
            // Finishing the code unlocks admin debug, turns debug on, plays se/008 and shows the
            // message, which is hidden again after 180 steps.
            host.Execute("type gapgg");
            Assert.True(DebugSettings.IsAdminDebugUnlocked);
            Assert.True(DebugSettings.IsDebugActive);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/008");
            TextMeshProUGUI message = Find<TextMeshProUGUI>("Message");
            Assert.Equal("デバッグ機能が有効になりました！", message.text);
            Assert.True(message.gameObject.activeInHierarchy);
            host.Step(180);
            Assert.False(message.gameObject.activeInHierarchy);
        }

        [Fact]
        public void AFailedAttemptPlaysTheFailSeAndStartsOver_OtherCharactersChangeNothing()
        {
            GameHost host = Boot();
            host.Step();
            // A run of wrong characters fails the attempt and plays se/121, and the next attempt
            // starts empty.
            host.Execute("type zzzzzzzz");
            host.Step(2);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/121");
            Assert.False(DebugSettings.IsAdminDebugUnlocked);
            // Upper case, a digit, a dash and a space in the typed text do not stop the match.
            host.Execute("type TOP1-GA PGG");
            Assert.True(DebugSettings.IsAdminDebugUnlocked);
            // Where nobody listens for text, the typed characters are dropped and the run goes on.
            host.Execute("scene Title");
            host.Execute("type ab");
        }

        [Fact]
        public void CheatCodeBuffer_ClearsEachAttemptAtCodeLength()
        {
            // With code "abc" and room for 3, an attempt ends after three characters unless they
            // match. The number is how much of the code the latest characters match: 1 after a, a
            // and 2 after a, a, b.
            var buffer = new CheatCodeBuffer(3);
            // An empty code ignores every character.
            Assert.Equal(CheatCodeInputResult.Ignored, buffer.TryConsumeInput('a', "").Result);
            Assert.Equal(new CheatCodeInputState(CheatCodeInputResult.Progress, 1), buffer.TryConsumeInput('a', "abc"));
            Assert.Equal(new CheatCodeInputState(CheatCodeInputResult.Progress, 1), buffer.TryConsumeInput('a', "abc"));
            Assert.Equal(new CheatCodeInputState(CheatCodeInputResult.FailedAtLength, 2), buffer.TryConsumeInput('b', "abc"));
            // The 'c' starts a new attempt, so with the two a's that follow it fails again at
            // length 3. Only a, b, c then completes a match.
            Assert.False(buffer.TryConsumeMatch('c', "abc"));
            Assert.Equal(CheatCodeInputResult.Progress, buffer.TryConsumeInput('a', "abc").Result);
            Assert.Equal(CheatCodeInputResult.FailedAtLength, buffer.TryConsumeInput('a', "abc").Result);
            foreach (char c in "ab") buffer.TryConsumeInput(c, "abc");
            Assert.True(buffer.TryConsumeMatch('c', "abc"));
        }
    }
}
