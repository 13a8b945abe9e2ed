namespace SelvaNex
{
    // Ação da Ilha do Lar enviada ao servidor (WorldNet.BuildHomeAction escreve como byte).
    public enum HomeAction : byte { Collect }
}
