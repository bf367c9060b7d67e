namespace NORNEZA.MS.Domain.Enums
{
    public enum BS_RISK_DealSituation
    {
    }
}
