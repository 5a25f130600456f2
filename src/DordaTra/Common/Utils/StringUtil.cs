namespace DordaTra.Common.Utils
{
    /// <summary>
    /// Time labels built from a number of seconds.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Minutes and zero-padded seconds, e.g. 75 gives "1:15" and 5 gives "0:05".
        /// </summary>
        public static string ConvertSec2MS(int seconds)
        {
            seconds = System.Math.Max(0, seconds);
            return $"{seconds / 60}:{seconds % 60:00}";
        }

        /// <summary>
        /// Minutes and seconds with unit letters, e.g. 75 gives "1m15s" and 0 gives "0m0s".
        /// </summary>
        public static string ConvertSec2MAndS(int seconds)
        {
            seconds = System.Math.Max(0, seconds);
            return $"{seconds / 60}m{seconds % 60}s";
        }
    }
}
