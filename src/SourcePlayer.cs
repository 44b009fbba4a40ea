/*
 * Player entity. On spawn it joins a shared static list, starts at 100 health with damage enabled,
 * and picks up a camera; 0.02 s later it moves to a player start. Each think, when canUse is set
 * and E is pressed, it casts a ray through the screen centre. An entity hit within 3 units
 * receives a toggle Use. Destroying the player removes it from the list, which shifts the indices
 * of later players.
 */
using System.Collections.Generic;
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("player", typeof(SourcePlayer))]
public class SourcePlayer : CBaseEntity
{
    public bool canUse = true;
    public Camera playerCamera;
    float useDistance = 3f;
    static List<SourcePlayer> players = new List<SourcePlayer>();

    public override void Spawn()
    {
        base.Spawn();

        className = "player";
        players.Add(this);

        SetHealth(100);

        m_takeDamage = shareddefs.DAMAGE_YES;

        if (playerCamera == null)
        {
            playerCamera = GetComponentInChildren<Camera>();
        }

        // Invoke looks the method up by name, so renaming FindSpawnPoint silently stops the
        // placement.
        Invoke("FindSpawnPoint", 0.02f);

        SetNextThink(Time.time); //call think instantly.
    }

    void FindSpawnPoint()
    {
        var spawn = FindPlayerStart("info_player_start");

        //The player must be disabled before moving it, or else the controller overrides the position.
        gameObject.SetActive(false);

        //Have a starting position.
        if (spawn != null)
        {
            transform.position = spawn.transform.position;
            transform.rotation = spawn.transform.rotation;
        }

        gameObject.SetActive(true);
    }

    public override void Think()
    {
        base.Think();

        if (canUse)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                PlayerUse();
            }
        }

        // Reschedules with CLIENT_THINK_ALWAYS so the key check runs on every think.
        SetNextThink(CLIENT_THINK_ALWAYS);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        players.Remove(this);
    }

    /// <summary>
    /// Returns the first start that has spawn flag 1. Otherwise it returns the first start found,
    /// or null if no entity of that class exists.
    /// </summary>
    private CBaseEntity FindPlayerStart(string pszClassName)
    {
        int deflags = 1; // player start only

        var pStart = SourceEntitySystem.FindEntityByClassName(null, pszClassName);
        var pLastSpawn = pStart;

        for (; pStart != null; pStart = SourceEntitySystem.FindEntityByClassName(pStart, pszClassName))
        {
            if (pStart.HasSpawnFlags(deflags))
            {
                return pStart;
            }
        }

        return pLastSpawn;
    }

    public void PlayerUse()
    {
        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            // Only the first hit is checked, and it must lie within useDistance (3 units).
            if (hit.distance > useDistance)
                return;

            if (hit.transform.gameObject.layer == SourceEngine.entityLayer)
            {
                hit.transform.gameObject.GetComponent<CBaseEntity>().Use(null, null, USE_TYPE.USE_TOGGLE);
            }
        }
    }

    /// <summary>
    /// Indices follow spawn order among living players. Any index at or past Count returns null.
    /// </summary>
    public static SourcePlayer PlayerByIndex(int index)
    {
        if (index >= players.Count)
        {
            return null;
        }
        return players[index];
    }
}
