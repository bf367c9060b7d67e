/*
 * Link row joining a check-library entry to a standard record used as its basis. Both keys are
 * non-nullable, so a row holds one entry id and one standard id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.MS.Domain.Entities.SC.SC;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查库法律法规（检查依据）</summary>
    public class T_BS_CHECK_MAIN_LAW : EntityBase
    {
        public Guid CHECK_MAIN_ID { get; set; }

        [ForeignKey(nameof(CHECK_MAIN_ID))]
        public T_BS_CHECK_MAIN Nav_CheckMain { get; set; }

        public Guid STANDARD_ID { get; set; }

        [ForeignKey(nameof(STANDARD_ID))]
        public T_SC_STANDARD_CREATE Nav_Standard { get; set; }
    }
}
