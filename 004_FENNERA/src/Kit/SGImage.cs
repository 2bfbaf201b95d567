/*
 * Describes an image source without loading it: either a bundled asset name or a remote URL. Both
 * are kept in Url and told apart by Type, and they are created only through the two factories.
 */
namespace FENNERA.Kit
{
    public class SGImage
    {
        /// <summary>
        /// 类型
        /// </summary>
        public enum ImageType
        {
            Bundle,
            RemoteUrl
        }

        public readonly ImageType Type;

        public readonly string Url;

        private SGImage(ImageType type, string url)
        {
            this.Type = type;
            this.Url = url;
        }

        public static SGImage FromBundle(string name)
        {
            return new SGImage(ImageType.Bundle, name);
        }

        public static SGImage FromUrl(string url)
        {
            return new SGImage(ImageType.RemoteUrl, url);
        }
    }
}
