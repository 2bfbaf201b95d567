/*
 * Keeps a set of elemental floor areas keyed by map grid cell and, on a fixed interval, applies
 * the matching element buff to opposing roles standing within the skill radius of each cell. Each
 * Update first ages every area and drops expired or vanished ones. It then runs the hit pass when
 * the accumulated time reaches _checkInv. The skill is passive: canUse and use only return true,
 * so all of its effect comes from Update.
 */
namespace JalmeDex;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;
using static CommonCode.Glb;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;


/// <summary>生成属性区域</summary>
public class Game_RoleSkill_GenElemFloor: Game_RoleSkill {
	[SerializeField]private float _rate = 0.1f;
	[SerializeField]private float _checkInv = 0.5f;
	[SerializeField]private float _areaDuration = 2;
	[SerializeField]private float _poisonDmg = 20000f;
	
	class AreaInfo {
		public eDamageType _type;
		public Game_Fx _area;
		public float _time = 0;
	}
	private Dictionary<Game_TileMap_Grid, AreaInfo> _areaDict = new Dictionary<Game_TileMap_Grid, AreaInfo>();

	//顺序必须是fire,ice,thunder,poison
	[Header("顺序必须是fire,ice,thunder,poison")]
	[SerializeField]private CommonCode.RefGameObject[] _area;

	/// <summary>
	/// Returns null without spawning when the fx pool already yields an effect for this prefab at
	/// this position, so a caller gets null both for a duplicate and for a spawned object that has
	/// no Game_Fx component.
	/// </summary>
	private Game_Fx genArea(Vector3 pos, CommonCode.RefGameObject area) {
		if (SingletonUnity<fx_tool_pool>.Instance.getFx(area, pos) != null) { return null; }
		var fx = Game_ExFunc.instFx(area.loaded, pos);
		return fx.GetComponent<Game_Fx>();
	}

//重载函数
	public override void init(Game_Role role) {
		base.init(role);
		// Cached once at init so every hit pass targets the layer opposite the owning role.
		_oppositeLayer = Game_ExFunc.getOppositeLayerE(_role);
	}
	eLayer _oppositeLayer;
	float _checkTime = 0;
	void Update() {
		_checkTime += rGameDTime;
		var rad = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
		// Built fresh on each Update, so the three-per-element cap below only limits stacking from
		// overlapping areas within a single hit pass.
		Dictionary<Game_Role, List<eDamageType>> hitDict = new Dictionary<Game_Role, List<eDamageType>>();
		// A snapshot is iterated because entries are removed from _areaDict inside the loop, which
		// would break a live enumerator of the dictionary.
		var list = _areaDict.ToList();
		for (int i = list.Count - 1; i >= 0; i--) {
			KeyValuePair<Game_TileMap_Grid, AreaInfo> areaItem = list[i];
			// Unity's null check also catches an fx destroyed elsewhere; an area is dropped only
			// once its time is below zero, so one at exactly 0 survives one more frame.
			if (areaItem.Value._area == null || areaItem.Value._time < 0) {
				if (areaItem.Value._area) { areaItem.Value._area.end(); }
				_areaDict.Remove(areaItem.Key);
				continue;
			}
			(_areaDict[areaItem.Key]._time) -= rGameDTime;
			if (_checkTime >= _checkInv) {
				var hitList = getTargetListByArea(_oppositeLayer, rad, areaItem.Key.rCenterPos);
				foreach (var hitRole in hitList) {
					List<eDamageType> curDmgTypeList;
					if (hitDict.TryGetValue(hitRole, out curDmgTypeList)) {
						// Counts how many times this element was already applied to the role, and
						// the count is compared with 3.
						var curCount = curDmgTypeList.Count(val => val == areaItem.Value._type);
						if (curCount >= 3) continue; 
					}
					if (curDmgTypeList == null) {
						curDmgTypeList= new List<eDamageType>();
					}
					
					curDmgTypeList.Add(areaItem.Value._type);
					hitDict[hitRole] = curDmgTypeList;
					// The cases index _elementEffects 0 to 3 in the same fire, ice, thunder,
					// poison order that the _area header requires.
					switch (areaItem.Value._type) {
						case eDamageType.fire:
							hitRole.addBuff(Vals.Inst._elementEffects[0].loaded, _role, this);
              				break;
						case eDamageType.ice:
							hitRole.addBuff(Vals.Inst._elementEffects[1].loaded, _role, this);
							break;
						case eDamageType.thunder:
							hitRole.addBuff(Vals.Inst._elementEffects[2].loaded, _role, this);
							break;
						case eDamageType.poison:
							var buffPrefab = hitRole.addBuff(Vals.Inst._elementEffects[3].loaded, _role, this);
							if (buffPrefab != null) {
								// Poison is the only element whose new buff is sent a damage
								// value, here _poisonDmg.
								buffPrefab.onMsg("msg_spPoisonDamage", _poisonDmg, buffPrefab);
							}
							break;
						default:
							// Skips to the next role; the element has already been recorded in
							// hitDict for it.
							continue;
					}
				}
			}
		}
		
		// Reset after the loop so that every area in this frame takes part in the same hit pass.
		if (_checkTime >= _checkInv) {
			_checkTime = 0;
		}
	}
//重载函数
	public override bool canUse() 
	{ 
		return true; 
	}

//重载函数
	public override bool isActionSkill() { return false; }
//重载函数
	public override bool use(bool isKeyDown = true, params object[] msgData) {
		return true;
	}

}
