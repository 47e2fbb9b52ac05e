// Stand-in of the UnityThreading library: ActionThread, only named as the type of an unused field (CGeoSound).
namespace UnityThreading
{
	public class ActionThread
	{
	}
}
