/*
 * Integer codes for the x, y and z directions, numbered 0 to 2.
 */
namespace Dramelia
{
    // 動的変更の方向 (GbParametricParam.direction の値)
    public static class Direction
    {
        public const int XDir = 0;
        public const int YDir = 1;
        public const int ZDir = 2;
    }
}
