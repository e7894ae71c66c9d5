/*
 * Holds per-variant distribution settings: the variant type, the last playable stage, the convert
 * shots players may pick, and the admin debug code entered on the splash screen. Static factories
 * build unsaved in-memory instances with each variant's defaults. BuildVariantActiveConfig is a
 * separate asset whose single reference names the variant currently applied, and that reference
 * can be reassigned at runtime.
 */
using UnityEngine;

/// <summary>
/// 製品版 / 体験版 / 審査用の配布バリアント設定。
/// </summary>
[CreateAssetMenu(fileName = "BuildVariantConfig", menuName = "Chihime/ビルド種別設定")]
public class BuildVariantConfig : ScriptableObject
{
    private const string DefaultAdminDebugCodeProduct = "topgapgg";
    private const string DefaultAdminDebugCodeReview = "admin";

    [SerializeField, CustomLabel("ビルド種別"), Tooltip("審査用を選ぶと、起動時にセーブデータに関係なく Gallery・Music・激辛を含む全要素が解放され、ギャラリー／激辛ボタンも表示されます。製品版はセーブデータに従い、体験版は Gallery／激辛を非表示にします。")]
    private BuildVariantType variantType;
    public BuildVariantType VariantType => variantType;

    [SerializeField, CustomLabel("プレイ可能な最終ステージ"), Tooltip("体験版では「1面」、製品版・審査用では「6面」にします。")]
    private PlayerInfoManager.StageInfo maxPlayableStage = PlayerInfoManager.StageInfo.Stage06;
    public PlayerInfoManager.StageInfo MaxPlayableStage => maxPlayableStage;

    [SerializeField, CustomLabel("選択可能な魂バート弾"), Tooltip("空のままなら全種類を選択できます。体験版ではドウジとツクモだけを登録します。")]
    private System.Collections.Generic.List<SHOT_TYPE> allowedConvertShots = new System.Collections.Generic.List<SHOT_TYPE>();

    [SerializeField, CustomLabel("Splash 管理コマンド"), Tooltip("Splash 画面で入力すると F12 デバッグメニューが使えるようになる文字列です。審査用は admin、それ以外は topgapgg が標準です。")]
    private string adminDebugCode = DefaultAdminDebugCodeProduct;
    public string AdminDebugCode => adminDebugCode;

    /// <summary>
    /// A null or empty list means no restriction, so the product and review defaults allow every
    /// shot. With the trial defaults, DOUJI returns true and any shot other than DOUJI or TSUKUMO
    /// returns false.
    /// </summary>
    public bool IsConvertShotAllowed(SHOT_TYPE shotType)
    {
        if (allowedConvertShots == null || allowedConvertShots.Count == 0)
        {
            return true;
        }

        return allowedConvertShots.Contains(shotType);
    }

    /// <summary>
    /// Creates a runtime instance rather than an asset; BuildVariantConfigLoader.Load uses it as
    /// its last fallback when no active reference is found.
    /// </summary>
    public static BuildVariantConfig CreateProductDefaults()
    {
        var config = ScriptableObject.CreateInstance<BuildVariantConfig>();
        config.variantType = BuildVariantType.Product;
        config.maxPlayableStage = PlayerInfoManager.StageInfo.Stage06;
        config.allowedConvertShots = new System.Collections.Generic.List<SHOT_TYPE>();
        config.adminDebugCode = DefaultAdminDebugCodeProduct;
        return config;
    }

    public static BuildVariantConfig CreateTrialDefaults()
    {
        var config = ScriptableObject.CreateInstance<BuildVariantConfig>();
        config.variantType = BuildVariantType.Trial;
        config.maxPlayableStage = PlayerInfoManager.StageInfo.Stage01;
        config.allowedConvertShots = new System.Collections.Generic.List<SHOT_TYPE>
        {
            SHOT_TYPE.DOUJI,
            SHOT_TYPE.TSUKUMO
        };
        config.adminDebugCode = DefaultAdminDebugCodeProduct;
        return config;
    }

    /// <summary>
    /// Identical to the product defaults except for the variant type and a different admin code
    /// constant.
    /// </summary>
    public static BuildVariantConfig CreateReviewDefaults()
    {
        var config = ScriptableObject.CreateInstance<BuildVariantConfig>();
        config.variantType = BuildVariantType.Review;
        config.maxPlayableStage = PlayerInfoManager.StageInfo.Stage06;
        config.allowedConvertShots = new System.Collections.Generic.List<SHOT_TYPE>();
        config.adminDebugCode = DefaultAdminDebugCodeReview;
        return config;
    }
}

/// <summary>適用中のビルド種別アセットへの参照（Play モードで差し替え可能）</summary>
[CreateAssetMenu(fileName = "BuildVariantActiveConfig", menuName = "Chihime/ビルド種別・適用中参照")]
public class BuildVariantActiveConfig : ScriptableObject
{
    [SerializeField, CustomLabel("適用中のビルド種別設定"), Tooltip("製品版・体験版・審査用のいずれかの BuildVariantConfig を割り当てます。")]
    private BuildVariantConfig activeConfig;

    public BuildVariantConfig ActiveConfig => activeConfig;

    /// <summary>
    /// Only swaps the reference and re-applies nothing itself; later calls to
    /// BuildVariantConfigLoader.Load return the new config.
    /// </summary>
    public void SetActiveConfig(BuildVariantConfig config)
    {
        activeConfig = config;
    }
}
