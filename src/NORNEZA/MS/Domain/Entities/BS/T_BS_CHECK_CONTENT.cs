/*
 * Check-content entity. Its three collections are the inverse side of the Nav_CheckContent key on
 * the question, risk-area and check-type link tables, so each link row points back through
 * CHECK_CONTENT_ID.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查内容</summary>
    public class T_BS_CHECK_CONTENT : EntityBase
    {
        [InverseProperty(nameof(T_BS_CHECK_CONTENT_QUESTION.Nav_CheckContent))]
        public ICollection<T_BS_CHECK_CONTENT_QUESTION> Nav_ListContentQuestions { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_CONTENT_HM_RISK_AREA.Nav_CheckContent))]
        public ICollection<T_BS_CHECK_CONTENT_HM_RISK_AREA> Nav_ListContentAreas { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_CONTENT_CHECK_TYPE.Nav_CheckContent))]
        public ICollection<T_BS_CHECK_CONTENT_CHECK_TYPE> Nav_ListContentCheckTypes { get; set; }
    }
}
