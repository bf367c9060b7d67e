/*
 * Check-library entry tying one check content and proof to an area, check type and level, project,
 * category and question. Those links are optional, through nullable foreign keys. Laws and
 * responsible departments are child collections. The three enum-like columns are stored as int,
 * and the NotMapped description fields carry text filled outside the table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查库</summary>
    public class T_BS_CHECK_MAIN : EntityBase
    {
        /// <summary>检查范围（BSMineTypeEnum）</summary>
        public int CHECKOBJECT { get; set; }

        /// <summary>
        /// Each foreign key here is nullable, so any of these navigations can be empty for a given
        /// entry.
        /// </summary>
        public Guid? RISK_AREA_ID { get; set; }

        [ForeignKey(nameof(RISK_AREA_ID))]
        public T_HM_RISK_AREA Nav_RiskArea { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_ID))]
        public T_BS_CHECK_TYPE Nav_CheckType { get; set; }

        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        [ForeignKey(nameof(CHECK_TYPE_LEVEL_ID))]
        public T_BS_CHECK_TYPE_LEVEL Nav_CheckTypeLevel { get; set; }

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
        /// Unlike the keys above, this one has no navigation property, so the contents row is
        /// reached by id only.
        /// </summary>
        public Guid? CHECK_CONTENTS_ID { get; set; }

        public string CHECKCONTENT { get; set; }

        /// <summary>检查依据</summary>
        public string CHECKPROOF { get; set; }

        /// <summary>问题等级（BSQuestionLevelEnum）</summary>
        public int QUESTION_LEVEL { get; set; }

        /// <summary>重大隐患类别（BSSeriousRiskEnum）</summary>
        public int SERIOUS_RISK { get; set; }

        public int ENABLE_STATUS { get; set; }

        public int NUM { get; set; }

        public bool ISRISK { get; set; }

        /// <summary>
        /// Inverse of T_BS_CHECK_CONTENT_MAIN_DEPARTMENT.Nav_Main, whose MAIN_ID is nullable.
        /// </summary>
        [InverseProperty(nameof(T_BS_CHECK_CONTENT_MAIN_DEPARTMENT.Nav_Main))]
        public ICollection<T_BS_CHECK_CONTENT_MAIN_DEPARTMENT> Nav_ListMainDep { get; set; }

        /// <summary>
        /// Inverse of T_BS_CHECK_MAIN_LAW.Nav_CheckMain, whose CHECK_MAIN_ID is required.
        /// </summary>
        [InverseProperty(nameof(T_BS_CHECK_MAIN_LAW.Nav_CheckMain))]
        public ICollection<T_BS_CHECK_MAIN_LAW> Nav_ListLaw { get; set; }

        /// <summary>
        /// NotMapped, so these descriptions are never saved and stay null unless code fills them
        /// after loading.
        /// </summary>
        [NotMapped]
        public string CHECKOBJECT_DESCRIPTION { get; set; }

        [NotMapped]
        public string QUESTION_LEVE_DESCRIPTION { get; set; }

        [NotMapped]
        public string SERIOUS_RISK_DESCRIPTION { get; set; }
    }
}
