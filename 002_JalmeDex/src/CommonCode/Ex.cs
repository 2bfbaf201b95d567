/*
 * Collects general-purpose extension methods for a Unity game: vector rotation and four-way
 * snapping, a ray–triangle test, number, color and rich-text formatting, bounds-checked reads from
 * arrays, lists and dictionaries, enum ordinal maps, reflection-based field and property access,
 * and UI component lookups. The timed helpers are coroutines that a MonoBehaviour, Glb.startCo, a
 * DOTween tween or the Ex_Tween singleton runs. The ones that ignore time scale mostly count down
 * with Time.unscaledDeltaTime each frame. Static tables carry state from one call to the next. A
 * running shake and its starting position are keyed by transform instance id. Lock and timing
 * marks share one name-to-timestamp dictionary, enum value/ordinal maps are cached per type, and
 * split word lists are cached by source string. Reads that can miss return a default value rather
 * than throwing, except where a method's own comment says otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CommonCode {
    /// <summary>
    /// All members are static extension methods. The static dictionaries and hashtables declared
    /// among them live for the whole process and are shared by every caller.
    /// </summary>
    public static class Ex {    // 自建函数命名 采用下划线名法 debug_displayAll() 直接方便找到 避免与现有同名函数冲突
        #region basic : 调试|日志
        private static bool _baseLog = true;
        public static void log(this object msg, Color color = default(Color), string preMsg = "") {
        }
        public static void logError(this object msg, Color color = default(Color), string preMsg = "") {
        }
        #endregion
        #region Vector3 Stuff
        /// <summary>
        /// Rotates counter-clockwise by a degrees using the standard 2D rotation matrix, computed
        /// in double and cast back to float. For example, (1,0) rotated by 90 gives approximately
        /// (0,1).
        /// </summary>
        public static Vector2 rotate(this Vector2 v, float a) {
            a *= Mathf.Deg2Rad;

            double cosVal = System.Math.Cos(a);
            double sinVal = System.Math.Sin(a);
            double valX = v.x * cosVal - v.y * sinVal;
            double valY = v.x * sinVal + v.y * cosVal;

            return new Vector2((float)valX, (float)valY);
        }
        /// <summary>
        /// Applies the same matrix as rotate to x and y and carries z through unchanged, so the
        /// vector turns about the Z axis.
        /// </summary>
        public static Vector3 rotateZ(this Vector3 v, float a) {
            a *= Mathf.Deg2Rad;

            double cosVal = System.Math.Cos(a);
            double sinVal = System.Math.Sin(a);
            double valX = v.x * cosVal - v.y * sinVal;
            double valY = v.x * sinVal + v.y * cosVal;

            return new Vector3((float)valX, (float)valY, v.z);
        }
        /// <summary>
        /// Applies the same matrix form to the x/z pair, with x' = x·cos − z·sin and z' = x·sin +
        /// z·cos, and keeps y. With this form (1,0,0) at 90 degrees becomes about (0,0,1).
        /// </summary>
        public static Vector3 rotateY(this Vector3 v, float a) {
            a *= Mathf.Deg2Rad;

            double cosVal = System.Math.Cos(a);
            double sinVal = System.Math.Sin(a);
            double valX = v.x * cosVal - v.z * sinVal;
            double valZ = v.x * sinVal + v.z * cosVal;

            return new Vector3((float)valX, v.y, (float)valZ);
        }
        /// <summary>
        /// Turns the z/y pair with z' = z·cos − y·sin and y' = z·sin + y·cos, and keeps x. With
        /// this form (0,0,1) at 90 degrees becomes about (0,1,0).
        /// </summary>
        public static Vector3 rotateX(this Vector3 v, float a) {
            a *= Mathf.Deg2Rad;

            double cosVal = System.Math.Cos(a);
            double sinVal = System.Math.Sin(a);
            double valZ = v.z * cosVal - v.y * sinVal;
            double valY = v.z * sinVal + v.y * cosVal;

            return new Vector3(v.x, (float)valY, (float)valZ);
        }
        /// <summary>
        /// Negates each component whose flag is true. mirror(true,false,false) on (1,2,3) gives
        /// (-1,2,3).
        /// </summary>
        public static Vector3 mirror(this Vector3 v, bool bX, bool bY, bool bZ) {
            return new Vector3(
                bX ? -v.x : v.x,
                bY ? -v.y : v.y,
                bZ ? -v.z : v.z
            );
        }
        /// <summary>
        /// Snaps a direction to one of four horizontal axes by its angle from +X. Under 45 degrees
        /// gives right, over 135 gives left, and anything from 45 to 135 inclusive is decided by
        /// the sign of z.
        /// </summary>
        public static Vector3 toDir4(this Vector3 dir) {
            // Vector3 is a struct, so clearing y changes only this local copy. The angle is then
            // measured in the ground plane alone. For example, (1,5,2) is treated as (1,0,2),
            // which is about 63 degrees from +X and has z > 0, so it gives forward.
            dir.y = 0;
            float angleX = Vector3.Angle(dir, Vector3.right);
            if (angleX < 45) {
                return Vector3.right;
            }
            else if (angleX > 135) {
                return Vector3.left;
            }
            else if (dir.z > 0) {
                return Vector3.forward;
            }
            return Vector3.back;
        }
        /// <summary>
        /// Promotes to 3D with z set to 0.
        /// </summary>
        public static Vector3 to3d(this Vector2 vec) {
            return new Vector3(vec.x, vec.y);
        }
        #endregion
        #region 避免被读取内存
        /// <summary>
        /// Builds a new array of the same length, converting each int through DInt's explicit
        /// conversion. The source array is not modified, and a null source throws on Length.
        /// </summary>
        public static DInt[] toDint(this int[] orig) {
            var temp = new DInt[orig.Length];
            for (int a = 0, c = orig.Length; a < c; a++) {
                temp[a] = (DInt)orig[a];
            }
            return temp;
        }
        /// <summary>
        /// Copies into the anti-cheat ObscuredInt type element by element, so the values are held
        /// in that type's encoded form rather than as plain ints.
        /// </summary>
        public static ObscuredInt[] toObscuredInt(this int[] orig) {
            var temp = new ObscuredInt[orig.Length];
            for (int a = 0, c = orig.Length; a < c; a++) {
                temp[a] = (ObscuredInt)orig[a];
            }
            return temp;
        }
        /// <summary>
        /// Same element-wise copy as toObscuredInt, for floats into ObscuredFloat.
        /// </summary>
        public static ObscuredFloat[] toObscuredFloat(this float[] orig) {
            var temp = new ObscuredFloat[orig.Length];
            for (int a = 0, c = orig.Length; a < c; a++) {
                temp[a] = (ObscuredFloat)orig[a];
            }
            return temp;
        }
        #endregion        
        #region RayCast  
        /// <summary>
        /// Möller–Trumbore ray/triangle intersection. It returns true when the ray from castPos
        /// along dir crosses triangle p1,p2,p3 at a positive distance, and it accepts both triangle
        /// faces because a negative det is allowed. Example: p1 (0,0,0), p2 (1,0,0), p3 (0,1,0),
        /// castPos (0.25,0.25,-1), dir (0,0,1). This gives det = -1, u = 0.25, v = 0.25 and t = 1,
        /// so hit becomes (0.25,0.25,0) and the method returns true.
        /// </summary>
        public static bool rayCast(this Vector3 castPos, Vector3 dir, Vector3 p1, Vector3 p2, Vector3 p3, ref Vector3 hit) {
            Vector3 edge1 = p2 - p1;
            Vector3 edge2 = p3 - p1;
            Vector3 pvec = Vector3.Cross(dir, edge2);
            float det = Vector3.Dot(edge1, pvec);
            // A det near zero means dir lies in the triangle's plane, so there is no single
            // crossing point. Dividing by det below would also blow up.
            if (det > -Mathf.Epsilon && det < Mathf.Epsilon)    // parallel
            {
                return false;
            }
            float rcDet = 1.0f / det;
            Vector3 tvec = castPos - p1;
            float u = Vector3.Dot(tvec, pvec) * rcDet;
            // u is the barycentric weight along edge1. Outside 0 to 1, the crossing is beyond the
            // p1–p2 side of the triangle.
            if (u < 0.0 || u > 1.0) {
                return false;
            }

            Vector3 qvec = Vector3.Cross(tvec, edge1);
            float v = Vector3.Dot(dir, qvec) * rcDet;
            // v is the weight along edge2. u + v above 1 puts the point past the p2–p3 edge.
            if (v < 0.0 || (u + v) > 1.0) {
                return false;
            }

            // hit is written before the distance check. When the triangle lies behind castPos, hit
            // still holds the plane point even though the method returns false.
            hit = p1 + u * edge1 + v * edge2;
            float t = Vector3.Dot(edge2, qvec) * rcDet;
            // t is the distance along dir in units of dir's length. Only hits strictly in front of
            // the origin count.
            if (t > Mathf.Epsilon) {
                return true;
            }
            return false;
        }
        #endregion
        #region 色值处理
        /// <summary>
        /// Each overload widens the value and forwards, so all formatting is done by the long
        /// version.
        /// </summary>
        public static string toKMBStr(this ObscuredInt val) {
            return toKMBStr((int)val);
        }
        public static string toKMBStr(this int val) {
            return toKMBStr((long)val);
        }
        /// <summary>
        /// Abbreviates with one decimal: above 999,999,999 to B, above 999,999 to M, above 999 to
        /// K. Otherwise it prints the plain number. Negative values never pass these checks, so
        /// they always print in full.
        /// </summary>
        public static string toKMBStr(this long val) {
            if (val > 999999999) {
                long tV = val / 1000000000;
                // The billions part is split into whole and fractional pieces in double, and "0.0"
                // then rounds. For example, 2,500,000,000 gives tV = 2 and v = 0.5, which prints
                // "2.5B".
                double v = val % 1000000000 / 1000000000d;
                v += tV;
                return v.ToString("0.0") + "B";
            }
            else if (val > 999999) {
                // Floors to tenths rather than rounding. For example, 1,234,567 × 0.00001 = 12.35,
                // which floors to 12, × 0.1 = 1.2, so it prints "1.2M". The K branch below does
                // the same, so 1,599 gives "1.5K".
                return string.Format("{0:N1}M", Mathf.FloorToInt(val * 0.00001f) * 0.1f);
            }
            else if (val > 999) {
                return string.Format("{0:N1}K", Mathf.FloorToInt(val * 0.01f) * 0.1f);
            }
            return val.ToString();

        }
        /// <summary>
        /// Produces lowercase RRGGBBAA hex by truncating each channel × 255. For example, Color(1,
        /// 0.5, 0, 1) gives 255, 127, 0, 255, which is "ff7f00ff". This is the form the rich
        /// overloads put after '#'.
        /// </summary>
        public static string codeStr(this Color color) {
            int colorR = (int)(color.r * 255);
            int colorG = (int)(color.g * 255);
            int colorB = (int)(color.b * 255);
            int colorA = (int)(color.a * 255);
            return string.Format("{0}{1}{2}{3}",
                colorR.ToString("x2"),
                colorG.ToString("x2"),
                colorB.ToString("x2"),
                colorA.ToString("x2")
            );
        }
        /// <summary>
        /// Returns the color written by ColorUtility.TryParseHtmlString. The parse result is not
        /// checked here.
        /// </summary>
        public static Color strColor(this string str) {
            var c = Color.white;
            ColorUtility.TryParseHtmlString(str, out c);
            return c;
        }
        /// <summary>
        /// Unlike codeStr, this yields only the RGB part with no alpha, as produced by
        /// ColorUtility.ToHtmlStringRGB.
        /// </summary>
        public static string colorToStr(this Color color) {
            return ColorUtility.ToHtmlStringRGB(color);
        }
        /// <summary>
        /// Wraps the string in a Unity rich-text size tag, for example "Hit".rich(20) gives
        /// "&lt;size=20&gt;Hit&lt;/size&gt;".
        /// </summary>
        public static string rich(this string str, int size) {
            return string.Format("<size={0}>{1}</size>", size, str);
        }
        /// <summary>
        /// A size below 1 omits the size tag. For example, "Hit".rich(Color.red, 20) gives
        /// "&lt;size=20&gt;&lt;color=#ff0000ff&gt;Hit&lt;/color&gt;&lt;/size&gt;".
        /// </summary>
        public static string rich(this string str, Color color, int size = 0) {
            if (size < 1) {
                return string.Format("<color=#{0}>{1}</color>", color.codeStr(), str);
            }

            return string.Format("<size={0}><color=#{1}>{2}</color></size>", size, color.codeStr(), str);
        }
        /// <summary>
        /// colorStr is inserted right after '#', so it must be hex digits without a leading '#'.
        /// </summary>
        public static string rich(this string str, string colorStr, int size = 0) {
            if (size < 1) {
                return string.Format("<color=#{0}>{1}</color>", colorStr, str);
            }

            return string.Format("<size={0}><color=#{1}>{2}</color></size>", size, colorStr, str);
        }
        #endregion
        #region 对齐补位比特计算
        /// <summary>
        /// Treats every char above 127 as two display columns and shrinks the pad width by that
        /// count, so mixed-width text lines up. For example, "ab中" padded to 6 gives dCount 1, so
        /// PadLeft(5) adds two spaces, and the result shows 6 columns.
        /// </summary>
        public static string PadLeftEx(this string str, int totalByteCount, char c = ' ') {
            int dCount = 0;
            for (int i = 0; i < str.Length; i++) {
                if (str[i] > 127) {
                    dCount++;
                }
            }
            // If the wide-char count pushes totalByteCount − dCount below zero, String.PadLeft
            // throws ArgumentOutOfRangeException. A result already at or above the width is
            // returned unchanged.
            return str.PadLeft(totalByteCount - dCount, c);
        }
        /// <summary>
        /// Same column counting as PadLeftEx, with padding added on the right.
        /// </summary>
        public static string PadRightEx(this string str, int totalByteCount, char c = ' ') {
            int dCount = 0;
            for (int i = 0; i < str.Length; i++) {
                if (str[i] > 127) {
                    dCount++;
                }
            }
            return str.PadRight(totalByteCount - dCount, c);
        }
        #endregion
        #region 字符串格式化处理 
        /// <summary>
        /// Spreads up to nine array elements into string.Format as separate arguments. Each element
        /// is boxed to object, so "{0}-{1}" with new[]{1,2} gives "1-2".
        /// </summary>
        public static string formatWithArray<T>(this string str, T[] data) {
            switch (data.Length) {
                case 1:
                    return string.Format(str, data[0]);
                case 2:
                    return string.Format(str, data[0], data[1]);
                case 3:
                    return string.Format(str, data[0], data[1], data[2]);
                case 4:
                    return string.Format(str, data[0], data[1], data[2], data[3]);
                case 5:
                    return string.Format(str, data[0], data[1], data[2], data[3], data[4]);
                case 6:
                    return string.Format(str, data[0], data[1], data[2], data[3], data[4],
                        data[5]);
                case 7:
                    return string.Format(str, data[0], data[1], data[2], data[3], data[4],
                        data[5], data[6]);
                case 8:
                    return string.Format(str, data[0], data[1], data[2], data[3], data[4],
                        data[5], data[6], data[7]);
                case 9:
                    return string.Format(str, data[0], data[1], data[2], data[3], data[4],
                        data[5], data[6], data[7], data[8]);
                // An empty array, or one with ten or more elements, formats str with the single
                // argument "error" instead of the data. A null array throws on Length.
                default:
                    return string.Format(str, "error");
            }
        }
        #endregion
        #region 延时调用封装
        #region 自定义条件延时调用
        /// <summary>
        /// Polls condition once per frame and calls func on the first frame it returns true. The
        /// condition is tested before the first yield, so a condition that already holds reaches
        /// func on the first step.
        /// </summary>
        private static System.Collections.IEnumerator delayCallWhile<T>(T val, Func<T, bool> condition, Action func) {
            while (!condition(val)) {
                yield return null;
            }
            func();
        }
        /// <summary>
        /// val is captured once at call time. For a struct, the condition keeps seeing that frozen
        /// copy, and only reference types reflect later changes.
        /// </summary>
        public static void delayDoWhile<T>(this T val, Func<T, bool> condition, Action func) {
            Glb.startCo(delayCallWhile(val, condition, func));
        }
        #endregion
        #region 定点延时调用 不会被Time.scale影响
        /// <summary>
        /// 定义延时调用
        /// </summary>
        /// <param name="delayTime"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static System.Collections.IEnumerator fixedDelayCall(this MonoBehaviour obj, float delayTime, Action func) {
            // Unity cannot start a coroutine on an inactive object, so this returns null and func
            // never runs. The returned enumerator can be passed to StopCoroutine on the same
            // object to cancel it.
            if (!obj.gameObject.activeInHierarchy) return null;
            var co = coFixedDelayCall(delayTime, func);
            obj.StartCoroutine(co);
            return co;
        }
        /// <summary>
        /// WaitForSecondsRealtime counts real time, so the delay elapses even while Time.timeScale
        /// is 0.
        /// </summary>
        private static IEnumerator coFixedDelayCall(float delayTime, Action func) {
            yield return new WaitForSecondsRealtime(delayTime);
            func();
        }
        #endregion
        #region 定点延时调用 会被Time.scale影响
        /// <summary>
        /// 定义延时调用
        /// </summary>
        /// <param name="delayTime"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static System.Collections.IEnumerator delayCall(this MonoBehaviour obj, float delayTime, Action func) {
            // Same start and null rules as fixedDelayCall, but the wait uses scaled time.
            if (!obj.gameObject.activeInHierarchy) return null;
            var co = coDelayCall(delayTime, func);
            obj.StartCoroutine(co);
            return co;
        }
        private static IEnumerator coDelayCall(float delayTime, Action func) {
            // WaitForSeconds follows Time.timeScale, so with timeScale 0 func waits until time
            // resumes. A null func is skipped here.
            yield return new WaitForSeconds(delayTime);
            func?.Invoke();
        }
        /// <summary>
        /// Uses a DOTween tween from 0 to 1 over delay, with a no-op setter, purely as a timer.
        /// func runs in OnComplete, and the returned Tweener can be killed to cancel it.
        /// </summary>
        public static Tweener delayCall(this float delay, Action func) {
            return DOTween.To(()=>0f,val=> { },1f,delay).OnComplete(()=>func());
        }
        /// <summary>
        /// Forwards to the Ex_Tween singleton's delayCall and returns no handle, so this call
        /// cannot be cancelled from here.
        /// </summary>
        public static void delayCallLite(this float delay, Action func) {
            SingletonUnity<Ex_Tween>.Instance.delayCall(delay, func);
        }
        #endregion
        #region 绝对时间线 不会被Time.scale影响
        /// <summary>
        /// Forwards to Ex_Tween's delayCallAbs and returns no handle.
        /// </summary>
        public static void delayCallAbsLite(this float delay, Action func) {
            SingletonUnity<Ex_Tween>.Instance.delayCallAbs(delay, func);
        }
        /// <summary>
        /// 定义延时调用
        /// </summary>
        /// <param name="delay"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static System.Collections.IEnumerator delayCallAbs(this float delay, Action func) {
            // The enumerator is handed to Glb.startCo and also returned to the caller.
            var co = coDelayCallAbs(delay, func);
            Glb.startCo(co);
            return co;
        }
        /// <summary>
        /// Subtracts unscaled frame time until the remaining delay is 0 or less, then calls func. A
        /// delay of 0 or less calls func without yielding.
        /// </summary>
        private static IEnumerator coDelayCallAbs(float delay, Action func) {
            while (delay > 0) {
                delay -= Time.unscaledDeltaTime;
                yield return null;
            }
            func?.Invoke();
        }
        /// <summary>
        /// Not started here: yield return this enumerator inside another coroutine to pause that
        /// coroutine for wait seconds of unscaled time.
        /// </summary>
        public static System.Collections.IEnumerator waitAbs(this float wait) {
            while (wait > 0) {
                wait -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
        #endregion
        #endregion
        #region 屏幕震动类
        /// <summary>
        /// Maps a transform instance id to its running shake coroutine, so a new shake on the same
        /// transform can stop the old one.
        /// </summary>
        private static Hashtable _shakeList = new Hashtable(128);
        /// <summary>
        /// Maps a transform instance id to its local position from before the current shake. This
        /// is what a replaced shake is reset to.
        /// </summary>
        private static Hashtable _shakeOriPos = new Hashtable(128);
        /// <summary>
        /// Starts or restarts a shake on trans. When a shake is already running, it is stopped and
        /// the stored pre-shake position is put back first, so repeated calls do not drift the rest
        /// position.
        /// </summary>
        public static void shakeAbs(this Transform trans, float duration, Vector3 shakeVec, float len = 3, float shakePerSec = 30, AnimationCurve curve = null) {
            if (trans == null) return;
            int id = trans.GetInstanceID();
            var co = _shakeList[id] as System.Collections.IEnumerator;
            // Restoring before the new position is recorded below is what keeps the stored origin
            // at the true rest position rather than at a displaced one.
            if (co != null) {
                Glb.endCo(co);
                if (_shakeOriPos[id] is Vector3) {
                    trans.localPosition = (Vector3)_shakeOriPos[id];
                }
            }
            // The ID-keyed entries are what a later shakeAbs call uses to stop and reset this
            // shake.
            _shakeOriPos[id] = trans.localPosition;
            co = id.coShakeAbs(trans, duration, shakeVec, len, shakePerSec, curve);
            _shakeList[id] = co;
            Glb.startCo(co);
        }
        /// <summary>
        /// Every shakeInv seconds it moves trans to oriPos plus a random direction of magnitude len
        /// × (1 − rate), with timing in unscaled time. When duration ends, trans goes back to
        /// oriPos and the id is removed from _shakeList. A destroyed transform also removes the id,
        /// and in that case the position is not touched.
        /// </summary>
        private static IEnumerator coShakeAbs(this int id, Transform trans, float duration, Vector3 shakeVec, float len = 3, float shakePerSec = 30, AnimationCurve curve = null) {
            if (trans == null) {
                _shakeList.Remove(id);
                yield break;
            }
            Vector3 oriPos = trans.localPosition;
            float timeStamp = 0;    // 计时相关
            float shakeStamp = 0;
            // With the default 30 shakes per second, a new offset is picked about every 0.033 s. A
            // shakePerSec of 0 makes the interval infinite in float, so only the first offset is
            // applied.
            float shakeInv = 1 / shakePerSec;

            while (timeStamp < duration) {
                if (trans == null) {
                    _shakeList.Remove(id);
                    yield break;
                }

                // Between picks the transform holds its last offset while the countdown runs.
                if (shakeStamp > 0) {
                    shakeStamp -= Time.unscaledDeltaTime;
                }
                else {
                    shakeStamp = shakeInv;
                    // Each component is drawn from −shakeVec to +shakeVec, so an axis whose
                    // shakeVec component is 0 never moves. The vector is normalized below, so
                    // shakeVec shapes only the direction, not the size.
                    Vector3 dir = new Vector3(rand(shakeVec.x), rand(shakeVec.y), rand(shakeVec.z));
                    float rate = timeStamp / duration;
                    if (curve != null) {
                        rate = curve.Evaluate(rate);
                    }

                    // The amplitude fades from len to 0 over the duration, optionally reshaped by
                    // curve. For example, with duration 1, len 3 and no curve, a pick at 0.5 s has
                    // magnitude 3 × 0.5 = 1.5.
                    rate = 1 - rate;
                    dir = dir.normalized * (len * (rate));
                    trans.localPosition = oriPos + dir;
                }
                timeStamp += Time.unscaledDeltaTime;
                yield return null;
                // The clamp caps elapsed time at duration, which ends the loop on that frame. A
                // duration of 0 or less skips the loop entirely, so the position is reset at once.
                timeStamp = Mathf.Min(duration, timeStamp);
            }
            if (trans == null) {
                _shakeList.Remove(id);
                yield break;
            }

            trans.localPosition = oriPos;
            _shakeList.Remove(id);
        }
        #endregion
        #region ArrayList 随机枚举      
        /// <summary>
        /// Random.Range with int bounds excludes the maximum, so every index is reachable. An empty
        /// list has no default fallback here: Range(0,0) returns 0 and the indexer throws.
        /// </summary>
        public static object randGet(this System.Collections.ArrayList list) {
            int index = Random.Range(0, list.Count);
            return list[index];
        }
        /// <summary>
        /// Returns defVal for an empty list instead of indexing. A null list throws on Count.
        /// </summary>
        public static T randGet<T>(this List<T> list, T defVal = default(T)) {
            if (list.Count == 0) return defVal;
            int index = Random.Range(0, list.Count);
            return list[index];
        }
        /// <summary>
        /// Array version of the same pick, with the same empty-array default.
        /// </summary>
        public static T randGet<T>(this T[] list, T defVal = default(T)) {
            if (list.Length == 0) return defVal;
            int index = Random.Range(0, list.Length);
            return list[index];
        }
        #endregion
        #region 增删改查功能
        /// <summary>
        /// Reads a row-major grid cell at index x + y × width. For example, with width 4, (1,2)
        /// reads index 9. Only the flat index is range-checked, so an x at or past width silently
        /// reads a cell in the next row.
        /// </summary>
        public static T getVal_XY<T>(this T[] list, int x, int y, int width) {
            if (list.Length == 0) return default(T);
            int index = x + y * width;
            if (index < 0 || index >= list.Length) return default(T);
            return list[index];
        }
        /// <summary>
        /// Writes with the same row-major indexing but no bounds check, so an out-of-range cell
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static void setVal_XY<T>(this T[] list, int x, int y, int w, T val) {
            int index = x + y * w;
            list[index] = val;
        }
        /// <summary>
        /// Returns defVal for a null list or an index outside 0 to Count − 1.
        /// </summary>
        public static T getVal<T>(this List<T> list, int index, T defVal = default(T)) {
            if (list == null) return defVal;
            if (index < 0 || index >= list.Count) return defVal;
            return list[index];
        }
        /// <summary>
        /// Array form of the same bounds-checked read.
        /// </summary>
        public static T getVal<T>(this T[] list, int index, T defVal = default(T)) {
            if (list == null) return defVal;
            if (index < 0 || index >= list.Length) return defVal;
            return list[index];
        }
        /// <summary>
        /// Returns the first item the predicate accepts, or default(T). A match that is itself
        /// default(T) cannot be told apart from no match.
        /// </summary>
        public static T find<T>(this LinkedList<T> list, Func<T, bool> cmpFunc) {
            if (list == null || list.Count < 1) return default(T);
            foreach (var item in list) {
                if (cmpFunc(item)) {
                    return item;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Array form of find, with the same default-on-miss behavior.
        /// </summary>
        public static T find<T>(this T[] list, Func<T, bool> cmpFunc) {
            if (list == null || list.Length < 1) return default(T);

            foreach (var item in list) {
                if (cmpFunc(item)) {
                    return item;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Returns the index of the first item the predicate accepts. A null or empty array and no
        /// match both give -1.
        /// </summary>
        public static int findIndex<T>(this T[] list, Func<T, bool> cmpFunc) {
            if (list == null || list.Length < 1) return -1;
            for (int a = 0; a < list.Length; a++) {
                var item = list[a];
                if (cmpFunc(item)) {
                    return a;
                }
            }
            return -1;
        }
        /// <summary>
        /// Always returns a new list, never null. Capacity is preset to the array length, so
        /// collecting every element needs no growth.
        /// </summary>
        public static List<T> findAll<T>(this T[] list, Func<T, bool> cmpFunc) {
            List<T> buf = new List<T>(list == null ? 0 : list.Length);
            if (list == null || list.Length < 1) return buf;

            foreach (var item in list) {
                if (cmpFunc(item)) {
                    buf.Add(item);
                }
            }
            return buf;
        }
        #endregion
        #region 基础列表操作
        /// <summary>
        /// Sorts a copy and returns a new array, leaving the input array in its original order.
        /// Without cmpFunc the default comparer is used, which throws InvalidOperationException
        /// when T has no usable comparison.
        /// </summary>
        public static T[] sort<T>(this T[] list, Comparison<T> cmpFunc = null) {
            List<T> sortList = new List<T>(list);

            if (cmpFunc != null) {
                sortList.Sort(cmpFunc);
            }
            else {
                sortList.Sort();
            }
            return sortList.ToArray();
        }
        /// <summary>
        /// Returns a new array holding list's elements followed by list_other's. Neither input is
        /// modified, and either being null throws.
        /// </summary>
        public static T[] merge<T>(this T[] list, T[] list_other) {
            var temp = new T[list.Length + list_other.Length];
            list.CopyTo(temp, 0);
            list_other.CopyTo(temp, list.Length);
            return temp;
        }
        #endregion
        #region 字典操作  
        // 避免线程冲突的哈希表
        public static Hashtable sync(this Hashtable table) {
            // The returned wrapper is the synchronized view. Code that keeps using the original
            // table bypasses its locking.
            return Hashtable.Synchronized(table);
        }
        // 字典键取值
        public static TVal getVal<TKey, TVal>(this IDictionary<TKey, TVal> dict, TKey key, TVal defVal) {
            // A null dictionary or a missing key both yield defVal. TryGetValue avoids the
            // exception the indexer throws on a missing key.
            if (dict == null) return defVal;
            TVal val;
            if (dict.TryGetValue(key, out val)) {
                return val;
            }
            return defVal;
        }
        /// <summary>
        /// Reads from a non-generic dictionary and, when tryCast is set, converts values of another
        /// type to T. Without tryCast, a value of the wrong type gives defVal.
        /// </summary>
        public static T getVal<T>(this IDictionary dict, object key, T defVal, bool tryCast = false) {
            if (dict == null) { return defVal; }
            // On a Hashtable a missing key reads as null, which the next check turns into defVal.
            var val = dict[key];
            if (val == null) { return defVal; }
            if (val is T) {
                return (T)val;
            }
            if (tryCast) {
                // Values reporting TypeCode.Object, such as Unity objects, are cast directly
                // because Convert.ChangeType only handles IConvertible types. Primitives and
                // strings go through ChangeType.
                TypeCode valType = Convert.GetTypeCode(val);
                try {
                    switch (valType) {
                        case TypeCode.Empty:
                        case TypeCode.Object:
                            return (T)val; //T(UnityType) is subclass of System.Object,but unityType is not a valid type for Convert.ChangeType
                        default:
                            // The target type is taken from defVal's runtime type. For example, a
                            // stored long 5 with defVal 0 converts to int 5, and a stored "12"
                            // parses to 12. A failed conversion, or a null defVal whose GetType
                            // throws, lands in the catch and returns defVal.
                            return (T)Convert.ChangeType(val, defVal.GetType());
                    }
                }
                catch {
                    return defVal;
                }
            }
            return defVal;
        }
        #endregion
        #region 数组操作
        /// <summary>
        /// Bounds-checked read that always attempts conversion, unlike the dictionary version,
        /// which needs tryCast. A null array throws on Length.
        /// </summary>
        public static T getVal<T>(this object[] list, int index, T defVal = default(T)) {
            if (index < 0 || index >= list.Length) return defVal;
            var val = list[index];
            if (val is T) {
                return (T)val;
            }
            // A null element reports TypeCode.Empty. Casting null to a value-type T throws, and
            // the catch turns that into defVal, while a reference-type T gets null back.
            TypeCode valType = Convert.GetTypeCode(val);
            try {
                switch (valType) {
                    case TypeCode.Empty:
                    case TypeCode.Object:
                        return (T)val; //T(UnityType) is subclass of System.Object,but unityType is not a valid type for Convert.ChangeType
                    default:
                        return (T)Convert.ChangeType(val, defVal.GetType());
                }
            }
            catch {
                return defVal;
            }
        }
        /// <summary>
        /// Returns defVal when the index is out of range or the entry does not parse as an int,
        /// including overflow and null entries.
        /// </summary>
        public static int getValInt(this string[] list, int index, int defVal) {
            if (index < 0 || index >= list.Length) return defVal;
            int val;
            if (!int.TryParse(list[index], out val)) return defVal;
            return val;
        }
        #endregion
        #region 计时功能相关
        /// <summary>
        /// Name-to-timestamp table, in seconds since startup. isLocked uses it, and timeMark and
        /// timeCost read and write the same entries, so a lock name and a mark name that coincide
        /// share one timestamp.
        /// </summary>
        private static Dictionary<string, float> _lockList = new Dictionary<string, float>(16);
        /// <summary>
        /// Rate limiter keyed by name. It returns false and records the time when at least
        /// lockSeconds have passed since the last recorded time; otherwise it returns true. For
        /// example, with lockSeconds 1, a call at 10.0 returns false, a call at 10.5 returns true,
        /// and a call at 11.0 returns false.
        /// </summary>
        public static bool isLocked(this string lockName, float lockSeconds = 1, bool forceRestTime = false) {
            float lastTime;
            if (!_lockList.TryGetValue(lockName, out lastTime)) {
                // An unseen name is treated as last used one hour before startup. Its first check
                // therefore passes for any lockSeconds up to 3600.
                lastTime = -60 * 60;
            }
            if (Time.realtimeSinceStartup - lastTime < lockSeconds) {
                // With forceRestTime, each blocked call also restarts the window. In the example
                // above, a call at 10.5 would push the next free call out to 11.5.
                if (forceRestTime) {
                    _lockList[lockName] = Time.realtimeSinceStartup;
                }
                return true;
            }
            _lockList[lockName] = Time.realtimeSinceStartup;
            return false;
        }
        #endregion
        #region 枚举相关
        /// <summary>
        /// Enum.Parse accepts member names and numeric strings. Any parse failure, including a null
        /// str, is caught and returns default(T), which is the enum member with value 0.
        /// </summary>
        public static T toEnum<T>(this string str, string errorMsg = "") {
            try {
                var temp = (T)Enum.Parse(typeof(T), str);
                return temp;
            }
            catch {
                log($"can't cast {str} to {typeof(T)} {errorMsg}", Color.red);
                return default(T);
            }
        }
        /// <summary>
        /// Same parse, but returns defVal on failure so the caller can tell a failed parse apart
        /// from a real zero member.
        /// </summary>
        public static T toEnum<T>(this string str, T defVal) {
            try {
                var temp = (T)Enum.Parse(typeof(T), str);
                return temp;
            }
            catch {
                return defVal;
            }
        }
        /// <summary>
        /// Per enum type, maps each member's int value to its position in Enum.GetValues order.
        /// </summary>
        private static Dictionary<Type, Dictionary<int, int>> _enumInfoBuf = new Dictionary<Type, Dictionary<int, int>>(32);
        /// <summary>
        /// Per enum type, the reverse map from position to int value.
        /// </summary>
        private static Dictionary<Type, Dictionary<int, int>> _enumInfoBuf_1 = new Dictionary<Type, Dictionary<int, int>>(32);
        /// <summary>
        /// Builds and caches both maps for an enum type on first use, whichever map was asked for,
        /// and returns the requested one. For enum { A = 0, B = 5, C = 7 } the value map is {0:0,
        /// 5:1, 7:2} and the position map is {0:0, 1:5, 2:7}.
        /// </summary>
        private static Dictionary<int, int> getEnumInfo(Type eType, bool useBuf_1 = false) {
            Dictionary<int, int> enumInfo;
            if (!useBuf_1) {
                if (!_enumInfoBuf.TryGetValue(eType, out enumInfo)) {
                    Array temp = Enum.GetValues(eType);
                    enumInfo = new Dictionary<int, int>(temp.Length);
                    Dictionary<int, int> _enumInfo_1 = new Dictionary<int, int>(temp.Length);
                    for (int a = 0; a < temp.Length; a++) {
                        // Unboxing the enum to int succeeds only for int-backed enums. Other
                        // underlying types throw InvalidCastException. Members that share a value
                        // keep the position of the last one in the value map.
                        enumInfo[(int)temp.GetValue(a)] = a;
                        _enumInfo_1[a] = (int)temp.GetValue(a);
                    }

                    // Both caches are filled together, so a later lookup in either direction for
                    // this type hits the cache.
                    _enumInfoBuf[eType] = enumInfo;
                    _enumInfoBuf_1[eType] = _enumInfo_1;
                }
            }
            else {
                if (!_enumInfoBuf_1.TryGetValue(eType, out enumInfo)) {
                    Array temp = Enum.GetValues(eType);
                    enumInfo = new Dictionary<int, int>(temp.Length);
                    Dictionary<int, int> _buf = new Dictionary<int, int>(temp.Length);
                    for (int a = 0; a < temp.Length; a++) {
                        enumInfo[a] = (int)temp.GetValue(a);
                        _buf[(int)temp.GetValue(a)] = a;
                    }

                    _enumInfoBuf_1[eType] = enumInfo;
                    _enumInfoBuf[eType] = _buf;
                }
            }

            return enumInfo;
        }
        /// <summary>
        /// Treats val as a position and returns the enum value at that position. In the example
        /// enum, 1 gives 5. A position outside the enum throws KeyNotFoundException, and e serves
        /// only to supply the type.
        /// </summary>
        public static int indexEnum(this int val, Enum e) {
            var eType = e.GetType();
            var enumInfo = getEnumInfo(eType, true);
            if (enumInfo.Count < 1) return -1;
            return enumInfo[val];
        }
        /// <summary>
        /// Counts distinct values, taken from the value map, so members that share a value count
        /// once.
        /// </summary>
        public static int enumCount(this Enum e) {
            var eType = e.GetType();
            var enumInfo = getEnumInfo(eType);
            return enumInfo.Count;
        }
        /// <summary>
        /// Returns e's position in Enum.GetValues order. In the example enum, C gives 2.
        /// </summary>
        public static int enumIndex(this Enum e) {
            var eType = e.GetType();
            var enumInfo = getEnumInfo(eType);
            if (enumInfo.Count < 1) return -1;
            var val = Convert.ToInt32(e);
            return enumInfo[val];
        }
        /// <summary>
        /// Turns a member's value into a single bit mask: 0 gives 1 and 3 gives 8. Values above 31
        /// give 0. A negative value is shifted by its low five bits, so -1 gives int.MinValue.
        /// </summary>
        public static int toBit(this Enum e) {
            int val = Convert.ToInt32(e);
            if (val > 31) return 0;
            return (1 << (val));
        }
        #endregion
        #region 配合Ani的动画控制功能
        /// <summary>
        /// Calls replay on each Tween component that GetComponentsInChildren returns for the object
        /// and its children.
        /// </summary>
        public static void tweenReplay(this GameObject obj) {
            Tween[] ts = obj.GetComponentsInChildren<Tween>();
            foreach (Tween t in ts)
                t.replay();
        }
        #endregion 
        #region 基础类:数组 列表 字典
        /// <summary>
        /// Array.Resize allocates a new array, so the caller's variable still points at the old
        /// one. Only the returned array holds the added value.
        /// </summary>
        public static T[] add<T>(this T[] list, T val) {
            int len = list.Length;
            Array.Resize(ref list, list.Length + 1);
            list[len] = val;
            return list;
        }
        /// <summary>
        /// object.Equals makes null entries match a null val and uses the element's own Equals for
        /// everything else.
        /// </summary>
        public static bool contains<T>(this T[] list, T val) {
            foreach (var a in list) {
                if (object.Equals(a, val)) return true;
            }
            return false;
        }
        /// <summary>
        /// Substring test: true if any non-empty entry contains val. For example, {"fireball"}
        /// contains "fire".
        /// </summary>
        public static bool containWord(this string[] list, string val) {
            foreach (var a in list) {
                if (a.isNull()) continue;
                if (a.Contains(val)) return true;
            }
            return false;
        }
        /// <summary>
        /// True when the two space-separated word lists share at least one word, or when either
        /// string is exactly "all". For example, "fire ice" and "ice" give true.
        /// </summary>
        public static bool hasMatchWords(this string str_0, string str_1, char splitChar = ' ') {
            if (str_0 == "all") return true;
            if (str_1 == "all") return true;
            // Split results are cached under the source string alone. A string first split with
            // one splitChar reuses that split even when a later call passes a different char.
            var words_list_0 = _strArrayBuf[str_0] as string[];
            var words_list_1 = _strArrayBuf[str_1] as string[];
            if (words_list_0 == null) {
                words_list_0 = str_0.Split(splitChar);
                _strArrayBuf[str_0] = words_list_0;
            }
            if (words_list_1 == null) {
                words_list_1 = str_1.Split(splitChar);
                _strArrayBuf[str_1] = words_list_1;
            }

            for (int a = 0; a < words_list_0.Length; a++) {
                var key_0 = words_list_0[a];
                if (words_list_1.contains(key_0)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when every word of str_1 also appears in str_0. For example, "a b c" with "c a"
        /// gives true, and "a b" with "a d" gives false.
        /// </summary>
        public static bool containWords(this string str_0, string str_1, char splitChar = ' ') {
            var words_list_0 = _strArrayBuf[str_0] as string[];
            var words_list_1 = _strArrayBuf[str_1] as string[];
            if (words_list_0 == null) {
                words_list_0 = str_0.Split(splitChar);
                _strArrayBuf[str_0] = words_list_0;
            }
            if (words_list_1 == null) {
                words_list_1 = str_1.Split(splitChar);
                _strArrayBuf[str_1] = words_list_1;
            }
            for (int a = 0; a < words_list_1.Length; a++) {
                var key_0 = words_list_1[a];
                if (!words_list_0.contains(key_0)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Cache from a source string to its split word array, shared by hasMatchWords and
        /// containWords.
        /// </summary>
        private static Hashtable _strArrayBuf = new Hashtable(256);
        #endregion
        #region 类型扩展 nullcheck
        /// <summary>
        /// Treats an empty string the same as null.
        /// </summary>
        public static bool isNull(this string str) {
            if (str == null) return true;
            if (str.Length < 1) return true;
            return false;
        }
        /// <summary>
        /// Exact inverse of isNull.
        /// </summary>
        public static bool isNotNull(this string str) {
            if (str == null) return false;
            if (str.Length < 1) return false;
            return true;
        }
        public static void assert(this bool b, string msg = "condtion false") {
        }
        public static void assert(this object obj, string msg = "null ref") {
        }
        #endregion
        #region 时间计时器
        private static Dictionary<string, float> _timeCost = new Dictionary<string, float>(16);
        /// <summary>
        /// Records the current time under markName in _lockList, the same table isLocked uses.
        /// </summary>
        public static void timeMark(this string markName) {
            _lockList[markName] = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// Measures time since the matching timeMark. An unmarked name reads a base time of 0, so
        /// the value is time since startup.
        /// </summary>
        public static void timeCost(this string markName) {
            float baseTime;
            _lockList.TryGetValue(markName, out baseTime);
            (markName + " cost : " + (Time.realtimeSinceStartup - baseTime).ToString("#0.00000000")).log();
        }
        #endregion 
        #region 内存记录器
        /// <summary>
        /// Per-tag running counter, incremented and decremented by memRecord.
        /// </summary>
        private static Dictionary<string, int> _memRecordDict = new Dictionary<string, int>(128);
        /// <summary>
        /// Adds 1 for an allocation and subtracts 1 otherwise. Matched calls bring a tag back to 0,
        /// so a nonzero count means unmatched allocations or frees.
        /// </summary>
        public static void memRecord(this string tag, bool isAlloc = true) {
            int val = _memRecordDict.getVal(tag, 0);
            if (isAlloc) {
                _memRecordDict[tag] = ++val;
            }
            else {
                _memRecordDict[tag] = --val;
            }
        }
        /// <summary>
        /// Writes one line per tag with its count, plus the number of Game_RoleSkill objects
        /// currently found in the scene, as a single Debug.Log entry.
        /// </summary>
        public static void showMemRecord() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var item in _memRecordDict) {
                sb.Append(item.Key).Append(" : ").Append(item.Value).Append('\n');
            }
            var skillArray = GameObject.FindObjectsOfType<JalmeDex.Game_RoleSkill>();
            sb.Append("技能 : ").Append(skillArray.Length).Append('\n');
            Debug.Log(sb.ToString());
        }
        #endregion
        #region 基础类型扩展
        /// <summary>
        /// Mathf.RoundToInt rounds halves to the nearest even integer, so 2.5 gives 2 and 3.5 gives
        /// 4.
        /// </summary>
        public static int round(this float val) {
            return Mathf.RoundToInt(val);
        }
        public static int ceil(this float val) {
            return Mathf.CeilToInt(val);
        }
        public static int floor(this float val) {
            return Mathf.FloorToInt(val);
        }
        public static float floorF(this float val) {
            return Mathf.Floor(val);
        }
        public static float max(this float val, float checkVal) {
            return Mathf.Max(val, checkVal);
        }
        public static float min(this float val, float checkVal) {
            return Mathf.Min(val, checkVal);
        }
        public static int max(this int val, int checkVal) {
            return Mathf.Max(val, checkVal);
        }
        public static int min(this int val, int checkVal) {
            return Mathf.Min(val, checkVal);
        }
        /// <summary>
        /// Copies the array, removes the first occurrence of ori, and picks from the rest. If ori
        /// is the only entry, the list is empty, rand(0,0) returns 0, and the indexer throws.
        /// </summary>
        public static T randOther<T>(this T ori, T[] array) {
            List<T> list = new List<T>();
            list.AddRange(array);
            list.Remove(ori);
            return list[rand(0, list.Count)];
        }
        /// <summary>
        /// Float range from −val to +val inclusive at both ends. A negative val just swaps the
        /// bounds.
        /// </summary>
        public static float rand(this float val) {
            return Random.Range(-val, val);
        }
        public static float rand(this float val, float valMax) {
            return Random.Range(val, valMax);
        }
        /// <summary>
        /// Int range with an exclusive maximum, so 3 gives -3 to 2 and +3 never appears.
        /// </summary>
        public static int rand(this int val) {
            return Random.Range(-val, val);
        }
        /// <summary>
        /// Int range from val up to but not including valMax.
        /// </summary>
        public static int rand(this int val, int valMax) {
            return Random.Range(val, valMax);
        }
        public static float abs(this float val) {
            return Mathf.Abs(val);
        }
        public static int abs(this int val) {
            return Mathf.Abs(val);
        }
        /// <summary>
        /// Truncates toward zero, so the fraction keeps the input's sign: 2.75 gives 0.75 and -1.25
        /// gives -0.25.
        /// </summary>
        public static float frac(this float val) {
            return val - (int)val;
        }
        public static double frac(this double val) {
            return val - (int)val;
        }
        /// <summary>
        /// Clamps rate to 0–1 and maps it onto the range starting at _min with span Dis. For
        /// example, rate 1.5 is treated as 1.
        /// </summary>
        public static float RateVal(this float rate, ValMinMax _range) {
            rate = rate.max(0).min(1);
            return _range._min + _range.Dis * rate;
        }
        /// <summary>
        /// Same clamped mapping, rounded to int with RoundToInt.
        /// </summary>
        public static int RateValI(this float rate, ValMinMax _range) {
            rate = rate.max(0).min(1);
            return RateVal(rate, _range).round();
        }
        #endregion
        #region 绘制调试类
        /// <summary>
        /// Never finishes on its own: each frame it draws a one-unit upward marker at src and a
        /// yellow line to dest, until whoever runs it stops the coroutine.
        /// </summary>
        public static System.Collections.IEnumerator debugLine(this Vector3 src, Vector3 dest) {
            while (true) {
                Debug.DrawLine(src, src + Vector3.up);
                Debug.DrawLine(src, dest, Color.yellow);
                yield return null;
            }
        }
        #endregion
        #region 深拷贝
        /// <summary>
        /// Round-trips through BinaryFormatter, so every type in the object graph must be marked
        /// serializable. Otherwise Serialize throws SerializationException.
        /// </summary>
        public static T deepClone<T>(this T obj) {
            using (var ms = new System.IO.MemoryStream()) {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, obj);
                // The stream must be rewound after writing, or Deserialize would start reading at
                // the end.
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
        #endregion
        #region 循环
        /// <summary>
        /// Calls loopFunc with 0 through loopTimes − 1. Zero or negative counts do nothing.
        /// </summary>
        public static void loop(this int loopTimes, System.Action<int> loopFunc) {
            for (int a = 0; a < loopTimes; a++) {
                loopFunc(a);
            }
        }
        /// <summary>
        /// Starts at startIndex instead of 0, so 5.loop(2, f) calls f(2), f(3) and f(4).
        /// </summary>
        public static void loop(this int loopTimes, int startIndex, System.Action<int> loopFunc) {
            for (int a = startIndex; a < loopTimes; a++) {
                loopFunc(a);
            }
        }
        #endregion
        #region UI操作类
        /// <summary>
        /// 获取子物体组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="trans"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T getChildComp<T>(this Transform trans, string childName)
            where T : Component {
            // Transform.Find matches a direct child by name or a slash-separated path. A missing
            // child gives null.
            var childTrans = trans.Find(childName);
            if (childTrans != null) {
                return childTrans.GetComponent<T>();
            }
            return default(T);
        }
        /// <summary>
        /// An empty childName reads the component from comp's own object. A null childName throws
        /// on Length. The other ui* helpers below follow the same rule.
        /// </summary>
        public static Text uiText(this Component comp, string childName = "") {
            if (childName.Length > 0) {
                return comp.transform.getChildComp<Text>(childName);
            }
            return comp.GetComponent<Text>();
        }
        public static Text uiText(this GameObject obj, string childName = "") {
            if (childName.Length > 0) {
                return obj.transform.getChildComp<Text>(childName);
            }
            return obj.GetComponent<Text>();
        }
        public static Image uiImage(this Component comp, string childName = "") {
            if (childName.Length > 0) {
                return comp.transform.getChildComp<Image>(childName);
            }
            return comp.GetComponent<Image>();
        }
        public static Image uiImage(this GameObject obj, string childName = "") {
            if (childName.Length > 0) {
                return obj.transform.getChildComp<Image>(childName);
            }
            return obj.GetComponent<Image>();
        }
        public static Button uiButton(this Component comp, string childName = "") {
            if (childName.Length > 0) {
                return comp.transform.getChildComp<Button>(childName);
            }
            return comp.GetComponent<Button>();
        }
        public static Button uiButton(this GameObject obj, string childName = "") {
            if (childName.Length > 0) {
                return obj.transform.getChildComp<Button>(childName);
            }
            return obj.GetComponent<Button>();
        }
        /// <summary>
        /// SendMessage calls a method named UpdateGeometry on every MonoBehaviour of the object.
        /// DontRequireReceiver stops it from logging an error when none exists.
        /// </summary>
        public static void uiUpdateGeometry(this Graphic comp) {
            comp.SendMessage("UpdateGeometry", SendMessageOptions.DontRequireReceiver);
        }
        #endregion
        #region 事件注册查询类列表
        /// <summary>
        /// Ordinal string comparison of each entry's _key. The empty-array early return gives the
        /// same false as the loop would.
        /// </summary>
        public static bool containKey<T>(this KeyRef<T>[] list, string key) {
            if (list.Length == 0) return false;
            foreach (var item in list) {
                if (item._key == key) return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the _val of the first entry whose _key matches, or defVal when none does.
        /// </summary>
        public static T find<T>(this KeyVal<T>[] list, string key, T defVal = default(T)) {
            if (list.Length == 0) return defVal;
            foreach (var item in list) {
                if (item._key == key) {
                    return item._val;
                }
            }
            return defVal;
        }
        /// <summary>
        /// Positional read of _val with a bounds check. An out-of-range index gives defVal.
        /// </summary>
        public static T find<T>(this KeyVal<T>[] list, int index = 0, T defVal = default(T)) {
            if (index >= 0 && index < list.Length) return list[index]._val;
            return defVal;
        }
        public static T find<T>(this KeyRef<T>[] list, string key, T defVal = default(T)) {
            if (list.Length == 0) return defVal;
            foreach (var item in list) {
                if (item._key == key) {
                    return item._val;
                }
            }
            return defVal;
        }
        public static T find<T>(this KeyRef<T>[] list, int index = 0, T defVal = default(T)) {
            if (index >= 0 && index < list.Length) return list[index]._val;
            return defVal;
        }
        #endregion
        #region 反射动态式获取封装-rawXXX
        /// <summary>
        /// Same conversion rules as getVal with tryCast: Object-typed values are cast directly,
        /// others go through Convert.ChangeType to defVal's runtime type, and a null input or any
        /// failure gives defVal. For example, 3.7 with defVal 0 gives 4, because ChangeType rounds.
        /// </summary>
        public static T cast<T>(this object rawVal, T defVal) {
            if (rawVal == null) {
                return defVal;
            }
            else {
                try {
                    var valType = Convert.GetTypeCode(rawVal);
                    switch (valType) {
                        case TypeCode.Empty:
                        case TypeCode.Object:
                            return (T)rawVal; //T(UnityType) is subclass of System.Object,but unityType is not a valid type for Convert.ChangeType
                        default:
                            return (T)Convert.ChangeType(rawVal, defVal.GetType());
                    }
                }
                catch {
                    return defVal;
                }
            }
        }
        /// <summary>
        /// 原始读取
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static System.Object rawGetField(this object obj, string fieldName) {
            // Type.GetField does not return private fields declared on base classes, so the loop
            // walks up the hierarchy until some level declares the name.
            var type = obj.GetType();
            System.Reflection.FieldInfo fieldInfo = null;
            while (type != null) {
                fieldInfo = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (fieldInfo != null) break;
                type = type.BaseType;
            }
            // A field that is not found and a field whose value is null both return null.
            if (fieldInfo == null) return null;
            return fieldInfo.GetValue(obj);
        }
        /// <summary>
        /// 原始设置
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fieldName"></param>
        /// <param name="val"></param>
        public static void rawSetField(this object obj, string fieldName, System.Object val) {
            // Uses the same hierarchy walk as rawGetField. A name that does not exist is silently
            // ignored, while a val of the wrong type makes SetValue throw ArgumentException.
            var type = obj.GetType();
            System.Reflection.FieldInfo fieldInfo = null;
            while (type != null) {
                fieldInfo = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (fieldInfo != null) break;
                type = type.BaseType;
            }
            if (fieldInfo == null) return;
            fieldInfo.SetValue(obj, val);
        }
        /// <summary>
        /// 原始读取
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static System.Object rawGetProp(this object obj, string propName) {
            // Walks base types the same way for properties. GetValue is called with no index
            // arguments, so an indexed property throws TargetParameterCountException.
            var type = obj.GetType();
            System.Reflection.PropertyInfo propInfo = null;
            while (type != null) {
                propInfo = type.GetProperty(propName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (propInfo != null) break;
                type = type.BaseType;
            }
            if (propInfo == null) return null;
            return propInfo.GetValue(obj, null);
        }
        /// <summary>
        /// 原始设置
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propName"></param>
        /// <param name="val"></param>
        public static void rawSetProp(this object obj, string propName, System.Object val) {
            // Uses the same lookup as rawGetProp. A property without a setter makes SetValue throw
            // ArgumentException.
            var type = obj.GetType();
            System.Reflection.PropertyInfo propInfo = null;
            while (type != null) {
                propInfo = type.GetProperty(propName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (propInfo != null) break;
                type = type.BaseType;
            }
            if (propInfo == null) return;
            propInfo.SetValue(obj, val, null);
        }
        #endregion
        #region Lerp
        /// <summary>
        /// Starts the interpolation through Glb.startCo and returns the enumerator so the caller
        /// can stop it.
        /// </summary>
        public static System.Collections.IEnumerator fromTo(this float from, float to, Action<float> onChange, float duration, AnimationCurve curve = null, Action onEnd = null, float delay = 0, Action onstart = null) {
            var co = coFromTo(from, to, onChange, duration, curve, onEnd, delay,onstart);
            Glb.startCo(co);
            return co;
        }
        /// <summary>
        /// Builds the same interpolation without starting it and without an onStart callback, for
        /// the caller to run or yield on.
        /// </summary>
        public static System.Collections.IEnumerator fromTo_raw(this float from, float to, Action<float> onChange, float duration, AnimationCurve curve = null, Action onEnd = null, float delay = 0) {
            return coFromTo(from, to, onChange, duration, curve, onEnd, delay);
        }
        /// <summary>
        /// After an unscaled delay it calls onStart and waits one frame. It then reports Lerp(from,
        /// to, elapsed / duration) each frame and finishes with one exact end value before onEnd.
        /// For example, from 0 to 10 over 2 s at 0.5 s frames, it reports 2.5, 5, 7.5 and 10, then
        /// 10 again.
        /// </summary>
        private static System.Collections.IEnumerator coFromTo(float from, float to, Action<float> onChange, float duration, AnimationCurve curve, Action onEnd, float delay,Action onStart=null) {
            while(delay > 0) {
                delay -= Time.unscaledDeltaTime;
                yield return null;
            }
            onStart?.Invoke();
            float timeStamp = 0;
            yield return null;
            // A duration of 0 or less skips the loop entirely, so the guard value is never used
            // for stepping and only the final call below reports a value.
            float divFactor = duration > 0 ? 1 / duration : 0.0001f;// div0 avoid

            while (timeStamp < duration) {
                // Time is advanced before reporting, so the first reported value is already past
                // from. The last step can overshoot 1, which Mathf.Lerp clamps.
                timeStamp += Time.unscaledDeltaTime;
                if (onChange != null) {
                    float temp = timeStamp * divFactor;
                    if (curve != null) {
                        onChange(Mathf.Lerp(from, to, curve.Evaluate(temp)));
                    }
                    else {
                        onChange(Mathf.Lerp(from, to, temp));
                    }
                }
                yield return null;
            }
            // This last call guarantees the target value is delivered even when frame timing never
            // landed exactly on duration.
            if (onChange != null) {
                if (curve != null) {
                    onChange(Mathf.Lerp(from, to, curve.Evaluate(1)));
                }
                else {
                    onChange(Mathf.Lerp(from, to, 1));
                }
            }
            if (onEnd != null) {
                onEnd();
            }
        }
        #endregion
        #region 杂项
        /// <summary>
        /// Formats as h:mm:ss, with the hours part present only when there is at least one hour.
        /// For example, 3725 gives "1:02:05" and 125 gives "02:05".
        /// </summary>
        public static string getTimeStrFromSeconds(this long seconds) {
            StringBuilder sb = new StringBuilder();
            long tempVal = seconds / 3600;
            if (tempVal > 0) sb.Append(tempVal).Append(":");
            // After the hours are removed, the remainder is under 3600, so minutes never exceed
            // 59.
            seconds %= 3600;

            tempVal = seconds / 60;
            if (tempVal > 9) { sb.Append(tempVal).Append(":"); }
            else sb.Append("0").Append(tempVal).Append(":");

            tempVal = seconds % 60;
            if (tempVal > 9) { sb.Append(tempVal); }
            else sb.Append("0").Append(tempVal);

            return sb.ToString();
        }
        /// <summary>
        /// 从URL中提取IP
        /// </summary>
        /// <param name="url">http://192.168.0.1:1234/</param>
        /// <returns>192.168.0.1</returns>
        public static string getIpFromUrl(this string url) {
            var arr = url.Split(':');
            if (arr.Length < 2) return string.Empty;
            var ip = arr[1];
            if (ip.Length < 2) return string.Empty;
            return ip.Remove(0, 2);
        }
        /// <summary>
        /// Converts a day count into a countdown string. For example, 1.5 days gives 36 total
        /// hours, which is "36:00:00", and 0 days gives "00:00". The hours are total hours, not
        /// hours within a day.
        /// </summary>
        public static string getCountDownTimeFromDays(this float days) {
            var time = TimeSpan.FromDays(days);
            var h = time.TotalHours;
            if (h > 0) {
                return string.Format("{0:#00}:{1:#00}:{2:#00}", (int)h, time.Minutes, time.Seconds);
            }
            else {
                return string.Format("{0:#00}:{1:#00}", time.Minutes, time.Seconds);
            }
        }
        #endregion
        #region 多语言封装
        /// <summary>
        /// Looks up the localized text for key through LangPack.getLocalStr.
        /// </summary>
        public static string local(this string key) {
            return LangPack.getLocalStr(key);
        }
        public static void textSet(this Text target, string str, UnityEngine.Font font = null) {
            // Without an explicit font, LangPack.rFontL is applied, and the font is assigned only
            // when it differs from the current one.
            if (font == null) font = LangPack.rFontL;
            if (target.font != font) {
                target.font = font;
            }
            target.text = str;
        }
        /// <summary>
        /// Same font handling as textSet, but the text is first passed through local() as a
        /// localization key.
        /// </summary>
        public static void textSetLocal(this Text target, string str, UnityEngine.Font font = null) {
            if (font == null) font = LangPack.rFontL;
            if (target.font != font) {
                target.font = font;
            }
            target.text = str.local();
        }
        #endregion
        #region 使用字符串的协程管理器 [String Co Mgr]
        /// <summary>
        /// 字符串定义的协程任务 如果inv>0则为循环任务 否则执行一次
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static void coFunc(this string key, Func<bool> func, float inv = -1) {
            // Forwards to Glb.coFunc, which manages the task by its string key. Later calls to
            // coFuncStop with the same key address it.
            Glb.coFunc(key, func, inv);
        }
        /// <summary>
        /// Forwards the key to Glb.coFuncStop.
        /// </summary>
        public static void coFuncStop(this string key) {
            Glb.coFuncStop(key);
        }
        /// <summary>
        /// Forwards to Glb.coFuncStop_KeyMatch, which selects tasks by matching against str rather
        /// than by exact key.
        /// </summary>
        public static void coFuncStop_KeyMatch(this string str) {
            Glb.coFuncStop_KeyMatch(str);
        }
        #endregion
    }
}
