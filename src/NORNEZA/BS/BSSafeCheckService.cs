/*
 * Saves safety check records through the injected repository. BackCheckAudit sets the check's
 * state to draft and then saves it with an immediate commit. When isCommit is false, the save
 * stays pending until a later Commit on the same repository, so several saves can be grouped into
 * one commit.
 */
using NORNEZA.BaseData.Domain.IServices.BS;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.BS
{
    /// <summary>
    /// 安全检查服务
    /// </summary>
    public class BSSafeCheckService : IBSSafeCheckService
    {
        private readonly BaseSqlRepository repository;

        public BSSafeCheckService(BaseSqlRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// 保存检查；isCommit 时立即提交
        /// </summary>
        public void UpdateT_BS_SAFE_CHECK(T_BS_SAFE_CHECK check, bool isCommit)
        {
            repository.Save(new[] { check });
            if (isCommit)
                repository.Commit();
        }

        /// <summary>
        /// 检查审核被退回：检查回到草稿，待重新登记
        /// </summary>
        public void BackCheckAudit(T_BS_SAFE_CHECK check)
        {
            check.STATECHECK = STATECHECK.DRAFT;
            UpdateT_BS_SAFE_CHECK(check, true);
        }
    }
}
