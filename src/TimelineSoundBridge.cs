/*
 * Gives Timeline parameterless methods to call that forward to the SoundManager singleton: one
 * starts the boss BGM and one plays a hand-clap effect. If no SoundManager instance exists, each
 * logs an error and plays nothing.
 */
using UnityEngine;

public class TimelineSoundBridge : MonoBehaviour
{
    // Timelineから呼び出しするBGM再生メソッド
    public void PlayKuramaBossBGM()
    {
        if (SoundManager.Instance != null)
        {
            // SoundManagerのインスタンスを通してPlayBGMを呼び出し
            // BGM.Kurama_Boss_1は、SoundManagerに登録されたBGMのenum値
            SoundManager.Instance.PlayBGM(BGM.Kurama_Boss_1);
        }
        else
        {
            Debug.LogError("SoundManagerのインスタンスが見つかりません！BGMを再生できませんでした。");
        }
    }
    
    // Timelineから呼び出しする演出用のSEを再生
    public void PlayHandClapSE()
    {
        if (SoundManager.Instance != null)
        {
            // SFX.SE_Hand_Clapは、SoundManagerに登録されたSFXのenum値
            SoundManager.Instance.PlaySFX(SFX.SE_Hand_Clap, 68);
        }
        else
        {
            Debug.LogError("SoundManagerのインスタンスが見つかりません！SEを再生できませんでした。");
        }
    }
}
