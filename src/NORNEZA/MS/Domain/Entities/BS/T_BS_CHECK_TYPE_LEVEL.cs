/*
 * Check level belonging to a check type. It has a nullable CHECK_TYPE_ID back to T_BS_CHECK_TYPE,
 * a code, and a nullable key into the shared T_FM_ENUMS table that holds the level value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查类型的检查层级</summary>
    public class T_BS_CHECK_TYPE_LEVEL : EntityBase
    {
        public Guid? CHECK_TYPE_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_ID))]
        public T_BS_CHECK_TYPE Nav_CheckType { get; set; }

        public string CODE { get; set; }

        /// <summary>检查层级（枚举）</summary>
        public Guid? CheckLevel_ENUMS_ID { get; set; }

        [ForeignKey(nameof(CheckLevel_ENUMS_ID))]
        public T_FM_ENUMS Nav_Enums { get; set; }
    }
}
