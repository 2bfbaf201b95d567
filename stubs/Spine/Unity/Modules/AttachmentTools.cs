// Stand-in for Spine's Unity AttachmentTools: cloning skins and attachments, remapping an attachment to a Sprite, and repacking a skin onto one new material.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity.Modules.AttachmentTools
{
    public static class AttachmentRegionExtensions
    {
        public static AtlasRegion GetRegion(this Attachment attachment)
        {
            if (attachment is RegionAttachment r) return r.RendererObject as AtlasRegion;
            if (attachment is MeshAttachment m) return m.RendererObject as AtlasRegion;
            return null;
        }

        internal static void SetRegion(this Attachment attachment, AtlasRegion region)
        {
            if (attachment is RegionAttachment r) r.RendererObject = region;
            else if (attachment is MeshAttachment m) m.RendererObject = region;
        }
    }

    public static class AttachmentCloneExtensions
    {
        /// <summary>
        /// cloneMeshesAsLinked is ignored here, so a MeshAttachment is always copied. Spine's
        /// AttachmentTools returns a linked mesh clone when it is true.
        /// </summary>
        public static Attachment GetClone(this Attachment o, bool cloneMeshesAsLinked) => o?.Copy();

        // The clone shows the sprite: its region is the sprite's rect on a page drawn with a copy of sourceMaterial.
        public static Attachment GetRemappedClone(this Attachment o, Sprite sprite, Material sourceMaterial, bool premultiplyAlpha = true, bool cloneMeshAsLinked = true, bool useOriginalRegionSize = false)
        {
            var clone = o.GetClone(cloneMeshAsLinked);
            if (sprite == null) return clone;
            // premultiplyAlpha is ignored and the copied material keeps sourceMaterial's texture.
            // Spine's version makes a premultiplied-alpha copy of the sprite's texture when the
            // flag is true, or sets the sprite's texture on the new material when it is false.
            var material = new Material(sourceMaterial) { name = sprite.name };
            var page = new AtlasPage { name = sprite.name, rendererObject = material, width = sprite.texture?.width ?? 0, height = sprite.texture?.height ?? 0 };
            var rect = sprite.rect;
            var region = new AtlasRegion { name = sprite.name, page = page, x = (int)rect.x, y = (int)rect.y, width = (int)rect.width, height = (int)rect.height };
            clone.SetRegion(region);
            if (clone is RegionAttachment r)
            {
                r.Path = sprite.name;
                if (!useOriginalRegionSize)
                {
                    r.Width = rect.width / sprite.pixelsPerUnit;
                    r.Height = rect.height / sprite.pixelsPerUnit;
                }
            }
            return clone;
        }
    }

    public static class SkinUtilities
    {
        public static Skin GetClonedSkin(this Skeleton skeleton, string newSkinName, bool includeDefaultSkin = false, bool cloneAttachments = false, bool cloneMeshesAsLinked = true)
        {
            var newSkin = new Skin(newSkinName);
            var defaultSkin = skeleton.Data.DefaultSkin;
            var activeSkin = skeleton.Skin;
            if (includeDefaultSkin && defaultSkin != null) defaultSkin.CopyTo(newSkin, true, cloneAttachments, cloneMeshesAsLinked);
            if (activeSkin != null) activeSkin.CopyTo(newSkin, true, cloneAttachments, cloneMeshesAsLinked);
            return newSkin;
        }

        public static void Append(this Skin destination, Skin source) => source?.CopyTo(destination, true, false, true);

        public static void CopyTo(this Skin source, Skin destination, bool overwrite, bool cloneAttachments, bool cloneMeshesAsLinked = true)
        {
            foreach (var kv in source.Attachments)
            {
                if (!overwrite && destination.Attachments.ContainsKey(kv.Key)) continue;
                destination.Attachments[kv.Key] = cloneAttachments ? kv.Value.GetClone(cloneMeshesAsLinked) : kv.Value;
            }
        }
    }

    public static class AtlasUtilities
    {
        // Every attachment with a region is cloned onto one new page drawn with outputMaterial (a copy of
        // materialPropertySource showing outputTexture). Textures are blank holders here, so no pixels are copied.
        public static Skin GetRepackedSkin(this Skin o, string newName, Material materialPropertySource, out Material outputMaterial, out Texture2D outputTexture,
            int maxAtlasSize = 1024, int padding = 2, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipmaps = false, bool useOriginalNonrenderables = true)
        {
            outputTexture = new Texture2D(maxAtlasSize, maxAtlasSize, textureFormat, mipmaps) { name = newName };
            outputMaterial = new Material(materialPropertySource) { name = newName };
            var page = new AtlasPage { name = newName, rendererObject = outputMaterial, width = maxAtlasSize, height = maxAtlasSize };
            var newSkin = new Skin(newName);
            var regions = new Dictionary<AtlasRegion, AtlasRegion>();
            foreach (var kv in o.Attachments)
            {
                var region = kv.Value.GetRegion();
                if (region == null)
                {
                    newSkin.Attachments[kv.Key] = useOriginalNonrenderables ? kv.Value : kv.Value.GetClone(true);
                    continue;
                }
                if (!regions.TryGetValue(region, out var repacked))
                    regions[region] = repacked = new AtlasRegion { name = region.name, page = page, width = region.width, height = region.height, rotate = region.rotate };
                var clone = kv.Value.GetClone(true);
                clone.SetRegion(repacked);
                newSkin.Attachments[kv.Key] = clone;
            }
            return newSkin;
        }
    }
}
