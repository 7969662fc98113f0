// Stand-in for Android.Util (Mono.Android): the log (written to standard error as logcat lines) and the display metrics.
using System;

namespace Android.Util
{
    /// <summary>
    /// Logcat: each line goes to standard error as "level/tag: message".
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    /// <summary>
    /// Size and density of the screen in pixels.
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
