/*
 * Template node for an approval flow, matched on CODE, that gives the node's order, role and
 * default approver.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.PF;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>审批模板明细</summary>
    public class T_PF_APPROVE_TEMP_DETAIL : EntityBase
    {
        /// <summary>审批流编码（如 BS032），审批服务按它取审批节点</summary>
        public string CODE { get; set; }

        public string NAME { get; set; }

        /// <summary>
        /// Gives the order of this node within one flow code.
        /// </summary>
        public int NUM { get; set; }

        public Guid? APPROVE_ROLE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ROLE_ID))]
        public T_PF_APPROVAL_ROLE Nav_ApproveRole { get; set; }

        /// <summary>
        /// Optional default approver for this node.
        /// </summary>
        public Guid? DEFAULT_APPROVE_USER_ID { get; set; }

        public int ENABLE_STATUS { get; set; }
    }
}
