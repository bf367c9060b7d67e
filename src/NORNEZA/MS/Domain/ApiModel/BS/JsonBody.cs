using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.ApiModel.BS
{
    /// <summary>
    /// 分页查询的请求体
    /// </summary>
    public class JsonBody<T> : KeywordPageFilter
    {
    }

    /// <summary>
    /// 检查汇总的查询条件
    /// </summary>
    public class BSSafeCheckFilter
    {
    }
}
