using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Mesa Rúnica: painel ----
        int runeTab;                    // 0 Elementais · 1 Atributos · 2 Encantar +10
        int runeTree;                   // árvore escolhida (0..6 elementais, 7.. atributos)
        int runeTier;                   // grau (raridade) da runa
        Item runeResult;                // a runa recém-gravada (mostrada até runeResultT)
        float runeResultT;
        string runeMsg;                 // aviso de runa rachada (até runeMsgT)
        float runeMsgT;
        bool runeDirect;                // criada direto, sem o ritmo do glifo
        Transform runeFloat;            // a runa que gira sobre a mesa
        float runeWordT;                // próximas letras rúnicas no ar

        // ---- o glifo: bater no ritmo em cada ponto da forma da runa ----
        bool glyphOn, glyphDrag;
        int glyphTree, glyphTier, glyphStep, glyphMistakes, glyphCombo;
        List<Vector2> glyphPts;
        int[] glyphGrades;              // nota de cada ponto (0..3; -1 = ainda não)
        float[] glyphHitT;
        float glyphStart, glyphEndT, glyphFlash, glyphMissT, glyphSteady;
        Vector2 glyphMissP;

        // ---- coleta ----
        bool chopping;                  // cortando uma árvore

        // caixa comum (sem corte) numa lista
        static void Add(List<WorldGen.Box> to, Vector3 min, Vector3 max, Color col, bool collide, bool glow)
        {
            to.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
        }
    }
}
