/*
 * Applies the creation-time effect of an equipment save's legendary property, chosen by the type
 * in its config. A level effect adds the roll difference to the item level, capped at the
 * quality's maximum. A power effect adds one hundredth of the difference to equip power. A
 * best-prop effect regenerates the random properties and forces the first ones to top values.
 * oldRandVal lets a reroll apply only the change from the previous roll.
 */
using JalmeDex;

public static class LegendPropOnCreate {
	public static void EffectLegendPropOnCreate(
		this Game_ItemEquip_Save equipSave, Game_ItemEquip equip, int newRandVal, int oldRandVal = 0) {
		var cfg = Vals_LegendProp.Inst.GetLegendPropCfg(equipSave.rRandPropLegend);
		Vals_LegendProp.Inst.GetPropInfo(
			equipSave, out int id, out int modType, out var isExRate);
		switch (cfg._typeOnCreate) {
			case LegenPropTypeOnCreate.equipLv:
				// A new roll of 7 over an old 4 adds 3 levels; a lower new roll gives a negative
				// delta, and nothing stops the level from falling.
				addEquipLv(equipSave, newRandVal - oldRandVal);
				break;
			case LegenPropTypeOnCreate.bestRandProp:
				setBestProp(equipSave, newRandVal, equip);
				break;
			case LegenPropTypeOnCreate.powerLv:
				setEquipPower(equipSave, newRandVal - oldRandVal);
				break;
			case LegenPropTypeOnCreate.none:
				break;
			default:
				break;
		}
	}
	static void addEquipLv(Game_ItemEquip_Save equipSave, int val) {
		equipSave._lv += val;
		if (equipSave._lv > Vals.getItemLvMax(equipSave._quality)) {
			equipSave._lv = Vals.getItemLvMax(equipSave._quality);
		}
	}
	static void setBestProp(Game_ItemEquip_Save equipSave, int val, Game_ItemEquip equip) {
		var cnt = equipSave.getRandProps()?.Count ?? 0;
		var maxC = equipSave.getRandPropNumMax(false);
		var leftCnt = CommonCode.Ex.min(val, maxC);
		var q = equipSave._quality;
		equipSave.clearRandProps();
		// The count never drops below the previous one. With 2 old props and val 4 capped to a max
		// of 3, 3 props are generated and all 3 get level 2 and rate 1.
		var cc = (leftCnt > cnt) ? leftCnt : cnt;
		foreach (var prop in Vals.Inst.genItemRandProps(
			cc, equipSave.getRandPropAllowType(equip, false), q)) {
			var roleSkill = Game_RoleSkill.getPfb(prop._modType);
			var lv = (leftCnt > 0) ? 2 : Vals.Inst.genRandPropLv(q);
			var rio = (leftCnt > 0) ? 1f : prop.genRateVal(0, 0f);
			leftCnt--;
			if (roleSkill == null) {
				var op = prop._op;
				equipSave.setRandProp(prop._id, prop._modType, op, 0, lv, rio);
			} else {
				equipSave.setRandProp(prop._id, prop._modType, 0, lv, rio);
			}
		}
	}
	static void setEquipPower(Game_ItemEquip_Save equipSave, int num) {
		// A delta of 5 raises equip power by 0.05.
		equipSave.setEquipPower(equipSave._equipPower + num * 0.01f);
	}
}
