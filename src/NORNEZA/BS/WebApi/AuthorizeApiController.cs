/*
 * Generic base controller for logged-in APIs. It gives them a per-request repository, wrappers
 * that turn exceptions into result objects, query helpers, save and delete helpers, and ready-made
 * CRUD endpoints for entity T. A typical Wit* method wraps a Repository.Query, Order, Page or
 * Select chain in SafeExecute or SafeGetPagedData. If the chain throws, the error is logged and
 * the caller gets IsSuccessful false with the innermost exception's message. The NoCommit helpers
 * only hand entities to Repository.Save or Delete, and nothing reaches the database until a
 * Commit, so callers can queue several changes and commit once. The tree subclass builds parent
 * and child nodes from the same ordered query.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.Utility;

namespace NORNEZA.BS.WebApi
{
    /// <summary>
    /// 需登录的接口基类：数据访问、统一提交、异常包装与生成的增删改查
    /// </summary>
    public class AuthorizeApiController<T> : ControllerBase where T : EntityBase, new()
    {
        /// <summary>
        /// Backing field for Repository; it is filled on first use and kept for the life of this
        /// controller instance.
        /// </summary>
        private BaseSqlRepository repository;

        /// <summary>
        /// This only works while a request is being handled, because HttpContext is null outside
        /// one. Every resolved property below goes through it.
        /// </summary>
        protected IServiceProvider ServiceProvider => HttpContext.RequestServices;

        /// <summary>
        /// Resolved lazily and cached, so every helper in one request uses a single repository. A
        /// Commit therefore also writes whatever earlier NoCommit calls queued.
        /// </summary>
        protected BaseSqlRepository Repository => repository ??= ServiceProvider.GetRequiredService<BaseSqlRepository>();

        /// <summary>
        /// Resolved again on every access; unlike Repository, it is not cached.
        /// </summary>
        protected IMesLog Logger => ServiceProvider.GetRequiredService<IMesLog>();

        #region 异常包装

        /// <summary>
        /// Puts func's return value in Data. Any exception is caught, logged through Error, and
        /// returned as IsSuccessful false with a message, so the endpoint sends a normal JSON
        /// result instead of failing the request.
        /// </summary>
        protected JsonActionResult<TResult> SafeExecute<TResult>(Func<TResult> func, int logType = 0)
        {
            var result = new JsonActionResult<TResult>();
            try
            {
                result.Data = func();
            }
            catch (Exception ex)
            {
                result.IsSuccessful = false;
                result.ErrorMessage = Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Shortcut for paging over the controller's own entity type T.
        /// </summary>
        protected PagedActionResult<T> SafeGetPagedData(Action<PagedActionResult<T>> action)
        {
            return SafeGetPagedData<T>(action);
        }

        protected PagedActionResult<TResult> SafeGetPagedData<TResult>(Action<PagedActionResult<TResult>> action)
        {
            var result = new PagedActionResult<TResult>();
            try
            {
                // The action fills the result itself, for example through Fill.
                action(result);
            }
            catch (Exception ex)
            {
                result.IsSuccessful = false;
                // On failure, anything the action already wrote is replaced by an empty list and a
                // zero count, so a half-filled page never reaches the client.
                result.Data = new List<TResult>();
                result.TotalCount = 0;
                result.ErrorMessage = Error(ex);
            }
            return result;
        }

        private string Error(Exception ex)
        {
            // Logs the full exception text, including stack and inner exceptions, under the
            // concrete controller's class name. Only the innermost exception's message is
            // returned. For example, a TargetInvocationException from GetCallFunction reports the
            // message thrown inside the invoked function.
            Logger.Error(GetType().Name, ex.ToString());
            return ex.GetBaseException().Message;
        }

        protected void ThrowError(string code, params object[] args)
        {
            // Always throws. The message is args joined with no separator, so ("部门", "不存在") gives
            // "部门不存在", and a null args array gives an empty message. Inside SafeExecute this text
            // ends up in ErrorMessage.
            throw new Exception(string.Join("", args ?? new object[0]));
        }

        #endregion

        #region 查询

        protected TEntity GetEntity<TEntity>(Guid id, params string[] include) where TEntity : EntityBase
        {
            // Looks up by primary key and returns null when no row matches. The include entries
            // are navigation paths to load, such as "Nav_Department".
            return Repository.Query<TEntity>(e => e.ID == id, null, include).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase
        {
            return Repository.Query(expression, null, null).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression, params string[] include) where TEntity : EntityBase
        {
            return Repository.Query(expression, null, include).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression, BaseFilter BaseFilter, params string[] include) where TEntity : EntityBase
        {
            // Limits the query to one row before loading it, then passes that one-element list
            // through Repository.Select with the same filter.
            return Repository.Select(Repository.Query(expression, BaseFilter, include).Take(1).ToList(), BaseFilter).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression, params Expression<Func<TEntity, object>>[] include) where TEntity : EntityBase
        {
            // The include lambdas are turned into dotted paths by PropertyPath; for example, e =>
            // e.Nav_User.Nav_Department becomes "Nav_User.Nav_Department".
            return Repository.Query(expression, null, include.Select(PropertyPath)).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression, bool tracking, params string[] include) where TEntity : EntityBase
        {
            return Repository.Query(expression, null, include).FirstOrDefault();
        }

        protected TEntity GetEntity<TEntity>(Expression<Func<TEntity, bool>> expression = null, KeywordFilter filter = null, params string[] include) where TEntity : EntityBase
        {
            // The cast to BaseFilter is required. Without it, overload resolution picks this same
            // KeywordFilter overload again and the call recurses until the stack overflows.
            return GetEntity(expression, (BaseFilter)filter, include);
        }

        protected T GetEntity(Guid id, params string[] include)
        {
            return GetEntity<T>(id, include);
        }

        protected T GetEntity(Expression<Func<T, bool>> expression, KeywordFilter filter, params string[] include)
        {
            return GetEntity<T>(expression, filter, include);
        }

        protected IEnumerable<TEntity> GetEntities<TEntity>(Expression<Func<TEntity, bool>> expression = null, BaseFilter BaseFilter = null, params string[] include) where TEntity : EntityBase
        {
            var query = Repository.Query(expression, BaseFilter, include);
            // Ordering is applied only when the filter is a KeywordFilter; a plain BaseFilter
            // leaves the query unordered.
            if (BaseFilter is KeywordFilter filter)
                query = Repository.Order(query, filter.Orders);
            // Loads every match into memory before Repository.Select post-processes the list with
            // the filter.
            return Repository.Select(query.ToList(), BaseFilter);
        }

        protected IEnumerable<TEntity> ActionOrderEntities<TEntity>(Expression<Func<TEntity, bool>> expression, IEnumerable<string> include, KeywordFilter filter) where TEntity : EntityBase
        {
            // A null include becomes an empty array, so GetEntities always receives an array.
            return GetEntities(expression, filter, include?.ToArray() ?? new string[0]);
        }

        protected PagedActionResult<TEntity> GetOrderPageEntities<TEntity>(Expression<Func<TEntity, bool>> expression = null, KeywordPageFilter pageFilter = null, params string[] include) where TEntity : EntityBase
        {
            var query = Repository.Query(expression, pageFilter, include);
            // Orders, then pages. A null pageFilter passes null orders to Order.
            return Repository.Page(Repository.Order(query, pageFilter?.Orders), pageFilter);
        }

        protected PagedActionResult<T> GetOrderPageEntities(Expression<Func<T, bool>> expression, KeywordPageFilter pageFilter, params string[] include)
        {
            return GetOrderPageEntities<T>(expression, pageFilter, include);
        }

        /// <summary>
        /// 视图的分页查询：按条件、排序与分页填入 result（Data、TotalCount、Total）；withSum 时 Sum 为全部满足条件行的各整数列之和
        /// </summary>
        protected void GetEntitiesWithReference<TView>(PagedActionResult<TView> result, int pageIndex, int limit, LogicFilter filter, bool withSum, List<DataOrder> orders) where TView : class, new()
        {
            // The filter must not be null, since Build is called on it to make the where clause
            // for the view.
            var query = Repository.Context.Set<TView>().Where(filter.Build<TView>());
            // Counts the whole filtered query before paging, so TotalCount is the number of
            // matches, not the page size. Total repeats the same value.
            result.TotalCount = query.Count();
            result.Total = result.TotalCount;
            if (withSum)
            {
                // With withSum, every matching row is loaded, not just the page. Only properties
                // whose type is exactly int are summed, so int? and long keep their new TView()
                // values. For example, rows with COUNT 3 and 4 give Sum.COUNT 7. Enumerable.Sum
                // over int is checked, so a total above int.MaxValue throws OverflowException.
                var rows = query.ToList();
                result.Sum = new TView();
                foreach (var property in typeof(TView).GetProperties().Where(e => e.PropertyType == typeof(int)))
                    property.SetValue(result.Sum, rows.Sum(e => (int)property.GetValue(e)));
            }
            var ordered = Repository.Order(query, orders);
            // A limit of 0 or less returns all rows, and a pageIndex below 1 counts as 1. For
            // example, pageIndex 3 with limit 20 skips 40 rows and takes 20; pageIndex 0 with
            // limit 20 takes rows 1 to 20.
            result.Data = (limit > 0 ? ordered.Skip((Math.Max(pageIndex, 1) - 1) * limit).Take(limit) : ordered).ToList();
            result.IsSuccess = true;
        }

        protected int GetEntityCount<TView>(LogicFilter filter) where TView : class
        {
            // Counts the view rows that match the built predicate, with no paging.
            return Repository.Context.Set<TView>().Count(filter.Build<TView>());
        }

        /// <summary>
        /// 调用数据库函数（MigrationContext 中同名的方法）
        /// </summary>
        protected TResult GetCallFunction<TResult>(string name, IEnumerable<QueryFilterItem> filters)
        {
            // Uses reflection to find a public MigrationContext method by exact name and invokes
            // it on Repository.Context with a LogicFilter built from filters. That method must
            // take just that one argument, and its return value must cast to TResult. An unknown
            // name makes GetMethod return null, so the Invoke call throws NullReferenceException.
            // Overloads with the same name make GetMethod throw AmbiguousMatchException. Errors
            // inside the function arrive wrapped in TargetInvocationException.
            return (TResult)typeof(MigrationContext).GetMethod(name).Invoke(Repository.Context, new object[] { new LogicFilter(filters) });
        }

        protected int GetCount<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase
        {
            // Counts matching rows with no filter and no includes.
            return Repository.Query(expression, null, null).Count();
        }

        private static string PropertyPath<TEntity>(Expression<Func<TEntity, object>> expression)
        {
            // Works from the lambda body, such as e.Nav_User in e => e.Nav_User.
            return PropertyPath(expression.Body);
        }

        private static string PropertyPath(Expression expression)
        {
            // Recursively turns a member-access chain into the dotted include path.
            switch (expression)
            {
                case UnaryExpression unary:
                    // Unwraps conversions, such as the boxing Convert added when a value-type
                    // member is returned as object.
                    return PropertyPath(unary.Operand);
                case MemberExpression member:
                    // The chain stops at the lambda parameter, so e.Nav_User yields "Nav_User",
                    // not "e.Nav_User".
                    var parent = member.Expression is ParameterExpression ? null : PropertyPath(member.Expression);
                    return parent == null ? member.Member.Name : parent + "." + member.Member.Name;
                case MethodCallExpression call when call.Method.Name == nameof(Enumerable.Select):
                    // Handles collection navigation. Select's first argument is the source
                    // collection and its second is the per-element lambda, so e =>
                    // e.Nav_ApproveDetails.Select(d => d.Nav_ApproveUser) gives
                    // "Nav_ApproveDetails.Nav_ApproveUser".
                    return PropertyPath(call.Arguments[0]) + "." + PropertyPath(((LambdaExpression)StripQuotes(call.Arguments[1])).Body);
                default:
                    // Any other shape, such as a constant or a call other than Select, throws
                    // ArgumentException; inside SafeExecute this becomes the error message.
                    throw new ArgumentException("不支持的字段表达式：" + expression);
            }
        }

        private static Expression StripQuotes(Expression expression)
        {
            // Removes one unary wrapper, such as a Quote around a lambda, and returns anything
            // else unchanged.
            return expression is UnaryExpression unary ? unary.Operand : expression;
        }

        #endregion

        #region 保存与删除

        protected void UpdateEntityNoCommit<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            // Only queues the entity; nothing is written until a later Commit.
            Repository.Save(new[] { entity });
        }

        protected void UpdateEntityNoCommit<TEntity>(TEntity entity, params string[] fields) where TEntity : EntityBase
        {
            // Saves just the named fields of the entity.
            Repository.SaveFields(entity, fields);
        }

        protected void UpdateEntityNoCommit<TEntity>(TEntity entity, params Expression<Func<TEntity, object>>[] fields) where TEntity : EntityBase
        {
            Repository.SaveFields(entity, fields.Select(RefectConstHelper.Prop));
        }

        protected void UpdateEntity<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            UpdateEntityNoCommit(entity);
            // Commit also writes every change queued earlier in the same request, not only this
            // entity.
            Repository.Commit();
        }

        protected void BantchSaveEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            Repository.Save(entities);
        }

        protected void BantchSaveEntity<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            Repository.Save(entities);
            // Saves and commits in one call, so any other pending changes are committed too.
            Repository.Commit();
        }

        protected void BantchUpdateEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            // Makes the same Repository.Save call as BantchSaveEntityNoCommit and
            // BantchAddEntityNoCommit.
            Repository.Save(entities);
        }

        protected void BantchAddEntityNoCommit<TEntity>(IEnumerable<TEntity> entities) where TEntity : EntityBase
        {
            Repository.Save(entities);
        }

        protected void BantchDeleteEntityNoCommit<TEntity>(IEnumerable<Guid> ids) where TEntity : EntityBase, new()
        {
            // Deletes by ID without loading the entities first; this is written at the next
            // Commit.
            Repository.Delete<TEntity>(ids);
        }

        protected void DeleteEntityNoCommit<TEntity>(TEntity entity) where TEntity : EntityBase, new()
        {
            // Only entity.ID is used; the rest of the entity is ignored.
            Repository.Delete<TEntity>(new[] { entity.ID });
        }

        protected void UnifiedCommit(Action action)
        {
            // Passes the action to Repository.UnifiedCommit, which decides how the changes queued
            // inside it are committed.
            Repository.UnifiedCommit(action);
        }

        #endregion

        #region 生成的增删改查

        protected JsonActionResult<IEnumerable<T>> WitEntities(Expression<Func<T, bool>> expression = null, KeywordFilter filter = null)
        {
            // Unordered list of T matching the expression and filter, post-processed by Select.
            return SafeExecute<IEnumerable<T>>(() => Repository.Select(Repository.Query(expression, filter, null, true).ToList(), filter));
        }

        protected JsonActionResult<IEnumerable<T>> WitOrderEntities(Expression<Func<T, bool>> expression = null, KeywordFilter filter = null)
        {
            // Same as WitEntities, but sorted by filter?.Orders before loading.
            return SafeExecute<IEnumerable<T>>(() => Repository.Select(Repository.Order(Repository.Query(expression, filter, null, true), filter?.Orders).ToList(), filter));
        }

        protected PagedActionResult<T> WitPaged(Expression<Func<T, bool>> expression = null, KeywordPageFilter pageFilter = null)
        {
            // Fill copies only Data and TotalCount from the repository's page into the wrapper's
            // result.
            return SafeGetPagedData(result => Fill(result, Repository.Page(Repository.Query(expression, pageFilter, null, true), pageFilter)));
        }

        protected PagedActionResult<T> WitOrderPaged(Expression<Func<T, bool>> expression = null, KeywordPageFilter pageFilter = null)
        {
            return SafeGetPagedData(result => Fill(result, Repository.Page(Repository.Order(Repository.Query(expression, pageFilter, null, true), pageFilter?.Orders), pageFilter)));
        }

        protected JsonActionResult<T> WitEntity(Expression<Func<T, bool>> expression = null, KeywordFilter filter = null)
        {
            // Take(1) runs before ToList, so at most one row is loaded. Data is null when nothing
            // matches.
            return SafeExecute(() => Repository.Select(Repository.Query(expression, filter, null, true).Take(1).ToList(), filter).FirstOrDefault());
        }

        protected JsonActionResult<bool> WitRealDelete(string id)
        {
            return SafeExecute(() =>
            {
                // A malformed id makes new Guid throw FormatException before Delete or Commit
                // runs, and it is reported as a failure.
                Repository.Delete<T>(new[] { new Guid(id) });
                Repository.Commit();
                return true;
            });
        }

        protected JsonActionResult<bool> WitRealBatchDelete(string ids)
        {
            return SafeExecute(() =>
            {
                // Takes comma-separated IDs, drops empty pieces and trims each one, so "a,,b"
                // gives two IDs. A piece made only of spaces trims to "" and fails new Guid, and
                // then this method never reaches Commit.
                Repository.Delete<T>(ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(e => new Guid(e.Trim())));
                Repository.Commit();
                return true;
            });
        }

        protected JsonActionResult<bool> WitUpdate(T entity)
        {
            return SafeExecute(() =>
            {
                // UpdateEntity commits at once, including any earlier queued changes.
                UpdateEntity(entity);
                return true;
            });
        }

        protected JsonActionResult<bool> WitBantchUpdate(IEnumerable<T> entities)
        {
            return SafeExecute(() =>
            {
                // Saves and commits the whole batch.
                BantchSaveEntity(entities);
                return true;
            });
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        [HttpPost, Route("GetPageEntities")]
        public virtual ActionResult<PagedActionResult<T>> GetPageEntities([FromBody] KeywordPageFilter pageFilter)
        {
            // Exposed as POST GetPageEntities, so the page filter comes from the JSON body. It
            // returns an ordered page over all T with no extra condition. It is virtual, so a
            // derived controller can replace it.
            return WitOrderPaged(null, pageFilter);
        }

        private static void Fill<TResult>(PagedActionResult<TResult> result, PagedActionResult<TResult> page)
        {
            // Only Data and TotalCount are copied; other page fields, such as Sum, are not.
            result.Data = page.Data;
            result.TotalCount = page.TotalCount;
        }

        #endregion
    }

    /// <summary>
    /// 树形数据的接口基类
    /// </summary>
    public class AuthorizeTreeApiController<T> : AuthorizeApiController<T> where T : EntityBase, ITreeEntity, new()
    {
        /// <summary>
        /// 排序后的数据按 PARENT_ID 组成树；上级不在结果中的行作为根
        /// </summary>
        protected JsonActionResult<IEnumerable<TreeNode<T>>> WitTreeOrderEntities(Expression<Func<T, bool>> expression = null, KeywordFilter filter = null)
        {
            // A failure anywhere, including duplicate IDs, returns IsSuccessful false instead of a
            // tree.
            return SafeExecute<IEnumerable<TreeNode<T>>>(() =>
            {
                // Loads the whole ordered result set, and children keep this order under each
                // parent.
                var nodes = Repository.Order(Repository.Query(expression, filter, null, true), filter?.Orders).ToList()
                    .Select(e => new TreeNode<T> { Node = e }).ToList();
                // ToDictionary throws if two rows share an ID.
                var byId = nodes.ToDictionary(e => e.Node.ID);
                var roots = new List<TreeNode<T>>();
                foreach (var node in nodes)
                {
                    // Example: row A has no parent, B's parent is A, and C's parent X is not in
                    // the result. This gives roots A and C, with B under A. Rows whose parents
                    // only point to each other in a loop, such as A to B and B to A, become no
                    // one's root and appear in no returned tree.
                    if (node.Node.PARENT_ID.HasValue && byId.TryGetValue(node.Node.PARENT_ID.Value, out var parent))
                        parent.Children.Add(node);
                    else
                        roots.Add(node);
                }
                // Only roots are returned; deeper nodes are reached through each node's Children.
                return roots;
            });
        }
    }
}
