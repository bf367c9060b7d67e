namespace NORNEZA.MS.Domain.Enums
{
    public enum SUBMIT_TYPE
    {
    }
}
