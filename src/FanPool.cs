/*
 * Specializes MonoBehaviourPool for Fan, passing 16, "Fan" and a scene path.
 */
using UnityEngine;

public class FanPool : MonoBehaviourPool<Fan>
{
	public FanPool()
		:base(16, "Fan", "/Root/#[Instancied]")
	{
		
	}
}
