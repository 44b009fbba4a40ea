/*
 * Keeps a list of the colliders this object is overlapping through trigger events, and reports
 * being underwater when any of them has a Water component on itself or a parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraWaterCheck : MonoBehaviour
{

    List<Collider> triggers = new List<Collider>();

    void OnTriggerEnter(Collider other)
    {
        // The Contains check keeps each collider in the list only once, even if enter events
        // repeat.
        if (!triggers.Contains(other))
            triggers.Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        if (triggers.Contains(other))
            triggers.Remove(other);
    }

    public bool IsUnderwater()
    {
        foreach (var trigger in triggers)
        {
            if (trigger.GetComponentInParent<Water>())
                return true;
        }
        return false;
    }
}
