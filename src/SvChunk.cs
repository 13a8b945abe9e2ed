using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Pedaço de 16 x 128 x 16 blocos do mundo de sobrevivência: os blocos (b, no índice
    /// de SvWorldGen.Idx), se já foi gerado, se a coluna já tem colisão, se já tem malha, e as
    /// luzes dos blocos que brilham (posição local ao svOrigin).</summary>
    public class SvChunk
    {
        public byte[] b;
        public bool genDone, hasCol, meshed;
        public readonly List<Vector3> lights = new List<Vector3>();
    }
}
