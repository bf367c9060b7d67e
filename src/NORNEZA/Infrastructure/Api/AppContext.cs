/*
 * Holds the logged-in user's session for the current request in an AsyncLocal, so each
 * asynchronous flow sees its own value and services can read it without it being passed in.
 */
namespace NORNEZA.Infrastructure.Api
{
    /// <summary>
    /// 当前登录用户的会话信息
    /// </summary>
    public class SessionInfo
    {
        public Guid? UserID { get; set; }

        public string UserName { get; set; }

        public Guid? DepartmentID { get; set; }

        public Guid? OrgId { get; set; }

        /// <summary>
        /// 用户所属部门的矿山类型（逗号分隔）
        /// </summary>
        public string MineType { get; set; }
    }

    /// <summary>
    /// 当前请求的上下文
    /// </summary>
    public static class AppContext
    {
        /// <summary>
        /// A flow that was never given a session reads null, so readers use ?. on CurrentSession; a
        /// value set inside an awaited child call does not flow back to its caller.
        /// </summary>
        private static readonly AsyncLocal<SessionInfo> session = new AsyncLocal<SessionInfo>();

        /// <summary>
        /// 当前请求的会话，由登录服务在请求开始时填写
        /// </summary>
        public static SessionInfo CurrentSession
        {
            get { return session.Value; }
            set { session.Value = value; }
        }
    }
}
