/*
 * On spawn, builds a six-sided skybox material from the six face textures named by the map's sky
 * name and makes it the scene's skybox.
 */
using UnityEngine;

namespace S2U
{
	[LINK_ENTITY_TO_CLASS("worldspawn", typeof(worldspawn))]
	public class worldspawn : CBaseEntity
	{
		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "skyname")]
		string m_skyName;

		[DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "mapversion")]
		int m_mapVersion;

		public Texture2D test;
		public override void Spawn()
		{
			base.Spawn();

			SetSkybox();
		}

		void SetSkybox()
		{
			string[] skyboxFilesValve = new string[] { "bk", "dn", "ft", "lf", "rt", "up" };

			Texture2D[] skyboxTextures = new Texture2D[skyboxFilesValve.Length];

			for(int i = 0; i < skyboxFilesValve.Length; i++)
			{
				// Faces load from skybox/<skyname><suffix>.vtf, so sky name "mysky" gives
				// skybox/myskybk.vtf. A face that fails to load leaves its slot null.
				string fileName = m_skyName + skyboxFilesValve[i] + ".vtf";

				Texture2D tex = VTFLoader.LoadFile("skybox/" + fileName);
				if(tex == null)
					continue;

				// Clamping stops texels from wrapping across the seams between faces.
				tex.wrapMode = TextureWrapMode.Clamp;

				skyboxTextures[i] = tex;
			}


			Material skyboxMaterial = new Material(Shader.Find("Skybox/6 Sided"));

			skyboxMaterial.SetTexture("_BackTex", skyboxTextures[0]);
			skyboxMaterial.SetTexture("_DownTex", skyboxTextures[1]);
			skyboxMaterial.SetTexture("_FrontTex", skyboxTextures[2]);
			skyboxMaterial.SetTexture("_LeftTex", skyboxTextures[3]);
			skyboxMaterial.SetTexture("_RightTex", skyboxTextures[4]);
			// The array follows the suffix order, so index 5 is the up face, and it is rotated
			// before use.
			skyboxMaterial.SetTexture("_UpTex", ConvertUtils.rotateTexture(skyboxTextures[5], true));



			RenderSettings.skybox = skyboxMaterial;  
		}
	}
}
