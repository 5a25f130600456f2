namespace DordaTra.LCC.Res
{
    /// <summary>
    /// 资源配置表
    /// </summary>
    public static class ResConf
    {
        /// <summary>
        /// 资源平台(android/ios/standalonewindows等)
        /// </summary>
        public static EResPlatform eResPlatform = EResPlatform.standalonewindows;
    }
}
