namespace Dramelia
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// フラグの可視化を管理するクラスです。
    /// </summary>
    public enum VisibleFlag
    {
        /// <summary>可視</summary>
        Visible = 0,
        /// <summary>非２Ｄ</summary>
        Invisible2D = 1,
        /// <summary>非３Ｄ</summary>
        Invisible3D = 2,
        /// <summary>不可視</summary>
        Invisible = 4,
        /// <summary>グレー</summary>
        Gray = 8,
        /// <summary>ロック</summary>
        Lock = 0x20,
        /// <summary>システム</summary>
        System = 0x40,
        /// <summary>隠線</summary>
        Hidden = 0x80,
    }
}
