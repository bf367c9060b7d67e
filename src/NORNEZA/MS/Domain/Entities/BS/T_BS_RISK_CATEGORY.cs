using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>风险种类</summary>
    public class T_BS_RISK_CATEGORY : EntityBase
    {
    }
}
