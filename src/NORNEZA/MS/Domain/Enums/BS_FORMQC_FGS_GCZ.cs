namespace NORNEZA.MS.Domain.Enums
{
    public enum BS_FORMQC_FGS_GCZ
    {
    }
}
