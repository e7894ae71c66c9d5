public enum ePowerupItems
{
	/// <summary>
	/// なし is 0, so a default value means the miss entry.
	/// </summary>
	なし,			// ハズレ
	ランダム,		// ショット & スピード
	ショット強化,	// ショットの攻撃強化
	スピード強化,	// 自機スピード (小)
	ハート,			// HPが1回復
	ボム
}
