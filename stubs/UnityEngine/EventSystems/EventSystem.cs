// Stand-in for Unity's EventSystem, event data and ExecuteEvents for submit and cancel: plain, the selection and the handlers only
// (a change of selection is told to the host, which stands in for the scene's select/deselect triggers).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> enabled_systems = new List<EventSystem>();

		// the last one enabled
		public static EventSystem current {
			get { return enabled_systems.LastOrDefault(); }
			set { if (enabled_systems.Remove(value)) enabled_systems.Add(value); }
		}
		public GameObject currentSelectedGameObject { get; private set; }
		public bool sendNavigationEvents = true;

		// host-facing, not Unity API: told (deselected, selected) where Unity sends OnDeselect and OnSelect (a scene's EventTriggers)
		public event System.Action<GameObject, GameObject> selectionChanged;

		public void SetSelectedGameObject(GameObject selected) {
			GameObject deselected = currentSelectedGameObject;
			currentSelectedGameObject = selected;
			if (deselected != selected) selectionChanged?.Invoke(deselected, selected);
		}

		internal override void OnSwitch(bool enabled) {
			enabled_systems.Remove(this);
			if (enabled) enabled_systems.Add(this);
			base.OnSwitch(enabled);
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler { void OnCancel(BaseEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
		public static EventFunction<ICancelHandler> cancelHandler => (h, d) => h.OnCancel(d);

		// calls the handler on the target's components that implement T and are active and enabled
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) {
			if (target == null) return false;
			T[] handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
			foreach (T h in handlers) functor(h, eventData);
			return handlers.Length > 0;
		}
	}
}
