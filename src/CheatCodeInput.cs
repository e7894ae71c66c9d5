/*
 * Tracks typed characters against a cheat code. Each keystroke is lowercased and appended, and the
 * buffer is then checked for ending with the code and for how much of the code's start it
 * currently ends with. A full match, or a buffer that reaches the code's length, clears the
 * buffer. The returned state carries the result plus the match length that callers use for sound
 * feedback.
 */
using System.Text;

/// <summary>
/// 隠しコマンド入力の結果を保持する。
/// 判定対象の文字列と SE の再生は呼び出し側の責務とし、ここでは入力検証の結果だけを持つ。
/// </summary>
public readonly struct CheatCodeInputState
{
    public CheatCodeInputResult Result { get; }

    /// <summary>
    /// コード先頭とバッファ末尾が一致している最長の文字数。
    /// </summary>
    public int MatchedPrefixLength { get; }

    public CheatCodeInputState(CheatCodeInputResult result, int matchedPrefixLength)
    {
        Result = result;
        MatchedPrefixLength = matchedPrefixLength;
    }
}

/// <summary>
/// 打鍵ベースの隠しコマンド入力バッファ。
/// 1文字入力ごとに<see cref="TryConsumeInput"/>を呼び出し、現在のバッファ末尾が対象の
/// コードと一致するかを判定する。バッファがコード長に達しても未一致ならすべて削除し、
/// 次の探索に影響しないようにする。
/// </summary>
public sealed class CheatCodeBuffer
{
    private readonly int maxLength;
    private readonly StringBuilder buffer = new StringBuilder();

    public CheatCodeBuffer(int maxCodeLength)
    {
        // A non-positive size becomes 1, so the buffer keeps at least the latest character.
        maxLength = maxCodeLength > 0 ? maxCodeLength : 1;
    }

    /// <summary>
    /// 入力を1文字取り込み、現在のバッファに<paramref name="code"/>が含まれるか判定する。
    /// 空のコードは入力を無視する。コードがバッファ末尾に揃った場合、もしくはバッファがコード長に
    /// 達して未一致だった場合にバッファを空にして次の探索を始める。
    /// </summary>
    /// <param name="input">入力文字（内部バッファは小文字で保持する）</param>
    /// <param name="code">判定対象のコード</param>
    /// <returns>入力結果（一致/進捗/失敗）と一致文字数</returns>
    public CheatCodeInputState TryConsumeInput(char input, string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return new CheatCodeInputState(CheatCodeInputResult.Ignored, 0);
        }

        // Only the buffer is lowercased, so a code containing uppercase letters cannot match.
        buffer.Append(char.ToLowerInvariant(input));
        if (buffer.Length > maxLength)
        {
            buffer.Remove(0, buffer.Length - maxLength);
        }

        // The prefix length is measured before either clear below, so a failed attempt still
        // reports how far it got.
        var matchedPrefixLength = CalculateMatchedPrefixLength(code);
        if (buffer.ToString().EndsWith(code))
        {
            buffer.Clear();
            return new CheatCodeInputState(CheatCodeInputResult.Matched, code.Length);
        }

        // Example with code "abc": typing x, a, b gives "xab". It does not end with the code but
        // has length 3, so the buffer clears and FailedAtLength is returned with 2 matched.
        if (buffer.Length >= code.Length)
        {
            buffer.Clear();
            return new CheatCodeInputState(CheatCodeInputResult.FailedAtLength, matchedPrefixLength);
        }

        return new CheatCodeInputState(CheatCodeInputResult.Progress, matchedPrefixLength);
    }

    /// <summary>
    /// 入力を取り込み、現在のバッファの末尾が<paramref name="code"/>と一致するか返す。
    /// 内部で <see cref="TryConsumeInput"/> を使用している。
    /// </summary>
    public bool TryConsumeMatch(char input, string code)
    {
        return TryConsumeInput(input, code).Result == CheatCodeInputResult.Matched;
    }

    /// <summary>
    /// コード先頭が現在のバッファ末尾の何文字分と一致しているか（最長一致）を返す。
    /// </summary>
    private int CalculateMatchedPrefixLength(string code)
    {
        // Tries the longest candidate first and stops at the first hit. For buffer "xab" and code
        // "abc", length 3 fails, then "ab" matches at length 2.
        var maxCandidateLength = buffer.Length < code.Length ? buffer.Length : code.Length;
        for (var length = maxCandidateLength; length > 0; length--)
        {
            var isMatch = true;
            var bufferStart = buffer.Length - length;
            for (var i = 0; i < length; i++)
            {
                if (buffer[bufferStart + i] != code[i])
                {
                    isMatch = false;
                    break;
                }
            }

            if (isMatch)
            {
                return length;
            }
        }
        return 0;
    }

    public void Clear()
    {
        buffer.Clear();
    }
}
