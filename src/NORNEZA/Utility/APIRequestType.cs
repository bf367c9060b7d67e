namespace NORNEZA.Utility
{
    public static class APIRequestType
    {
    }
}
