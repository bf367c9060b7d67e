using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细详情</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DETAIL : EntityBase
    {
        public Guid? SAFE_CHECK_DETAIL_ID { get; set; }

        public DateTime? CHECKTYPE_TIME { get; set; }

        public string CHECKTYPE_USERS { get; set; }
    }
}
