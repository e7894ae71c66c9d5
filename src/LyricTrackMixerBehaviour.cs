/*
 * Each frame, finds the first lyric clip with weight and compares it with the clip from the
 * previous frame. When a clip starts, it kills tweens on the display's transform and runs a
 * sequence: a shrink only if a clip directly preceded it, then a lyric swap, then a pop back to
 * full scale. When clips run out, it shrinks the display and then clears the text. OnGraphStop
 * clears the remembered clip, so the next play starts without a shrink.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

public class LyricTrackMixerBehaviour : PlayableBehaviour
{
    // 前フレームのアクティブなClipを保持
    private LyricPlayableBehaviour m_LastActiveBehaviour;
    private readonly Vector3 kOriginalScale = Vector3.one;

    // LyricTrackから受け取る
    public float scaleDownDuration;
    public float scaleUpDuration;
    public Ease scaleUpEase;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        LyricDisplay lyricDisplay = playerData as LyricDisplay;
        if (lyricDisplay == null) return;

        LyricPlayableBehaviour currentActiveBehaviour = null;
        string currentLyric = "";

        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            if (playable.GetInputWeight(i) > 0f)
            {
                currentActiveBehaviour = ((ScriptPlayable<LyricPlayableBehaviour>)playable.GetInput(i)).GetBehaviour();
                currentLyric = currentActiveBehaviour.lyricText;
                break;
            }
        }

        // アクティブか変わったタイミングだけばアニメーション実行

        bool justStarted = currentActiveBehaviour != null && m_LastActiveBehaviour != currentActiveBehaviour;

        bool justEnded = currentActiveBehaviour == null && m_LastActiveBehaviour != null;

        // 実際に中身を入れ替えるタイミング
        if (justStarted)
        {
            // アニメーションが重ならないように、前のDOTweenアニメーションがあればそれを停止する
            lyricDisplay.transform.DOKill();

            // DOKill で止められるように、シーケンス自体にも Transform をターゲットとして設定する
            Sequence seq = DOTween.Sequence().SetTarget(lyricDisplay.transform);

            // Example with 0.15 s down and 0.3 s up: a switch changes the lyric at 0.15 s and
            // finishes at 0.45 s, while a first clip changes it at once and finishes at 0.3 s.
            if (m_LastActiveBehaviour != null)
            {
                // 前のClipが存在した場合だけ、ポコンと縮むアニメーションを入れる
                seq.Append(lyricDisplay.transform.DOScale(Vector3.zero, scaleDownDuration));
            }
            else
            {
                // 最初のClipは、アニメーションをスキップして即座にスケールを0にする
                lyricDisplay.transform.localScale = Vector3.zero;
            }

            // 縮み終わったら実行
            seq.AppendCallback(() =>
            {
                // Uses the lyric captured in this frame; if another clip starts before this
                // callback fires, DOKill drops it and the new sequence sets its own lyric.
                lyricDisplay.ChangeLyric(currentLyric); // 歌詞を切り替え
            });

            // Popで表示状態に戻す
            seq.Append(lyricDisplay.transform
                .DOScale(kOriginalScale, scaleUpDuration)
                .SetEase(scaleUpEase));
        }
        // タイムラインの終盤で、Clipがなくなった時
        else if (justEnded)
        {
            lyricDisplay.transform.DOKill();

            Sequence seq = DOTween.Sequence().SetTarget(lyricDisplay.transform);
            seq.Append(lyricDisplay.transform.DOScale(Vector3.zero, scaleDownDuration)); // Popゼロ

            // 歌詞を消す
            seq.AppendCallback(() =>
            {
                lyricDisplay.ChangeLyric("");
            });
        }


        m_LastActiveBehaviour = currentActiveBehaviour;
    }

    public override void OnGraphStop(Playable playable)
    {
        m_LastActiveBehaviour = null;
    }
}
