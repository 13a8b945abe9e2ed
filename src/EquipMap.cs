namespace SelvaNex
{
    // Tipos de material extra das peças de conjunto (usado com using static em EquipVisuals.9).
    public static class EquipMap
    {
        // material da gema central abaixo do grau 2: o mesmo das garras
        public const MK Team = MK.Claw;
    }
}
