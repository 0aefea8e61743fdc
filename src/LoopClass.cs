/// <summary>
/// Serializable pair of a loop flag and count, set by the constructor.
/// </summary>
[System.Serializable]
public class LoopClass
{
    public bool loop;
    public int loopCount;

    public LoopClass(bool loopBool, int loopNum)
    {
        loop = loopBool;
        loopCount = loopNum;
    }
}
