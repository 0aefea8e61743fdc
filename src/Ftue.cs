/// <summary>
/// Holds three public static integers (61, 7 and 3) that any code can read or overwrite.
/// </summary>
public struct FTUE {
    public static int loopId = 61;
    public static int line = 7;
    public static int position = 3;
}
