// The start: does the host's part and nothing more. Filled in by the start issue.
using UnityEngine;

namespace DordaTra.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Engine.RunFrames(1);
            return 0;
        }
    }
}
