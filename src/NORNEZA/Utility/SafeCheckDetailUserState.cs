namespace NORNEZA.Utility
{
    public enum SafeCheckDetailUserState
    {
    }
}
