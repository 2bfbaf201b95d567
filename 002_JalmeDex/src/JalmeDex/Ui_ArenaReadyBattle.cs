/*
 * Plays the versus intro before an arena fight. onInit takes the player and opponent skin copies
 * from the current arena level and parents them into two UI rects. It sets their animation, scale
 * and shader, fills in both names, and hides the names and the versus effect. The coroutine then
 * plays the start sound and shows the effect. It slides both rects through three preset positions
 * and plays the exit animation while sliding them back. Finally it switches the camera to the
 * "arena" state and destroys this UI. Both position arrays are read at indices 0, 1 and 2, so each
 * needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using Spine.Unity;

namespace JalmeDex
{
    public class Ui_ArenaReadyBattle : Ui_Generic
    {
        [SerializeField]
        private Text _playerName;

        [SerializeField]
        private Text _playerName_1;

        [SerializeField]
        private RectTransform _playerCopyRect;

        [SerializeField]
        private RectTransform _vsRoleCopyRect;

        /// <summary>
        /// Local scale given to both copied skins once they sit under the UI rects; by default they
        /// are enlarged 200 times on each axis.
        /// </summary>
        [SerializeField]
        private Vector3 _copyScale = new Vector3(200, 200, 200);

        [SerializeField]
        private Vector3[] _playerPos;

        [SerializeField]
        private Vector3[] _vsRolePos;

        [SerializeField]
        private AnimationCurve _curvePosSlip;

        [SerializeField]
        private AnimationCurve _curvePosOut;

        [SerializeField]
        private string _roleAniIn = "jjc_hx";

        [SerializeField]
        private string _roleAniOut = "houtiao";

        [SerializeField]
        SkeletonAnimation _fxVs;



        protected override void onInit()
        {
            var lvlArena = (Game_Level.rwInst as Game_Level_Arena);
            var playerCopySkin = lvlArena.rCopyPlayerSkin;
            var vsRoleCopySkin = lvlArena.rCopyVsRoleSkin;

            // Zeroing local rotation and position centres each skin on its rect, so moving the
            // rect later moves the skin with it.
            playerCopySkin.transform.parent = _playerCopyRect;
            playerCopySkin.transform.localEulerAngles = Vector3.zero;
            playerCopySkin.transform.localPosition = Vector3.zero;
            playerCopySkin.transform.localScale = _copyScale;

            vsRoleCopySkin.transform.parent = _vsRoleCopyRect;
            vsRoleCopySkin.transform.localEulerAngles = Vector3.zero;
            vsRoleCopySkin.transform.localPosition = Vector3.zero;
            vsRoleCopySkin.transform.localScale = _copyScale;

            // The suit avatar is created first so the null check below can find it. If it is still
            // null, the component removal is skipped but the scale is still set.
            playerCopySkin.CheckAndCreateTempSuitSkin();

            if (playerCopySkin._suitAvatar != null)
            {
                var commParams = playerCopySkin._suitAvatar.gameObject.GetComponent<CommonCode.Ex_Dir2View>();
                if (commParams != null)
                {
                    GameObject.Destroy(commParams);
                }
            }

            playerCopySkin.SetSuitAvatarScale(2);

            vsRoleCopySkin.CheckAndCreateTempSuitSkin();

            if (vsRoleCopySkin._suitAvatar != null)
            {
                var comm = vsRoleCopySkin._suitAvatar.gameObject.GetComponent<CommonCode.Ex_Dir2View>();
                if (comm != null)
                {
                    GameObject.Destroy(comm);
                }
            }
            vsRoleCopySkin.SetSuitAvatarScale(2);

            // Both skins loop the entry animation until the coroutine switches them to the exit
            // animation.
            playerCopySkin.PlayAnimation(_roleAniIn, true);
            playerCopySkin.SetSuitAvatarUIFxSortingOrder(0);
            playerCopySkin.setShader("Spine/Skeleton");

            vsRoleCopySkin.PlayAnimation(_roleAniIn, true);
            vsRoleCopySkin.SetSuitAvatarUIFxSortingOrder(0);
            vsRoleCopySkin.setShader("Spine/Skeleton");

            // The rects start at index 0, and the coroutine moves them 0 to 1 to 2 and back to 0.
            _playerCopyRect.anchoredPosition3D = _playerPos[0];
            _vsRoleCopyRect.anchoredPosition3D = _vsRolePos[0];

            // Falls back to the localized "you" and "otherPlayer" entries when the level gives no
            // name.
            Ex.textSet(_playerName, Ex.isNotNull(lvlArena.rPlayerName) ? lvlArena.rPlayerName : Ex.local("you"));
            Ex.textSet(_playerName_1, Ex.isNotNull(lvlArena.rVsRoleName) ? lvlArena.rVsRoleName : Ex.local("otherPlayer"));
            Ex_GameObject.to(_playerName.transform.parent.gameObject, false);
            Ex_GameObject.to(_playerName_1.transform.parent.gameObject, false);

            Ex_GameObject.to(_fxVs.gameObject, false);

            StartCoroutine(coProc(lvlArena, playerCopySkin, vsRoleCopySkin));
        }

        /// <summary>
        /// Timeline: a 0.5 s wait, a 0.3 s slide in and a 0.7 s curved slide. Then a 0.8 s hold,
        /// then a 0.4 s slide out that starts together with the camera change. The UI is destroyed
        /// 0.9 s after that.
        /// </summary>
        IEnumerator coProc(Game_Level_Arena arena, ExSpine_RtSkinChange playerCopySkin, ExSpine_RtSkinChange vsRoleCopySkin)
        {
            yield return Ex.waitAbs(0.5f);

            Ex.fmod_play("", Vals_Audio.Inst["onArenaStart"], default);

            Ex_GameObject.to(_fxVs.gameObject, true);
            _fxVs.state.SetAnimation(0, "xl", false);
            yield return CommonCode.Ex.fromTo_raw(0, 1, (rate) =>
            {
                // Unity reports a destroyed component as null, so the tween step stops touching
                // the rects once this UI is gone.
                if (this == null) return;

                if (_playerCopyRect != null)
                {
                    _playerCopyRect.anchoredPosition3D = Vector3.Lerp(_playerPos[0], _playerPos[1], rate);
                }
                if (_vsRoleCopyRect != null)
                {
                    _vsRoleCopyRect.anchoredPosition3D = Vector3.Lerp(_vsRolePos[0], _vsRolePos[1], rate);
                }

            }, 0.3f);

            Ex_GameObject.to(_playerName.transform.parent.gameObject, true);
            Ex_GameObject.to(_playerName_1.transform.parent.gameObject, true);
            yield return CommonCode.Ex.fromTo_raw(0, 1, (rate) =>
            {
                if (this == null) return;

                if (_playerCopyRect != null)
                {
                    _playerCopyRect.anchoredPosition3D = Vector3.Lerp(_playerPos[1], _playerPos[2], rate);
                }
                if (_vsRoleCopyRect != null)
                {
                    _vsRoleCopyRect.anchoredPosition3D = Vector3.Lerp(_vsRolePos[1], _vsRolePos[2], rate);
                }

            }, 0.7f, _curvePosSlip);

            yield return Ex.waitAbs(0.8f);
            Ex_GameObject.to(_playerName.transform.parent.gameObject, false);
            Ex_GameObject.to(_playerName_1.transform.parent.gameObject, false);

            // This tween is not yielded, so the skins slide back to index 0 while the camera
            // change below starts at the same moment.
            playerCopySkin.PlayAnimation(_roleAniOut, true);
            vsRoleCopySkin.PlayAnimation(_roleAniOut, true);
            CommonCode.Ex.fromTo(0, 1, (rate) =>
            {
                if (this == null) return;

                if (_playerCopyRect != null)
                {
                    _playerCopyRect.anchoredPosition3D = Vector3.Lerp(_playerPos[2], _playerPos[0], rate);
                }
                if (_vsRoleCopyRect != null)
                {
                    _vsRoleCopyRect.anchoredPosition3D = Vector3.Lerp(_vsRolePos[2], _vsRolePos[0], rate);
                }
            }, 0.4f, _curvePosOut);

            Glb<Game_CamMgr>.Inst.changeCamState("arena", 0.9f);

            // The wait matches the time passed to the camera change and also outlasts the 0.4 s
            // slide-out, so both finish before the UI is destroyed.
            yield return Ex.waitAbs(0.9f);
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
