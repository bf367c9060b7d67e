using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改单验收人签名</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DEAL_USERCHECKSIGN : EntityBase
    {
    }
}
