// Stand-in for Unity.Mathematics: the math functions the game calls, computed exactly.
namespace Unity.Mathematics
{
    public static class math
    {
        public static int abs(int x) => x < 0 ? -x : x;
    }
}
