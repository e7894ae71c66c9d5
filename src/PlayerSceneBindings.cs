/*
 * Collects the scene objects the player code needs as Inspector references and exposes them
 * through read-only properties: playfield walls, GameManager, HUD parts, bomb and burst effects,
 * lighting and UI input. ValidateReferences reports unassigned references to the log, and
 * ResolveReference lets callers prefer a binding over a value found locally.
 */
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// プレイヤーがシーン上で参照する不変のアサイン集約。
/// </summary>
public class PlayerSceneBindings : MonoBehaviour
{
    /// <summary>
    /// Must match the test scene's name; while that scene is active, the GameManager reference is
    /// optional.
    /// </summary>
    private const string TestModeSceneName = "TestMode";

    /// <summary>
    /// The four walls mark the playfield edges used to limit movement, and ValidateReferences
    /// requires all four.
    /// </summary>
    [Header("プレイフィールド（移動制限壁）")]
    [SerializeField]
    private GameObject wallLeft;

    [SerializeField]
    private GameObject wallRight;

    [SerializeField]
    private GameObject wallTop;

    [SerializeField]
    private GameObject wallBottom;

    [Header("ゲーム進行")]
    [SerializeField]
    private GameManager gameManager;

    [Header("HUD（メイン Canvas 配下）")]
    [SerializeField]
    private GameObject speedLevelIconRoot;

    [SerializeField]
    private GameObject shotPowerIconRoot;

    [SerializeField]
    private GameObject heartRoot;

    [SerializeField]
    private GameObject faceObject;

    [SerializeField]
    private GameObject faceBand1;

    [SerializeField]
    private GameObject faceBand2;

    [SerializeField]
    private GameObject bombIconRoot;

    [SerializeField]
    private Slider konburstSlider;

    [SerializeField]
    private GameObject konburstLamp;

    [SerializeField]
    private GameObject konburstGaugeFill;

    [Header("ボム・魂バースト（シーンルート）")]
    [SerializeField]
    private GameObject bombFadeCanvas;

    [SerializeField]
    private GameObject mainCanvas;

    [SerializeField]
    private GameObject bombCollision;

    [SerializeField]
    private GameObject konBurstCollision;

    [SerializeField]
    private FadeIO fadeController;

    [SerializeField]
    private GameObject bombFadeObject;

    [SerializeField]
    private BombFade bombFade;

    [Header("環境・UI")]
    [SerializeField]
    private GameObject directionalLight;

    [SerializeField]
    private GameObject gameOverObject;

    [SerializeField]
    private InputSystemUIInputModule uiInputModule;

    /// <summary>
    /// These properties only return the serialized fields; nothing in this class assigns them at
    /// runtime.
    /// </summary>
    public GameObject WallLeft => wallLeft;

    public GameObject WallRight => wallRight;

    public GameObject WallTop => wallTop;

    public GameObject WallBottom => wallBottom;

    public GameManager GameManager => gameManager;

    public GameObject SpeedLevelIconRoot => speedLevelIconRoot;

    public GameObject ShotPowerIconRoot => shotPowerIconRoot;

    public GameObject HeartRoot => heartRoot;

    public GameObject FaceObject => faceObject;

    public GameObject FaceBand1 => faceBand1;

    public GameObject FaceBand2 => faceBand2;

    public GameObject BombIconRoot => bombIconRoot;

    public Slider KonburstSlider => konburstSlider;

    public GameObject KonburstLamp => konburstLamp;

    public GameObject KonburstGaugeFill => konburstGaugeFill;

    public GameObject BombFadeCanvas => bombFadeCanvas;

    public GameObject MainCanvas => mainCanvas;

    public GameObject BombCollision => bombCollision;

    public GameObject KonBurstCollision => konBurstCollision;

    public FadeIO FadeController => fadeController;

    public GameObject BombFadeObject => bombFadeObject;

    public BombFade BombFade => bombFade;

    public GameObject DirectionalLight => directionalLight;

    public GameObject GameOverObject => gameOverObject;

    public InputSystemUIInputModule UiInputModule => uiInputModule;

    /// <summary>
    /// PlayerRoot 経由の参照を優先し、未設定時は同一 GameObject から取得する。
    /// </summary>
    public static T ResolveReference<T>(T bindingValue, T localValue) where T : Object
    {
        // T is constrained to UnityEngine.Object, so != uses Unity's operator: a destroyed binding
        // counts as missing and localValue is returned, which may itself be null.
        return bindingValue != null ? bindingValue : localValue;
    }

    /// <summary>
    /// PlayerSceneBindings の未アサイン項目を確認する。
    /// </summary>
    public bool ValidateReferences()
    {
        // &= does not short-circuit, so every field is checked and every missing one logs, even
        // after the result has turned false.
        bool isValid = true;
        isValid &= LogIfMissing(wallLeft, nameof(wallLeft));
        isValid &= LogIfMissing(wallRight, nameof(wallRight));
        isValid &= LogIfMissing(wallTop, nameof(wallTop));
        isValid &= LogIfMissing(wallBottom, nameof(wallBottom));
        // The check keys on the active scene, so GameManager may be left empty only while TestMode
        // is active.
        if (SceneManager.GetActiveScene().name != TestModeSceneName)
        {
            isValid &= LogIfMissing(gameManager, nameof(gameManager));
        }

        // faceBand1, faceBand2, konburstLamp, konburstGaugeFill, fadeController, bombFadeObject,
        // bombFade and uiInputModule are not checked, so leaving them empty still passes
        // validation.
        isValid &= LogIfMissing(speedLevelIconRoot, nameof(speedLevelIconRoot));
        isValid &= LogIfMissing(shotPowerIconRoot, nameof(shotPowerIconRoot));
        isValid &= LogIfMissing(heartRoot, nameof(heartRoot));
        isValid &= LogIfMissing(faceObject, nameof(faceObject));
        isValid &= LogIfMissing(bombIconRoot, nameof(bombIconRoot));
        isValid &= LogIfMissing(konburstSlider, nameof(konburstSlider));
        isValid &= LogIfMissing(bombFadeCanvas, nameof(bombFadeCanvas));
        isValid &= LogIfMissing(mainCanvas, nameof(mainCanvas));
        isValid &= LogIfMissing(bombCollision, nameof(bombCollision));
        isValid &= LogIfMissing(konBurstCollision, nameof(konBurstCollision));
        isValid &= LogIfMissing(directionalLight, nameof(directionalLight));
        isValid &= LogIfMissing(gameOverObject, nameof(gameOverObject));
        // True only when every checked reference is set; missing ones produce warnings but nothing
        // throws.
        return isValid;
    }

    /// <summary>
    /// Returns true for a set reference; Unity's null comparison also treats destroyed objects as
    /// missing.
    /// </summary>
    private static bool LogIfMissing(Object reference, string fieldName)
    {
        if (reference != null)
        {
            return true;
        }

        Debug.LogWarning($"[PlayerSceneBindings] 未設定の参照: {fieldName}");
        return false;
    }
}
