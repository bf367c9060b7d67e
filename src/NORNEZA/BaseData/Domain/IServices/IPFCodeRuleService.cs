namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 编码规则服务
    /// </summary>
    public interface IPFCodeRuleService
    {
    }
}
