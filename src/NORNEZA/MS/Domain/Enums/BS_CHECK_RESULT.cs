namespace NORNEZA.MS.Domain.Enums
{
    public enum BS_CHECK_RESULT
    {
    }
}
