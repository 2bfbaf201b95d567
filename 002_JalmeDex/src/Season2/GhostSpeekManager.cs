/*
 * Makes ghosts on the department tree and the free list show speech lines on a timer. Update fires
 * once per configured interval of real time, after a start delay set in OnEnable, and only while
 * the tree is not hidden. Speek then rolls configured percentages to pick either one speaker (a
 * leader, a free-list ghost or a department member) or a two- or three-person conversation.
 * Conversations run as coroutines that read the shared _indexList to know how many lines to play,
 * and they wait a configured interval between lines. All timing uses unscaled real time, so a time
 * scale of zero does not stop it.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using DataNet;
using System.Numerics;
using UnityEngine;
using JalmeDex;

namespace Season2
{
    /// <summary>
    /// 说话功能 的管理器
    /// </summary>
    public class GhostSpeekManager : MonoBehaviour
    {
        /// <summary>
        /// Real-time deadline for the next speech roll; Update compares it with
        /// Time.realtimeSinceStartup.
        /// </summary>
        float _nextSpeekTime;
        void OnEnable()
        {
            // Each time the component is enabled, the first speech is delayed by readyTime instead
            // of happening on the first frame.
            _nextSpeekTime = Time.realtimeSinceStartup + SingletonConfig<Season2Config>.instance.data.talkSet.readyTime;
        }

        /// <summary>
        /// RefreshIndexList fills this list and the talk coroutines read it. Only its Count decides
        /// how many people speak. A newer RefreshIndexList call changes it for any coroutine still
        /// running.
        /// </summary>
        List<int> _indexList = new List<int>();

        /// <summary>
        /// Picks selectCount distinct indices in 0..totalCount-1. Each pass starts at a random
        /// index and steps forward, wrapping around, to the first index not yet taken. Example with
        /// totalCount 4 and selectCount 2: random 2 gives 2; random 2 again finds 2 taken and takes
        /// 3, giving [2, 3]. Once the list is full, further passes add nothing, so Count never
        /// exceeds totalCount.
        /// </summary>
        void RefreshIndexList(int totalCount, int selectCount)
        {
            _indexList.Clear();
            for (int i = 0; i < selectCount; i++)
            {
                int rand = UnityEngine.Random.Range(0, totalCount);
                for (int j = 0; j < totalCount; j++)
                {
                    int index = (rand + j) % totalCount;
                    if (!_indexList.Contains(index))
                    {
                        _indexList.Add(index);
                        break;
                    }
                }
            }
        }

        void Speek()
        {
            // Percent roll against singleChance: under it, one ghost speaks alone; otherwise a
            // group conversation starts.
            if (UnityEngine.Random.Range(0f, 100f) < SingletonConfig<Season2Config>.instance.data.talkSet.singleChance)
            {
                // Under leaderChance a group leader speaks. If no groups exist, a free-list ghost
                // speaks instead.
                if (UnityEngine.Random.Range(0f, 100f) < SingletonConfig<Season2Config>.instance.data.talkSet.leaderChance)
                {
                    //说话优先级 领导人 > 自由列表

                    if(LeaderSpeek())
                        return;

                    //说话的目标群体不存在，则转入下一优先级
                    FreeSpeek();
                }
                else
                {
                    //说话优先级 自由列表 > 领导人
                    if (UnityEngine.Random.Range(0f, 100f) < SingletonConfig<Season2Config>.instance.data.talkSet.singleFreeMChance)
                    {
                        // Tries a free-list ghost first, then a leader if the free list is empty.
                        // If both are empty, nothing is said this tick.
                        if (FreeSpeek())
                        {
                            return;
                        }
                        if (LeaderSpeek())
                            return;
                    }
                    else
                    {
                        // Otherwise an ordinary department member speaks; leaders are not
                        // candidates here.
                        DeptMemberSpeek();
                        return;
                    }
                }
            }
            else
            {
                // A free-list conversation needs at least two free ghosts and a passing
                // mulFreeMChance roll. Otherwise a department conversation is tried, which does
                // nothing if no department has two members.
                if (UIFreeList.instance.nowItems.Count > 1 &&
                    UnityEngine.Random.Range(0f, 100f) < SingletonConfig<Season2Config>.instance.data.talkSet.mulFreeMChance)
                {
                    FreeTalk();
                }
                else
                {
                    DeptMemberTalk();
                }
            }
        }


        /// <summary>
        /// Starts at a random group and walks the groups with wrap-around, so each group is tried
        /// once. The first group that has any department member supplies the speaker. If no group
        /// has members, nobody speaks.
        /// </summary>
        void DeptMemberSpeek()
        {
            List<UITreeGroup> groups = Season2UIDeptTree.instance.nowGroups;
            if (groups.Count > 0)
            {
                int rand = UnityEngine.Random.Range(0, groups.Count);
                for (int i = 0; i < groups.Count; i++)
                {
                    int index = (rand + i) % groups.Count;
                    var group = groups[index];
                    var member = RandGetOneMember(group);
                    if (member != null)
                    {
                        //外面有兵的前提下，小队中找一个兵
                        //这里不考虑领导，因为领导人认为是战略领导，不会说日常工作的说话
                        var worlds = LangSingletonConfig<Season2GhostTalkConfig>.instance.ghostSingles;
                        var word = worlds.randGet();
                        member.ghostSpeek.Speek(word);
                        return;
                    }
                }
            }
        }

        List<UITreeCavalier> _tempGhostList = new List<UITreeCavalier>();
        /// <summary>
        /// Gathers the members of all the group's departments into a reused buffer and returns one
        /// at random. Returns null when every department is empty. The group leader is not
        /// included.
        /// </summary>
        UITreeCavalier RandGetOneMember(UITreeGroup group)
        {
            _tempGhostList.Clear();
            //不考虑领导，因为领导人认为是战略领导，不会说日常工作的说话
            foreach (UITreeDept dept in group.nowDepts)
            {
                _tempGhostList.AddRange(dept.nowMembers);
            }
            if (_tempGhostList.Count > 0)
            {
                var member = _tempGhostList.randGet();
                return member;
            }
            return null;
        }

        //团队交谈
        //交谈条件：该机构人数>1
        List<UITreeDept> _tempDeptsList = new List<UITreeDept>();
        /// <summary>
        /// Collects every department with more than one member across all groups and starts a
        /// conversation in one picked at random. It uses three speakers only when that department
        /// has more than two members and the mulTreeChance roll passes; otherwise two.
        /// </summary>
        void DeptMemberTalk()
        {
            _tempDeptsList.Clear();
            foreach (var tree in Season2UIDeptTree.instance.nowGroups)
            {
                foreach (UITreeDept dept in tree.nowDepts)
                {
                    if (dept.nowMembers.Count > 1)
                    {
                        _tempDeptsList.Add(dept);
                    }
                }
            }
            if (_tempDeptsList.Count > 0)
            {
                //一个小队随机交谈
                var dept = _tempDeptsList.randGet();
                //计算交谈内容
                if (dept.nowMembers.Count > 2 &&
                    UnityEngine.Random.Range(0f, 100f) <
                    SingletonConfig<Season2Config>.instance.data.talkSet.mulTreeChance)
                {
                    //三人组交谈
                    RefreshIndexList(dept.nowMembers.Count, 3);
                }
                else
                {
                    //二人组交谈
                    RefreshIndexList(dept.nowMembers.Count, 2);
                }
                // One talk group supplies every line of the conversation: list1 for the first
                // speaker, list2 for the second, list3 for the rest.
                var talkGroup = LangSingletonConfig<Season2GhostTalkConfig>.instance.talkGroups.randGet();
                StartCoroutine(DoDeptMemberTalk(dept, talkGroup));
            }
        }

        //成员自由交谈
        //交谈条件：自由链表中的幽灵>1
        bool FreeTalk()
        {
            // Same two-or-three choice as DeptMemberTalk, applied to the free list. Returns true
            // whenever it starts a conversation and false only when fewer than two ghosts are
            // free.
            if (UIFreeList.instance.nowItems.Count > 1)
            {
                //自由链表交谈
                if (UIFreeList.instance.nowItems.Count > 2 &&
                    UnityEngine.Random.Range(0f, 100f) <
                    SingletonConfig<Season2Config>.instance.data.talkSet.mulTreeChance)
                {
                    //三人组交谈
                    RefreshIndexList(UIFreeList.instance.nowItems.Count, 3);
                }
                else
                {
                    //二人组交谈
                    RefreshIndexList(UIFreeList.instance.nowItems.Count, 2);
                }
                var talkGroup = LangSingletonConfig<Season2GhostTalkConfig>.instance.talkGroups.randGet();
                StartCoroutine(DoFreeTalk(talkGroup));
                return true;//不管有没有获取到列表，只要执行到这里就过滤
            }
            return false;
        }
        /// <summary>
        /// Speaks through free-list items in list order, at positions 0 to _indexList.Count-1; the
        /// values stored in _indexList are not read. Stops early if the free list has shrunk since
        /// the conversation started.
        /// </summary>
        System.Collections.IEnumerator DoFreeTalk(GhostTalkGroupSettting talkGroup)
        {
            for (int i = 0; i < _indexList.Count; i++)
            {
                if (UIFreeList.instance.nowItems.Count <= i)
                {
                    yield break;
                }

                UIFreeListItem ghost = UIFreeList.instance.nowItems[i];
                string word = null;
                if (i == 0)
                {
                    word = talkGroup.list1.randGet();
                }
                else if (i == 1)
                {
                    word = talkGroup.list2.randGet();
                }
                else
                {
                    word = talkGroup.list3.randGet();
                }
                // An empty line skips both the speech and the wait, so the next speaker follows in
                // the same frame.
                if (!string.IsNullOrEmpty(word))
                {
                    ghost.ghostSpeek.Speek(word);
                    float time = 0f;//等待下一人说话
                    // Adds up unscaled frame time, one frame per step, until wordPanelInterval
                    // seconds have passed. The gap therefore holds even when the time scale is
                    // zero.
                    while (time < SingletonConfig<Season2Config>.instance.data.talkSet.wordPanelInterval)
                    {
                        time += Time.unscaledDeltaTime;
                        yield return null;
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as DoFreeTalk over dept.nowMembers, but each word list is checked for entries
        /// first. Because the checks are chained, a first or second speaker whose own list is empty
        /// draws from list3 instead. For example, i = 0 with an empty list1 and a non-empty list3
        /// uses list3.
        /// </summary>
        System.Collections.IEnumerator DoDeptMemberTalk(UITreeDept dept, GhostTalkGroupSettting talkGroup)
        {
            for (int i = 0; i < _indexList.Count; i++)
            {
                if (dept.nowMembers.Count <= i)
                {
                    yield break;
                }

                UITreeCavalier ghost = dept.nowMembers[i];
                string word = null;
                if (i == 0 && talkGroup.list1.Count > 0)
                {
                    word = talkGroup.list1.randGet();
                }
                else if (i == 1 && talkGroup.list2.Count > 0)
                {
                    word = talkGroup.list2.randGet();
                }
                else if (talkGroup.list3.Count > 0)
                {
                    word = talkGroup.list3.randGet();
                }
                if (!string.IsNullOrEmpty(word))
                {
                    // A null member still triggers the wait below, which keeps the conversation's
                    // pacing.
                    if (ghost != null)
                    {
                        ghost.ghostSpeek.Speek(word);
                    }
                    float time = 0f;//等待下一人说话
                    while (time < SingletonConfig<Season2Config>.instance.data.talkSet.wordPanelInterval)
                    {
                        time += Time.unscaledDeltaTime;
                        yield return null;
                    }
                }
            }
        }
        /// <summary>
        /// Picks a random group and makes its leader say a leaderSingles line. Returns false only
        /// when there are no groups.
        /// </summary>
        bool LeaderSpeek()
        {
            List<UITreeGroup> groups = Season2UIDeptTree.instance.nowGroups;
            if (groups.Count > 0)
            {
                UITreeGroup group = groups.randGet();
                var worlds = LangSingletonConfig<Season2GhostTalkConfig>.instance.leaderSingles;
                var word = worlds.randGet();
                group.leader.ghostSpeek.Speek(word);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks a random free-list ghost to say a ghostSingles line. Returns false when the free
        /// list is empty.
        /// </summary>
        bool FreeSpeek()
        {
            if (UIFreeList.instance.nowItems.Count > 0)
            {
                var ghost = UIFreeList.instance.nowItems.randGet();
                var worlds = LangSingletonConfig<Season2GhostTalkConfig>.instance.ghostSingles;
                var word = worlds.randGet();
                ghost.ghostSpeek.Speek(word);
                return true;
            }
            return false;
        }

        //定时说话
        void Update()
        {
            if (_nextSpeekTime < Time.realtimeSinceStartup)
            {
                // The next deadline is set before the visibility check, so while the tree is
                // hidden this slot is skipped rather than saved for when it reappears.
                _nextSpeekTime = Time.realtimeSinceStartup + SingletonConfig<Season2Config>.instance.data.talkSet.speekInterval;
                if (!Season2UIDeptTree.instance.isHide)
                {
                    Speek();
                }
            }
        }
    }
}
