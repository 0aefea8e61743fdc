/// <summary>
/// Password strength from Blank up to VeryStrong; Blank is the zero default.
/// </summary>
public enum PasswordScore
{
    Blank,
    VeryWeak,
    Weak,
    Medium,
    Strong,
    VeryStrong
}
