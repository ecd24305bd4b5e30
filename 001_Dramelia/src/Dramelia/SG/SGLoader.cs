/*
 * A class with only a private constructor and no other members, so no code outside it can create
 * one.
 */
using Dramelia.StPL;

namespace Dramelia.SG
{
    /// <summary>
    /// SGデータベースローダークラス
    /// </summary>
    public class SGLoader
    {
        private SGLoader()
        { ;}
    }
}
