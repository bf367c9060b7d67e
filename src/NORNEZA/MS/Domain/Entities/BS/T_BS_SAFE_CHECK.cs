/*
 * Heads a safety check: type and type level, check and limit times, creation type, several status
 * fields, the department and planning user, a CheckUsers string, and two optional approvals.
 * Detail, area, project, project category, signature and file rows each point back through
 * Nav_SafeCheck, and InverseProperty pairs them with the collections here.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查</summary>
    public class T_BS_SAFE_CHECK : EntityBase
    {
        public string NAME { get; set; }

        public string CODE { get; set; }

        public int? CHECKOBJECT { get; set; }

        /// <summary>
        /// Not stored; this is display text for the nullable CHECKOBJECT.
        /// </summary>
        [NotMapped]
        public string CHECKOBJECT_DESCRIPTION { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_ID))]
        public T_BS_CHECK_TYPE Nav_CheckType { get; set; }

        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_LEVEL_ID))]
        public T_BS_CHECK_TYPE_LEVEL Nav_CheckTypeLevel { get; set; }

        public DateTime? CHECKTIME { get; set; }

        public DateTime? LIMITDATETIME { get; set; }

        public CREACTTYPEEnum CREACTTYPE { get; set; }

        /// <summary>
        /// STATUSPLAN, RISKSTATE and ENABLE_STATUS are plain ints, so any integer can be stored.
        /// Only CREACTTYPE and STATECHECK are typed enums.
        /// </summary>
        public int STATUSPLAN { get; set; }

        public STATECHECK STATECHECK { get; set; }

        public int RISKSTATE { get; set; }

        public int ENABLE_STATUS { get; set; }

        public bool IS_AUDITED { get; set; }

        public Guid? DEPARTMENTID { get; set; }

        [ForeignKey(nameof(DEPARTMENTID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        public Guid? USERID_DOPLAN { get; set; }

        /// <summary>
        /// USERID_DOPLAN backs Nav_User, so the navigation name does not follow the key name.
        /// </summary>
        [ForeignKey(nameof(USERID_DOPLAN))]
        public T_FM_USER Nav_User { get; set; }

        /// <summary>
        /// A single string rather than a link to user rows; per-detail checkers live in
        /// T_BS_SAFE_CHECK_DETAIL_USER.
        /// </summary>
        public string CheckUsers { get; set; }

        public Guid? APPROVE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ID))]
        public T_PF_APPROVE Nav_Approve { get; set; }

        /// <summary>
        /// APPROVE_ID and APPROVE_CHECKAUDIT_ID both target T_PF_APPROVE, so each navigation needs
        /// its own ForeignKey attribute to tell them apart.
        /// </summary>
        public Guid? APPROVE_CHECKAUDIT_ID { get; set; }

        [ForeignKey(nameof(APPROVE_CHECKAUDIT_ID))]
        public T_PF_APPROVE Nav_ApproveCheckAudit { get; set; }

        [NotMapped]
        public Guid TaskID { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL.Nav_SafeCheck))]
        public List<T_BS_SAFE_CHECK_DETAIL> Nav_ListSafeCheckDetail { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_RISK_AREA.Nav_SafeCheck))]
        public ICollection<T_BS_SAFE_CHECK_RISK_AREA> Nav_ListCheckRiskArea { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_PROJECT.Nav_SafeCheck))]
        public ICollection<T_BS_SAFE_CHECK_PROJECT> Nav_ListCheckProject { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_PROJECT_CATEGORY.Nav_SafeCheck))]
        public ICollection<T_BS_SAFE_CHECK_PROJECT_CATEGORY> Nav_ListCheckProjectCategory { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_USERSIGN.Nav_SafeCheck))]
        public ICollection<T_BS_SAFE_CHECK_USERSIGN> Nav_ListCheckUserSign { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_FILE.Nav_SafeCheck))]
        public ICollection<T_BS_SAFE_CHECK_FILE> Nav_Files { get; set; }
    }
}
