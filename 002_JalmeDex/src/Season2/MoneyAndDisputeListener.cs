/*
 * Settles money and dispute for the season-two save on a timer and keeps the current growth rates
 * up to date. CalAddMoneySpeed and CalAddDisputeSpeed derive per-interval rates from the groups,
 * departments and members in Season2Data and copy them into stateData. Refresh then counts the
 * intervals passed since the stored timestamps, capped through maxOffLineTime, and adds base money
 * and per-affairs-department money. It also adds dispute per head, subtracts parliament
 * reductions, writes the totals through Season2Dao and saves. When dispute reaches the high
 * threshold, one random member is picked to leave unless the player pays gems to keep them.
 */
using CommonCode;
using DG.Tweening;
using System;
using DataNet;
using System.Numerics;
using UnityEngine;
using JalmeDex;
using System.Collections.Generic;
using FENNERA;

namespace Season2
{
    /// <summary>
    /// 财政与纠纷的定时结算管理器：
    /// 财政增长
    /// 纠纷增长
    /// 纠纷过高时成员离开
    /// </summary>
    public class MoneyAndDisputeListener : MonoBehaviour
    {
        /// <summary>
        /// Cached instance. When it is null, the instance getter searches the scene.
        /// </summary>
        static MoneyAndDisputeListener _instance;
        public static MoneyAndDisputeListener instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<MoneyAndDisputeListener>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Creates the listener only when none exists and the player is logged in locally, so
        /// repeated calls do not stack instances.
        /// </summary>
        public static void CreateInstance()
        {
            if (instance == null && DataNet.DataNetManager.IsLocalLogin())
            {
                var go = new GameObject("MoneyAndDisputeListener");
                _instance = go.AddComponent<MoneyAndDisputeListener>();
            }
        }
        /// <summary>
        /// Replaces any existing listener with a new one, whatever the login state. The new
        /// component's OnEnable recomputes the rates and settles against the page data that is now
        /// loaded.
        /// </summary>
        public static void OnSwitchPage()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }
            var go = new GameObject("MoneyAndDisputeListener");
            _instance = go.AddComponent<MoneyAndDisputeListener>();
        }

        /// <summary>
        /// Real-time moment when the next settlement is due. CalCommonMoney sets it from
        /// leftSecond.
        /// </summary>
        float _nextCalMoneyTime;

        /// <summary>
        /// 金币增长速度
        /// </summary>
        float _addMoneySpeed;
        public float addMoneySpeed { get { return _addMoneySpeed; } }
        /// <summary>
        /// Per-interval cost of owning departments, computed by CalDeptCostSpeed from the total
        /// department count. It is subtracted from the base money rate.
        /// </summary>
        float _minusMoneySpeed;
        public float minusMoneySpeed { get { return _minusMoneySpeed; } }
        float _addDisputeSpeed;//纠纷增长速度   
        public float addDisputeSpeed { get { return _addDisputeSpeed; } }
        /// <summary>
        /// Sum of the parliament department values. It is shown through stateData and compared in
        /// CheckAddDisputeTip. Refresh applies parliament reductions through CalDisDept instead.
        /// </summary>
        float _minusDisputeSpeed;//纠纷下降速度
        public float minusDisputeSpeed { get { return _minusDisputeSpeed; } }

        //所有组通用的金钱增长和纠纷增长，跟组没什么关联（e.g.增长速度跟整相关等）
        int _addDispute;
        int _addMoney;
        /// <summary>
        /// Number of common intervals settled in the current Refresh. It scales dispute growth and
        /// gates the member-leave check, so when no interval has passed, dispute neither grows nor
        /// causes a departure.
        /// </summary>
        int _commonCount;
        /// <summary>
        /// Runs one settlement. The rates are recomputed first because CalCommonMoney subtracts
        /// _minusMoneySpeed and the dispute step multiplies _addDisputeSpeed. Example: 3 intervals,
        /// defaultAddSpeed 10, cost 2.5 and dispute rate 1.5 give common money (int)(3 × 7.5) = 22
        /// and dispute (int)(3 × 1.5) = 4, before department contributions.
        /// </summary>
        public void Refresh()
        {
            _addDispute = 0;
            _addMoney = 0;
            _commonCount = 0;
            //计算金钱增长速度
            CalAddMoneySpeed();
            //计算纠纷增长速度
            CalAddDisputeSpeed();

            //计算通用金钱增长
            CalCommonMoney();
            //计算每个组的财政贡献
            CalAllAffairDepts();
            CalAllDisDepts();


            if (_commonCount > 0)
            {
                // The product is truncated toward zero, so a fraction of a point is dropped on
                // each settlement.
                int add = (int)(_commonCount * _addDisputeSpeed);
                _addDispute += add;
            }

            Season2Dao.AddMoney(_addMoney);
            Season2Dao.AddDispute(_addDispute);
            // The threshold is checked after AddDispute, so this settlement's own growth can
            // trigger a departure. At most one member leaves per settlement.
            if (_commonCount > 0 &&
                Season2Data.Data.dispute >= SingletonConfig<Season2Config>.instance.data.disputeSet.highThreshold)
            {
                MissMemberByDispute();
            }

            Season2Dao.Save(false);
        }



        /// <summary>
        /// Settles the base money income shared by all groups. DateUtil.CalTimeInterval turns the
        /// stored timestamp into a count, a new timestamp and leftSecond, which sets when Update
        /// next triggers. The count is capped: for example, maxOffLineTime 8 with interval 60
        /// allows at most 480. The new timestamp is stored whether or not the count was capped.
        /// </summary>
        void CalCommonMoney()
        {
            string lastCalTime = Season2Data.Data.lastCalMoneyTime;
            string newTime;
            int count;
            float leftSecond;
            float interval = SingletonConfig<Season2Config>.instance.data.calMoneyAndDisputeInterval;
            DateUtil.CalTimeInterval(lastCalTime, interval, out newTime, out leftSecond, out count);
            int maxCount = (int)(SingletonConfig<Season2Config>.instance.data.maxOffLineTime * 3600 / interval);
            if (count > maxCount)
            {
                count = maxCount;
            }
            if (count > 0)
            {
                // Net rate per interval. It is negative when department costs exceed the base
                // rate, and then this settlement removes money.
                float floatAdd = SingletonConfig<Season2Config>.instance.data.moneySet.defaultAddSpeed - _minusMoneySpeed;
                _addMoney += (int)(count * floatAdd);
            }
            // Stored even when zero, so Refresh can tell that no interval has passed.
            _commonCount = count;
            Season2Dao.SetLastCalMoneyTime(newTime);
            _nextCalMoneyTime = Time.realtimeSinceStartup + leftSecond;
        }


        void CalAllAffairDepts()
        {
            for (int i = 0; i < Season2Data.Data.groups.Count; i++)
            {
                var group = Season2Data.Data.groups[i];
                for (int j = 0; j < group.depts.Count; j++)
                {
                    CalAffairDept(i, j);
                }
            }
        }

        /// <summary>
        /// Adds money for one affairs department over its own intervals, tracked by
        /// dept.lastCalTime. Departments of another type, with no members, or with a zero level
        /// return before lastCalTime is touched. Their elapsed time therefore stays pending and is
        /// settled, up to the cap, once they qualify.
        /// </summary>
        void CalAffairDept(int groupIndex, int deptIndex)
        {
            var design = SingletonConfig<Season2Config>.instance.GetDeptDesign<AffairsDeptDesign>();
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (dept.deptName != design.name)
                return;
            if (dept.members.Count == 0)
                return;
            float allLv = design.CalExpLv(dept);
            if (allLv== 0)
            {
                return;
            }
            string lastCalTime = dept.lastCalTime;
            string newTime;
            int count;
            float leftSecond;
            float interval = design.interval;
            DateUtil.CalTimeInterval(lastCalTime, interval, out newTime, out leftSecond, out count);
            dept.lastCalTime = newTime;

            int maxCount = (int)(SingletonConfig<Season2Config>.instance.data.maxOffLineTime * 3600 / interval);
            if (count > maxCount)
            {
                count = maxCount;
            }
            if (count > 0)
            {
                // The value per interval is looked up by the level truncated to int; for example,
                // allLv 2.7 uses level 2.
                var add = design.GetValueByLv((int)allLv);
                int finalAdd = (int)(count * add);
                _addMoney += finalAdd;
            }
        }
        /// <summary>
        /// Walks every department of every group on the current data; CalDisDept skips those that
        /// are not parliament departments.
        /// </summary>
        void CalAllDisDepts()
        {
            for (int i = 0; i < Season2Data.Data.groups.Count; i++)
            {
                var group = Season2Data.Data.groups[i];
                for (int j = 0; j < group.depts.Count; j++)
                {
                    CalDisDept(i, j);
                }
            }
        }

        /// <summary>
        /// Mirror of CalAffairDept for parliament departments. Its result is subtracted from this
        /// settlement's dispute and can make _addDispute negative.
        /// </summary>
        void CalDisDept(int groupIndex, int deptIndex)
        {
            var design = SingletonConfig<Season2Config>.instance.GetDeptDesign<ParliamentDeptDesign>();
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (dept.deptName != design.name)
                return;
            if (dept.members.Count == 0)
                return;
            float allLv = design.CalExpLv(dept);
            if (allLv == 0)
            {
                return;
            }
            string lastCalTime = dept.lastCalTime;
            string newTime;
            int count;
            float leftSecond;
            float interval = design.interval;
            DateUtil.CalTimeInterval(lastCalTime, interval, out newTime, out leftSecond, out count);
            dept.lastCalTime = newTime;

            int maxCount = (int)(SingletonConfig<Season2Config>.instance.data.maxOffLineTime * 3600 / interval);
            if (count > maxCount)
            {
                count = maxCount;
            }
            if (count > 0)
            {
                var add = design.GetValueByLv((int)allLv);
                int finalAdd = (int)(count * add);
                _addDispute -= finalAdd;
            }
        }

        /// <summary>
        /// Refresh runs on every enable, so it settles all time elapsed since the stored
        /// timestamps, up to the cap.
        /// </summary>
        void OnEnable()
        {
            CalAddMoneySpeed();
            CalAddDisputeSpeed();
            GroupDao.onGroupDeptChangeEvent += OnDeptChange;
            DeptDao.onMemberChangeEvent += OnDeptMemberChange;
            DeptDao.onDragMemberFromFreeListEvent += OnAddFreeMemberToDept;

            GroupDao.onAddDeptEvent += OnAddDept;
            Refresh();
        }

        public bool CheckCompensateWindow()
        {
            // Always returns false.
            return false;
        }

        /// <summary>
        /// Removes each subscription made in OnEnable. Without this, a listener replaced by
        /// OnSwitchPage would keep receiving department events.
        /// </summary>
        void OnDisable()
        {
            GroupDao.onGroupDeptChangeEvent -= OnDeptChange;
            DeptDao.onMemberChangeEvent -= OnDeptMemberChange;
            DeptDao.onDragMemberFromFreeListEvent -= OnAddFreeMemberToDept;
            GroupDao.onAddDeptEvent -= OnAddDept;
        }
        void OnAddDept(int groupIndex)
        {
            CheckMissMoneyTip();
        }
        //自由拖拽
        void OnAddFreeMemberToDept(int groupIndex, int deptIndex)
        {
            CheckAddDisputeTip();
        }
        /// <summary>
        /// Recomputes the rates and shows a tip when department costs outweigh income, meaning
        /// money shrinks each interval.
        /// </summary>
        public void CheckMissMoneyTip()
        {
            CalAddMoneySpeed();
            if (addMoneySpeed < minusMoneySpeed)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_money_negative_grow"));
            }
        }
        float _lastShowDisputeTipTime;
        /// <summary>
        /// Shows a tip when dispute grows faster than parliament reduces it, at most once per
        /// second. The timestamp is updated only when the tip is actually shown.
        /// </summary>
        void CheckAddDisputeTip()
        {
            CalAddDisputeSpeed();
            if (addDisputeSpeed > minusDisputeSpeed)
            {
                if (_lastShowDisputeTipTime + 1 > Time.realtimeSinceStartup)
                {
                    return;
                }
                _lastShowDisputeTipTime = Time.realtimeSinceStartup;

                JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_dispute_positive_grow"));
            }
        }

        void OnDeptChange(int groupIndex)
        {
            CalAddMoneySpeed();
            CalAddDisputeSpeed();
        }
        void OnDeptMemberChange(int groupIndex, int deptIndex)
        {
            CalAddMoneySpeed();
            CalAddDisputeSpeed();
        }

        /// <summary>
        /// The income rate is the base rate plus the level value of each affairs department that
        /// has members and a positive level. The cost side depends only on how many departments
        /// exist across all groups, empty or not.
        /// </summary>
        void CalAddMoneySpeed()
        {
            _addMoneySpeed = SingletonConfig<Season2Config>.instance.data.moneySet.defaultAddSpeed;
            _minusMoneySpeed = 0;
            int totalDeptCount = 0;//机构数
            var design = SingletonConfig<Season2Config>.instance.GetDeptDesign<AffairsDeptDesign>();
            foreach (var group in Season2Data.Data.groups)
            {
                foreach (var dept in group.depts)
                {
                    if (dept.deptName == design.name)
                    {
                        //财政机构
                        if (dept.members.Count > 0)
                        {
                            float allLv = design.CalExpLv(dept);
                            if (allLv > 0)
                            {
                                var add = design.GetValueByLv((int)allLv);
                                _addMoneySpeed += add;
                            }
                        }
                    }
                }
                totalDeptCount += group.depts.Count;
            }
            _minusMoneySpeed = SingletonConfig<Season2Config>.instance.data.moneySet.CalDeptCostSpeed(
                totalDeptCount);
            Season2Data.Data.stateData.moneyAddSpeed = _addMoneySpeed;
            Season2Data.Data.stateData.moneyMinusSpeed = _minusMoneySpeed;
        }
        /// <summary>
        /// Counts people: one leader per group, every department member, and one more for each
        /// training department with a trainee. Example: two groups whose departments hold 3 and 2
        /// members plus one trainee give 2 + 5 + 1 = 8. Below minPersonCount the growth rate is
        /// zero. Parliament departments add to the reduction rate.
        /// </summary>
        void CalAddDisputeSpeed()
        {
            _addDisputeSpeed = 0;
            _minusDisputeSpeed = 0;
            int count = 0;
            var design = SingletonConfig<Season2Config>.instance.GetDeptDesign<ParliamentDeptDesign>();
            var trainDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<TrainDeptDesign>();
            foreach (var group in Season2Data.Data.groups)
            {
                count++;//领导
                foreach (var dept in group.depts)
                {
                    if (dept.deptName == design.name)
                    {
                        //议会机构
                        if (dept.members.Count > 0)
                        {
                            float allLv = design.CalExpLv(dept);
                            if (allLv > 0)
                            {
                                var minus = design.GetValueByLv((int)allLv);
                                _minusDisputeSpeed += minus;
                            }
                        }
                    }
                    count += dept.members.Count;
                    if (dept.deptName == trainDesign.name && 
                        dept.trainingMember != null)
                    {
                        count++;
                    }
                }
            }
            if (count < SingletonConfig<Season2Config>.instance.data.disputeSet.minPersonCount)
            {
                _addDisputeSpeed = 0;
            }
            else
            {
                _addDisputeSpeed = SingletonConfig<Season2Config>.instance.data.disputeSet.CalDisputeAddSpeed(count);
            }

            Season2Data.Data.stateData.disputeAddSpeed = _addDisputeSpeed;
            Season2Data.Data.stateData.disputeMinusSpeed = _minusDisputeSpeed;
        }

        List<int> _groupList = new List<int>();
        List<int> _deptList = new List<int>();
        List<int> _memberList = new List<int>();
        /// <summary>
        /// Picks a random member across all groups and departments, skipping the one being dragged
        /// on the season canvas. The three lists hold matching group, department and member indices
        /// for each candidate. Returns false, with all indices -1, when there is no candidate.
        /// </summary>
        bool FindMissMember(out int groupIndex, out int deptIndex, out int memberIndex)
        {
            //正在操作的幽灵不能被丢出来
            int operatingGroupIndex = -1;
            int operatingDeptIndex = -1;
            int operatingMemberIndex = -1;
            if (Season2Canvas.IsShowing() &&
                UITreeDragTool.instance.dragingObj != null &&
                UITreeDragTool.instance.dragingObj is UITreeCavalier)
            {
                var ghost = UITreeDragTool.instance.dragingObj as UITreeCavalier;
                operatingGroupIndex = ghost.groupIndex;
                operatingDeptIndex = ghost.deptIndex;
                operatingMemberIndex = ghost.memberIndex;
            }

            _groupList.Clear();
            _deptList.Clear();
            _memberList.Clear();
            groupIndex = -1;
            deptIndex = -1;
            memberIndex = -1;

            for (int i = 0; i < Season2Data.Data.groups.Count; i++)
            {
                GroupEntity group = Season2Data.Data.groups[i];
                for (int j = 0; j < group.depts.Count; j++)
                {
                    DeptEntity dept = group.depts[j];
                    for (int k = 0; k < dept.members.Count; k++)
                    {
                        // A member is excluded only when all three indices match. When nothing is
                        // being dragged they stay -1, so every member is a candidate.
                        if (operatingGroupIndex != i ||
                            operatingDeptIndex != j ||
                            operatingMemberIndex != k)
                        {
                            _groupList.Add(i);
                            _deptList.Add(j);
                            _memberList.Add(k);
                        }
                    }
                }
            }


            if (_memberList.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, _memberList.Count);
                memberIndex = _memberList[index];
                groupIndex = _groupList[index];
                deptIndex = _deptList[index];
            }
            if (memberIndex >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides the fate of the chosen member. With the season canvas open, the player is asked
        /// through SaveGhostCanvas; otherwise the member leaves at once without a prompt.
        /// </summary>
        void MissMemberByDispute()
        {
            CavalierEntity ghostEntity;
            int groupIndex = -1;
            int deptIndex = -1;
            int memberIndex = -1;
            if (FindMissMember(out groupIndex, out deptIndex, out memberIndex))
            {
                ghostEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex].members[memberIndex];
                // true means the player chose to pay: the gem cost comes from the member's level,
                // and with too few gems the member leaves anyway. false means the member leaves.
                Action<bool> onConfirm = (bool obj) =>
                {
                    if (obj)
                    {
                        //花宝石挽留
                        int lv = ghostEntity.lv;
                        int cost = SingletonConfig<Season2Config>.instance.data.saveCost.GetCost(lv);
                        int gem = JalmeDex.Game_SaveLoad.rwGem;
                        if (gem < cost)
                        {
                            JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_lackGem"));
                            DeptDao.MissMemberByDispute(groupIndex, deptIndex, memberIndex);
                            JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_ghost_leave_by_dispute"));
                        }
                        else
                        {
                            // On payment the gems are deducted, the spend is reported through
                            // sendGaSourceEvt, and the member stays.
                            gem -= cost;
                            JalmeDex.Game_SaveLoad.rwGem = gem;
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, cost, GA_itemType.Season, "MissMember");
                        }
                    }
                    else
                    {
                        DeptDao.MissMemberByDispute(groupIndex, deptIndex, memberIndex);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_ghost_leave_by_dispute"));
                    }
                };

                if (Season2Canvas.IsShowing())
                {
                    AComCanvas<SaveGhostCanvas>.instance.Show(ghostEntity, onConfirm);
                }
                else
                {
                    onConfirm.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Settles whenever the due time passes, but only while auto-save is allowed and the
        /// account check passes. _nextCalMoneyTime advances only inside Refresh, so a failed
        /// account check makes this test repeat every frame.
        /// </summary>
        void Update()
        {
            //保存自动补足的数据的
            if (!CommonCode.SaveLoad._allowAutoSave)
                return;
            if (_nextCalMoneyTime < Time.realtimeSinceStartup)
            {
                if (!Season2Dao.IsRightAccount())
                    return;
                Refresh();

            }
        }
    }
}
