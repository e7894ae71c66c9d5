/*
 * Per-clip runtime data: the text array the mixer reads while the clip has weight.
 */
using UnityEngine.Playables;

// Timelineの上での、実行時データを保持するクラス
public class AinotePlayableBehaviour : PlayableBehaviour
{
    public string[] ainoteTexts;
}
