/*
 * Declares a component with no fields or methods of its own.
 */
using UnityEngine;

#pragma warning disable 169

public class PlayerName : MonoBehaviour {
}
