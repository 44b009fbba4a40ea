using UnityEngine;

/// <summary>
/// Lock and unlock sound settings for a door, filled from map key values.
/// </summary>
[System.Serializable]
public class locksound_t
{
    public string sLockedSound =""; //sound event file name that is played when locked
    public string sLockedSentence=""; //sentence group played when door is locked    
    public string sUnlockedSound =""; //sound event file name that is played when unlocked
    public string sUnlockedSentence=""; //sentence group played when door is unlocked
    /// <summary>
    /// Index of the next sentence to play from the locked sentence group.
    /// </summary>
    public int iLockedSentence; // which sentence in sentence group to play next
    public int iUnlockedSentence; // which sentence in sentence group to play next
    public float flwaitSound; // time delay between playing consecutive 'locked/unlocked' sounds
    public float flwaitSentence; // time delay between playing consecutive sentences
    public bool bEOFLocked; // true if hit end of list of locked sentences
    public bool bEOFUnlocked; // true if hit end of list of unlocked sentences
}
