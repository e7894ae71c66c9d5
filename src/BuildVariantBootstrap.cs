/*
 * Before the first scene loads, this initializes GameFeatureGate with the active build variant.
 * Only after that, and only for the review variant, does it unlock memory content through
 * GameClearStatusManager.
 */
using UnityEngine;

/// <summary>起動時にビルド種別を CurrentConfig へ反映する</summary>
public static class BuildVariantBootstrap
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeOnLoad()
    {
        BuildVariantConfig config = BuildVariantConfigLoader.Load();
        GameFeatureGate.Initialize(config);

        if (config.VariantType == BuildVariantType.Review)
        {
            GameClearStatusManager.Instance.ApplyReviewBuildMemoryUnlock();
        }
    }
}
