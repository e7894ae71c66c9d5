public enum eGameState
{
	Zako,		// ザコ敵
	Boss,		// ボス
	Event,		// ボス戦直前の会話など
	/// <summary>
	/// StateMax is the state count (3), not a playable state.
	/// </summary>
	StateMax
}
