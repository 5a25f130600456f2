namespace DordaTra.LCC.Res
{
    /// <summary>
    /// Lowercase platform names, plus unknown as the zero default value.
    /// </summary>
    public enum EResPlatform
    {
        unknown,
        standalonewindows,  //window平台
        iOS,
        android,
        webgl,
    }
}
