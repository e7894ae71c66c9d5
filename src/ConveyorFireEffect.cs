/*
 * Moves an object at a set speed around a closed loop of four corners, tracking its place as a
 * distance along that loop. Initialize stores the corners, speed and start distance, works out the
 * segment lengths and places the object at once. Update then adds speed times frame time, wraps
 * the distance into the loop length and turns it back into a point by walking the segments.
 * StartMoving only changes the speed, so nothing moves before Initialize has succeeded.
 */
using UnityEngine;

public class ConveyorFireEffect : MonoBehaviour
{
    // コンベアの矩形経路
    private Vector3[] pathCorners;
    private float[] pathSegmentLengths;
    private float totalPathLength;

    // 移動速度は炎ごとに外部から設定
    private float conveyorSpeed;
    private float currentDistanceOnPath;

    // キャッシュ用
    private Transform myTransform;
    private bool isInitialized = false;

    /// <summary>
    /// 指定されたGameObjectがコンベア炎（またはその子）であるかを判定します。
    /// </summary>
    /// <param name="obj">判定したいオブジェクト（主にコライダーの持ち主）</param>
    /// <returns>コンベア炎であればtrue</returns>
    public static bool IsConveyorFireObject(GameObject obj)
    {
        if (obj == null) return false;
        // オブジェクト自身、またはその子オブジェクトが ConveyorFireEffect を持っているか確認
        return obj.GetComponentInChildren<ConveyorFireEffect>(true) != null;
    }
    void Awake()
    {
        myTransform = transform;
    }

    public void Initialize(Vector3[] corners, float speed, float startDistance)
    {
        // The segment arrays and loops are fixed at four, so any other count disables the
        // component and leaves it uninitialized.
        if (corners == null || corners.Length != 4)
        {
            Debug.LogError("経路の頂点は4つ必要です。", this);
            enabled = false;
            return;
        }

        this.pathCorners = corners;
        this.conveyorSpeed = speed;
        this.currentDistanceOnPath = startDistance;

        CalculatePathLengths();

        // 独自の計算ロジックで、現在の経路距離に対応する位置を即座に計算
        myTransform.position = GetPositionOnPath(currentDistanceOnPath);

        isInitialized = true;
    }

    public void StartMoving(float newSpeed)
    {
        this.conveyorSpeed = newSpeed;
    }

    void Update()
    {
        if (!isInitialized || conveyorSpeed == 0)
        {
            return;
        }

        currentDistanceOnPath += conveyorSpeed * Time.deltaTime;

        // If all corners coincide the total is zero and the modulo would give NaN, so wrapping is
        // skipped.
        if (totalPathLength > 0)
        {
            // % の結果が負にならないように補正
            currentDistanceOnPath = (currentDistanceOnPath % totalPathLength + totalPathLength) % totalPathLength;
        }

        myTransform.position = GetPositionOnPath(currentDistanceOnPath);
    }

    private void CalculatePathLengths()
    {
        pathSegmentLengths = new float[4];
        totalPathLength = 0f;
        for (int i = 0; i < 4; i++)
        {
            Vector3 start = pathCorners[i];
            // The modulo closes the loop, so the last segment runs from corner 3 back to corner 0.
            Vector3 end = pathCorners[(i + 1) % 4];
            float length = Vector3.Distance(start, end);
            pathSegmentLengths[i] = length;
            totalPathLength += length;
        }
    }

    private Vector3 GetPositionOnPath(float distance)
    {
        float remainingDistance = distance;

        for (int i = 0; i < 4; i++)
        {
            // For lengths 4, 2, 4, 2 and a distance of 5: the first segment is passed and 1
            // remains, so the point lands halfway along segment 1. An exact boundary lands at the
            // end of the earlier segment.
            if (remainingDistance <= pathSegmentLengths[i])
            {
                Vector3 start = pathCorners[i];
                Vector3 end = pathCorners[(i + 1) % 4];
                // A zero-length segment uses t = 0 so that nothing is divided by zero.
                float t = (pathSegmentLengths[i] > 0) ? (remainingDistance / pathSegmentLengths[i]) : 0;
                return Vector3.Lerp(start, end, t);
            }
            remainingDistance -= pathSegmentLengths[i];
        }

        // This is reached only when the distance exceeds the loop length, as with an unwrapped
        // start distance passed to Initialize.
        return pathCorners[0];
    }
}
