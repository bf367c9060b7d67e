/*
 * Carries one summary row per safety check: identity and classification columns, then integer
 * counts of check points by outcome. The NotMapped members at the end have no column and are
 * filled in memory when the row serves in the combined check-and-submit list. These members are
 * the submit id, three state strings, the submit type and the submit itself.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 安全检查汇总：视图 T_BS_SAFE_CHECK_SUM 每个检查一行（检查点按结果计数）；也作检查与上报的合并列表行
    /// </summary>
    public class T_BS_SAFE_CHECK_SUM
    {
        /// <summary>视图中为检查 ID；合并列表中为"检查ID_上报ID"</summary>
        public string ID { get; set; }

        /// <summary>
        /// Keeps the check id as a Guid, because in the merged list the string ID holds a compound
        /// key that cannot be parsed back into a Guid.
        /// </summary>
        public Guid? CHECKID { get; set; }

        public string CODE { get; set; }

        public BSMineTypeEnum? CHECKOBJECT { get; set; }

        /// <summary>专业（检查范围的值）</summary>
        public int? BSZY { get; set; }

        /// <summary>计划人</summary>
        public Guid? USERID { get; set; }

        /// <summary>
        /// Nullable here, though T_BS_SAFE_CHECK stores STATECHECK as a required enum.
        /// </summary>
        public STATECHECK? STATECHECK { get; set; }

        public Guid? ORG_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public string CHECK_TYPE_NAME { get; set; }

        public string CHECK_TYPE_LEVEL_NAME { get; set; }

        public DateTime? CHECKTIME { get; set; }

        public DateTime? CREATE_TIME { get; set; }

        public string CheckUsers { get; set; }

        /// <summary>
        /// The counts are plain ints, not nullable, so the source has to supply a number for each
        /// row. A null value fails to load rather than reading as zero.
        /// </summary>
        public int COUNT_NUCLEUS { get; set; }

        public int COUNT_NUCLEUS_NORMAL { get; set; }

        public int COUNT_NUCLEUS_NORMAL_TODO { get; set; }

        public int COUNT_NUCLEUS_NORMAL_UNTODO { get; set; }

        public int COUNT_NUCLEUS_NORMAL_UNTODO_BECAUSE { get; set; }

        public int COUNT_NUCLEUS_NORMAL_FINE { get; set; }

        public int COUNT_NUCLEUS_NORMAL_DANGER { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS { get; set; }

        public int COUNT_SMALL_NORMAL_RANDOM_NUCLEUS { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS_UNTODO { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS_ANGLING { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS_TODO { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS_FINE { get; set; }

        public int COUNT_SMALL_RANDOM_NUCLEUS_ILLEGAL { get; set; }

        public int COUNT_NUCLEUS_NORMAL_PHOTO { get; set; }

        public int COUNT_NUCLEUS_NORMAL_NOPHOTO { get; set; }

        public int COUNT_NUCLEUS_NORMAL_TODO2 { get; set; }

        [NotMapped]
        public Guid? SUBMITID { get; set; }

        [NotMapped]
        public string stateMake { get; set; }

        [NotMapped]
        public string stateCheck { get; set; }

        [NotMapped]
        public string stateSubmit { get; set; }

        [NotMapped]
        public SUBMIT_TYPE SUBMIT_TYPE { get; set; }

        [NotMapped]
        public T_BS_RISK_SUBMIT Nav_Submit { get; set; }
    }
}
