using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Password hashing for the server: the hash is stored, and each login sends it joined with the
/// session's nonce, so the value sent differs from session to session.
/// </summary>
public static class FeralUtils
{
    public static string PasswordHash(string password)
    {
        return Hex(password);
    }

    public static string NoncedPassword(string passwordHash, string nonce)
    {
        return Hex(passwordHash + nonce);
    }

    private static string Hex(string text)
    {
        return System.Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
