/*
 * Drives the SoundManager of a Title boot through its public calls and reads the results off the
 * AudioSources it hands out by channel. Channels 0 and 1 are the two BGM sources that a cross-fade
 * moves between, channel 2 takes one-shot SFX and channel 10 holds a looping SFX. Clips load
 * asynchronously, so every play is followed by a couple of host steps before anything is checked.
 * Timings assume about 60 steps per second: 31 steps is half of a one-second fade. The cache test
 * builds its own SfxAudioCache with room for two clips to show the eviction order.
 */
using System.Collections;
using GameHostProgram;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>BGM by id and name, cross-fade, stop, pause, SFX; and the rules they rest on.</summary>
    public class SoundTests
    {
        private static (GameHost host, SoundManager sm) Title()
        {
            GameHost host = Boot("Title");
            return (host, SoundManager.Instance);
        }

        /// <summary>
        /// Despite its name this reads any channel, including the SFX channels 2 and 10 used
        /// further down.
        /// </summary>
        private static AudioSource Bgm(int channel) => SoundManager.Instance.GetAudioSource(channel);

        [Fact]
        public void BgmPlaysByIdAndByNameAfterItsLoad()
        {
            var (host, sm) = Title();
            sm.PlayBGM(3);
            // Playback waits for the clip load, so nothing plays on the frame of the call.
            Assert.False(Bgm(0).isPlaying);
            host.Step(2);
            Assert.True(Bgm(0).isPlaying);
            Assert.Equal("bgm/03", Bgm(0).clip.name);
            Assert.True(Bgm(0).loop);

            // The name "bgm_07" reaches the same asset as id 7, and the false argument turns
            // looping off.
            sm.PlayBGM("bgm_07", false);
            host.Step(2);
            Assert.Equal("bgm/07", Bgm(0).clip.name);
            Assert.False(Bgm(0).loop);
        }

        [Fact]
        public void UnknownNameAndOutOfRangeIdAreLoggedAndTheMusicGoesOn()
        {
            var (host, sm) = Title();
            sm.PlayBGM(1);
            host.Step(2);
            sm.PlayBGM("NoSuchTrack");
            // Id 26 is one past the end, since CLIP_MAX - 1 plays bgm/25 below. Both bad requests
            // only log, and the track already playing is left running.
            sm.PlayBGM(26);
            host.Step(2);
            Assert.True(Logged("ERROR Specified BGM name 'NoSuchTrack' not found."));
            Assert.True(Logged("ERROR MusicClipID is out of range: 26"));
            sm.PlayBGM((int)MusicList.CLIP_MAX - 1);
            host.Step(2);
            Assert.Equal("bgm/25", Bgm(0).clip.name);
        }

        [Fact]
        public void CrossFadeRampsToTheOtherSource_AndAPlainPlayAfterOrDuringItStopsTheOldTrackAtFullVolume()
        {
            var (host, sm) = Title();
            sm.PlayBGM(1);
            host.Step(2);
            sm.CrossFadeBGM(2, 1f);
            // 31 steps is about half of the one-second fade, so both volumes sit near 0.5.
            host.Step(31);
            Assert.InRange(Bgm(1).volume, 0.4f, 0.6f);
            Assert.InRange(Bgm(0).volume, 0.4f, 0.6f);
            // After 62 steps in all, the fade is over: the old source stops and is put back to
            // volume 1, and the BGM play type now resolves to source 1.
            host.Step(31);
            Assert.False(Bgm(0).isPlaying);
            Assert.Equal(1f, Bgm(0).volume);
            Assert.Equal("bgm/02", sm.GetAudioSource(SoundManager.PlayType.BGM).clip.name);
            Assert.Equal(1f, Bgm(1).volume);

            // A plain play after a fade goes back to source 0 and stops source 1.
            sm.PlayBGM(3);
            host.Step(2);
            Assert.Equal("bgm/03", Bgm(0).clip.name);
            Assert.True(Bgm(0).isPlaying);
            Assert.False(Bgm(1).isPlaying);

            // A play in the middle of a fade back to the first source plays it at full volume.
            sm.CrossFadeBGM(4, 1f);
            host.Step(62);
            // The 62 steps finished the fade to track 4 on source 1, so this second fade heads
            // back toward source 0, and the plain play below lands halfway through it.
            sm.CrossFadeBGM(5, 1f);
            host.Step(31);
            sm.PlayBGM(6);
            host.Step(2);
            Assert.Equal("bgm/06", Bgm(0).clip.name);
            Assert.Equal(1f, Bgm(0).volume);
            Assert.False(Bgm(1).isPlaying);
        }

        [Fact]
        public void ZeroLengthCrossFadeEndsAtFullVolume_AndSyncTimeKeepsThePosition()
        {
            var (host, sm) = Title();
            sm.PlayBGM(1);
            host.Step(62);
            float position = Bgm(0).time;
            // A zero-length fade must still end at volume 1. With the trailing flags set, the new
            // source starts within a tenth of a second of the old position.
            sm.CrossFadeBGM(2, 0f, true, true);
            host.Step(3);
            Assert.True(Bgm(1).isPlaying);
            Assert.Equal(1f, Bgm(1).volume);
            Assert.InRange(Bgm(1).time, position, position + 0.1f);
            Assert.False(Bgm(0).isPlaying);
        }

        [Fact]
        public void StopBgmStopsBothSources_PauseKeepsThePosition()
        {
            var (host, sm) = Title();
            sm.PlayBGM(1);
            host.Step(30);
            // The position is read after the pause and is unchanged 30 steps later. After the
            // resume, 30 steps add about half a second.
            sm.PauseBGM();
            float position = Bgm(0).time;
            host.Step(30);
            Assert.False(Bgm(0).isPlaying);
            Assert.Equal(position, Bgm(0).time);
            sm.UnPauseBGM();
            host.Step(30);
            Assert.True(Bgm(0).isPlaying);
            Assert.InRange(Bgm(0).time, position + 0.4f, position + 0.6f);

            sm.CrossFadeBGM(2, 2f);
            host.Step(30);
            // Stopping halfway through a two-second fade stops both sources and clears source 1's
            // clip. The 60 steps that follow show that the fade does not pick up again.
            sm.StopBGM();
            host.Step(60);
            Assert.False(Bgm(0).isPlaying);
            Assert.False(Bgm(1).isPlaying);
            Assert.Null(Bgm(1).clip);
        }

        [Fact]
        public void SfxWithPitchClampedLoopOnAChannel_StopAndRangeErrors()
        {
            var (host, sm) = Title();
            host.Step(2);
            // Pitch 5 is clamped to 3 and pitch 0 to 0.1. The one-shot pitch leaves the channel
            // source's own pitch at 1.
            sm.PlaySFXWithPitch(2, 10, 5f);
            sm.PlaySFXWithPitch(2, 11, 0f);
            host.Step(2);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/010" && o.pitch == 3f);
            Assert.Contains(OneShots(2), o => o.clip.name == "se/011" && System.Math.Abs(o.pitch - 0.1f) < 1e-6f);
            Assert.Equal(1f, Bgm(2).pitch);

            // The looping SFX sits on channel 10 and is still playing 120 steps later.
            sm.PlayLoopSFX(10, 20);
            host.Step(120);
            Assert.True(Bgm(10).isPlaying && Bgm(10).loop);
            Assert.Equal("se/020", Bgm(10).clip.name);
            // StopPlayerCombatSfx halts channel 10 at once, with no step in between.
            sm.StopPlayerCombatSfx();
            Assert.False(Bgm(10).isPlaying);

            sm.PlaySFX(2, 123);
            sm.PlaySFX(2, -1);
            host.Step(2);
            Assert.True(Logged("ERROR SFXClipID is out of range: 123"));
            Assert.True(Logged("ERROR SFXClipID is out of range: -1"));
        }

        [Fact]
        public void SfxCache_EvictsTheLeastRecentlyUsedUnpinnedClip()
        {
            var (host, sm) = Title();
            var catalog = AssetData.Load<AudioClipCatalog>("Audio/AudioClipCatalog");
            // With room for two and clip 1 pinned, loading 1, 2 and 3 evicts 2, the only unpinned
            // clip older than 3.
            var cache = new SfxAudioCache(2);
            // Wraps the cache routine so that it runs on the manager's coroutine runner. The
            // callback is ignored because results are read back with TryGetLoadedClip.
            IEnumerator Load(int id) { yield return cache.GetClipRoutine(id, catalog, _ => { }); }
            cache.SetPinned(1, true);
            foreach (int id in new[] { 1, 2, 3 })
            {
                sm.StartCoroutine(Load(id));
                host.Step(2);
            }
            Assert.True(cache.TryGetLoadedClip(1, out _));
            Assert.False(cache.TryGetLoadedClip(2, out _));
            Assert.True(cache.TryGetLoadedClip(3, out AudioClip clip));
            Assert.Equal("se/003", clip.name);

            // Unpinning 1 and then reading it makes it newer than 3, so loading 4 evicts 3 and
            // keeps 1.
            cache.SetPinned(1, false);
            host.Step();
            cache.TryGetLoadedClip(1, out _);
            sm.StartCoroutine(Load(4));
            host.Step(2);
            Assert.True(cache.TryGetLoadedClip(1, out _));
            Assert.False(cache.TryGetLoadedClip(3, out _));
        }

        [Fact]
        public void TimelineSignalsPlayTheKuramaBgmAndTheHandClap_OrLogWithoutSoundManager()
        {
            var (host, sm) = Title();
            var bridge = new GameObject("Timeline").AddComponent<TimelineSoundBridge>();
            bridge.PlayKuramaBossBGM();
            bridge.PlayHandClapSE();
            host.Step(2);
            Assert.Equal("bgm/12", Bgm(0).clip.name);
            Assert.Contains(OneShots((int)AudioChannel.SFX_ENEMY), o => o.clip.name == "se/068");

            // DestroyImmediate removes the manager within the same frame, so the bridge's next
            // call finds no instance and logs an error instead of playing.
            Object.DestroyImmediate(sm.gameObject);
            bridge.PlayHandClapSE();
            Assert.True(Logged("ERROR SoundManagerのインスタンスが見つかりません！SEを再生できませんでした。"));
        }
    }
}
