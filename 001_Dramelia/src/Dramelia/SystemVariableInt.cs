namespace Dramelia
{
    // 整数のシステム変数キー
    public enum SystemVariableInt
    {
        OSMODE = 0 // the snap preference bits GbView.snapToSelection and GbSwitchEffector.oSnap read as key 0
    }
}
