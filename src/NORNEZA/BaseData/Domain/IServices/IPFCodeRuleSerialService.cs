namespace NORNEZA.BaseData.Domain.IServices
{
    /// <summary>
    /// 编码规则流水号服务
    /// </summary>
    public interface IPFCodeRuleSerialService
    {
    }
}
