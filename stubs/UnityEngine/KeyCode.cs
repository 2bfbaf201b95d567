// Stand-in for Unity's KeyCode: the key names and their values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, Alpha0 = 48, A = 97, D = 100, S = 115, V = 118, W,
        RightArrow = 275, LeftArrow, Home = 278, RightControl = 305, LeftControl
    }
}
