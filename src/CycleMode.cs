/// <summary>
/// How a sound with several files picks the next one: always the single file, a random one that
/// isn't the last one played, or each in turn.
/// </summary>
public enum CycleMode {
    single,
    randomNoRepeat,
    cycle
}
