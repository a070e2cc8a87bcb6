/*
 * Declares an empty class that holds no state and does nothing.
 */
using UnityEngine;

class Globals
{
	// Constructor
	public Globals()
	{
	}
}
