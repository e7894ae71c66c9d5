/// <summary>
/// smallKon is 0 and largeKon is 1; Max (2) is the count.
/// </summary>
public enum KonItems : int
{
	/// <summary> 小 </summary>
	smallKon = 0,
	/// <summary> 大 </summary>
	largeKon = 1,
	/// <summary>ボリューム数</summary>
	Max
};
