using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// One tick of fighter input: move and aim vectors plus action flags.
    /// </summary>
    public struct FighterCommand
    {
        public Vector3 move, aim;
        public bool basic, skill1, skill2, ult, dodge, jump, slide, cast;
        public Vector3 castPoint;
        public Vector3 aimWorld => aim;   // a mira no mundo (direção, zero sem mira)
    }
    /// <summary>
    /// Called each tick to produce the next command for its fighter.
    /// </summary>
    public interface IFighterBrain
    {
        FighterCommand Tick(Fighter self);
    }
}
