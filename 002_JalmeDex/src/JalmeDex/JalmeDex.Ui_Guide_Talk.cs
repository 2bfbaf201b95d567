/*
 * Plays a scripted dialogue overlay. showGuide creates or reuses one shared instance, masks the
 * screen, slows game time to near zero and loads the talk config by id. init places the speaking
 * roles on the left and right, then two coroutines run side by side: one steps through the lines
 * and one moves the camera. Each change that must be undone later (time scale, hidden battle HUD,
 * hidden world renderers, camera state) is chained onto the static _onEnd delegate at the moment
 * it is made, together with marking the guide complete. ui_destroy invokes that chain when the
 * talk finishes. Because time is scaled near zero, the coroutine waits here use real time and the
 * tweens are set to ignore the time scale.
 */
namespace JalmeDex
{
    using System;
    using System.Collections;
    using CommonCode;
    using DG.Tweening;
    using Spine.Unity;
    using UnityEngine;

    public class Ui_Guide_Talk : Ui_Generic
    {
        /// <summary>
        /// The one live overlay; showGuide creates it on first use and reuses it while it exists.
        /// </summary>
        private static Ui_Guide_Talk _inst;
        /// <summary>
        /// Static, so callbacks from showGuide, coGuide and coCamState build up in one chain.
        /// Multicast delegates run in the order they were added, so the caller's onEnd runs first,
        /// before the time scale is restored.
        /// </summary>
        private static System.Action _onEnd;
        [SerializeField]
        private talkGuideCfg guideCfg;
        [SerializeField]
        private GameObject _content;
        [SerializeField]
        private Animation _uiAnim;
        [SerializeField]
        private RectTransform _posLeft;
        [SerializeField]
        private RectTransform _posRight;
        [SerializeField]
        private Ui_Guide_Talk_Role _player;
        [SerializeField]
        private Ui_Guide_Talk_Role _boss;
        [SerializeField]
        private Ui_Guide_Talk_Role _NPC;
        [SerializeField]
        private Ui_Guide_Talk_Role _guideMan;
        private Ui_Guide_Talk_Role _curRole;
        private Ui_Guide_Talk_Role _lastRole;
        [SerializeField]
        private Spine.Unity.SkeletonDataAsset[] _NPCAnimDatas;
        [SerializeField]
        private Transform _msgTrans;
        [SerializeField]
        private UnityEngine.UI.Text _msgL;
        [SerializeField]
        private UnityEngine.UI.Text _msgR;
        [SerializeField]
        private AnimationCurve _msgCurve;
        /// <summary>
        /// Id of the line on screen. coTalk waits for it to change, and both skipTalk and the
        /// per-line timer advance it.
        /// </summary>
        private int _curTalkID;
        [SerializeField]
        private float _copyScale = 100f;
        [SerializeField]
        private float _skipLockTime = 1f;

        /// <summary>
        /// Uses Unity's overloaded equality, so an instance whose object has been destroyed also
        /// counts as null here.
        /// </summary>
        public static bool isInGuide() =>
            (_inst != null);

        public static void showGuide(int guideId, System.Action onEnd = null)
        {
            // When plot guidance is skipped, the callback runs at once and no UI is created.
            if (Game_SaveLoad.isSkipPlotGuidance)
            {
                if (onEnd != null)
                {
                    onEnd();
                }
            }
            else
            {
                if (_inst == null)
                {
                    _inst = UnityEngine.Object.Instantiate<GameObject>(ResLoader.Load<GameObject>("ui/Ui_Guide_Talk")).GetComponent<Ui_Guide_Talk>();
                }
                // Assigned, not combined: a second showGuide call replaces any callbacks still
                // chained from an earlier guide.
                _onEnd = onEnd;
                // The content stays hidden until coGuide has waited out the screen mask.
                _inst._content.to(false);
                _inst.StartCoroutine(_inst.coGuide(guideId));
                // The battle HUD is hidden, and its restore chained, only when it is active at
                // this point. A HUD that was already hidden therefore stays hidden afterwards.
                if (Glb<Ui_Battle>.hasInst && Glb<Ui_Battle>.Inst.gameObject.activeInHierarchy)
                {
                    Glb<Ui_Battle>.Inst.gameObject.to(false);
                    _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
                    {
                        Glb<Ui_Battle>.Inst.gameObject.to(true);
                    }));
                }
            }
        }

        private IEnumerator coGuide(int guideId)
        {
            Game_GlbFunc.screenMask(1f, 0x3e7);
            // Real time is needed because the time scale is about to drop to 0.0001, where a
            // scaled 0.5 s wait would last about 5000 real seconds.
            yield return new WaitForSecondsRealtime(0.5f);
            Game_ExFunc.timeScaleSet(0.0001f);
            this._content.to(true);
            _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
            {
                Game_ExFunc.timeScaleSet(1f);
            }));
            // If no config exists, init ends the guide immediately, and the null check below then
            // stops this coroutine.
            _inst.init(guideId);
            if (this.guideCfg == null)
            {
                yield break;
            }
            // Added after init, so on a missing config init runs _onEnd and destroys before this
            // completion step is attached; such a guide is not marked done.
            _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
            {
                Game_SaveLoad.setGuideTalkComplete(guideId);
                Game_ExFunc.timeScaleSet(1f);
            }));
            // The world player's renderer is hidden while the guide runs. It is re-enabled only if
            // the player's skin changer has no suit avatar at that time.
            if (Game_Level.rwInst.rPlayer != null)
            {
                MeshRenderer playerRender = Game_Level.rwInst.rPlayer.GetComponentInChildren<MeshRenderer>();
                playerRender.enabled = false;
                _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
                {
                    if (Game_Level.rwInst.rPlayer.rAniComp.skinChange._suitAvatar == null)
                    {
                        playerRender.enabled = true;
                    }
                }));
            }
            if (RoleHelpFun.findBoss(true) != null)
            {
                // findBoss is called a second time here; the boss renderer is hidden and always
                // re-enabled at the end.
                MeshRenderer bossRender = RoleHelpFun.findBoss(true).GetComponentInChildren<MeshRenderer>();
                bossRender.enabled = false;
                _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
                {
                    bossRender.enabled = true;
                }));
            }
        }

        private void init(int guideId)
        {
            this.guideCfg = Vals_GuideTalk.Inst.getGuideCfg(guideId);
            if (this.guideCfg == null)
            {
                _onEnd?.Invoke();
                this.ui_destroy();
            }
            else
            {
                // All widgets except the guide man start hidden. initRole shows only the roles
                // named for a side that it can build.
                this._player.gameObject.to(false);
                this._boss.gameObject.to(false);
                this._NPC.gameObject.to(false);
                // Left and right each get their own position offset but share one scale offset.
                this.initRole(this.guideCfg._leftRole, this._posLeft.anchoredPosition, this.guideCfg._posOffest_L, this.guideCfg._scaleOffset);
                this.initRole(this.guideCfg._rightRole, this._posRight.anchoredPosition, this.guideCfg._posOffest_R, this.guideCfg._scaleOffset);
                this._msgL.textSet("", null);
                this._msgR.textSet("", null);
                // StartCoroutine runs each coroutine up to its first yield right away. coCamState
                // therefore chains its camera restore during init, ahead of coGuide's completion
                // step.
                base.StartCoroutine(this.coTalk());
                base.StartCoroutine(this.coCamState());
                this.tweenInOut(true);
            }
        }

        private void initRole(talkRole role, Vector2 pos, Vector2 offset, float scaleOffset)
        {
            // Stays null for the NPC, whose widget uses its own child skeleton, so only the copied
            // roles get the sorting order set below.
            Spine.Unity.SkeletonAnimation anim = null;
            switch (role)
            {
                case talkRole.player:
                    // Outside a level, no player copy is made and that side stays empty.
                    if (Game_Level.rIsInLevel)
                    {
                        this._player.gameObject.to(true);
                        anim = RoleHelpFun.copyRole(Game_Level.rwInst.rPlayer, "playerCopy", false).GetComponent<Spine.Unity.SkeletonAnimation>();
                        this._player.initRole(role, anim, this._copyScale, scaleOffset, null);
                        this._player.moveIn(pos, offset, 0.1f);
                    }
                    break;

                case talkRole.npc:
                    this._NPC.gameObject.to(true);
                    // _npcId indexes _NPCAnimDatas directly, so an id outside the array throws
                    // here.
                    this._NPC.initRole(role, anim, this._copyScale, scaleOffset, this._NPCAnimDatas[this.guideCfg._npcId]);
                    this._NPC.moveIn(pos, offset, 0.1f);
                    break;

                case talkRole.boss:
                    // If no boss is found, the boss side stays empty.
                    Game_Role role2 = RoleHelpFun.findBoss(true);
                    if (role2 != null)
                    {
                        anim = RoleHelpFun.copyRole(role2, "bossCopy", false).GetComponent<Spine.Unity.SkeletonAnimation>();
                        this._boss.gameObject.to(true);
                        this._boss.initRole(role, anim, this._copyScale, scaleOffset, null);
                        this._boss.moveIn(pos, offset, 0.1f);
                    }
                    break;

                case talkRole.guideMan:
                    if (Game_Level.rIsInLevel)
                    {
                        this._guideMan.gameObject.to(true);
                        anim = RoleHelpFun.copyRole(Game_Level.rwInst.rGuideMan, "guideManCopy", false).GetComponent<Spine.Unity.SkeletonAnimation>();
                        this._guideMan.initRole(role, anim, this._copyScale, scaleOffset, null);
                        this._guideMan.moveIn(pos, offset, 0.1f);
                    }
                    break;
            }
            if (anim != null)
            {
                // Applies only to copies made above; the order is the same for every role.
                anim.GetComponent<MeshRenderer>().sortingOrder = 0x78;
            }
        }

        public override void ui_destroy()
        {
            // Coroutines are stopped first so that coTalk and coCamState cannot change the UI or
            // chain more callbacks after the chain has run.
            base.StopAllCoroutines();
            // Stops the message box tilt tween before the object goes away.
            this._msgTrans.DOKill(false);
            if (_onEnd != null)
            {
                _onEnd();
            }
            base.ui_destroy();
        }

        /// <summary>
        /// Ends the guide without waiting for the remaining lines.
        /// </summary>
        public void EndTalk()
        {
            if (_onEnd != null)
            {
                _onEnd();
            }
            this.ui_destroy();
        }

        private IEnumerator coCamState()
        {
            // With no first camera state, the camera is left alone and no restore is chained.
            if (this.guideCfg._camState1.isNull())
            {
                yield break;
            }
            // The tag in use before any move is captured, and the chained restore returns to it
            // with a move time of -1.
            string origState = Glb<Game_CamMgr>.Inst.rCurStateTag;
            _onEnd = (System.Action) Delegate.Combine(_onEnd, (System.Action) (() =>
            {
                Glb<Game_CamMgr>.Inst.changeCamState(origState, -1f, false, null);
            }));
            // Moves to state 1 and then to state 2, each over _camMoveTime real seconds. For
            // example, with a time of 2 and looping on, this alternates every 2 s until ui_destroy
            // stops the coroutine. With no state 2, it stops after the first move even if looping
            // is set.
            do
            {
                Glb<Game_CamMgr>.Inst.changeCamState(this.guideCfg._camState1, this.guideCfg._camMoveTime, false, null);
                yield return new WaitForSecondsRealtime(this.guideCfg._camMoveTime);
                if (this.guideCfg._camState2.isNull())
                {
                    yield break;
                }
                Glb<Game_CamMgr>.Inst.changeCamState(this.guideCfg._camState2, this.guideCfg._camMoveTime, false, null);
                yield return new WaitForSecondsRealtime(this.guideCfg._camMoveTime);
            }
            while (this.guideCfg._isCamLoop);
        }

        private IEnumerator coTalk()
        {
            // Waits one frame so the first line starts no earlier than the next frame, after init
            // and tweenInOut have returned.
            yield return null;
            foreach (talkInfo info in this.guideCfg._talkList)
            {
                // Waits 0.3 s before the first line, when there is no previous speaker, and 0.1 s
                // before each later line.
                yield return new WaitForSecondsRealtime((this._lastRole != null) ? 0.1f : 0.3f);
                // The side is found by comparing only with the left role. If both sides name the
                // same role, every line goes to the left box.
                bool isLeft = info._talkRole == this.guideCfg._leftRole;
                RefGameObject fxTalk = info._fxTalk;
                switch (info._talkRole)
                {
                    case talkRole.player:
                        this._curRole = this._player;
                        // Player lines never spawn the talk effect.
                        fxTalk = null;
                        break;

                    case talkRole.npc:
                        this._curRole = this._NPC;
                        break;

                    case talkRole.boss:
                        this._curRole = this._boss;
                        break;

                    case talkRole.guideMan:
                        this._curRole = this._guideMan;
                        break;
                }
                // On a change of speaker, the previous one goes idle, darkens and moves back. The
                // new one steps forward at full colour, and the box tilts toward it.
                if (this._curRole != this._lastRole)
                {
                    if (this._lastRole != null)
                    {
                        this._lastRole.playAni("", true, null);
                        this._lastRole.setAniDark(true);
                        this._lastRole.talkEnd();
                    }
                    this._curRole.startTalk();
                    this._curRole.setAniDark(false);
                    // Rotates -3 degrees on z for a left speaker and +3 for a right one.
                    Vector3 tilt = isLeft ? new Vector3(0f, 0f, -3f) : new Vector3(0f, 0f, 3f);
                    this._msgTrans.DOLocalRotate(tilt, 0.1f, RotateMode.Fast).SetUpdate<Tweener>(true).SetEase<Tweener>(this._msgCurve);
                    yield return new WaitForSecondsRealtime(0.2f);
                }
                if (isLeft)
                {
                    this._msgL.textSetLocal(info._msgId, LangPack.rFontS);
                    TextBestFitExtention.MyBestFit(this._msgL);
                }
                else
                {
                    this._msgR.textSetLocal(info._msgId, LangPack.rFontS);
                    TextBestFitExtention.MyBestFit(this._msgR);
                }
                // A non-looping animation returns to the default loop afterwards (see playAni).
                this._curRole.playAni(info._animName, info._isAnimLoop, fxTalk);
                if (info._audioName.isNotNull())
                {
                    Ex.fmod_eventPlay("", info._audioName, default(Vector3), null);
                }
                // Each line ends on whichever comes first, the timer or a skip. The delayed call
                // increments only if the id is still the one it captured. For example, with
                // _showTime 2 and _skipLockTime 1, a skip at 1.5 s moves the id from 0 to 1. At 2
                // s the timer sees 1 and does nothing, so no line is skipped twice.
                int talkId = this._curTalkID;
                "skipTalk".isLocked(this._skipLockTime, true);
                CommonCode.Ex.delayCallAbsLite(info._showTime, () =>
                {
                    if (talkId == this._curTalkID)
                    {
                        this._curTalkID++;
                    }
                });
                // Polls each frame until the timer or skipTalk changes the id.
                while (this._curTalkID == talkId)
                {
                    yield return null;
                }
                // Clears both boxes between lines, so only the current speaker's text is shown.
                this._msgL.textSet("", null);
                this._msgR.textSet("", null);
                this._lastRole = this._curRole;
            }
            // Only active widgets slide out when all lines are done.
            if (this._player.isActiveAndEnabled)
            {
                this._player.moveOut();
            }
            if (this._NPC.isActiveAndEnabled)
            {
                this._NPC.moveOut();
            }
            if (this._boss.isActiveAndEnabled)
            {
                this._boss.moveOut();
            }
            this.tweenInOut(false);
            // The 0.6 s real-time wait outlasts the 0.5 s exit slide before ui_destroy runs the
            // chain.
            Game_GlbFunc.screenMask(1f, 0x3e7);
            yield return new WaitForSecondsRealtime(0.6f);
            this.ui_destroy();
        }

        /// <summary>
        /// Advances the current line only when the check on the "skipTalk" key, set when the line
        /// started, reports it as not locked.
        /// </summary>
        public void skipTalk()
        {
            if (!"skipTalk".isLocked(this._skipLockTime, false))
            {
                this._curTalkID++;
            }
        }
    }

    /// <summary>
    /// Per-guide settings: which role stands on each side, the camera sequence, the lines, and how
    /// speakers move and scale.
    /// </summary>
    [Serializable]
    public class talkGuideCfg
    {
        public int _id;
        public int _npcId;
        public talkRole _leftRole;
        public talkRole _rightRole;
        public string _camState1;
        public string _camState2;
        public bool _isCamLoop;
        public talkInfo[] _talkList;
        public float _camMoveTime = 2f;
        public float _scaleOffset = 1.2f;
        /// <summary>
        /// Offsets are mirrored so the speaker moves toward the centre. For example, a left stand
        /// position of (-400, 0) gives a talk position of (-250, 20).
        /// </summary>
        public Vector2 _posOffest_L = new Vector2(150f, 20f);
        public Vector2 _posOffest_R = new Vector2(-150f, 20f);
    }

    /// <summary>
    /// One line of dialogue: speaker, text key, animation, optional effect and sound, and the
    /// seconds it stays up before advancing on its own.
    /// </summary>
    [Serializable]
    public class talkInfo
    {
        public talkRole _talkRole;
        public string _msgId = "m";
        public string _animName;
        public bool _isAnimLoop;
        public RefGameObject _fxTalk;
        public string _audioName;
        public float _showTime = 2f;
    }

    /// <summary>
    /// One speaker slot in the overlay. It holds a skeleton, slides in and out, and moves forward
    /// and enlarges while talking.
    /// </summary>
    public class Ui_Guide_Talk_Role : MonoBehaviour
    {
        private talkRole _type;
        private Spine.Unity.SkeletonAnimation _anim;
        private RectTransform _rect;
        [SerializeField]
        private string _defaultAnim = "huxi";
        private RefGameObject _fx;
        private Vector2 _standPos;
        private Vector2 _talkPos;
        private Vector3 _standScale;
        private float _talkScaleOffset;
        private ExSpine_RtSkinChange _skinChange;

        private void Awake()
        {
            this._rect = base.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Player, boss and guide man use a copied skeleton passed in, which is parented here. The
        /// NPC reuses its child skeleton with new data swapped in. Every path ends with the default
        /// animation, tinted dark.
        /// </summary>
        public void initRole(talkRole type, Spine.Unity.SkeletonAnimation anim, float _aniScale, float scaleOffset, Spine.Unity.SkeletonDataAsset _npcDatas = null)
        {
            this._type = type;
            this._talkScaleOffset = scaleOffset;
            switch (type)
            {
                case talkRole.player:
                case talkRole.boss:
                {
                    this._anim = anim;
                    // The copy's scale is multiplied, not replaced. For example, a copy at 0.01
                    // with _aniScale 100 ends at 1.
                    Vector3 localScale = this._anim.transform.localScale * _aniScale;
                    this._anim.transform.SetParent(base.transform);
                    this._anim.transform.localPosition = Vector3.zero;
                    this._anim.transform.localEulerAngles = Vector3.zero;
                    this._anim.transform.localScale = localScale;
                    this._anim.gameObject.AddComponent<Ex_SpinePlayAbs>();
                    if (type == talkRole.player)
                    {
                        this._skinChange = anim.gameObject.GetComponent<ExSpine_RtSkinChange>();
                        // Only the player gets skin-changer setup, including sorting order 120 and
                        // the per-frame effect update in Update.
                        this._skinChange.AddAllSkins(Game_Level.rwInst.rPlayer.rSkins);
                        this._skinChange.CheckAndCreateTempSuitSkin();
                        this._skinChange.SetSuitAvatarScale(4);
                        this._skinChange.setShader("Spine/Skeleton", true);
                        this._skinChange.SetSortingOrder(120);
                        this._skinChange.SetSuitAvatarUIFxSortingOrder(120);
                    }
                    else
                    {
                        // This changes the shader on the data asset's material, which other
                        // skeletons using that asset also use. OnDisable switches it back.
                        this._anim.skeletonDataAsset.atlasAssets[0].materials[0].shader = Shader.Find("Spine/Skeleton");
                    }
                    break;
                }
                case talkRole.npc:
                    // The NPC's scale is set outright to _aniScale, not multiplied as for copies.
                    this._anim = base.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
                    this._anim.skeletonDataAsset = _npcDatas;
                    this._anim.Initialize(true);
                    this._anim.skeletonDataAsset.atlasAssets[0].materials[0].shader = Shader.Find("Spine/Skeleton");
                    this._anim.transform.localScale = Vector3.one * _aniScale;
                    break;

                case talkRole.guideMan:
                {
                    this._anim = anim;
                    Vector3 localScale = this._anim.transform.localScale * _aniScale;
                    this._anim.transform.SetParent(base.transform);
                    this._anim.transform.localPosition = Vector3.zero;
                    this._anim.transform.localEulerAngles = Vector3.zero;
                    this._anim.transform.localScale = localScale;
                    this._anim.gameObject.AddComponent<Ex_SpinePlayAbs>();
                    this._anim.skeletonDataAsset.atlasAssets[0].materials[0].shader = Shader.Find("Spine/Skeleton");
                    break;
                }
            }
            // On an animation event named "showFx", the effect stored by playAni is spawned under
            // the skeleton at the "zui" bone. This happens only when that effect has been loaded.
            this._anim.state.Event += delegate (Spine.TrackEntry t, Spine.Event e) {
                if ((this._fx != null) && !(this._fx.loaded == null))
                {
                    if (e.ToString() == "showFx")
                    {
                        GameObject fxObj = UnityEngine.Object.Instantiate<GameObject>(this._fx.loaded, this._anim.transform);
                        // Mirrors the effect for widgets left of the anchor (x <= 0) so that it
                        // faces inward.
                        float x = (this._rect.anchoredPosition.x > 0f) ? 1f : -1f;
                        fxObj.transform.localScale = new Vector3(x, 1f, 1f);
                        fxObj.transform.localPosition = this._anim.skeleton.FindBone("zui").GetLocalPosition();
                    }
                }
            };
            this.playAni("", true, null);
            this.setAniDark(true);
        }

        /// <summary>
        /// Starts 500 units below and 800 further outward, then eases to pos. For example, pos
        /// (-400, 0) starts at (-1200, -500).
        /// </summary>
        public void moveIn(Vector2 pos, Vector2 offset, float duration)
        {
            this._standPos = pos;
            this._talkPos = pos + offset;
            Vector2 anchoredPosition = pos;
            anchoredPosition.y -= 500f;
            anchoredPosition.x += 800 * ((anchoredPosition.x > 0f) ? 1 : -1);
            this._rect.anchoredPosition = anchoredPosition;
            this._rect.DOAnchorPos3D((Vector3) pos, duration, false).SetEase<Tweener>(Ease.InOutBack).SetUpdate<Tweener>(true);
            Vector3 localScale = this._anim.transform.localScale;
            // The XOR is true when the signs of scale.x and pos.x differ. In that case the
            // skeleton is flipped, so pos.x -400 with scale.x 1 becomes -1. The flipped scale
            // becomes the stand scale used by startTalk and talkEnd.
            if ((localScale.x > 0f) ^ (pos.x > 0f))
            {
                localScale.x *= -1f;
                this._anim.transform.localScale = localScale;
            }
            this._standScale = localScale;
        }

        /// <summary>
        /// Slides from wherever it is now, 500 down and 800 outward over 0.5 s, with z reset to 0.
        /// </summary>
        public void moveOut()
        {
            Vector3 anchoredPosition3D = this._rect.anchoredPosition3D;
            anchoredPosition3D.z = 0f;
            anchoredPosition3D.y -= 500f;
            anchoredPosition3D.x += 800 * ((anchoredPosition3D.x > 0f) ? 1 : -1);
            this._rect.DOAnchorPos3D(anchoredPosition3D, 0.5f, false).SetUpdate<Tweener>(true);
        }

        /// <summary>
        /// Puts back the lit shaders that initRole replaced and kills this widget's tweens.
        /// </summary>
        private void OnDisable()
        {
            if (this._anim != null)
            {
                switch (this._type)
                {
                    case talkRole.player:
                        this._anim.GetComponent<ExSpine_RtSkinChange>().setShader("Custom/Spine Vertex Lit", false);
                        break;

                    case talkRole.boss:
                    case talkRole.npc:
                        this._anim.skeletonDataAsset.atlasAssets[0].materials[0].shader = Shader.Find("Custom/Spine Vertex Lit Fog");
                        break;

                    case talkRole.guideMan:
                        this._anim.GetComponent<ExSpine_RtSkinChange>().setShader("Custom/Spine Vertex Lit", false);
                        break;
                }
                this._anim.transform.DOKill(false);
            }
            this._rect.DOKill(false);
        }

        public void startTalk()
        {
            // Moves to the talk position and scales to the stand scale times the offset, for
            // example (-1, 1, 1) × 1.2 gives (-1.2, 1.2, 1.2).
            this._rect.DOAnchorPos3D((Vector3) this._talkPos, 0.3f, false).SetUpdate<Tweener>(true);
            if (this._anim != null)
            {
                this._anim.transform.DOScale(this._standScale * this._talkScaleOffset, 0.3f).SetUpdate<Tweener>(true);
            }
        }

        /// <summary>
        /// Returns to the stand position and stand scale.
        /// </summary>
        public void talkEnd()
        {
            this._rect.DOAnchorPos3D((Vector3) this._standPos, 0.5f, false).SetUpdate<Tweener>(true);
            if (this._anim != null)
            {
                this._anim.transform.DOScale(this._standScale, 0.3f).SetUpdate<Tweener>(true);
            }
        }

        /// <summary>
        /// Stores fx for the event handler, so each call replaces or clears the effect. An empty
        /// name plays the default animation, looped.
        /// </summary>
        public void playAni(string aniName = "", bool isLoop = true, RefGameObject fx = null)
        {
            this._fx = fx;
            if (aniName.isNull())
            {
                // Two arguments bind to the two-parameter overload, which needs no default values
                // filled in, so this does not recurse.
                this.playAni(this._defaultAnim, true);
            }
            else
            {
                this.playAni(aniName, isLoop);
                if (!isLoop && this._anim != null)
                {
                    // Queues the default loop on track 0 after a one-shot animation, and does the
                    // same on the skin changer.
                    this._anim.state.AddAnimation(0, this._defaultAnim, true, 0f);
                    if (this._skinChange != null)
                    {
                        this._skinChange.AddAnimation(this._defaultAnim, true);
                    }
                }
            }
        }

        public void playAni(string aniName, bool isLoop = true)
        {
            if (this._anim == null)
            {
                return;
            }
            // Replaces whatever is on track 0 at once; does nothing when no skeleton was set up.
            this._anim.state.SetAnimation(0, aniName, isLoop);
            if (this._skinChange != null)
            {
                this._skinChange.PlayAnimation(aniName, isLoop);
            }
        }

        public void setAniDark(bool isDark)
        {
            if (this._anim == null)
            {
                return;
            }
            // Grey marks the listener and white the speaker.
            this._anim.skeleton.SetColor(isDark ? Color.grey : Color.white);
        }

        /// <summary>
        /// Only the player has a skin changer, so this per-frame effect refresh runs only for the
        /// player's widget.
        /// </summary>
        private void Update()
        {
            if (this._skinChange != null)
            {
                this._skinChange.ForceUpdateFx();
            }
        }
    }
}
