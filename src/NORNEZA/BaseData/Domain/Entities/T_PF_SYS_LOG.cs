/*
 * One log row: type, user, time, title and data text.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>系统日志</summary>
    public class T_PF_SYS_LOG : EntityBase
    {
        public int LOG_TYPE { get; set; }

        public Guid USER_ID { get; set; }

        public DateTime LOG_TIME { get; set; }

        public string LOG_TITLE { get; set; }

        public string LOG_DATA { get; set; }
    }
}
