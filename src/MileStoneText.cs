/*
 * Pools the label components that GameOverScreen reserves and fills with milestone ring counts.
 */
using UnityEngine;

#pragma warning disable 169

public class MileStoneTextPool : MonoBehaviourPool<MileStoneText> {
	
	public MileStoneTextPool () : base(64, "MileStoneText", "/Root/#Screens/GameOver/#[Instancied]") {
	}
	
}

public class MileStoneText : MonoBehaviourInPool {
}
