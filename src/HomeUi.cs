namespace SelvaNex
{
    // Painel aberto da Ilha do Lar (WorldMode.homeUi guarda o valor como int; ver DrawHomeUI).
    public enum HomeUi { None, Portal, Island, Kitchen, Alchemy, Vendor, Fair, Contracts }
}
