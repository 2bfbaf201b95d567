// Stand-in for the Spine runtime: the setup data of a skeleton (bones, slots, skins, events, animations with durations), looked up by name.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        internal readonly ExposedList<BoneData> bones = new ExposedList<BoneData>();
        internal readonly ExposedList<SlotData> slots = new ExposedList<SlotData>();
        internal readonly ExposedList<Skin> skins = new ExposedList<Skin>();
        internal readonly ExposedList<EventData> events = new ExposedList<EventData>();
        internal readonly ExposedList<Animation> animations = new ExposedList<Animation>();

        public string Name { get; set; }
        public ExposedList<BoneData> Bones => bones;
        public ExposedList<SlotData> Slots => slots;
        public ExposedList<Skin> Skins => skins;
        public Skin DefaultSkin { get; set; }
        public ExposedList<Animation> Animations => animations;

        public BoneData FindBone(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException(nameof(boneName));
            return bones.Find(b => b.Name == boneName);
        }

        public int FindBoneIndex(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException(nameof(boneName));
            for (int i = 0; i < bones.Count; i++) if (bones.Items[i].Name == boneName) return i;
            return -1;
        }

        public int FindSlotIndex(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException(nameof(slotName));
            for (int i = 0; i < slots.Count; i++) if (slots.Items[i].Name == slotName) return i;
            return -1;
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName));
            return skins.Find(s => s.Name == skinName);
        }

        public EventData FindEvent(string eventDataName)
        {
            if (eventDataName == null) throw new ArgumentNullException(nameof(eventDataName));
            return events.Find(e => e.Name == eventDataName);
        }

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            return animations.Find(a => a.Name == animationName);
        }

        public override string ToString() => Name ?? base.ToString();

        // Builders used by the readers (SkeletonDataAsset fields, Spine JSON export).
        internal BoneData AddBone(string name, string parentName)
        {
            // An unknown parent name leaves the bone without a parent, so it becomes a root bone.
            // Spine's JSON reader instead throws when a bone's parent is not found.
            var parent = parentName == null ? null : FindBone(parentName);
            var b = new BoneData(bones.Count, name, parent);
            bones.Add(b);
            return b;
        }

        internal SlotData AddSlot(string name, string boneName, string attachment)
        {
            // A null or unknown bone name falls back to the first bone, or to a new bone named
            // root when there are no bones yet. Spine's JSON reader instead throws when a slot's
            // bone is not found.
            var bone = (boneName == null ? null : FindBone(boneName)) ?? (bones.Count > 0 ? bones.Items[0] : AddBone("root", null));
            var s = new SlotData(slots.Count, name, bone) { AttachmentName = attachment };
            slots.Add(s);
            return s;
        }

        internal Skin GetOrAddSkin(string name)
        {
            var s = FindSkin(name);
            if (s == null) { s = new Skin(name); skins.Add(s); }
            if (name == "default") DefaultSkin = s;
            return s;
        }

        internal EventData GetOrAddEvent(string name)
        {
            var e = FindEvent(name);
            if (e == null) { e = new EventData(name); events.Add(e); }
            return e;
        }
    }

    public class BoneData
    {
        public BoneData(int index, string name, BoneData parent)
        {
            if (index < 0) throw new ArgumentException("index must be >= 0", nameof(index));
            Index = index;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Parent = parent;
        }

        public int Index { get; }
        public string Name { get; }
        public BoneData Parent { get; }
        public float Length { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public override string ToString() => Name;
    }

    public class SlotData
    {
        public SlotData(int index, string name, BoneData boneData)
        {
            // Unlike Spine's SlotData, which throws ArgumentException for a negative index, this
            // stub accepts any index.
            Index = index;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            BoneData = boneData ?? throw new ArgumentNullException(nameof(boneData));
        }

        public int Index { get; }
        public string Name { get; }
        public BoneData BoneData { get; }
        public string AttachmentName { get; set; }
        public float R { get; set; } = 1;
        public float G { get; set; } = 1;
        public float B { get; set; } = 1;
        public float A { get; set; } = 1;
        public override string ToString() => Name;
    }

    public class EventData
    {
        public EventData(string name) => Name = name ?? throw new ArgumentNullException(nameof(name));

        public string Name { get; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; } = "";
        public override string ToString() => Name;
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Time = time;
            Int = data.Int;
            Float = data.Float;
            String = data.String;
        }

        public EventData Data { get; }
        public float Time { get; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }
        public override string ToString() => Data.Name;
    }

    // An animation keeps its duration and its timelines; only the event timeline is kept here (bone and slot keys are not posed).
    public class Animation
    {
        public Animation(string name, ExposedList<Timeline> timelines, float duration)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null.");
            Timelines = timelines ?? throw new ArgumentNullException(nameof(timelines), "timelines cannot be null.");
            Duration = duration;
        }

        public string Name { get; }
        public ExposedList<Timeline> Timelines { get; set; }
        public float Duration { get; set; }

        internal static Animation WithEvents(string name, float duration, List<Event> keys)
        {
            var timelines = new ExposedList<Timeline>();
            if (keys.Count > 0)
            {
                keys.Sort((a, b) => a.Time.CompareTo(b.Time));
                var t = new EventTimeline(keys.Count);
                for (int i = 0; i < keys.Count; i++) t.SetFrame(i, keys[i]);
                timelines.Add(t);
            }
            return new Animation(name, timelines, duration);
        }

        // Events keyed in (lastTime, time]; a looping animation wraps both times into its duration first.
        internal void CollectEvents(float lastTime, float time, bool loop, List<Event> fired)
        {
            if (loop && Duration != 0)
            {
                time %= Duration;
                if (lastTime > 0) lastTime %= Duration;
            }
            for (int i = 0; i < Timelines.Count; i++)
                if (Timelines.Items[i] is EventTimeline et) et.Collect(lastTime, time, fired);
        }

        public override string ToString() => Name;
    }

    public interface Timeline
    {
    }

    public class EventTimeline : Timeline
    {
        public EventTimeline(int frameCount)
        {
            Frames = new float[frameCount];
            Events = new Event[frameCount];
        }

        public float[] Frames { get; }
        public Event[] Events { get; }

        public void SetFrame(int frameIndex, Event e)
        {
            Frames[frameIndex] = e.Time;
            Events[frameIndex] = e;
        }

        // As Spine's event timeline: a wrapped loop (lastTime > time) fires the tail of the animation first.
        internal void Collect(float lastTime, float time, List<Event> fired)
        {
            int n = Frames.Length;
            if (n == 0) return;
            if (lastTime > time)
            {
                Collect(lastTime, int.MaxValue, fired);
                lastTime = -1f;
            }
            else if (lastTime >= Frames[n - 1]) return;
            if (time < Frames[0]) return;
            int frame = 0;
            if (lastTime >= Frames[0])
                while (frame < n && Frames[frame] <= lastTime) frame++;
            for (; frame < n && time >= Frames[frame]; frame++) fired.Add(Events[frame]);
        }
    }
}
