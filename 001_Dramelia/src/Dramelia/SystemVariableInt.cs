namespace Dramelia
{
    // 整数のシステム変数キー
    public enum SystemVariableInt
    {
        OSMODE = VTmp.SnapMode // key 0: the snap bits GbView.snapToSelection and GbSwitchEffector.oSnap read
    }
}
