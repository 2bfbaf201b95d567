/*
 * Drives a Spine skin-suit skeleton that stands in for a role's own skeleton. SetUp hides the
 * role's mesh, takes the local SkeletonAnimation and prepares the bone-follower table, and Init
 * then stores the suit config and hides objects that must not show in the shop or arena. Clips
 * started through PlayAnimation raise Spine events, which ani_baseEvt matches against the config
 * to spawn effects on bones and play sounds. Each frame Update copies the role's track-0 time
 * scale onto this skeleton, and about twice a second it drops bone followers left without effects.
 * Methods that touch _animation or the config assume SetUp and Init have run first.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using Spine;

namespace JalmeDex
{
    public class RoleSkinSuitAvatar : MonoBehaviour
    {
        public GameObject mNormalFxRoot;
        public GameObject mUIFxRoot;
        public Material mNormalMat;
        public Material mUIMat;
        public GameObject[] _shopNotShow;
        public GameObject[] _arenaNotShow;
        

        /// <summary>
        /// Role whose skeleton this avatar replaces; SetUp sets it, and Sync, Reverse and the
        /// effect parenting in AddOneFx read it.
        /// </summary>
        private Game_Role mRole;
        private SkinSuitsCfg _SkinSuitsCfg;
        private SkeletonAnimation _animation;
        /// <summary>
        /// Seconds since the last DelEmptyFx sweep; Update advances and resets it.
        /// </summary>
        private float _delTime;

        /// <summary>
        /// 动画绑定事件点
        /// </summary>
        private System.Collections.Hashtable _EventBones;
        /// <summary>
        /// The table maps a bone name to the Transform of the BoneFollower made for it in AddOneFx,
        /// so all effects on one bone share one follower; it is created lazily with capacity 32 and
        /// pruned by DelEmptyFx.
        /// </summary>
        public System.Collections.Hashtable fxBones { get { return _EventBones; } }

        public SkeletonAnimation _ani { get { return _animation; } }
        /// <summary>
        /// Stores the suit config. The SetMatrial(false) call only clears material overrides when
        /// SetUp has already set _animation; otherwise it returns at once. Shop-hidden objects are
        /// turned off only while a Ui_Shop instance exists and its object is active, and
        /// arena-hidden ones only when Check.isInArena is true.
        /// </summary>
        public void Init(SkinSuitsCfg _suitcfg)
        {
            _SkinSuitsCfg = _suitcfg;
            SetMatrial(false);

            if(Glb<Ui_Shop>.hasInst && Glb<Ui_Shop>.Inst.gameObject.activeSelf && _shopNotShow != null && _shopNotShow.Length > 0)
            {
                foreach(var _shopNot in _shopNotShow)
                {
                    _shopNot.SetActive(false);
                }
                
            }

            if(Check.isInArena())
            {
                if(_arenaNotShow != null && _arenaNotShow.Length > 0)
                {
                    foreach(var _shopNot in _arenaNotShow)
                    {
                        _shopNot.SetActive(false);
                    }
                }
            }
            
        }
        private void Awake()
        {
            
        }

        #region 外观控制

        public SkinSuitsCfg suitsCfg
        {
            get
            {
                return _SkinSuitsCfg;
            }
        }

        /// <summary>
        /// 设置材质球
        /// </summary>
        public void SetMatrial(bool _isUI)
        {
            if(_animation == null)
            {
                return;
            }
            // For UI use, the material of the first attachment that has an atlas region is found,
            // from the current skin or else the data's default skin, and mapped to mUIMat in
            // CustomMaterialOverride; every attachment drawn from that same atlas page then uses
            // mUIMat. Passing false clears all overrides and returns to the atlas materials.
            if(_isUI == true)
            {
                SkeletonRenderer _skrender = this._animation.GetComponent<SkeletonRenderer>();
                var _skin = this._animation.Skeleton.Skin;
                if(_skin == null)
                {
                    _skin = this._animation.Skeleton.Data.DefaultSkin;
                }
                Material sharedMaterial = null;
                if(_skin != null)
                {
                    foreach(var kv in _skin.Attachments)
                    {
                        var region = kv.Value.GetRegion();
                        if(region != null)
                        {
                            sharedMaterial = region.page.rendererObject as Material;
                            break;
                        }
                    }
                    if(sharedMaterial != null)
                    {
                        _skrender.CustomMaterialOverride[sharedMaterial] = mUIMat;
                    }
                }
                
                
            }
            else
            {
                this._animation.GetComponent<SkeletonRenderer>().CustomMaterialOverride.Clear();
            }
        }

        /// <summary>
        /// 设置材料球和特效部分根节点
        /// </summary>
        public void SetUpType(bool _isNormal)
        {
            // Keeps only one effect root: true destroys the UI root and keeps the normal one, and
            // false does the reverse.
            if(_isNormal)
            {
                Ex_GameObject.safeDestory(mUIFxRoot);
            }
            else
            {
                Ex_GameObject.safeDestory(mNormalFxRoot);
            }
        }


        /// <summary>
        /// Must run before most other methods, since it fills _animation and mRole. The role's own
        /// MeshRenderer is disabled so only this suit skeleton is drawn; Reverse turns it back on.
        /// A RoleSkinFootPrint on this object, if present, is initialised with the role and
        /// enabled.
        /// </summary>
        public void SetUp(Game_Role _role)
        {
            this.mRole = _role;
            this.mRole.rAni.gameObject.GetComponent<MeshRenderer>().enabled = false;
            _animation = gameObject.GetComponent<SkeletonAnimation>();
            _animation.Initialize(true);
            
            if (_EventBones == null) _EventBones = new System.Collections.Hashtable(32);

            RoleSkinFootPrint _fp = this.gameObject.GetComponent<RoleSkinFootPrint>();
            if (_fp != null) 
            { 
                _fp.Init(_role); 
                _fp.enabled = true; }
        }

        public void SetUpAnimation()
        {
           
            // Only refreshes the SkeletonAnimation reference, without the role setup that SetUp
            // does.
            _animation = gameObject.GetComponent<SkeletonAnimation>();
        }

        /// <summary>
        /// State 1 spawns the suit's downstairs effect on its configured bone and keeps it in
        /// mDownStairFx; states 0 and 2 destroy that effect and clear the field; any other value
        /// does nothing.
        /// </summary>
        public void doJumpToLevel(int _state)
        {
            
            if(_state == 0)
            {
                if(mDownStairFx != null)
                {
                    Ex_GameObject.safeDestory(mDownStairFx);
                    mDownStairFx = null;
                }
                
            }
            if(_state == 1)
            {
                
                //下楼
                if(_SkinSuitsCfg._downstairsFx != null && _SkinSuitsCfg._downstairsFx._effectObject.loaded != null)
                {
                    // Neither off-bone nor position-only, so the effect stays parented to the bone
                    // follower and moves with the bone.
                    mDownStairFx = AddOneFx(_SkinSuitsCfg._downstairsFx._boneName,_SkinSuitsCfg._downstairsFx._effectObject, false, false);
                }
                
            }

            if(_state == 2)
            {
                if(mDownStairFx != null)
                {
                    Ex_GameObject.safeDestory(mDownStairFx);
                    mDownStairFx = null;
                }
            }
        }

        public void Reverse()
        {
            this.mRole.rAni.gameObject.GetComponent<MeshRenderer>().enabled = true;
        }

        /// <summary>
        /// 设置骨骼资源
        /// </summary>
        /// <param name="_Partname"></param>
        public void SetAnimationDataSet(string _Partname)
        {
            // Loads the part's SkeletonDataAsset for this suit and rebuilds the skeleton from it;
            // a missing asset is logged with the suit and part names.
            var skeleton = getSkeletonDataAsset(_SkinSuitsCfg._aniSpineName, _Partname);
            if (skeleton == null) { 
                CommonCode.Ex.logError("皮肤套装动画路径错误:" + _SkinSuitsCfg._aniSpineName + ":" + _Partname); 
            }
            this._animation.skeletonDataAsset = skeleton;
            this._animation.Initialize(true);
            
        }
        public static SkeletonDataAsset getSkeletonDataAsset(string _suitName, string _partname)
        {
            if (_suitName.isNull()) return null;
            if (_partname.isNull()) return null;
          
            // The path is spine/<suit>/<part> for the resource loader, e.g. suit S and part P load
            // spine/S/P; when isNull holds for either name, nothing is loaded and null is
            // returned.
            return CommonCode.ResLoader.Load<SkeletonDataAsset>(string.Format("spine/{0}/{1}", _suitName, _partname));
        }
        #endregion

        
        /// <summary>
        /// 设置翻转
        /// </summary>
        /// <param name="_filp"></param>
        public void SetFilp(bool _filp)
        {
            if(_animation != null)
            {
                // Mirrors the skeleton horizontally; bone followers made in AddOneFx have
                // followSkeletonFlip set, so effects mirror with it.
                _animation.skeleton.FlipX = _filp;
            }
        }

        public TrackEntry AddAnimation(string _name, bool _isLoop)
        {
            if(this._animation != null)
            {
                // Queues the clip on track 0 after the current one with no extra delay, returning
                // the queued entry, or null before SetUp.
                return this._animation.state.AddAnimation(0, _name, _isLoop, 0);
            }
            return null;
        }

        
        public void PlayAnimation(string clipName = "", bool isLoop = true)
        {
            // An empty or null name plays nothing.
            if(clipName == "" || string.IsNullOrEmpty(clipName))
            {
                return;
            }
            //触发事件
            try
            {
                
                if (_animation != null)
                {
                    // The event handler is attached only to this new track entry, so events from
                    // entries queued by AddAnimation don't reach ani_baseEvt. An exception from
                    // SetAnimation, such as for a clip the skeleton doesn't have, is caught and
                    // logged.
                    _animation.state.SetAnimation(0, clipName, isLoop).Event += ani_baseEvt;
                }
            }
            catch (Exception)
            {
                CommonCode.Ex.logError("高级皮肤找不到动作" + clipName);
            }
            
        }

        #region 层级关系

        public void SetSortingOrder(int _sOrder)
        {
            // Sets the skeleton's own draw order; effects are ordered separately by
            // SetFxSortingOrder.
            this.gameObject.GetComponent<UnityEngine.Renderer>().sortingOrder = _sOrder;
        }

        /// <summary>
        /// 特效层级
        /// </summary>
        /// <param name="_sOrder"></param>
        public void SetFxSortingOrder(int _sOrder)
        {
            List<ParticleSystem> _particleList = new List<ParticleSystem>();
            if(mNormalFxRoot != null)
            {
                // When the normal root exists, every ParticleSystem found under this whole object,
                // not only under that root, gets the same sorting order.
                _particleList.AddRange(ExSpine_RtSkinChange.FindScriptInChilds<ParticleSystem>(this.gameObject));
                for(int t = 0; t < _particleList.Count; t++)
                {
                    ParticleSystem.MainModule _mainModule = _particleList[t].main;
                    _particleList[t].gameObject.GetComponent<ParticleSystemRenderer>().sortingOrder = _sOrder;
                }
            }

            if(mUIFxRoot != null)
            {
                List<fx_tool_excursionForUI> _uiparticle = ExSpine_RtSkinChange.FindScriptInChilds<fx_tool_excursionForUI>(mUIFxRoot);
                for(int t = 0; t < _uiparticle.Count; t++)
                {
                    // UI particles are ordered relative to the base order: _sOrder 10 with a
                    // _sortLayer of 2 gives 12. Entries without a ParticleSystem are skipped.
                    ParticleSystem part = _uiparticle[t].gameObject.GetComponent<ParticleSystem>();
                    if (part != null)
                        part.gameObject.GetComponent<ParticleSystemRenderer>().sortingOrder = _sOrder + _uiparticle[t]._sortLayer;
                }
            }
        }
        #endregion

        #region 动画绑点事件


        /// <summary>
        /// 事件
        /// </summary>
        /// <param name="trackEntry"></param>
        /// <param name="e"></param>
        private void ani_baseEvt(TrackEntry trackEntry, Spine.Event e)
        {
            // Every config entry whose event name equals the fired Spine event spawns its effect
            // on its bone, so one event can trigger several effects. Matching sound lists play
            // next, skipping names for which isNull holds. Needs Init to have set _SkinSuitsCfg.
            foreach (SkinSuitsEventFx it in _SkinSuitsCfg._SuitsEventFx)
            {
                if (it._eventName == e.Data.Name)
                {
                    AddOneFx(it._boneName, it._effectObject, it._isOffBone, it._onlyPos);
                }
            }

            if(_SkinSuitsCfg._eventAudio != null)
            {
                foreach(SkinSuitEventAudio _sSea in _SkinSuitsCfg._eventAudio)
                {
                    if(_sSea._eventName == e.Data.Name)
                    {
                        foreach(string _aname in _sSea._audio)
                        {
                            if(CommonCode.Ex.isNull(_aname))
                            {
                                continue;
                            }

                            Ex.fmod_play("", _aname, default, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Effect spawned by doJumpToLevel state 1; null when none is live.
        /// </summary>
        private GameObject mDownStairFx;

        /// <summary>
        /// Returns null when the bone isn't in the skeleton or the effect prefab hasn't loaded.
        /// </summary>
        private GameObject AddOneFx(string _boneName, RefGameObject _res, bool _isOff, bool _onlyPos = false)
        {
            GameObject _newObj = null;
            if (_EventBones == null) _EventBones = new System.Collections.Hashtable(32);
            var bone = _animation.Skeleton.FindBone(_boneName);
            // 绑定独立的特效
            if (bone == null)
            {
                return null;
            }
            
            string name = bone.Data.Name;
            // On first use for a bone, a BoneFollower is built from the tempBone prefab and reused
            // afterwards; it tracks the bone's rotation, Z position and local scale, and the
            // skeleton flip.
            var fxObj = _EventBones[name] as UnityEngine.Transform;
            if (fxObj == null)
            {
                var effectObj = UnityEngine.GameObject.Instantiate(ResLoader.Load<BoneFollower>("tempBone"));
                effectObj.transform.parent = _animation.transform;
                effectObj.transform.localPosition = Vector3.zero;
                
                effectObj.skeletonRenderer = _animation;
                effectObj.boneName = _boneName;
                effectObj.followBoneRotation = true;
                effectObj.followZPosition = true;
                effectObj.followLocalScale = true;
                effectObj.followSkeletonFlip = true;
                
                _EventBones[name] = effectObj.transform;
                fxObj = effectObj.transform;
            }

            var itemObj = _res.loaded;
            if (itemObj != null)
            {
                
                // Position-only effects go straight under the role's transform and are returned at
                // once, so the off-bone step below doesn't apply. A follower created above only
                // for this call stays empty and DelEmptyFx later removes it. Without a role,
                // nothing is made.
                if (_onlyPos == true)
                {
                    if(mRole != null)
                    {
                        return GameObject.Instantiate(itemObj, mRole.gameObject.transform);
                    }
                    return null;
                }
                else
                {
                    _newObj = GameObject.Instantiate(itemObj, fxObj);
                    _newObj.transform.localPosition = Vector3.zero;
                }

                // Off-bone effects start at the bone's pose, then after a short delayCall are
                // moved under the role's parent. Setting transform.parent keeps the world
                // position, so the effect stays where it spawned instead of following the bone.
                if (_isOff)
                {
                    CommonCode.Ex.delayCall(this, 0.001f, () =>
                    {
                        if (mRole != null && null != _newObj)
                            _newObj.transform.parent = mRole.gameObject.transform.parent;
                    });
                }

                return _newObj;
            }

            return null;
        }
        #endregion

        public string GetSuitReplaceAudio(string _str)
        {
            // Without a suit config, the audio name comes back unchanged; otherwise the lookup is
            // keyed by the suit's name.
            if(_SkinSuitsCfg == null)
            {
                return _str;
            }
            return Vals_Skins_Audios.Inst.getReplaceAudio(_SkinSuitsCfg._SuitName, _str);
        }

        /// <summary>
        /// 设置高级皮肤的透明度
        /// </summary>
        /// <param name="_a"></param>
        public void SetSpineAlpha(float _a)
        {
            if(_animation != null)
            {
                // Sets the alpha of the whole skeleton's colour, from 0 (transparent) to 1
                // (opaque).
                _animation.Skeleton.A = _a;
            }
        }
        #region 脚本功能控制

        /// <summary>
        /// Copies the role's track-0 time scale onto this skeleton's track 0 so the suit plays at
        /// the role's speed; does nothing when either track is empty.
        /// </summary>
        void Sync()
        {
            if(mRole == null || mRole.rAni == null) { return; }

            var primeEntry = mRole.rAni.state.GetCurrent(0);
            if (primeEntry == null) return;
            var followerEntry = _animation.state.GetCurrent(0);
            if (followerEntry == null) return;
            followerEntry.TimeScale = primeEntry.TimeScale;
        }

        #region unity mb

        void Start()
        {
            
        }

        void DelEmptyFx()
        {
            if (_EventBones == null) return;
            List<string> temps = new List<string>();
            // Keys are collected first and removed after the loop because a Hashtable can't be
            // changed while it is being enumerated. An entry is dropped when its Transform has
            // been destroyed, and a follower with no child effects left is also destroyed.
            foreach (System.Collections.DictionaryEntry it in _EventBones)
            {
                var tx = it.Value as UnityEngine.Transform;
                if (tx == null)
                {
                    temps.Add(it.Key as string);
                    continue;
                }
                if (tx.childCount <= 0)
                {
                    temps.Add(it.Key as string);
                    Ex_GameObject.safeDestory(tx.gameObject);
                }
            }
            for (int i = 0; i < temps.Count; i++)
            {
                _EventBones.Remove(temps[i]);
            }
        }

        void Update()
        {
            // Sync needs a role, so it waits until SetUp has run.
            if (mRole != null) Sync();

            _delTime += Time.deltaTime;
            // The sweep runs once more than 0.5 s have built up, e.g. at 60 fps after about 30
            // frames of 1/60 s; the counter resets to 0, so any extra fraction is dropped.
            if (_delTime > 0.5f)
            {
                _delTime = 0;
                DelEmptyFx();
            }
        }
        #endregion

        #endregion

        #region Gameobject Click Method
        private static List<string> mGaMessageChache = new List<string>();
        #endregion
    }
}
