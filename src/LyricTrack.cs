/*
 * Timeline track that binds to a LyricDisplay and accepts only LyricClip clips. CreateTrackMixer
 * builds the mixer with one input per clip and copies the durations and ease into it, so inspector
 * edits reach playback only after the graph is rebuilt.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

// LyricDisplayをトラックのバインド対象(動作の対象・紐づけ)に設定
// TrackClipType: このトラック上で再生される設計図はLyricClipであることを指定可能
// TrackColor: ヒエラルキー上に表示されるトラックの色設定可能
[TrackColor(0.9f, 0.1f, 0.3f)]
[TrackBindingType(typeof(LyricDisplay))]
[TrackClipType(typeof(LyricClip))]
public class LyricTrack : TrackAsset
{
    /// <summary>
    /// Used both for the shrink before a lyric switch and for the shrink when the last clip ends.
    /// </summary>
    [Header("Animation Settings")]
    [SerializeField, Tooltip("歌詞が消えるときのアニメーション時間")]
    private float scaleDownDuration = 0.15f;

    [SerializeField, Tooltip("歌詞が現れるときのアニメーション時間")]
    private float scaleUpDuration = 0.3f;

    [SerializeField, Tooltip("歌詞が現れるときのアニメーションのイージング")]
    private Ease scaleUpEase = Ease.OutBack;

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go,
        int inputCount)
    {
        var playable = ScriptPlayable<LyricTrackMixerBehaviour>.Create(graph, inputCount);
        LyricTrackMixerBehaviour behaviour = playable.GetBehaviour();

        // 値を受け渡す
        behaviour.scaleDownDuration = scaleDownDuration;
        behaviour.scaleUpDuration = scaleUpDuration;
        behaviour.scaleUpEase = scaleUpEase;

        return playable;
    }
}
