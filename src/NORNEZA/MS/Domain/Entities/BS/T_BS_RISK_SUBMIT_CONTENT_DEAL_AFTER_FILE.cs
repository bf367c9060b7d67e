/*
 * Links one image file to a rectification record as an after-rectification attachment. The record
 * key is nullable, while IMG_FILE_ID is a non-nullable Guid.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改单附件（整改后）</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DEAL_AFTER_FILE : EntityBase
    {
        public Guid? RISK_SUBMIT_CONTENT_DEAL_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_DEAL_ID))]
        public T_BS_RISK_SUBMIT_CONTENT_DEAL Nav_SubmitContentDeal { get; set; }

        public Guid IMG_FILE_ID { get; set; }

        [ForeignKey(nameof(IMG_FILE_ID))]
        public T_PF_IMG_FILE Nav_ImgFile { get; set; }
    }
}
