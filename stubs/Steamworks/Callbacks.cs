// Stands in for Steamworks.NET's CallResult<T> and Callback<T>, with the queue of results that SteamManager's Update delivers (SteamAPI.RunCallbacks).
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// Results are handed over only in RunCallbacks. Every CallResult here reports bIOFailure as
	/// false. A Callback&lt;T&gt; stays subscribed for good, since this stub has no Unregister or
	/// Dispose, unlike Steamworks.NET's.
	/// </summary>
	internal static class SteamAPI
	{
		static ulong last_call;
		static readonly List<KeyValuePair<ulong, object>> results = new List<KeyValuePair<ulong, object>>();
		static readonly List<object> posted = new List<object>();
		internal static readonly Dictionary<ulong, Action<object>> waiting = new Dictionary<ulong, Action<object>>();
		internal static event Action<object> Dispatch;

		// An asynchronous call: its result waits for the next RunCallbacks.
		internal static SteamAPICall_t Call(object result)
		{
			results.Add(new KeyValuePair<ulong, object>(++last_call, result));
			return new SteamAPICall_t(last_call);
		}

		internal static void Post(object callback) { posted.Add(callback); }

		internal static void RunCallbacks()
		{
			object[] callbacks = posted.ToArray();
			posted.Clear();
			foreach (object callback in callbacks)
				Dispatch?.Invoke(callback);
			foreach (KeyValuePair<ulong, object> result in results.ToArray())
			{
				if (!waiting.Remove(result.Key, out Action<object> deliver))
					continue;
				results.Remove(result);
				deliver(result.Value);
			}
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate m_Func;
		SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T> { m_Func = func }; }

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				m_Func = func;
			SteamAPI.waiting.Remove(m_hAPICall.m_SteamAPICall);
			m_hAPICall = hAPICall;
			if (hAPICall != SteamAPICall_t.Invalid)
				SteamAPI.waiting[hAPICall.m_SteamAPICall] = result => { m_hAPICall = SteamAPICall_t.Invalid; m_Func?.Invoke((T)result, false); };
		}

		public bool IsActive() { return m_hAPICall != SteamAPICall_t.Invalid; }
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func)
		{
			SteamAPI.Dispatch += callback => { if (callback is T param) func(param); };
			return new Callback<T>();
		}
	}
}
