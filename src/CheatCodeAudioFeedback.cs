/*
 * Plays the cheat-code typing and error sounds through SoundManager and does nothing when no
 * SoundManager exists. The typing sound's pitch rises with the number of leading code characters
 * matched.
 */
using UnityEngine;

/// <summary>
/// 隠しコマンド入力時の SE を一元管理するためのヘルパ。
/// </summary>
public static class CheatCodeAudioFeedback
{
    // 音程は「コードの先頭からどれだけ一致しているか（matchedPrefixLength）」でのみ決める。
    // ユーザーが1文字ずつ打てばコードの先頭から順に一致していくため、
    // 一致した文字数に比例して音程が上がる。
    // 一致が1文字増えるごとに半音ずつ上げ、最大7半音で飽和させる。
    private const int MaxPitchSemitone = 7;
    /// <summary>
    /// The float divisor keeps semitone / 12 from being integer division, which would truncate
    /// every exponent to 0.
    /// </summary>
    private const float SemitoneDivisor = 12f;
    private const float DefaultPitch = 1f;

    /// <summary>
    /// 入力した文字が正解した際の SE（文字数に応じて音程を変えて再生）。
    /// </summary>
    /// <param name="matchedPrefixLength">内部バッファに積まれた入力文字列が、
    /// 判定対象のコード先頭から何文字分一致しているか。</param>
    public static void PlayTyping(int matchedPrefixLength)
    {
        if (SoundManager.Instance == null)
        {
            return;
        }

        var pitch = CalculatePitchByPrefixLength(matchedPrefixLength);
        SoundManager.Instance.PlaySFXWithPitch(2, 120, pitch);
    }

    /// <summary>
    /// 入力した文字が誤りだった際の SE。
    /// </summary>
    public static void PlayWrong()
    {
        if (SoundManager.Instance == null)
        {
            return;
        }
        SoundManager.Instance.PlaySFX(2, 121);
    }

    /// <summary>
    /// コード先頭からの一致長に応じた音程を算出する（一致が増えるほど半音上がる）。
    /// </summary>
    private static float CalculatePitchByPrefixLength(int matchedPrefixLength)
    {
        // 1文字一致（＝コード先頭の文字を打った直後）は基準ピッチ、以降は文字数に応じて上がる
        if (matchedPrefixLength <= 1)
        {
            return DefaultPitch;
        }

        var semitone = Mathf.Clamp(matchedPrefixLength - 1, 0, MaxPitchSemitone);
        // Equal-tempered step: 3 matched characters give 2 semitones, so 2^(2/12) ≈ 1.12. Eight or
        // more saturate at 2^(7/12) ≈ 1.50.
        return Mathf.Pow(2f, semitone / SemitoneDivisor);
    }
}
