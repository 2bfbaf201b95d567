namespace FENNERA.Kit
{
    public static class SGObjectExtension
    {
        /// <summary>
        /// A copy made through JSON (public fields and properties); types with their own
        /// MutableCopy use theirs.
        /// </summary>
        public static T MutableCopy<T>(this T obj) where T : class
        {
            return SGTools.MutableCopy(obj);
        }
    }
}
