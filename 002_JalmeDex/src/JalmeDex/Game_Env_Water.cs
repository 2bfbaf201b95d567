/*
 * Builds one dynamic mesh of flat water tiles and floating sprite quads, then keeps it centred on
 * a followed transform by wrapping pieces around a square window. Start runs init, which turns
 * each water or float prefab into a Game_Env_WaterObj. Each prefab sprite becomes a quad, and its
 * vertices are appended to shared buffers that become the mesh. Each frame, Update picks a centre
 * and updateWaterObjs moves objects that fall outside the window to the opposite side. It then
 * rewrites every vertex from the stored base positions plus the object's position.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using UnityEngine.Rendering;

namespace JalmeDex
{
  /// <summary>
  /// 水面
  /// </summary>
  public class Game_Env_Water : MonoBehaviour, IGame_Env
  {
    /// <summary>环境物体 </summary>
    private List<Game_Env_WaterObj> _objList = new List<Game_Env_WaterObj>();
    /// <summary>检视附加 </summary>
    [SerializeField]
    private int _waterSize; //水面大小
    [SerializeField]
    private int _waveFragNum; //波浪碎片数量
    [SerializeField]
    private Vector3 _offset;
    [SerializeField]
    private Data_Misc _waterPfb;
    [SerializeField]
    private Data_Misc[] _floatObjPfb; //悬浮预设物列表
    [SerializeField]
    private ValMinMax _floatObjNum; //悬浮预设物数量范围
    [SerializeField]
    private ValMinMax _floatHeight; //悬浮高度
    /// <summary>
    /// Taken from the first sprite of the first object added. Every later sprite name is looked up
    /// in it, and its first sprite's texture becomes the material texture.
    /// </summary>
    private tk2dSpriteCollectionData _atlas;
    private MeshFilter _meshFilter;
    private MeshRenderer _render;
    private List<Vector3> _vBuf, _nBuf;
    private List<Vector2> _uvBuf;
    private List<int> _iBuf;
    private Transform _chaseTrans; //追踪目标
    private Transform _trans;
    /// <summary>
    /// Vertex positions relative to each object's own origin, fixed after init. _meshPts is
    /// rewritten every update by adding object positions to these.
    /// </summary>
    private Vector3[] _meshPts_ori;
    private Vector3[] _meshPts; //面顶点缓冲,最终要写的数据
    /// <summary>
    /// Quads added so far; quad n owns the four consecutive vertices starting at n*4.
    /// </summary>
    private int _quadCount;
    //--方向uv对应,0=bl,1=tl,2=tr,3=br
    private static readonly int[][] _uvI = new int[][] { new int[] { 0, 2, 3, 1 }, new int[] { 1, 0, 2, 3 }, new int[] { 3, 1, 0, 2 }, new int[] { 2, 3, 1, 0 } };

    private void Start()
    {
      _trans = transform;
      init();
      //开始出一帧前刷新一下mesh数据,避免一开始因无texture信息而出现的黑面闪烁
      updateWaterObjs(Vector3.zero);
    }

    private void OnDestroy()
    {
      // The mesh and material are per-instance objects created in init, so they are released here
      // with the component.
      if (_meshFilter.sharedMesh != null)
        Destroy(_meshFilter.sharedMesh);
      if (_render.sharedMaterial != null)
        Destroy(_render.sharedMaterial);
    }

    /// <summary>释放 </summary>
    public void destroy()
    {
      if (this != null)
        this.gameObject.safeDestory();
    }

    /// <summary>设置水面追踪对象 </summary>
    public void setChase(Transform trans)
    {
      _chaseTrans = trans;
    }

    /// <summary>获取亮度 </summary>
    public float getBright()
    {
      // Before init has created the material, brightness reads as 1.
      if (_render == null || _render.sharedMaterial == null)
        return 1;

      return _render.sharedMaterial.GetFloat("_Emission");
    }

    /// <summary>设置亮度 </summary>
    public void setBright(float val)
    {
      if (_render == null || _render.sharedMaterial == null)
        return;

      // For example, 12 is stored as 10 and -1 as 0.
      var f = Mathf.Clamp(val, 0, 10);
      _render.sharedMaterial.SetFloat("_Emission", f);
    }

    private void init()
    {
      if (_meshFilter == null)
        _meshFilter = gameObject.AddComponent<MeshFilter>();
      if (_render == null)
      {
        _render = gameObject.AddComponent<MeshRenderer>();
        _render.shadowCastingMode = ShadowCastingMode.Off;
        _render.receiveShadows = false;
      }

      _vBuf = new List<Vector3>();
      _iBuf = new List<int>();
      _nBuf = new List<Vector3>();
      _uvBuf = new List<Vector2>();
      //-- 整个水面拆分成片
      var fullDirV3 = new Vector3(-1, 0, 1); //x+,z-
      fullDirV3 = fullDirV3.normalized * 0.1f;
      // For example, _waterSize 20 and _waveFragNum 4 give 5-unit tiles in a 4x4 grid starting at
      // the origin.
      var meshEdgeLen = _waterSize / (float)_waveFragNum;
      for (int i = 0; i < _waveFragNum; i++)
      {
        for (int k = 0; k < _waveFragNum; k++)
        {
          // Each column k is nudged by about 0.07*k toward -x/+z, so tile k=2 shifts by about
          // (-0.14, 0, 0.14).
          var pos = new Vector3(k * meshEdgeLen, 0, i * meshEdgeLen) + fullDirV3 * k;
          var obj = addWaterObj(_waterPfb, pos, 1, Random.Range(0, 2) == 1);
          this._objList.Add(obj);
        }
      }
      //-- 悬浮物,场景中间部分漂浮
      var start = 1.5f;
      // Floating objects stay at least 1.5 units inside the grid edges.
      var end = _waterSize - 1.5f;
      var num = _floatObjNum.RandValI;
      for (int i = 0; i < num; i++)
      {
        var pos = new Vector3(Random.Range(start, end), _floatHeight.RandVal, Random.Range(start, end));
        var pfb = _floatObjPfb.randGet(null);
        var obj = addWaterObj(pfb, pos, 1, Random.Range(0, 2) == 1);
        this._objList.Add(obj);
      }

      if (_meshFilter.sharedMesh != null)
        Destroy(_meshFilter.sharedMesh);

      var mesh = new Mesh();
      mesh.MarkDynamic();
      mesh.hideFlags = HideFlags.DontSave;
      mesh.vertices = _vBuf.ToArray();
      mesh.normals = _nBuf.ToArray();
      mesh.uv = _uvBuf.ToArray();
      mesh.triangles = _iBuf.ToArray();
      mesh.RecalculateBounds();
      // Reading mesh.vertices returns a new array each time, so the original and working buffers
      // are independent.
      _meshPts_ori = mesh.vertices;
      _meshPts = mesh.vertices;
      // After this, the buffers are gone, so addWaterObj and addQuad may only run during init.
      _vBuf = null;
      _nBuf = null;
      _uvBuf = null;
      _iBuf = null;
      _meshFilter.sharedMesh = mesh;
      //-- 材质用原始材质的副本
      _render.sharedMaterial = new Material(ResLoader.Load<Material>("water"));
      _render.sharedMaterial.mainTexture = _atlas.inst.spriteDefinitions[0].materialInst.mainTexture;
    }

    /// <summary>
    /// 添加一个对象
    /// </summary>
    private Game_Env_WaterObj addWaterObj(Data_Misc objPfb, Vector3 pos, float scale, bool flipX)
    {
      if (_atlas == null)
        _atlas = objPfb.rSprList[0].Collection;

      var waterObj = new Game_Env_WaterObj();
      List<int> iList = new List<int>(48);
      for (int i = 0, len = objPfb.rSprList.Length; i < len; i++)
      {
        var sprPfb = objPfb.rSprList[i];
        var trans = sprPfb.transform;
        //-- 要用动态UV的情况
        var sprName = sprPfb.tag == eTag.misc_rand.ToString() ? objPfb.rRandSprList.randGet(null) : sprPfb.CurrentSprite.name;
        var sprData = _atlas.GetSpriteDefinition(sprName);
        // The child offset is turned 45° about Y, matching the +45 applied to the quad corners.
        var offset = trans.localPosition.rotateY(45);
        var rot = trans.localEulerAngles; //-- 用local后，位置要额外处理
        var iBuf = addQuad(sprData, offset, rot, trans.localScale.x, Random.Range(0, 2) == 1);
        iList.AddRange(iBuf);
      }

      waterObj._iBuf = iList.ToArray();
      waterObj._pos = pos;
      return waterObj;
    }

    /// <summary>
    /// 添加一个四方格
    /// </summary>
    /// <param name="sprData">数据</param>
    /// <param name="offset">偏移坐标</param>
    /// <param name="scale">伸缩率</param>
    /// <param name="flipX">纹理是否X向翻转</param>
    private int[] addQuad(tk2dSpriteDefinition sprData, Vector3 offset, Vector3 rot, float scale, bool flipX)
    {
      //--方向uv对应,0=bl,1=tl,2=tr,3=br
      var trimSize = sprData.GetUntrimmedBounds().size * scale;
      var long_2 = trimSize * 0.5f;
      // The corners stand upright with the bottom edge centred on the origin, ordered bottom-left,
      // top-left, top-right, bottom-right.
      var v_3 = new Vector3[]{
                new Vector3(-long_2.x, 0),
                new Vector3(-long_2.x, trimSize.y),
                new Vector3(long_2.x, trimSize.y),
                new Vector3(long_2.x, 0),
            };
      var n_3 = new Vector3[4];
      var uv_2 = new Vector2[4];

      //-- fbx帽子han向，须 +屏幕角度 -模型角度
      v_3[0] = v_3[0].rotateZ(-rot.z).rotateY(-rot.y + 45);
      v_3[1] = v_3[1].rotateZ(-rot.z).rotateY(-rot.y + 45);
      v_3[2] = v_3[2].rotateZ(-rot.z).rotateY(-rot.y + 45);
      v_3[3] = v_3[3].rotateZ(-rot.z).rotateY(-rot.y + 45);

      v_3[0] = v_3[0] + offset;
      v_3[1] = v_3[1] + offset;
      v_3[2] = v_3[2] + offset;
      v_3[3] = v_3[3] + offset;
      n_3[0] = Vector3.up;
      n_3[1] = n_3[0];
      n_3[3] = n_3[0];
      n_3[2] = n_3[0];
      // For example, the third quad (_quadCount 2) gives offI 8 and triangles {8,9,11} and
      // {9,10,11}.
      int offI = _quadCount << 2;
      var i_6 = new int[] { offI, 1 + offI, 3 + offI, 1 + offI, 2 + offI, 3 + offI };
      _quadCount++;
      //fliped X的UV
      var uvIndx = _uvI[0];
      var rawUV = sprData.uvs;
      if (flipX)
      {
        uv_2[0] = rawUV[uvIndx[3]];
        uv_2[1] = rawUV[uvIndx[2]];
        uv_2[2] = rawUV[uvIndx[1]];
        uv_2[3] = rawUV[uvIndx[0]];
      }
      else
      {
        uv_2[0] = rawUV[uvIndx[0]];
        uv_2[1] = rawUV[uvIndx[1]];
        uv_2[2] = rawUV[uvIndx[2]];
        uv_2[3] = rawUV[uvIndx[3]];
      }
      _vBuf.AddRange(v_3);
      _iBuf.AddRange(i_6);
      _nBuf.AddRange(n_3);
      _uvBuf.AddRange(uv_2);
      // Returns the quad's four vertex indices (offI to offI+3), which updateWaterObjs later
      // moves.
      return new int[] { i_6[0], i_6[1], i_6[4], i_6[5] };
    }

    /// <summary>
    /// 更新所有水面物
    /// </summary>
    private void updateWaterObjs(Vector3 chasePos)
    {
      // This is integer halving, so a size of 21 gives 10.
      var halfSize = _waterSize >> 1;
      var bottomLeft = chasePos;
      bottomLeft.x -= halfSize;
      bottomLeft.z -= halfSize;
      var topRight = chasePos;
      topRight.x += halfSize;
      topRight.z += halfSize;
      var objLen = _objList.Count;
      for (int i = 0; i < objLen; i++)
      {
        var obj = _objList[i];
        // Each axis moves at most one _waterSize per call. At Start (centre 0, size 20), a tile at
        // x 15 exceeds 10 and becomes -5, recentering the grid built from the origin.
        if (obj._pos.x > topRight.x)
          obj._pos.x -= _waterSize;
        else if (obj._pos.x < bottomLeft.x)
          obj._pos.x += _waterSize;
        if (obj._pos.z > topRight.z)
          obj._pos.z -= _waterSize;
        else if (obj._pos.z < bottomLeft.z)
          obj._pos.z += _waterSize;
        var len = obj._iBuf.Length;
        for (int k = 0; k < len; k++)
        {
          var ii = obj._iBuf[k];
          this._meshPts[ii] = this._meshPts_ori[ii] + obj._pos;
          // Every piece is raised by the centre's height, which Update sets to _offset.y.
          this._meshPts[ii].y += chasePos.y;
        }
      }
      // The whole array is written back, and bounds are recomputed so culling follows the moved
      // vertices.
      this._meshFilter.sharedMesh.vertices = this._meshPts;
      this._meshFilter.sharedMesh.RecalculateBounds();
    }

    private void Update()
    {
      //-- 安全检查
      if (_meshFilter == null)
        return;

      if (_chaseTrans != null)
      {
        var chasePos = this._chaseTrans.position + this._offset;
        // Only x and z follow the target; the height stays at _offset.y.
        chasePos.y = this._offset.y; //-- 高度不变
        updateWaterObjs(chasePos);
      }
      else
        updateWaterObjs(this._offset);
    }
  }
  #region 战斗常用结构
  /// <summary>
  /// Plain data describing one attack: target, hit type and whether it is fatal.
  /// </summary>
  public class HitState
  {
    /// <summary>攻击目标 </summary>
    public Game_Role target;
    /// <summary>攻击类型 </summary>
    public eHitType _hitType;
    /// <summary>是否致命攻击(静止动画用) </summary>
    public bool _isFatal;
  }
  #endregion
}
