/*
 * One approval of a business document (DATA_ID) under a flow code, whose nodes are its
 * Nav_ApproveDetails rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>审批</summary>
    public class T_PF_APPROVE : EntityBase
    {
        public string APPROVE_CODE { get; set; }

        /// <summary>审批的业务单据</summary>
        public Guid DATA_ID { get; set; }

        public int STATUS { get; set; }

        /// <summary>
        /// InsertApproveRisk stores its NoticeID here for each approval it creates.
        /// </summary>
        public Guid? THIRDBILLID { get; set; }

        /// <summary>审批标题</summary>
        public string NAME { get; set; }

        /// <summary>审批流编码（如 BS032）</summary>
        public string FLOW_CODE { get; set; }

        /// <summary>审批人待办的表单编码</summary>
        public string TASK_FORMCODE { get; set; }

        [InverseProperty(nameof(T_PF_APPROVE_DETAIL.Nav_Approve))]
        public ICollection<T_PF_APPROVE_DETAIL> Nav_ApproveDetails { get; set; }
    }
}
