#define DEBUG_INFO
#if DEBUG_INFO && (UNITY_EDITOR || UNITY_DEBUG)
#define ENABLE_LOG
#endif
#define ENABLE_PROFILER


using UnityEngine;
using System.Collections.Generic;

public class Road : MonoBehaviour
{
	private const int mc_NbMesh                     = 200;
	private const int mc_OneSectionLen              = 7;
	private const int mc_RingLowFreqStartIndex      = 2500;
	private const float mc_RingLowFreqCoef          = 0.8f;
	private const float mc_SectionDistanceLOD       = 140;
	private const float mc_FarSectionFogEndDistanceOffset = 150;

	private const float mc_NightLen					= 6000;

	private const int mc_BeginTwist					= 1000;


	public  const int mc_SectionNbPointWidth        = 11; // 6 line width + 2 for left/right side

	public  const int mc_SplineIndexMaxJumpInLine   = 8000;
	public  const int mc_SlineIndexMaxSpeedFan      = 24000;
	public const float mc_JumpMaxOftY				=  4;

	private const int mc_BeginLineCount				= 200;
	

	private int m_CurSection;

	// Texture is Moon_1k_7301-3400.png
	public Material m_Material;

	// 1h/6 cycle 
	public AnimationCurve m_NightCurve;

	public float m_NightSunFlareBrightness = 0.9f; // on Ios value = 0.9f; 

	private float m_NightCoef=0;
	private float m_NightCycle=0;

	private GameObject m_HorizonGO;
	private GameObject m_CameraPlaneGO;

	private Color m_fogColorInit;
	private float m_fogEndDistanceInit;
	private float m_fogStartDistanceInit;

	public Color m_fogColorNight;
	private int m_MaterialFogEndPropertyID;

	private int m_ShaderColorID ;

	private Material m_CameraPlaneMaterial;
	private Color m_CameraPlaneColorInit;
	public Color m_CameraPlaneColorNight;
	
	private GameObject m_StarsParticleSystemGO;
	private Material m_StarsParticleSystemMaterial;
	private Color m_StarsParticleSystemColorInit;
	

	private bool  m_bTripleJumpForFirstRingDone;
	private int   m_LastFanSplineIndex;

	public static Road instance {get;protected set;}

	public static bool isShapeIcon()
	{
		return false;
	}

	private LensFlare m_SunFlare;
	private float m_SunFlareBrightnessInit;
	private float m_WallSca = 1;
	private Light m_Light;
	private Color m_LightColorInit;
	public Color m_LightColorNight;
	private float[] m_LightIntens = new float[]{1.0f,0.75f,0.5f,0.25f};
	private Vector3 m_LightDir;

	public float GetNightCoef()
	{
		return m_NightCoef;
	}

	public int GetShaderColorID()
	{
		return m_ShaderColorID;
	}

	private int m_SplineReadIndex;
	private int m_SplineWriteIndex;
	private List<SplinePt> m_SplinePt;

	private int m_AbsSplineWriteIndex;

	private List<SectionGameObject> m_GOs;
	private List<Section> m_Sections;

	private RingPool m_RingPool;
	private JumpPool m_JumpPool;
	private WallPool m_WallPool;
	private FanPool m_FanPool;

	static float ms_DelayColliderMS;
	static int   ms_ColliderNb;
	static float ms_DelaySectionUpdateMS;
	static int   ms_SectionUpdateNb;

	private MeshGenerationBuffer m_SectionPatchMgb; 
	private MeshGenerationBuffer m_SectionLowPatchMgb; 

	private MeshGenerationBuffer m_HoleSectionPatchMgb; 
	private MeshGenerationBuffer m_HoleSectionLowPatchMgb; 

	private bool m_bExitFillSpline;
	private bool m_bCompleteFillSpline;
	private SplineGenerator m_SplineGenerator;

	private bool m_bStarsPosFixed;

	private int ModSplinePtIndex(int i)
	{
		return (m_SplinePt.Count+i)%m_SplinePt.Count;
	}

	public void WriteSplinePt(SplinePt pt)
	{
		m_SplinePt[m_SplineWriteIndex] = pt;
		m_SplineWriteIndex = ModSplinePtIndex(m_SplineWriteIndex+1);

		m_AbsSplineWriteIndex ++ ;
	}

	public SplinePt ReadSplinePt(int n)
	{
		return m_SplinePt[ModSplinePtIndex(m_SplineReadIndex+n)];

	}

	protected void OnGUI()
	{
		if (Debug.isDebugBuild && MyDebug.ms_DebugDisplay>0)
		{
			GUILayout.Label (     
				"\n Avg collider:" + ms_DelayColliderMS/ms_ColliderNb + "ms Nb:" + ms_ColliderNb +
			    "\n Avg section update:" + ms_DelaySectionUpdateMS/ms_SectionUpdateNb + "ms Nb:"+ ms_SectionUpdateNb  +

				"AngY: "+  m_SplineGenerator.angY+
			   "\n CurSection:" + m_CurSection + " CurPtSpline Read:" + m_SplineReadIndex + "/" +  m_AbsSplineWriteIndex
				 + " Write:" + m_SplineWriteIndex+"NightCoef:"+m_NightCoef+"/"+m_NightCycle	
			    );
		}

	}

	public void CpuSplineAxis(int n, out Vector3 dirX, out Vector3 up)
	{
		if (n<0)
		{
			n = 0;
		}
					
		SplinePt p = ReadSplinePt(n);

		up = p.m_Up;
		Vector3 pos0 = p.m_Pos;
		
		Vector3 pos1 = ReadSplinePt(n+1).m_Pos;
		
		dirX 	= Vector3.Cross(up, pos1-pos0).normalized;
	}

	// experimental
	public void FindY(Vector3 pos)
	{
	}

	public void Awake()
	{
		instance = this;
	}


	public void OnDestroy()
	{
		instance = null;
	}

	private void Start() 
	{
		// save render settings
		m_fogEndDistanceInit = RenderSettings.fogEndDistance;
		m_fogStartDistanceInit = RenderSettings.fogStartDistance;
		m_fogColorInit = RenderSettings.fogColor;

		m_ShaderColorID = Shader.PropertyToID("_Color");
		
		m_HorizonGO = GameObject.Find("/Root/#MainCamera/Horizon");
		
		// camera plane
		m_CameraPlaneGO = GameObject.Find("/Root/#MainCamera/Plane");
		Renderer renderer = m_CameraPlaneGO.renderer;
		m_CameraPlaneMaterial = renderer.material;
		m_CameraPlaneColorInit = m_CameraPlaneMaterial.GetColor(m_ShaderColorID);
		
		
		// stars
		m_StarsParticleSystemGO = GameObject.Find("/Root/#MainCamera/Stars_ParticleSystem");
		renderer = m_StarsParticleSystemGO.particleSystem.renderer;
		m_StarsParticleSystemMaterial = renderer.material;
		m_StarsParticleSystemColorInit = m_StarsParticleSystemMaterial.GetColor(m_ShaderColorID);
		
		// sun
		m_SunFlare = (LensFlare)GameObject.Find("/Root/SunFlare").GetComponent(typeof(LensFlare)); 
		m_SunFlareBrightnessInit = m_SunFlare.brightness;
		
		// light
		m_Light = GameObject.Find("/Root/SunFlare").light; 
		m_LightColorInit = m_Light.color;
		m_LightDir = m_Light.transform.forward;

		m_MaterialFogEndPropertyID = Shader.PropertyToID("_FogEnd");
	

		Ring.CreateSawCircleMesh(false);
		Ring.CreateSawCircleMesh(true );

		m_RingPool = new RingPool();
		m_JumpPool = new JumpPool();
		m_WallPool = new WallPool();
		m_FanPool = new FanPool();

		ms_DelayColliderMS = 0;
		ms_ColliderNb = 0;

		CreateSectionPatchMgb();

		UnityEngine.Object refSection = Resources.Load("Section");
		UnityEngine.Object refJump = Resources.Load("Jump");
		UnityEngine.Object refWall = Resources.Load("Wall");
		
		CreateSpline();
		
		int NbSec = mc_NbMesh;
		
		m_GOs = new List<SectionGameObject>(NbSec);
		m_Sections = new List<Section>(NbSec);
		
		for (int i=0; i<NbSec; i++)
		{
			m_GOs.Add(CreateSectionGameObject(refSection));
		}
		
		for (int i=0; i<NbSec; i++)
		{
			m_Sections.Add(new Section(m_SectionPatchMgb , m_SectionLowPatchMgb,  m_GOs[i].m_GameObject));
		}

		Reset(true);
	}



	void OnEnable()
	{
		// active star 
		if (null!=m_StarsParticleSystemGO)
		{
			m_StarsParticleSystemGO.SetActive(true);
			m_StarsParticleSystemMaterial.SetColor(m_ShaderColorID, MyColorAlpha.black(0));
		}
		
		if (null!=m_HorizonGO)
		{
			m_HorizonGO.SetActive(true);
		}
		
		
	}



	void OnDisable()
	{
		// inactive star 
		if (null!=m_StarsParticleSystemGO)
		{
			m_StarsParticleSystemGO.SetActive(false);			
		}
		
		if (null!=m_HorizonGO)
		{
			m_HorizonGO.SetActive(false);
		}
		
	}

	public void SetPlaneColor(Color col)
	{
		m_CameraPlaneMaterial.SetColor(m_ShaderColorID , col);
	}

	public void ResetPlaneColor()
	{
		SetPlaneColor(m_CameraPlaneColorInit);
	}

	public void Reset(bool bFullReset)
	{
		
		MonoBehaviourPool<Ring>.instance.FreeAll();
		MonoBehaviourPool<Jump>.instance.FreeAll();
		MonoBehaviourPool<Wall>.instance.FreeAll();
		MonoBehaviourPool<Fan>.instance.FreeAll();
		
		m_NightCoef=0;
		m_NightCycle=0;
		ResetPlaneColor();
		m_StarsParticleSystemMaterial.SetColor(m_ShaderColorID, MyColorAlpha.black(0));

		if (!bFullReset)
		{
			UpdateFog(-1);
			return ;
		}
	
		m_bTripleJumpForFirstRingDone = false;
		m_LastFanSplineIndex = 0;
		m_CurSection = 0;
		
		m_SplineGenerator = new SplineGenerator();
		m_bExitFillSpline = false;
		m_bCompleteFillSpline = true;
		
		int tall = m_Sections.Count;
		
		m_SplineReadIndex = 0;
		m_SplineWriteIndex = 0;
		
		m_AbsSplineWriteIndex = 0;
		FillSpline();
		
		for(int i=0;i<tall;i++)
		{
			FillSpline();
			
			UpdateSection(i);
			
			if (i>10)
			{
				AddRandomRingOnLastSection();
			}
			
			m_CurSection ++;
			m_SplineReadIndex += mc_OneSectionLen;
		}

		Section.ms_CameraPos = m_SplinePt[0].m_Pos;
		Section.ms_CameraForward = Vector3.forward;

		UpdateFog(tall-1);

	}

	class SectionGameObject
	{
		public GameObject m_GameObject;
		public MeshCollider m_Collider;
		public MeshFilter m_MeshFilter;

		public SectionGameObject(GameObject go)
		{
			m_GameObject = go;
			
			m_MeshFilter = go.GetComponent<MeshFilter>();
			m_Collider = go.GetComponent<MeshCollider>();
		}
	}

	private SectionGameObject CreateSectionGameObject(UnityEngine.Object obj)
	{
		GameObject go = Instantiate(obj) as GameObject;
		go.transform.parent = transform;
		return new SectionGameObject(go);
	}

	private void CreateSectionPatchMgb()
	{

		Color col ;

		col = MyColorAlpha.white(1f);
		
		// standard mgb
		{
			for (int standardI=0; standardI<2; standardI++)
			{
				MeshGenerationBuffer  mgb = new MeshGenerationBuffer(); 
			
				int nbVertex = (mc_OneSectionLen+1) * mc_SectionNbPointWidth;
				int  nbTriangle = mc_OneSectionLen * (mc_SectionNbPointWidth-1) * 2 * 3;
				
				mgb.Prepare(nbVertex, nbTriangle);
				
				{
					for (int yi=0; yi<mc_OneSectionLen+1; yi++)
					{
					
						Vector3 xOffset = Vector3.zero;

						for (int xi=0; xi<mc_SectionNbPointWidth; xi++)
						{
							Vector3 pos = Vector3.right*(xi-mc_SectionNbPointWidth/2.0f)+xOffset;
						
							mgb.AddPoint(pos, (yi==0 || yi==mc_OneSectionLen) ?col*mc_RingLowFreqCoef : col);
							

							Vector2 uv = Vector2.up * yi *2;

							uv+= Vector2.right * Mathf.Abs((xi-5)*1.0f/5);
							
							mgb.AddPreviousUV(uv);


							if (xi>0 && yi>0)
							{
								int vertI =  mgb.GetVertexCount()-1;

								if (standardI!=0 && xi!=5 && xi!=6)
								{
									mgb.AddTriangle(vertI,         vertI, 		vertI);
									mgb.AddTriangle(vertI,         vertI, 		vertI);
								}
								else
								{
									mgb.AddTriangle(vertI-1,		vertI,		vertI-1-mc_SectionNbPointWidth);
									mgb.AddTriangle(vertI,			vertI-mc_SectionNbPointWidth,	vertI-1-mc_SectionNbPointWidth);

								}
							}	

				

						}

					}

				}			

				mgb.AllocatTangents(true);

				if (standardI==0)
				{
					m_SectionPatchMgb = mgb;
				}
				else
				{
					m_HoleSectionPatchMgb = mgb;
				}


				MeshGenerationBuffer  lowMgb = new MeshGenerationBuffer(); 
				
				// 3 egde only by copy
				// 1 center (inside 2 triaglences)
				// totals 6 vertex
				int lowNbVertex = 2*3;
				int lowNbTriangle = 3*2*2;
				
				lowMgb.Prepare(lowNbVertex, lowNbTriangle);
				
				for (int yi=0; yi<mc_OneSectionLen+1; yi+=mc_OneSectionLen)
				{
					Vector3 xOffset = Vector3.zero;

					// copy right-left and centernter point
					for (int xi=0; xi<3; xi++)
					{
						int globalX = yi * mc_SectionNbPointWidth;

						if (xi==1)
						{
							globalX+=5;
						}
						else if (xi==2)
						{
							globalX+=10;
						}


						lowMgb.AddPoint(m_SectionPatchMgb.m_vertices[globalX], col);
						lowMgb.AddPreviousUV(m_SectionPatchMgb.m_UVs[globalX]);
					}
					
				}
					

				// make triangle
				int lastLowVert = lowMgb.GetVertexCount()-1;
				
				lowMgb.AddTriangle(lastLowVert-1, lastLowVert, lastLowVert-1-3);
				lowMgb.AddTriangle(lastLowVert,   lastLowVert-3,   lastLowVert-1-3);
				
				lowMgb.AddTriangle(lastLowVert-2, lastLowVert-1,   lastLowVert-2-3);
				lowMgb.AddTriangle(lastLowVert-1, lastLowVert-1-3, lastLowVert-2-3);


				lowMgb.AllocatTangents(true);

				if (standardI==0)
				{				
					m_SectionLowPatchMgb=lowMgb;
				}

				else
				{
					m_HoleSectionLowPatchMgb=lowMgb;
				}
			}
		}
	}

	private void UpdateSectionMesh(Section section, int sectionStart)
	{

		// normal(standard) or holeed
		bool hasHole = section.m_HasHole;
		MeshGenerationBuffer  mgb ;		
		MeshGenerationBuffer  lowMgb;
		if (hasHole)
		{
			mgb = m_HoleSectionPatchMgb;		
			lowMgb = m_HoleSectionLowPatchMgb;
		}
		else
		{
			mgb = m_SectionPatchMgb;		
			lowMgb = m_SectionLowPatchMgb;
		}
		
		Vector3[] vertices =  mgb.m_vertices;
		Color[] colors =  mgb.m_colors;


		int vertI = 0;

		Color col = MyColorAlpha.white(1f);

		Vector3 sectPos = section.m_RefPos;

		for (int yi=0; yi<mc_OneSectionLen+1; yi++)
		{
			SplinePt splPt = ReadSplinePt(yi+sectionStart);
			Vector3 pos = splPt.m_Pos ;
			pos -= sectPos ;
			float size = splPt.m_SizeFactor;
			float curveFactor = splPt.m_CurveFactor;
			
			{
				Vector3 up ;
				Vector3 dirx;

				CpuSplineAxis(yi+sectionStart, out dirx, out up);
				
				Vector3 center = pos;
				for (int xi=0; xi<mc_SectionNbPointWidth; xi++)
				{
					Vector3 xOffset = dirx*((xi-5.0f)*size);
					Vector3 newPos=xOffset+center;

					vertices[vertI++] = newPos;
				}
				
			}
			
		}

		{
			// low section
			Vector3[] lowVertices =  lowMgb.m_vertices;
			lowVertices[0] = mgb.m_vertices[0];
			lowVertices[1] = mgb.m_vertices[5];
			lowVertices[2] = mgb.m_vertices[10];
			
			
			lowVertices[3] = mgb.m_vertices[mgb.GetVertexCount()-mc_SectionNbPointWidth];
			lowVertices[4] = mgb.m_vertices[mgb.GetVertexCount()-6];
			lowVertices[5] = mgb.m_vertices[mgb.GetVertexCount()-1];
	
			
			// recalculate tangent
			{
				for(int i=0;i<6;i+=3)
				{
					Vector3 mid = (lowVertices[i+0]+lowVertices[i+2])*0.5f;
					
					for (int j=0;j<3;j++)
					{
						int index = i+j;
						Vector3 d = mid-lowVertices[index];
						lowMgb.m_Tangents[index] = d.normalized;
						lowMgb.m_Tangents[index].w = d.magnitude;
					}
				}
			}
			
			
		
		}

		section.UpdateMesh(mgb, lowMgb);

	}

	
	private void CreateSpline()
	{
		// 200 *  6+1
		m_SplinePt = new List<SplinePt>(200*mc_OneSectionLen+7);
		
		SplinePt pt ;

		pt = new SplinePt();
		pt.Reset();
		
		for (int i=0;i<200*mc_OneSectionLen+7;i++)
		{		
			m_SplinePt .Add(pt);
		}


	}

	private void CallFillSpline()
	{
		
				FillSpline();

	}

	private void FillSpline()
	{
		int count = 0;
		
		if (!m_bCompleteFillSpline)
		{
			m_SplinePt.Clear();
			count = m_SplinePt.Capacity;
			
			m_SplineWriteIndex = 0;
			m_SplineReadIndex = 0;
			
			m_AbsSplineWriteIndex = 0;
		}
			
		SplineGenerator sp = m_SplineGenerator;
		

		// way-centre-point definition
		SplinePt pt ;
		pt.m_Up = Vector3.up;

		if (m_bCompleteFillSpline)
		{
			count = mc_OneSectionLen;
		}

		if (m_bExitFillSpline)
		{
			count = 0;
		}
		
		for (int i=0; i<count; i++)
		{
		
			pt.m_Pos = sp.p;
			
			pt.m_Up = (Vector3.up+Vector3.right*sp.upX).normalized ;


			pt.m_SizeFactor = sp.sizeFactor;
			pt.m_CurveFactor = 1;
			pt.m_bLine = (0<sp.lineCount);

			if (m_bCompleteFillSpline)
			{
				WriteSplinePt(pt);
			}
			

			if (1==sp.lineCount)
			{// end of line
				sp.lineCount = -Random.Range(1000,1500);

				sp.dstDownCoef = (Random.value<0.5f)? 0.4f : Random.Range(0.3f,0.4f);

			}

			else if (-1==sp.lineCount) // end of saw
			{
				sp.lineCount = Random.Range(300,500);
				
				sp.dstDownCoef = (Random.value<0.5f)? 0.7f : Random.Range(0.4f,0.7f);

			}
			
			if (sp.lineCount>0)
			{	
				sp.lineCount--;
			}
			else if(sp.lineCount<0)
			{
				sp.lineCount++;
			}
	

			float incY = sp.downCoef = Mathf.Lerp( sp.downCoef, sp.dstDownCoef, 0.03f);

			sp.dir.Normalize();
			sp.p += sp.dir; 
			sp.p += Vector3.forward*0.1f;
			sp.p += Vector3.down*incY;

		
			if (sp.lineCount>0)
			{
				// nothing to change on track
			}
			else
			{
				sp.cntAngY --;
				if (sp.cntAngY<0)
				{
					// calcul rand angY
					float value = 90;
					
					if (m_AbsSplineWriteIndex < 3500)
					{
						value *= 0.7f;
					}
					else if (m_AbsSplineWriteIndex<5000)
					{
						value *= 0.85f;
					}
					
					sp.prevDstAngY = sp.dstAngY;

					sp.dstAngY = sp.prevDstAngY+Random.Range(-value,value);
					

					int cntmin = 10;
					int cntmax = 30;
					if (m_AbsSplineWriteIndex >4000)
					{
						if ( ((m_AbsSplineWriteIndex>9000) && (Random.value<0.4f))  || (Random.value<0.3f) )
						{
							sp.dstAngY = sp.prevDstAngY + Random.Range(140,180)*MyMath.RandomSignFloat();
							
							cntmin = 40;
							cntmax = (m_AbsSplineWriteIndex>13000)? 80 : 60 ;
						}
						else
						{
							sp.dstAngY = sp.prevDstAngY + Random.Range(10,45)*MyMath.RandomSignFloat();
							
							cntmin = 5;
							cntmax = (m_AbsSplineWriteIndex>13000)? 15 : 25 ;
						}
					}
					
					cntmin *= mc_OneSectionLen;
					cntmax *= mc_OneSectionLen;
					sp.cntAngY = sp.initCntAngY = Random.Range(cntmin,cntmax);
				}
				else
				{
					sp.angY = Mathf.Lerp( sp.dstAngY, sp.prevDstAngY,sp.cntAngY/(float)sp.initCntAngY);
				}

				sp.dir = Quaternion.AngleAxis(sp.angY, Vector3.up)*Vector3.forward;



				if (m_AbsSplineWriteIndex>mc_BeginTwist)
				{
					sp.inc_upX += Random.Range(-0.001f,0.001f)*3;
					sp.inc_upX = Mathf.Clamp(sp.inc_upX, -0.1f, 0.1f);

					sp.upX += sp.inc_upX;	
					sp.upX = Mathf.Clamp(sp.upX, -0.6f, 0.6f);

				}
			}


			if (pt.m_bLine && m_AbsSplineWriteIndex>mc_BeginLineCount)
			{
			if (sp.cntSizeFactor==0)
			{
				sp.cntSizeFactor = Random.Range(21,42);

				if (Random.value<0.5f)
				{
					if (Random.value<0.4f)
					{
						sp.incSizeFactor = Random.Range(-0.3f,0);
					}
					else
					{
						sp.incSizeFactor = Random.Range(0.1f,0.3f);
					}
					sp.incSizeFactor*=0.2f;
					sp.incSizeFactor = Mathf.Clamp(sp.incSizeFactor, -0.02f, 0.02f);
				}
				else
				{
					sp.incSizeFactor = 0;
				}
			}

			if (sp.cntSizeFactor>0)
			{
				sp.cntSizeFactor--;
				sp.sizeFactor +=sp.incSizeFactor;		

				sp.incSizeFactor*=1.1f;
			}

			sp.sizeFactor = Mathf.Clamp(sp.sizeFactor, 0.5f, 1);
			}else
			{
				sp.sizeFactor = 1;
			}
		}
		

		
		m_bExitFillSpline = false;
		
		if (!m_bCompleteFillSpline)
		{
			m_SplineWriteIndex = ModSplinePtIndex(count);
			m_AbsSplineWriteIndex=m_SplineWriteIndex;		
		}
	}

	public Vector3 GetCirclePos(int index)
	{
		Ring[] ringArray = MonoBehaviourPool<Ring>.instance.GetArray();
		if (index<0 || index >= ringArray.Length)
		{
			return Vector3.zero;
		}
		
		return MonoBehaviourPool<Ring>.instance.GetArray() [index].m_Pos;
	}
	
	public int FindCircle(int startIndex, Vector3 startPos, Vector3 endPos)
	{
		Vector3 pos = (startPos+endPos)*0.5f;

		float distMax = Mathf.Max( (endPos-startPos).magnitude, 15) ;

		distMax *= distMax;
		
		startIndex = Mathf.Max(0, startIndex);
		Ring[] ringArray = MonoBehaviourPool<Ring>.instance.GetArray();

		for (int i=startIndex; i<ringArray.Length; i++)
		{
			if (!ringArray[i].IsActive())
			{
				continue;
			}

			Ring ring = ringArray[i];

			if (ring.m_bDone)
			{
				continue;
			}

			float d = (ring.m_Pos-pos).sqrMagnitude;
			if (d>distMax)
			{
				continue;
			}

			Vector3 locStart = ring.m_WorldToLocal.MultiplyPoint3x4(startPos);

			Vector3 locEnd = ring.m_WorldToLocal.MultiplyPoint3x4(endPos);

			if ( (locStart.z>float.Epsilon && locEnd.z>float.Epsilon) 
			    || (locStart.z<-float.Epsilon && locEnd.z<-float.Epsilon) )
			{
				continue;
			} 

			Vector3 dir = (locEnd-locStart).normalized;

			Vector3 projectedPos = locEnd-locEnd.z/dir.z * dir;

			if (dir.z==0 )
			{
				projectedPos = locEnd;
			}
			
			if (projectedPos.magnitude <= ring.m_Radius)
			{
				// collide
				ring.m_bDone = true;
				return i;

				
			}
			
		}

		return -1;
	}

	public bool IsNearCameraWall(float distMin)
	{
		Vector3 cameraPos = MainCamera.instance.transform.position;

		
		MonoBehaviourPool<Wall> wallPool = MonoBehaviourPool<Wall>.instance;
		Wall[] wallArray = wallPool.GetArray();
		for (int i=0, tall = wallArray.Length; i<tall; i++)
		{
			if (!wallArray[i].IsActive())
			{
				continue;
			}

			Vector3 wallPos = wallArray[i].transform.position;
			
			float yDist = cameraPos.y-wallPos.y;
			
			if ( 	yDist <= distMin
			    && Mathf.Abs(yDist)<=distMin
			    && Mathf.Abs(wallPos.z-cameraPos.z) <=distMin)
			{
				return true;
			}
			
		}

		return false;
	}

	private void FreeInvisibleRings(float dY)
	{
		Vector3 cameraPos = MainCamera.instance.transform.position;

		Vector3 ballPos = Ball.instance.transform.position;
		float now = Time.time;
		
		Ring[] ringArray = MonoBehaviourPool<Ring>.instance.GetArray();
		for (int i=0; i<ringArray.Length; i++)
		{
			if (!ringArray[i].IsActive())
			{
				continue;
			}

			Ring ring = ringArray[i];

			if (ring.m_bDone)
			{
				if (ring.m_ToBallStartTime==0)
				{
					ring.m_ToBallStartTime = now;
				}

				ring.m_Pos = Vector3.Lerp(ring.m_Pos, ballPos, 0.5f) ;
				ring.m_Scale = Vector3.Lerp(ring.m_Scale, Vector3.zero, 0.5f) ;

				float t  = now - ring.m_ToBallStartTime;

				// 5 frame back
				if (t>1.0f/60*5)
				{
					ring.m_ToBallStartTime = -1;
					Ball.instance.AddScoreRing();
					MonoBehaviourPool<Ring>.instance.TryFree(ring);
				}
			}
			else if (ring.transform.position.y-cameraPos.y >= dY)
			{
				MonoBehaviourPool<Ring>.instance.TryFree(ring);
			}
		}
	}

	private void FreeInvisibleJumpsAndWall(float dY)
	{
		Vector3 cameraPos = MainCamera.instance.transform.position;
		
		MonoBehaviourPool<Jump> jumpPool = MonoBehaviourPool<Jump>.instance;
		Jump[] jumpArray = jumpPool.GetArray();
		for (int i=0, tall = jumpArray.Length; i<tall; i++)
		{
			if (!jumpArray[i].IsActive())
			{
				continue;
			}
			
			if (jumpArray[i].transform.position.y-cameraPos.y >= dY)
			{
				jumpPool.TryFree(jumpArray[i]);
			}
		}
		
		MonoBehaviourPool<Wall> wallPool = MonoBehaviourPool<Wall>.instance;
		Wall[] wallArray = wallPool.GetArray();
		for (int i=0, tall = wallArray.Length; i<tall; i++)
		{
			if (!wallArray[i].IsActive())
			{
				continue;
			}
			
			if (wallArray[i].transform.position.y-cameraPos.y >= dY)
			{
				wallPool.TryFree(wallArray[i]);
			}
		}
		
		
		MonoBehaviourPool<Fan> fanPool = MonoBehaviourPool<Fan>.instance;
		Fan[] fanArray = fanPool.GetArray();
		for (int i=0, tall = fanArray.Length; i<tall; i++)
		{
			if (!fanArray[i].IsActive())
			{
				continue;
			}
			
			if (fanArray[i].transform.position.y-cameraPos.y >= dY)
			{
				fanPool.TryFree(fanArray[i]);
			}
		}
		
		
	}

	private void AddRandomWallOnLastSection()
	{
		SplinePt sp = ReadSplinePt(0);

		if (!sp.m_bLine)
		{
			return;
		}

		int nb = mc_OneSectionLen;
		bool left = (Random.value<0.5f);
		for (int j=0, tall=nb ; j<tall; j+=4)
		{
			int i = j;
			
			SplinePt sp2 = ReadSplinePt(i);
			if (sp2.m_SizeFactor<0.9f)
			{
				continue;
			}
			
			Wall wall = MonoBehaviourPool<Wall>.instance.Reserve();
			if (null == wall)
			{
				break;
			}
			
			m_WallSca  = (m_WallSca+0.5f)%30.0f;
			
			float height = Mathf.Clamp(m_WallSca+1, 5, 20);
			
			Vector3 dirX, up;
			CpuSplineAxis(i,out dirX, out up);
			
			SplinePt p = ReadSplinePt(i);
			Vector3 pos0 = p.m_Pos ;
			
			Vector3 pos1 = ReadSplinePt(i+1).m_Pos ;
			
			Vector3 dir =   pos1-pos0;
			
			SplinePt p2 = ReadSplinePt(i);
			float sizeFactor =  p2.m_SizeFactor;
			
			dir.Normalize();
			Transform wallTransform = wall.transform;
			
			wallTransform.localRotation = Quaternion.LookRotation(dir, up)*Quaternion.AngleAxis(90, Vector3.up)*Quaternion.AngleAxis(-45, Vector3.forward);
			
			Vector3 sca = Vector3.one;

			sca.y = height;
			sca.x=sca.z = 0.3f ;
			
			
			Vector3 newPos=Vector3.zero;
			
			int xi;
			if (left)
			{
				xi = 0;
			}
			else
			{
				xi = 10;
			}
			
			newPos += dirX*((xi-5.0f)*sizeFactor) + pos0;
			
			Vector3 curAxi = Vector3.up*(height*0.5f);
			
			newPos += wallTransform.localRotation * curAxi;
			
			wallTransform.localPosition = newPos;
			wallTransform.localScale = sca ;
			
			left = !left;
			
		}
	}

	private bool AddRandomRingOnLastSection()
	{
		bool ringUncollidedJump = false;
		
		float mulRandom = 0.06f;
		if (ReadSplinePt(0).m_bLine)
		{
			mulRandom = 0.3f;
		}
		else
		{
			// diminish density of ring
			int tmpI = m_AbsSplineWriteIndex;
			while(tmpI>mc_RingLowFreqStartIndex)
			{
				tmpI -= mc_RingLowFreqStartIndex;
				mulRandom *=mc_RingLowFreqCoef;
			}
			
			mulRandom = Mathf.Max(mulRandom, 0.02f);
			
			
			// rare saw
			if (mulRandom<0.04f && (Random.value<0.2f) )
			{
				mulRandom = 0.10f;
			}
			
		}
		
		
		if (Random.value > mulRandom)
		{
			return ringUncollidedJump;
		}
		
		if (MonoBehaviourPool<Ring>.instance.GetNbFree() <=0)
		{
			return ringUncollidedJump;
		}
		
		if (MonoBehaviourPool<Jump>.instance.GetNbFree()<=0)
		{
			return ringUncollidedJump;
		}
		
		// choose first track...(rand)
		int i = Random.Range(0,mc_OneSectionLen/2);
		
		bool bLine =  ReadSplinePt(i).m_bLine;
		
		
		if ((!bLine)  
		    || (Random.value<0.15f) )
		{
			ringUncollidedJump = true;
			
			// create ring
			Ring ring = MonoBehaviourPool<Ring>.instance.Reserve();
			
			
			Vector3 dirX, up;
			CpuSplineAxis(i,out dirX, out up);
		
			SplinePt p = ReadSplinePt(i);
			Vector3 pos1 = p.m_Pos ;
			
			Vector3 pos2 = ReadSplinePt(i+1).m_Pos ;
			
			Vector3 dir =   pos2-pos1;
			
			p = ReadSplinePt(i);
			float sizeFactor =  p.m_SizeFactor;
			
			float sca = 1; 
			
			dir.Normalize();
			ring.m_Rot = Quaternion.LookRotation(dir, up);
			
			
			
			if (bLine)
			{
				
				pos1 += dirX*Random.Range(-10.0f,10.0f)*0.5f * sizeFactor;
				sca = 0.25f;
				
			}
			else
			{
				pos1 += Vector3.up*16;
			}
			
			
			ring.m_Pos = pos1;
			
			// no optimise -can't compute by transform (thanks shear matrix!)
			ring.m_AxisZ = dir;
			ring.m_AxisX = ring.m_Rot*Vector3.right;
			
			ring.m_Scale = Vector3.one*sca;

			ring.m_AnimIndex = (bLine)? 0 : i;
			
			Matrix4x4 tmpMat = Matrix4x4.TRS(pos1, ring.m_Rot, Vector3.one);
			ring.m_WorldToLocal = tmpMat.inverse;
			
			ring.m_Radius = 10*sca;
			ring.transform.position = pos1;
		}
		
		if ((!ringUncollidedJump) && bLine  && ((m_AbsSplineWriteIndex- m_LastFanSplineIndex)>mc_OneSectionLen*2) )
		{
			int span = mc_SlineIndexMaxSpeedFan;
			
			
			float chance =  Mathf.Lerp(0.05f, 0.1f, (m_AbsSplineWriteIndex -7799) /(float)span);
			if (m_AbsSplineWriteIndex>7799
			    && Random.value<chance)
			{
				
				// rotating fan
				Fan fan = MonoBehaviourPool<Fan>.instance.Reserve();
				if (null != fan)
				{
					m_LastFanSplineIndex = m_AbsSplineWriteIndex;
					
					Vector3 dirX, up;

					CpuSplineAxis(i,out dirX, out up);

					SplinePt p = ReadSplinePt(i);

					Vector3 pos1 = p.m_Pos ;
					
					Vector3 pos2 = ReadSplinePt(i+1).m_Pos ;
					
					Vector3 dir =   pos2-pos1;
					
					
					fan.m_AxisZ = dir;
					
					fan.m_Rot = Quaternion.LookRotation(dir, up);
					
					float coef = (m_AbsSplineWriteIndex*1.0f/mc_SlineIndexMaxSpeedFan);

					fan.m_RotSpeed = Random.Range(Mathf.Lerp(2,1.8f,coef),Mathf.Lerp(3,5,coef));
					
					if (Random.value>0.5f)
					{
						pos1+= Vector3.up*10;			
					}
					
					fan.transform.position = pos1;
				}
			}
			
			
		}
		
		if (!bLine ||   (bLine   &&  m_AbsSplineWriteIndex>mc_BeginLineCount ) )
		{
			if (!bLine ||   (bLine  
			                 && (Random.value<=(0.2f /Ball.instance.GetRigidBodyDragInitRefCoef() + m_AbsSplineWriteIndex*0.7f/mc_SplineIndexMaxJumpInLine) )))
			{
				int jumpCnt = 1;

				if (!bLine)
				{
					if (ringUncollidedJump && !m_bTripleJumpForFirstRingDone)
					{
						m_bTripleJumpForFirstRingDone = true;

						jumpCnt = 3;
					}

				}



				for (int sideI = 0; sideI<jumpCnt; sideI++)
				{

				// create jump
				Jump jump = MonoBehaviourPool<Jump>.instance.Reserve();
				
				int pI = i-24;		
				GameObject jumpObj = jump.gameObject;
				
				
				Vector3 dirX, up;
				CpuSplineAxis(pI,out dirX, out up);

				
				Vector3 dir = (ReadSplinePt(pI+1).m_Pos - ReadSplinePt(pI).m_Pos).normalized;
				Quaternion rot = Jump.ms_Rot;
				rot = Quaternion.LookRotation(dir, up)*rot;
				
				jumpObj.transform.localRotation = rot;
				
				Vector3 newPos=Vector3.zero;
				
				float jumpY = 0;
				
				float offsetX = 4.5f* ReadSplinePt(pI).m_SizeFactor;

					if (bLine)
					{					
						// line only
						float dCenter = offsetX;
						
						newPos += Random.Range(-dCenter, dCenter)*dirX;
					
						if (m_AbsSplineWriteIndex>6000
						    && Random.value<(0.4f*Mathf.Clamp01( (m_AbsSplineWriteIndex)/(float)mc_SlineIndexMaxSpeedFan)) )
						{
							// jump enhanced
							jumpY = mc_JumpMaxOftY/Random.Range(1,4);
						}
				    }
					else
					{
						// standard jump

						if (sideI==2)
						{
							newPos += -offsetX*dirX*0.5f;
						}
						else if (sideI==1)
						{							
							newPos += offsetX*dirX*0.5f;
						}
					}
				
				
				jumpObj.transform.position = ReadSplinePt(pI).m_Pos -ReadSplinePt(pI).m_Up*(0.1f - jumpY) + newPos;
				
				Vector3 scaVec = Vector3.one;
				
				if (jumpY>0)
				{
					scaVec.y = 1+jumpY/(30);
				}
				
				jumpObj.transform.localScale = scaVec;

					}
			}
			
		}
		
		return ringUncollidedJump;
	}



	// body camera will see
	private void UpdateFog(int index)
	{
	
		if (index>=0)
		{
			// hard bias to detect foggy coef
			float coefToGO =  Ball.instance.GetCoefAirToGameOver();
			
			// enhance a bit
			coefToGO*=1.5f;
			
			coefToGO = 0;
			float lightCoef = m_LightIntens[(int)m_NightCycle%m_LightIntens.Length];
			
			// rectilign fog 
			Vector3 camToSectionRef = m_Sections[index].m_RefPos - Section.ms_CameraPos;
			RenderSettings.fogEndDistance = Vector3.Lerp(camToSectionRef, camToSectionRef*0.6f, m_NightCoef).magnitude-mc_FarSectionFogEndDistanceOffset;
			
			Color fogCol =  Color.Lerp(m_fogColorInit, m_fogColorNight*lightCoef, m_NightCoef);
			fogCol = Color.Lerp(fogCol, Color.white, coefToGO);
			RenderSettings.fogStartDistance = m_fogStartDistanceInit - 1000*coefToGO;
			RenderSettings.fogColor = fogCol;
			m_Light.color = Color.Lerp(m_LightColorInit, m_LightColorNight*lightCoef, m_NightCoef);
			
			Game.instance.SetSubFlareBrightness(true, 1-m_NightCoef);
			
			
			// dirty solution for fog and  big wall texture ...we need increasing fog only in sky...
			float mat_FogEndDist = RenderSettings.fogEndDistance ;
			if (mat_FogEndDist<600)
			{
				mat_FogEndDist = 600;
			}
			m_GOs[index].m_GameObject.renderer.sharedMaterial.SetFloat(m_MaterialFogEndPropertyID, mat_FogEndDist);
			
			Color fog_backgroundCol = Color.Lerp(m_CameraPlaneColorInit, m_CameraPlaneColorNight*lightCoef, m_NightCoef);
			fog_backgroundCol = Color.Lerp(fog_backgroundCol, fogCol, coefToGO);

			
			m_CameraPlaneMaterial.SetColor(m_ShaderColorID, fog_backgroundCol);
			
			m_SunFlare.brightness = Mathf.Lerp(m_SunFlareBrightnessInit, m_NightSunFlareBrightness, m_NightCoef);

			
		}
		else
		{
			RenderSettings.fogStartDistance = m_fogStartDistanceInit;
			RenderSettings.fogEndDistance = m_fogEndDistanceInit;
			RenderSettings.fogColor = m_fogColorInit;

			
			m_Light.intensity = 1;
			m_Light.color = m_LightColorInit;
			
			m_CameraPlaneMaterial.SetColor(m_ShaderColorID, m_CameraPlaneColorInit);
			m_SunFlare.brightness = m_SunFlareBrightnessInit;

			
			Game.instance.SetSubFlareBrightness(true, 1);
		}



	}

	private void UpdateSection(int index)
	{
		long t0 = MyProfiler.GetTicks();

		SectionGameObject section = m_GOs[index];

		int sectionStart =0 ;

		
		int i = sectionStart;
		
		m_Sections[index].SetRefPos(ReadSplinePt(i).m_Pos);
		
		
		UpdateSectionMesh(m_Sections[index], sectionStart);
		
		m_Sections[index].SetupGameObject(section);

		



		ms_DelaySectionUpdateMS += MyProfiler.GetDelayMsSinceTicks(t0);
		ms_SectionUpdateNb ++;
	}


	private void FixStarsPos()
	{
		if (m_bStarsPosFixed)
		{
			return ;
		}

		ParticleSystem starsPS =  m_StarsParticleSystemGO.particleSystem;
		if (starsPS.particleCount>=starsPS.maxParticles)
		{
			m_bStarsPosFixed = true;
			
			// particle to right position
			ParticleSystem.Particle[] starsPSParticles=new ParticleSystem.Particle[starsPS.particleCount];
			Color starsStdColor = MyColorAlpha.white(0.5f);

			float distFromCam = m_CameraPlaneGO.transform.localPosition.z-50;

			float starCamDist = -distFromCam *0.5f;
			
			starsPS.GetParticles(starsPSParticles);			
			{
				Vector3 pos;
				for (int i=0; i<starsPSParticles.Length; i++)
				{

					// XY circular coord z from starCamdist to distFromCam*0.5f
					float angle = Random.Range(0, Mathf.PI*2);
					pos.x = Mathf.Cos(angle)*distFromCam;
					pos.y = Mathf.Sin(angle)*distFromCam;

					pos.z = Random.Range(starCamDist, distFromCam*0.3f);

					starsPSParticles[i].position=pos;

					Color col = starsPSParticles[i].color;
					Color lowCol = col * 0.5f;
					
					// color randomize some star
					col = Color.Lerp(col, starsStdColor, Random.Range(-0.3f, 0.5f));

					// dark star when aproxiamte camplane
					col = Color.Lerp(col, lowCol, (pos.z>0)? 0 : pos.z/starCamDist);
					
					starsPSParticles[i].color= col;				
				}
			}
			starsPS.SetParticles(starsPSParticles, starsPSParticles.Length);	
			
		}
		
	}


	private void Update()
	{
		if (ExitScreen.IsEnable())
		{
			return ;
		}

		int samplePoint= MyProfiler.StartPoint(false, "RoadUpdate");

		FixStarsPos();

		Section.ms_CameraPos = MainCamera.instance.transform.position;
		Section.ms_CameraForward = MainCamera.instance.transform.forward;

		
		// randomize night
		
		float nightCoef = (m_AbsSplineWriteIndex-mc_NightLen*0.65f)/mc_NightLen;
		
		
		
		m_NightCycle = Mathf.Max(0, (nightCoef)/2);
		nightCoef =	m_NightCurve.Evaluate(nightCoef);
		
		m_NightCoef = nightCoef;
		
		
		Color col = m_StarsParticleSystemColorInit;
		col.a = Mathf.Lerp(0, m_StarsParticleSystemColorInit.a, nightCoef);
		m_StarsParticleSystemMaterial.SetColor(m_ShaderColorID, col);
		
		FreeInvisibleRings(50f);
		FreeInvisibleJumpsAndWall(50f);

		// Calculate all camera->section distance and
		// compute maximum (top) section index
		int topSectionIndex = -1;
		float topSectionDist = -100;

		for (int i=0; i<m_GOs.Count; i++)
		{

			float dist = m_Sections[i].m_RefPos.y - Section.ms_CameraPos.y;
			
			if(dist>topSectionDist)
			{
				topSectionDist = dist;
				topSectionIndex = i;
			}

		}
		
		// is there free section?
		if (topSectionDist>=50.0f)
		{

			CallFillSpline();

			UpdateSection(topSectionIndex);
			
			UpdateFog(topSectionIndex);

			if (!AddRandomRingOnLastSection())
			{
				// wall only last section has not jumpAndRing
				AddRandomWallOnLastSection();
			}

			m_CurSection ++;
			m_SplineReadIndex = ModSplinePtIndex(m_SplineReadIndex+mc_OneSectionLen);
		}
		
		Section.UpdateGameObjectLOD(m_Sections, m_GOs);


		// debug camera same layer that ball only
		int ballLayer = gameObject.layer;
		Matrix4x4 ballWorldMatrix = transform.localToWorldMatrix;
		
		
		MyProfiler.StopPoint(samplePoint);
		return ;
	}               


	public struct SplinePt
	{
		public Vector3 m_Pos;
		public Vector3 m_Up;
		public float m_SizeFactor;
		public float m_CurveFactor;
		public bool  m_bLine;
		
		public void Reset()
		{
			m_Pos = Vector3.zero;
			m_Up = Vector3.up;
			m_SizeFactor=1;
			m_CurveFactor=0;
			m_bLine=false;
		}
	}
		
	private class Section
	{
		public Mesh m_Mesh ;
		public Mesh m_LowMesh ;
		
		public Vector3 m_RefPos;

		public bool  m_HasHole;

		public static Vector3 ms_CameraPos ;
		public static Vector3 ms_CameraForward ;
		private int m_MatTime;
		private Material m_FarMat;
		private Material m_Mat;



		public Section(MeshGenerationBuffer mgbPatch, MeshGenerationBuffer mgbLowPatch, GameObject go)
		{
			m_Mesh = new Mesh();
			m_Mesh.MarkDynamic();

			// high-res copy firstin mesh
			mgbPatch.CopyInMesh(m_Mesh ,false, true);
			
			m_LowMesh = new Mesh();
			m_LowMesh.MarkDynamic();

			// low-res copy in low mesh
			mgbLowPatch.CopyInMesh(m_LowMesh,false, true);
		}
		
		public void SetRefPos(Vector3 pos)
		{
			m_RefPos = pos;
		}

		public void UpdateMesh(MeshGenerationBuffer mgbPatch, MeshGenerationBuffer mgbLowPatch)
		{	
				
			// hi-res high-res
			m_Mesh.vertices= mgbPatch.m_vertices;
			m_Mesh.triangles = mgbPatch.m_triIndices;
			
			m_Mesh.RecalculateNormals();
			m_Mesh.RecalculateBounds();
			
			// low-res mesh		
			m_LowMesh.vertices= mgbLowPatch.m_vertices;
			m_LowMesh.tangents = mgbLowPatch.m_Tangents;
			m_LowMesh.triangles = mgbLowPatch.m_triIndices;
			
			m_LowMesh.RecalculateNormals();
			m_LowMesh.RecalculateBounds();
		}
		
		public void SetupGameObject(SectionGameObject go)
		{
			// LOD low mesh (tangent available for lut grid shader light only for low mesh)
			go.m_MeshFilter.mesh = m_LowMesh;
			if (Game.IsScreenShotMode())
			{
				// HighTexture only for screen shot mode
				
				go.m_GameObject.renderer.sharedMaterial.mainTexture.filterMode = FilterMode.Trilinear;

			}
			
			long t0 = MyProfiler.GetTicks();

			// Translate
			go.m_GameObject.transform.position = m_RefPos;
			
			// High-res section for collider

			go.m_Collider.sharedMesh = null;
			go.m_Collider.sharedMesh = m_Mesh;

			m_MatTime = 50;

			Road.ms_DelayColliderMS += MyProfiler.GetDelayMsSinceTicks(t0);
			Road.ms_ColliderNb ++;
		}

		public static void UpdateGameObjectLOD(List<Section> sections, List<SectionGameObject>gos )
		
		{
			
			{
				float dist;
				int nbSection = sections.Count;
				for (int i=0; i<nbSection; i++)
				{
					
					Section section =  sections[i];
					
					dist = ((section.m_RefPos-ms_CameraPos).sqrMagnitude);
					if (dist < mc_SectionDistanceLOD*mc_SectionDistanceLOD )
					{
						gos[i].m_MeshFilter.mesh = section.m_Mesh;
					}
					else
					{
						gos[i].m_MeshFilter.mesh = section.m_LowMesh;
					}
				}
			}
		}
	}
		


	private class SplineGenerator
	{
		
		
		public float incY ;
		public int cntAngY;
		public int initCntAngY;
		
		public float dstAngY;
		public float prevDstAngY;
		public float upX;
		public float inc_upX;
		
		public float incSizeFactor ;
		public int cntSizeFactor ;
		
		public Vector3 p= Vector3.zero;
		public Vector3 dir = Vector3.forward;
		public float angY=0.3f;
		public float sizeFactor = 1.0f;
		

		public int lineCount = mc_BeginLineCount ;
		

		public float downCoef = 0.2f;
		public float dstDownCoef = 0.7f;
		
	}
	
}
