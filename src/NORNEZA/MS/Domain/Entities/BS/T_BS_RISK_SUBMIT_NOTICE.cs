/*
 * Holds a rectification notice for a hazard report: code, name, level, notice time, an int
 * RiskContentState and an optional approval. Its report items come through
 * Nav_ListRiskSubmitContent, which InverseProperty pairs with Nav_SubmitNotice on
 * T_BS_RISK_SUBMIT_CONTENT.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改通知</summary>
    public class T_BS_RISK_SUBMIT_NOTICE : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public Guid? RISK_SUBMIT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_ID))]
        public T_BS_RISK_SUBMIT Nav_Submit { get; set; }

        public int QUESTION_LEVEL { get; set; }

        public DateTime NOTICETIME { get; set; }

        public int RiskContentState { get; set; }

        public Guid? APPROVE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ID))]
        public T_PF_APPROVE Nav_Approve { get; set; }

        [InverseProperty(nameof(T_BS_RISK_SUBMIT_CONTENT.Nav_SubmitNotice))]
        public List<T_BS_RISK_SUBMIT_CONTENT> Nav_ListRiskSubmitContent { get; set; }
    }
}
