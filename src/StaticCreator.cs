/*
 * Shows GameManager's TV static for a given time (0.5 s by default) from a throwaway GameObject,
 * then disables it and self-destroys; without player 0 it self-destroys and leaves the static on.
 */
using UnityEngine;

public class StaticCreator : MonoBehaviour
{
	float staticTime;
	GameManager mngr;

	public static void Create(float time = 0.5f)
	{
		var obj = new GameObject("StaticObject");
		obj.AddComponent<StaticCreator>().staticTime = time;
	}

	void Start()
	{
		mngr = FindObjectOfType<GameManager>();
		mngr.EnableTVStatic();
	}

	void Update()
	{
		staticTime -= Time.deltaTime;

		// player is gone? also disable
		if (SourcePlayer.PlayerByIndex(0) == null)
			Destroy(gameObject);
		else
		{
			if (staticTime <= 0)
			{
				mngr.DisableTVStatic();
				Destroy(gameObject);
			}
		}
	}
}
