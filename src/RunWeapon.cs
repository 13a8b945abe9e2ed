namespace SelvaNex
{
    /// <summary>Progressão das armas na aventura.</summary>
    public static class RunWeapon
    {
        /// <summary>XP que a arma precisa para passar do nível lvl ao seguinte.</summary>
        public static int GetNeed(int lvl) => WorldSave.WeaponXpFor(lvl < 1 ? 1 : lvl);
    }
}
