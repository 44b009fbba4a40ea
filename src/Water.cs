/*
 * Memberless component; CameraWaterCheck treats any collider with it on itself or a parent as
 * water.
 */
using UnityEngine;

public class Water : MonoBehaviour
{

}
