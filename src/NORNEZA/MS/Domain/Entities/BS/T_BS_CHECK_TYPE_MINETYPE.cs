/*
 * Mine type allowed for a check type. It has a nullable CHECK_TYPE_ID back to T_BS_CHECK_TYPE and
 * a nullable key into the shared T_FM_ENUMS table for the value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查类型的生产单元</summary>
    public class T_BS_CHECK_TYPE_MINETYPE : EntityBase
    {
        public Guid? CHECK_TYPE_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_ID))]
        public T_BS_CHECK_TYPE Nav_CheckType { get; set; }

        /// <summary>生产单元（枚举）</summary>
        public Guid? MineType_ENUMS_ID { get; set; }

        [ForeignKey(nameof(MineType_ENUMS_ID))]
        public T_FM_ENUMS Nav_Enums { get; set; }
    }
}
