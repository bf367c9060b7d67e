/*
 * The unique index on CODE_TYPE and ORG_ID keeps one counter per pair. Example: two requests both
 * read SERIAL 41 and write 42; the second commit fails.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>流水号计数：每个编码类型与组织一行，SERIAL 为已发出的最后一个号</summary>
    [Index(nameof(CODE_TYPE), nameof(ORG_ID), IsUnique = true)]
    public class T_PF_CODE_RULE_SERIAL : EntityBase
    {
        public int CODE_TYPE { get; set; }

        /// <summary>提交时按取号时读到的值比对，两个请求取到同一个号时后提交的失败</summary>
        [ConcurrencyCheck]
        public int SERIAL { get; set; }
    }
}
