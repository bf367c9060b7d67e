namespace NORNEZA.MS.Domain.Enums
{
    public enum RiskStateENUM
    {
    }
}
