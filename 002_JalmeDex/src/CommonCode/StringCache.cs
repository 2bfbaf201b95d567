/*
 * Two holders pairing a cached string or string array with a float LastUseTime.
 */
namespace CommonCode {
    public class StringCache {
        public string Value;

        public float LastUseTime;
    }

    public class StringArrayCache {
        public string[] Value;

        public float LastUseTime;
    }
}
