/// <summary>
/// Wall pool whose base gets 128, "Wall" and a scene path.
/// </summary>
public class WallPool : MonoBehaviourPool<Wall>
{ // Constructors
	public WallPool() : base(128 , "Wall" , "/Root/#[Instancied]")
	{ }
}
