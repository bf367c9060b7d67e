/*
 * Pairs an enum value's int with its description. DataHelper.GetEnum fills a sorted list of these.
 */
namespace NORNEZA.Utility
{
    /// <summary>
    /// 枚举项：值与描述
    /// </summary>
    public class EnumsResult
    {
        public int ID { get; set; }

        public string NAME { get; set; }
    }
}
