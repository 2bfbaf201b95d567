/*
 * Runs a rescue in which an uncle is held by vines and chompers, each cleared by a right antidote.
 * Init loads the saved bitmask of cleared slots and wires every chomper's antidote callbacks to
 * AntidoteRight and AntidoteWrong. It then seals the scene if the rescue is already saved, or else
 * replays the saved clears. AntidoteRight records a slot and counts down the remaining vines; at
 * zero it saves the rescue, flags the box and plays the ending that reveals it. Clicking the box
 * calls GetAward, which opens it, shows the gifts and seals the scene again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JalmeDex;
using CommonCode;
using Season;
using Spine.Unity;
using Spine;

namespace Season1 {
    public class Captivity : MonoBehaviour {

        private Transform m_trfSelf;
        //瓶塞障碍相关
        [SerializeField]
        private GameObject m_goSealL;
        [SerializeField]
        private GameObject m_goSealR;
        //封印特效挂载点
        [SerializeField]
        private Transform m_trfFXSealPoint;
        //封印特效
        [SerializeField]
        private GameObject m_goFXSeal;
        //开箱动作特效
        [SerializeField]
        private GameObject m_goFXOpenBox;
        [SerializeField]
        private GameObject m_goFXSaveSuccess;
        [SerializeField]
        private GameObject m_goFXBoxLight;
        //获得道具
        [SerializeField]
        private BoxTrigger m_boxTrigger;
        /// <summary>
        /// Vines still to clear: Init sets it to the vine count and each AntidoteRight lowers it by
        /// one; at 2 or less the idle loops switch from "xh" to "xh2".
        /// </summary>
        private DInt m_nLeftVineCnt = 0;
        /// <summary>
        /// True once every vine is cleared; saved as "captivity_bSave" and read back by getStatu.
        /// </summary>
        private bool m_bSave;
        //每一个填写过的id存一个二进制位
        //从左往右 依次
        private DInt m_fillIds = 0;

        #region Skeleton
        public DynUncle dynUncle;
        /// <summary>
        /// Reads through dynUncle, so dynUncle must be assigned before any method that animates the
        /// uncle runs.
        /// </summary>
        private SkeletonGraphic m_skgUncle {
            get {
                return dynUncle.uncle;
            }
        }
        [SerializeField]
        private SkeletonGraphic m_skgBox;
        [SerializeField]
        private RefGameObject m_ui_fail;
        [SerializeField]
        private SkeletonGraphic[] m_arrVineSkg;
        [SerializeField]
        private Chomper[] m_arrChomper;
        #endregion

        public void Init() {
            m_trfSelf = transform;

            getStatu();

            // Reset to the full count before checkFilled replays the saved clears, each of which
            // lowers it again.
            m_nLeftVineCnt = m_arrVineSkg.Length;
            for (int i = 0; i < m_arrChomper.Length; ++i) {
                m_arrChomper[i].Init();
                // AntidoteRight and AntidoteWrong treat their argument as a one-based index into
                // both the vine and chomper arrays, so the two arrays must be in the same order.
                m_arrChomper[i].Antidote.OnRight = AntidoteRight;
                m_arrChomper[i].Antidote.OnWrong = AntidoteWrong;
            }
            m_boxTrigger.OnGetAward = GetAward;
            if(m_bSave) {
                Seal();
            } else {
                UnSeal();
                checkFilled();
            }
            hasInit = true;
        }

        bool hasInit;

        void OnEnable() {
            // 这个action是为了不创建新的组件和代码而增加的
            if(SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted("captivity")) {
                if(!hasInit) {
                    return; // 没有初始化过，是在赛季刚开始，不需要也不应该进行操作
                }
                if(m_arrChomper == null) {
                    return;
                }
                getStatu();
                for(int i = 0; i < m_arrChomper.Length; ++i) {
                    m_arrChomper[i].IsDead = false;
                    m_arrChomper[i].Idle();
                }
                UnSeal();
                checkFilled();
            }

            // Runs on every enable, so the callbacks are reassigned and the saved state is
            // reloaded each time the object is enabled.
            Init();
        }

        /// <summary>
        /// Replays saved clears through AntidoteRight; FillId skips bits already set, so only the
        /// count and animations change. Example: 3 vines and mask 5 call AntidoteRight(1) and
        /// AntidoteRight(3), leaving 1 vine.
        /// </summary>
        private void checkFilled() {
            for(int i = 0; i < m_arrChomper.Length; ++i) {
                if(isIdFilled(i)) {
                    AntidoteRight(i + 1);
                }
            }
        }

        /// <summary>
        /// 开封
        /// </summary>
        public void StartOpen() {
            Sequence seqTweenMove = DOTween.Sequence();
            seqTweenMove.AppendInterval(0.5f);
            // After a 0.5 s wait, the uncle and the uncleared vines become opaque and play "rc"
            // once, then loop "xh" or "xh2" depending on how many vines remain.
            seqTweenMove.AppendCallback(() => {
                //大伯骨骼
                Color color = m_skgUncle.color;
                color.a = 1;
                m_skgUncle.color = color;
                m_skgUncle.AnimationState.SetAnimation(0, "rc", false);
                if (m_nLeftVineCnt <= 2) {
                    m_skgUncle.AnimationState.AddAnimation(0, "xh2", true, 0);
                } else {
                    m_skgUncle.AnimationState.AddAnimation(0, "xh", true, 0);
                }
                //左右两个藤条骨骼
                for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                    color = m_arrVineSkg[i].color;
                    color.a = 1;
                    m_arrVineSkg[i].color = color;
                    if (!isIdFilled(i)) {
                        m_arrVineSkg[i].AnimationState.SetAnimation(0, "rc", false);
                        if (m_nLeftVineCnt <= 2) {
                            m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh2", true, 0);
                        } else {
                            m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh", true, 0);
                        }
                    }
                }
            });

            for (int i = 0; i < m_arrChomper.Length; ++i) {
                seqTweenMove.Join(m_arrChomper[i].ChomperAnim.DOFade(1.0F, 0.2F));
            }
            seqTweenMove.AppendInterval(0.3f);
            // Unscaled update, so the sequence plays even while Time.timeScale is zero.
            seqTweenMove.SetUpdate(true);
        }

        public void StartClose() {
            Sequence seqTweenMove = DOTween.Sequence();
            // Plays "tc" only on the uncle and on uncleared vines; cleared vines keep whatever
            // they last played.
            seqTweenMove.AppendCallback(() => {
                //大伯骨骼
                m_skgUncle.AnimationState.SetAnimation(0, "tc", false);
                //左右两个藤条骨骼
                for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                    if (!isIdFilled(i)) {
                        m_arrVineSkg[i].AnimationState.SetAnimation(0, "tc", false);
                    }
                }
            });
            seqTweenMove.AppendInterval(0.2f);
            for (int i = 0; i < m_arrChomper.Length; ++i) {
                seqTweenMove.Join(m_arrChomper[i].ChomperAnim.DOFade(0.0F, 0.2F));
            }
            // Only after the fades finish do the uncle and all vines turn fully transparent; every
            // vine takes the first vine's color with alpha 0, so the vine array must not be empty.
            seqTweenMove.OnComplete(() => {
                Color color = m_skgUncle.color;
                color.a = 0;
                m_skgUncle.color = color;

                color = m_arrVineSkg[0].color;
                color.a = 0;
                for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                    m_arrVineSkg[i].color = color;
                }
            });
            seqTweenMove.SetUpdate(true);
        }

        private void MoveHole(ePageDir eDir) {
        }
        //抗毒
        public void AntidoteRight(int nIndex) {
            // nIndex is one-based, so slot nIndex - 1 is recorded in the bitmask and saved.
            FillId(nIndex - 1);
            m_nLeftVineCnt--;
            // Last vine cleared: the rescue is saved, the box flag that Seal and GetAward read is
            // set, and achievement progress rises by one.
            if (m_nLeftVineCnt == 0) {
                m_bSave = true;
                saveStatu();
                SeasonDataOp.saveS1Data("captivity_box", true);
                Game_SaveLoad.AddSeasonAchvProgress(eActiveAchvType.S1SaveUncle, 1);

                // The uncle object is hidden once its "right_end" animation completes.
                m_skgUncle.AnimationState.SetAnimation(0, "right_end", false).Complete += (trackEntry) => {
                    m_skgUncle.gameObject.to(false);
                }; ;
                //骨骼
                {
                    m_arrVineSkg[nIndex - 1].AnimationState.SetAnimation(0, "right_end", false);
                    m_arrChomper[nIndex - 1].Release(true);

                    // On the "CF" event of "right_end", the success effect plays; after its play
                    // time plus 1 s the box fades in and loops, and 1 s later the box trigger
                    // appears and the effect is destroyed.
                    m_skgUncle.AnimationState.Event += (entry, evt) => {
                        if (entry.Animation.Name.Equals("right_end")) {
                            if (evt.Data.Name.Equals("CF")) {
                                "".fmod_play(Vals_Audio.Inst["uncle_saved"], default(Vector3), null);
                                Ex_ParPlayAbs parFX = Instantiate(m_goFXSaveSuccess.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);
                                Sequence seqe = DOTween.Sequence();
                                seqe.AppendInterval(parFX.playTime);
                                seqe.AppendInterval(1f);
                                seqe.AppendCallback(() => {
                                    m_goFXBoxLight.to(true);
                                    m_skgBox.DOFade(1, 0.1f).SetEase(Ease.InQuart).SetUpdate(true);
                                    m_skgBox.AnimationState.SetAnimation(0, "youbao_rc", false);
                                    m_skgBox.AnimationState.AddAnimation(0, "youbao_xh", true, 0);
                                });
                                seqe.AppendInterval(1f);
                                seqe.AppendCallback(() => {
                                    m_boxTrigger.gameObject.to(true);
                                    parFX.gameObject.safeDestory();
                                });
                                seqe.SetUpdate(true);
                                SingletonUnity<MagicBookUI>.Instance.resetPageAngle();
                            }
                        }
                    };
                }
            } else {
                //骨骼
                {
                    // Not the last vine: the uncle and this vine play "right" once and the chomper
                    // is released as right, then the idle loop is queued for the uncle and each
                    // uncleared vine.
                    m_skgUncle.AnimationState.SetAnimation(0, "right", false);
                    m_arrVineSkg[nIndex - 1].AnimationState.SetAnimation(0, "right", false);
                    m_arrChomper[nIndex - 1].Release(true);
                    // Example: with 4 vines, the second clear leaves 2, so the loops switch to
                    // "xh2".
                    if (m_nLeftVineCnt <= 2) {
                        m_skgUncle.AnimationState.AddAnimation(0, "xh2", true, 0);
                        for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                            if (!isIdFilled(i)) {
                                m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh2", true, 0);
                            }
                        }
                    } else {
                        m_skgUncle.AnimationState.AddAnimation(0, "xh", true, 0);
                        for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                            if (!isIdFilled(i)) {
                                m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh", true, 0);
                            }
                        }
                    }
                }
            }
        }
        //中毒
        public void AntidoteWrong(int nIndex) {
            "".fmod_play(Vals_Audio.Inst["uncle_hurt"], default(Vector3), null);
            //骨骼
            {
                //播放失败动画，再回到需要的idle
                m_skgUncle.AnimationState.SetAnimation(0, "wrong", false);
                // A wrong antidote records nothing and leaves the vine count unchanged; the
                // chomper is released with false, and the same idle loops are queued after
                // "wrong".
                m_arrVineSkg[nIndex - 1].AnimationState.SetAnimation(0, "wrong", false);
                m_arrChomper[nIndex - 1].Release(false);

                if (m_nLeftVineCnt <= 2) {
                    m_skgUncle.AnimationState.AddAnimation(0, "xh2", true, 0);
                    for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                        if (!isIdFilled(i)) {
                            m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh2", true, 0);
                        }
                    }
                } else {
                    m_skgUncle.AnimationState.AddAnimation(0, "xh", true, 0);
                    for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                        if (!isIdFilled(i)) {
                            m_arrVineSkg[i].AnimationState.AddAnimation(0, "xh", true, 0);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows both seals and hides the uncle, vines and chompers; the loop indexes m_arrChomper
        /// by the vine count, so it needs at least as many chompers as vines.
        /// </summary>
        private void Seal() {
            m_goSealL.to(true);
            m_goSealR.to(true);
            //直接隐藏大伯与藤条
            m_skgUncle.gameObject.to(false);
            for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                m_arrVineSkg[i].gameObject.to(false);
                m_arrChomper[i].gameObject.to(false);
            }
            // The box reveal replays only while the box is unclaimed and its light is not yet
            // active, as when the page is reopened after the rescue but before GetAward.
            if (SeasonDataOp.getS1Data<bool>("captivity_box", false) && !m_goFXBoxLight.activeSelf) {
                "".fmod_play(Vals_Audio.Inst["uncle_saved"], default(Vector3), null);

                Ex_ParPlayAbs parFX = Instantiate(m_goFXSaveSuccess.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);
                Sequence seqe = DOTween.Sequence();
                seqe.AppendInterval(parFX.playTime);
                seqe.AppendInterval(2f);
                seqe.AppendCallback(() => {
                    m_goFXBoxLight.to(true);
                    m_skgBox.DOFade(1, 0.1f).SetEase(Ease.InQuart).SetUpdate(true);
                    m_skgBox.AnimationState.SetAnimation(0, "youbao_rc", false);
                    m_skgBox.AnimationState.AddAnimation(0, "youbao_xh", true, 0);
                });
                seqe.AppendInterval(1f);
                seqe.AppendCallback(() => {
                    m_boxTrigger.gameObject.to(true);
                    parFX.gameObject.safeDestory();
                });
                seqe.SetUpdate(true);
                SingletonUnity<MagicBookUI>.Instance.resetPageAngle();
            }
        }
        private void UnSeal() {
            m_goSealL.to(false);
            m_goSealR.to(false);
            //直接显示大伯与藤条
            m_skgUncle.gameObject.to(true);
            for (int i = 0; i < m_arrVineSkg.Length; ++i) {
                m_arrVineSkg[i].gameObject.to(true);
                m_arrChomper[i].gameObject.to(true);
            }
        }
        public void GetAward() {
            // Hidden first, so the box takes no further clicks while it opens.
            m_boxTrigger.gameObject.to(false);
            "".fmod_play(Vals_Audio.Inst["onUiBossChestOpen"], default(Vector3), null);

            Ex_ParPlayAbs parFXGetAni = Instantiate(m_goFXOpenBox.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);
            Sequence seqe = DOTween.Sequence();

            //播放开箱动作
            m_skgBox.AnimationState.SetAnimation(0, "youbao_cf", false).Complete += (trackEntry) => {
                m_goFXBoxLight.to(false);
            }; ;
            m_skgBox.AnimationState.AddAnimation(0, "kong_tc", false, 0);
           
            // The gifts appear 1.5 s before the open effect's play time ends; closing the gifts UI
            // spawns the seal effect and calls Seal.
            seqe.AppendInterval(parFXGetAni.playTime-1.5f);
            seqe.AppendCallback(() => {
                GameObject objGifts = Instantiate(Vals_Season.Inst._uiUncleGift.loaded);
                objGifts.GetComponent<Ui_S1_Uncle_Gifts>().initGifts(2, () => {
                    Instantiate(m_goFXSeal, m_trfFXSealPoint);
                    Seal();
                });
                //1.开箱动作
                parFXGetAni.gameObject.safeDestory();
            });
            seqe.SetUpdate(true);
            // Cleared at once, so a later Seal skips the box reveal even before the gifts UI
            // closes.
            SeasonDataOp.saveS1Data("captivity_box", false);
        }



        #region 存储id填写信息
        /// <summary>
        /// Sets bit id and saves; an id that is already set returns without saving.
        /// </summary>
        private void FillId(int id) {
            if(isIdFilled(id)) {
                return;
            }
            //这样或也可以，但其中的乘法、次方会导致效率降低，用左移运算符快
            m_fillIds |= (1 << id);
            saveStatu();
        }
        private bool isIdFilled(int id) {
            // True when bit id is set; e.g. with mask 5, ids 0 and 2 are filled and id 1 is not.
            return ((m_fillIds&(1<<id))>0);
        }
        /// <summary>
        /// Clears the mask in memory only and raises the season reset flag; nothing is saved here.
        /// </summary>
        private void resetFill() {
            m_fillIds = 0;
            SeasonDataOp.isSeasonDataReset = true;
        }
        private void saveStatu() {
            SeasonDataOp.saveS1Data("captivity_bSave", m_bSave);
            // Once the rescue is saved, the fill mask is deleted from storage, since getStatu
            // reads it only while the rescue is unsaved.
            if(m_bSave) {
                SeasonDataOp.delS1Data("captivity_fill");
            } else {
                int fillId = m_fillIds;
                SeasonDataOp.saveS1Data("captivity_fill", fillId);
            }
        }
        private void getStatu() {
            // Missing keys give false and 0, so a fresh season starts unsaved with no slots
            // filled.
            m_bSave = SeasonDataOp.getS1Data("captivity_bSave", false);
            if(!m_bSave) {
                m_fillIds = SeasonDataOp.getS1Data("captivity_fill", 0);
            }
        }
        #endregion
    }
}
