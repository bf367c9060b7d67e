/*
 * Check-contents row holding the content text and its scope. StrCheckObject is not stored. The
 * question collection is the inverse of T_BS_CHECK_QUESTION.Nav_CheckContents.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查内容表</summary>
    public class T_BS_CHECK_CONTENTS : EntityBase
    {
        public string CHECKCONTENT { get; set; }

        public BSMineTypeEnum CHECKOBJECT { get; set; }

        /// <summary>检查范围（请求参数）</summary>
        [NotMapped]
        public string StrCheckObject { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_QUESTION.Nav_CheckContents))]
        public ICollection<T_BS_CHECK_QUESTION> Nav_ListCheckQuestion { get; set; }
    }
}
