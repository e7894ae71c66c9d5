using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;
using UnityEngine.UI;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// Stage04.unity, the boss section: Kurama (its first child the karaoke pentagon), the score text and the bubble prefabs (the
    /// lyric bubble that follows the boss, the group of four call-and-response bubbles), the KuramaCanvas with the bubbles' parents,
    /// and the director with the karaoke timeline (two activation tracks, the lyric track and the call-and-response track).
    /// </summary>
    public static class Stage04Scene
    {
        public static void Setup()
        {
            BossStage.Objects stage = BossStage.Setup("stage04_background");

            Transform kuramaCanvas = UiObject("KuramaCanvas", null, new Vector2(960f, 540f), new Vector2(1920f, 1080f)).transform;
            kuramaCanvas.gameObject.AddComponent<Canvas>();
            UiObject("KuramaLyricBubbleParent", kuramaCanvas);
            UiObject("AinoteBubbleParent", kuramaCanvas);

            var director = Object("KaraokeTimeline").AddComponent<PlayableDirector>();
            director.playableAsset = AssetData.Load<TimelineAsset>("Timeline/KuramaKaraokeTimeline");

            GameObject kurama = BossStage.Body("Kurama", null, BossStage.ControlPoints[1]);
            GameObject pentagon = Object("Pentagon", kurama.transform);
            pentagon.AddComponent<MeshFilter>();
            pentagon.AddComponent<MeshRenderer>().enabled = false;
            pentagon.AddComponent<PentagonManager>();
            var boss = kurama.AddComponent<BossKurama>();
            boss.enemyType = EnemyBase.ENEMY_TYPE.ボス_クラマ;
            Set(boss, "bossEnemyType", EnemyBase.ENEMY_TYPE.ボス_クラマ);
            Set(boss, "hpSlider", stage.HpBar);
            Set(boss, "warningPrefab", stage.Warning);
            Set(boss, "lyricBubblePrefab", LyricBubble(stage.Prefabs));
            Set(boss, "ainoteBubblePrefab", AinoteBubbles(stage.Prefabs));
            GameObject score = UiObject("KaraokePointText", stage.Prefabs, new Vector2(0f, 300f));
            score.AddComponent<TextMeshProUGUI>();
            Set(boss, "KaraokePointTextPrefab", score);
        }

        /// <summary>The lyric bubble: it follows the boss (up and to the right of it) and shows the lyric in its text.</summary>
        private static GameObject LyricBubble(Transform prefabs)
        {
            GameObject bubble = UiObject("LyricBubble", prefabs, size: new Vector2(500f, 120f));
            bubble.AddComponent<Image>().sprite = Sprite("lyric_bubble");
            Set(bubble.AddComponent<UIFollowTarget>(), "offset", new Vector3(2.5f, 1.5f, 0f));
            Set(bubble.AddComponent<LyricDisplay>(), "lyricTextComponent", Text("Text", bubble.transform, ""));
            return bubble;
        }

        /// <summary>The four call-and-response bubbles along the bottom of the screen, as one group.</summary>
        private static GameObject AinoteBubbles(Transform prefabs)
        {
            GameObject group = UiObject("AinoteBubbles", prefabs, new Vector2(0f, -380f));
            var bubbles = new List<AinoteBubble>();
            for (int i = 0; i < 4; i++)
            {
                GameObject bubble = UiObject("Bubble" + i, group.transform, new Vector2(-600f + 400f * i, 0f), new Vector2(240f, 100f));
                bubble.AddComponent<Image>().sprite = Sprite("ainote_bubble");
                bubbles.Add(new AinoteBubble { bubbleTransform = bubble.transform, textComponent = Text("Text", bubble.transform, "") });
            }
            Set(group.AddComponent<AinoteDisplayGroup>(), "ainoteBubbles", bubbles);
            return group;
        }
    }
}
