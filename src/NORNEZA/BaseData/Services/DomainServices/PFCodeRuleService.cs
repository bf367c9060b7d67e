/*
 * Hands out serial numbers per code type and organisation from a counter row. The row is created
 * on first use and only queued with the context, so the new value is written when the caller's
 * commit runs.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.Infrastructure.Core;
using AppContext = NORNEZA.Infrastructure.Api.AppContext;

namespace NORNEZA.BaseData.Services.DomainServices
{
    /// <summary>
    /// 编码规则服务：流水号来自每个编码类型与组织的计数行（T_PF_CODE_RULE_SERIAL）
    /// </summary>
    public class PFCodeRuleService : IPFCodeRuleService
    {
        private readonly BaseSqlRepository repository;

        public PFCodeRuleService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// 计数行排队保存，随调用方的提交（UnifiedCommit 或发起审批）写入：调用方失败时号不被占用；
        /// 计数行按读到的值比对，两个请求取到同一个号时后提交的一个失败
        /// </summary>
        public string NewGenSerial(SystemCodeFilter filter)
        {
            var count = Math.Max(filter.Count, 1);
            var set = repository.Context.Set<T_PF_CODE_RULE_SERIAL>();
            // Looking in Local first lets a second call in the same context continue from the
            // pending, unsaved value instead of rereading the stored one and repeating numbers.
            var counter = set.Local.FirstOrDefault(e => e.CODE_TYPE == filter.CodeType && e.ORG_ID == filter.OrgId)
                ?? set.FirstOrDefault(e => e.CODE_TYPE == filter.CodeType && e.ORG_ID == filter.OrgId);
            if (counter == null)
            {
                counter = new T_PF_CODE_RULE_SERIAL { ID = Guid.NewGuid(), CODE_TYPE = filter.CodeType, ORG_ID = filter.OrgId, CREATE_TIME = DateTime.Now, CREATER_ID = AppContext.CurrentSession?.UserID };
                set.Add(counter);
            }
            else
            {
                counter.MODIFY_TIME = DateTime.Now;
                counter.MODIFIER_ID = AppContext.CurrentSession?.UserID;
            }
            // Example: SERIAL 7 and Count 3 give first 8, SERIAL 10 and the result "8,9,10". A
            // Count of 0 or less is treated as 1.
            var first = counter.SERIAL + 1;
            counter.SERIAL += count;
            return string.Join(",", Enumerable.Range(first, count));
        }
    }
}
