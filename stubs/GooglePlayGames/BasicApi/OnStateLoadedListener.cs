// Stand-in for the plug-in's cloud-state listener (sign-in and cloud-save stand-in, plain, own code).

namespace GooglePlayGames.BasicApi
{
	public interface OnStateLoadedListener
	{
		void OnStateLoaded(bool success, int slot, byte[] data);
		byte[] OnStateConflict(int slot, byte[] local, byte[] server);
		void OnStateSaved(bool success, int slot);
	}
}
