using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>检查内容检查层级</summary>
    public class T_BS_CHECK_CONTENT_CHECK_TYPE_LEVEL : EntityBase
    {
    }
}
