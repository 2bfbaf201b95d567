/*
 * Declares map data in two layers. Plain serializable classes mirror a Tiled-style JSON map: size,
 * int layer data, tile-set sources and custom properties. MonoBehaviour-based classes hold the
 * same map in built prefab form. Data_Map is the prefab root, loaded by name from pfb/map/, and
 * holds layers of Data_Obj grid blocks, wall, bridge and cliff settings, spawn positions and the
 * custom properties carried over from JSON. Data_Misc and Data_ObjGrp are the two Data_Obj kinds
 * declared here: a single decorative block with its blocked grids and sprites, and a group of
 * other blocks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	#region basicLv ------------------------------------ 基本数据 ----------------------------------| ·
	//地图层配置
	[Serializable]
	public class Json_Layers
	{
		public string name;//tag
		public int[] data;
	}
	//	「 Tiles配置 」
	//	Tiled编辑器生成的Json配置字段(不是完整的)
	[Serializable]
	public class Json_Tile
	{
		public string type;
	}

	//Tile资源配置
	[Serializable]
	public class Json_TileSrc
	{
		public int firstgid;
		public string source;
	}

	//TileSets
	[Serializable]
	public class Json_TileSets
	{
		public Dictionary<string, Json_Tile> tiles;
	}
	//👶 自定义配置
	[Serializable]
	public class Json_CustomProps
	{
		//刷怪
		public int monNum;//怪总个数
		public int monWaves;//怪波数
		public bool monWavesDelay;//间隔刻间
		///< 地块布局
		public string tileOrder;//制定的地块排列
		///< 墙壁生成配置
		public float heightScale;//高度伸缩(自动计算)
		public float heightOffset;//高度偏移(自动计算)
		public string wallType;//墙的类型
		public int wallRand;//能产生墙壁几率(分母=9)
		///< 桥随机生成参数
		public string bridgeType;//桥的类型
		///< 悬崖随机生成参数
		public string clifType;//跨的类型
		///< 进出口
		public string teleportFxType = "par_teleportActive";//传送点特效
		///< 方向约束（两两共存 只对<自动属性>有效）
		public bool banUp;//上方无砖块
		public bool banDown;//下方无
		public bool banRight;//右
		public bool banLeft;//左
		///< 周围特性
		public bool banSame;//是否能与相同type砖块连接
	}

	//自建Json配置的地图
	[Serializable]
	public class Json_Map
	{
		public int width;
		public int height;
		public Json_Layers[] layers;
		public Json_CustomProps properties;
		public Json_TileSrc[] tilesets;
	}
	#endregion

	#region advLv ------------------------------------ 高级数据 ----------------------------------| ·
	//数据块基类
	public abstract class Data_Obj:MonoBehaviour
	{
		
	}
	/// <summary>
	/// One map layer: its tag and the grid objects placed in it.
	/// </summary>
	[Serializable]
	public class Data_Layer
	{
		[HideInInspector]public string _tag = "";
		public Data_Obj[] _grids;
	}
	//地图配置（基类包含墙壁的生成信息）
	public class Data_Map:MonoBehaviour
	{
		public string _fileName;
		public Vector2I _wh;
		public Data_Layer[] _layers;
		public Data_Wall _wall;
		public Data_Bridge _bridge;
		public Data_Clif _clif;
		public Json_CustomProps _customProps;
		public Vector2I _bossGridPos;//boss出现位置
		public Vector2I _startGridPos;//人物出现位置
		public Vector2I[] _monBornPts;
		public UnityEngine.GameObject _teleportFx;//✨

		/// <summary>
		/// Loads the map prefab by name from the pfb/map resource folder through ResLoader.
		/// </summary>
		public static Data_Map getPfb(string mapName)
		{
			return ResLoader.Load<Data_Map>($"pfb/map/{mapName}");
		}

		/// <summary>
		/// In an endless level the count comes from the level's locked monster number passed
		/// through max(1), so a 0 there becomes 1. Otherwise the map's own monNum from JSON is used
		/// unchanged.
		/// </summary>
		public int getMonNum()
		{
			if (Check.isInEndlessLevel)
				return Game_Level.rwInst.rData._lockMapMonNum.max(1);

			return _customProps.monNum;
		}


		/// <summary>
		/// Folder holding the map config files, under the shared config root.
		/// </summary>
		public static string rCfgPath_Maps => Vals.rCfgRootDir + "/maps";

	}
	//地图数据块
	public class Data_Misc : Data_Obj
	{
		[SerializeField]eMiscBasePosType _basePosType = eMiscBasePosType.original;
		[SerializeField]float _mirrorPosOffset = 0.5f;//左右翻转偏移自身的百分比
		[SerializeField]Vector2I[] _blockGrids;
		[SerializeField]tk2dSprite[] _sprList;
		[SerializeField]eMiscBasePosType _defPosType;
		[SerializeField]string[] _randSprList;//在编辑器下随机一张sp做为结果
		[SerializeField]bool _dontRandFlipUv;//防止flipx

		public Vector2I[] rBlockGrids { get => _blockGrids; }
		public tk2dSprite[] rSprList { get => _sprList; }
		public eMiscBasePosType rBasePosType { get => _basePosType; }
		public eMiscBasePosType rDefPosType { get => _defPosType; }
		public float rMirrorPosOffset { get => _mirrorPosOffset; }
		public string[] rRandSprList { get => _randSprList; }
		public bool rDontRandFlipUv { get => _dontRandFlipUv; }
	}
	/// <summary>
	/// Block that bundles other Data_Obj blocks under one entry.
	/// </summary>
	public class Data_ObjGrp : Data_Obj
	{
		[SerializeField]Data_Obj[] _objList;

		public Data_Obj[] rObjList { get => _objList; }
	}
	#endregion
}
