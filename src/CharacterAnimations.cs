/*
 * Groups sprite lists for character animation states into three serializable nested classes:
 * overworld movement, emotes and battle. Each list carries a MinMaxList attribute with two bounds,
 * and the constructors preallocate capacity for it. CharacterAnimations itself declares no fields
 * or methods, so only the nested types hold data.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimations : MonoBehaviour
{
    [System.Serializable]
    public class OverworldAnimations
    {
        [SerializeField]
        [MinMaxList(1, 4)]
        List<Sprite> standingIdle;

        [SerializeField]
        [MinMaxList(3, 8)]
        List<Sprite> walkingUp;

        [SerializeField]
        [MinMaxList(3, 8)]
        List<Sprite> walkingDown;

        [SerializeField]
        [MinMaxList(3, 8)]
        List<Sprite> walkingLeft;

        [SerializeField]
        [MinMaxList(3, 8)]
        List<Sprite> walkingRight;

        [SerializeField]
        [MinMaxList(1, 4)]
        List<Sprite> interacting;

        [SerializeField]
        [MinMaxList(2, 6)]
        List<Sprite> ridingVehicle;

        [SerializeField]
        [MinMaxList(1, 4)]
        List<Sprite> sleepingResting;

        /// <summary>
        /// Each capacity matches the field's second MinMaxList argument (4, 8 or 6). Capacity only
        /// reserves space: every list starts with a count of 0 and can still grow beyond it.
        /// </summary>
        public OverworldAnimations()
        {
            standingIdle = new List<Sprite>(4);
            walkingUp = new List<Sprite>(8);
            walkingDown = new List<Sprite>(8);
            walkingLeft = new List<Sprite>(8);
            walkingRight = new List<Sprite>(8);
            interacting = new List<Sprite>(4);
            ridingVehicle = new List<Sprite>(6);
            sleepingResting = new List<Sprite>(4);
        }
    }

    [System.Serializable]
    public class EmoteAnimations
    {
        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> happy;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> sad;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> angry;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> surprised;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> confused;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> laughing;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> crying;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> sleepy;

        [SerializeField]
        [MinMaxList(2, 4)]
        List<Sprite> thinking;

        /// <summary>
        /// All nine emote lists take the same capacity of 4, matching their shared MinMaxList upper
        /// bound.
        /// </summary>
        public EmoteAnimations()
        {
            happy = new List<Sprite>(4);
            sad = new List<Sprite>(4);
            angry = new List<Sprite>(4);
            surprised = new List<Sprite>(4);
            confused = new List<Sprite>(4);
            laughing = new List<Sprite>(4);
            crying = new List<Sprite>(4);
            sleepy = new List<Sprite>(4);
            thinking = new List<Sprite>(4);
        }
    }

    /// <summary>
    /// Has no constructor, so its lists are not created here and stay null until Unity's serializer
    /// fills them. Only idle is public; attack and castingMagic are reachable only through
    /// serialization.
    /// </summary>
    [System.Serializable]
    public class BattleAnimations
    {
        [SerializeField]
        [MinMaxList(2, 6)]
        public List<Sprite> idle;

        [SerializeField]
        [MinMaxList(2, 6)]
        List<Sprite> attack;

        [SerializeField]
        [MinMaxList(2, 8)]
        List<Sprite> castingMagic;
    }
}
