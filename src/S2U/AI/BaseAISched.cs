namespace S2U.AI
{
    /// <summary>
    /// Shared schedules between GoldSrc and et. al
    /// Used when translating schedules from GoldSRc to et al.
    /// </summary>
    public enum BaseAISched
    {
        /// <summary>
        /// Members take implicit values counting up from zero in declaration order, so inserting,
        /// removing or reordering any entry renumbers every schedule after it.
        /// </summary>
        SCHED_NONE, // don't schedule anything, just do what you were doing and think about it
        SCHED_IDLE_STAND, // stand around for a while, 
        SCHED_IDLE_WALK, // walk around for a while
        SCHED_IDLE_WANDER, // walk randomly for a couple of steps, see what the noise was or do something at our location

        /// <summary>
        /// Alert schedules follow the idle group; keep related schedules together, since callers
        /// may rely on the contiguous numbering.
        /// </summary>
        SCHED_WAKE_ANGRY, // head snap to an alert stimuli
        SCHED_ALERT_FACE, // new enemy, or maybe lost the monster, resume as soon as alert time is completed
        SCHED_ALERT_FACE_BESTSOUND, // face where the monster thinks the sound source is
        SCHED_ALERT_REACT_TO_COMBAT_SOUND, // face where the monster thinks the sound source is
        SCHED_ALERT_SCAN, // walk around a bit looking for enemy
        SCHED_ALERT_STAND, // stand and fade from alert after alert time is up
        SCHED_ALERT_WALK, // walk around a bit looking for enemy

        SCHED_INVESTIGATE_SOUND, // investigate noise,
        SCHED_COMBAT_FACE, // don't do anything, just face whoever's trying to cause trouble
        SCHED_COMBAT_SWEEP,
        SCHED_FEAR_FACE, // Be panicked at enemy!
        SCHED_COMBAT_STAND, // no active schedule, so stand and face enemy for a while
        SCHED_COMBAT_WALK, // walk around randomly seeking enemy
        SCHED_CHASE_ENEMY, // chase after an enemy
        /// <summary>
        /// This shares its comment with the chase schedule above, but it is a distinct value that
        /// follows the chase.
        /// </summary>
        SCHED_CHASE_ENEMY_FAILED, // chase after an enemy
        SCHED_VICTORY_DANCE, // won a battle, so dance or strut

        SCHED_TARGET_FACE, // turn to face ideal direction
        SCHED_TARGET_CHASE, // chase current target entity

        SCHED_SMALL_FLINCH, // react to an attack that didn't cause pain
        SCHED_BIG_FLINCH, // react to an attack that did cause pain

        SCHED_BACK_AWAY_FROM_ENEMY, // move back away from the enemy
        SCHED_MOVE_AWAY_FROM_ENEMY, // move away from the enemy (optionally calls FindCover(...))
        SCHED_BACK_AWAY_FROM_SAVE_POSITION, // backup from the current position and see if the c_enemy is here now

        SCHED_TAKE_COVER_FROM_ENEMY, // run for nearby cover
        SCHED_TAKE_COVER_FROM_BEST_SOUND, // run for cover where you think you heard the loudest sound
        SCHED_FLEE_FROM_BEST_SOUND, // run away from where you heard the loudest sound
        SCHED_TAKE_COVER_FROM_ORIGIN, // run for cover from where you think danger came from
        SCHED_FAIL_TAKE_COVER, // nowhere to hide

        SCHED_RUN_FROM_ENEMY, // run to get away from enemy as best you can right now
        SCHED_RUN_FROM_ENEMY_FALLBACK, // fighting without being able to see (abom/zombie)

        SCHED_MOVE_TO_WEAPON_RANGE, // get closer
        SCHED_ESTABLISH_LINE_OF_FIRE, // move so that you can see c_enemy
        SCHED_ESTABLISH_LINE_OF_FIRE_FALLBACK, // zombies

        /// <summary>
        /// The pre-fail step sits directly before the real failure schedule in this order.
        /// </summary>
        SCHED_PRE_FAIL_ESTABLISH_LINE_OF_FIRE, // fail, but do something interesting first

        SCHED_FAIL_ESTABLISH_LINE_OF_FIRE, // can't see enemy, can't get closer to enemy, can't MOVE away from enemy. No clue where enemy is.

        SCHED_SHOOT_ENEMY_COVER, // take some potshots from hidden spot

        SCHED_COWER, // stake and cringe continuously

        SCHED_MELEE_ATTACK1, // melee attack up close
        SCHED_MELEE_ATTACK2, // melee attack up close

        SCHED_RANGE_ATTACK1, // shoot c_enemy
        SCHED_RANGE_ATTACK2, // shoot c_enemy

        SCHED_SPECIAL_ATTACK1, // an attack outside of the normal
        SCHED_SPECIAL_ATTACK2, // an attack outside of the normal

        SCHED_STANDOFF, // wait for enemy, face the enemy

        SCHED_ARM_WEAPON, // you're a guard!  ARM yourself!
        SCHED_DISARM_WEAPON, // drop your weapon

        SCHED_HIDE_AND_RELOAD, // Go to cover and reload!
        /// <summary>
        /// This shares its comment with the hide-and-reload entry but is a separate value, so
        /// translations must map the two independently.
        /// </summary>
        SCHED_RELOAD, // Go to cover and reload!

        SCHED_AMBUSH, // Wait for enemy to come to me

        SCHED_DIE, // die
        SCHED_DIE_RAGDOLL, // die, & go ragdoll

        SCHED_WAIT_FOR_SCRIPT, // wait until someone tells me I can move

        SCHED_AISCRIPT, // guard duty

        SCHED_SCRIPTED_WALK, // AI_MoveToTarget() ...on a path
        SCHED_SCRIPTED_RUN, // AI_MoveToTarget() ...on a path
        SCHED_SCRIPTED_CUSTOM_MOVE, // Uses a custom movement type during schedule
        SCHED_SCRIPTED_WAIT, // not moving, just loaded into the schedule
        SCHED_SCRIPTED_FACE, // not moving, but turning

        SCHED_SCENE_GENERIC,
        SCHED_NEW_WEAPON,
        SCHED_NEW_WEAPON_CHEAT, // Cheating AI picks up a new weapon, warns everyone

        SCHED_SWITCH_TO_PENDING_WEAPON, // Switch to the weapon we've been told to switch to

        SCHED_GET_HEALTHKIT,

        SCHED_WAIT_FOR_SPEAK_FINISH, // waits for flex animations to complete if monsters is playing a script

        SCHED_MOVE_AWAY, // Monster usually has been ordered to MoveAway(), schedule
        SCHED_MOVE_AWAY_FAIL, // monster couldn't MoveAway().
        SCHED_MOVE_AWAY_END, // monster finished MoveAway() schedule. Play an anim or do a small wait? yuck. 

        /// <summary>
        /// The forced-go pair keeps walk before run, as the scripted and patrol groups do.
        /// </summary>
        SCHED_FORCED_GO, // This is a TASK_MOVE_TO_TARGET schedule that Doesn't stop when the player makes noise.
        SCHED_FORCED_GO_RUN, // Run version of above, doesn't get interrupted when damaged

        SCHED_NPC_FREEZE, // Put in suspended animation

        // move to random node and stand there
        SCHED_PATROL_WALK,

        // walk around and wonder
        SCHED_COMBAT_PATROL,

        SCHED_PATROL_RUN,
        SCHED_RUN_RANDOM,

        SCHED_FALL_TO_GROUND,

        SCHED_DROPSHIP_DUSTOFF,
        SCHED_FLINCH_PHYSICS,

        SCHED_FAIL,
        SCHED_FAIL_NOSTOP,

        SCHED_RUN_FROM_ENEMY_MOB,

        SCHED_DUCK_DODGE,

        SCHED_INTERACTION_MOVE_TO_PARTNER,
        SCHED_INTERACTION_WAIT_FOR_PARTNER,

        SCHED_SLEEP,

        /// <summary>
        /// This marks the count of shared schedules: every real schedule's value is below it, so it
        /// can size tables or serve as the first free value for schedules not in this list.
        /// </summary>
        LAST_SHARED_SCHEDULE, // Just a divider, not an actual schedule

    };
}
