// Stand-in for the renderer's native image record (RFImage): size, bytes per pixel and a pointer
// to tightly packed rows of 8-bit channels (BGR or BGRA, top row first).
public unsafe struct RFImage
{
    public int width;
    public int height;
    public int bytesPerPixel;
    public byte* pixels;
}
