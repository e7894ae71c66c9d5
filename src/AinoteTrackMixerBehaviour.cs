/*
 * Each frame, finds the first clip input with weight above zero and compares it with the one
 * remembered from the previous frame to detect clip starts and ends. A start cancels running
 * tweens and asks the display group to animate in when there was no previous clip, or to switch
 * when one clip directly followed another; an end blanks all bubble texts. OnGraphStop forgets the
 * remembered clip, so the next play begins with an animate-in.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

public class AinoteTrackMixerBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Compared by reference; a frame with no active clip resets it to null, so a clip that follows
    /// a gap animates in rather than switching.
    /// </summary>
    private AinotePlayableBehaviour m_LastActiveBehaviour;
    private readonly Vector3 kOriginalScale = Vector3.one;

    // 挙動制御のパラメータ
    public float scaleDownDuration;
    public float scaleUpDuration;
    public Ease scaleUpEase;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        AinoteDisplayGroup displayGroup = playerData as AinoteDisplayGroup;
        if (displayGroup == null) return;

        AinotePlayableBehaviour currentActiveBehaviour = null;
        string[] textsToDisplay = null;

        // このMixerに接続されている全てのClipから、影響力（Weight）があるもの
        // つまり、現在アクティブなものを1つ見つける
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            // Only the first input with weight counts, so while two clips overlap the one at the
            // lower input index wins.
            if (playable.GetInputWeight(i) > 0f)
            {
                currentActiveBehaviour = ((ScriptPlayable<AinotePlayableBehaviour>)playable.GetInput(i)).GetBehaviour();
                textsToDisplay = currentActiveBehaviour.ainoteTexts;
                break;
            }
        }

        bool justStarted = currentActiveBehaviour != null && m_LastActiveBehaviour != currentActiveBehaviour;
        bool justEnded = currentActiveBehaviour == null && m_LastActiveBehaviour != null;

        // 吹き出しの中身を「入れ替える」瞬間
        if (justStarted)
        {
            displayGroup.KillAllTweens();

            if (m_LastActiveBehaviour != null)
            {
                // 前のClipがあった = 連続したClipを再生中 = 切り替え
                displayGroup.AnimateSwitch(textsToDisplay, scaleDownDuration, scaleUpDuration, scaleUpEase);
            }
            else
            {
                // m_LastActiveBehaviourがnull = 最初のClipを再生中 = 登場
                displayGroup.AnimateIn(textsToDisplay, scaleUpDuration, scaleUpEase);
            }
        }
        // Timelineの終盤 = Clipがなくなった
        else if (justEnded)
        {
            // 消す直前にテキストを消しておく
            displayGroup.ChangeAinoteTexts(new string[4]);
        }

        m_LastActiveBehaviour = currentActiveBehaviour;
    }

    public override void OnGraphStop(Playable playable)
    {
        m_LastActiveBehaviour = null;
    }
}
