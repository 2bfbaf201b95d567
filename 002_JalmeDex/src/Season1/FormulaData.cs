/*
 * A serializable recipe record for a pot: pot ID, base material IDs, an optional special material,
 * time, stir and fire settings, and a result ID. The JSON constructor copies every field from a
 * JsonFormulaData one to one. The parameterless constructor keeps the field defaults: empty
 * strings, a null material array, oneMin time and Hard fire. ID, Name, Desc and Result are
 * read-only, while pot, materials, special material, stir and fire can be changed after
 * construction.
 */
using UnityEngine;

namespace Season1
{
    [System.Serializable]
    public class FormulaData
    {
        /// <summary> 配方实例 ID </summary>
        [SerializeField] private string _strID = string.Empty;

        /// <summary> 配方名称 </summary>
        [SerializeField] private string _strName = string.Empty;

        /// <summary> 配方描述 </summary>
        [SerializeField] private string _strDesc = string.Empty;

        /// <summary> 大锅 ID </summary>
        [SerializeField] private int _nPotID;

        /// <summary> 基础材料 ID 列表 </summary>
        [SerializeField] private string[] _szMatID;

        /// <summary> 特殊材料 ID </summary>
        [SerializeField] private string _strSpecMatID = string.Empty;

        /// <summary> 时间类型 </summary>
        [SerializeField] private eTimeType _timeType = eTimeType.oneMin;

        /// <summary> 搅拌方式 </summary>
        [SerializeField] private eStirType _stirType;

        /// <summary> 火力 </summary>
        [SerializeField] private eFireType _fireType = eFireType.Hard;

        /// <summary> 产生的结果 ID </summary>
        [SerializeField] private string _strResult = string.Empty;
        
        public string ID => _strID;
        public string Name => _strName;
        public string Desc => _strDesc;

        public int PotID { get { return _nPotID; } set { _nPotID = value; } }

        /// <summary>
        /// Hands out the stored array itself, so element edits by a caller change this formula.
        /// </summary>
        public string[] Mats { get { return _szMatID; } set { _szMatID = value; } }

        public string SpecMat { get { return _strSpecMatID; } set { _strSpecMatID = value; } }
        public eStirType StirType { get { return _stirType; } set { _stirType = value; } }
        public eFireType FireType { get { return _fireType; } set { _fireType = value; } }
        public string Result => _strResult;

        /// <summary>
        /// The materials array is assigned by reference, so this formula and jsonData share the
        /// same array.
        /// </summary>
        public FormulaData(JsonFormulaData jsonData)
        {
            _strID = jsonData._id;
            _strName = jsonData._name;
            _strDesc = jsonData._desc;
            _nPotID = jsonData._potid;
            _szMatID = jsonData._mats;
            _strSpecMatID = jsonData._spec;
            _timeType = jsonData._time;
            _stirType = jsonData._stir;
            _fireType = jsonData._fire;
            _strResult = jsonData._result;
        }

        /// <summary>
        /// Leaves every field at its declared default, for Unity serialization or for filling
        /// through the setters.
        /// </summary>
        public FormulaData()
        {
        }
    }
}
