using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查汇总打印：检查、明细、审批、整改与签名（不是表）</summary>
    public class T_BS_SAFE_CHECK_SUM_ALL
    {
        /// <summary>
        /// A plain holder for one safety check's printout: the check, its detail rows, three
        /// approval records, rectification deal rows and two lists of signing users. It does not
        /// derive from EntityBase, so the EntityBase filter in MigrationContext's type scan does
        /// not map it to a table.
        /// </summary>
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public List<T_BS_SAFE_CHECK_DETAIL> Nav_ListSafeCheckDetail { get; set; }

        public List<T_BS_SAFE_CHECK_DETAIL> Nav_ListSafeCheckDetailRisk { get; set; }

        public T_PF_APPROVE Nav_ApproveApply { get; set; }

        public T_PF_APPROVE Nav_ApproveCheck { get; set; }

        public T_PF_APPROVE Nav_ApproveRisk { get; set; }

        public List<T_BS_RISK_SUBMIT_CONTENT_DEAL> Nav_ListRiskSubmitContentDeal { get; set; }

        public List<T_FM_USER> Nav_ListApplySign { get; set; }

        public List<T_FM_USER> Nav_ListCheckSign { get; set; }
    }
}
