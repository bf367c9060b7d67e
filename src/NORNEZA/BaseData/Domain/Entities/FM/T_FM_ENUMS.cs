/*
 * Named integer value stored as a row, referenced by ENUMS_ID.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>枚举值</summary>
    public class T_FM_ENUMS : EntityBase
    {
        public string NAME { get; set; }

        public int VALUE { get; set; }
    }
}
