/*
 * Resolves SGImage references to textures through a shared cache keyed by type and URL. Remote
 * images are downloaded asynchronously and resource images are loaded at once. In both cases a
 * call that misses the cache returns null, and the texture is returned once a later call finds it
 * cached.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit;
using FENNERA.Kit.Cassowary.Extensions;

namespace FENNERA.Kit.render
{
    internal static class SGImageLoader
    {
        public static Dictionary<string, Texture2D> ImageCache = new Dictionary<string, Texture2D>();

        public static List<string> LoadingCache = new List<string>();

        public static Texture2D GetTexture(SGImage image)
        {
            // 不处理不存在的图片
            if (image == null)
            {
                return null;
            }

            // For example, a remote image at "a.png" uses the key "RemoteUrl:a.png", so the same
            // URL under another type is cached separately.
            string key = image.Type + ":" + image.Url;
            
            if (ImageCache.ContainsKey(key))
            {
                return ImageCache[key];
            }
            // 开始加载 
            if (!LoadingCache.Contains(key))
            {
                if (image.Type == SGImage.ImageType.RemoteUrl)
                {
                    LoadingCache.Add(key);
                    SGHttp.Get_Promise(
                        new SGHttpRequest<byte[]>.Builder()
                            .Url(image.Url)
                            .Build())
                        .WhenComplete((byte[] bytes, SGException err) =>
                        {
                            // Removed on failure as well as success, so the next call requests a
                            // failed or undecodable download again.
                            LoadingCache.Remove(key);
                            if (err != null)
                            {
                                return;
                            }
                            
                            // LoadImage replaces this 2×2 placeholder with the decoded image's
                            // size.
                            Texture2D texture = new Texture2D(2, 2);
                            if (texture.LoadImage(bytes))
                            {
                                ImageCache.Add(key, texture);
                            }
                        }, true);
                } 
                else
                {
                    Texture2D texture = Resources.Load<Texture2D>(image.Url);
                    if (texture != null)
                    {
                        ImageCache.Add(key, texture);
                    }
                }
            }

            return null;
        }

        public static SGSize GetSize(SGImage image)
        {
            Texture2D tex = GetTexture(image);
            if (tex == null)
            {
                return SGSize.Zero; 
            }
            return new SGSize(tex.width, tex.height);
        }
    }
}
