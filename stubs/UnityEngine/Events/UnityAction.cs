// Stand-in for Unity's UnityEngine.Events delegates: plain.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
