/*
 * Shows the result screen after a damage activity. onInit slides the view in from the left and
 * nearly freezes game time. Init either closes at once when the score is below the first tier, or
 * shows the damage, the reached tier, the gap to the next tier and the awards, then starts a
 * ten-second countdown that closes the screen. Confirming grants the listed awards, spends one
 * award claim and flies the drop icons to the pack, while closing destroys the drop icons instead.
 * Both paths end in ui_destroy, which restores time scale and calls the onEnd callback.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_DamageActivitiesSettlement : Ui_Generic_ex
    {
        [SerializeField]
        private RectTransform _view;
        [SerializeField]
        GameObject _fx;
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Text _textDamage;
        [SerializeField]
        private Text _textDistanceNext;
        [SerializeField]
        private Text _textCountDown;
        [SerializeField]
        private GameObject _item;
        [SerializeField]
        private GameObject _btnOK;
        [SerializeField]
        private Image _bar;
        private System.Action _onEnd;
        private List<Game_DropIcon> _dropList;
        /// <summary>
        /// Each entry has the form "item,count"; InitAwardItem writes it and ui_btnOk splits it
        /// back apart.
        /// </summary>
        private List<string> _awardStrList = new List<string>();

        protected override void onInit()
        {
            base.onInit();
            Glb<Ui_DamageActivitiesSettlement>.Inst = this;

            // Moves the view one screen width to the left so the tween slides it back to x 0.
            // SetUpdate(true) keeps the tween running while time scale is almost zero.
            _view.anchoredPosition -= new Vector2(Screen.width, 0);
            _view.DOAnchorPosX(0, 0.3f).SetUpdate(true);
            Game_ExFunc.timeScaleSet(0.00001f);
        }

        public void Init(long score, List<Game_DropIcon> dropList, System.Action onEnd)
        {
            _onEnd = onEnd;
            _dropList = dropList;

            var cfg = Vals_GameActivity.Inst.rDamageActivitiesCfg._damageCfg;

            // Below the lowest tier there is nothing to show, so the slide tween is stopped and
            // the screen closes, destroying the drop icons.
            if (score < cfg[0]._damageCondition)
            {
                _view.DOKill();
                ui_btnClose();
                return;
            }

            Ex.fmod_eventPlay("", "UI/event_snowman_end", default(Vector3), null);

            long nextDamage = -1;
            bool isOver = false;

            _item.gameObject.SetActive(false);
            // The confirm button appears only while award claims remain.
            _btnOK.gameObject.SetActive(Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesAwardCount > 0);

            Ex.textSet(_textTitle, "");
            Ex.textSet(_textDamage, string.Format(Ex.local("ui_damageDone"),
                "<size=100><color=#EF3D06>" + Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(score) + "</color></size>"));
            // A new best score is reported with the server name and role id, then stored and
            // saved.
            if (Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesHighestScore < score)
            {
                Game_ExFunc.sendGa("gameActivity", "DamageActivities", Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId + "_" + score);
                Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesHighestScore = score;
                Game_SaveLoad.save();
            }
            // Walks the tiers from last to first. Tiers above the score set nextDamage, and the
            // first tier reached sets the title. With conditions 100, 500, 1000 and a score of
            // 700, i=2 sets nextDamage to 1000, then i=1 matches, giving a gap of 300 and a bar
            // fill of 0.7. If the last tier is reached, nextDamage stays -1 and the gap text is
            // empty.
            for (int i = cfg.Length - 1; i >= 0; i--)
            {
                if (!isOver && cfg[i]._damageCondition <= score)
                {
                    Ex.textSetLocal(_textTitle, cfg[i]._languageID);
                    if (nextDamage > 0)
                    {
                        long value = nextDamage - score;
                        _bar.fillAmount = (float)score / nextDamage;
                        Ex.textSet(_textDistanceNext,
                            string.Format(Ex.local("ui_christmasSettlement_nextDamage"), Ex.local(cfg[i + 1]._languageID),
                                Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(value)), LangPack.rFontS);
                    }
                    else Ex.textSet(_textDistanceNext, "", LangPack.rFontS);
                    Game_ExFunc.sendGa("gameActivity", "DamageActivities", "level" + (i + 1));
                    isOver = true;
                }
                else
                {
                    nextDamage = cfg[i]._damageCondition;
                }

                // From the reached tier downward, every tier marked _isShow adds its awards, as
                // long as claims remain.
                if (isOver && Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesAwardCount > 0)
                    if (cfg[i]._isShow)
                        InitAwardItem(cfg[i]._awardCfg);
            }
            StartCoroutine(coTimeLeft());
        }

        public void InitAwardItem(DamageActivitiesAwardCfg[] cfg)
        {
            for (int i = 0; i < cfg.Length; i++)
            {
                // Items without a prefab are skipped and never enter the award list, so they are
                // not granted.
                if (!cfg[i]._item.isNull())
                {
                    Game_Item itemPfb = Game_Item.getPfb(cfg[i]._item);
                    if (itemPfb == null) continue;
                    var item = UnityEngine.GameObject.Instantiate(_item, _item.transform.parent);
                    Ex.textSetLocal(item.uiText("name"), itemPfb.rGameName);
                    item.uiImage("icon").sprite = itemPfb.rIcon;
                    item.uiImage("icon").SetNativeSize();
                    Ex.textSet(item.uiText("num"), "x" + cfg[i]._count);
                    item.gameObject.SetActive(true);
                    _awardStrList.Add(string.Format("{0},{1}", cfg[i]._item, cfg[i]._count));
                }
            }


        }

        IEnumerator coTimeLeft()
        {
            // Waits in real time because onInit slows game time, so the ten ticks still last about
            // ten seconds.
            int time = 10;
            while (time > 0)
            {
                Ex.textSetLocal(_textCountDown, string.Format(Ex.local("ui_christmasSettlement_time"),
                    string.Format("<color=#993819>{0}", time), "</color>"), LangPack.rFontS);
                time--;
                yield return new WaitForSecondsRealtime(1);
            }
            ui_btnClose();
        }

        public void ui_btnOk()
        {
            if (Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesAwardCount <= 0)
            {
                return;
            }
            Ex.isLocked("christmas", 1.0f);
            for (int i = 0; i < _awardStrList.Count; i++)
            {
                string[] tmp = _awardStrList[i].Split(',');
                Game_SaveLoad.addItem(tmp[0], int.Parse(tmp[1]));
            }
            // Spends one claim per confirm, however many award rows were granted.
            Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesAwardCount -= 1;

            if (_dropList != null)
            {
                for (int i = 0; i < _dropList.Count; i++)
                {
                    // Drop icons that were already destroyed compare as null and are skipped.
                    if (_dropList[i])
                        _dropList[i].flyToPack();
                }
                _dropList.Clear();
            }

            Game_ExFunc.sendGa("gameActivity", "DamageActivities", "award");

            Game_SaveLoad.save();
            ui_destroy();
        }

        public override void ui_destroy()
        {
            // Clears the singleton first, then runs the callback and restores normal time scale
            // before the base teardown.
            Glb<Ui_DamageActivitiesSettlement>.Inst = null;
            _onEnd?.Invoke();
            Game_ExFunc.timeScaleSet(1f);
            base.ui_destroy();
        }

        public void ui_btnClose()
        {
            if (_dropList != null)
            {
                for (int i = 0; i < _dropList.Count; i++)
                {
                    if (_dropList[i])
                        Ex_GameObject.safeDestory(_dropList[i].gameObject);
                }
                _dropList.Clear();
            }

            ui_destroy();
        }
    }
}
