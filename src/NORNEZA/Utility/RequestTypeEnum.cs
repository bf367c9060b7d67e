namespace NORNEZA.Utility
{
    /// <summary>
    /// 请求来源（请求头 RequestType 的值，DataHelper.GetRequestType 读取）
    /// </summary>
    public static class RequestTypeEnum
    {
        public const int Web = RequestType.Web;

        public const int WEBSERVICE = 3;

        public const int 妥善 = 4;

        public const int 两客一危企业端 = 5;
    }

    /// <summary>
    /// 请求来源：与 RequestTypeEnum 同一组值
    /// </summary>
    public static class RequestType
    {
        public const int Web = 2;

        public const int PC = Web;
    }

    /// <summary>
    /// 请求来源：移动端
    /// </summary>
    public static class APIRequestType
    {
        public const int App = 1;
    }

    /// <summary>
    /// 请求来源：浏览器
    /// </summary>
    public enum EnumRequestType2
    {
        Browser = RequestType.Web,
    }
}
