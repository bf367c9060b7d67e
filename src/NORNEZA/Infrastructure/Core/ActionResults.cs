namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class JsonActionResult<T>
    {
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

        public IEnumerable<T> Data { get; set; } = new List<T>();

        public int TotalCount { get; set; }

        public string ErrorMessage { get; set; }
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
