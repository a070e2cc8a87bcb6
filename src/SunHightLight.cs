/*
 * Each frame, places this object from the camera's forward direction projected onto the XY plane:
 * x is mirrored and offset by 0.5, y is fixed at 1, and z keeps its start value.
 */
using UnityEngine;

public class SunHightLight : MonoBehaviour
{
	// Private
	Vector3		m_InitPos;

	////////////////////////////////////////////////////////////////
	

	// Constructor
	public SunHightLight()
	{
	}
	
	void Start()
	{ 
		m_InitPos = transform.localPosition;
	}
	
	void Update()
	{ 
		Vector3  pos = MainCamera.instance.transform.forward;
		
		pos.z = 0.0f; pos.Normalize();
		pos.x = -pos.x;
		pos.x += 0.5f;
		pos.y += 0.5f;
		pos.y = 1.0f;
		pos.z = m_InitPos.z;

		transform.localPosition = pos;
	}
}
