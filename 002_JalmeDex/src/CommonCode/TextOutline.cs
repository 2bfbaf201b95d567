/*
 * Expands each glyph triangle of a UI graphic outward and packs outline data into extra vertex
 * channels for a custom outline shader. Awake makes sure the graphic uses that shader, asks the
 * Canvas to pass TexCoord1-3, Normal and Tangent, and sends the shadow settings to the material
 * once. On each mesh rebuild, ModifyMesh reads the triangle stream, and ProcessVertices handles it
 * three vertices at a time. CalcPosAndUV moves each vertex away from its triangle's centre and
 * shifts its UV by the matching amount, so the glyph image stays in place while the quad grows.
 * The mesh is then rebuilt from the edited list.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
	public class TextOutline : BaseMeshEffect
	{
		/// <summary>
		/// Awake replaces the material unless it already uses a shader with exactly this name.
		/// </summary>
		private const string c_strShaderName = "Custom/UI/TextOutline";

		/// <summary>
		/// Written into every vertex on each rebuild: r and g go into uv3, b and a into tangent.z
		/// and tangent.w.
		/// </summary>
		[SerializeField]
		private Color	m_colorOutline = Color.white;

		[SerializeField]
		private Color	m_colorShadow = new Color(0, 0, 0, 0.3f);

		/// <summary>
		/// Vertices move by twice this value on each axis; 0 makes ModifyMesh leave the mesh
		/// untouched.
		/// </summary>
		[SerializeField]
		[Range(0, 20)]
		private int		m_nOutlineWidth;

		[SerializeField]
		private Vector2	m_vecShadowPos = Vector2.zero;

		[SerializeField]
		private bool	m_bShadowWithOutline;


		/// <summary>
		/// Created on first use through VetexList and reused by every ModifyMesh call;
		/// GetUIVertexStream overwrites its contents each time.
		/// </summary>
		private List<UIVertex>	m_listVetex;

		//---------------------------------------------
		// Properties
		//---------------------------------------------
		public Color OutlineColor
		{
			get{ return m_colorOutline; }
			set{ m_colorOutline = value; }
		}

		/// <summary>
		/// These setters only store the value. Shadow values reach the material only in Awake.
		/// Outline colour and width take effect at the next mesh rebuild.
		/// </summary>
		public Color ShadowColor
		{
			get{ return m_colorShadow; }
			set{ m_colorShadow = value; }
		}


		public int OutlineWidth
		{
			get{ return m_nOutlineWidth; }
			set{ m_nOutlineWidth = value; }
		}

		public Vector2 ShadowPos
		{
			get{ return m_vecShadowPos; }
			set{ m_vecShadowPos = value; }
		}
		public bool IsShadowWithOutline
		{
			get{ return m_bShadowWithOutline; }
			set{ m_bShadowWithOutline = value; }
		}

		private List<UIVertex> VetexList
		{
			get
			{
				if( m_listVetex == null )
				{
					m_listVetex = new List<UIVertex>();
				}
				
				return m_listVetex;
			}
		}

		//---------------------------------------------
		// BaseMeshEffect
		//---------------------------------------------
		protected override void Awake()
		{
			base.Awake();

			if( graphic != null )
			{
				// Each component whose material is missing or uses a different shader gets its own
				// new Material.
				if( graphic.material == null || graphic.material.shader.name.Equals(c_strShaderName) == false )
				{
					Shader	shaderOutline = Shader.Find(c_strShaderName);
					graphic.material = new Material(shaderOutline);
				}
				
				// 让Canvas把自定义信道数据传到VertexHelper
				if(graphic.canvas != null)
				{
					// The five channels carry the uv1, uv2, uv3, normal and tangent data that
					// ProcessVertices writes. Each test uses the flags read once here, and OR-ing
					// in a flag that is already set changes nothing.
					AdditionalCanvasShaderChannels	channelsCurrent = graphic.canvas.additionalShaderChannels;
					AdditionalCanvasShaderChannels	channelsAdd = AdditionalCanvasShaderChannels.TexCoord1;
					if( (channelsCurrent & channelsAdd) != channelsAdd )
					{
						graphic.canvas.additionalShaderChannels |= channelsAdd;
					}
					channelsAdd = AdditionalCanvasShaderChannels.TexCoord2;
					if( (channelsCurrent & channelsAdd) != channelsAdd )
					{
						graphic.canvas.additionalShaderChannels |= channelsAdd;
					}
					channelsAdd = AdditionalCanvasShaderChannels.TexCoord3;
					if( (channelsCurrent & channelsAdd) != channelsAdd )
					{
						graphic.canvas.additionalShaderChannels |= channelsAdd;
					}
					channelsAdd = AdditionalCanvasShaderChannels.Normal;
					if( (channelsCurrent & channelsAdd) != channelsAdd )
					{
						graphic.canvas.additionalShaderChannels |= channelsAdd;
					}
					channelsAdd = AdditionalCanvasShaderChannels.Tangent;
					if( (channelsCurrent & channelsAdd) != channelsAdd )
					{
						graphic.canvas.additionalShaderChannels |= channelsAdd;
					}
				}

				// Shadow settings are set on the material only here, so later changes to the
				// fields do not reach it.
				graphic.material.SetColor("_ShadowColor", m_colorShadow);
				graphic.material.SetFloat("_ShadowPosX", m_vecShadowPos.x);
				graphic.material.SetFloat("_ShadowPosY", m_vecShadowPos.y);
				graphic.material.SetInt("_ShadowWithOutline", m_bShadowWithOutline?1:0);
				// Marks vertices dirty so ModifyMesh runs again with the current outline settings.
				Refresh();
			}

			// A sibling Text is hidden at once. The 0.01-second callback turns it back on, but
			// only if the component still exists at that point.
			Text	text = transform.GetComponent<Text>();
			if( text != null )
			{
				text.enabled = false;
				Ex.delayCallAbsLite(0.01f, ()=>
				                    { 
					if( text != null )
					{
						text.enabled = true;
					}
				}
				                    ); 
			}

		}

		private void Refresh()
		{
			graphic.SetVerticesDirty();
		}

		/// <summary>
		/// Does nothing while inactive or while width is 0. Otherwise it replaces the whole mesh
		/// with the edited triangle list.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh)
		{
			if( !IsActive() || m_nOutlineWidth == 0 )
			{
				return;
			}

			vh.GetUIVertexStream(VetexList);

			ProcessVertices();

			// The list holds separate triangles, three vertices each, so it goes back in as a
			// triangle stream, not as quads.
			vh.Clear();
			vh.AddUIVertexTriangleStream(VetexList);
		}

		private void ProcessVertices()
		{
			// Visits complete triangles only. With fewer than 3 vertices, count is negative and
			// the loop never runs.
			for(int index = 0, count = VetexList.Count-3; index <= count; index += 3)
			{
				UIVertex	tVertex_0 = VetexList[index + 0];
				UIVertex	tVertex_1 = VetexList[index + 1];
				UIVertex	tVertex_2 = VetexList[index + 2];

				// The triangle's bounding box; vecPosCenter is its centre. Each vertex is pushed
				// away from this centre on x and y.
				float	fGap_0 = Min(tVertex_0.position.x, tVertex_1.position.x, tVertex_2.position.x);
				float	fGap_1 = Min(tVertex_0.position.y, tVertex_1.position.y, tVertex_2.position.y);
				float	fGap_2 = Max(tVertex_0.position.x, tVertex_1.position.x, tVertex_2.position.x);
				float	fGap_3 = Max(tVertex_0.position.y, tVertex_1.position.y, tVertex_2.position.y);

				Vector2	vecPosCenter = new Vector2(fGap_0 + fGap_2, fGap_1 + fGap_3) * 0.5f;
				Vector2	vecTriX = Vector2.zero;
				Vector2	vecTriY = Vector2.zero;
				Vector2	vecUVX = Vector2.zero;
				Vector2	vecUVY = Vector2.zero;
				Vector2	vecPos0 = tVertex_0.position;
				Vector2	vecPos1 = tVertex_1.position;
				Vector2	vecPos2 = tVertex_2.position;

				// Whichever of edges v0→v1 and v1→v2 is more horizontal becomes the X edge, and
				// the other becomes the Y edge. Example: v0=(0,0), v1=(10,0), v2=(10,20) gives
				// |dot| 1 against 0, so triX=(10,0) and triY=(0,20). The UV steps along those same
				// edges are kept.
				if( Mathf.Abs( Vector2.Dot((vecPos1 - vecPos0).normalized, Vector2.right) ) > Mathf.Abs( Vector2.Dot((vecPos2 - vecPos1).normalized, Vector2.right) ) )
				{
					vecTriX = vecPos1 - vecPos0;
					vecTriY = vecPos2 - vecPos1;
					vecUVX = tVertex_1.uv0 - tVertex_0.uv0;
					vecUVY = tVertex_2.uv0 - tVertex_1.uv0;
				}
				else
				{
					vecTriX = vecPos2 - vecPos1;
					vecTriY = vecPos1 - vecPos0;
					vecUVX = tVertex_2.uv0 - tVertex_1.uv0;
					vecUVY = tVertex_1.uv0 - tVertex_0.uv0;
				}
				
				// The triangle's original UV bounds, taken before any vertex is moved, are stored
				// in uv1 and uv2 of all three vertices.
				Vector2	vecOriginMinUV = Min(tVertex_0.uv0, tVertex_1.uv0, tVertex_2.uv0);
				Vector2	vecOriginMaxUV = Max(tVertex_0.uv0, tVertex_1.uv0, tVertex_2.uv0);
				// The outline colour is split across two channels: (r,g) in uv3 and (b,a) in
				// tangent.zw. The width goes in normal.z.
				Vector2	vecOutLineColor = new Vector2(m_colorOutline.r, m_colorOutline.g);
				Vector4	vecOutLineColordirection = new Vector4(0, 0, m_colorOutline.b, m_colorOutline.a);
				Vector3	vecOutLineWidth = new Vector3(0, 0, m_nOutlineWidth);

				// The shift is twice the outline width: width 3 moves each vertex 6 units on each
				// axis.
				tVertex_0 = CalcPosAndUV(tVertex_0, m_nOutlineWidth << 1, vecPosCenter, vecTriX, vecTriY, vecUVX, vecUVY, vecOriginMinUV, vecOriginMaxUV);
				tVertex_0.uv3 = vecOutLineColor;
				tVertex_0.tangent = vecOutLineColordirection;
				tVertex_0.normal = vecOutLineWidth;

				tVertex_1 = CalcPosAndUV(tVertex_1, m_nOutlineWidth << 1, vecPosCenter, vecTriX, vecTriY, vecUVX, vecUVY, vecOriginMinUV, vecOriginMaxUV);
				tVertex_1.uv3 = vecOutLineColor;
				tVertex_1.tangent = vecOutLineColordirection;
				tVertex_1.normal = vecOutLineWidth;

				tVertex_2 = CalcPosAndUV(tVertex_2, m_nOutlineWidth << 1, vecPosCenter, vecTriX, vecTriY, vecUVX, vecUVY, vecOriginMinUV, vecOriginMaxUV);
				tVertex_2.uv3 = vecOutLineColor;
				tVertex_2.tangent = vecOutLineColordirection;
				tVertex_2.normal = vecOutLineWidth;

				VetexList[index + 0] = tVertex_0;
				VetexList[index + 1] = tVertex_1;
				VetexList[index + 2] = tVertex_2;
			}
		}

		/// <summary>
		/// Returns a copy of the vertex with its new position, shifted uv0, and uv1/uv2 set to the
		/// original UV bounds.
		/// </summary>
		private static UIVertex CalcPosAndUV(UIVertex vertex, int nOutLineWidth, Vector2 vecPosCenter, Vector2 vecTriX, Vector2 vecTriY, Vector2 vecUVX, Vector2 vecUVY, Vector2 vecOriginMinUV, Vector2 vecOriginMaxUV)
		{
			// 记录自身的位置
			Vector3	pTempPos = vertex.position;

			// 外扩/内缩 坐标
			int	nW = vertex.position.x > vecPosCenter.x ? nOutLineWidth : -nOutLineWidth;
			// A coordinate that equals the centre is not greater than it, so that vertex moves by
			// the negative amount.
			int	nH = vertex.position.y > vecPosCenter.y ? nOutLineWidth : -nOutLineWidth;
			pTempPos.x += nW;
			pTempPos.y += nH;
			vertex.position = pTempPos;

			// 外扩/内缩 UV
			Vector2	vecTempUV = vertex.uv0;
			// UV per unit of length along the edge, times the move, with the sign set by the
			// edge's direction. Example: triX=(10,0), uvX=(0.1,0), nW=4 gives uv0 += (0.04,0).
			vecTempUV += (vecUVX / vecTriX.magnitude) * nW * (Vector2.Dot(vecTriX, Vector2.right) > 0 ? 1 : -1);
			vecTempUV += (vecUVY / vecTriY.magnitude) * nH * (Vector2.Dot(vecTriY, Vector2.up) > 0 ? 1 : -1);
			vertex.uv0 = vecTempUV;

			vertex.uv1 = vecOriginMinUV;
			vertex.uv2 = vecOriginMaxUV;

			return vertex;
		}

		/// <summary>
		/// Min and Max of three values; the Vector2 versions work on x and y separately.
		/// </summary>
		private static float Min(float fA, float fB, float fC)
		{
			return Mathf.Min(Mathf.Min(fA, fB), fC);
		}
		private static Vector2 Min(Vector2 vecA, Vector2 vecB, Vector2 vecC)
		{
			return new Vector2(Min(vecA.x, vecB.x, vecC.x),
			                   Min(vecA.y, vecB.y, vecC.y));
		}
		
		private static float Max(float fA, float fB, float fC)
		{
			return Mathf.Max(Mathf.Max(fA, fB), fC);
		}
		private static Vector2 Max(Vector2 vecA, Vector2 vecB, Vector2 vecC)
		{
			return new Vector2(Max(vecA.x, vecB.x, vecC.x),
			                   Max(vecA.y, vecB.y, vecC.y));
		}
	}
}
