/*
 * Stores a signature image for a rectification record as raw record, user and image ids, with no
 * navigation properties, plus an int SIGNTYPE.
 */
using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患整改单责任人签名</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DEAL_USERSIGN : EntityBase
    {
        public Guid SUBMIT_CONTENT_DEAL_ID { get; set; }

        public int SIGNTYPE { get; set; }

        public Guid SUSER_ID { get; set; }

        public Guid IMG_FILE_ID { get; set; }
    }
}
