/*
 * Drives a 3D-skybox camera that renders first, at depth -1, with a far plane of 60. Each
 * LateUpdate it copies the rotation of the followed camera and takes that camera's position
 * divided by the scale, offset from its own start point. The followed camera is set to draw next
 * with depth-only clearing, so the sky stays visible behind the scene. Disabling this component
 * restores skybox clearing on the followed camera.
 */
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("sky_camera", typeof(sky_camera))]
	public class sky_camera : CBaseEntity
	{
		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "scale")]
		int m_scale = 16;

		Vector3 startPos;

		Camera skyCamera;
		public Camera currentCamera;
		public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
		{
			base.OnEntityLoaded(loadedFromEditor, game, bspVersion);
		}

		public override void Start()
		{
			base.Start();
			startPos = transform.position;

			skyCamera = GetComponent<Camera>();
			if(skyCamera == null)
			{
				skyCamera = gameObject.AddComponent<Camera>();
			}

			skyCamera.depth = -1;
			skyCamera.farClipPlane = 60;

			TryGetNewCam();
		}

		public void LateUpdate()
		{
			if(currentCamera == null || !currentCamera.isActiveAndEnabled)
			{
				TryGetNewCam();
				return;
			}

			// Example: with scale 16, a camera at (160, 0, 32) places the sky camera at its start
			// position plus (10, 0, 2).
			skyCamera.transform.position = currentCamera.transform.position / m_scale + startPos;
			skyCamera.transform.rotation = currentCamera.transform.rotation;
		}

		void TryGetNewCam()
		{
			// Camera.current is only set while a camera renders; otherwise the main camera is
			// followed. With neither, this is retried each LateUpdate.
			Camera current = Camera.current != null ? Camera.current : Camera.main;
			if(current != null && current != skyCamera)
			{
				if(current.gameObject.name == "SceneCamera") // Ugly. I know.
				{
					current.depth = 9999;
					return;
				}

				OnChangeCamera(current);
			}
		}

		public void OnChangeCamera(Camera newCam)
		{
			currentCamera = newCam;

			newCam.depth = skyCamera.depth + 1;
			newCam.clearFlags = CameraClearFlags.Depth;
		}

		public void OnDisable()
		{
			if(currentCamera != null)
			{
				currentCamera.clearFlags = CameraClearFlags.Skybox;
			}
		}
	}
}
