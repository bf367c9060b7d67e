/*
 * Records a checker swap as two bare user ids, USERID_OLD and USERID, with no link to the check or
 * detail.
 */
using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查更换检查人员</summary>
    public class T_BS_SAFE_CHECK_DETAIL_USER_CHANGE : EntityBase
    {
        public Guid USERID_OLD { get; set; }

        public Guid USERID { get; set; }
    }
}
