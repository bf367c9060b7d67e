/*
 * Stores an ISCHECK flag for a safety check with optional user and department ids, all held as
 * bare ids with no navigation.
 */
using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查确认记录</summary>
    public class T_BS_SAFE_CHECK_RECORD : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public bool ISCHECK { get; set; }
    }
}
