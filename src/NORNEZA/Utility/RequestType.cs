namespace NORNEZA.Utility
{
    public static class RequestType
    {
    }
}
