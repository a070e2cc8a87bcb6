/*
 * Pools the mark components that GameOverScreen reserves and places along the milestone underline.
 */
using UnityEngine;

#pragma warning disable 169

public class MileStoneMarkPool : MonoBehaviourPool<MileStoneMark> {

	public MileStoneMarkPool () : base(64, "MileStoneMark", "/Root/#Screens/GameOver/#[Instancied]") {
	}

}

public class MileStoneMark : MonoBehaviourInPool {
}
