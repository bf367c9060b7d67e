namespace NORNEZA.MS.Domain.Enums.BS
{
    public enum ProblemInitiatorTypeEnum
    {
    }
}
