/*
 * Request models for querying. FilterRule and FilterGroup nest into an and/or condition tree, and
 * DataOrder gives sort fields. BaseFilter adds organization scoping and field selection.
 * KeywordFilter and KeywordPageFilter add keyword, parameters, includes, orders and paging.
 * QueryFilterItem carries name-based conditions that LogicFilter turns into a predicate.
 */
namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// 过滤操作
    /// </summary>
    public enum FilterOperate
    {
        /// <summary>
        /// Values are explicit, so the integer a client sends always maps to the same operation;
        /// LogicFilter produces only Equal and In.
        /// </summary>
        Equal = 1,
        NotEqual = 2,
        Like = 3,
        GreaterThan = 4,
        GreaterThanOrEqual = 5,
        LessThan = 6,
        LessThanOrEqual = 7,
        In = 8,
    }

    /// <summary>
    /// 过滤规则：字段（可用 Nav_X.NAME 的路径）、操作、值
    /// </summary>
    public class FilterRule
    {
        public string Field { get; set; }

        /// <summary>
        /// Defaults to Equal when a client omits the operation.
        /// </summary>
        public FilterOperate Operate { get; set; } = FilterOperate.Equal;

        public object Value { get; set; }
    }

    /// <summary>
    /// 过滤组：规则与子组，IsAnd 为假时按"或"组合
    /// </summary>
    public class FilterGroup
    {
        /// <summary>
        /// Both lists start empty rather than null, so a group with no rules or subgroups can be
        /// iterated directly.
        /// </summary>
        public List<FilterRule> Rules { get; set; } = new List<FilterRule>();

        public List<FilterGroup> Groups { get; set; } = new List<FilterGroup>();

        /// <summary>
        /// Defaults to true, so rules and subgroups combine with AND unless a client sets it false.
        /// </summary>
        public bool IsAnd { get; set; } = true;
    }

    public enum DbOrder
    {
        Asc = 0,
        Desc = 1,
    }

    /// <summary>
    /// 排序字段
    /// </summary>
    public class DataOrder
    {
        public string Field { get; set; }

        public DbOrder Order { get; set; }
    }

    /// <summary>
    /// 查询过滤的基类：组织与数据权限
    /// </summary>
    public class BaseFilter
    {
        public BaseFilter()
        {
        }

        public BaseFilter(Guid? orgId)
        {
            OrgId = orgId;
        }

        /// <summary>
        /// 组织：有值时只取该组织的行
        /// </summary>
        public Guid? OrgId { get; set; }

        /// <summary>
        /// 只取这些字段（其余字段置空）；Nav_X.NAME 形式的字段会一并加载导航
        /// </summary>
        public List<string> SelectField { get; set; }

        /// <summary>
        /// 为真时不按当前用户的组织限定数据
        /// </summary>
        public bool IgnoreDataRule { get; set; }

        /// <summary>
        /// 查询条件的比较方式
        /// </summary>
        public enum LogicOperator
        {
            /// <summary>
            /// LogicFilter.Build turns IN, or any value that splits into more than one item, into
            /// FilterOperate.In; EQ with a single value becomes Equal.
            /// </summary>
            EQ = 0,
            IN = 1,
        }
    }

    /// <summary>
    /// 按名称的查询条件：EQ 等于，IN 属于（值为列表或逗号分隔）
    /// </summary>
    public class QueryFilterItem
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public BaseFilter.LogicOperator Operator { get; set; }
    }

    /// <summary>
    /// 关键字过滤
    /// </summary>
    public class KeywordFilter : BaseFilter
    {
        public string Keyword { get; set; }

        public string Parameter1 { get; set; }

        public string Parameter2 { get; set; }

        public string Parameter3 { get; set; }

        public string Parameter4 { get; set; }

        /// <summary>
        /// These three start as empty collections, so a request that omits them yields no groups,
        /// includes or orders instead of null.
        /// </summary>
        public FilterGroup FilterGroup { get; set; } = new FilterGroup();

        public List<string> Include { get; set; } = new List<string>();

        public List<DataOrder> Orders { get; set; } = new List<DataOrder>();
    }

    /// <summary>
    /// 分页关键字过滤，PageIndex 从 1 开始
    /// </summary>
    public class KeywordPageFilter : KeywordFilter
    {
        /// <summary>
        /// Defaults to 1 because pages are counted from 1.
        /// </summary>
        public int PageIndex { get; set; } = 1;

        public int Limit { get; set; }

        public string MenuParameter { get; set; }

        /// <summary>
        /// 按名称的查询条件（汇总视图用）
        /// </summary>
        public List<QueryFilterItem> QueryFilter { get; set; } = new List<QueryFilterItem>();
    }

    /// <summary>
    /// 编码规则的取号条件：编码类型、个数、组织
    /// </summary>
    public class SystemCodeFilter
    {
        public int CodeType { get; set; }

        /// <summary>
        /// Defaults to one code per request.
        /// </summary>
        public int Count { get; set; } = 1;

        public Guid? OrgId { get; set; }
    }
}
