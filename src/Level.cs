/*
 * Stores the current level as a static ELevel and loads scenes named after the enum values' names.
 */
using UnityEngine;

class Level
{
	////////////////////////////////////////////////
	// Properties
	public static ELevel		ID { get; protected set; }

	// Constructor
	public Level()
	{
	}

	public static void			AutoInitLevelID()
	{
		// Scene index 0 maps to ELevel.First, and index 1 maps to the value after it.
		ID = (ELevel) (Application.loadedLevel + (int) ELevel.First);
	}
	static string				GetName()
	{
		return ID.ToString();
	}
	public static void			Load(ELevel id)
	{
		ID = id;
		Application.LoadLevel(id.ToString());
	}
	public static void			Reload()
	{
		Application.LoadLevel(ID.ToString());
	}
}
