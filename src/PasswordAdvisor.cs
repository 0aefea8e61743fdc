/*
 * Offers two static checks: a loose test of an email address's shape, and a password strength
 * rating that counts how many criteria are met.
 */
using System.Text.RegularExpressions;

public class PasswordAdvisor
{
    public static bool ValidEmail (string email)
    {
        if (email.Length < 1) return false;

        var lastChar = email[email.Length-1];
        if (lastChar == '.') return false;

        var atPos = email.LastIndexOf("@");
        if (atPos < 1) return false;

        var dotPos = email.LastIndexOf(".");
        // A dot must come after the last @, so "a.b@c" fails because its last dot lies before the
        // @.
        if (dotPos < 1 || dotPos < atPos) return false;

        return true;
    }

    /// <summary>
    /// Each met rule adds one: length of at least 8, length of at least 12, a digit, both cases, a
    /// listed symbol. "Abcdefgh1" scores 3. The count is cast straight to PasswordScore.
    /// </summary>
    public static PasswordScore CheckStrength (string password)
    {
        int score = 0;
        
        if (password.Length < 1)
        return PasswordScore.Blank;
        
        if (password.Length < 4)
        return PasswordScore.VeryWeak;
        
        if (password.Length >= 8)
        score++;
        
        if (password.Length >= 12)
        score++;
        
        if (Regex.Match(password, @"\d+", RegexOptions.ECMAScript).Success)
        score++;

        if (Regex.Match(password, @"[a-z]", RegexOptions.ECMAScript).Success &&
            Regex.Match(password, @"[A-Z]", RegexOptions.ECMAScript).Success)
        score++;

        if (Regex.Match(password, @"[!@#$%^&*?_~£()-]", RegexOptions.ECMAScript).Success)
        score++;

        return (PasswordScore) score;
    }
}
