using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细回退内容</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_BACK : EntityBase
    {
    }
}
