/*
 * Link row tying a check type to a check content. CHECK_CONTENT_ID is required and backs the
 * Nav_CheckContent navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查内容检查类型</summary>
    public class T_BS_CHECK_CONTENT_CHECK_TYPE : EntityBase
    {
        public Guid CHECK_CONTENT_ID { get; set; }

        [ForeignKey(nameof(CHECK_CONTENT_ID))]
        public T_BS_CHECK_CONTENT Nav_CheckContent { get; set; }
    }
}
