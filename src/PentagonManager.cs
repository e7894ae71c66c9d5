/*
 * Draws a filled pentagon from five positions reported by id. SetVertex stores each one in local
 * space, and once five slots are filled the mesh is rebuilt and the renderer switched on.
 * HidePentagon clears the mesh, disables the renderer and empties all slots, and a new set of five
 * is counted only after that. The mesh is created in Awake and assigned to this object's
 * MeshFilter.
 */
using UnityEngine;

public class PentagonManager : MonoBehaviour
{
    private Mesh mesh;
    private Vector3[] vertices = new Vector3[5];
    private Vector3 centerPoint;
    private int vertexCount;                    // 存在する頂点のカウント
    private MeshRenderer meshRenderer;          // 五角形の描画を管理するためのレンダラー

    void Awake()
    {
        //Mesh初期化
        mesh = new Mesh();

        // MeshFileterのmeshにmeshを設定
        GetComponent<MeshFilter>().mesh = mesh;

        // Mesh rendererに描画するための参照を取得
        meshRenderer = GetComponent<MeshRenderer>();
    }

    // 頂点のセットと五角形表示
    public void SetVertex(int id, Vector3 worldPosition)
    {
        if (id < 0 || id >= 5)
        {
            Debug.LogError("Invalid vertex ID: " + id);
            return;
        }

        // Stored in this object's local space because the mesh vertices are local.
        Vector3 localPosition = transform.InverseTransformPoint(worldPosition);

        // 新しく頂点が追加されたらカウントを増やす
        if (vertices[id] == Vector3.zero)
        {
            // A slot counts as empty while it holds Vector3.zero, so reporting the same id again
            // replaces the point without raising the count.
            vertexCount++;
        }
        vertices[id] = localPosition;

        // 5つ目の頂点が入ったら、五角形を表示
        if (vertexCount == 5)
        {
            ShowPentagon();
        }
        
    }

    // 五角形の表示処理
    void ShowPentagon()
    {
        UpdateMesh();

        // プールが再利用されるからリセット
        vertexCount = 0;

        // メッシュに最初から設定しているマテリアルを使うため、Rendererをonにする
        if (meshRenderer != null && !meshRenderer.enabled)
        {
            meshRenderer.enabled = true;
        }
    }

    // 五角形の非表示
    public void HidePentagon()
    {
        // 「中身」はクリア
        if (mesh != null)
        {
            mesh.Clear();
        }

        // 「スイッチ」がオフ・
        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }

        // 配列も初期化
        vertices = new Vector3[5];
        vertexCount = 0;
    }

    // Meshの更新や描画処理
    void UpdateMesh()
    {
        // 既存の情報クリア
        mesh.Clear();

        // 中心位置を計算
        centerPoint = CalculateCentroid(vertices);

        // 頂点とトライアングルを自動計算
        Vector3[] allVertices = new Vector3[6];
        allVertices[0] = centerPoint;               // 中心の頂点
        for (var i = 0; i < 5; i++)
        {
            allVertices[i + 1] = vertices[i];       // 5つの頂点
        }
        int[] triangles = new int[5 * 3];
        for (var i = 0; i < 5; i++)
        {
            triangles[i * 3] = 0;                   // 中心の頂点
            // Fans five triangles from the centre: for i = 0 the triangle is (0, 2, 1), and for i
            // = 4 the modulo wraps to (0, 1, 5), closing the shape.
            triangles[i * 3 + 1] = (i + 1) % 5 + 1; // 次の点
            triangles[i * 3 + 2] = i + 1;           // 現在の点
        }

        // メッシュに頂点とトライアングルを渡す準備
        mesh.vertices = allVertices;
        mesh.triangles = triangles;

        // メッシュの更新
        mesh.RecalculateNormals();
    }

    // 重心計算
    Vector3 CalculateCentroid(Vector3[] points)
    {
        // 重心
        Vector3 centroid = Vector3.zero;

        // 座各頂点の位置をたす
        for (int i = 0; i < points.Length; i++)
        {
            centroid += points[i];
        }

        // Plain average of the points; for example, five points summing to (10, 5, 0) give a
        // centre of (2, 1, 0).
        return centroid / points.Length;
    }
}
