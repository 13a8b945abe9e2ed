namespace SelvaNex
{
    /// <summary>O que a mira do modo construção acertou: um bloco, um objeto posto no lote ou um
    /// recurso do terreno (árvore, pedra). None = nada.</summary>
    public enum PK { None, PlaceBlock, PlaceObject, Resource }
}
