/*
 * Defines the columns that derived entities inherit: a Guid key marked [Key], a soft-delete flag,
 * organization, form and workflow fields, and create and modify stamps. Tree-shaped entities also
 * expose a nullable PARENT_ID through ITreeEntity.
 */
using System.ComponentModel.DataAnnotations;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 实体基类：每张表共有的列
    /// </summary>
    public abstract class EntityBase
    {
        [Key]
        public Guid ID { get; set; }

        public bool IS_DELETED { get; set; }

        public Guid? ORG_ID { get; set; }

        public int ENTITY_ORG_TPYE { get; set; }

        public Guid? FORM_ID { get; set; }

        public int FLOW_STATUS { get; set; }

        public int FLOW_SEND_STATUS { get; set; }

        public Guid? FLOW_ID { get; set; }

        public DateTime? CREATE_TIME { get; set; }

        public DateTime? MODIFY_TIME { get; set; }

        public Guid? CREATER_ID { get; set; }

        public Guid? MODIFIER_ID { get; set; }
    }

    /// <summary>
    /// 树形实体：以 PARENT_ID 指向上级
    /// </summary>
    public interface ITreeEntity
    {
        /// <summary>
        /// Only a getter is required, so implementers such as T_BS_CHECK_TYPE can add their own
        /// setter.
        /// </summary>
        Guid? PARENT_ID { get; }
    }
}
