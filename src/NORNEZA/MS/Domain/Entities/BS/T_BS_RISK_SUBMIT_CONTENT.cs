/*
 * Hazard report detail row. It can hang off a report header, a notice and a notice person. It
 * records its source check detail, check-library entry and question, plus content, demand, proof,
 * level and area. User and department keys cover reporting, handling, actual handling and
 * checking. Dates, flags and approval ids follow its progress, and files and reasons are child
 * lists. The NotMapped request fields such as CHECK_TYPE_ID have no column in this table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细</summary>
    public class T_BS_RISK_SUBMIT_CONTENT : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public int ITEM { get; set; }

        /// <summary>
        /// PARENTID has no navigation, so a parent row is found by id only.
        /// </summary>
        public Guid? PARENTID { get; set; }

        public Guid? RISK_SUBMIT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_ID))]
        public T_BS_RISK_SUBMIT Nav_Submit { get; set; }

        public Guid? RISK_SUBMIT_NOTICE_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_NOTICE_ID))]
        public T_BS_RISK_SUBMIT_NOTICE Nav_SubmitNotice { get; set; }

        public Guid? RISK_SUBMIT_NOTICE_PERSON_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_NOTICE_PERSON_ID))]
        public T_BS_RISK_SUBMIT_NOTICE_PERSON Nav_SubmitNoticePerson { get; set; }

        /// <summary>
        /// SAFE_CHECK_ID has no navigation, unlike SAFE_CHECK_DETAIL_ID below.
        /// </summary>
        public Guid? SAFE_CHECK_ID { get; set; }

        public Guid? SAFE_CHECK_DETAIL_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_DETAIL_ID))]
        public T_BS_SAFE_CHECK_DETAIL Nav_SafeCheckDetail { get; set; }

        public Guid? CHECK_MAIN_ID { get; set; }

        [ForeignKey(nameof(CHECK_MAIN_ID))]
        public T_BS_CHECK_MAIN Nav_CheckMain { get; set; }

        /// <summary>
        /// These project, category and contents ids are stored as plain ids without navigations.
        /// </summary>
        public Guid? CHECK_PROJECT_ID { get; set; }

        public Guid? CHECK_PROJECT_PROJECT_CATEGORY_ID { get; set; }

        public Guid? CHECK_PROJECT_CATEGORY_ID { get; set; }

        public Guid? CHECK_CONTENTS_ID { get; set; }

        public string CHECKCONTENT { get; set; }

        public Guid? CHECK_QUESTION_ID { get; set; }

        [ForeignKey(nameof(CHECK_QUESTION_ID))]
        public T_BS_CHECK_QUESTION Nav_Question { get; set; }

        public string DESCREPTION { get; set; }

        public string DEMAND { get; set; }

        public string PROOF { get; set; }

        /// <summary>
        /// A nullable enum here, while T_BS_CHECK_MAIN and T_BS_CHECK_QUESTION store SERIOUS_RISK
        /// as int.
        /// </summary>
        public BSSeriousRiskEnum? SERIOUS_RISK { get; set; }

        /// <summary>
        /// Kept as int, the same type as T_BS_RISK_LEVEL_DELAY_DAYS.QUESTION_LEVEL, while
        /// T_BS_CHECK_QUESTION uses BSQuestionLevelEnum.
        /// </summary>
        public int QUESTION_LEVEL { get; set; }

        public Guid? RISK_AREA_ID { get; set; }

        [ForeignKey(nameof(RISK_AREA_ID))]
        public T_HM_RISK_AREA Nav_RiskArea { get; set; }

        public string ADDRESS { get; set; }

        public string REMARK { get; set; }

        public string DESCRIBE { get; set; }

        /// <summary>
        /// USER_ID, DEAL_USER_ID, ACTUAL_DEAL_USER_ID and CHECK_USER_ID each reference T_FM_USER
        /// through their own navigation. Loading one navigation does not load the others.
        /// </summary>
        public Guid? USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        public Guid? DEAL_USER_ID { get; set; }

        [ForeignKey(nameof(DEAL_USER_ID))]
        public T_FM_USER Nav_UserDeal { get; set; }

        public Guid? DEAL_DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEAL_DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_DepartmentDeal { get; set; }

        public Guid? ACTUAL_DEAL_USER_ID { get; set; }

        [ForeignKey(nameof(ACTUAL_DEAL_USER_ID))]
        public T_FM_USER Nav_UserActualDeal { get; set; }

        public Guid? CHECK_USER_ID { get; set; }

        [ForeignKey(nameof(CHECK_USER_ID))]
        public T_FM_USER Nav_UserCheck { get; set; }

        public string DEAL_USER_REFUSED_REASON { get; set; }

        public string CHECK_USER_REFUSED_REASON { get; set; }

        /// <summary>
        /// Both deadlines are nullable here, while T_BS_CHECK_QUESTION.LastDateSystem is a
        /// non-nullable unstored DateTime.
        /// </summary>
        public DateTime? LastDateSystem { get; set; }

        public DateTime? LastDateUser { get; set; }

        public DateTime? SUBMITFINISHTIME { get; set; }

        public DateTime? CHECKDATE { get; set; }

        public bool ISSUBMITFINISHINTTIME { get; set; }

        /// <summary>
        /// Nullable, so it has three states: unset, true and false.
        /// </summary>
        public bool? ISBACK { get; set; }

        public bool ISDEALUSERCHECK { get; set; }

        public bool ISCHECKERCHECK { get; set; }

        public int? RiskContentState { get; set; }

        /// <summary>
        /// APPROVE_ID has no navigation; only APPROVE_CHECKAUDIT_ID loads a T_PF_APPROVE row.
        /// </summary>
        public Guid? APPROVE_ID { get; set; }

        public Guid? APPROVE_CHECKAUDIT_ID { get; set; }

        [ForeignKey(nameof(APPROVE_CHECKAUDIT_ID))]
        public T_PF_APPROVE Nav_ApproveCheckAudit { get; set; }

        /// <summary>
        /// Inverse of Nav_SubmitContent on the file table.
        /// </summary>
        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT_FILE.Nav_SubmitContent))]
        public List<T_BS_RISK_SUBMIT_CONTENT_FILE> Nav_Files { get; set; }

        /// <summary>
        /// Inverse of Nav_RiskSubmitContent on the reason table.
        /// </summary>
        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT_REASON.Nav_RiskSubmitContent))]
        public List<T_BS_RISK_SUBMIT_CONTENT_REASON> Nav_ListRiskQuestionReason { get; set; }

        /// <summary>检查类型（请求用，写入上报主表）</summary>
        [NotMapped]
        public Guid? CHECK_TYPE_ID { get; set; }

        /// <summary>检查层级（请求用，写入上报主表）</summary>
        [NotMapped]
        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        /// <summary>检查范围（请求用，写入上报主表）</summary>
        [NotMapped]
        public BSMineTypeEnum? CHECKOBJECT { get; set; }

        /// <summary>上报状态（请求用，写入上报主表）</summary>
        [NotMapped]
        public int? SUBMIT_STATUS { get; set; }

        /// <summary>创建人姓名（显示用）</summary>
        [NotMapped]
        public string CREATE_NAME { get; set; }

        /// <summary>隐患等级（显示用）</summary>
        [NotMapped]
        public string QUESTION_LEVEL_SHOW { get; set; }

        /// <summary>待办任务ID（请求用）</summary>
        [NotMapped]
        public Guid TaskID { get; set; }
    }
}
