/*
 * Links a check-library entry to a responsible department. Both keys are nullable, so a row may
 * lack either one. It forms the many side of T_BS_CHECK_MAIN.Nav_ListMainDep.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查库责任部门</summary>
    public class T_BS_CHECK_CONTENT_MAIN_DEPARTMENT : EntityBase
    {
        public Guid? MAIN_ID { get; set; }

        [ForeignKey(nameof(MAIN_ID))]
        public T_BS_CHECK_MAIN Nav_Main { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        /// <summary>责任对象（BSPLANCHECKOBJECTEnum，该枚举尚不存在）</summary>
        public BSPLANCHECKOBJECTEnum RESPONOBJECT { get; set; }
    }
}
