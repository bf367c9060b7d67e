namespace NORNEZA.Utility
{
    public enum EnumRequestType2
    {
    }
}
