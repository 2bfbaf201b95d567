/*
 * Creates and caches one name label per map point, keyed by global position index. Show picks a
 * label style from the point's discovery, occupation and event state. If the cached label already
 * has that style it is reused; otherwise it is replaced by a fresh copy of the matching template
 * placed at the node's anchor for that style. Ground labels are coloured by area and floating
 * labels by point type. The static instance is found lazily and is cleared on disable or destroy.
 */
using CommonCode;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class PointWorldNameManager : MonoBehaviour
    {
        /// <summary>
        /// The getter searches the scene when this is null, and OnDisable clears it so a disabled
        /// manager is not handed out.
        /// </summary>
        private static PointWorldNameManager _instance= null;
        public static PointWorldNameManager instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = FindObjectOfType<PointWorldNameManager>();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Indexed by point type in GetColor: 0 for village and start, 1 for tower, 2 for fort, 3
        /// for any other type.
        /// </summary>
        public Color[] floatColors = new Color[4];
        /// <summary>
        /// Indexed by area index for ground labels, so it needs an entry for every area shown.
        /// </summary>
        public Color[] groundColors = new Color[3];
        public  PointNameShow nameAndTyp;
        public PointNameShow onlyName;
        public PointNameShow groundName;
        /// <summary>
        /// Live labels keyed by global position index; Clear destroys the labels and empties the
        /// map.
        /// </summary>
        private Dictionary<int, PointNameShow> _pointNames = new Dictionary<int, PointNameShow>();
        public bool debugAngle = false;

        private void Start()
        {
            // The three fields are inactive templates; Show clones each one under its template's
            // parent.
            nameAndTyp.gameObject.SetActive(false);
            onlyName.gameObject.SetActive(false);
            groundName.gameObject.SetActive(false);
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public static void DestroyIfNotNull()
        {
            if(_instance != null)
            {
                // Destroys the whole manager GameObject and drops the reference, so the next
                // access to instance searches the scene again.
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        private void OnDisable()
        {
            if(_instance == this)
            {
                _instance = null;
            }
        }
        /// <summary>
        /// 清除所有名字显示
        /// </summary>
        public void Clear()
        {
            foreach(var pair in _pointNames)
            {
                Destroy(pair.Value.gameObject);
            }
            _pointNames.Clear();

        }

        /// <summary>
        /// 显示节点的名字
        /// </summary>
        /// <param name="node"></param>
        public PointNameShow Show(AMapNode node)
        {
            int gpIndex = node.gpIndex;
            var posData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            PointNameShowType type;
            // Style rules: a nearFound point gets OnlyName. An occupied point with an event not
            // yet triggered gets NameAndType, and any other occupied point gets NameGround. An
            // unoccupied point gets NameAndType.
            if (posData.nearFound)
            {
                type = PointNameShowType.OnlyName;
            }
            else
            {
                if(posData.status == MapPointStatus.Occupied)
                {
                    if(posData.eventIndex >= 0 && !Season4Data.Data.self.HasTriggerEventPoint(gpIndex))
                    {
                        type = PointNameShowType.NameAndType;
                    }
                    else
                    {
                        type = PointNameShowType.NameGround;
                    }
                }
                else
                {
                    type = PointNameShowType.NameAndType;
                }
            }
            if (_pointNames.TryGetValue(gpIndex, out PointNameShow ps))
            {
                // A reused label is returned without calling Show again, so its text and colour
                // stay as last set.
                if(ps.type == type)
                {
                    return ps;
                }
                // When the style has changed, the old label is destroyed and removed before its
                // replacement is created.
                Destroy(ps.gameObject);
                _pointNames.Remove(gpIndex);
            }

            PointNameShow item = null;
            if (type == PointNameShowType.OnlyName)
            {
                item = Instantiate(onlyName, onlyName.transform.parent);
                item.transform.position = node.onlyNamePos.position;
                // Floating labels take the configured uiAngle, while the ground label keeps its
                // template's rotation.
                item.transform.localEulerAngles = SingletonConfig<Season4Config>.instance.uiAngle;
                item.Show(node, GetColor(node, type));
                _pointNames[gpIndex] = item;
            }
            else if(type == PointNameShowType.NameAndType)
            {
                item = Instantiate(nameAndTyp, nameAndTyp.transform.parent);
                item.transform.position = node.foundNamePos.position;
                item.transform.localEulerAngles = SingletonConfig<Season4Config>.instance.uiAngle;
                item.Show(node, GetColor(node, type));
                _pointNames[gpIndex] = item; 
            }
            else
            {
                item = Instantiate(groundName, groundName.transform.parent);
                item.transform.position = node.OcNamePos.position;
                item.Show(node, GetColor(node, type));
                _pointNames[gpIndex] = item;
            }
            return item;
        }

        /// <summary>
        /// 获取颜色
        /// </summary>
        /// <param name="node"></param>
        /// <param name="showType"></param>
        /// <returns></returns>
        private Color GetColor(AMapNode node,PointNameShowType showType)
        {
            if(showType == PointNameShowType.NameGround)
            {
                // Ground labels use the area colour and skip the point lookup.
                int areaIndex = node.areaIndex;
                return groundColors[areaIndex];
            }

            int gpIndex = node.gpIndex;
            var posData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            MapPointType type = posData.type;
            switch (type)
            {
                case MapPointType.Village:
                case MapPointType.Start:
                    return floatColors[0];
                case MapPointType.Tower:
                    return floatColors[1];
                case MapPointType.Fort:
                    return floatColors[2];
                default:
                    return floatColors[3];
            }
        }
    }
}
