using UnityEngine;

namespace SelvaNex
{
    /// <summary>O mar do sul, ao largo do Porto Leste: onde a caravela aparece para sair em rota.</summary>
    public static class MariSouth
    {
        static readonly Vector2 Anchorage = new Vector2(3600f, -3400f);

        /// <summary>Ponto de mar aberto mais perto do ancoradouro do sul (o próprio ancoradouro
        /// sem mundo carregado).</summary>
        public static Vector3 CaravelSpawn
        {
            get
            {
                var gen = WorldMode.I != null ? WorldMode.I.gen : null;
                if (gen == null) return new Vector3(Anchorage.x, WorldGen.WaterLevel, Anchorage.y);
                return gen.FindOcean(Anchorage.x, Anchorage.y, 900f, out _);
            }
        }
    }
}
