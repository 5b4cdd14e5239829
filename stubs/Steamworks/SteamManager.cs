// Stands in for SteamManager, the Steamworks.NET sample script: created on first use, kept across scenes, runs Steam's callbacks each frame.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_bInitialized;

	static SteamManager Instance { get { return s_instance != null ? s_instance : new GameObject("SteamManager").AddComponent<SteamManager>(); } }

	public static bool Initialized { get { return Instance.m_bInitialized; } }

	void Awake()
	{
		if (s_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		m_bInitialized = true;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	void Update()
	{
		if (m_bInitialized)
			Steamworks.SteamAPI.RunCallbacks();
	}
}
