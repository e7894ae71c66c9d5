namespace AIE2D
{
    /// <summary>
    /// エフェクトのマテリアルの種類
    /// </summary>
    public enum MaterialType
    {
        /// <summary>
        /// Members take implicit values 0, 1, 2; reordering changes each value.
        /// </summary>
        SameTarget,  // 個別のターゲットで共有（インスタンシング可能）
        Collective,   // すべて共通
        Individual,  // 個別のターゲット毎に個別（インスタンシング不可）
    }
}
