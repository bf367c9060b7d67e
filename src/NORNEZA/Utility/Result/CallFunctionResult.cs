/*
 * Pairs a success flag with a typed value. GetCount_COUNTCHECK returns one holding a "count,done"
 * string.
 */
namespace NORNEZA.Utility.Result
{
    /// <summary>
    /// 数据库函数的调用结果
    /// </summary>
    public class CallFunctionResult<T>
    {
        public bool Success { get; set; }

        public T Result { get; set; }
    }
}
