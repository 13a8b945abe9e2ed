namespace SelvaNex
{
    // Alvo do using static de EquipVisuals.9; o material Team que ele usa é MK.Team.
    public static class EquipMap
    {
    }
}
