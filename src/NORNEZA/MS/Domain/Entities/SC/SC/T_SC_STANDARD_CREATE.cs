/*
 * A standards row that adds only a name to the EntityBase members.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.SC
{
    /// <summary>法律法规标准</summary>
    public class T_SC_STANDARD_CREATE : EntityBase
    {
        public string NAME { get; set; }
    }
}
