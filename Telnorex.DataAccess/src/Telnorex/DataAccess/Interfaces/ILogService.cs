/*
 * Logging hook that DatabaseAccess resolves to record every exception it swallows.
 */
namespace Telnorex.DataAccess.Interfaces
{
    public interface ILogService
    {
        void WriteLog(string log);
    }
}
