/*
 * Check question under a check-contents row, holding description, demand, NUM, status, level and
 * serious-risk columns. CHECK_CONTENTS_ID is nullable.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查问题</summary>
    public class T_BS_CHECK_QUESTION : EntityBase
    {
        public string DESCREPTION { get; set; }

        public string DEMAND { get; set; }

        public int NUM { get; set; }

        public int ENABLE_STATUS { get; set; }

        public BSQuestionLevelEnum QUESTION_LEVEL { get; set; }

        /// <summary>
        /// Kept as int, while QUESTION_LEVEL above uses BSQuestionLevelEnum.
        /// </summary>
        public int SERIOUS_RISK { get; set; }

        public Guid? CHECK_CONTENTS_ID { get; set; }

        [ForeignKey(nameof(CHECK_CONTENTS_ID))]
        public T_BS_CHECK_CONTENTS Nav_CheckContents { get; set; }

        /// <summary>
        /// Not stored, so it stays null unless code fills it after loading.
        /// </summary>
        [NotMapped]
        public string QUESTION_LEVEL_SHOW { get; set; }

        /// <summary>系统整改期限（按问题等级计算）</summary>
        [NotMapped]
        public DateTime LastDateSystem { get; set; }

        /// <summary>对应的检查库（内存中填充）</summary>
        [NotMapped]
        public T_BS_CHECK_MAIN Nav_Main { get; set; }
    }
}
