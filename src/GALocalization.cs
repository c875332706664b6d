/// <summary>
/// Texts in the player's language. The game holds no translation table, so each text stays as given.
/// </summary>
public static class GALocalization
{
    public static string Get(string text)
    {
        return text;
    }
}
