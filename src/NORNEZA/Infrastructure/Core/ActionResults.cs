/*
 * Result shapes returned by the API and serialized with Newtonsoft.Json: a single value, a page of
 * rows with its total count and optional summary fields, and a tree node with its children.
 */
using Newtonsoft.Json;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class JsonActionResult<T>
    {
        /// <summary>
        /// Starts as true, so a result reports failure only when this is set to false.
        /// </summary>
        public bool IsSuccessful { get; set; } = true;

        public T Data { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// 分页返回结果
    /// </summary>
    public class PagedActionResult<T>
    {
        public bool IsSuccessful { get; set; } = true;

        /// <summary>
        /// Starts as an empty list, so a page that is never filled serializes as [] rather than
        /// null.
        /// </summary>
        public IEnumerable<T> Data { get; set; } = new List<T>();

        public int TotalCount { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// 汇总查询：总行数、是否成功、检查数、完成数与汇总行（只在汇总查询中出现）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Total { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSuccess { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? COUNTCHECK { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? FINISHCONUT { get; set; }

        /// <summary>
        /// Null values of these fields are left out of the JSON. When T is a value type, Sum can
        /// never be null and is always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T Sum { get; set; }
    }

    /// <summary>
    /// 树节点
    /// </summary>
    public class TreeNode<T>
    {
        public T Node { get; set; }

        public List<TreeNode<T>> Children { get; set; } = new List<TreeNode<T>>();
    }
}
