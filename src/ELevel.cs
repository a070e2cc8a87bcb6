/// <summary>
/// The game's levels. The default value is not playable; scene build index 0 is ELevel.First.
/// main is declared before First so that ToString gives the scene name "main".
/// </summary>
public enum ELevel
{
	none,
	main,
	First = main,
}
