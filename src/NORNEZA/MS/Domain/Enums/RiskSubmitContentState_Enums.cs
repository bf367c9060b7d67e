namespace NORNEZA.MS.Domain.Enums
{
    public enum RiskSubmitContentState_Enums
    {
    }
}
