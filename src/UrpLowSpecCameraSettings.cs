/*
 * Turns off URP depth and color texture requests on every camera, inactive ones included, while
 * the low-spec profile is active, and restores each camera's first-recorded values otherwise. It
 * reapplies after every scene load and whenever LowSpecQualityBootstrap reports a profile change,
 * so cameras from newly loaded scenes are covered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

/// <summary>
/// 低スペックプロファイル時に、シーン上の全カメラの URP 深度 / カラーテクスチャ要求を切り、
/// 通常時は元の設定へ戻す。
/// </summary>
public static class UrpLowSpecCameraSettings
{
    private sealed class SavedCameraState
    {
        public bool RequiresDepthTexture;
        public bool RequiresColorTexture;
    }

    /// <summary>
    /// Keyed by camera instance ID and filled only the first time a camera is seen. Entries are
    /// never removed, so a restore always uses the earliest values recorded for that camera.
    /// </summary>
    private static readonly Dictionary<int, SavedCameraState> savedStatesByCameraId = new();
    private static bool isApplied;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;

        LowSpecQualityBootstrap.LowSpecProfileChanged -= OnLowSpecProfileChanged;
        LowSpecQualityBootstrap.LowSpecProfileChanged += OnLowSpecProfileChanged;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Apply(LowSpecQualityBootstrap.IsLowSpecProfileActive);
    }

    private static void OnLowSpecProfileChanged(bool useLowSpecProfile)
    {
        Apply(useLowSpecProfile);
    }

    public static void Apply(bool useLowSpecProfile)
    {
        // The true argument includes inactive cameras, so disabled cameras are recorded and
        // switched as well.
        Camera[] cameras = Object.FindObjectsOfType<Camera>(true);
        foreach (Camera cameraCandidate in cameras)
        {
            if (cameraCandidate == null)
            {
                continue;
            }

            UniversalAdditionalCameraData cameraData = cameraCandidate.GetUniversalAdditionalCameraData();
            if (cameraData == null)
            {
                continue;
            }

            int cameraId = cameraCandidate.GetInstanceID();
            // Values are recorded before the override below, so a camera first met while low-spec
            // is active still keeps its own flags for a later restore.
            if (!savedStatesByCameraId.TryGetValue(cameraId, out SavedCameraState savedState))
            {
                savedState = new SavedCameraState
                {
                    RequiresDepthTexture = cameraData.requiresDepthTexture,
                    RequiresColorTexture = cameraData.requiresColorTexture
                };
                savedStatesByCameraId[cameraId] = savedState;
            }

            if (useLowSpecProfile)
            {
                cameraData.requiresDepthTexture = false;
                cameraData.requiresColorTexture = false;
            }
            else
            {
                cameraData.requiresDepthTexture = savedState.RequiresDepthTexture;
                cameraData.requiresColorTexture = savedState.RequiresColorTexture;
            }
        }

        // This flag follows the last requested profile, even when no camera had URP data.
        isApplied = useLowSpecProfile;
    }

    public static bool IsApplied()
    {
        return isApplied;
    }
}
