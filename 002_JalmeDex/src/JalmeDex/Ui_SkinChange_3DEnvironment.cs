/*
 * Builds and shows a display copy of the current player role under mPlayerPos, dressed in the
 * skins listed in Game_SaveLoad.rSkins. Init and UpdatePlayerSkin both go through
 * GenerateNewPlayer. It destroys the previous copy, clones the live role and applies the saved
 * skins. It then moves the copy, any suit avatar, particles and bone-follower sprites onto the
 * host's layer and sort order, and starts the idle loop. On an update that yields a suit avatar,
 * coChankeSuitSkin drops the avatar from above, spawns a burst effect and plays a landing
 * animation. Update forces the copy's skin component to refresh every frame, and OnDisable stops
 * that sequence and its tweens.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;

namespace JalmeDex
{
    public class Ui_SkinChange_3DEnvironment : MonoBehaviour
    {
        /// <summary>
        /// Parent of the copied role. Its layer is copied onto the copy, suit avatar, particles and
        /// sprites. Its local position is reset to zero on each rebuild and moved to the suit's
        /// configured position when a suit exists.
        /// </summary>
        public GameObject mPlayerPos;
        /// <summary>
        /// Anchor under which the suit-change burst effect is instantiated in coChankeSuitSkin.
        /// </summary>
        public GameObject mSuitFxPos;
        /// <summary>
        /// Sorting order given to the copy's skeleton mesh, the suit avatar mesh and its UI
        /// effects, and the bone-follower sprites. The burst effect's renderers are rebased so that
        /// their lowest order equals this value.
        /// </summary>
        public int mPlayerOrderLayer;
        /// <summary>
        /// Burst effect reference; when its loaded value is null, the burst is skipped and the rest
        /// of the drop sequence still runs.
        /// </summary>
        public RefGameObject _fxSuitGonee;
        /// <summary>
        /// Looping idle animation played after each rebuild and again at the end of the drop
        /// sequence.
        /// </summary>
        string mPlayeIdle = "huxi";
        //实际拷贝的对象
        GameObject mCopyPlayer;
        /// <summary>
        /// Skin component of mCopyPlayer; it stays null until the first GenerateNewPlayer, which is
        /// why Update, OnDisable and ClearAll check it.
        /// </summary>
        ExSpine_RtSkinChange _copyPlayerSkin;
        bool mDelayCreate = false;

        private void Start()
        {
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Kills tweens on the suit avatar without completing them, so a drop cut short here leaves
        /// the avatar where the tween stopped.
        /// </summary>
        void OnDisable()
        {
            base.StopAllCoroutines();
            if (_copyPlayerSkin != null && _copyPlayerSkin._suitAvatar != null)
                DOTween.Kill(_copyPlayerSkin._suitAvatar.transform, false);
        }

        public void Init()
        {
            GenerateNewPlayer(true);
        }

        public void UpdatePlayerSkin()
        {
            GenerateNewPlayer(false);
        }

        /// <summary>
        /// Completes any running tween on the suit avatar before destroying it, then destroys the
        /// copy. The fields are not nulled because GenerateNewPlayer reassigns them right after.
        /// </summary>
        void ClearAll()
        {
            if (_copyPlayerSkin != null && _copyPlayerSkin._suitAvatar != null)
            {
                _copyPlayerSkin._suitAvatar.transform.DOKill(true);
                CommonCode.Ex_GameObject.safeDestory(_copyPlayerSkin._suitAvatar.gameObject);
            }
            if (mCopyPlayer != null) 
            {
                CommonCode.Ex_GameObject.safeDestory(mCopyPlayer);
            }
        }

        /// <summary>
        /// Every SpriteRenderer under each BoneFollower of the copy, inactive ones included, gets
        /// mPlayerPos.layer and the given sorting order.
        /// </summary>
        void InitEnchant(int _layer,int _SortingOrder)
        {
            List<BoneFollower> bRenders = FindScriptInChilds<BoneFollower>(_copyPlayerSkin.gameObject);
            for (int i = 0; i < bRenders.Count; ++i)
            {
                List<SpriteRenderer> sRenders = FindScriptInChilds<SpriteRenderer>(bRenders[i].gameObject);
                for (int j = 0; j < sRenders.Count; ++j)
                {
                    sRenders[j].gameObject.layer = mPlayerPos.layer;
                    sRenders[j].sortingOrder = _SortingOrder;
                }
            }
        }

        /// <summary>
        /// _isInit true marks the first build, which gets no drop sequence and no transform sound.
        /// oldHasSuit records whether the copy being replaced had a suit avatar, so the end of the
        /// method can pick a sound.
        /// </summary>
        private void GenerateNewPlayer(bool _isInit)
        {
            var oldHasSuit = false;
            if (!_isInit && (_copyPlayerSkin != null && _copyPlayerSkin._suitAvatar != null))
                oldHasSuit = true;
            // Reset before rebuilding so a suit offset from the previous copy does not carry over;
            // it is reapplied only when the new copy has a suit.
            mPlayerPos.transform.localPosition = Vector3.zero;
            ClearAll();
            // Stops a drop sequence that would otherwise keep driving the avatar just destroyed by
            // ClearAll.
            StopAllCoroutines();
            mCopyPlayer = RoleHelpFun.copyRole(Game_Level.rwInst.rPlayer, "playerCopy");
            _copyPlayerSkin = mCopyPlayer.GetComponent<ExSpine_RtSkinChange>();

            mCopyPlayer.transform.parent = mPlayerPos.transform;
            mCopyPlayer.layer = mPlayerPos.layer;
            mCopyPlayer.transform.localPosition = Vector3.zero;
            mCopyPlayer.transform.localRotation = Quaternion.identity;
            mCopyPlayer.transform.localScale = Vector3.one;

            // Save entries are objects cast with as, so any non-string entry becomes null in the
            // array handed to AddAllSkins.
            object[] skindatas = Game_SaveLoad.rSkins;
            string[] skins = new string[skindatas.Length];
            for (int i = 0; i < skindatas.Length; i++)
            {
                skins[i] = skindatas[i] as string;
            }
            // Proxy data is cleared, the saved list added, then the suit check runs; _suitAvatar
            // is read only after these three calls to choose the branch below.
            _copyPlayerSkin.ClearProxyDatas();
            _copyPlayerSkin.AddAllSkins(skins);
            _copyPlayerSkin.CheckAndCreateTempSuitSkin();
            //如果有Suit 换为Suit属性
            if (_copyPlayerSkin._suitAvatar != null)
            {
                _copyPlayerSkin._suitAvatar.gameObject.layer = mPlayerPos.layer;
                _copyPlayerSkin._suitAvatar.transform.localPosition = Vector3.zero;
                _copyPlayerSkin._suitAvatar.transform.localRotation = Quaternion.identity;
                _copyPlayerSkin.SetSuitAvatarScale(0);
                var dirComp = _copyPlayerSkin._suitAvatar.gameObject.GetComponent<CommonCode.Ex_Dir2View>();
                if (dirComp != null)
                    Destroy(dirComp);
                _copyPlayerSkin._suitAvatar._ani.GetComponent<MeshRenderer>().sortingOrder = mPlayerOrderLayer;

                // The whole host is shifted by the suit config's _skinEqPos, so the preview's
                // placement depends on which suit is worn.
                mPlayerPos.transform.localPosition = _copyPlayerSkin._suitAvatar.suitsCfg._skinEqPos;
            }
            else
            {
                // Without a suit, apply() is called only when the live role has no equips and no
                // skins, as reported by isMainPlayerEmptySkins.
                if (isMainPlayerEmptySkins()) _copyPlayerSkin.apply();
            }

            _copyPlayerSkin.rSkAni.GetComponent<MeshRenderer>().sortingOrder = mPlayerOrderLayer;
            _copyPlayerSkin.PlayAnimation(mPlayeIdle,true);

            _copyPlayerSkin.setShader("Spine/Skeleton",true);
            // Disabled bone followers are destroyed with their objects; enabled ones stay and are
            // restyled by InitEnchant below.
            var boneFollowers = FindScriptInChilds<BoneFollower>(_copyPlayerSkin.gameObject);
            for (int i = 0; i < boneFollowers.Count; i++)
            {
                if (!boneFollowers[i].enabled)
                {
                    CommonCode.Ex_GameObject.safeDestory(boneFollowers[i].gameObject);
                }
            }

            //展示附魔
            List<ParticleSystem> Renders = FindScriptInChilds<ParticleSystem>(_copyPlayerSkin.gameObject);
            // Particles under the suit avatar's mUIFxRoot join the list; the drop sequence starts
            // only on updates, never on the first build.
            if (_copyPlayerSkin._suitAvatar != null)
            {
                Renders.AddRange(FindScriptInChilds<ParticleSystem>(_copyPlayerSkin._suitAvatar.mUIFxRoot));
                if (!_isInit)
                {
                    StartCoroutine(coChankeSuitSkin());
                }
            }
            _copyPlayerSkin.SetSuitAvatarUIFxSortingOrder(mPlayerOrderLayer);
            for (int i = 0; i < Renders.Count; i++)
            {
                ParticleSystem.MainModule m = Renders[i].main;
                // Each collected particle system is moved onto the host's layer.
                Renders[i].gameObject.layer = mPlayerPos.layer;
            }
            InitEnchant(mPlayerPos.layer, mPlayerOrderLayer);
            // Sound choice, traced: no suit before and suit now plays skin_transform. Suit before
            // and none now plays skin_transform_cancel. Suit to suit, or none to none, plays
            // nothing.
            if (!_isInit)
            {
                if(!oldHasSuit && _copyPlayerSkin._suitAvatar != null)
                    Ex.fmod_play("", Vals_Audio.Inst["skin_transform"], Vector3.zero, null);
                if (oldHasSuit && _copyPlayerSkin._suitAvatar == null)
                    Ex.fmod_play("", Vals_Audio.Inst["skin_transform_cancel"], Vector3.zero, null);
            }
        }

        /// <summary>
        /// Returns false at the first non-empty entry in rEquips, then in rSkins. Null arrays count
        /// as empty, so a role with both arrays null returns true.
        /// </summary>
        bool isMainPlayerEmptySkins()
        {
            Game_Role mainRole = Game_Level.rwInst.rPlayer;
            string[] skins = mainRole.rEquips;
            if (skins != null)
            {
                for (int i = 0; i < skins.Length; i++)
                {
                    if (!string.IsNullOrEmpty(skins[i]))
                        return false;
                }
            }

            string[] suits = mainRole.rSkins;
            if (suits != null)
            {
                for (int i = 0; i < suits.Length; i++)
                {
                    if (!string.IsNullOrEmpty(suits[i]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The avatar is placed 6 units above the copy and loops the loading animation. After 0.01
        /// s it tweens back to y 0 over 0.5 s. All waits are real-time and the tween uses
        /// SetUpdate(true), so the sequence runs while game time is paused. The burst appears at
        /// 0.15 s. The landing animation starts at 0.5 s, when the tween ends, and the coroutine
        /// waits for it before idling.
        /// </summary>
        IEnumerator coChankeSuitSkin()
        {
            if (_copyPlayerSkin._suitAvatar != null)
            {
                Vector3 pos = _copyPlayerSkin.transform.localPosition;
                pos.y += 6f;
                _copyPlayerSkin._suitAvatar.transform.localPosition = pos;
                _copyPlayerSkin.PlayAnimation("loading_xh", true);

                yield return new WaitForSecondsRealtime(0.01f);
                // DOTween.timeScale is global, so this resets the speed of every tween, not only
                // this one.
                DOTween.timeScale = 1;
                _copyPlayerSkin._suitAvatar.transform.DOLocalMoveY(0, 0.5f, false).SetUpdate(true);
                yield return new WaitForSecondsRealtime(0.15f);

                if (_fxSuitGonee.loaded != null)
                {
                    GameObject fxProto = GameObject.Instantiate(_fxSuitGonee.loaded, mSuitFxPos.transform.position, Quaternion.identity);
                    fxProto.transform.parent = mSuitFxPos.transform;
                    fxProto.transform.localScale = Vector3.one;
                    fxProto.transform.localPosition = Vector3.zero;
                    fxProto.transform.rotation = Quaternion.identity;

                    // 获取渲染组件
                    List<ParticleSystemRenderer> FXRenders = FindScriptInChilds<ParticleSystemRenderer>(fxProto);
                    // Finds the lowest sortingOrder among the effect's renderers, starting from a
                    // large sentinel.
                    int minOrder = 9999999;
                    for (int i = 0; i < FXRenders.Count; i++)
                    {
                        ParticleSystemRenderer curFXLayerItem = FXRenders[i].gameObject.GetComponent<ParticleSystemRenderer>();
                        if (curFXLayerItem.sortingOrder < minOrder)
                        {
                            minOrder = curFXLayerItem.sortingOrder;
                        }
                    }
                    for (int i = 0; i < FXRenders.Count; i++)
                    {
                        // 重置
                        ParticleSystemRenderer curFXLayerItem = FXRenders[i].gameObject.GetComponent<ParticleSystemRenderer>();
                        // Example: renderers at 5, 7 and 10 with mPlayerOrderLayer 100 become 100,
                        // 102 and 105. Their relative order is kept, but they start at the host's
                        // order.
                        int fxSortingOffset = curFXLayerItem.sortingOrder - minOrder;
                        curFXLayerItem.sortingOrder = mPlayerOrderLayer + fxSortingOffset;
                        FXRenders[i].gameObject.layer = mPlayerPos.layer;
                    }
                }
                yield return new WaitForSecondsRealtime(0.35f);
                // The Complete callback clears coStop, and the loop yields once per frame until
                // then.
                bool coStop = true;
                _copyPlayerSkin.PlayAnimation("rc_luodi", false).Complete += (Spine.TrackEntry e) => { coStop = false; };
                while (coStop)
                {
                    yield return null;
                }

                _copyPlayerSkin.PlayAnimation(this.mPlayeIdle, true);
            }
        }



        public void Show()
        {

        }

        void Update()
        {
            // Forces the copy's skin to refresh every frame; nothing runs before the first build.
            if (_copyPlayerSkin != null)
            {
                _copyPlayerSkin.ForceUpdate();
            }
        }

        //子对象
        public static List<T> FindScriptInChilds<T>(GameObject _go) where T : Component
        {
            // Returns null for null input; otherwise returns a new list with every T on _go and
            // its children, inactive ones included.
            if (_go == null) return null;
            List<T> list = new List<T>();
            foreach (var item in _go.GetComponentsInChildren<T>(true))//true=>隐藏对象也要
            {
                list.Add(item);
            }
            return list;
        }
    }
}
