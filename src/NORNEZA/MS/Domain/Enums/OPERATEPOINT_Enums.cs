namespace NORNEZA.MS.Domain.Enums
{
    public enum OPERATEPOINT_Enums
    {
    }
}
