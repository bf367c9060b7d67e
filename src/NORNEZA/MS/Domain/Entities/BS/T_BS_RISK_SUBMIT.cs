/*
 * Hazard report header. It holds code and name, an optional source safe check, scope, check type
 * and level, times, status and type, and the reporting user and department. Attached files and
 * detail rows are child lists. CREATE_NAME and TaskID are NotMapped, so they never reach the
 * table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报</summary>
    public class T_BS_RISK_SUBMIT : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public Guid? CHECK_ID { get; set; }

        [ForeignKey(nameof(CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_Check { get; set; }

        /// <summary>
        /// Nullable here, unlike CHECKOBJECT on the check-library and check-contents tables.
        /// </summary>
        public BSMineTypeEnum? CHECKOBJECT { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_ID))]
        public T_BS_CHECK_TYPE Nav_CheckType { get; set; }

        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_LEVEL_ID))]
        public T_BS_CHECK_TYPE_LEVEL Nav_CheckTypeLevel { get; set; }

        public DateTime? CHECKTIME { get; set; }

        public DateTime? STARTTIME { get; set; }

        /// <summary>
        /// SUBMIT_STATUS is nullable while SUBMIT_TYPE is not, so an unset type reads as 0.
        /// </summary>
        public int? SUBMIT_STATUS { get; set; }

        public int SUBMIT_TYPE { get; set; }

        public bool ISORDEREND { get; set; }

        public Guid? USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        [InverseProperty(nameof(T_BS_RISK_SUBMIT_FILE.Nav_Submit))]
        public List<T_BS_RISK_SUBMIT_FILE> Nav_Files { get; set; }

        /// <summary>
        /// Inverse of T_BS_RISK_SUBMIT_CONTENT.Nav_Submit, whose RISK_SUBMIT_ID is nullable, so
        /// detail rows can exist without a header.
        /// </summary>
        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT.Nav_Submit))]
        public List<T_BS_RISK_SUBMIT_CONTENT> Nav_ListRiskSubmitContent { get; set; }

        /// <summary>创建人姓名（显示用）</summary>
        [NotMapped]
        public string CREATE_NAME { get; set; }

        /// <summary>待办任务ID（请求用）</summary>
        [NotMapped]
        public Guid TaskID { get; set; }
    }
}
