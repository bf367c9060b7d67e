/*
 * Request body wrapping a list of T; Data is null unless sent.
 */
namespace NORNEZA.BaseData.Domain.ApiModel.PF
{
    /// <summary>
    /// 批量修改的请求体
    /// </summary>
    public class BatchUpdateModel<T>
    {
        public List<T> Data { get; set; }
    }
}
