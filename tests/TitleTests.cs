/*
 * Checks the title screen's music room, photo gallery, intro and hover motions, the system message
 * popup and the DontDestroy object by booting Title, stepping frames and sending input. Selected
 * reads the event system's current selection on each access, so menu navigation is checked by what
 * ends up selected after the arrow presses. Music room behaviour such as resuming a track,
 * stopping it and the track 17 lock is observed through the BGM audio source and the clear status.
 */
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>The music room, the photo gallery and the title's UI motions.</summary>
    public class TitleTests
    {
        private static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        private static AudioSource Music => SoundManager.Instance.GetAudioSource(SoundManager.PlayType.BGM);

        [Fact]
        public void MusicRoomResumesEachTrackWhereItWasLeft_StopsOnALongPress_AndLocksTrack17UntilHardIsCleared()
        {
            GameHost host = Boot("Title");
            host.Execute("click Music");
            host.Execute("press enter");
            host.Step(60);
            Assert.Equal("bgm/00", Music.clip.name);
            // The time reached on bgm/00 is recorded so the resume can be compared against it
            // later.
            float leftAt = Music.time;
            host.Execute("press rightArrow");
            host.Execute("press enter");
            host.Step(30);
            Assert.Equal("bgm/01", Music.clip.name);
            host.Execute("press leftArrow");
            host.Execute("press enter");
            host.Step(3);
            Assert.Equal("bgm/00", Music.clip.name);
            // Three frames after going back, bgm/00 is within 0.2 s of where it was left, so each
            // track keeps its own position.
            Assert.InRange(Music.time, leftAt, leftAt + 0.2f);

            // Holding enter for 70 frames stops the music, logs the long press and shows the stop
            // mark.
            host.Execute("hold enter 70");
            Assert.False(Music.isPlaying);
            Assert.True(Logged("Music Stopped (Long Press)"));
            Assert.Equal("stop_mark", Find<Image>("Overlay").sprite.name);

            // Left from the first track wraps to Track17. While it is locked it shows the
            // question-mark label and enter plays nothing.
            host.Execute("press leftArrow");
            Assert.Equal("Track17", Selected.name);
            Assert.Equal("？？？", Selected.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            host.Execute("press enter");
            host.Step(3);
            Assert.False(Music.isPlaying);

            GameClearStatusManager.Instance.UnlockHardModeCleared();
            GameObject room = Find<MusicModeManager>("MusicRoom").gameObject;
            // The room is turned off and on again after the unlock so its track labels are built
            // again with the new status.
            room.SetActive(false);
            room.SetActive(true);
            host.Execute("press leftArrow");
            Assert.Equal("Determination", Selected.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            host.Execute("press enter");
            host.Step(3);
            Assert.Equal("bgm/determination_full", Music.clip.name);
            Assert.True(Music.isPlaying);
        }

        [Fact]
        public void GalleryBuildsThumbnails_ZoomsTheChosenPicture_AndCancelShrinksItBack()
        {
            GameHost host = Boot("Title");
            host.Execute("click Gallery");
            Transform content = Find<RectTransform>("Content");
            // Seven thumbnails are built. Thumbnail 0's down neighbour is child 5, so a row holds
            // five.
            Assert.Equal(7, content.childCount);
            Assert.Equal("photo_01", Selected.GetComponent<Image>().sprite.name);
            Assert.Same(content.GetChild(5).gameObject, content.GetChild(0).GetComponent<Button>().navigation.selectOnDown.gameObject);

            // Three rights reach photo_04. It opens at 1200 by 800, with the thumbnails hidden and
            // se/110 played on channel 2.
            host.Execute("press rightArrow");
            host.Execute("press rightArrow");
            host.Execute("press rightArrow");
            host.Execute("press enter");
            host.Step(10);
            Image full = Find<Image>("FullImage");
            Assert.Equal("photo_04", full.sprite.name);
            Assert.Equal(new Vector2(1200f, 800f), full.rectTransform.sizeDelta);
            Assert.False(Find<RectTransform>("ThumbnailScrollView").gameObject.activeSelf);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/110");

            // X closes the viewer, shows the thumbnails again and returns the selection to the
            // picture that was opened.
            host.Execute("press x");
            host.Step(10);
            Assert.False(Find<RectTransform>("FullImageViewer").gameObject.activeSelf);
            Assert.True(Find<RectTransform>("ThumbnailScrollView").gameObject.activeSelf);
            Assert.Equal("photo_04", Selected.GetComponent<Image>().sprite.name);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/006");

            host.Execute("press leftArrow");
            host.Execute("press enter");
            host.Step(10);
            Assert.Equal("photo_03", full.sprite.name);
            // photo_03 opens at 900 by 900, so the viewer takes its size from each picture.
            Assert.Equal(new Vector2(900f, 900f), full.rectTransform.sizeDelta);
        }

        [Fact]
        public void TitleMotionsEndInTheirStatedPose()
        {
            GameHost host = Boot("Title");
            Transform cursor = Find<RectTransform>("Cursor");
            // The cursor starts at scale 15 and is back to 1 within 43 frames.
            Assert.Equal(15f, cursor.localScale.x);
            var logo = Find<LogoEasing>("TitleLogo");
            var visual = Find<VisualEasing>("TitleVisual");
            // The intro: the logo's moves, then the visual slides in as it fades in.
            host.Step(3);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/001");
            Assert.Contains(OneShots(2), o => o.clip.name == "se/000");
            host.Step(40);
            Assert.Equal(1f, cursor.localScale.x);
            // At this point the logo is still rotated between 1 and 45 degrees, partway through
            // its motion.
            Assert.InRange(logo.transform.localEulerAngles.z, 1f, 45f);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/003");
            host.Step(90);
            // Ninety frames later the logo is at its rest position with no rotation and a scale
            // between 0.89 and 1.
            Assert.Equal(new Vector2(-246f, 105f), ((RectTransform)logo.transform).anchoredPosition);
            Assert.Equal(0f, logo.transform.localEulerAngles.z);
            Assert.InRange(logo.transform.localScale.x, 0.89f, 1f);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/002");
            host.Step(30);
            // The visual ends slid to 40, 0 and fully opaque.
            Assert.Equal(new Vector2(40f, 0f), ((RectTransform)visual.transform).anchoredPosition);
            Assert.Equal(1f, visual.GetComponent<Image>().color.a);

            Transform button = Find<RectTransform>("GalleryButton");
            // Pointer enter grows the button to about 1.3 within 20 frames, and pointer exit
            // brings it back to about 1 within 40.
            button.GetComponent<EventTrigger>().Fire(EventTriggerType.PointerEnter);
            host.Step(20);
            Assert.InRange(button.localScale.x, 1.29f, 1.31f);
            button.GetComponent<EventTrigger>().Fire(EventTriggerType.PointerExit);
            host.Step(40);
            Assert.InRange(button.localScale.x, 0.99f, 1.01f);

            host.Execute("click Gallery");
            Transform gallery = Find<RectTransform>("Gallery");
            // The gallery opens from a scale of at most 0.5 and reaches 1 within 20 frames.
            Assert.InRange(gallery.localScale.x, 0f, 0.5f);
            host.Step(20);
            Assert.Equal(1f, gallery.localScale.x);
        }

        [Fact]
        public void SystemMessagePopsUpAndIsDestroyed_AndDontDestroyKeepsOneObject()
        {
            GameHost host = Boot("Title");
            var message = Find<SystemMessage>("SystemMessage");
            Assert.False(message.gameObject.activeSelf);
            message.Show("セーブしました", 48f);
            host.Step(13);
            Assert.True(message.gameObject.activeInHierarchy);
            Assert.Equal(1f, message.transform.localScale.x);
            Assert.Equal("セーブしました", message.GetComponent<TMPro.TextMeshProUGUI>().text);
            host.Step(140);
            // Unity's overloaded == reports a destroyed object as null, which shows the popup was
            // destroyed within the 140 frames.
            Assert.True(message == null);

            Assert.Single(Object.FindObjectsOfType<DontDestroy>());
            Assert.Equal("DontDestroyOnLoad", DontDestroy.Instance.gameObject.scene.name);
            // Reloading the title still leaves a single DontDestroy, so the copy in the reloaded
            // scene does not survive next to the kept one.
            host.Execute("scene Title");
            host.Step();
            Assert.Single(Object.FindObjectsOfType<DontDestroy>());
        }
    }
}
