/*
 * Binds the func_plat class name to a platform whose Start and Update bodies do nothing.
 */
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("func_plat", typeof(FuncPlat))]
public class FuncPlat : BasePlatTrain
{
	void Start()
	{
	}

	void Update()
	{
	}
}
