/*
 * Each frame cancels the parent's rotation, so this object's world rotation stays equal to the
 * local rotation it had at Start.
 */
using UnityEngine;

public class BkgCameraGameObject : MonoBehaviour
{
#region members
	private Quaternion m_InitLocalRotation; 
#endregion
    #region methods

	public	void	Start()
	{
		m_InitLocalRotation = transform.localRotation;
	}
	public 	void	Update() 
	{
		if( null == transform.parent )
			return;
		
		transform.localRotation = Quaternion.Inverse(transform.parent.rotation) * m_InitLocalRotation;
    }
    #endregion methods
}
