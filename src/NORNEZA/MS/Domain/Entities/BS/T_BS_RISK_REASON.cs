using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患原因</summary>
    public class T_BS_RISK_REASON : EntityBase
    {
    }
}
