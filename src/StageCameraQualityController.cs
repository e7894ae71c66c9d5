/*
 * Switches three stage cameras, found by object name, between a lightweight profile in the Zako
 * game state and their recorded settings otherwise. On each load of a scene whose name starts with
 * Stage, it caches the cameras, records their enabled and post-processing flags, and reads game
 * state and pause from GameManager. Other scenes drop the references instead. Each later event (a
 * game-state change, a pause notice, a VFX override request or release) reapplies the profile to
 * the cameras that were found.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

/// <summary>
/// ステージ側のカメラプロファイルだけを制御する。
/// </summary>
public static class StageCameraQualityController
{
    private const string StageSceneNamePrefix = "Stage";
    private const string VfxCameraObjectName = "VFXCamera";
    private const string PauseCameraObjectName = "PauseCamera";
    private const string ConvertGaugeCameraObjectName = "ConvertGaugeCamera";

    private static Camera vfxCamera;
    private static Camera pauseCamera;
    private static Camera convertGaugeCamera;
    private static UniversalAdditionalCameraData vfxCameraData;
    private static UniversalAdditionalCameraData pauseCameraData;

    /// <summary>
    /// These defaults hold until a stage records real values, and they are overwritten only for
    /// cameras that are found, so a camera missing from a stage keeps the values from the previous
    /// one.
    /// </summary>
    private static bool savedVfxCameraEnabled = true;
    private static bool savedPauseCameraEnabled = true;
    private static bool savedConvertGaugeCameraEnabled = true;
    private static bool savedVfxPostProcessing = true;
    private static bool savedPausePostProcessing = true;

    private static bool isZakoLightweightProfile;
    private static bool isPaused;
    /// <summary>
    /// Counts outstanding RequestVfxCameraForGameplay calls. For example, two requests and one
    /// release leave it at 1, so the VFX camera stays on in the Zako profile.
    /// </summary>
    private static int vfxCameraGameplayOverrideRequestCount;

    /// <summary>
    /// 雑魚戦プロファイルで軽量化されているVFXカメラを、ボス戦の前兆演出用に一時復帰する。
    /// </summary>
    public static void RequestVfxCameraForGameplay()
    {
        vfxCameraGameplayOverrideRequestCount++;
        ApplyCurrentProfile();
    }

    public static void ReleaseVfxCameraForGameplay()
    {
        // Extra releases stop at zero instead of making the count negative.
        if (vfxCameraGameplayOverrideRequestCount > 0)
        {
            vfxCameraGameplayOverrideRequestCount--;
        }

        ApplyCurrentProfile();
    }

    public static void ResetVfxCameraGameplayOverride()
    {
        vfxCameraGameplayOverrideRequestCount = 0;
        ApplyCurrentProfile();
    }

    /// <summary>
    /// Runs before the first scene loads. Removing each handler before adding it means a second run
    /// never attaches the same handler twice.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;

        GameManager.GameStateChanged -= OnGameStateChanged;
        GameManager.GameStateChanged += OnGameStateChanged;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Leaving a stage also resets the override count, and with no cameras held
        // ApplyCurrentProfile does nothing until the next stage loads.
        if (!IsStageScene(scene.name))
        {
            ClearCameraReferences();
            return;
        }

        // The cameras must be cached first, because ApplyCurrentProfile returns early while none
        // are held.
        CacheStageCameras();
        RefreshProfileFromGameManager();
        ApplyCurrentProfile();
    }

    private static void OnGameStateChanged(int newState)
    {
        isZakoLightweightProfile = newState == (int)GameManager.GameState.Zako;
        ApplyCurrentProfile();
    }

    public static void NotifyPauseStateChanged(bool paused)
    {
        isPaused = paused;
        ApplyCurrentProfile();
    }

    private static void RefreshProfileFromGameManager()
    {
        // With no GameManager, the lightweight profile is assumed and pause is treated as off.
        if (GameManager.Instance == null)
        {
            isZakoLightweightProfile = true;
            isPaused = false;
            return;
        }

        isZakoLightweightProfile = GameManager.Instance.GetGameState() == (int)GameManager.GameState.Zako;
        isPaused = GameManager.Instance.GetPauseSwitch();
    }

    private static void CacheStageCameras()
    {
        // Clearing resets the override count as well, so requests made in a previous stage do not
        // carry over.
        ClearCameraReferences();

        vfxCamera = FindStageCamera(VfxCameraObjectName, out vfxCameraData);
        pauseCamera = FindStageCamera(PauseCameraObjectName, out pauseCameraData);
        convertGaugeCamera = FindStageCamera(ConvertGaugeCameraObjectName, out _);

        if (vfxCamera != null)
        {
            savedVfxCameraEnabled = vfxCamera.enabled;
            // Post-processing is recorded as on only when URP camera data exists and has it
            // enabled.
            savedVfxPostProcessing = vfxCameraData != null && vfxCameraData.renderPostProcessing;
        }

        if (pauseCamera != null)
        {
            savedPauseCameraEnabled = pauseCamera.enabled;
            savedPausePostProcessing = pauseCameraData != null && pauseCameraData.renderPostProcessing;
        }

        if (convertGaugeCamera != null)
        {
            savedConvertGaugeCameraEnabled = convertGaugeCamera.enabled;
        }
    }

    private static Camera FindStageCamera(string objectName, out UniversalAdditionalCameraData additionalData)
    {
        additionalData = null;
        GameObject cameraObject = GameObject.Find(objectName);
        if (cameraObject == null)
        {
            return null;
        }

        Camera camera = cameraObject.GetComponent<Camera>();
        if (camera != null)
        {
            additionalData = camera.GetUniversalAdditionalCameraData();
        }

        return camera;
    }

    private static void ApplyCurrentProfile()
    {
        // No stage camera was found, so there is nothing to change.
        if (vfxCamera == null && pauseCamera == null && convertGaugeCamera == null)
        {
            return;
        }

        if (isZakoLightweightProfile)
        {
            ApplyZakoLightweightProfile();
            return;
        }

        ApplyFullProfile();
    }

    private static void ApplyZakoLightweightProfile()
    {
        if (vfxCamera != null)
        {
            // 通常ステージでは軽量化を維持し、ボス前兆演出の間だけ一時復帰させる。
            bool overrideRequested = vfxCameraGameplayOverrideRequestCount > 0;
            // With a count of 0 the camera is disabled and its post-processing turned off. After
            // one request it is enabled and post-processing returns to its recorded value.
            vfxCamera.enabled = overrideRequested;
            SetPostProcessingEnabled(vfxCameraData, overrideRequested && savedVfxPostProcessing);
        }

        if (pauseCamera != null)
        {
            // ポーズ中だけ、雑魚戦向けの軽量化済み後処理を一時復元する。
            pauseCamera.enabled = isPaused;
            SetPostProcessingEnabled(pauseCameraData, isPaused && savedPausePostProcessing);
        }

        if (convertGaugeCamera != null)
        {
            // The convert-gauge camera is always off in this profile, whatever its recorded state.
            convertGaugeCamera.enabled = false;
        }
    }

    private static void ApplyFullProfile()
    {
        if (vfxCamera != null)
        {
            vfxCamera.enabled = savedVfxCameraEnabled;
            SetPostProcessingEnabled(vfxCameraData, savedVfxPostProcessing);
        }

        if (pauseCamera != null)
        {
            // While paused, the pause camera is enabled even if it was recorded as disabled.
            pauseCamera.enabled = isPaused || savedPauseCameraEnabled;
            SetPostProcessingEnabled(pauseCameraData, savedPausePostProcessing);
        }

        if (convertGaugeCamera != null)
        {
            convertGaugeCamera.enabled = savedConvertGaugeCameraEnabled;
        }
    }

    private static void SetPostProcessingEnabled(UniversalAdditionalCameraData cameraData, bool enabled)
    {
        if (cameraData != null)
        {
            cameraData.renderPostProcessing = enabled;
        }
    }

    private static bool IsStageScene(string sceneName)
    {
        // A case-sensitive prefix match, so any scene name beginning with Stage counts as a stage
        // scene.
        return !string.IsNullOrEmpty(sceneName) && sceneName.StartsWith(StageSceneNamePrefix);
    }

    private static void ClearCameraReferences()
    {
        vfxCameraGameplayOverrideRequestCount = 0;
        vfxCamera = null;
        pauseCamera = null;
        convertGaugeCamera = null;
        vfxCameraData = null;
        pauseCameraData = null;
    }
}
