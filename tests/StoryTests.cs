/*
 * Drives the game through its host frame by frame to check the end-of-game flow: the clear event
 * script, the ending credits with the player, the conclusion and its unlock popup, the trial
 * ending, the saved clear status, the F12 admin menu and the save-folder opener. Each test boots a
 * scene through the shared Boot helper. It then advances either a fixed number of frames with Step
 * or until a condition holds with StepUntil, sends input through Execute, and checks scene names,
 * UI text, sprites, audio clips and log lines. The frame counts set what each assertion sees, so
 * changing one can move a check before or after the event it expects. Clear status lives in the
 * save folder and survives Restart, which is how saving and loading are tested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
    /// <summary>The clear event, the ending, the conclusion, the trial ending, the clear status, the F12 menu, the save folder.</summary>
    public class StoryTests
    {
        /// <summary>
        /// Read again on every access, so StepUntil conditions can poll it for a scene change.
        /// </summary>
        private static string Scene => SceneManager.GetActiveScene().name;
        private static AudioSource Music => SoundManager.Instance.GetAudioSource(SoundManager.PlayType.BGM);
        /// <summary>
        /// File.Exists on this path is the tests' evidence that the clear status was written.
        /// </summary>
        private static string SaveFile => Path.Combine(Application.persistentDataPath, SaveDataFileNames.GameClearStatus);

        /// <summary>A new start of the game on the same save folder.</summary>
        private static GameHost Restart(string scene) => GameHost.Boot(scene, null, TextWriter.Null);

        /// <summary>
        /// The condition is checked before each frame, so nothing is stepped if it already holds.
        /// After maxFrames it returns silently; callers assert afterwards, so a timeout shows up as
        /// a failed assertion rather than an exception.
        /// </summary>
        private static void StepUntil(GameHost host, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) host.Step();
        }

        /// <summary>
        /// Stage06 as the run's stage (as the stage jump leaves it), in the mode given, Hakumen from phase 3 and the player out of
        /// reach; Hakumen falls, and the game goes on to the clear event.
        /// </summary>
        private static GameHost ClearLastStage(PlayerInfoManager.GameMode mode)
        {
            // The setup delegate resets the run info before fixing the mode and stage, so values
            // left by an earlier test cannot change which mode gets cleared.
            GameHost host = Boot("Stage06", () =>
            {
                PlayerInfoManager.ResetInfo();
                PlayerInfoManager.g_gameMode = mode;
                PlayerInfoManager.stageInfo = PlayerInfoManager.StageInfo.Stage06;
            });
            // These debug settings are set after Boot and before the first Step, so they are
            // already in place for the 200 frames that run the stage.
            DebugSettings.IsAdminDebugUnlocked = true;
            DebugSettings.BossStartPhase = 3;
            PlayerTransform.GetComponent<Collider2D>().enabled = false;
            host.Step(200);
            BossHakumen hakumen = Find<BossHakumen>("Hakumen");
            // Damage equal to the current HP takes Hakumen to exactly zero in one call; the scene
            // then gets up to 60 frames to switch.
            hakumen.Damage(hakumen.GetHp());
            StepUntil(host, () => Scene == "ClearEventScene", 60);
            // Asserting here makes a missed switch fail inside the helper, so every caller can
            // rely on starting in the clear event.
            Assert.Equal("ClearEventScene", Scene);
            return host;
        }

        [Fact]
        public void ClearEventScriptShowsEachLineUntilTextNext_RunsItsCommands_AndPauseSkipsToTheEnding()
        {
            GameHost host = Boot("ClearEventScene");
            // 245 frames bring the script to its first line; the face, camera, character position
            // and music are all checked against that line's commands.
            host.Step(245);
            TextMeshProUGUI text = Find<TextMeshProUGUI>("ConversationText");
            Transform camera = Camera.main.transform;
            Assert.Equal("千姫「……終わった、のかな？」", text.text);
            Assert.Equal("face_chihime_normal", Find<Image>("Face").sprite.name);
            Assert.Equal(new Vector2(0f, -1f), (Vector2)camera.position);
            Assert.Equal(new Vector2(0f, -200f), Find<RectTransform>("Chihime").anchoredPosition);
            Assert.Equal("bgm/03", Music.clip.name);
            // Sixty more frames leave the same speaker's line on screen, showing the line waits
            // for input instead of moving on by itself.
            host.Step(60);
            Assert.StartsWith("千姫", text.text);

            // Enter plays se/005 on the system SFX channel. Forty frames later the next line is
            // shown and the camera is back at zero, so the camera command between the lines has
            // run.
            host.Execute("press enter");
            Assert.Contains(OneShots((int)AudioChannel.SFX_SYSTEM), o => o.clip.name == "se/005");
            host.Step(40);
            Assert.Equal("骨G「お見事でございます！\nこれで次の妖怪王は千姫様に決まりですな！」", text.text);
            Assert.Equal(Vector2.zero, (Vector2)camera.position);
            host.Execute("press enter");
            host.Step(95);
            Assert.Equal("face_douji_angry", Find<Image>("Face").sprite.name);
            Assert.Equal(new Vector2(-5f, 1f), (Vector2)camera.position);
            // The white board appears within 10 frames of this press, and se/066 plays 30 frames
            // after that.
            host.Execute("press enter");
            host.Step(10);
            Assert.True(Find<Image>("WhiteBoard").gameObject.activeSelf);
            host.Step(30);
            Assert.Contains(OneShots((int)AudioChannel.SFX_SYSTEM), o => o.clip.name == "se/066");

            // Escape skips the rest of the script: the skip is logged and the Ending scene is
            // loaded within 40 frames.
            host.Execute("press escape");
            host.Step(40);
            Assert.True(Logged("クリアイベントをスキップします"));
            Assert.Equal("Ending", Scene);
        }

        [Fact]
        public void CreditsRoll_ThePlayerJumpsOnACreditAndDropsThroughItSeeThrough_ThenTheConclusionLoads()
        {
            // The game mode is set in setup so the Ending scene starts with it already in place.
            GameHost host = Boot("Ending", () => PlayerInfoManager.g_gameMode = PlayerInfoManager.GameMode.Normal);
            host.Step();
            Transform credit = Find<Transform>("Credit1");
            Transform player = UnityEngine.Object.FindObjectOfType<PlayerEndingController>().transform;
            // Up to 600 frames, until Credit1's x passes -2.2, which puts the credit where the
            // jump lands on it.
            StepUntil(host, () => credit.position.x > -2.2f, 600);
            Assert.Equal("bgm/24", Music.clip.name);
            // Z jumps. After 40 frames the player rests 1.2 to 1.4 above FloorTop, which means on
            // top of the credit.
            host.Execute("press z");
            host.Step(40);
            Assert.InRange(player.position.y, EndingScene.FloorTop + 1.2f, EndingScene.FloorTop + 1.4f);

            // X turns the player see-through (alpha below 1). The player drops through the credit
            // to FloorTop + 0.5, checked to 2 decimals, and stays within 1.5 of the credit's x, so
            // the drop was straight down.
            host.Execute("press x");
            host.Step(20);
            Assert.True(player.GetComponent<SpriteRenderer>().color.a < 1f);
            Assert.Equal(EndingScene.FloorTop + 0.5f, player.position.y, 2);
            Assert.InRange(player.position.x, credit.position.x - 1.5f, credit.position.x + 1.5f);
            host.Step(90);
            // The alpha is checked with no Step after this press, so pressing X again restores
            // full opacity in the same frame.
            host.Execute("press x");
            Assert.Equal(1f, player.GetComponent<SpriteRenderer>().color.a);

            // The credits take many frames to roll, hence the 6000-frame limit before the
            // conclusion must have loaded.
            StepUntil(host, () => Scene == "Conclusion", 6000);
            Assert.Equal("Conclusion", Scene);
        }

        [Fact]
        public void EndingPlayer_FallingOutWhileSeeThrough_RespawnsSolidWithoutTheBlink()
        {
            GameHost host = Boot("Ending");
            host.Step(250);
            var player = UnityEngine.Object.FindObjectOfType<PlayerEndingController>();
            SpriteRenderer sprite = player.GetComponent<SpriteRenderer>();
            // The alpha is read with no frame stepped, so see-through starts on the press itself.
            host.Execute("press x");
            Assert.True(sprite.color.a < 1f);
            // The player is moved to y = -8, below the floor, to make it fall out of the play
            // area.
            player.transform.position = new Vector3(0.5f, -8f, 0f);
            host.Step(120);
            // After 120 frames the player is back at FloorTop + 0.5, and 20 frames later it is
            // fully opaque, so the respawn ends the see-through state.
            Assert.Equal(EndingScene.FloorTop + 0.5f, player.transform.position.y, 2);
            host.Step(20);
            Assert.Equal(1f, sprite.color.a);
        }

        [Fact]
        public void ConclusionShowsTheCaptions_ThenTheUnlockPopup_WhichPauseClosesAndClears_ThenTitle()
        {
            // A real clear in Normal mode lets the clear flow itself raise the unlock; Escape then
            // skips the clear event.
            GameHost host = ClearLastStage(PlayerInfoManager.GameMode.Normal);
            host.Execute("press escape");
            StepUntil(host, () => Scene == "Conclusion", 6000);
            TextMeshProUGUI caption = Find<TextMeshProUGUI>("SceneText");
            GameObject window = Find<RectTransform>("UnlockMessageWindow").gameObject;
            var captions = new HashSet<string>();
            // Each frame's caption text goes into the set. The loop needs more than 6 entries (the
            // six captions plus the empty text between them) and the unlock window open, and the
            // next line counts exactly six non-empty ones.
            StepUntil(host, () => { captions.Add(caption.text); return captions.Count > 6 && window.activeSelf; }, 4000);
            Assert.Equal(6, captions.Count(c => c.Length > 0));
            Assert.StartsWith("Normalモード初回クリア！", Find<TextMeshProUGUI>("MessageText").text);

            host.Step(30);
            // Escape closes the popup and clears JustUnlockedFeatures; the title must then load
            // within 200 frames.
            host.Execute("press escape");
            host.Step(30);
            Assert.False(GameClearStatusManager.Instance.JustUnlockedFeatures);
            Assert.False(window.activeSelf);
            StepUntil(host, () => Scene == "Title", 200);
            Assert.Equal("Title", Scene);
        }

        [Fact]
        public void SkippingTheConclusionWhileChihimesTextBoxWaits_ReturnsToTitleWithNoError()
        {
            GameHost host = Boot("Conclusion");
            // The flag is set directly so the conclusion has an unlock notice pending while its
            // text box waits for input.
            GameClearStatusManager.Instance.JustUnlockedFeatures = true;
            GameObject textBox = Find<RectTransform>("TextBox").gameObject;
            StepUntil(host, () => textBox.activeSelf, 4000);
            host.Execute("press escape");
            StepUntil(host, () => Scene == "Title", 400);
            // Another 400 frames after reaching the title give any late error a chance to reach
            // the log before it is checked.
            host.Step(400);
            Assert.Equal("Title", Scene);
            Assert.False(Logged("ERROR"));
            // The skipped unlock notice is not left for the next clear's conclusion.
            Assert.False(GameClearStatusManager.Instance.JustUnlockedFeatures);
        }

        [Fact]
        public void TrialEndingReturnsToTitleOnSubmit_WithTheRunStateReset()
        {
            // The run is given non-default values and zero continues, and TrialBuild makes this a
            // trial run, so a reset can be seen afterwards.
            GameHost host = Boot("TrialEnding", () =>
            {
                PlayerInfoManager.SetInfo(10, 1, 5, 0, 3, 3, true);
                PlayerInfoManager.g_continueCount = 0;
                TrialBuild();
            });
            host.Step(100);
            // Here se/005 is played on the plain SFX channel, not the system channel the clear
            // event uses.
            host.Execute("press enter");
            Assert.Contains(OneShots((int)AudioChannel.SFX), o => o.clip.name == "se/005");
            host.Step(40);
            Assert.Equal("Title", Scene);
            // Max HP 6, HP 6, bombs 2 and continues 3 differ from the values set up, which shows
            // the run state was reset on the way to the title.
            Assert.Equal((6, 6, 2, 3), (PlayerInfoManager.g_MAXHP, PlayerInfoManager.g_CURRENTHP, PlayerInfoManager.g_BOMBNUM, PlayerInfoManager.g_continueCount));
        }

        [Fact]
        public void TheClearEventSavesTheClearStatus_AndANewStartLoadsIt()
        {
            // Sixty frames into the clear event, then a skip and 40 frames into the ending, by
            // which time the save file must exist.
            GameHost host = ClearLastStage(PlayerInfoManager.GameMode.Hard);
            host.Step(60);
            host.Execute("press escape");
            host.Step(40);
            Assert.True(File.Exists(SaveFile));

            // The restart reuses the same save folder, so Hard-cleared status comes back from the
            // file. In the music room, left from the first track wraps to Track17, whose name
            // shows only when Hard is cleared.
            host = Restart("Title");
            Assert.True(GameClearStatusManager.Instance.IsHardModeCleared());
            host.Execute("click Music");
            host.Execute("press leftArrow");
            Assert.Equal("Determination", Find<RectTransform>("Track17").GetComponentInChildren<TextMeshProUGUI>().text);
        }

        [Fact]
        public void TheDifficultyBadgeFollowsTheGameMode()
        {
            // The stage starts in the default mode with the mild badge. One frame after the mode
            // is set to Hard, the badge changes and sits at 800, 330.
            GameHost host = Stage();
            Image badge = Find<Image>("DifficultyBadge");
            Assert.Equal("difficulty_mild", badge.sprite.name);
            PlayerInfoManager.SetGameMode(PlayerInfoManager.GameMode.Hard);
            host.Step();
            Assert.Equal("difficulty_gekikara", badge.sprite.name);
            Assert.Equal(new Vector2(800f, 330f), badge.rectTransform.anchoredPosition);
        }

        [Fact]
        public void AfterTheAdminCodeF12OpensTheMenu_WhoseButtonsActOnThePlayerAndTheSave_AndJumpToAStage()
        {
            GameHost host = Boot("Splash", PlayerInfoManager.ResetInfo);
            // The script waits, types the admin code, presses right three times and waits again,
            // and must end on the title.
            host.Run(new[] { "wait 12", "type topgapgg", "press rightArrow", "press rightArrow", "press rightArrow", "wait 2" });
            Assert.Equal("Title", Scene);
            host.Execute("press f12");
            // Opening the menu pauses the game by setting the time scale to 0.
            Assert.Equal(0f, Time.timeScale);
            // This button saves with everything unlocked, which includes Hard mode cleared.
            host.Execute("click 全解放して保存 (Save Test)");
            Assert.True(File.Exists(SaveFile));
            Assert.True(GameClearStatusManager.Instance.IsHardModeCleared());
            // Jumping to a stage loads it within 30 frames and sets the time scale back to 1.
            host.Execute("click Stage01");
            host.Step(30);
            Assert.Equal("Stage01", Scene);
            Assert.Equal(1f, Time.timeScale);

            // Two damage is dealt first so the full-heal button has something to restore.
            PlayerAccess.GetHealth().ApplyDamage(2);
            host.Execute("press f12");
            // Buttons are clicked by their labels; the last one closes the menu, which is why the
            // time scale is 1 afterwards.
            foreach (string label in new[] { "体力全回復", "性能最大化", "ボムを1個増やす", "魂を99999999にする", "プレイヤー無敵", "メニューを閉じる" })
                host.Execute("click " + label);
            // Expected results: full HP of 6, shot level 3, speed level 2, 3 bombs, money
            // 99999999, and the immortal flag set.
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Equal((3, 2, 3), (PlayerAccess.GetShotManager().GetNormalShotLevel(), PlayerAccess.GetMovement().GetSpeedLevel(), PlayerAccess.GetBombManager().GetBombNum()));
            Assert.Equal(99999999, MoneyManager.Instance.GetMoney());
            Assert.True(DebugSettings.IsPlayerImmortal);
            Assert.Equal(1f, Time.timeScale);
            // A bullet is spawned at the player's position; HP is still 6 after 60 frames, so the
            // immortal setting holds.
            Bullet(PlayerTransform.position, 1);
            host.Step(60);
            Assert.Equal(6, PlayerAccess.GetHealth().GetCurrentHealth());
        }

        [Fact]
        public void TheTrialBuildHoldsOnlyItsScenes_SoTheStageJumpCannotReachStage06()
        {
            GameHost host = Boot("Title", TrialBuild);
            // Admin access is granted directly here instead of by typing the code.
            DebugSettings.IsAdminDebugUnlocked = true;
            host.Execute("scene Title");
            host.Execute("press f12");
            host.Execute("click Stage06");
            host.Step(5);
            // The load fails with Unity's build-settings message and the title stays active,
            // because the trial build holds no Stage06.
            Assert.Equal("Title", Scene);
            Assert.True(Logged("Scene 'Stage06' couldn't be loaded because it has not been added to the build settings"));
        }

        [Fact]
        public void WithoutTheAdminCodeF12DoesNothing()
        {
            GameHost host = Boot("Title");
            host.Execute("press f12");
            // Without the code, F12 leaves the time scale at 1, nothing is drawn in the last IMGUI
            // pass, and the menu component stays disabled.
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Imgui.LastPass);
            Assert.False(Find<RuntimeDebugMenu>("RuntimeDebugMenu").enabled);
        }

        [Fact]
        public void OpeningTheSaveFolderDeletesThePlayerLogs_AndAsksTheFileBrowserForTheFolder()
        {
            Boot("Title");
            string folder = Application.persistentDataPath;
            // Both player logs and the save file are created with dummy content so the deletion
            // can be checked afterwards.
            foreach (string name in new[] { "Player.log", "Player-prev.log", SaveDataFileNames.GameClearStatus }) File.WriteAllText(Path.Combine(folder, name), "x");
            // The report path includes the process id so that separate test runs do not share it.
            // It is deleted first so a leftover report cannot satisfy the check.
            string report = Path.Combine(Path.GetTempPath(), "explorer-report-" + Environment.ProcessId);
            File.Delete(report);
            Environment.SetEnvironmentVariable("EXPLORER_STANDIN_REPORT", report);
            try
            {
                SaveDataFolderOpener.Open();
                // The file browser runs outside the test, so the report is polled up to 100 times
                // at 50 ms, about 5 seconds in all.
                for (int i = 0; i < 100 && !File.Exists(report); i++) System.Threading.Thread.Sleep(50);
                Assert.Equal(folder, File.ReadAllText(report).Trim());
            }
            finally
            {
                // The variable is cleared in finally so later code never writes a report, even if
                // an assertion above fails.
                Environment.SetEnvironmentVariable("EXPLORER_STANDIN_REPORT", null);
            }
            // Only the save file remains, so both player logs were deleted and the save was left
            // alone.
            Assert.Equal(new[] { SaveDataFileNames.GameClearStatus }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.True(Logged("Player.log を削除しました"));
        }

        [Fact]
        public void ClearEventScript_SkipsCommentsAndBlankLines_WarnsOnBadNamesAndMissingArguments_AndReadsNumbersAlikeOnEveryMachine()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so culture-dependent parsing would
            // misread Wait(1.5). The original culture is restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GameHost host = Boot("ClearEventScene");
                // The script is swapped before any frame runs. It has a comment line, a blank
                // line, an unknown command, a bad face, a bad SE, SE and BGM commands with no
                // argument, a 1.5 wait and text with an escaped newline.
                SceneBuilder.Set(UnityEngine.Object.FindObjectOfType<ClearEventManager>(), "eventTextFile",
                    new TextAsset("// note\n\n[Unknown(1)][Face(Nope)][PlaySE(Nope)][PlaySE][PlayBGM][Wait(1.5)]a\\nb\n[Wait(0.5)]\nc\n"));
                TextMeshProUGUI text = Find<TextMeshProUGUI>("ConversationText");
                host.Step(220);
                // After 220 frames the escaped \n shows as a real line break, and each bad or
                // empty argument has been logged as a warning instead of stopping the script.
                Assert.Equal("a\nb", text.text);
                Assert.True(Logged("指定されたFaceType('Nope')が見つかりません。"));
                Assert.True(Logged("PlaySEコマンドで指定されたSE名 'Nope' がSFXListに見つかりません。"));
                Assert.True(Logged("PlaySEコマンドにSE名が指定されていません。"));
                Assert.True(Logged("PlayBGMコマンドにBGM名が指定されていません。"));

                // Twenty frames after Enter the old text is still shown, which is too soon for the
                // 0.5 wait to finish; 35 frames in all is enough for "c" to appear.
                host.Execute("press enter");
                host.Step(20);
                Assert.Equal("a\nb", text.text);
                host.Step(15);
                Assert.Equal("c", text.text);
                host.Execute("press enter");
                host.Step(40);
                Assert.Equal("Ending", Scene);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClearStatus_RoundTripsEachFlagOnItsOwn_LeavesTheJustUnlockedFlagOutOfTheFile_ResetsToNothing()
        {
            Boot("Title");
            GameClearStatusManager status = GameClearStatusManager.Instance;
            // Two of the five flags are set, together with the JustUnlockedFeatures flag, before
            // saving.
            status.UnlockGallery();
            status.UnlockHardMode();
            status.JustUnlockedFeatures = true;
            status.Save();

            Restart("Title");
            status = GameClearStatusManager.Instance;
            // Only the gallery and Hard-unlocked flags come back true, so each flag is stored
            // separately. JustUnlockedFeatures comes back false, so it is never written.
            Assert.Equal(new[] { false, true, false, true, false },
                new[] { status.IsGameCleared(), status.IsGalleryUnlocked(), status.IsMusicUnlocked(), status.IsHardModeUnlocked(), status.IsHardModeCleared() });
            Assert.False(status.JustUnlockedFeatures);
            // After Reset and a restart nothing is unlocked, so the reset also reaches the saved
            // state.
            status.Reset();
            Restart("Title");
            Assert.False(GameClearStatusManager.Instance.IsGalleryUnlocked() || GameClearStatusManager.Instance.IsHardModeUnlocked());
        }
    }
}
