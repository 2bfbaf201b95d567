// Stand-in for the Spine runtime: atlas pages and regions, holders of the page's renderer object (the Unity material).
namespace Spine
{
    public class AtlasPage
    {
        public string name;
        public object rendererObject;
        public int width, height;
        public override string ToString() => name;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
        public string name;
        public int x, y, width, height;
        public bool rotate;
        public override string ToString() => name;
    }
}
