/*
 * Pairs a question level, stored as int, with the maximum number of days allowed.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患等级整改时限天数</summary>
    public class T_BS_RISK_LEVEL_DELAY_DAYS : EntityBase
    {
        public int QUESTION_LEVEL { get; set; }

        public int MAX_DELAY_DAYS { get; set; }
    }
}
