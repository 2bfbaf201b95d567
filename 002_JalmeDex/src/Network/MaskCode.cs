/*
 * Internal mask codes with fixed values 1 to 4.
 */
namespace Network
{
    internal enum MaskCode
    {
        MASK1=0x1,
        MASK2 = 0x2,
        MASK3 = 0x3,
        MASK4 = 0x4,
    }
}
