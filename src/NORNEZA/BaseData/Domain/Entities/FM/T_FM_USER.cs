/*
 * User entity linked to an optional department and an optional approval role. Signature files are
 * a collection paired through T_FM_USER_SIGN_FILE.Nav_User.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.PF;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>用户</summary>
    public class T_FM_USER : EntityBase
    {
        public string NAME { get; set; }

        /// <summary>
        /// Nullable, so a user may belong to no department, and then Nav_Department stays null.
        /// </summary>
        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        /// <summary>审批角色（岗位）</summary>
        public Guid? APPROVE_ROLE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ROLE_ID))]
        public T_PF_APPROVAL_ROLE Nav_ApproveRole { get; set; }

        /// <summary>签名文件</summary>
        [InverseProperty(nameof(T_FM_USER_SIGN_FILE.Nav_User))]
        public List<T_FM_USER_SIGN_FILE> Nav_UserSignFiles { get; set; }
    }
}
