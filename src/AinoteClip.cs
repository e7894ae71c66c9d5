/*
 * Timeline clip asset that carries the bubble texts; when the graph is built, CreatePlayable makes
 * an AinotePlayableBehaviour and hands it this clip's array reference for the track mixer to read.
 */
using UnityEngine;
using UnityEngine.Playables;

// インスペクターに表示されるパラメータを定義するクラス
public class AinoteClip : PlayableAsset
{
    [Tooltip("4つの合いの手吹き出しに表示するテキスト。配列の各要素が、対応するインデックスの吹き出しに適用されます。")]
    public string[] ainoteTexts = new string[4]; // 表示テキストを表す配列

    // PlayableAssetが必須とするメソッド。実際の実行部分。
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<AinotePlayableBehaviour>.Create(graph);

        // PlayableBehaviourにデータを渡す
        var behaviour = playable.GetBehaviour();
        behaviour.ainoteTexts = this.ainoteTexts; // 設定したテキストを渡す

        return playable;
    }
}
