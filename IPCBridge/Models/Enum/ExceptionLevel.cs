/*
 * The implicit values are 0, 1 and 2; JSON log messages carry these numbers.
 */
namespace IPCBridge.Models.Enum
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum ExceptionLevel
    {
        Info,
        Warning,
        Error
    }
}
