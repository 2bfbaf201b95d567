/*
 * Plain data object that pairs an S6RoomType with an ore count.
 */
namespace Season6
{
    public class S6RoomData
    {
        public S6RoomType type;
        public int oreCount;
    }
}
