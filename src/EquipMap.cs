namespace SelvaNex
{
    // Alvo do using static de EquipVisuals.SetGear; o material Team que ele usa é MK.Team.
    public static class EquipMap
    {
    }
}
