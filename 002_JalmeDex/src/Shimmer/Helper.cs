/*
 * Static Unity helpers. It caches every type in the game assembly for attribute scans, formats
 * numbers with K/M/B/T suffixes, and wraps Transform, active-state, scale, position and layer
 * setters, many of them with a warning-logging null check. It also walks, searches and clears
 * child hierarchies. The recursive walkers share a pre-order depth-first traversal that SetLayer
 * relies on. GetAllTransform hands back one static list that each call refills.
 * InitAssembliesTypes must run before anything, such as UIManager's attribute registration, reads
 * AssembliesTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Shimmer
{
    public static class Helper
    {
        /// <summary>
        /// Filled only by InitAssembliesTypes and empty until then, so any scan over it before that
        /// finds nothing.
        /// </summary>
        public static List<Type> AssembliesTypes { get; } = new List<Type>();

        public static void InitAssembliesTypes()
        {
            // Cleared first so that calling the method again does not append a second copy of
            // every type.
            AssembliesTypes.Clear();
            AssembliesTypes.AddRange(typeof(GameNode).Assembly.GetTypes());
        }

        #region UI

        public static bool IsTryPlayEquip = false;

        /// <summary>
        /// Returns false as soon as Ex.isNull reports an entry of Game_SaveLoad.rEquips. Entries
        /// are cast with as, so any non-string entry is checked as null. An empty collection gives
        /// true.
        /// </summary>
        public static bool CalculateEquipAll()
        {
            foreach(object obj in Game_SaveLoad.rEquips)
            {
                if (Ex.isNull(obj as string))
                    return false;
            }
            return true;
        }

        static string[] _suffixesNum = new string[]{" " , "K" , "M" , "B" , "T"};
        #region number
        /// <summary>
        /// Null, empty or unparsable input is returned unchanged; otherwise the parsed float goes
        /// to the numeric overload, so "2500" becomes "2.5K".
        /// </summary>
        public static string ConvertNumberToSuffix(string numberStr)
        {
            if(string.IsNullOrEmpty(numberStr)) return numberStr;
            if(!float.TryParse(numberStr , out var number)) return numberStr;
            return ConvertNumberToSuffix(number);
        }
        
        readonly static string[] _formatStrings = new string[]{"0.0K" , "0.0M" , "0.0B" , "0.0T" , "0"};
        /// <summary>
        /// Shared buffer reused by every call and cleared at the start of each formatting.
        /// </summary>
        readonly static StringBuilder _strBuilder = new StringBuilder();
        /// <summary>
        /// Values strictly between -1000 and 1000 are only rounded, so 999.6 gives "1000" with no
        /// suffix. Larger magnitudes are divided by the largest matching power of 1000 and printed
        /// with one decimal and the letter, which the custom format treats as a literal: 1500 gives
        /// 1.5 and then "1.5K", and -2500000 gives "-2.5M". Anything at or above a trillion stays
        /// in T, so 5e15 prints as "5000.0T".
        /// </summary>
        public static string ConvertNumberToSuffix(float number)
        {
            if(number < 1000 && number > -1000)
                return Mathf.Round(number).ToString();
            _strBuilder.Clear();
            // Works on the magnitude in double; the sign is written back separately before the
            // digits.
            double num = System.Math.Abs(number);
            int suffixIndex = 0;
            if (num >= 1000000000000)
            {
                num /= 1000000000000;
                suffixIndex = 3;
            }
            else if (num >= 1000000000)
            {
                num /= 1000000000;
                suffixIndex = 2;
            }
            else if (num >= 1000000)
            {
                num /= 1000000;
                suffixIndex = 1;
            }
            else if (num >= 1000)
            {
                num /= 1000;
                suffixIndex = 0;
            }
            string formatString = _formatStrings[suffixIndex];
            if (suffixIndex == 0 && num < 1d)
            {
                formatString = "0";
            }
            if (number < 0)
                _strBuilder.Append('-');
            _strBuilder.Append(num.ToString(formatString));
            return _strBuilder.ToString();
        }
        #endregion

        #region Transform

        public static void VirtualSetParent(GameObject child, Transform parent)
        {
        }

        public static void SetParent(GameObject child, Transform parent, bool worldPositionStays = true)
        {
            SetParent(child.transform, parent, worldPositionStays);
        }

        public static void SetParent(Component child, Transform parent, bool worldPositionStays = true)
        {
            SetParent(child.transform, parent, worldPositionStays);
        }

        public static void SetParent(Transform child, Transform parent, bool worldPositionStays = true)
        {
            child.SetParent(parent, worldPositionStays);
        }

        public static void SetActive(this Component comp, bool active, bool forceGameObject = false)
        {
            if (comp == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            SetActive(comp.gameObject, active, forceGameObject);
        }
        
        public static void SetActive(GameObject go, bool active, bool forceGameObject = false)
        {
            if (go == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            // SetActive is only called when the state actually changes, so repeated calls with the
            // same value do nothing.
            if (go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }

        public static void SetScale(Component comp, float scale)
        {
            if (comp == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }

            SetScale(comp.gameObject, scale);
        }
        
        /// <summary>
        /// Uniform scale: 2 becomes localScale (2, 2, 2).
        /// </summary>
        public static void SetScale(GameObject go, float scale)
        {
            if (go == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            go.transform.localScale = Vector3.one * scale;
        }

        public static void SetScale(Component comp, Vector3 scale)
        {
            if (comp == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            comp.transform.localScale = scale;
        }

        public static void SetLocalEulerAngles(GameObject go, Vector3 angle)
        {
            go.transform.localEulerAngles = angle;
        }
        
        public static void SetScale(GameObject go, Vector3 scale)
        {
            go.transform.localScale = scale;
        }
        
        public static void SetLocalPosition(Component comp, Vector3 pos)
        {
            if (comp == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            SetLocalPosition(comp.gameObject, pos);
        }

        public static void SetAnchorPosition(Component comp, UnityEngine.Vector2 anchorPos)
        {
            comp.GetComponent<RectTransform>().anchoredPosition = anchorPos;
        }
        
        public static void SetLocalPosition(GameObject go, Vector3 pos)
        {
            if (go == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            go.transform.localPosition = pos;
        }
        
        public static void SetPosition(GameObject go, Vector3 pos)
        {
            if (go == null)
            {
                Ex.log("传入的组件为空", Color.yellow);
                return;
            }
            
            go.transform.position = pos;
        }

        #endregion

        #region Layer

        /// <summary>
        /// With includeChildren, the GameObject and every descendant get the layer, because
        /// FindChildRecursion includes the root; without it only the GameObject itself changes.
        /// </summary>
        public static void SetLayer(GameObject go, int layer, bool includeChildren = true)
        {
            if (!includeChildren)
            {
                go.layer = layer;
            }
            else
            {
                SetLayerInternal(go.transform, layer);
            }
        }
        
        public static void SetLayer(Component comp, int layer, bool includeChildren = true)
        {
            SetLayer(comp.gameObject, layer, includeChildren);
        }
        
        private static void SetLayerInternal(Transform t, int layer)
        {
            foreach (Transform trans in FindChildRecursion(t))
            {
                trans.gameObject.layer = layer;
            }
        }
        
        #endregion Layer

        #region Utils

        /// <summary>
        /// Returns a pre-order depth-first list that starts with tr itself. When filterFunc returns
        /// true for a transform, that transform is still listed but its children are not visited.
        /// </summary>
        public static List<Transform> FindChildRecursion(Transform tr, Func<Transform, bool> filterFunc = null)
        {
            List<Transform> list = new List<Transform>();
            FindChildRecursionInternal(tr, filterFunc, ref list);
            return list;
        }
        
        /// <summary>
        /// Collects, depth-first from tr inclusive, the first component of type T on each
        /// transform; transforms without one add nothing.
        /// </summary>
        public static List<T> FindComponentRecursion<T>(Transform tr) where T : Component
        {
            List<T> list = new List<T>();
            FindChildComponentRecursionInternal<T>(tr, ref list);
            return list;
        }
        
        /// <summary>
        /// Returns the existing component of type T and adds one only when none exists, so repeated
        /// calls never stack duplicates.
        /// </summary>
        public static T TryAddComponent<T>(GameObject go) where T : Component
        {
            var t = go.GetComponent<T>();
            if (t == null)
            {
                t = go.AddComponent<T>();
            }
            
            return t;
        }
        
        /// <summary>
        /// Unity defers Destroy, so the component can still be found by GetComponent until the end
        /// of the current frame.
        /// </summary>
        public static void TryRemoveComponent<T>(GameObject go) where T : Component
        {
            var t = go.GetComponent<T>();
            if (t != null)
            {
                GameObject.Destroy(t);
            }
        }
        
        static void FindChildRecursionInternal(Transform tr, Func<Transform, bool> filterFunc, ref List<Transform> list)
        {
            list.Add(tr);

            // The filtered transform is already in the list; returning here only prunes its
            // subtree.
            if (filterFunc != null && filterFunc(tr)) return;

            for (var i = 0; i < tr.childCount; i++)
            {
                var child = tr.GetChild(i);
                FindChildRecursionInternal(child, filterFunc, ref list);
            }
        }

        static void FindChildComponentRecursionInternal<T>(Transform tr, ref List<T> list) where T : Component
        {
            var comp = tr.GetComponent<T>();
            if (comp != null) list.Add(comp);

            for (var i = 0; i < tr.childCount; ++i)
            {
                var child = tr.GetChild(i);
                FindChildComponentRecursionInternal<T>(child, ref list);
            }
        }
        
        /// <summary>
        /// Returns the summoner instead of the role only when the role is a portal summoned by the
        /// current level's player; any other role, summoned or not, is returned as is.
        /// </summary>
        public static Game_Role GetCaster(Game_Role role)
        {
            if (role.rwSummoner != null && role.rwSummoner == Game_Level.rwInst.rPlayer && role.rMisc._roleType == eRoleType.portal)
                return role.rwSummoner;
            return role;
        }

        /// <summary>
        /// Exact component-wise float comparison with no tolerance.
        /// </summary>
        public static bool ColorEquals(Color c1, Color c2)
        {
            if (c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a)
                return true;
            else
                return false;
        }

        public static bool Vector4Equals(Vector4 v1, Vector4 v2)
        {
            if (v1.x == v2.x && v1.y == v2.y && v1.z == v2.z && v1.w == v2.w)
                return true;
            else
                return false;
        }
        
        public static void DestroyAllChildren(GameObject go)
        {
            if(go == null)
                return;
            var node = go.transform;
            // Loops from the last child down; Destroy is deferred, so the children stay in place
            // while the loop runs.
            for (var i = node.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(node.GetChild(i).gameObject);
            }
        }
        
        public static void DestroyAllChildrenDestroyImmediate(GameObject go)
        {
            if(go == null)
                return;
            var node = go.transform;
            // DestroyImmediate removes each child at once, so counting down keeps the remaining
            // indices valid; counting up would skip every other child.
            for (var i = node.childCount - 1; i >= 0; i--)
            {
                GameObject.DestroyImmediate(node.GetChild(i).gameObject);
            }
        }
        
        /// <summary>
        /// Depth-first search of the descendants, not parent itself, returning the first one whose
        /// lowercased name equals childName, or null if none does. childName itself is not
        /// lowercased, so it must be given in lower case: "Button" never matches.
        /// </summary>
        public static Transform FindChildRecursively(Transform parent, string childName)
        {
            foreach (Transform child in parent)
            {
                if (child.name.ToLower() == childName)
                    return child;

                Transform found = FindChildRecursively(child, childName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Returns the shared _lsChilds list, excluding parent, in pre-order. The next call clears
        /// and refills that same list, so a caller that keeps the result must copy it.
        /// </summary>
        public static List<Transform> GetAllTransform(Transform parent)
        {
            _lsChilds.Clear();
            GetAllChildTransform(parent);
            return _lsChilds;
        }

        private static void GetAllChildTransform(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                _lsChilds.Add(parent.GetChild(i));
                if (parent.GetChild(i).childCount > 0)
                {
                    GetAllChildTransform(parent.GetChild(i));
                }
            }
        }

        /// <summary>
        /// Static buffer owned by GetAllTransform and GetAllChildTransform.
        /// </summary>
        static List<Transform> _lsChilds = new List<Transform>();
        
        #endregion Utils

        /// <summary>
        /// Removes only the last element that is the same reference as remove, since the class
        /// constraint makes == a reference test. It reports whether anything was removed; earlier
        /// duplicates stay.
        /// </summary>
        public static bool ListRemove<T>(List<T> ls, T remove) where T : class
        {
            for (int i = ls.Count - 1; i >= 0; i--)
            {
                if (ls[i] == remove)
                {
                    ls.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
