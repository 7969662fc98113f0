using Android.Util;
using Telnorex.DataAccess.Interfaces;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// Writes the app's log lines to the Android log under the tag "Telnorex"; they are mostly
    /// caught exceptions, so they go out at error level.
    /// </summary>
    public class LogService : ILogService
    {
        private const string Tag = "Telnorex";

        public void WriteLog(string log)
        {
            Log.Error(Tag, log);
        }
    }
}
