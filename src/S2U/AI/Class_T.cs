namespace S2U.AI
{
    /// <summary>
    /// Classes used in AI code to determine its' state
    /// </summary>
    enum Class_T
    {
        /// <summary>
        /// NONE is pinned to zero so that a default or unset value means no class; the rest count
        /// up from it.
        /// </summary>
        CLASS_NONE = 0,
        CLASS_PLAYER,
        CLASS_PLAYER_ALLY,
        CLASS_PLAYER_ALLY_VITAL,
        CLASS_ANTLION,
        CLASS_BARNACLE,
        CLASS_BULLSEYE,
        CLASS_CITIZEN_PASSIVE,
        CLASS_CITIZEN_REBEL,
        CLASS_COMBINE,
        CLASS_COMBINE_GUNSHIP,
        CLASS_CONSCRIPT,
        CLASS_HEADCRAB,
        CLASS_MANHACK,
        CLASS_METROPOLICE,
        CLASS_MILITARY,
        CLASS_SCANNER,
        CLASS_STALKER,
        CLASS_VORTIGAUNT,
        CLASS_ZOMBIE,
        CLASS_PROTOSNIPER,
        CLASS_MISSILE,
        CLASS_FLARE,
        CLASS_EARTH_FAUNA,
        CLASS_HACKED_ROLLERMINE,
        CLASS_COMBINE_HUNTER,
        // This is the greatest value a Class_T can have
        NUM_AI_CLASSES
    };
}
