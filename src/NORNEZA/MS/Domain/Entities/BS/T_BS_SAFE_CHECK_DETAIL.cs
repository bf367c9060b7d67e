/*
 * Holds one line of a safety check: the parent and row number, the main item, area, project,
 * category and question it covers, content and proof, result, level and reject state. Checkers,
 * questions, reasons, laws and files are child rows paired by InverseProperty. The NotMapped
 * members exist only in memory.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查明细</summary>
    public class T_BS_SAFE_CHECK_DETAIL : EntityBase
    {
        /// <summary>
        /// Non-nullable, so every detail belongs to a check, while the links below are optional.
        /// </summary>
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public int ROW_NO { get; set; }

        public Guid? CHECK_MAIN_ID { get; set; }

        [ForeignKey(nameof(CHECK_MAIN_ID))]
        public T_BS_CHECK_MAIN Nav_CheckMain { get; set; }

        public Guid? RISK_AREA_ID { get; set; }

        [ForeignKey(nameof(RISK_AREA_ID))]
        public T_HM_RISK_AREA Nav_CheckArea { get; set; }

        public Guid? CHECK_PROJECT_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_ID))]
        public T_BS_CHECK_PROJECT Nav_CheckProject { get; set; }

        public Guid? CHECK_PROJECT_CATEGORY_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_CATEGORY_ID))]
        public T_BS_CHECK_PROJECT_CATEGORY Nav_CheckProjectCategory { get; set; }

        public Guid? CHECK_PROJECT_PROJECT_CATEGORY_ID { get; set; }

        [ForeignKey(nameof(CHECK_PROJECT_PROJECT_CATEGORY_ID))]
        public T_BS_CHECK_PROJECT_PROJECT_CATEGORY Nav_CheckProjectProjectCategory { get; set; }

        public Guid? CHECK_QUESTION_ID { get; set; }

        [ForeignKey(nameof(CHECK_QUESTION_ID))]
        public T_BS_CHECK_QUESTION Nav_CheckQuestion { get; set; }

        /// <summary>
        /// Unlike the other ids in this group, CHECK_CONTENTS_ID has no navigation.
        /// </summary>
        public Guid? CHECK_CONTENTS_ID { get; set; }

        public string CHECKCONTENT { get; set; }

        public string CHECKPROOF { get; set; }

        [NotMapped]
        public string DESCREPTION { get; set; }

        [NotMapped]
        public string DEMAND { get; set; }

        /// <summary>
        /// CHECKTYPE is a required int, while CHECKRESULT and QUESTION_LEVEL are nullable, so an
        /// unset result or level reads as null. Each of the nullable two has an unsaved description
        /// string beside it.
        /// </summary>
        public int CHECKTYPE { get; set; }

        public int? CHECKRESULT { get; set; }

        [NotMapped]
        public string CHECKRESULT_DESCRIPTION { get; set; }

        public int? QUESTION_LEVEL { get; set; }

        [NotMapped]
        public string QUESTION_LEVEL_DESCRIPTION { get; set; }

        /// <summary>
        /// Nullable enum, so a detail may carry no SERIOUS_RISK value at all.
        /// </summary>
        public BSSeriousRiskEnum? SERIOUS_RISK { get; set; }

        public bool ISMAINCHANGE { get; set; }

        [NotMapped]
        public bool ISAUTOLOAD { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public string ADDRESS { get; set; }

        public string REMARK { get; set; }

        public string REMARK_RESULT { get; set; }

        /// <summary>
        /// IS_REJECTING and USERID_REJECT are stored on the detail itself, while the return record
        /// comes through the NotMapped Nav_Reject.
        /// </summary>
        public bool IS_REJECTING { get; set; }

        public Guid? USERID_REJECT { get; set; }

        [NotMapped]
        public Guid TaskID { get; set; }

        /// <summary>
        /// Not a relationship, since the return record keeps only raw check and detail ids; it must
        /// be loaded and attached separately.
        /// </summary>
        [NotMapped]
        public T_BS_SAFE_CHECK_DETAIL_REJECT Nav_Reject { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_USER.Nav_SafeCheckDetail))]
        public ICollection<T_BS_SAFE_CHECK_DETAIL_USER> Nav_ListCheckDetailUser { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_QUESTION.Nav_SafeCheckDetail))]
        public List<T_BS_SAFE_CHECK_DETAIL_QUESTION> Nav_ListCheckDetailQuestion { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_REASON.Nav_CheckDetail))]
        public ICollection<T_BS_SAFE_CHECK_DETAIL_REASON> Nav_ListCheckDetailReason { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_LAW.Nav_CheckDetail))]
        public ICollection<T_BS_SAFE_CHECK_DETAIL_LAW> Nav_ListLaw { get; set; }

        [InverseProperty(nameof(T_BS_SAFE_CHECK_DETAIL_FILE.Nav_SafeCheckDetail))]
        public ICollection<T_BS_SAFE_CHECK_DETAIL_FILE> Nav_Files { get; set; }
    }
}
