/*
 * Request body for adding a check record. It holds one check content with its scope, check type
 * and level, area, department and row number. Detail rows and checker rows are sent as entity
 * lists.
 */
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 检查记录补录的请求体：一项检查内容及其明细和检查人
    /// </summary>
    public class ModelSafeCheckRecordAdd
    {
        public Guid SAFE_CHECK_ID { get; set; }

        public Guid? ORG_ID { get; set; }

        public string CHECKCONTENT { get; set; }

        public BSMineTypeEnum CHECKOBJECT { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        public Guid RISK_AREA_ID { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public int ROW_NO { get; set; }

        public List<T_BS_SAFE_CHECK_DETAIL> Nav_ListCheckDetail { get; set; }

        public List<T_BS_SAFE_CHECK_DETAIL_USER> Nav_ListUserCheck { get; set; }
    }
}
