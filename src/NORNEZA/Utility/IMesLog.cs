/*
 * A single error-logging contract that takes a title and a message.
 */
namespace NORNEZA.Utility
{
    /// <summary>
    /// 日志
    /// </summary>
    public interface IMesLog
    {
        void Error(string title, string message);
    }
}
