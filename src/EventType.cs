public enum EventType
{
    BeforeBattle,   // 戦闘前
    AfterBattle,    // 戦闘後
    /// <summary>
    /// Max equals the member count (2); keep it last.
    /// </summary>
    Max
}
