// Stand-in for Spine's Unity runtime: SkeletonDataAsset and AtlasAsset, read from a Spine JSON export or from the asset's own lists of bones, slots, skins and animations.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        public Material[] materials = new Material[0];
    }

    // The asset file (.asset, JSON of these fields) names its skeleton either by a Spine JSON export in skeletonJSON,
    // or plainly: {"bones":[{"name":"root"}], "slots":[{"name":"body","bone":"root","attachment":"body"}],
    // "skins":[{"name":"default","attachments":[{"slot":"body","name":"body"}]}],
    // "animations":[{"name":"idle","duration":1.0,"events":[{"name":"hit","time":0.5}]}]}.
    public class SkeletonDataAsset : ScriptableObject
    {
        [Serializable] public class BoneEntry { public string name; public string parent; public float x, y, rotation, scaleX = 1, scaleY = 1, length; }
        [Serializable] public class SlotEntry { public string name; public string bone; public string attachment; }
        [Serializable] public class AttachmentEntry { public string slot; public string name; public string path; public float x, y, rotation, scaleX = 1, scaleY = 1, width, height; }
        [Serializable] public class SkinEntry { public string name; public AttachmentEntry[] attachments = new AttachmentEntry[0]; }
        [Serializable] public class EventKey { public string name; public float time; public int intValue; public float floatValue; public string stringValue; }
        [Serializable] public class AnimationEntry { public string name; public float duration; public EventKey[] events = new EventKey[0]; }

        public AtlasAsset[] atlasAssets = new AtlasAsset[0];
        public float scale = 0.01f;
        public TextAsset skeletonJSON;
        public string[] fromAnimation = new string[0];
        public string[] toAnimation = new string[0];
        public float[] duration = new float[0];
        public float defaultMix;

        public BoneEntry[] bones = new BoneEntry[0];
        public SlotEntry[] slots = new SlotEntry[0];
        public SkinEntry[] skins = new SkinEntry[0];
        public AnimationEntry[] animations = new AnimationEntry[0];

        SkeletonData skeletonData;
        AnimationStateData stateData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData != null) return skeletonData;
            try
            {
                var data = new SkeletonData { Name = name };
                string json = skeletonJSON?.text;
                // A skeletonJSON that is missing, or whose text does not begin with a JSON object,
                // is not an error in this stub. The bones, slots, skins and animations lists are
                // read instead, unlike Spine, which logs an error when no skeleton file is set.
                if (!string.IsNullOrWhiteSpace(json) && json.TrimStart().StartsWith("{")) SkeletonJsonReader.Read(json, data, scale);
                else ReadFields(data);
                if (data.Bones.Count == 0) data.AddBone("root", null);
                LinkRegions(data);
                skeletonData = data;
            }
            catch (Exception e)
            {
                if (!quiet) Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + e.Message);
                return null;
            }
            stateData = new AnimationStateData(skeletonData) { DefaultMix = defaultMix };
            for (int i = 0, n = Math.Min(fromAnimation.Length, Math.Min(toAnimation.Length, duration.Length)); i < n; i++)
            {
                if (string.IsNullOrEmpty(fromAnimation[i]) || string.IsNullOrEmpty(toAnimation[i])) continue;
                var from = skeletonData.FindAnimation(fromAnimation[i]);
                var to = skeletonData.FindAnimation(toAnimation[i]);
                if (from != null && to != null) stateData.SetMix(from, to, duration[i]);
            }
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData != null) return stateData;
            GetSkeletonData(false);
            return stateData;
        }

        void ReadFields(SkeletonData data)
        {
            foreach (var b in bones ?? new BoneEntry[0])
            {
                var bd = data.AddBone(b.name, b.parent);
                bd.X = b.x; bd.Y = b.y; bd.Rotation = b.rotation; bd.ScaleX = b.scaleX; bd.ScaleY = b.scaleY; bd.Length = b.length;
            }
            if (data.Bones.Count == 0) data.AddBone("root", null);
            foreach (var s in slots ?? new SlotEntry[0]) data.AddSlot(s.name, s.bone, string.IsNullOrEmpty(s.attachment) ? null : s.attachment);
            foreach (var sk in skins ?? new SkinEntry[0])
            {
                var skin = data.GetOrAddSkin(string.IsNullOrEmpty(sk.name) ? "default" : sk.name);
                foreach (var a in sk.attachments ?? new AttachmentEntry[0])
                {
                    int slotIndex = data.FindSlotIndex(a.slot ?? "");
                    if (slotIndex < 0) continue;
                    skin.AddAttachment(slotIndex, a.name, new RegionAttachment(a.name)
                    {
                        Path = string.IsNullOrEmpty(a.path) ? a.name : a.path,
                        X = a.x, Y = a.y, Rotation = a.rotation, ScaleX = a.scaleX, ScaleY = a.scaleY, Width = a.width, Height = a.height,
                    });
                }
            }
            // A skeleton listed without skins still shows each slot's setup attachment.
            if (data.DefaultSkin == null)
            {
                var skin = data.GetOrAddSkin("default");
                foreach (var s in data.Slots)
                    if (s.AttachmentName != null && skin.GetAttachment(s.Index, s.AttachmentName) == null)
                        skin.AddAttachment(s.Index, s.AttachmentName, new RegionAttachment(s.AttachmentName) { Path = s.AttachmentName });
            }
            foreach (var an in animations ?? new AnimationEntry[0])
            {
                var keys = new List<Event>();
                foreach (var k in an.events ?? new EventKey[0])
                {
                    var ed = data.GetOrAddEvent(k.name);
                    keys.Add(new Event(k.time, ed) { Int = k.intValue, Float = k.floatValue, String = k.stringValue ?? ed.String });
                }
                data.Animations.Add(Animation.WithEvents(an.name, an.duration, keys));
            }
        }

        // Region attachments sit on the first atlas page, whose renderer object is the atlas asset's first material.
        void LinkRegions(SkeletonData data)
        {
            Material material = null;
            if (atlasAssets != null)
                foreach (var aa in atlasAssets)
                    if (aa != null && aa.materials != null && aa.materials.Length > 0 && aa.materials[0] != null) { material = aa.materials[0]; break; }
            var page = new AtlasPage { name = material == null ? null : material.name, rendererObject = material };
            // Every region and mesh attachment gets a region named by its path, and all of them
            // share one page. This differs from Spine's atlas loader, which throws when the atlas
            // has no region of that name.
            foreach (var skin in data.Skins)
                foreach (var a in skin.Attachments.Values)
                    if (a is RegionAttachment r && r.RendererObject == null) r.RendererObject = new AtlasRegion { name = r.Path ?? r.Name, page = page, width = (int)r.Width, height = (int)r.Height };
                    else if (a is MeshAttachment m && m.RendererObject == null) m.RendererObject = new AtlasRegion { name = m.Path ?? m.Name, page = page };
        }
    }

    // Reads the parts of a Spine JSON export that the stand-in keeps: bones, slots, skins' attachments, events,
    // and each animation's event keys and duration (its last key time across every timeline).
    static class SkeletonJsonReader
    {
        public static void Read(string json, SkeletonData data, float scale)
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // The skeleton block is parsed but nothing is taken from it, unlike Spine, which reads
            // the skeleton's hash, version and size from it.
            if (root.TryGetProperty("skeleton", out var sk))
            {
            }
            if (root.TryGetProperty("bones", out var bones))
                foreach (var b in bones.EnumerateArray())
                {
                    var bd = data.AddBone(Str(b, "name"), Str(b, "parent"));
                    bd.Length = Num(b, "length", 0) * scale;
                    bd.X = Num(b, "x", 0) * scale;
                    bd.Y = Num(b, "y", 0) * scale;
                    bd.Rotation = Num(b, "rotation", 0);
                    bd.ScaleX = Num(b, "scaleX", 1);
                    bd.ScaleY = Num(b, "scaleY", 1);
                }
            if (root.TryGetProperty("slots", out var slots))
                foreach (var s in slots.EnumerateArray())
                {
                    var sd = data.AddSlot(Str(s, "name"), Str(s, "bone"), Str(s, "attachment"));
                    var color = Str(s, "color");
                    if (color != null && color.Length >= 8)
                    {
                        sd.R = Hex(color, 0); sd.G = Hex(color, 1); sd.B = Hex(color, 2); sd.A = Hex(color, 3);
                    }
                }
            if (root.TryGetProperty("skins", out var skins))
            {
                if (skins.ValueKind == JsonValueKind.Array)
                {
                    foreach (var s in skins.EnumerateArray())
                        if (s.TryGetProperty("attachments", out var atts)) ReadSkin(data, data.GetOrAddSkin(Str(s, "name")), atts, scale);
                }
                else if (skins.ValueKind == JsonValueKind.Object)
                    foreach (var s in skins.EnumerateObject()) ReadSkin(data, data.GetOrAddSkin(s.Name), s.Value, scale);
            }
            if (root.TryGetProperty("events", out var events) && events.ValueKind == JsonValueKind.Object)
                foreach (var e in events.EnumerateObject())
                {
                    var ed = data.GetOrAddEvent(e.Name);
                    ed.Int = (int)Num(e.Value, "int", 0);
                    ed.Float = Num(e.Value, "float", 0);
                    ed.String = Str(e.Value, "string") ?? "";
                }
            if (root.TryGetProperty("animations", out var anims) && anims.ValueKind == JsonValueKind.Object)
                foreach (var a in anims.EnumerateObject())
                {
                    // Only event keys become timelines here. Bone, slot and other timelines add
                    // nothing but their key times to the duration, unlike Spine, which builds
                    // every timeline.
                    var keys = new List<Event>();
                    if (a.Value.TryGetProperty("events", out var evs) && evs.ValueKind == JsonValueKind.Array)
                        foreach (var k in evs.EnumerateArray())
                        {
                            var ed = data.FindEvent(Str(k, "name") ?? "") ?? throw new Exception("Event not found: " + Str(k, "name"));
                            keys.Add(new Event(Num(k, "time", 0), ed)
                            {
                                Int = (int)Num(k, "int", ed.Int),
                                Float = Num(k, "float", ed.Float),
                                String = Str(k, "string") ?? ed.String,
                            });
                        }
                    data.Animations.Add(Animation.WithEvents(a.Name, MaxTime(a.Value), keys));
                }
        }

        static void ReadSkin(SkeletonData data, Skin skin, JsonElement slotMap, float scale)
        {
            foreach (var slot in slotMap.EnumerateObject())
            {
                int slotIndex = data.FindSlotIndex(slot.Name);
                if (slotIndex < 0) throw new Exception("Slot not found: " + slot.Name);
                foreach (var entry in slot.Value.EnumerateObject())
                {
                    var a = entry.Value;
                    string name = Str(a, "name") ?? entry.Name;
                    string path = Str(a, "path") ?? name;
                    // An attachment of any other type, such as a bounding box, point, path or
                    // clipping attachment, is dropped without error. Spine builds these types.
                    switch (Str(a, "type") ?? "region")
                    {
                        case "region":
                            skin.AddAttachment(slotIndex, entry.Name, new RegionAttachment(name)
                            {
                                Path = path,
                                X = Num(a, "x", 0) * scale, Y = Num(a, "y", 0) * scale, Rotation = Num(a, "rotation", 0),
                                ScaleX = Num(a, "scaleX", 1), ScaleY = Num(a, "scaleY", 1),
                                Width = Num(a, "width", 32) * scale, Height = Num(a, "height", 32) * scale,
                            });
                            break;
                        case "mesh":
                        case "linkedmesh":
                        case "skinnedmesh":
                        case "weightedmesh":
                            skin.AddAttachment(slotIndex, entry.Name, new MeshAttachment(name) { Path = path });
                            break;
                    }
                }
            }
        }

        static float MaxTime(JsonElement e)
        {
            float max = 0;
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var p in e.EnumerateObject())
                        max = p.Name == "time" && p.Value.ValueKind == JsonValueKind.Number ? Math.Max(max, (float)p.Value.GetDouble()) : Math.Max(max, MaxTime(p.Value));
                    break;
                case JsonValueKind.Array:
                    foreach (var x in e.EnumerateArray()) max = Math.Max(max, MaxTime(x));
                    break;
            }
            return max;
        }

        static string Str(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        static float Num(JsonElement e, string key, float fallback) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : fallback;
        static float Hex(string hex, int i) => Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
    }
}
