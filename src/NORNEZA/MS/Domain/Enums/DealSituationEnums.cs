namespace NORNEZA.MS.Domain.Enums
{
    public enum DealSituationEnums
    {
    }
}
