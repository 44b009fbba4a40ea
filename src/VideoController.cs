/*
 * Plays a video file from StreamingAssets when its PlayVideo input fires, either on a named
 * object's renderer with audio through that object's AudioSource, or full screen on player 0's
 * camera. Spawn prepares the player early; Update waits until playback has begun, then when it
 * ends fires OnVideoEnded and destroys the entity.
 */
using S2U;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

[LINK_ENTITY_TO_CLASS("amongolo_unity_video", typeof(VideoController))]
public class VideoController : CBaseEntity
{
	VideoPlayer vidPlayer;

	[DEFINE_KEYFIELD(FIELD_STRING, "renderertarget")]
	string rendererTarget = "";

	[DEFINE_KEYFIELD(FIELD_STRING, "videofile")]
	string videoFile = "";

	[DEFINE_KEYFIELD(FIELD_BOOLEAN, "playontv")]
	bool playOnTV;

	[DEFINE_OUTPUT("OnVideoEnded")]
	SourceOutput OnVideoEnd;

	bool videoStarted;

	public override void Spawn()
	{
		base.Spawn();

		vidPlayer = gameObject.AddComponent<VideoPlayer>();
		vidPlayer.playOnAwake = false;
		vidPlayer.source = VideoSource.Url;
		vidPlayer.url = Path.Combine(Application.streamingAssetsPath, videoFile);

		vidPlayer.targetCameraAlpha = 1.0f;

		vidPlayer.Prepare();

		// render on... TV
		if (playOnTV)
		{
			vidPlayer.renderMode = VideoRenderMode.MaterialOverride;

			vidPlayer.targetMaterialRenderer = GameObject.Find(rendererTarget).GetComponent<Renderer>();
			vidPlayer.SetTargetAudioSource(0, vidPlayer.targetMaterialRenderer.GetComponent<AudioSource>());
		}
		else
		{
			vidPlayer.renderMode = VideoRenderMode.CameraNearPlane;
			vidPlayer.targetCamera = SourcePlayer.PlayerByIndex(0).GetComponentInChildren<Camera>();
		}
	}

	[DEFINE_INPUTFUNC(FIELD_VOID, "PlayVideo")]
	void InputStartVideo(inputdata_t data)
	{
		MonoBehaviour.print("Playing video");
		if (!playOnTV) {
			// Full-screen mode deactivates the view-model camera object at this fixed hierarchy
			// path.
			GameObject.Find("FPSController/FirstPersonCharacter/viewModelCamera").SetActive(false);
		}
		vidPlayer.Play();
	}

	public override void Update()
	{
		base.Update();

		// find the moments when the video plays and modify videoStarted depending on it
		if (!videoStarted && vidPlayer.isPlaying)
		{
			videoStarted = true;
		}

		// destroy this thing if the video is done
		if (videoStarted && !vidPlayer.isPlaying)
		{
			// In full-screen mode this removes the Camera component taken from player 0's
			// hierarchy.
			if (!playOnTV)
				Destroy(vidPlayer.targetCamera);

			OnVideoEnd.FireOutput(null, null, 0f);
			Destroy(gameObject);
		}
	}
}
