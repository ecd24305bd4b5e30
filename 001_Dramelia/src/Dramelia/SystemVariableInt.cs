namespace Dramelia
{
    // 整数のシステム変数キー (VReg の値と同じ)
    public enum SystemVariableInt
    {
        OSMODE = VReg.ObjectSnap
    }
}
