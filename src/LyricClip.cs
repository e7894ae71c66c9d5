/*
 * Timeline clip asset holding one lyric string; CreatePlayable makes a LyricPlayableBehaviour for
 * the graph and copies the string into it for the track mixer to read.
 */
using UnityEngine;
using UnityEngine.Playables;

// インスペクターに表示されるパラメータを定義するクラス
public class LyricClip : PlayableAsset
{
    // Inspectorで渡す時の見やすさを考慮して、テキストエリアで表示できるようにアノテーション機能を付加する
    [TextArea(3, 10)] public string lyricText;

    // PlayableAssetが必須とするメソッド。実際の実行部分。
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<LyricPlayableBehaviour>.Create(graph);

        // PlayableBehaviourにデータを渡す
        var behaviour = playable.GetBehaviour();
        behaviour.lyricText = this.lyricText; // 設定した歌詞を渡す

        return playable;
    }
}
