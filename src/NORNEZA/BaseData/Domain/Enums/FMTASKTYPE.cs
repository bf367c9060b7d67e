namespace NORNEZA.BaseData.Domain.Enums
{
    public enum FMTASKTYPE
    {
    }
}
