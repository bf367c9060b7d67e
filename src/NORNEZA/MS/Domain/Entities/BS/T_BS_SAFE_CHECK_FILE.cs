/*
 * Attaches one image file to a safety check; Nav_SafeCheck is what the check's Nav_Files pairs
 * with, and both keys are required Guids.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>安全检查附件</summary>
    public class T_BS_SAFE_CHECK_FILE : EntityBase
    {
        public Guid SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }

        public Guid IMG_FILE_ID { get; set; }

        [ForeignKey(nameof(IMG_FILE_ID))]
        public T_PF_IMG_FILE Nav_ImgFile { get; set; }
    }
}
