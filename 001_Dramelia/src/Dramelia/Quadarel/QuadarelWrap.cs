/*
 * Declares the result codes and callbacks of a wrapping operation: WrapStatus is a byte-sized
 * code, and the two delegates report progress and hand out boxes by index with their min and max
 * corners.
 */
namespace Dramelia.Quadarel
{
    using StPL;
    
    public enum WrapStatus : byte
    {
        /// <summary>
        /// Zero is the only code for a run that ended without error.
        /// </summary>
        WrapErr_None = 0,
        WrapErr_MakeTriangles = 1,
        WrapErr_MakeTrianglesHole = 2,
        WrapErr_MakeTrianglesShell = 3,
        WrapErr_CreatSetOfTriangles = 4,
        WrapErr_CreatSetOfTrianglesHole = 5,
        WrapErr_CreatSetOfTrianglesShell = 6,
        WrapErr_ConvertToOctree = 7,
        WrapErr_ConvertToOctreeHole = 8,
        WrapErr_ConvertToOctreeShell = 9,
        WrapErr_TurnInnerWhitePixelsBlack = 10,
        WrapErr_TurnInnerWhitePixelsBlackHole = 11,
        WrapErr_TurnInnerWhitePixelsBlackHole2 = 12,
        WrapErr_TurnInnerWhitePixelsBlackShell = 13,
        WrapErr_TurnInnerWhitePixelsWhite = 14,
        WrapErr_TurnInnerWhitePixelsWhiteHole = 15,
        WrapErr_SubtractHoleFromBody = 16,
        WrapErr_MakeWrappingTriangles = 17,
        WrapErr_CountWrappingTriangles = 18,
        WrapErr_OutputTrianglesException = 19,
        WrapErr_WrapOutOfMemory = 20,
        WrapErr_WrapOtherOperation = 21,
        /// <summary>
        /// WrapQuit stands apart from the WrapErr codes and has the largest value.
        /// </summary>
        WrapQuit = 22,
    }

    public delegate void ProgressFunc(double percentage, int flag);

    public delegate void OutputVoxelBoxesFunc(int index, Ge3dPoint min, Ge3dPoint max);
}
