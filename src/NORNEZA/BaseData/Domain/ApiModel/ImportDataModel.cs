/*
 * Import result: a Data string plus messages; MessageList starts null.
 */
namespace NORNEZA.BaseData.Domain.ApiModel
{
    /// <summary>
    /// 导入结果
    /// </summary>
    public class ImportDataModel
    {
        public string Data { get; set; }

        public List<string> MessageList { get; set; }
    }
}
