/// <summary>
/// Holds constant on-screen messages as Unity rich-text strings with color tags. Each string starts
/// with a newline and ends on a tab-indented blank line, which spaces the text where it is
/// displayed. Keep every opening color tag paired with its closing tag when editing the wording.
/// </summary>
class MainText
{
	// Constructor
	public MainText()
	{
	}

	////////////////////////////////////////////////

	

	public const string	ms_InstructionJumpString = 
		"\n" +
		"				Use <color=#ff8500ff>ramps</color> to jump through rings, \n" +
		"				<color=#FFFFFFff>score points</color> and extend your play time.\n" +
		"				";

	public const string	ms_InstructionOrangeLineString = 
		"\n" +
		"				Stay on the <color=#ff8500ff>orange line</color> \n" + 
		"				to <color=#FFFFFFff>boost</color> your speed !\n" +
		"				";	

	public const string	ms_InstructionPillarString = 
		"\n" +
		"				Tip:\n" +
		"				collide with a <color=#ff8500ff>pillar</color> to <color=#FFFFFFff>respawn</color> on the road.\n" +
		"				";


		public const string	ms_AskForReview =
				"\n" +
				"				I'm glad you like this game ! Thanks !!\n" +
				"				Please <color=#ff8500ff>tap here</color>, to <color=#FFFFFFff>leave a positive review</color> on Store...\n" +
				"				";
}
