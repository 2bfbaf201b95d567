/*
 * Runs the victory screen of a mine battle. Show displays the ore penalty and starts the reward
 * animation. It then settles the battle: it marks the cell finished, credits the discounted ore,
 * saves to the server and sends a MineEnd analytics event with the goblin line-up.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Season6
{
    [Path("Canvas_S6/S6BattleResultCanvas", true, true)]
    public class S6BattleResultCanvas : AComCanvas<S6BattleResultCanvas>
    {
        public S6FlyEffectController flyEffectController;
        public TweenAlpha_uGui maskTw;
        public Spine.Unity.SkeletonGraphic bgSkAni;
        public Text oreCountTxt;
        public Image oreIconImg;
        public GameObject minusRoot;
        public Text minusPercentTxt;
        public GameObject vEffect;

        System.Action _onHide;

        S6OreType _oreType;
        float _minusPercent;

        private void Start()
        {
        }

        void OnDestroy()
        {
        }

        public void Show(Vector2Int pos, S6OreType oreType, int count, float minusPercent, System.Action onHide)
        {
            gameObject.SetActive(true);
            _oreType = oreType;
            _onHide = onHide;
            _minusPercent = minusPercent;
            if(_minusPercent>0)
            {
                minusRoot.SetActive(true);
                minusPercentTxt.text = "-"+_minusPercent.ToString() + "%";
            }
            else
            {
                minusRoot.SetActive(false);
            }
            // The animation counts up to the undiscounted count; only finalCount is credited.
            Fly(count);

            // The cast truncates: a count of 40 with a 25% penalty gives 40 * 0.75 = 30; 7 with
            // 10% gives 6.3, stored as 6.
            int finalCount = (int)(count * (1 - _minusPercent * 0.01f));
            S6Dao.FinishOneBattle(pos);
            //放入背包-从基地里扣除 已去除背包
            S6Dao.AddOre(oreType, finalCount);
            //立即存档
            S6Dao.SaveToServer();

            string goblinsStr = "";
            foreach (var type in S6Data.Data.battleGoblins)
            {
                int lv = S6Data.Data.GetGoblinDataLv(type);
                // When cpNum2 is above zero, each reported level is raised to the level the goblin
                // can reach at one past maxDepth; any level below 1 is then reported as 1.
                if (S6Data.Data.cpNum2 > 0)
                {
                    int gLv = S6Config.instance.GetGoblin(type).GetCanUpMaxLv(S6Data.Data.maxDepth + 1);
                    if (lv < gLv)
                    {
                        lv = gLv;
                    }
                }
                if (lv < 1)
                {
                    lv = 1;
                }
                if (goblinsStr.isNotNull())
                {
                    goblinsStr += ",";
                }
                // Entries look like "resName|lv" and are joined by commas.
                goblinsStr += $"{S6Config.instance.GetGoblin(type).roleRef.rResName}|{lv}";
            }

            string bitype = "MineEnd";
            Dictionary<string, object> bitex = new Dictionary<string, object>();
            bitex.Add("Mine_type", "challenge");
            bitex.Add("Ore_Num", $"{oreType.ToString()}:{finalCount}");
            // This is read after AddOre, so the balance already includes this reward.
            bitex.Add("Ore_balance", S6Data.Data.GetOreCount(oreType));
            // pos.y is zero-based; the reported level is one-based.
            bitex.Add("MineLevel", pos.y + 1);
            bitex.Add("Goblin_Info", goblinsStr);
            bitex.Add("Result", "success");
            JalmeDex.Game_ExFunc.SendBI(bitype, bitex);
        }

        void TestFly()
        {
            Fly(40);
        }

        void Fly(int count)
        {
            JalmeDex.Ex.fmod_play("", "event:/s6/dig_battle_win", Vector3.zero);

            oreCountTxt.text = "0";
            oreIconImg.sprite = S6ResConfig.instance.oreIcons[(int)_oreType];
            oreIconImg.SetNativeSize();

            maskTw.replay();
            // The "rc2" clip plays once, then "xh2" loops.
            bgSkAni.PlayAnimation("rc2", false, () =>
            {
                bgSkAni.PlayAnimation("xh2", true);
            });
            // Turning vEffect off and then on restarts it even if it was still active.
            vEffect.SetActive(false);
            vEffect.SetActive(true);
            // SetOre must come before Fly so the controller uses this ore's prefab and effects.
            flyEffectController.SetOre((int)_oreType);
            flyEffectController.Fly(count, (tempCount) =>
            {
                   tempCount = Mathf.Min(count, tempCount);
                   oreCountTxt.text = tempCount.ToString();
            });
        }

        public void Hide()
        {
            // Destroy takes effect at the end of the frame, so _onHide still runs after it.
            GameObject.Destroy(gameObject);
            _onHide?.Invoke();
        }
    }
}
