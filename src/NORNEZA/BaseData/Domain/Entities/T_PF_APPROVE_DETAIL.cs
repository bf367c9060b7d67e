/*
 * One node of an approval: its position NUM, its approver, and its node status and time.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>审批明细</summary>
    public class T_PF_APPROVE_DETAIL : EntityBase
    {
        /// <summary>
        /// Required link; each detail belongs to exactly one T_PF_APPROVE.
        /// </summary>
        public Guid APPROVE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ID))]
        public T_PF_APPROVE Nav_Approve { get; set; }

        /// <summary>审批顺序</summary>
        public int NUM { get; set; }

        /// <summary>当前审批节点</summary>
        public bool IS_CURRENT { get; set; }

        public Guid? APPROVE_USER_ID { get; set; }

        [ForeignKey(nameof(APPROVE_USER_ID))]
        public T_FM_USER Nav_ApproveUser { get; set; }

        /// <summary>节点审批状态（EnumApproveNodeStatus）</summary>
        public int NODE_APPROVE_STATUS { get; set; }

        public DateTime? NODE_APPROVE_TIME { get; set; }
    }
}
