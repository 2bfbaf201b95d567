/*
 * Rune items live as '+'-joined strings of prefab name, generated id, level, experience and lock
 * flag. Static helpers build and rewrite these strings, and Game_ItemRune_Save parses one into
 * fields and writes it back in the same order. CheckApplicableRune loads an equipment's save,
 * picks its bound or enchant skill, and tests the rune's type, deny list, singleton and mutex
 * rules against the runes already in its slots. Instance members expose the serialized rune
 * settings, with per-level data read through a 1-based indexer.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
namespace JalmeDex
{
    public class Game_ItemRune : Game_Item
    {
        [Header("------")]
        [SerializeField] private string _runeType;
        [SerializeField] private string _mutex;
        [SerializeField] private bool _singleton;
        [SerializeField] private int _randWeight;
        [SerializeField] private string[] _lvDesc;
        [SerializeField] private Game_ItemRune_LvData[] _lvData;
        [Header("------")]
        [SerializeField] private RefGameObject _buffOnHit;
        [SerializeField] private RefGameObject _buffOnCast;
        [SerializeField] private FxReplace[] _fxRep;
        [SerializeField] private PropRate[] _ProRate;
        [SerializeField] private bool _isRuneforced;
        /// <summary>
        /// 生成新符文String
        /// </summary>
        /// <param name="pfbName"></param>
        /// <param name="lv"></param>
        /// <returns></returns>
        public static string genNewRune(string pfbName, int lv)
        {
            // Only the upper bound is clamped, so genNewRune(name, 7) gives "name+<id>+5+0+0",
            // while a level of 0 or below passes through; experience and lock start at 0.
            if (lv > 5) lv = 5;
            return $"{pfbName}+{Game_Item.genId()}+{lv}+0+0";
        }
        /// <summary>
        /// 更改符文数据
        /// </summary>
        /// <param name="runeData"></param>
        /// <param name="lv"></param>
        /// <param name="exp"></param>
        /// <returns></returns>
        public static string updateRuneData(string[] runeData, int lv, int exp)
        {
            // Four-field strings carry no lock flag, so they are written back with "0"; name and
            // id are copied unchanged.
            string isLock = runeData.Length > 4 ? runeData[4] : "0";
            return $"{runeData[0]}+{runeData[1]}+{lv}+{exp}+{isLock}";
        }
        /// <summary>
        /// 检查符文是否可以镶嵌
        /// </summary>
        /// <param name="equipStr"></param>
        /// <param name="runeStr"></param>
        /// <returns></returns>
        public static bool CheckApplicableRune(string equipStr, string runeStr, bool notRuneDontCheck = false)
        {
            var runePfb = Game_Item.getPfb(runeStr.toItemData()[0]);
            // With notRuneDontCheck set, a non-rune item is accepted without further checks.
            if (notRuneDontCheck)
            {
                if (runePfb.rType != eItemType.rune)
                {
                    return true;
                }
            }
            var runeRpfb = runePfb as Game_ItemRune;
            var eInfos = equipStr.toItemData();
            var equipPfb = Game_Item.getPfb(eInfos[0]) as Game_ItemEquip;
            // Equipment whose bound skill is not loaded accepts no rune.
            if (equipPfb.rBindSkill.loaded == null)
            {
                return false;
            }
            var equipSave = Game_ItemEquip_Save.loadStr(eInfos[1]);
            var equipSkill = equipPfb.rBindSkill.loaded.GetComponent<Game_RoleSkill>();
            if (equipSave._enchant.isNotNull())
            {
                int enchLv;
                // An _enchant of "true" or non-numeric text counts as level 0; the matching
                // rEnchantSkill entry replaces the bound skill only when it is loaded.
                if (equipSave._enchant == "true" || !int.TryParse(equipSave._enchant, out enchLv)) enchLv = 0;
                if (equipPfb.rEnchantSkill[enchLv].loaded != null) equipSkill = equipPfb.rEnchantSkill[enchLv].loaded.GetComponent<Game_RoleSkill>();
            }
            if (runeRpfb.rRuneType.isNotNull())
            {
                // The rune type must be a space-separated word of the skill's allowed list, and
                // the rune's name must not start with any deny-list word.
                if (!equipSkill.rRuneTypeAllowed.containWords(runeRpfb.rRuneType, ' ')) return false;
                if (equipSkill.rRuneDontAllowed.isNotNull())
                {
                    if (checkRuneDontAllowed(equipSkill.rRuneDontAllowed.Split(' '), runeRpfb.name)) return false;
                }
            }
            if (runeRpfb.rSingleton)
            {
                // A singleton rune is rejected when any slot already holds a rune of the same
                // prefab name.
                if (checkRuneName(equipSave._rune, runeRpfb.name)) return false;
            }
            List<int> mutexRunePos = new List<int>(6);
            if (runeRpfb.rMutex.isNotNull())
            {
                // Collects slots holding a different rune kind whose mutex words overlap this
                // rune's; the checked rune string and same-named runes are skipped, so an already
                // socketed rune never counts itself.
                for (int i = 0; i < equipSave._rune.Length; i++)
                {
                    var r = equipSave._rune[i];
                    if (r == runeStr || r == null) continue;
                    if (r.Split('+')[0].Equals(runeRpfb.name)) continue;
                    var runPfbCheck = Game_Item.getPfb(r.Split('+')[0]) as Game_ItemRune;
                    if (runPfbCheck == null) continue;
                    if (runPfbCheck.rMutex.hasMatchWords(runeRpfb.rMutex, ' ')) mutexRunePos.Add(i);
                }
            }
            // A single conflicting slot still passes; mutex hits at slots 0 and 2 give a count of
            // 2 and return false.
            if (mutexRunePos.Count > 1) return false;
            return true;
        }
        private static bool checkRuneName(string[] runes, string checkRune)
        {
            for (int i = 0; i < runes.Length; i++)
            {
                var r = runes[i];
                if (r.isNull()) continue;
                if (Equals(r.Split('+')[0], checkRune)) return true;
            }
            return false;
        }
        private static bool checkRuneDontAllowed(string[] runes, string checkRune)
        {
            for (int i = 0; i < runes.Length; i++)
            {
                var r = runes[i];
                if (r.isNull()) continue;
                var rName = r.Split('+')[0];
                // Prefix match: a deny entry "Fire" also blocks a rune named "FireBall".
                if (checkRune.StartsWith(rName)) return true;
            }
            return false;
        }
        public string rRuneType { get { return _runeType; } }
        public string rMutex { get { return _mutex; } }
        public bool rSingleton { get { return _singleton; } }
        public int rRandWeight { get { return _randWeight; } }
        public string[] rLvDesc { get { return _lvDesc; } }
        public bool rIsRuneforced { get { return _isRuneforced; } }
        public Game_ItemRune_LvData this[int lv]
        {
            get
            {
                // Levels are 1-based: level 3 reads _lvData[2], and level 0 or below is raised to
                // 1 and reads the first entry; null is passed as the fallback.
                lv = lv.max(1);
                return _lvData.getVal(lv - 1, null);
            }
        }
        public RefGameObject rBuffOnHit { get { return _buffOnHit; } }
        public RefGameObject rBuffOnCast { get { return _buffOnCast; } }
        public FxReplace[] rFxRep { get { return _fxRep; } }
        public FxReplace[] wFxRep { set { _fxRep = value; } }
        private void Awake()
        {
            // Any instance that runs Awake throws, so rune prefabs serve only as data.
            throw new UnityException("rune should not inst");
        }
        public override int getSortOrder(string saveStr)
        {
            var ss = saveStr.Split('+');
            // Subtracts 1000 times the second '+' field (default 1), so a value of 3 lowers the
            // base order by 3000.
            return base.getSortOrder(saveStr) - ss.getVal(1, 1) * 1000;
        }
    }
    [Serializable]
    public class Game_ItemRune_Save
    {
        public string _runeId;
        public long _genId;
        public ObscuredInt _lv = 0;
        public ObscuredInt _exp = 0;
        public bool _isLocked;
        public Game_ItemRune_Save(string runeStr)
        {
            var ss = runeStr.Split('+');
            _runeId = ss.getVal(0, "");
            _genId = ss.getVal(1, 0L);
            // Missing fields give level 1 and experience 0; the lock is set only when a fifth
            // field exists and reads 1.
            _lv = ss.getVal(2, 1);
            _exp = ss.getVal(3, 0);
            _isLocked = false;
            if (ss.Length > 4) _isLocked = ss.getVal(4, 0) == 1;
        }
        public string toRuneString()
        {
            // Writes the five-field layout the constructor parses, with the lock as 1 or 0.
            return $"{_runeId}+{_genId}+{_lv}+{_exp}+{(_isLocked ? 1 : 0)}";
        }
    }
}
