/// <summary>
/// Display names shown in the small social panels.
/// </summary>
public static class NameFormatter
{
    /// <summary>
    /// Keeps the first name: "John Smith" gives "John"; a single name is kept whole.
    /// </summary>
    public static string SupressLastName(string name)
    {
        int space = name.IndexOf(' ');
        if (space < 0)
        {
            return name;
        }
        return name.Substring(0, space);
    }
}
