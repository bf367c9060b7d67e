namespace NORNEZA.Utility
{
    public static class RequestTypeEnum
    {
    }
}
