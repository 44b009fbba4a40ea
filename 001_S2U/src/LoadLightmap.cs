using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class LoadLightmap : MonoBehaviour {
	public bool SetLightmapOnStart = true;
	public float Scale = 1f;

	public enum LModes { NonDirectional, CombinedDirectional };

	public Texture2D lightmapcolor;
	public GameObject map;
	public LModes lightmapsMode;

	public void DoSetLightmap()
	{
		// The map object is located by the lightmap texture's name minus "_lightmap", e.g.
		// "level_lightmap" finds "level".
		if (map == null && GameObject.Find(lightmapcolor.name.Replace("_lightmap", "")) != null)
			map = GameObject.Find(lightmapcolor.name.Replace("_lightmap", ""));

		SetLightmap();
	}

	public void SetLightmap()
	{
		// Throws if lightmapcolor is null, because its name is read before the null check in
		// SetLightmap.
		if (lightmapcolor == null || map == null)
			return;

		SetLightmapIndex();

		LightmapSettings.lightmapsMode = (LightmapsMode)lightmapsMode;
		// Replaces the whole lightmap list with this single texture, so every model uses index 0.
		LightmapSettings.lightmaps = new LightmapData[] { new LightmapData { lightmapColor = lightmapcolor } };
	}

	public void SetLightmapIndex()
	{
		//iterate the transform's child that in this case has the array of meshes

		//models
		foreach (var item in GetModels())
		{
			if (item != null)
			{

				var go = item.gameObject;
				if (go != null)
				{
					var attachedRenderer = go.GetComponent<MeshRenderer>();
					if (attachedRenderer != null)
					{
						// Level models sample lightmap 0; non-static ones also get a uniform scale
						// with no offset.
						attachedRenderer.lightmapIndex = 0;

						if (!go.isStatic)
						{
							attachedRenderer.lightmapScaleOffset = new Vector4(Scale, Scale, 0f, 0f);
						}
					}
				}
			}
		}

		//props
		foreach (var item in GetProps())
		{
			if (item != null)
			{
				var go = item.gameObject;
				if (go != null)
				{
					var attachedRenderer = go.GetComponent<MeshRenderer>();
					if (attachedRenderer != null)
					{
						// Index 255 takes props out of the baked lightmap.
						attachedRenderer.lightmapIndex = 255;
					}
				}
			}
		}
	}

	public List<Transform> GetModels()
	{
		List<Transform> models = new List<Transform>();

		// Models are grandchildren of a child named "models", props direct children of "props";
		// other names are ignored.
		foreach (Transform item in map.transform)
		{
			if (item.name == "models")
			{
				foreach (Transform r in item.transform)
				{
					foreach (Transform r2 in r.transform)
					{
						models.Add(r2);
					}
				}
			}
		}

		return models;
	}

	public List<Transform> GetProps()
	{
		List<Transform> props = new List<Transform>();

		foreach (Transform item in map.transform)
		{
			if (item.name == "props")
			{
				foreach (Transform r in item.transform)
				{
					props.Add(r);
				}
			}
		}

		return props;
	}

	void Start()
	{
		// Runs in edit mode as well, and always overwrites any map assigned in the Inspector.
		map = GameObject.Find(lightmapcolor.name.Replace("_lightmap", ""));

		if (SetLightmapOnStart)
			SetLightmap();
	}
}
