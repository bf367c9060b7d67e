/*
 * Holds the copy recipients of an approval flow, each one a user ID with its IsToDoTask flag.
 */
namespace NORNEZA.BS.Services.Flow
{
    /// <summary>
    /// 审批流的展示对象：抄送人
    /// </summary>
    public class ShowObjectFlow
    {
        /// <summary>
        /// Starts as an empty list, so callers can add to it without checking for null.
        /// </summary>
        public List<FlowCCMan> CCMans { get; set; } = new List<FlowCCMan>();
    }

    /// <summary>
    /// 抄送人
    /// </summary>
    public class FlowCCMan
    {
        public Guid UserId { get; set; }

        public bool IsToDoTask { get; set; }
    }
}
