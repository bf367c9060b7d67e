/*
 * Writes error entries through the injected ILogger, passing title and message as the named Title
 * and Message values of a structured log template.
 */
using Microsoft.Extensions.Logging;
using NORNEZA.Utility;

namespace NORNEZA.BaseData.Services.Sys
{
    /// <summary>
    /// 日志服务：写入程序的日志
    /// </summary>
    public class MesLogService : IMesLog
    {
        private readonly ILogger<MesLogService> logger;

        public MesLogService(ILogger<MesLogService> logger)
        {
            this.logger = logger;
        }

        public void Error(string title, string message)
        {
            logger.LogError("{Title} {Message}", title, message);
        }
    }
}
