namespace NORNEZA.MS.Domain.Enums
{
    public enum BS_FORMDY_ZG_GCZ
    {
    }
}
