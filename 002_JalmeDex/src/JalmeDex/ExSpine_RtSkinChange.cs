/*
 * Changes a Spine character's outfit at runtime. Equipment and skin sprites are collected into
 * five proxy groups, one per body part. apply() then remaps the base skin's attachments onto those
 * sprites, merges the result with the default skin, repacks everything into one new texture and
 * material, and sets that skin on the skeleton. When full-suit display is on and every typed group
 * shares one suit name, a separate suit avatar prefab is spawned instead, and later animation,
 * sorting, shader and scale calls are forwarded to it. Callers fill the proxies through
 * AddAllSkins or addEquipParts before calling apply().
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;
using Spine.Unity.Modules.AttachmentTools;
using System.Collections;
using System.Collections.Generic;

//===================================
//---spine皮肤换装脚本
//===================================

namespace JalmeDex
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class ExSpine_RtSkinChange : MonoBehaviour
    {
        /// <summary>
        /// The SkeletonAnimation on this GameObject, guaranteed by RequireComponent and cached in
        /// Awake; almost every method dereferences it, so they depend on Awake having run.
        /// </summary>
        SkeletonAnimation _skAni;
        /// <summary>
        /// Name of the skin the animation starts with; apply() looks up base attachments in it and
        /// falls back to it when nothing is customised.
        /// </summary>
        string _baseSkin;
        /// <summary>
        /// Reused across apply() calls: it is cleared each time, then filled with remapped
        /// attachments before being merged into the repacked skin.
        /// </summary>
        Skin _customSkin;
        /// <summary>
        /// Result of the last successful repack; it stays unchanged when apply() finds nothing to
        /// customise.
        /// </summary>
        Skin _repackSkin;
        /// <summary>
        /// Kept so the texture from the previous repack can be destroyed when apply() generates a
        /// new one.
        /// </summary>
        Texture2D _repackTexture;
        Material _repackMaterial;

        /// <summary>
        /// Slots that LateUpdate pulls out of the draw order every frame, so they are not rendered;
        /// filled by addHideSlot.
        /// </summary>
        List<Slot> _hideSlots = new List<Slot>();
        [SerializeField]
        ExSpine_RtSkinPart[] _parts;//替换部位内容

        /// <summary>
        /// Data asset present at Awake; apply() restores it whenever setAni has not supplied a
        /// replacement.
        /// </summary>
        SkeletonDataAsset _oriAni;
        /// <summary>
        /// Replacement data asset from setAni; when it is null, apply() switches back to the
        /// original asset.
        /// </summary>
        SkeletonDataAsset _newAni;

        /// <summary>
        /// Five groups keyed by typeindex 0, 1, 2, 3 and -1; the switches map head to 0, misc to 1,
        /// feet to 2, body to 3, and addEquipParts sends any other type to -1.
        /// </summary>
        List<ExSpine_RtSkinProxySlots> mSkinProxys;
        /// <summary>
        /// Spawned suit prefab; it is non-null only while a full suit is shown, and many public
        /// methods forward to it when it is present.
        /// </summary>
        RoleSkinSuitAvatar mSuitAvatar;

        public RoleSkinSuitAvatar _suitAvatar { get { return mSuitAvatar; } }
        

        void Awake()
        {
            _skAni = GetComponent<SkeletonAnimation>();
            _baseSkin = _skAni.initialSkinName;
            _oriAni = _skAni.skeletonDataAsset;
            // The proxies may already exist, because GetSkinProxySlots creates them lazily if
            // another component calls in before this Awake.
            if (mSkinProxys == null)
            {
                InitProxtSlots();
            }
        }

        /// <summary>
        /// Builds the five proxy groups; CreateSkinSuit reads index 0, so the typeindex 0 group
        /// must be added first.
        /// </summary>
        void InitProxtSlots()
        {
            mSkinProxys = new List<ExSpine_RtSkinProxySlots>();
            mSkinProxys.Add(new ExSpine_RtSkinProxySlots(0));
            mSkinProxys.Add(new ExSpine_RtSkinProxySlots(1));
            mSkinProxys.Add(new ExSpine_RtSkinProxySlots(2));
            mSkinProxys.Add(new ExSpine_RtSkinProxySlots(3));
            mSkinProxys.Add(new ExSpine_RtSkinProxySlots(-1));
        }

        //===== 清楚代理数据
        public void ClearProxyDatas() {

            // Empties every proxy's part lists so the next AddAllSkins or addEquipParts starts
            // from nothing; the skin data set on each proxy is not touched here.
            for (int i = 0; i < mSkinProxys.Count; i++)
            {
                mSkinProxys[i].ClearParts();
            }
            //---要移掉挂点节点
            if (_ehtBones != null && _ehtBones.Count > 0) {
                foreach (DictionaryEntry _item in _ehtBones) {
                    Transform _trans = _item.Value as Transform;
                    if (_trans != null) {
                        var _boneFollow = _trans.GetComponent<BoneFollower>();
                        // Detaches the follower's rebuild handler before destroying it, so the
                        // SkeletonAnimation stops calling into a destroyed component on later
                        // rebuilds.
                        _skAni.OnRebuild -= _boneFollow.HandleRebuildRenderer;
                        CommonCode.Ex_GameObject.safeDestory(_trans.gameObject);
                    }
                }
                // With the table empty, the next addFx creates fresh follower objects instead of
                // reusing destroyed transforms.
                _ehtBones.Clear();
            }
        }


        /// <summary>
        /// Returns true only when the proxy for the given equip type holds skin data; types other
        /// than head, feet, body and misc return false directly rather than checking the -1 group.
        /// </summary>
        public bool HasReplace(eItemEquipType _type) {
            ExSpine_RtSkinProxySlots skinProxy = null;

            switch (_type)
            {
                case eItemEquipType.head:
                    skinProxy = GetSkinProxySlots(0);
                    break;
                case eItemEquipType.feet:
                    skinProxy = GetSkinProxySlots(2);
                    break;
                case eItemEquipType.body:
                    skinProxy = GetSkinProxySlots(3);
                    break;
                case eItemEquipType.misc:
                    skinProxy = GetSkinProxySlots(1);
                    break;
                default:
                    return false;
            }
            if (skinProxy == null)
            {
                return false;
            }
            return skinProxy.hasSkin;

        }

        /// <summary>
        /// The index is cast to eItemEquipType, and each key/sprite pair is stored as an equipment
        /// part on the matching proxy; apply() uses these parts only for proxies that have no skin.
        /// </summary>
        public void addEquipParts(int _index, CommonCode.KeyValSpr[] _kayvals)
        {
            // An empty array changes nothing, so the proxy's existing equipment parts stay as they
            // are.
            if (_kayvals.Length == 0)
            {
                return;
            }

            eItemEquipType _eqType = (eItemEquipType)_index;
            ExSpine_RtSkinProxySlots skinProxy = null;

            switch (_eqType) {
                case eItemEquipType.head:
                    skinProxy = GetSkinProxySlots(0);
                    break;
                case eItemEquipType.feet:
                    skinProxy = GetSkinProxySlots(2);
                    break;
                case eItemEquipType.body:
                    skinProxy = GetSkinProxySlots(3);
                    break;
                case eItemEquipType.misc:
                    skinProxy = GetSkinProxySlots(1);
                    break;
                default:
                    skinProxy = GetSkinProxySlots(-1);
                    break;
            }
            if (skinProxy == null) {
                return;
            }
            // Each key is a slot name that HandleAllReplacePart later looks up in the skeleton.
            foreach (CommonCode.KeyValSpr _kayval in _kayvals) {
                skinProxy.AddEquipSlot(_kayval._key, _kayval._val);
            }
        }

        /// <summary>
        /// Each entry is parsed with Ex.toItemData, and its first element names a prefab under
        /// pfb/skin. That prefab becomes the data of its proxy, and its slot sprites are added as
        /// skin parts. Entries rejected by isNull and prefabs that fail to load are skipped.
        /// </summary>
        public void AddAllSkins(string[] _skins) {
            if (_skins == null || _skins.Length < 0) {
                return;
            }

            foreach (string _skin in _skins) {
                if (CommonCode.Ex.isNull(_skin) == true) {
                    continue;
                }
                Game_ItemSkin _pfb =  getSkinPfb(Ex.toItemData(_skin)[0]);
                if (_pfb == null)
                {
                    continue;
                }
                // The enum value itself is used as the typeindex here, not the head/misc/feet/body
                // mapping used by addEquipParts; when no proxy has that number, Find returns null
                // and the entry is dropped.
                var skinProxySlots = GetSkinProxySlots((int)_pfb._EquipType);
                if (skinProxySlots != null)
                {
                    skinProxySlots.SetData(_pfb);
                    foreach (CommonCode.KeyValSpr _kayval in _pfb.rSkSlotSpr)
                    {
                        skinProxySlots.AddSkinSlot(_kayval._key, _kayval._val);
                    }
                }
            }
        }
        /// <summary>
        /// 加载皮肤预设
        /// </summary>
        public static Game_ItemSkin getSkinPfb(string pfbName)
        {
            // Names rejected by Ex.isNull return null without a load; any other name is loaded
            // from the path pfb/skin/ plus the name, so "abc" loads pfb/skin/abc.
            if (CommonCode.Ex.isNull(pfbName) == true)
            {
                return null;
            }
            return CommonCode.ResLoader.Load<Game_ItemSkin>(string.Format("pfb/skin/{0}", pfbName));
        }


        /// <summary>
        /// 获取localtion skinpart
        /// </summary>
        /// <param name="_type"></param>
        /// <returns></returns>
        ExSpine_RtSkinProxySlots GetSkinProxySlots(int _type) {
            // Lazy creation lets this be called before Awake.
            if (mSkinProxys == null)
            {
                InitProxtSlots();
            }
            // Returns the first proxy whose typeindex matches, or null when none does, because
            // List.Find returns the default value.
            return mSkinProxys.Find(val => _type == val.typeindex);
        }

        /// <summary>
        /// 设置新ani
        /// </summary>
        /// <param name="newAni">new skeleton ani asset.</param>
        public void setAni(SkeletonDataAsset newAni)
        {
            // Only stores the asset; it takes effect at the next apply or applyFromTarget, and
            // passing null makes those restore the original asset.
            _newAni = newAni;
        }

        public Skin rCloneSkin
        {
            get
            {
                // Every read builds a new clone of the skeleton's current skin, named "cloned
                // skin", rather than returning a cached one.
                return _skAni.Skeleton.GetClonedSkin("cloned skin", true, true, true);
            }
        }

        public Skin rRepackSkin
        {
            get
            {
                return _repackSkin;
            }
        }

        public SkeletonAnimation rSkAni
        {
            get
            {
                return _skAni;
            }
        }

        /// <summary>
        /// Chooses each proxy's skin parts and appended effects when it has skin data, or its
        /// equipment parts otherwise. Each part clones the base skin attachment for its slot with
        /// the part's sprite and material, and stores it in _customSkin. Each effect is attached to
        /// the bone named by its key through addFx.
        /// </summary>
        void HandleAllReplacePart(Skin _tempSkin, Skeleton skeleton, Material srcMat)
        {
            List<ExSpine_RtSkinPart> dothing = new List<ExSpine_RtSkinPart>();
            List<ExSpine_RtSkinFxPart> fxthing = new List<ExSpine_RtSkinFxPart>();
            for (int i = 0; i < mSkinProxys.Count; i++) {
                ExSpine_RtSkinProxySlots skinProxySlots = mSkinProxys[i];
                if (skinProxySlots.hasSkin)
                {
                    dothing.AddRange(skinProxySlots.skinsParts);

                    if (skinProxySlots.data.rAppendFxs != null && skinProxySlots.data.rAppendFxs.Length > 0)
                    {
                        foreach (var sprf in skinProxySlots.data.rAppendFxs)
                        {
                            fxthing.Add(new ExSpine_RtSkinFxPart(sprf._key, sprf._val.loaded));
                        }
                    }
                }
                else
                {
                    dothing.AddRange(skinProxySlots.equipParts);
                }
            }
           
            foreach (ExSpine_RtSkinPart part in dothing) {
        
                // Slot names missing from the current skeleton, for example after a data asset
                // swap, are logged and skipped.
                int _slotIndex = skeleton.FindSlotIndex(part._slot);
                if (_slotIndex == -1)
                {
                    CommonCode.Ex.log("no slot : " + part._slot);
                    continue;
                }

                //---先把原有的remap出来
                Attachment _newRemapAttachment = _tempSkin.GetAttachment(_slotIndex, part._slot).GetRemappedClone(part._spr, srcMat, true, true, false);
                _customSkin.SetAttachment(_slotIndex, part._slot, _newRemapAttachment);
            }
            dothing.Clear();
            
            foreach (ExSpine_RtSkinFxPart skinfx in fxthing)
            {
              
                // Effect keys are checked as bone names, not slot names, before addFx attaches a
                // follower to that bone.
                if (skeleton.FindBoneIndex(skinfx._slot) == -1)
                {
                    CommonCode.Ex.log("no bone : " + skinfx._slot);
                    continue;
                }
                addFx(skinfx._slot, skinfx.mobj);
            }
            fxthing.Clear();
            

        }

        /// <summary>
        /// 应用所有换装部位
        /// </summary>
        public bool apply()
        {
            // Steps in order: swap and reinitialise the data asset if needed, rebuild the custom
            // skin from either a suit or per-part remapping, then either fall back to the base
            // skin or repack. Returns true when the data asset changed, so the caller knows
            // animation tracks were cleared.
            bool changedAni = false;

            //---根据动画问题确定皮肤是否马上生效
            if (_newAni != null)
            {
                if (_skAni.skeletonDataAsset != _newAni)
                {
                    _skAni.skeletonDataAsset = _newAni;
                    // Initialize(true) rebuilds the skeleton and animation state from the new
                    // asset, which is why tracks are cleared at the end when changedAni is set.
                    _skAni.Initialize(true);
                    changedAni = true;
                }
            }
            else if (_skAni.skeletonDataAsset != _oriAni)
            {
                _skAni.skeletonDataAsset = _oriAni;
                _skAni.Initialize(true);
                changedAni = true;
            }

            // The first material of the first atlas asset is the template for both remapping and
            // repacking; it is read after the asset swap so it matches the current data.
            Material srcMat = _skAni.SkeletonDataAsset.atlasAssets[0].materials[0]; // This is what we are going to base our remapped skin material off of.
            Skeleton skeleton = _skAni.Skeleton;

            if (_customSkin == null)
            {
                _customSkin = new Skin("custom skin");
            }
            // Clearing prevents parts from a previous apply() from carrying over into this one.
            _customSkin.Clear();

            Texture2D newAtlasTexture;
            Material newMaterial;

            // The base skin is looked up after any asset swap, so it comes from the skeleton data
            // now in use.
            Skin _tempSkin = skeleton.Data.FindSkin(_baseSkin);
            // Any existing suit avatar is torn down before deciding. In suit mode nothing is added
            // to _customSkin, so the empty-skin branch below resets the skeleton to the base skin
            // under the avatar.
            ClearSkinSuit();
            if (IsSkinSuitChange() == true)
            {
                CreateSkinSuit();
            }
            else
            {
                HandleAllReplacePart( _tempSkin,  skeleton,  srcMat);
            }

            // With no custom attachments, the base skin is set only if another skin is active. The
            // early return keeps the repack skin, texture and material from any earlier apply()
            // and skips the track reset even when the asset changed.
            if (_customSkin.Attachments.Count == 0)
            { // No custom skin or equipment. Use the base skin.
                if (skeleton.Skin != null && skeleton.Skin.Name != _baseSkin)
                {
                    skeleton.SetSkin(_baseSkin);
                }

                return changedAni;
            }

            Skin repackedSkin = new Skin("repacked skin");  // Create a repacked skin to hold all custom slot/attachments when merged with the base skin.

            // Repack does two things:
            // 1. Combine attachments from all skins in the skeleton. (except for linked mesh attachments, which are NOT included in the new skin.)
            // 2. Re-pack sprite regions that are used by the combined attachments to a new texture and material to match the newly created skin.
            repackedSkin.Append(skeleton.Data.DefaultSkin); // This skin is not part of the skeleton internal combined skin either.

            // The custom skin is appended after the default skin, so for a shared slot and
            // attachment name its remapped attachment is the one written last.
            repackedSkin.Append(_customSkin);

            // repackedSkin.RepackSkin will also reset the atlas used by each attachment to the atlas generated by the repack process. Normally this is desired.

          

            repackedSkin = repackedSkin.GetRepackedSkin("repacked skin", srcMat, out newMaterial, out newAtlasTexture);

            // The new skin is set before the old texture and material are destroyed, so the
            // skeleton never points at a destroyed atlas.
            skeleton.SetSkin(repackedSkin);
            _repackSkin = repackedSkin;
            // Each repack creates a new texture and material; destroying the previous pair keeps
            // repeated apply() calls from piling them up.
            if (_repackTexture != null)
            {
                Destroy(_repackTexture);
            }
            if (_repackMaterial != null)
            {
                Destroy(_repackMaterial);
            }
            _repackTexture = newAtlasTexture;
            _repackMaterial = newMaterial;

            //---变了动画重置动画
            if (changedAni == true) {
                // After a data asset swap the old tracks refer to the previous asset, so they are
                // cleared and slots return to the setup pose; the caller must start an animation
                // again.
                _skAni.state.ClearTracks();
                skeleton.SetSlotsToSetupPose();
            }

            srcMat = null;
            skeleton = null;
            newAtlasTexture = null;
            newMaterial = null;

            return changedAni;
        }



        //==============皮肤整套替换
        private bool IsSkinSuitChange()
        {
            // Returns true only when suit display is enabled and every proxy with a non-negative
            // type has data sharing one non-empty SuitName. For example, four groups all named "A"
            // give true, while one "B" or one empty name gives false. Negative types such as the
            // -1 group are ignored.
            string _suitName = "";
            if (Game_SaveLoad.rwIsShowSuitSkins == false)
            {
                return false;
            }
            for (int i = 0; i < mSkinProxys.Count; i++)
            {
                ExSpine_RtSkinProxySlots skinPro = mSkinProxys[i];
                if (skinPro.type < 0)
                {
                    continue;
                }
                if (skinPro.data == null)
                {
                    return false;
                }
                if (skinPro.data.SuitName == "")
                {
                    return false;
                }

                if (_suitName == "")
                {
                    _suitName = skinPro.data.SuitName;
                }
                else if (_suitName != skinPro.data.SuitName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reverse runs on the avatar before its GameObject is destroyed, and the field is nulled
        /// so forwarding methods stop using it.
        /// </summary>
        private void ClearSkinSuit()
        {
            if (mSuitAvatar != null)
            {
                mSuitAvatar.Reverse();
                CommonCode.Ex_GameObject.safeDestory(mSuitAvatar.gameObject);
            }
            mSuitAvatar = null;
        }

        private void CreateSkinSuit()
        {
            // Reading the suit name from the first proxy is enough, because IsSkinSuitChange has
            // confirmed that all typed proxies share it.
            ExSpine_RtSkinProxySlots skinProxySlots = mSkinProxys[0];
            SkinSuitsCfg _itemSkinSuit = Vals_Skins.Inst.GetSuit(skinProxySlots.data.SuitName);
            if (_itemSkinSuit == null)
            {
                // When the suit config is missing, mSuitAvatar stays null and the character shows
                // the base skin set by apply().
                CommonCode.Ex.logError("找不到皮肤套装" + skinProxySlots.data.SuitName);
                return;
            }
            
           // The suit is placed under the same parent with this object's local position, rotation
           // and scale, so it overlays the character exactly.
           GameObject suitObj = GameObject.Instantiate(_itemSkinSuit._SkinSuitObj.loaded, this.transform.parent);
            suitObj.transform.localPosition = this.transform.localPosition;
            suitObj.transform.rotation = this.transform.rotation;
            suitObj.transform.localScale = this.transform.localScale;
            mSuitAvatar = suitObj.gameObject.GetComponent<RoleSkinSuitAvatar>();
            mSuitAvatar.Init(_itemSkinSuit);
        }

        /// <summary>
        /// 显示角色时，添加
        /// </summary>
        public void AddOtherAdditionfx(Game_Role _role)
        {
            // The typeindex 2 group (feet) decides footprints; an existing footprint component is
            // disabled when that group has no data or no footprint effect.
            ExSpine_RtSkinProxySlots skinProxySlots = GetSkinProxySlots(2);
            if (skinProxySlots != null)
            {
                RoleSkinFootPrint _footePrints = this.gameObject.GetComponent<RoleSkinFootPrint>();
                if (skinProxySlots.data == null || skinProxySlots.data.FootprintFx == null)
                {
                    if (_footePrints != null)
                    {
                        _footePrints.mEnable = false;
                    }
                }
            }
            // With a suit avatar, the avatar is set up for the role and plays the current
            // animation in a loop, and this object's footprints are always turned off.
            if (mSuitAvatar != null)
            {
                mSuitAvatar.SetUp(_role);
                mSuitAvatar.SetUpType(true);
                mSuitAvatar.SetAnimationDataSet(_skAni.skeletonDataAsset.name);
                mSuitAvatar.PlayAnimation(_skAni.AnimationName, true);
                if (skinProxySlots != null)
                {
                    RoleSkinFootPrint _footePrints = this.gameObject.GetComponent<RoleSkinFootPrint>();
                    if (_footePrints != null)
                    {
                        _footePrints.mEnable = false;
                    }
                }
            }
            else if (skinProxySlots != null && skinProxySlots.data != null && skinProxySlots.data.FootprintFx != null)
            {
                // Without a suit, a feet skin that has a footprint effect adds the footprint
                // component if absent, then gives it the effect prototype and the role and enables
                // it.
                RoleSkinFootPrint _footePrints = this.gameObject.GetComponent<RoleSkinFootPrint>();
                if (_footePrints == null)
                {
                    _footePrints = this.gameObject.AddComponent<RoleSkinFootPrint>();
                }
                _footePrints.SetFootProto(skinProxySlots.data.FootprintFx.loaded);
                _footePrints.Init(_role);
                _footePrints.enabled = true;
            }
        }

        /// <summary>
        /// Maps bone names to follower transforms created by addFx; it is null until the first
        /// effect is added.
        /// </summary>
        public Hashtable fxBones {
            get {
                return _ehtBones;
            }
        }
        /// <summary>
        /// Runs after animation updates each frame and removes hidden slots from the draw order, so
        /// they are skipped at render time until the draw order is rebuilt.
        /// </summary>
        void LateUpdate()
        {
            for (int i = 0, n = _hideSlots.Count; i < n; i++)
            {
                Slot s = _hideSlots[i];
                if (s != null)
                    _skAni.Skeleton.DrawOrder.Remove(s);
            }
        }

        /// <summary>
        /// hide当前slot完成之前，hide之前调用一次
        /// </summary>
        public void clearHideSlots()
        {
            // SetSlotsToSetupPose rebuilds the draw order from setup data, which puts previously
            // hidden slots back before the list is emptied.
            _skAni.Skeleton.SetSlotsToSetupPose();
            _hideSlots.Clear();
        }

        public void addHideSlot(string slotName)
        {
            // Unknown slot names are ignored, and a slot already in the list is not added twice.
            Slot slot = _skAni.Skeleton.FindSlot(slotName);
            if (slot != null)
            {
                if (_hideSlots.Contains(slot)) return;
                _hideSlots.Add(slot);
            }
        }

        public void copyHideSlots(ExSpine_RtSkinChange origSkin)
        {
            // Copies by name through Slot.ToString, so each slot is resolved again in this
            // skeleton rather than sharing the other skeleton's Slot objects.
            foreach (var slot in origSkin._hideSlots)
            {
                if (slot != null)
                    addHideSlot(slot.ToString());
            }
        }

        /// <summary>
        /// Bone name to BoneFollower transform, created lazily with capacity 32; ClearProxyDatas
        /// destroys and empties it.
        /// </summary>
        Hashtable _ehtBones;
        /// <summary>
        /// All effects on one bone share a single follower object. Its followLocalScale comes from
        /// the effect that created it, so later effects on the same bone do not change it. Each
        /// effect is instantiated as a child at zero local position with unit scale and identity
        /// world rotation.
        /// </summary>
        void addFx(string key, GameObject _fx)
        {
            if (_fx == null) {
                return;
            }
            if (_ehtBones == null) {
                _ehtBones = new Hashtable(32);
            }
            var _sk = _skAni.Skeleton;
            // Null effects and unknown bones return before anything is created.
            var _findBone = _sk.FindBone(key);
            if (_findBone == null) {
                return;
            }

            int index = _sk.FindSlotIndex(key);
            String _bonename = _findBone.Data.Name;
            Transform _trans = _ehtBones[_bonename] as Transform;

            bool needfollowLocalScale = true;
            fx_tool_excursionForUI _fx_tool_excursionUI = _fx.GetComponent<fx_tool_excursionForUI>();
            if (_fx_tool_excursionUI != null)
            {
                needfollowLocalScale = !_fx_tool_excursionUI._isNotNeedfollowLocalScale;
            }


            if (_trans == null) {
                // The follower is a clone of the "tempBone" resource, parented to the skeleton
                // object and bound to this skeleton's named bone.
                BoneFollower _boneFlo = GameObject.Instantiate(CommonCode.ResLoader.Load<BoneFollower>("tempBone"));
                _boneFlo.transform.parent = _skAni.transform;
                _boneFlo.skeletonRenderer = _skAni;
                _boneFlo.boneName = _bonename;
                _boneFlo.followBoneRotation = true;
                _boneFlo.followZPosition = true;
                _boneFlo.followLocalScale = needfollowLocalScale;
                _boneFlo.followSkeletonFlip = true;
                _ehtBones[_bonename] = _boneFlo.transform;
                _trans = _boneFlo.transform;
            }
            GameObject _newObj = GameObject.Instantiate(_fx);
            _newObj.transform.parent = _trans;
            _newObj.transform.localPosition = new Vector3(0, 0, 0);
            _newObj.transform.localScale = Vector3.one;
            _newObj.transform.rotation = Quaternion.identity;
            // Local position is zeroed again 0.1 seconds later; the null check covers the effect
            // being destroyed in the meantime.
            CommonCode.Ex.delayCall(this, 0.1f, ()=> {
                if (_newObj != null)
                {
                    _newObj.transform.localPosition = new Vector3(0, 0, 0);
                }
            });
                
        }

       

        /// <summary>
        /// 使用另一个skin的数据，生成repack之后的skin
        /// </summary>
        /// <param name="targetSkin"></param>
        public void applyFromTarget(Skin targetSkin)
        {
            // Performs the same data asset swap as apply(), then sets the given skin directly,
            // with no custom skin or repack; _repackSkin and the suit avatar are left untouched.
            bool changedAni = false;
            //---根据动画问题确定皮肤是否马上生效
            if (_newAni != null)
            {
                if (_skAni.skeletonDataAsset != _newAni)
                {
                    _skAni.skeletonDataAsset = _newAni;
                    _skAni.Initialize(true);
                    changedAni = true;
                }
            }
            else if (_skAni.skeletonDataAsset != _oriAni)
            {
                _skAni.skeletonDataAsset = _oriAni;
                _skAni.Initialize(true);
                changedAni = true;
            }

            Skeleton skeleton = _skAni.Skeleton;
            skeleton.SetSkin(targetSkin);

            //---变了动画重置动画
            if (changedAni == true)
            {
                _skAni.state.ClearTracks();
                skeleton.SetSlotsToSetupPose();
            }
        }

        /// <summary>
        /// 设定shader
        /// </summary>
        public void setShader(string shaderName, bool _isUI = false)
        {
            if (_skAni != null)
            {
                // The material is taken from the first attachment in the current skin, or the
                // default skin, that has an atlas region, as the page material the renderer draws
                // with.
                SkeletonRenderer _skeletonRenderer = _skAni.GetComponent<SkeletonRenderer>();
                Material _material = null;
                Skin _skin = _skAni.Skeleton.Skin;
                if (_skin == null)
                {
                    _skin = _skAni.Skeleton.Data.DefaultSkin;
                }
                if(_skin != null)
                {
                    foreach (var _kv in _skin.Attachments)
                    {
                        AtlasRegion _region = _kv.Value.GetRegion();
                        if (_region != null)
                        {
                            _material = _region.page.rendererObject as Material;
                            break;
                        }
                    }
                    if (_material != null)
                    {
                        if (_material.shader.name == shaderName)
                        {
                            // When the requested shader is already on that material, every
                            // override is cleared, so the renderer returns to its original
                            // materials.
                            _skeletonRenderer.CustomMaterialOverride.Clear();
                        }
                        else
                        {
                            // Otherwise a copy with the new shader is registered as the override;
                            // each such call creates a new Material.
                            Material   _ralMat = new Material(_material);
                            _ralMat.shader = Shader.Find(shaderName);
                            _skeletonRenderer.CustomMaterialOverride[_material] = _ralMat;
                        }
                    }
                }
            }
            // The suit avatar's materials are updated even when _skAni is missing.
            if (mSuitAvatar != null)
            {
                mSuitAvatar.SetMatrial(_isUI);
            }
        }
        public void SetSortingOrder(int _sOrder)
        {
            if (mSuitAvatar != null)
            {
                mSuitAvatar.SetSortingOrder(_sOrder);
            }
            // The suit avatar and this object's Renderer receive the same order.
            this.gameObject.GetComponent<Renderer>().sortingOrder = _sOrder;
        }

        public void SetSuitAvatarUIFxSortingOrder(int _sOrder)
        {
            if (mSuitAvatar != null)
            {
                mSuitAvatar.SetFxSortingOrder(_sOrder);
            }
            // Includes inactive children; each marked particle system gets the base order plus its
            // own _sortLayer, so 100 with _sortLayer 2 gives 102.
            List<fx_tool_excursionForUI> _list = FindScriptInChilds<fx_tool_excursionForUI>(this.gameObject);
            for (int i = 0; i < _list.Count; ++i)
            {
                ParticleSystem particleSystem = _list[i].gameObject.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    particleSystem.gameObject.GetComponent<ParticleSystemRenderer>().sortingOrder = _sOrder + _list[i]._sortLayer;
                }
            }
        }

        /// <summary>
        /// The suit avatar mirrors the animation, but the returned entry belongs to this skeleton's
        /// track 0 only.
        /// </summary>
        public Spine.TrackEntry PlayAnimation(string _name, bool _isLoop)
        {
            if (mSuitAvatar != null)
            {
                mSuitAvatar.PlayAnimation(_name, _isLoop);
            }
            return _skAni.state.SetAnimation(0, _name, _isLoop);
        }

        public Spine.TrackEntry AddAnimation(string _name, bool _isLoop)
        {
            if (mSuitAvatar != null)
            {
                mSuitAvatar.AddAnimation(_name, _isLoop);
            }
            // Queued on track 0 with zero delay.
            return _skAni.state.AddAnimation(0, _name, _isLoop, 0);
        }

        public void CheckAndCreateTempSuitSkin()
        {
            // ClearSkinSuit is not called here, so the suit avatar is created and set up from this
            // object's transform without removing any previous one.
            if (IsSkinSuitChange() == true)
            {
                CreateSkinSuit();
                if (mSuitAvatar == null)
                {
                    return;
                }
                mSuitAvatar.transform.localPosition = this.transform.localPosition;
                mSuitAvatar.transform.rotation = this.transform.rotation;
                mSuitAvatar.transform.localScale = this.transform.localScale;
                mSuitAvatar.SetUpAnimation();
                mSuitAvatar.SetUpType(false);
                mSuitAvatar.SetAnimationDataSet(_skAni.skeletonDataAsset.name);
            }
        }

        public Vector3 GetHintPos(Vector3 _inPos)
        {
            if (mSuitAvatar != null)
            {
                // Moves the hint by half of the suit's HP position, so a config of (0, 2, 0) adds
                // (0, 1, 0).
                return _inPos + mSuitAvatar.suitsCfg._skinRoleHpPos * 0.5f;
            }
            return _inPos;
        }

        /// <summary>
        /// With a suit avatar, returns the config position itself and ignores _orgPos. Otherwise,
        /// raises y by the largest positive hpHightPos among the skins, so heights 0.5, 1.2 and 0
        /// add 1.2; if none is positive, the position is unchanged.
        /// </summary>
        public Vector3 GetHpBarPos(Vector3 _orgPos , string[] _rSkins)
        {
            if (mSuitAvatar != null)
            {
                return mSuitAvatar.suitsCfg._skinRoleHpPos;
            }
            if (_rSkins == null)
            {
                return _orgPos;
            }

            float _high = 0;
            bool _orgFlag = false;
            for (int i = 0; i < _rSkins.Length; i++)
            {
                string _skin = _rSkins[i];
                if (CommonCode.Ex.isNull(_skin) == true)
                {
                    continue;
                }
                Game_ItemSkin _purePfb = getSkinPfb(Ex.toItemData(_skin)[0]);
                

                if (_purePfb == null)
                {
                    continue;
                }
                if (_purePfb.hpHightPos <= 0)
                {
                    continue;
                }
                _orgFlag = true;
                _high = Mathf.Max(_high, _purePfb.hpHightPos);
            }
            if (_orgFlag)
            {
                _orgPos.y += _high;
            }

            return _orgPos;
        }

        /// <summary>
        /// 设置SuitSkin大小
        /// </summary>
        public void SetSuitAvatarScale(int _enterScene)
        {
            // Scene codes 0 to 4 choose a configured scale; any other code applies a uniform scale
            // of 1.
            if (mSuitAvatar == null)
            {
                return;
            }
            float _real_scale = 1;
            switch (_enterScene)
            {
                case 0://换装
                    _real_scale = mSuitAvatar.suitsCfg._SkinEqScale;
                    break;
                case 1://商人
                    _real_scale = mSuitAvatar.suitsCfg._SkinShopScale;
                    break;
                case 2://竞技场选人
                    _real_scale = mSuitAvatar.suitsCfg._SkinArenaReadyScale;
                    break;
                case 3:
                    _real_scale = mSuitAvatar.suitsCfg._SkinArenaEndScale;
                    break;
                case 4:
                    _real_scale = (float)Vals_Skins.Inst._skinGuideTalkScale;
                    break;
            }

            mSuitAvatar.transform.localScale = new Vector3(_real_scale, _real_scale, _real_scale);
        }

        /// <summary>
        /// 替换播放的语音
        /// </summary>
        public string GetSuitReplaceAudio(string _str)
        {
            // Without a suit avatar, the audio name passes through unchanged.
            if (mSuitAvatar == null)
            {
                return _str;
            }
            return mSuitAvatar.GetSuitReplaceAudio(_str);
        }

        /// <summary>
        /// Returns null for a null object; otherwise returns every component of type T on the
        /// object and its descendants, inactive ones included.
        /// </summary>
        public static List<T> FindScriptInChilds<T>(GameObject _go) where T : UnityEngine.Component
        {
            if (_go == null)
            {
                return null;
            }

            List<T> _list = new List<T>();
            var scripts = _go.GetComponentsInChildren<T>(true);
            foreach (var _type in scripts)
            {
                _list.Add(_type);
            }
            return _list;
        }


        /// <summary>
        /// Uses unscaled delta time, so the skeleton and its effects update even when
        /// Time.timeScale is 0.
        /// </summary>
        public void ForceUpdate() {
            rSkAni.Update(Time.unscaledDeltaTime);
            ForceUpdateFx();
        }


        public void ForceUpdateFx() {
            // Calls Simulate with the unscaled frame delta on the top-level particle systems under
            // this object, then does the same for the suit avatar's animation and UI effect root.
            List<ParticleSystem> _list = FindScriptInFirstChild< ParticleSystem>(this.gameObject);
            for (int i = 0; i < _list.Count; i++) {
                _list[i].Simulate(Time.unscaledDeltaTime);
            }

            if (_suitAvatar != null) {
                _suitAvatar._ani.Update(Time.unscaledDeltaTime);
                _list = FindScriptInFirstChild<ParticleSystem>(_suitAvatar.mUIFxRoot);
                for (int i = 0; i < _list.Count; i++)
                {
                    _list[i].Simulate(Time.unscaledDeltaTime);
                }
            }
        }

        //==========查找直接子之下的挂件
        public static List<T> FindScriptInFirstChild<T>(GameObject _go) where T : UnityEngine.Component
        {
            // A depth-first search that does not check the root itself. It stops descending on
            // each branch at the first child carrying T, so for A(T) with child B(T) only A is
            // listed. It returns null for a null object.
            if (_go == null)
            {
                return null;
            }

            List<T> _list = new List<T>();
          
            for (int i = 0; i < _go.transform.childCount; i++)
            {
                Transform _trans = _go.transform.GetChild(i);
                T _t = _trans.GetComponent<T>();
                if (_t != null)
                {
                    _list.Add(_t);
                    continue;
                }
                List<T> _check = FindScriptInFirstChild<T>(_trans.gameObject);
                if (_check.Count > 0)
                {
                    _list.AddRange(_check);
                }
            }
            return _list;
        }
    }
}
