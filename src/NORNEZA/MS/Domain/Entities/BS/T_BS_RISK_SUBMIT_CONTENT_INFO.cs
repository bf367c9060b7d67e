/*
 * Carries one grouped row of hazard items with its area, check content, descriptions, level and a
 * COUNTRISK count. It has no base class and no mapping attributes, and QID keeps the question id
 * that also leads the string ID.
 */
namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>隐患上报明细统计（按区域、检查内容、问题分组；不是表）</summary>
    public class T_BS_RISK_SUBMIT_CONTENT_INFO
    {
        /// <summary>组合键：问题ID_区域ID_检查内容_描述_等级</summary>
        public string ID { get; set; }

        public Guid? AREA_ID { get; set; }

        public string AREANAME { get; set; }

        public string CHECKCONTENT { get; set; }

        public string DESCREPTION { get; set; }

        public string DESCREPTIONNEW { get; set; }

        public int? QUESTION_LEVEL { get; set; }

        public int COUNTRISK { get; set; }

        public Guid QID { get; set; }

        /// <summary>隐患等级（显示用）</summary>
        public string QUESTION_LEVEL_SHOW { get; set; }
    }
}
