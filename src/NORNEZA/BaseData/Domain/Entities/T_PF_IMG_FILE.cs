/*
 * Image record pointing to its stored T_PF_FILE through FILE_ID.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>图片文件</summary>
    public class T_PF_IMG_FILE : EntityBase
    {
        public Guid FILE_ID { get; set; }

        [ForeignKey(nameof(FILE_ID))]
        public T_PF_FILE Nav_File { get; set; }
    }
}
