namespace SelvaNex
{
    // Lugar do corpo de um acessório Épico (CharacterLook.epicHead/Body/Feet/Back).
    public enum EpicSlot { None, Head, Body, Feet, Back }
}
