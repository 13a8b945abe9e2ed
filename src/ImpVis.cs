namespace SelvaNex
{
    // Visual de uma melhoria de território por id (WorldMode.impVis guarda o mapa; ainda sem campos em uso).
    public class ImpVis
    {
    }
}
