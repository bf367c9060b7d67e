namespace NORNEZA.MS.Domain.Enums
{
    public enum BSRISKSUBMITSTATE
    {
    }
}
