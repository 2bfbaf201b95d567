// Stand-in for the Spine runtime: a skeleton instance (bones with world transforms, slots with attachments, the skin) that holds what is set on it.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        readonly ExposedList<Bone> bones = new ExposedList<Bone>();
        readonly ExposedList<Slot> slots = new ExposedList<Slot>();
        readonly ExposedList<Slot> drawOrder = new ExposedList<Slot>();
        Skin skin;

        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data), "data cannot be null.");
            foreach (var bd in data.Bones)
            {
                var parent = bd.Parent == null ? null : bones.Items[bd.Parent.Index];
                var bone = new Bone(bd, this, parent);
                parent?.children.Add(bone);
                bones.Add(bone);
            }
            foreach (var sd in data.Slots)
            {
                var slot = new Slot(sd, bones.Items[sd.BoneData.Index]);
                slots.Add(slot);
                drawOrder.Add(slot);
            }
            SetToSetupPose();
            UpdateWorldTransform();
        }

        public SkeletonData Data { get; }
        public ExposedList<Slot> Slots => slots;
        public ExposedList<Slot> DrawOrder => drawOrder;
        public Skin Skin { get => skin; set => SetSkin(value); }
        public float R { get; set; } = 1;
        public float G { get; set; } = 1;
        public float B { get; set; } = 1;
        public float A { get; set; } = 1;
        public float X { get; set; }
        public float Y { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float Time { get; set; }

        public bool FlipX { get => ScaleX < 0; set => ScaleX = Math.Abs(ScaleX) * (value ? -1 : 1); }

        public void Update(float delta) => Time += delta;

        public void UpdateWorldTransform()
        {
            // Each bone here takes its parent's full rotation, scale and skew, with no shear and
            // no IK, transform or path constraints; Spine also honours each bone's transform mode
            // and runs constraints through its update cache.
            for (int i = 0; i < bones.Count; i++) bones.Items[i].UpdateWorldTransform();
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            for (int i = 0; i < bones.Count; i++) bones.Items[i].SetToSetupPose();
        }

        public void SetSlotsToSetupPose()
        {
            drawOrder.Clear();
            for (int i = 0; i < slots.Count; i++) drawOrder.Add(slots.Items[i]);
            for (int i = 0; i < slots.Count; i++) slots.Items[i].SetToSetupPose();
        }

        public Bone FindBone(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException(nameof(boneName));
            return bones.Find(b => b.Data.Name == boneName);
        }

        public int FindBoneIndex(string boneName) => Data.FindBoneIndex(boneName);

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException(nameof(slotName));
            return slots.Find(s => s.Data.Name == slotName);
        }

        public int FindSlotIndex(string slotName) => Data.FindSlotIndex(slotName);

        public void SetSkin(string skinName)
        {
            var found = Data.FindSkin(skinName);
            if (found == null) throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            SetSkin(found);
        }

        // Attachments of the old skin that are showing are swapped for the new skin's namesakes; with no old skin,
        // each slot shows the new skin's attachment for its setup attachment name.
        public void SetSkin(Skin newSkin)
        {
            if (newSkin == skin) return;
            if (newSkin != null)
            {
                if (skin != null) newSkin.AttachAll(this, skin);
                else
                    for (int i = 0; i < slots.Count; i++)
                    {
                        var slot = slots.Items[i];
                        var name = slot.Data.AttachmentName;
                        if (name == null) continue;
                        var a = newSkin.GetAttachment(i, name);
                        if (a != null) slot.Attachment = a;
                    }
            }
            skin = newSkin;
        }

        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) throw new ArgumentNullException(nameof(attachmentName));
            if (skin != null)
            {
                var a = skin.GetAttachment(slotIndex, attachmentName);
                if (a != null) return a;
            }
            return Data.DefaultSkin?.GetAttachment(slotIndex, attachmentName);
        }

        public override string ToString() => Data.Name ?? base.ToString();
    }

    public class Bone
    {
        internal readonly ExposedList<Bone> children = new ExposedList<Bone>();

        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Skeleton = skeleton ?? throw new ArgumentNullException(nameof(skeleton));
            Parent = parent;
            SetToSetupPose();
        }

        public BoneData Data { get; }
        public Skeleton Skeleton { get; }
        public Bone Parent { get; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float A { get; private set; }
        public float B { get; private set; }
        public float C { get; private set; }
        public float D { get; private set; }
        public float WorldX { get; private set; }
        public float WorldY { get; private set; }
        public float WorldRotationX => (float)(Math.Atan2(C, A) * 180 / Math.PI);

        public void SetToSetupPose()
        {
            X = Data.X;
            Y = Data.Y;
            Rotation = Data.Rotation;
            ScaleX = Data.ScaleX;
            ScaleY = Data.ScaleY;
        }

        // Parents come before children in the skeleton's bone order, so one pass in that order suffices.
        public void UpdateWorldTransform()
        {
            double r = Rotation * Math.PI / 180, ry = (Rotation + 90) * Math.PI / 180;
            float la = (float)Math.Cos(r) * ScaleX, lb = (float)Math.Cos(ry) * ScaleY;
            float lc = (float)Math.Sin(r) * ScaleX, ld = (float)Math.Sin(ry) * ScaleY;
            if (Parent == null)
            {
                float sx = Skeleton.ScaleX, sy = Skeleton.ScaleY;
                A = la * sx; B = lb * sx; C = lc * sy; D = ld * sy;
                WorldX = X * sx + Skeleton.X;
                WorldY = Y * sy + Skeleton.Y;
                return;
            }
            var p = Parent;
            WorldX = p.A * X + p.B * Y + p.WorldX;
            WorldY = p.C * X + p.D * Y + p.WorldY;
            A = p.A * la + p.B * lc; B = p.A * lb + p.B * ld;
            C = p.C * la + p.D * lc; D = p.C * lb + p.D * ld;
        }

        public override string ToString() => Data.Name;
    }

    public class Slot
    {
        Attachment attachment;

        /// <summary>
        /// Unlike Spine's Slot, this constructor does not call SetToSetupPose, so a slot built on
        /// its own keeps white color and no attachment until that runs; the Skeleton constructor
        /// runs it for every slot.
        /// </summary>
        public Slot(SlotData data, Bone bone)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Bone = bone ?? throw new ArgumentNullException(nameof(bone));
        }

        public SlotData Data { get; }
        public Bone Bone { get; }
        public Skeleton Skeleton => Bone.Skeleton;
        public float R { get; set; } = 1;
        public float G { get; set; } = 1;
        public float B { get; set; } = 1;
        public float A { get; set; } = 1;
        public float AttachmentTime { get; set; }

        public Attachment Attachment
        {
            get => attachment;
            set
            {
                if (attachment == value) return;
                attachment = value;
                AttachmentTime = Skeleton.Time;
            }
        }

        public void SetToSetupPose()
        {
            R = Data.R; G = Data.G; B = Data.B; A = Data.A;
            // When the setup attachment is already showing, the setter returns early and
            // AttachmentTime keeps its old value; Spine clears the attachment first, so the time
            // always resets to the skeleton's Time.
            Attachment = Data.AttachmentName == null ? null : Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
        }

        public override string ToString() => Data.Name;
    }

    public class Skin
    {
        readonly Dictionary<AttachmentKeyTuple, Attachment> attachments = new Dictionary<AttachmentKeyTuple, Attachment>();

        public Skin(string name) => Name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null.");

        public string Name { get; }
        public Dictionary<AttachmentKeyTuple, Attachment> Attachments => attachments;

        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            if (attachment == null) throw new ArgumentNullException(nameof(attachment), "attachment cannot be null.");
            attachments[new AttachmentKeyTuple(slotIndex, name)] = attachment;
        }

        public void SetAttachment(int slotIndex, string name, Attachment attachment) => AddAttachment(slotIndex, name, attachment);

        public Attachment GetAttachment(int slotIndex, string name)
            => attachments.TryGetValue(new AttachmentKeyTuple(slotIndex, name), out var a) ? a : null;

        public void Clear() => attachments.Clear();

        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (var kv in oldSkin.attachments)
            {
                int slotIndex = kv.Key.slotIndex;
                if (slotIndex < 0 || slotIndex >= skeleton.Slots.Count) continue;
                var slot = skeleton.Slots.Items[slotIndex];
                if (slot.Attachment != kv.Value) continue;
                var a = GetAttachment(slotIndex, kv.Key.name);
                if (a != null) slot.Attachment = a;
            }
        }

        public override string ToString() => Name;

        public struct AttachmentKeyTuple : IEquatable<AttachmentKeyTuple>
        {
            public readonly int slotIndex;
            public readonly string name;

            public AttachmentKeyTuple(int slotIndex, string name)
            {
                this.slotIndex = slotIndex;
                this.name = name;
            }

            public bool Equals(AttachmentKeyTuple other) => slotIndex == other.slotIndex && string.Equals(name, other.name, StringComparison.Ordinal);
            public override bool Equals(object obj) => obj is AttachmentKeyTuple o && Equals(o);
            public override int GetHashCode() => HashCode.Combine(slotIndex, name);
        }
    }

    public abstract class Attachment
    {
        protected Attachment(string name) => Name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null");

        public string Name { get; }
        public abstract Attachment Copy();
        public override string ToString() => Name;
    }

    public class RegionAttachment : Attachment
    {
        public RegionAttachment(string name) : base(name) { }

        public string Path { get; set; }
        public object RendererObject { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float Width { get; set; }
        public float Height { get; set; }

        public override Attachment Copy() => (RegionAttachment)MemberwiseClone();
    }

    // A mesh attachment: a named holder here (no vertices).
    public class MeshAttachment : Attachment
    {
        public MeshAttachment(string name) : base(name) { }
        public string Path { get; set; }
        public object RendererObject { get; set; }
        public override Attachment Copy() => (MeshAttachment)MemberwiseClone();
    }
}
