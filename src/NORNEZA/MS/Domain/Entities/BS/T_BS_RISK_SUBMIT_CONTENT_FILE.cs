/*
 * Attaches one image to a hazard report item. Besides the item key, it keeps RISK_SUBMIT_ID as a
 * bare nullable id with no navigation, so rows can be filtered by report without joining the item.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细附件</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_FILE : EntityBase
    {
        public Guid? RISK_SUBMIT_ID { get; set; }

        public Guid? RISK_SUBMIT_CONTENT_ID { get; set; }

        [ForeignKey(nameof(RISK_SUBMIT_CONTENT_ID))]
        public T_BS_RISK_SUBMIT_CONTENT Nav_SubmitContent { get; set; }

        public Guid IMG_FILE_ID { get; set; }

        [ForeignKey(nameof(IMG_FILE_ID))]
        public T_PF_IMG_FILE Nav_ImgFile { get; set; }
    }
}
