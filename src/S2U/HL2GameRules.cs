/*
 * Supplies the shared ammo definition table, built on the first GetAmmoDef call and returned as is
 * afterwards; weapons resolve their script ammo names against it in Precache.
 */
namespace S2U
{
    public static class HL2GameRules
    {
        static CAmmoDef def;
        static bool bInitted;
        public static CAmmoDef GetAmmoDef()
        {
            if (!bInitted)
            {
                def = new CAmmoDef();
                bInitted = true;
                // Six ammo types are registered by name; a script ammo name that Index cannot
                // match leaves the weapon's ammo type at -1.
                def.AddAmmoType("AR2", 2, 0x4, "sk_plr_dmg_ar2", "sk_npc_dmg_ar2", "sk_max_ar2", MathUtils.BULLET_IMPULSE(200, 1225), 0, 0, 0);
                def.AddAmmoType("AlyxGun", 2, 1, "sk_plr_dmg_alyxgun", "sk_npc_dmg_alyxgun", "sk_max_alyxgun", MathUtils.BULLET_IMPULSE(200, 1225), 0, 0, 0);
                def.AddAmmoType("Pistol", 2, 4, "sk_plr_dmg_pistol", "sk_npc_dmg_pistol", "sk_max_pistol", MathUtils.BULLET_IMPULSE(200, 1225), 0, 0, 0);
                def.AddAmmoType("SMG1", 2, 4, "sk_plr_dmg_smg1", "sk_npc_dmg_smg1", "sk_max_smg1", MathUtils.BULLET_IMPULSE(200, 1225), 0, 0, 0);
                def.AddAmmoType("357", 2, 4, "sk_plr_dmg_357", "sk_npc_dmg_357", "sk_max_357", MathUtils.BULLET_IMPULSE(800, 5000), 0, 0, 0);
                def.AddAmmoType("XBowBolt", 2, 4, "sk_plr_dmg_crossbow", "sk_npc_dmg_crossbow", "sk_max_crossbow", MathUtils.BULLET_IMPULSE(800, 8000), 0, 0, 0);
            }
            return def;
        }
        
    }

}
