/*
 * Resolves the build variant at startup by searching loaded objects for the active-config holder
 * and returning the variant it references. When nothing is referenced, it falls back to newly
 * built product defaults. The scene catalog keeps separate scene path lists for product, trial and
 * review builds. It hands out copies of those lists, merges them into one de-duplicated list, and
 * can refill them with fixed default scene paths.
 */
using UnityEngine;

/// <summary>
/// 起動時に参照するビルド種別設定のユーティリティ。
/// 現在値のアセットは <see cref="ActiveHolderAssetPath"/> に配置し、その中の参照を製品版・体験版・審査用アセットに差し替える。
/// </summary>
public static class BuildVariantConfigLoader
{
    /// <summary>適用中バリアント（製品版 / 体験版 / 審査用）を指す唯一の配置アセット</summary>
    public const string ActiveHolderAssetPath = "Assets/ScriptableObjects/BuildVariant/BuildVariantActiveConfig.asset";

    /// <summary>
    /// Returns the holder's referenced config. If the holder or its reference is missing, it logs a
    /// warning and returns a new product-default instance, creating another instance on every such
    /// call.
    /// </summary>
    public static BuildVariantConfig Load()
    {
        BuildVariantActiveConfig holder = LoadHolder();
        if (holder != null && holder.ActiveConfig != null)
        {
            return holder.ActiveConfig;
        }

        Debug.LogWarning("[BuildVariantConfigLoader] 適用中のビルド種別設定を取得できませんでした。最終手段として製品版デフォルトを生成します。");
        return BuildVariantConfig.CreateProductDefaults();
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns hidden and internal objects, so the loop prefers
    /// an instance whose hideFlags are exactly None or NotEditable. If none qualifies, the first
    /// object found is returned. Null comes back only when no holder is loaded in memory at all.
    /// </summary>
    public static BuildVariantActiveConfig LoadHolder()
    {
        var loaded = Resources.FindObjectsOfTypeAll<BuildVariantActiveConfig>();
        for (int i = 0; i < loaded.Length; i++)
        {
            BuildVariantActiveConfig candidate = loaded[i];
            if (candidate == null) continue;
            if (candidate.hideFlags == HideFlags.None || candidate.hideFlags == HideFlags.NotEditable)
            {
                return candidate;
            }
        }
        return loaded.Length > 0 ? loaded[0] : null;
    }
}

/// <summary>ビルド対象シーン一覧（製品版 / 体験版 / 審査用ごとの ScriptableObject）</summary>
[CreateAssetMenu(fileName = "BuildVariantSceneCatalog", menuName = "Chihime/ビルドシーンカタログ")]
public class BuildVariantSceneCatalog : ScriptableObject
{
    [Tooltip("製品版ビルドに含めるシーン（先頭は Splash 推奨）。Inspector では Scene 参照として表示されます。")]
    [SerializeField] private string[] productScenes = System.Array.Empty<string>();

    [Tooltip("体験版ビルドに含めるシーン（先頭は Splash 推奨）。Inspector では Scene 参照として表示されます。")]
    [SerializeField] private string[] trialScenes = System.Array.Empty<string>();

    [Tooltip("審査用ビルドに含めるシーン（先頭は Splash 推奨）。Inspector では Scene 参照として表示されます。")]
    [SerializeField] private string[] reviewScenes = System.Array.Empty<string>();

    private const string SplashScenePath = "Assets/Resources_moved/Scenes/Splash.unity";
    private const string TitleScenePath = "Assets/Resources_moved/Scenes/Title.unity";
    private const string SelectConvertScenePath = "Assets/Resources_moved/Scenes/SelectConvert.unity";
    private const string SelectConvertTrialScenePath = "Assets/Resources_moved/Scenes/SelectConvertTrial.unity";
    private const string IntroScenePath = "Assets/Resources_moved/Scenes/Intro.unity";
    private const string GameOverScenePath = "Assets/Resources_moved/Scenes/GameOver.unity";
    private const string Stage01ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage01.unity";
    private const string Stage02ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage02.unity";
    private const string Stage03ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage03.unity";
    private const string Stage04ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage04.unity";
    private const string Stage05ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage05.unity";
    private const string Stage06ScenePath = "Assets/Resources_moved/Scenes/Stage/Stage06.unity";
    private const string ClearEventScenePath = "Assets/Resources_moved/Scenes/ClearEventScene.unity";
    private const string EndingScenePath = "Assets/Resources_moved/Scenes/Ending.unity";
    private const string ConclusionScenePath = "Assets/Resources_moved/Scenes/Conclusion.unity";
    private const string TrialEndingScenePath = "Assets/Resources_moved/Scenes/TrialEnding.unity";
    private const string TestModeScenePath = "Assets/Resources_moved/Scenes/Stage/TestMode.unity";

    /// <summary>
    /// Any variant other than Trial or Review, Product included, yields the product list. The
    /// serialized array is never returned itself, so callers can change the result without altering
    /// the asset.
    /// </summary>
    public string[] GetScenePaths(BuildVariantType variantType)
    {
        switch (variantType)
        {
            case BuildVariantType.Trial:
                return ClonePaths(trialScenes);
            case BuildVariantType.Review:
                return ClonePaths(reviewScenes);
            default:
                return ClonePaths(productScenes);
        }
    }

    /// <summary>
    /// Keeps first-occurrence order across product, then trial, then review. For example, product
    /// {A, B} and trial {A, C} give {A, B, C}.
    /// </summary>
    public string[] GetAllUniqueScenePaths()
    {
        var result = new System.Collections.Generic.List<string>();
        AppendUnique(result, productScenes);
        AppendUnique(result, trialScenes);
        AppendUnique(result, reviewScenes);
        return result.ToArray();
    }

    /// <summary>
    /// Product and review each get their own clone of one list, so a later inspector edit to one
    /// leaves the other unchanged.
    /// </summary>
    public void ApplyProductAndReviewDefaults()
    {
        string[] primary =
        {
            SplashScenePath,
            TitleScenePath,
            SelectConvertScenePath,
            TestModeScenePath,
            IntroScenePath,
            Stage01ScenePath,
            Stage02ScenePath,
            Stage03ScenePath,
            Stage04ScenePath,
            Stage05ScenePath,
            Stage06ScenePath,
            GameOverScenePath,
            ClearEventScenePath,
            EndingScenePath,
            ConclusionScenePath
        };
        productScenes = (string[])primary.Clone();
        reviewScenes = (string[])primary.Clone();
    }

    /// <summary>
    /// The trial list uses the trial convert-select scene and includes only the first stage. It
    /// adds the trial ending, and it has no clear event, ending or conclusion scenes.
    /// </summary>
    public void ApplyTrialDefaults()
    {
        trialScenes = new[]
        {
            SplashScenePath,
            TitleScenePath,
            SelectConvertTrialScenePath,
            TestModeScenePath,
            IntroScenePath,
            Stage01ScenePath,
            TrialEndingScenePath,
            GameOverScenePath
        };
    }

    public static BuildVariantSceneCatalog CreateDefaults()
    {
        var catalog = ScriptableObject.CreateInstance<BuildVariantSceneCatalog>();
        catalog.ApplyProductAndReviewDefaults();
        catalog.ApplyTrialDefaults();
        return catalog;
    }

    /// <summary>
    /// Null or empty input yields the shared empty array rather than null, so callers never need a
    /// null check.
    /// </summary>
    private static string[] ClonePaths(string[] source)
    {
        if (source == null || source.Length == 0)
        {
            return System.Array.Empty<string>();
        }

        return (string[])source.Clone();
    }

    /// <summary>
    /// Skips null, blank and already present paths, so each path's first occurrence decides its
    /// position.
    /// </summary>
    private static void AppendUnique(System.Collections.Generic.List<string> destination, string[] source)
    {
        if (source == null)
        {
            return;
        }

        for (int i = 0; i < source.Length; i++)
        {
            string path = source[i];
            if (string.IsNullOrWhiteSpace(path) || destination.Contains(path))
            {
                continue;
            }

            destination.Add(path);
        }
    }
}
