/*
 * Shared Season 2 runtime pieces. S2EffectAddData holds department bonuses (skills plus percentage
 * weight additions per equipment type) and can apply them to a role or be compared list by list.
 * Season2Data is the lazily created, persistent owner of the saved Season2Entity. CommonObjEffect
 * is a pooled effect that returns itself to its pool after a real-time delay. Most of the
 * remaining classes are prefab pools that place an effect at a world position under a parent and
 * start it. Two classes create a new copy of a per-colour prefab on each request instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using JalmeDex;
using CommonCode;
using Random = UnityEngine.Random;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace Season2 {


    /// <summary>
    /// Bonus snapshot; values in rps and equips are stored as percentages and converted to
    /// fractions by the getters.
    /// </summary>
    [Serializable]
    public class S2EffectAddData {

        public const string KEY_PRE = "s2_dept_";

        public List<S2RPDeptWeightAddMulData> rps = new List<S2RPDeptWeightAddMulData>();
        public List<S2EquipDeptWeightAddMulData> equips = new List<S2EquipDeptWeightAddMulData>();
        public List<S2PlayerSkillData> skills = new List<S2PlayerSkillData>();

        /// <summary>
        /// Builds new lists holding the same elements, so adding or removing in the copy leaves the
        /// original lists unchanged.
        /// </summary>
        public S2EffectAddData Clone() {
            S2EffectAddData data = new S2EffectAddData();
            data.rps.AddRange(rps);
            data.equips.AddRange(equips);
            data.skills.AddRange(skills);
            return data;
        }

        /// <summary>
        /// Every skill whose key starts with "s2_dept_" is removed first, so skills from an earlier
        /// snapshot do not remain. Each skill is then added under key prefix + name, so duplicate
        /// names share one key.
        /// </summary>
        public void ApplySkills(Game_Role role) {
            if (role == null || !role.rIsAlive) { return; }

            role.RemovePassiveOrSpSkillWithPreKey(KEY_PRE);

            foreach (var item in skills) {
                role.SetPassiveOrSPSkill(KEY_PRE + item.skillName,item.skillName,null);
            }
        }

        /// <summary>
        /// Maps the item slot to an EquipType, with any unlisted slot counted as Weapon. It then
        /// sums the values of entries matching both that type and the given id.
        /// </summary>
        public float GetRpWeightMulAdd(eItemEquipType equipType, string id) {


            EquipType equip = EquipType.Empty;
            switch (equipType) {
                case eItemEquipType.feet:
                    equip = EquipType.Shoe;
                    break;
                case eItemEquipType.misc:
                    equip = EquipType.Cloak;
                    break;
                case eItemEquipType.body:
                    equip = EquipType.Cloth;
                    break;
                case eItemEquipType.head:
                    equip = EquipType.Head;
                    break;
                default:
                    equip = EquipType.Weapon;
                    break;
            }

            float val = 0;
            if (equip != EquipType.Empty) {
                for (int i = 0; i < rps.Count; i++) {
                    var item = rps[i];

                    if (item.type == equip && item.pId == id) {
                        val += item.value;
                    }
                }
            }
            // Converts the percent total to a fraction: entries of 15 and 10 give 25 * 0.01 =
            // 0.25.
            return val * 0.01f;
        }

        /// <summary>
        /// Same mapping and percent-to-fraction conversion as above, but it sums every entry of the
        /// type regardless of id.
        /// </summary>
        public float GetEquipBasePWeightMulAdd(eItemEquipType equipType) {

            EquipType equip = EquipType.Empty;
            switch (equipType) {
                case eItemEquipType.feet:
                    equip = EquipType.Shoe;
                    break;
                case eItemEquipType.misc:
                    equip = EquipType.Cloak;
                    break;
                case eItemEquipType.body:
                    equip = EquipType.Cloth;
                    break;
                case eItemEquipType.head:
                    equip = EquipType.Head;
                    break;
                default:
                    equip = EquipType.Weapon;
                    break;
            }

            float val = 0;
            if (equip != EquipType.Empty) {
                for (int i = 0; i < equips.Count; i++) {
                    var item = equips[i];

                    if (item.type == equip) {
                        val += item.value;
                    }
                }
            }
            return val * 0.01f;
        }

        /// <summary>
        /// Order-insensitive comparison: the counts must match and each item in list1 must have a
        /// match in list2. Matches are not consumed, so [A, A, B] and [A, B, B] compare equal. The
        /// other overloads use the same scheme with the element's Equal method.
        /// </summary>
        public static bool IsEqual(List<S2PlayerSkillData> list1, List<S2PlayerSkillData> list2) {
            if (list1.Count != list2.Count) {
                return false;
            }

            foreach (var item in list1) {
                bool find = false;
                foreach (var item2 in list2) {
                    if (item2.skillName == item.skillName) {
                        find = true;
                        break;
                    }
                }
                if(find == false) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsEqual(List<S2RPDeptWeightAddMulData> list1, List<S2RPDeptWeightAddMulData> list2) {
            if (list1.Count != list2.Count) {
                return false;
            }

            foreach (var item in list1) {
                bool find = false;
                foreach (var item2 in list2) { 
                    if (item2.Equal(item)) {
                        find = true;
                        break;
                    }
                }
                if(find == false) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsEqual(List<S2EquipDeptWeightAddMulData> list1, List<S2EquipDeptWeightAddMulData> list2) {
            if (list1.Count != list2.Count) {
                return false;
            }

            foreach (var item in list1) {
                bool find = false;
                foreach (var item2 in list2) {
                    if (item2.Equal(item)) {
                        find = true;
                        break;
                    }
                }
                if (find == false) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Persistent holder of the saved Season 2 state; ban is a static switch that other code checks
    /// before applying Season 2 effects.
    /// </summary>
    public class Season2Data : MonoBehaviour {


        private static Season2Data _instance;
        static Season2Entity staticData;
        static bool hasInit;

        public static bool ban = false;

        /// <summary>
        /// Creating the object adds the component, whose Awake runs immediately and loads data, so
        /// hasInit is already true when this getter returns.
        /// </summary>
        public static Season2Data instance {
            get {
                if (_instance == null) {
                    GameObject o = new GameObject("Season2Data");
                    _instance = o.AddComponent<Season2Data>();
                }
                return _instance;
            }
        }

        [SerializeField]
        Season2Entity _data;

        void Awake() {
            DontDestroyOnLoad(this.gameObject);
            ReLoad();
            hasInit = true;
        }

        /// <summary>
        /// When there is no saved data, a fresh entity starts with the configured initial money;
        /// the result is also cached in staticData for the static getter.
        /// </summary>
        public void ReLoad() {
            _data = Season2Dao.LoadData();

            if (_data == null) {
                _data = new Season2Entity();
                _data.money = Season2Config.instance.data.moneySet.initMoney;
            }

            staticData = _data;
        }

        /// <summary>
        /// Before Awake has run, the data comes through instance, which creates and loads the
        /// holder. After that, the cached static entity is used and reloaded only if it is null.
        /// </summary>
        public static Season2Entity Data {
            get {
                if (hasInit == false) {
                    return instance._data;
                }

                if (staticData == null) {
                    instance.ReLoad();
                }
                return staticData;
            }
        }

        protected void OnDestroy() {
        }
    }

    /// <summary>
    /// 挂在去了allignment的effect上
    /// </summary>
    public class CommonObjEffect : AComponentPoolObj<CommonObjEffect> {

        /// <summary>
        /// Seconds of unscaled real time the effect stays visible before it is released.
        /// </summary>
        public float lifeTime = 4;
        bool _waitToReleased = false;

        /// <summary>
        /// The flag marks a pending release so that OnDisable can tell an early deactivation apart
        /// from the normal return to the pool.
        /// </summary>
        public void Show() {
            _waitToReleased = true;
            gameObject.SetActive(true);
            StartCoroutine(WaitToRelease());
        }

        /// <summary>
        /// Real-time wait, so pausing or slowing the game does not delay the release.
        /// </summary>
        IEnumerator WaitToRelease() {
            yield return new WaitForSecondsRealtime(lifeTime);
            _waitToReleased = false;
            Release();
        }

        /// <summary>
        /// Unity stops coroutines when the object is disabled, so a scheduled release would never
        /// run. The effect is destroyed instead of being left outside the pool.
        /// </summary>
        private void OnDisable() {
            if (_waitToReleased) {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Activates without a timer; whoever calls this must release or hide the effect.
        /// </summary>
        public void ShowNoRelease() {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Pool types below differ only in prefab path: each places an effect under the parent, resets
    /// its local scale, moves it to the world position and starts its timed release.
    /// </summary>
    public class ComSkillDepPItemSelectEffect : AMonoPool<ComSkillDepPItemSelectEffect,CommonObjEffect> {
        const string PATH = "Effects_S2/ComSkillDepPItemSelectEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    /// <summary>
    /// Prefab holder loaded once through ResLoader, with one effect per department colour.
    /// </summary>
    public class CreateDeptSelectEffectPool : MonoBehaviour {

        private static CreateDeptSelectEffectPool _instance;

        public static CreateDeptSelectEffectPool instance {
            get {
                if (_instance == null) {

                    _instance = ResLoader.Load<CreateDeptSelectEffectPool>("Effects_S2/CreateDeptSelectEffectPool");
                }
                return _instance;
            }
        }

        public CommonPoolObj systemEffect;
        public CommonPoolObj classEffect;
        public CommonPoolObj gearEffect;
        public CommonPoolObj monEffect;


        /// <summary>
        /// Instantiate makes a new copy on every call, so nothing is reused here; any colour not
        /// listed gets the monster effect.
        /// </summary>
        public CommonPoolObj GetFromPool(DeptColorType colorType) {
            CommonPoolObj c;

            switch (colorType) {
                case DeptColorType.System:
                    c = Instantiate(systemEffect);
                    break;
                case DeptColorType.Class:
                    c = Instantiate(classEffect);
                    break;
                case DeptColorType.Gear:
                    c = Instantiate(gearEffect);
                    break;
                default:
                    c = Instantiate(monEffect);
                    break;
            }
            return c;
        }
    }

    public class DelDeptEffectPool : AMonoPool<DelDeptEffectPool,CommonObjEffect> {
        const string PATH = "Effects_S2/DelDeptEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class DelGhostEffectPool : AMonoPool<DelGhostEffectPool,CommonObjEffect> {
        const string PATH = "Effects_S2/DelGhostEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class EquipDepPItemSelectEffect : AMonoPool<EquipDepPItemSelectEffect,CommonObjEffect> {
        const string PATH = "Effects_S2/EquipDepPItemSelectEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class GhostFlyArriveEffectPool : AMonoPool<GhostFlyArriveEffectPool,CommonObjEffect> {

        const string PATH = "Effects_S2/GhostFlyArriveEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class GhostGoToDeptEffectPool : AMonoPool<GhostGoToDeptEffectPool,CommonObjEffect> {
        
        const string PATH = "Effects_S2/GhostToDeptEffect";

        protected override string PrefabPath => PATH;
        /// <summary>
        /// Unlike the others, this pool only activates the effect and never calls Show, so no timed
        /// release is scheduled.
        /// </summary>
        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// No placement helper here; callers take and position instances through the base pool
    /// themselves.
    /// </summary>
    public class GhostSelectedEffectPool : AMonoPool<GhostSelectedEffectPool,CommonPoolObj> {
        const string PATH = "Effects_S2/GhostSelectEffect";

        protected override string PrefabPath => PATH;
    }

    public class NewDeptEffectPool : AMonoPool<NewDeptEffectPool,CommonObjEffect> {
        const string PATH = "Effects_S2/NewDeptEffect";

        protected override string PrefabPath => PATH;
        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class RandPItemSelectEffectPool : AMonoPool<RandPItemSelectEffectPool,CommonObjEffect> {
        const string PATH = "Effects_S2/RandPItemSelectEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class SpecialGhostEffectPool : AMonoPool<SpecialGhostEffectPool,CommonPoolObj> {
        const string PATH = "Effects_S2/SpecialGhostEffect";

        protected override string PrefabPath => PATH;
    }

    public class TimeSpeedUpEffectPool : AMonoPool<TimeSpeedUpEffectPool,CommonObjEffect> {
        const string PATH = "Effects_S2/timeSpeedUp";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            // Skipped when the parent is inactive: the effect would be inactive in the hierarchy
            // and Show could not start its release coroutine.
            if (parent.gameObject.activeInHierarchy == false) {
                return;
            }

            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    public class TrainDepPItemSelectEffect : AMonoPool<TrainDepPItemSelectEffect,CommonObjEffect> {
        const string PATH = "Effects_S2/TrainDepPItemSelectEffect";

        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent) {
            var effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }

    /// <summary>
    /// Same colour-to-prefab scheme as CreateDeptSelectEffectPool, loaded from its own resource
    /// path.
    /// </summary>
    public class TreeDeptBgEffectPool : MonoBehaviour {

        private static TreeDeptBgEffectPool _instance;

        public static TreeDeptBgEffectPool instance {
            get {
                if (_instance == null) {
                    _instance = ResLoader.Load<TreeDeptBgEffectPool>("Effects_S2/TreeDeptBgEffectPool");
                }
                return _instance;
            }
        }

        public CommonPoolObj systemEffect;
        public CommonPoolObj classEffect;
        public CommonPoolObj gearEffect;
        public CommonPoolObj monEffect;


        /// <summary>
        /// Returns a new instance on each call; unlisted colours fall back to the monster effect.
        /// </summary>
        public CommonPoolObj GetFromPool(DeptColorType colorType) {
            CommonPoolObj c;
            switch (colorType) {
                case DeptColorType.System:
                    c = Instantiate(systemEffect);
                    break;
                case DeptColorType.Class:
                    c = Instantiate(classEffect);
                    break;
                case DeptColorType.Gear:
                    c = Instantiate(gearEffect);
                    break;
                default:
                    c = Instantiate(monEffect);
                    break;
            }
            return c;
        }
    }
}
