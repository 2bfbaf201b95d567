/*
 * Pools the floating battle messages as Ui_3dWorld_Cell objects, one stack per stateMsgType, and
 * counts how many messages of each type each role id has received. getMsg reuses a pooled cell and
 * replays its tweens, or instantiates a new one from the prefab for that type; recoveryMsg hides
 * the cell and puts it back on its stack. The per-role counts are cleared in every LateUpdate, so
 * IsLimit caps messages per role and type only between two LateUpdate calls.
 */
namespace JalmeDex;

using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;



//战斗信息弹出池
public class ui_pool_stateMsg : SingletonUnity<ui_pool_stateMsg>
{
    /// <summary>
    /// Awake adds a stack for each integer from 0 to the number of enum names minus 1, cast to
    /// stateMsgType, so the enum values must run contiguously from 0.
    /// </summary>
    private Dictionary<stateMsgType, Stack<Ui_3dWorld_Cell>> _poolMsgs = new();
    /// <summary>
    /// With 3, IsLimit becomes true after the third AddCellOnRole for the same type and id, because
    /// 3 &gt;= 3.
    /// </summary>
    private int maxCount = 3;

    private int typeCount;

    //-------------------- 3D UI饱和度设计 --------------------

    //单种CELL池
    private Ui_3dWorld_Cell _tempMsg;
    /// <summary>
    /// One counter per message type, indexed by the enum's integer value.
    /// </summary>
    private cellOnRole[] _cellOnRolePools;

    //-------------------- UNITY事件 --------------------
    private void Awake()
    {
        _poolMsgs.Clear();
        typeCount = Enum.GetNames(typeof(stateMsgType)).Length;
        _cellOnRolePools = new cellOnRole[typeCount];
        
        for (int i = 0; i < typeCount; i++)
        {
            _poolMsgs.Add((stateMsgType)i, new Stack<Ui_3dWorld_Cell>());
            _cellOnRolePools[i] = new cellOnRole();
        }
    }

    private void LateUpdate()
    {
        ClearAllCells();
    }

    //-------------------- PUBLIC --------------------

    public Ui_3dWorld_Cell getMsg(stateMsgType type)
    {
        _tempMsg = null;
        
        // Pooled entries that Unity reports as destroyed evaluate false and are discarded, so
        // popping continues until a live cell is found or the stack is empty.
        while (!_tempMsg && _poolMsgs[type].Count > 0)
        {
            _tempMsg = _poolMsgs[type].Pop();
        }

        if (!_tempMsg)
        {
            // A new cell gets its type stored, which recoveryMsg needs to find the right stack.
            // Its child tweens are cached once, so reuse can replay them without searching again.
            _tempMsg = createMsg(type);
            _tempMsg._type = type;

            CommonCode.Tween[] cts = _tempMsg.GetComponentsInChildren<CommonCode.Tween>();

            _tempMsg._tweens = cts;
        }
        else
        {
            Shimmer.Helper.SetActive(_tempMsg.gameObject, true);
            foreach (CommonCode.Tween ct in _tempMsg._tweens)
            {
                ct.replay();
            }
        }

        return _tempMsg;
    }

    public void recoveryMsg(Ui_3dWorld_Cell msg)
    {
        if (!msg) return;
        
        // Miss messages are never pooled: they are destroyed on return, so getMsg always
        // instantiates a fresh one for that type.
        if (msg._type == stateMsgType.MissMsg)
        {
            Destroy(msg.gameObject);
            return;
        }
        
        msg.transform.localScale = Vector3.one;
        Shimmer.Helper.SetActive(msg.gameObject, false);

        // The Contains check keeps a cell that is returned twice from sitting twice in the stack
        // and being handed to two callers.
        if (!_poolMsgs[msg._type].Contains(msg))
        {
            _poolMsgs[msg._type].Push(msg);
        }
    }

    private Ui_3dWorld_Cell createMsg(stateMsgType type)
    {
        // Each case instantiates its type's loaded prefab from Vals; only miss and hint copies are
        // renamed. FatalMsgR uses _fatalMsgR and FatalMsgL uses _fatalMsg, and unlisted types
        // return null.
        switch (type)
        {
            case stateMsgType.MissMsg:
                GameObject miss = Instantiate(Vals.Inst._ui3dWorld_MissMsg.loaded);
                miss.name = "UI_MissMsg";
                return miss.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.HintMsg:
                GameObject a = Instantiate(Vals.Inst._ui3dWorld_HintMsg.loaded);
                a.name = "UI_HintMsg";
                return a?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.HitMsg:
                GameObject h = Instantiate(Vals.Inst._ui3dWorld_HitMsg.loaded);
                return h?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.RiseMsg:
                GameObject b = Instantiate(Vals.Inst._ui3dWorld_RiseMsg.loaded);
                return b?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.StayMsg:
                GameObject s = Instantiate(Vals.Inst._ui3dWorld_StayMsg.loaded);
                return s?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.RatioMsg:
                GameObject c = Instantiate(Vals.Inst._ui3dWorld_RatioMsg.loaded);
                return c?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.FatalMsgR:
                GameObject d = Instantiate(Vals.Inst._fatalMsgR.loaded);
                return d?.GetComponent<Ui_3dWorld_Cell>();
            case stateMsgType.FatalMsgL:
                GameObject e = Instantiate(Vals.Inst._fatalMsg.loaded);
                return e?.GetComponent<Ui_3dWorld_Cell>();
            default:
                return null;
        }
    }

    public void ClearPool()
    {
    }

    //判断Ui饱和度
    public bool IsLimit(stateMsgType type, int id)
    {
        int count = GetCellCountOnRole(type, id);
        return count >= maxCount;
    }

    public int GetCellCountOnRole(stateMsgType type, int id)
    {
        return _cellOnRolePools[(int)type].GetCellCount(id);
    }

    public void AddCellOnRole(stateMsgType type, int id)
    {
        _cellOnRolePools[(int)type].AddCell(id);
    }

    public void ClearAllCells()
    {
        for (int i = 0; i < typeCount; i++)
        {
            _cellOnRolePools[i].ClearAll();
        }
    }

    /// <summary>
    /// 单实体的UI数量管理
    /// </summary>
    public class cellOnRole
    {
        /// <summary>
        /// Maps a role id to its message count; an id with no entry counts as zero.
        /// </summary>
        private Dictionary<int, int> _roleCellCounts = new Dictionary<int, int>();

        public int GetCellCount(int id)
        {
            if (_roleCellCounts.ContainsKey(id))
            {
                return _roleCellCounts[id];
            }

            return 0;
        }

        public void AddCell(int id)
        {
            if (_roleCellCounts.ContainsKey(id))
            {
                _roleCellCounts[id]++;
            }
            else
            {
                _roleCellCounts.Add(id, 1);
            }
        }

        public void ClearAll()
        {
            _roleCellCounts.Clear();
        }

        public void logCount(stateMsgType type)
        {
            Ex.log($"有记录的对象组 {type} = {_roleCellCounts.Count}");
        }
    }
}
