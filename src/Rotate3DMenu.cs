/*
 * Spins a menu about its local X axis, one fixed angle per slot, easing toward a target angle at a
 * capped speed each frame. Callers move the target either by one slot with TurnMenu or to an
 * absolute slot with SetSlotIndex, and IsRotating reports whether the spin has finished.
 */
using UnityEngine;

public class Rotate3DMenu : MonoBehaviour
{

    // 1秒あたりの回転角度
    [Tooltip("1秒あたりの回転角度")]
    [SerializeField] private float rotationSpeed = 1200f;

    // 魂バート弾1枠あたりの回転角度
    [Tooltip("魂バート弾1枠あたりの回転角度")]
    [SerializeField] private float degreesPerSlot = 60f;

    // 初期の向き
    private float initialAngle;

    // 初期の回転（親の中での向き。X 軸回りの回転はこれに重ねる）
    private Quaternion initialRotation;

    // 現在の向き
    private float currentAngle;

    // 目標の向き
    private float targetAngle;

    // インスタンス
    public static Rotate3DMenu Instance { get; private set; }

    // インスタンスの厳密化
    private void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    // 角度を初期化
    private void Start() {
        
        // Only differences from initialAngle are applied, so the starting offset is zero whatever
        // this world-space X value is.
        initialAngle = transform.eulerAngles.x;
        initialRotation = transform.localRotation;
        currentAngle = initialAngle;
        targetAngle = initialAngle;
    
    }
    // 現在の角度を更新
    private void Update() {

        // The step is capped at rotationSpeed * deltaTime degrees; at 1200 deg/s one 60-degree
        // slot takes about 0.05 s.
        currentAngle = Mathf.MoveTowardsAngle(
               currentAngle,
               targetAngle,
               rotationSpeed * Time.deltaTime
        );

        // The X-axis offset is applied on top of the stored local rotation, so the other axes keep
        // their starting orientation.
        transform.localRotation = initialRotation * Quaternion.AngleAxis(
              currentAngle - initialAngle,
              Vector3.right
        );
    }
    // 魂バート弾選択画面の目標角度等の設定
    public void TurnMenu(bool clockwise) {
        // Steps are added onto the current target, so several quick presses add up, e.g. two
        // clockwise presses give initialAngle - 120.
        targetAngle += clockwise
            ? -degreesPerSlot
            : degreesPerSlot;
    }

    public void SetSlotIndex(int slotIndex) {

        // Negative indexes leave the target unchanged.
        if(slotIndex < 0) {
            return;
        }

        // Absolute position: slot 2 with 60 degrees per slot gives initialAngle - 120.
        targetAngle = initialAngle 
                    - slotIndex * degreesPerSlot;

    }
    // 回転中か判定
    public bool IsRotating() {

        // This exact comparison works because MoveTowardsAngle returns the target itself once it
        // is within one step.
        return currentAngle != targetAngle;

    }

}
