/*
 * Holds a temporary hazard entry: check content, an optional question link, demand, description,
 * the editing user, an ISINSERT flag and an approval id. ORDERTYPE and TaskID are NotMapped, so
 * they exist only in memory and are never saved.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>临时隐患</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_TEMP : EntityBase
    {
        public string CHECKCONTENT { get; set; }

        public Guid? CHECK_QUESTION_ID { get; set; }

        [ForeignKey(nameof(CHECK_QUESTION_ID))]
        public T_BS_CHECK_QUESTION Nav_CheckQuestion { get; set; }

        public string DEMAND { get; set; }

        public string DESCREPTION { get; set; }

        public Guid? USER_ID_EDIT { get; set; }

        public bool ISINSERT { get; set; }

        public Guid? APPROVE_ID { get; set; }

        /// <summary>单据操作类型（请求参数：暂存/提交）</summary>
        [NotMapped]
        public OrderType ORDERTYPE { get; set; }

        [NotMapped]
        public Guid TaskID { get; set; }
    }
}
