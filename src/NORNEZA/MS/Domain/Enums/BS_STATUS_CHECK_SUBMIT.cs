namespace NORNEZA.MS.Domain.Enums
{
    public enum BS_STATUS_CHECK_SUBMIT
    {
    }
}
