/// <summary>
/// Splits a string at every occurrence of one character; empty pieces are kept.
/// </summary>
public static class StringExtension
{
    /// <summary>
    /// 按分隔符拆分
    /// </summary>
    public static string[] ToArray(this string target, char separator)
    {
        return target.Split(separator);
    }
}
