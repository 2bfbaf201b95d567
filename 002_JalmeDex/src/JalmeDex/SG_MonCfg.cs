/*
 * Holds monster skill settings and picks the skills a monster gets at a given level. Bound skills
 * come from a level window, and random skills are drawn from a pool, with once-per-level entries
 * tracked across calls. Also parses endless-mode property overrides from "Name,value" strings.
 * Game_Patchs records two completion keys as bits and runs a callback once both are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Sirenix.OdinInspector;
using CommonCode;
using DG.Tweening;

namespace JalmeDex {
    /// <summary>
    /// Has no members.
    /// </summary>
    public class Game_MonSkillCfg : MonoBehaviour {
    }

    [Serializable]
    public class jsonCfgMonSkills {
        public string tag;      //tag
        public string type;     //怪兽类型（Monster（小怪），SuperMonster（中Boss），Boss（大Boss），ultramanBoss（奥特曼Boss））
        public int unLockLv;       //激活等级
        public int banLv;       //表示永久生效（范围2~32）如果想让技能在当前等级之后永远生效，把此参数设为1000
        public int randCount;   //单次能被激活的额外技能数
        public string[] bindSkills = new string[] { };   //绑定技能
        public string[] randSkillPool = new string[] { }; //随机技能池（直接读取的资源（GameObject））
    }

    //怪兽配置信息
    [Serializable]
    public class CfgMonSkills {
        [HideInInspector]
        public string _tag;
        public MonType _type;   //怪兽类型（Monster（小怪），SuperMonster（中Boss），Boss（大Boss），ultramanBoss（奥特曼Boss））
        public MonSkillCfg[] _bindSkills;   //绑定技能              
        public MonSkillCfg[] _randSkillPool; //可选技能列表(受激活等级影响只有一个技能能同时起效果，例如火球术})
        public int _randCount;            //单次能被激活的额外技能
        /// <summary>
        /// Level given in the previous getMonSkills call; a new value clears _curBanSkills.
        /// </summary>
        int _curLevel;                    //缓存当前的关卡id
        /// <summary>
        /// Once-per-level pool skills already handed out at _curLevel.
        /// </summary>
        List<MonSkillCfg> _curBanSkills = new List<MonSkillCfg>();//当前不能激活的技能

        //level为技能等级    技能里[0]是普通  [1]是sp 技能
        public List<RefGameObject>[] getMonSkills(int level, bool isAll = false) {
            //-------------------------------
            //拿到绑定技能
            List<RefGameObject> allNormSkills = new List<RefGameObject>();
            List<RefGameObject> allSpSkills = new List<RefGameObject>();
            // A skill applies when _unLockLv <= level < _banLv: unlock 2 with ban 5 covers levels
            // 2 to 4.
            var bindList = _bindSkills.findAll((val) => val._unLockLv <= level && val._banLv > level);
            foreach (MonSkillCfg val in bindList) {
                switch (val._skillType) {
                    case eRoleSkillType.passvie:
                        allNormSkills.Add(val._skill); break;
                    case eRoleSkillType.sp:
                        allSpSkills.Add(val._skill); break;
                    default:
                        Ex.log("技能类型错误：" + val._skill + " -> " + val._skillType,Color.red); break;
                }
            }//--------------------------------
            //可选技能技能
            var poolList = _randSkillPool.findAll((val) => val._unLockLv <= level && val._banLv > level);
            // isAll takes every eligible pool entry; otherwise _randCount picks at most.
            int getCount = isAll?poolList.Count: _randCount;//小怪一次性吃到所有技能
            while (getCount > 0 && poolList.Count > 0) {
                // Each pick is removed from the working list, so the same call never picks it
                // twice.
                MonSkillCfg val = poolList.randGet();
                poolList.Remove(val);
                if (val._levelOnlyOne) {
                    // Across calls at the same level, a _levelOnlyOne skill is handed out once;
                    // later draws skip it without using up getCount.
                    if(_curLevel != level) {                                //加载新关卡
                        _curBanSkills.Clear();                              //清理不能激活的技能
                    }
                    if (_curBanSkills.Contains(val)) { continue; }          //不能激活的技能跳过
                    _curBanSkills.Add(val);                                 //加入不能激活的技能
                }
                getCount--;
                switch (val._skillType) {
                    case eRoleSkillType.passvie:
                        allNormSkills.Add(val._skill); break;
                    case eRoleSkillType.sp:
                        allSpSkills.Add(val._skill); break;
                    default:
                        Ex.log("技能类型错误：" + val._skill + " -> " + val._skillType, Color.red); break;
                }
            }//--------------
            _curLevel = level;
            // Index 0 holds passive skills and index 1 holds sp skills; skills of other types are
            // only logged.
            return new List<RefGameObject>[] { allNormSkills, allSpSkills };
        }
    }
    [Serializable]
    //单个技能数据
    public class MonSkillCfg {
        [HideInInspector]
        public string _name;
        public int _unLockLv;   //激活等级
        public bool _levelOnlyOne;//一个关卡中 随机池中只能出现一个或多个的筛选条件
        /// <summary>
        /// The default of 1000 keeps the skill active at every level up to 999.
        /// </summary>
        public int _banLv = 1000;//表示永久生效（范围2~32）如果想让技能在当前等级之后永远生效，把此参数设为1000
        public RefGameObject _skill = new RefGameObject();   //技能资源（GameObject）
        public eRoleSkillType _skillType = eRoleSkillType.passvie;//技能标记id  0 普攻  1 sp 技能
    }

    /// <summary>
    /// 野怪属性随关卡变化的配置信息
    /// </summary>
    [Serializable]
    public class EndlessMonResetData {  //无尽关卡 野怪属性
        public eRoleType _roleType = eRoleType.mon;//角色标记
        public Game_Role_Property[] _restDatas = new Game_Role_Property[] { }; //数据修改, 基础属性里的对应属性 如 2000（普通）,2500 （boss）,3000（最终boss）
    }
    [Serializable]
    public class JsonEndlessMonResetData {
        public string _roleType           ; //角色标记
        public string[] _resetDatas   = new string[] { }; //判空
        /// <summary>
        /// Each entry splits on commas into a property name and a number. An unknown name makes
        /// Enum.Parse throw, and an entry without a comma throws IndexOutOfRangeException.
        /// </summary>
        public EndlessMonResetData Parse() {
            EndlessMonResetData data = new EndlessMonResetData();
            data._roleType = (eRoleType)Enum.Parse(typeof(eRoleType), _roleType);
            List<Game_Role_Property> list = new List<Game_Role_Property>();
            for (int i = 0; i < _resetDatas.Length; i++) {
                var temp = _resetDatas[i].Split(',');
                Game_Role_Property prop = new Game_Role_Property();
                prop._type = (eRolePropType)Enum.Parse(typeof(eRolePropType), temp[0]);
                prop._val = float.Parse(temp[1]);
                list.Add(prop);
            }
            data._restDatas = list.ToArray();
            return data;
        }
    }

    public static class Game_Patchs {
        public const string LevelDrop = "LevelDrop";
        public const string LevelClear = "LevelClear";
        /// <summary>
        /// Equals 3: bit 0 for LevelDrop and bit 1 for LevelClear.
        /// </summary>
        static int completeCode = 1 << 1 | 1 << 0;
        static int tempCode = 0;
        static readonly string[] keys = new string[] {
            LevelDrop, LevelClear
        };
        static Action onOk = null;

        /// <summary>
        /// 初始化补丁
        /// </summary>
        public static void initPatch(Action okAction) {
            // Resets progress before storing the new callback.
            clearPatch();
            onOk = okAction;
        }

        public static void clearPatch() {
            tempCode = 0;
        }

        public static void complete(this string key) {
            for (int i = 0; i < keys.Length; i++) {
                string skey = keys[i];
                if (key == skey) {
                    // The key's index picks the bit: LevelDrop sets 1, LevelClear sets 2.
                    // Repeating a key changes nothing, and an unknown key sets nothing.
                    tempCode |= (int)(Mathf.Pow(2, i));
                    Ex.log("补丁完成:" + key);
                    break;
                }
            }
            // Progress is reset before the callback runs, so the callback can start a new round.
            if (tempCode == completeCode) {
                clearPatch();
                onOk?.Invoke();
                Ex.log("补丁全部完成");
            }
        }
    }
}
