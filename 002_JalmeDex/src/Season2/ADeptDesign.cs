/*
 * Holds the tunable data for each dept kind as a ScriptableObject asset, plus DeptDataDomain, a
 * serializable mirror of that data. WriteDeptData copies a DeptDataDomain into the asset and
 * ReadDeptData copies the asset back out; subclasses extend both through base calls. At run time
 * CalExpLv adds up CalMemberValue over a DeptEntity's members and maps the total onto the
 * lvRequirePValues thresholds to get a fractional level. GetValueByLv, GetEffectDes and the
 * description helpers turn lvValues and requireProperties into numbers and text. Subclasses change
 * IsSingle, IsPercentEffect and GetDeptInfoCanvas.
 */
using System.Collections.Generic;
using System.Text;
using CommonCode;
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// Plain data carrier filled by ReadDeptData and consumed by WriteDeptData; name is only
    /// written out, never read back into an asset.
    /// </summary>
    [System.Serializable]
    public class DeptDataDomain
    {
        public string name;
        public List<CavalierPropertyTypeWeight> requireProperties = new List<CavalierPropertyTypeWeight>();
        public int newCost;
        public int interval;
        /// <summary>
        /// 单位 时
        /// </summary>
        public float maxOffLineTimeH; 
        /// <summary>
        /// Six slots by default, one more than the five default thresholds, which matches
        /// CalExpLv's level range of 0 to 5.
        /// </summary>
        public float[] lvValues = new float[6];
        /// <summary>
        /// CalExpLv assumes these are ascending, because it searches from the top for the highest
        /// one reached and divides by the gap to the next.
        /// </summary>
        public float[] lvRequirePValues = new float[]{10,30,60,120,180};
        public List<List<string>> skillLvs = new List<List<string>>();//从安魂曲改成技能列表中选组装
    }
    public abstract class ADeptDesign : ScriptableObject
    {
        /// <summary>
        /// Properties and weights used to score a member in CalMemberValue; exactly two entries
        /// switch that method to its balanced formula.
        /// </summary>
        public List<CavalierPropertyTypeWeight> requireProperties = new List<CavalierPropertyTypeWeight>();
        public Sprite icon;
        public Sprite iconBg;
        public DeptColorType colorType;
        public HighLightColorSet cavalierSelectColor = new HighLightColorSet();
        public HighLightColorSet cavalierDefaultColor = new HighLightColorSet();
        public int newCost = 1;

        public float[] lvValues = new float[6];

        public virtual int lvLength
        {
            get
            {
                return lvValues.Length;
            }
        }

        public float[] lvRequirePValues = new float[]{10,30,60,120,180};

        public Color GetPanelTopBgColor()
        {
            // Colours come from the shared Season2Config by colorType, so every dept with the same
            // colour type shows the same colours.
            return SingletonConfig<Season2Config>.instance.deptColorSet.GetColor(colorType).infoPanelTopBgColor;
        }

        public Color GetCreateDeptOutLineColor()
        {
            return SingletonConfig<Season2Config>.instance.deptColorSet.GetColor(colorType)
                .createDeptOutLineColor;
        }

        /// <summary>
        /// 学习院数据的写入和读取，这里一定不要改名
        /// 理论上所有的学院文件都应该是只读生成，因为，文件的修改会导致存档数据导出失效，
        /// 有加了新要读取内容的时候在ADeptDesign 家族中重载，但需要通知玩家要排查确认存档在传过来，避免因无该文件而报错
        /// </summary>
        /// <param name="data"></param>
        public virtual void WriteDeptData(DeptDataDomain data)
        {
            // Clearing first makes repeated writes replace the properties instead of appending to
            // them.
            requireProperties.Clear();
            requireProperties.AddRange(data.requireProperties);
            // Copying through a new list gives the asset its own array, so later edits to the
            // asset or to data don't affect each other.
            var lvValueList = new List<float>();
            lvValueList.AddRange(data.lvValues);
            lvValues = lvValueList.ToArray();
            newCost = data.newCost;
            var requirePValueList = new List<float>();
            requirePValueList.AddRange(data.lvRequirePValues);
            lvRequirePValues = requirePValueList.ToArray();
        }

        public virtual void ReadDeptData(DeptDataDomain data)
        {
            // name comes from the asset itself, and WriteDeptData does not read it back.
            data.name = name;
            data.requireProperties.Clear();
            data.requireProperties.AddRange(requireProperties);
            var lvValueList = new List<float>();
            lvValueList.AddRange(lvValues);
            data.lvValues = lvValueList.ToArray();
            data.newCost = newCost;
            var requirePValueList = new List<float>();
            requirePValueList.AddRange(lvRequirePValues);
            data.lvRequirePValues = requirePValueList.ToArray();
        }

        public virtual bool IsSingle
        {
            get { return false; }
        }

        /// <summary>
        /// lv must be a valid index into lvValues; with the default six entries that is 0 to 5.
        /// </summary>
        public virtual float GetValueByLv(int lv)
        {
            return lvValues[lv];
        }

        /// <summary>
        /// Shorthand overload that drops the progress numbers and returns only the fractional
        /// level.
        /// </summary>
        public virtual float CalExpLv(DeptEntity deptEntity)
        {
            float lv;
            int nowValue;
            int maxValue;
            CalExpLv(deptEntity, out lv, out nowValue, out maxValue);
            return lv;
        }

        /// <summary>
        /// Points needed for level lv. Any lv past the last threshold clamps to it, so with the
        /// defaults both 4 and 7 give 180.
        /// </summary>
        public virtual int GetLvUpValue(int lv)
        {
            if (lv >= lvRequirePValues.Length)
            {
                return Mathf.RoundToInt(lvRequirePValues[lvRequirePValues.Length-1]);    
            }
            return Mathf.RoundToInt(lvRequirePValues[lv]);
        }

        /// <summary>
        /// Scores one member from requireProperties; an empty list gives 0.
        /// </summary>
        public float CalMemberValue(CavalierEntity member)
        {
            float value = 0;
            // With exactly two properties, each value counts only as far as its partner supports
            // at the weight ratio. Weights 1 and 2 with values 10 and 30: minP1 = min(10, 30*1/2)
            // = 10, minP2 = min(30, 10*2/1) = 20, total 30.
            if (requireProperties.Count == 2)
            {
                var p1 = requireProperties[0];
                var p2 = requireProperties[1];
                int value1 = member.property.GetValue(p1.property);
                int value2 = member.property.GetValue(p2.property);
                var minP1 = Mathf.Min(value1, value2 * p1.weight / p2.weight);
                var minP2 = Mathf.Min(value2, value1 * p2.weight / p1.weight);
                value = (minP1 + minP2);
            }
            else
            {
                // Any other number of properties gives a plain weighted sum of the member's
                // values.
                foreach (var p in requireProperties)
                {
                    value += member.property.GetValue(p.property) * p.weight;
                }    
            }
            
            return value;
        }

        /// <summary>
        /// The integer part of lv is the highest threshold reached and the fraction is the progress
        /// toward the next one. nowValue is the rounded team total and maxValue is the last
        /// threshold.
        /// </summary>
        public virtual void CalExpLv(DeptEntity deptEntity, out float lv, out int nowValue, out int maxValue)
        {
            float value = 0;
            foreach (var member in deptEntity.members)
            {
                value += CalMemberValue(member);
            }

            var i = lvRequirePValues.Length - 1;
            nowValue = Mathf.RoundToInt(value);
            maxValue = Mathf.RoundToInt(lvRequirePValues[i]);
            lv = 0;
            // Reaching the last threshold caps the level at the threshold count, which is 5 with
            // the defaults.
            if (value >= lvRequirePValues[i])
            {
                lv = lvRequirePValues.Length;
                return;
            }

            bool isFind = false;
            // Searches down from the second-to-last threshold for the highest one reached. With
            // the defaults and a total of 45: 60 is not reached but 30 is, so v = (45-30)/(60-30)
            // = 0.5 and lv = 2.5.
            for (int j = i - 1; j >= 0; j--)
            {
                var targetMin = Mathf.RoundToInt(lvRequirePValues[j]);
                if (targetMin <= nowValue)
                {
                    //目标等级要求在现在之下
                    //获取差值，下一级-上一级
                    float dValue = Mathf.RoundToInt(lvRequirePValues[j + 1]);
                    //当前相对进度
                    float v = (nowValue - targetMin)/(dValue-targetMin);
                    lv = j + 1 + v;
                    isFind = true;
                    return;
                }
            }

            if (!isFind)
            {
                // Below the first threshold the level is the share of it already reached: a total
                // of 5 against 10 gives 0.5.
                lv = value / Mathf.RoundToInt(lvRequirePValues[0]);
                return;
            }
        }

        public AUITreeDept GetCustomUITreeDeptPre()
        {
            return uiDeptPre;
        }

        public string GetAlias()
        {
            // The key is built from the asset name, so renaming the asset changes the key passed
            // to local().
            return ("s2_dept_"+name).local();
        }

        public string GetDescription()
        {
            return ("s2_dept_"+name+"_des").local();
        }

        public AUITreeDept uiDeptPre;

        public virtual bool IsPercentEffect
        {
            get { return false; }
        }

        /// <summary>
        /// Replaces the ${value} placeholder with lvValues[lv] and adds a percent sign when
        /// IsPercentEffect is true, so a value of 15 becomes 15%.
        /// </summary>
        public virtual string GetEffectDes(int lv)
        {
            var effDes = ("s2_dept_"+name+"_effectDes").local();
            if (IsPercentEffect)
            {
                effDes = effDes.Replace("${value}", lvValues[lv].ToString()+"%");
            }
            else
            {
                effDes = effDes.Replace("${value}", lvValues[lv].ToString());
            }    
            return effDes;
        }
        
        /// <summary>
        /// Works like GetEffectDes, but the inserted value, including any percent sign, first goes
        /// through rich(c).
        /// </summary>
        public virtual string GetEffectDesNew(int lv, Color c)
        {
            var effDes = ("s2_dept_"+name+"_effectDes").local();
            if (IsPercentEffect)
            {
                effDes = effDes.Replace("${value}", (lvValues[lv].ToString()+"%").rich(c));
            }
            else
            {
                effDes = effDes.Replace("${value}", (lvValues[lv].ToString()).rich(c));
            }    
            return effDes;
        }

        /// <summary>
        /// Joins each property's local() key text directly followed by its weight, with commas
        /// between entries; an empty list gives an empty string.
        /// </summary>
        public string GetRequiredPropertiesDes()
        {
            var sb = new StringBuilder();
            if (requireProperties.Count > 0)
            {
                var p1 = requireProperties[0];
                sb.Append(CavalierPropertyTypeUtil.GetLocalKey(p1.property).local());
                sb.Append(p1.weight);
            }
            for (int i = 1; i < requireProperties.Count; i++)
            {
                var p = requireProperties[i];
                sb.Append(",");
                sb.Append(CavalierPropertyTypeUtil.GetLocalKey(p.property).local());
                sb.Append(p.weight);
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Variant that puts a colon between name and weight, separates entries with tabs and
        /// passes each weight through rich(c).
        /// </summary>
        public string GetRequiredPropertiesDesNew(Color c)
        {
            var sb = new StringBuilder();
            if (requireProperties.Count > 0)
            {
                var p1 = requireProperties[0];
                sb.Append(CavalierPropertyTypeUtil.GetLocalKey(p1.property).local()+":");
                sb.Append(p1.weight.ToString().rich(c));
            }
            for (int i = 1; i < requireProperties.Count; i++)
            {
                var p = requireProperties[i];
                sb.Append("\t");
                sb.Append(CavalierPropertyTypeUtil.GetLocalKey(p.property).local()+":");
                sb.Append(p.weight.ToString().rich(c));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The default info panel is the shared CommonDeptInfoCanvas instance; many subclasses
        /// return their own canvas type instead.
        /// </summary>
        public virtual IDeptInfoCanvas GetDeptInfoCanvas()
        {
            var c = AComCanvas<CommonDeptInfoCanvas>.instance;
            return c;
        }
    }
}
