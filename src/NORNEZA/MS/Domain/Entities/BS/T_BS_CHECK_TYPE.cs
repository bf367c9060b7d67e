/*
 * Check-type node arranged as a tree through PARENT_ID, which satisfies ITreeEntity. It has
 * IS_LEAF, code, name, status, NUM and remark. Check levels and mine types hang below it as child
 * collections, each the inverse of Nav_CheckType.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查类型</summary>
    public class T_BS_CHECK_TYPE : EntityBase, ITreeEntity
    {
        public Guid? PARENT_ID { get; set; }

        public bool IS_LEAF { get; set; }

        public string CODE { get; set; }

        public string NAME { get; set; }

        public int ENABLE_STATUS { get; set; }

        public int NUM { get; set; }

        public string REMARK { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_TYPE_LEVEL.Nav_CheckType))]
        public ICollection<T_BS_CHECK_TYPE_LEVEL> Nav_ListCheckTypeLevel { get; set; }

        [InverseProperty(nameof(T_BS_CHECK_TYPE_MINETYPE.Nav_CheckType))]
        public ICollection<T_BS_CHECK_TYPE_MINETYPE> Nav_ListMineType { get; set; }
    }
}
