// Stand-in for UnityEngine.Light: a component that lights nothing (the game only reaches it through the light shortcut).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
	}
}
