/*
 * Serializable setting blocks for season-two departments, edited in the inspector and read at run
 * time through small lookup helpers. Colors are grouped per department type and chosen by
 * DeptColorType. Money and dispute rates come from banded speed tables that map a count to a
 * per-unit speed. Knight settings are chosen by clamped level, and save costs and bag purchase
 * prices are read by index from arrays, the bag price using the current free-member bag size from
 * FreeListDao.
 */
using CommonCode;
using FENNERA;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
namespace Season2 {
	[System.Serializable]
	public class DeptColorSetting {
		public DeptColorSetDomain sytemColor = new DeptColorSetDomain();
		public DeptColorSetDomain classColor = new DeptColorSetDomain();
		public DeptColorSetDomain gearColor = new DeptColorSetDomain();
		public DeptColorSetDomain monColor = new DeptColorSetDomain();
		public HighLightColorSet freeGhostDefault = new HighLightColorSet();
		public HighLightColorSet freeGhostSelected = new HighLightColorSet(); 
		public Color banInfoPanelTopBgColor;

		/// <summary>
		/// Any type other than System, Class or Gear falls to monColor.
		/// </summary>
		public DeptColorSetDomain GetColor(DeptColorType colorType) {
			switch (colorType) {
				case DeptColorType.System:
					return sytemColor;
				case DeptColorType.Class:
					return classColor;
				case DeptColorType.Gear:
					return gearColor;
				default:
					return monColor;
			}
		}
	}
	[System.Serializable]
	public class DeptColorSetDomain {
		public Material treeLinkMat;
		public Color treeLineColor;
		public Material starBgMat;
		public Color starBgColor;
		public Color32 createDeptOutLineColor = new Color32(26,93,162,255);
		public Color32 infoPanelTopBgColor = new Color32(26, 93, 162, 255);
		public HighLightColorSet ghostDefault = new HighLightColorSet();
		public HighLightColorSet ghostSelected = new HighLightColorSet();
	}
	/// <summary>
	///  物资和开资相关
	/// </summary>
	[System.Serializable]
	public class S2MoneySettingDomain {
		public int initMoney = 100;
		public int maxMoney = 10000;
		public int defaultAddSpeed = 1;
		[Tooltip("物资充足阈值")]
		public int highMoneyThreshold = 100;
		[Tooltip("物资缺乏阈值")]
		public int lowMoneyThreshold = 50;
		public DeptCostSpeedSetting[] deptCostSets;

		/// <summary>
		/// Finds the first band whose inclusive min to max holds the count, uses the last band when
		/// none does, and multiplies that speed by the count; with no bands the result is 0.
		/// Example: bands {speed 2, 0-5} and {speed 3, 6-10} give 24 for a count of 8, and 36 for
		/// 12 through the last-band fallback. A fractional count such as 5.5 that sits between
		/// bands also takes the last band.
		/// </summary>
		public float CalDeptCostSpeed(float nowDeptCount) {
			float speed = 0;
			if (deptCostSets.Length != 0) {
				bool finded = false;
				for (int i = 0; i < deptCostSets.Length; i++) {
					var item = deptCostSets[i];
					if (nowDeptCount >= item.min && nowDeptCount <= item.max) {
						speed = item.speed;
						finded = true;
						break;
					}
				}
				if (!finded) {
					speed = deptCostSets[deptCostSets.Length - 1].speed;
				}
			}
			return speed * nowDeptCount;
		}
		[System.Serializable]
		public struct DeptCostSpeedSetting {
			public float speed;
			public float min;
			public float max;
		}
	}



	// 矛盾的相关配置
	[System.Serializable]
	public class DisputeSettingDomain {
		[Tooltip("最小人员，当人员大于该值时才开始计算矛盾")]
		public DInt minPersonCount = 30;
		[Tooltip("矛盾阈值，超过该值后，则会开始流失人员")]
		public DInt highThreshold = 100;
		[Tooltip("矛盾过高后降低的判断的阈值，用于日志")]
		public DInt lowThreshold = 50;
		[Tooltip("矛盾能达到的最大值")]
		public DInt maxValue = 1000;
		public DisputeAddSpeedSetting[] speedSets;

		/// <summary>
		/// Works like CalDeptCostSpeed on speedSets, except that counts below minPersonCount return
		/// 0 before any band is checked. Example: with minPersonCount 30, a count of 20 gives 0
		/// while a count of 30 enters the band search.
		/// </summary>
		public float CalDisputeAddSpeed(float nowPersonCount) {
			float speed = 0;
			if (nowPersonCount < minPersonCount) {
				speed = 0;
			} 
			else if(speedSets.Length != 0) {
				bool finded = false;
				for (int i = 0; i < speedSets.Length; i++) {
					var item = speedSets[i];
					if (nowPersonCount >= item.min && nowPersonCount <= item.max) {
						speed = item.speed;
						finded = true;
						break;
					}
				}
				if (!finded) {
					speed = speedSets[speedSets.Length - 1].speed;
				}
			}
			return speed * nowPersonCount;
		}
		[System.Serializable]
		public struct DisputeAddSpeedSetting {
			public float speed;
			public float min;
			public float max;
		}
	}


	[System.Serializable]
	public class CavalierLvSettingDomain {
		[System.Serializable]
		public struct CountWeightDomain {
			public int count;
			public float weight;
		}
		public Vector2Int propertyPointRange;
		public List<CountWeightDomain> countWeights = new List<CountWeightDomain>();
		public List<CavalierPropertyType> proertyTypeList = new List<CavalierPropertyType>();

	}
	/// <summary>
	/// 骑士的相关配置
	/// </summary>
	[System.Serializable]
	public class CavalierSettingDomain {
		[Tooltip("奸细的百分比"),HideInInspector]
		public float spyPercent = 10;
		public int propertyBarMaxValue = 60;
		/// <summary>
		/// Five entries, matching the 1 to 5 clamp in GetLvSet.
		/// </summary>
		public CavalierLvSettingDomain[] lvSets = new CavalierLvSettingDomain[5];
		/// <summary>
		/// Clamps lv into 1 to 5 and maps it to a zero-based index, so lv 0 reads lvSets[0] and lv
		/// 9 reads lvSets[4].
		/// </summary>
		public CavalierLvSettingDomain GetLvSet(int lv) {
			if (lv < 1) {
				lv = 1;
			}
			else if (lv > 5) {
				lv = 5;
			}
			return lvSets[lv - 1];
		}
	}

	/// <summary>
	/// 保存幽灵的物质消耗
	/// </summary>
	[System.Serializable]
	public class GhostSaveCostSetting {
		public DInt[] costs = new DInt[6];
		/// <summary>
		/// Maps level 1 to costs[0]; there is no clamp here, so lv must lie between 1 and
		/// costs.Length.
		/// </summary>
		public int GetCost(int lv) {
			return (int)costs[lv - 1];
		}
	}
	/// <summary>
	/// 幽灵背包的设置
	/// </summary>
	[System.Serializable]
	public class GhostBagSetting {
		public DInt initSize = 10;
		public DInt sizePerBuy = 5;
		/// <summary>
		/// Derives how many expansions were bought from the current bag size as (size - initSize) /
		/// sizePerBuy with integer division, so sizePerBuy must not be 0. Example: initSize 10,
		/// sizePerBuy 5 and a bag of 20 give 2 and return buyCosts[2], while a bag of 17 gives 1.
		/// Sizes below initSize clamp to 0, and counts past the end of buyCosts return 0.
		/// </summary>
		public int GetNowBuyCost() {
			int buyCount = (FreeListDao.GetFreeMemberBagSize() - (int)initSize) / (int)sizePerBuy;
			if (buyCount < 0) {
				buyCount = 0;
			}
			if (buyCount >= buyCosts.Length) {
				return 0;
			}
			return (int)buyCosts[buyCount];
		}
		public DInt[] buyCosts = new DInt[4];
	}
}
