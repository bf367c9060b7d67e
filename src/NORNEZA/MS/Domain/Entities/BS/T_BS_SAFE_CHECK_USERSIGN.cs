/*
 * Links one user's signature to one check. SAFE_CHECK_ID and SUSER_ID are required foreign keys,
 * but IMG_FILE_ID is nullable, so a signer row can exist before any signature image is attached.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查人员签名</summary>
    public class T_BS_SAFE_CHECK_USERSIGN : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public Guid SUSER_ID { get; set; }

        [ForeignKey(nameof(SUSER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public Guid? IMG_FILE_ID { get; set; }

        [ForeignKey(nameof(IMG_FILE_ID))]
        public T_PF_IMG_FILE Nav_ImgFile { get; set; }
    }
}
