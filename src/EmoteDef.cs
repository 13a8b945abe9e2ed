/*
 * Holds one emote's display data, unlock and price, playback duration and body scope.
 */
using UnityEngine;

namespace SelvaNex
{
    public class EmoteDef
    {
        public string name, cmd, icon, desc, unlock;
        public EmoteRarity rarity;
        public int price;
        public float dur;
        public bool fullBody;
    }
}
