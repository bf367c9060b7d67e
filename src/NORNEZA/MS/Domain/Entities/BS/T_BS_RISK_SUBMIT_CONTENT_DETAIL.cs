/*
 * Builds an unmapped view of one hazard item. It copies each public property with a setter from
 * the base content through reflection, then attaches the report and fills the check time and
 * checker name from it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患明细：一条隐患及其上报单的检查时间与检查人（不是表）</summary>
    [NotMapped]
    public class T_BS_RISK_SUBMIT_CONTENT_DETAIL : T_BS_RISK_SUBMIT_CONTENT
    {
        /// <summary>
        /// 复制隐患的各项；检查时间先取上报时间，检查人先取上报人
        /// </summary>
        public T_BS_RISK_SUBMIT_CONTENT_DETAIL(T_BS_RISK_SUBMIT_CONTENT content, T_BS_RISK_SUBMIT submit)
        {
            foreach (var property in typeof(T_BS_RISK_SUBMIT_CONTENT).GetProperties().Where(e => e.CanWrite))
                property.SetValue(this, property.GetValue(content));
            // This runs after the copy loop, so it overrides any Nav_Submit copied from the
            // content. A null submit throws at CREATE_TIME, and a missing Nav_User leaves
            // CHECKTYPE_USERS null.
            Nav_Submit = submit;
            CHECKTYPE_TIME = submit.CREATE_TIME;
            CHECKTYPE_USERS = submit.Nav_User?.NAME;
        }

        public DateTime? CHECKTYPE_TIME { get; set; }

        public string CHECKTYPE_USERS { get; set; }
    }
}
