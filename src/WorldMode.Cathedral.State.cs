using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado da Catedral de Himmelstor (a oeste da praça, além da Taverna do Dragão) e das
    // respostas aos pedidos de casamento e de família.
    public partial class WorldMode : MonoBehaviour
    {
        static readonly Vector3 CathedralPos = new Vector3(-180f, 170f, 0f);
        Vector3 kOrigin;                    // origem das peças K(...) do prédio em construção
        Vector3 kSun;                       // onde o sol do vitral toca o piso da nave
        GameObject cathSunRoot;
        Light[] cathLights;
        float cathFxT;

        // Vitrais: 7 colunas x 14 linhas; a linha 0 mostra só as 3 do meio e a 1 as 5 do meio (o arco).
        // y halo, r vermelho, g verde, o ocre, p roxo, w branco, s pele, c celeste, b azul; '.' = fundo azul.
        static readonly string[][] GlassArt =
        {
            new[] { "..yyy..", ".ysssy.", "..scs..", "..sss..", ".rrrrr.", "rrrwrrr", "srrwrrs", ".rrwrr.", ".rrwrr.", ".rrrrr.", ".rr.rr.", ".oo.oo.", "ggggggg", "ggggggg" }, // o santo
            new[] { "..ggg..", ".ggygg.", "ggggggg", "gyggygg", "ggggggg", ".ggygg.", "..ggg..", "...o...", "..ooo..", "...o...", "...o...", "..ooo..", ".ooooo.", "ggggggg" }, // a árvore da vida
            new[] { "..y.y..", ".y.y.y.", "y.yyy.y", ".yyoyy.", "yyoooyy", ".yyoyy.", "y.yyy.y", ".y.y.y.", "..yyy..", "...y...", "..ppp..", ".ppppp.", "ppppppp", "ppppppp" }, // o sol
            new[] { "..www..", "...w...", "...w...", "...w...", "...w...", "...w...", ".yyyyy.", "...o...", "..pop..", "..ppp..", ".ppppp.", "ppppppp", ".p...p.", "bbbbbbb" }, // a espada
            new[] { "..www..", ".wwwww.", "..www..", "...y...", ".yyyyy.", ".yrrry.", "..yyy..", "...y...", "...y...", "..yyy..", ".yyyyy.", "..ccc..", ".ccccc.", "ccccccc" }, // o cálice
            new[] { "..w.w..", ".wwww..", "ww.....", "ww...y.", "ww.....", ".wwww..", "..w.w..", "y......", "...c...", "..ccc..", ".ccccc.", "...y...", "ccccccc", "ccccccc" }, // a lua
        };

        // ---- casamento e família ----
        uint proposalFrom;                  // quem pediu em casamento por último

        void AcceptWedding(uint from, string who, List<string> theirFam)
        {
            Close();
            if (proposalFrom != from) return;
            proposalFrom = 0;
            if (WorldNet.I != null) WorldNet.I.SendRelay(from, Pack(53, (w) => WriteFamily(w)));
            Wed(who, theirFam);
        }

        void AcceptFamilyInvite(uint from, string who, List<string> theirFam)
        {
            Close();
            if (WorldNet.I == null) return;
            foreach (string na in theirFam)
                if (na != Save.charName && !Save.family.Contains(na) && Save.family.Count < 8) Save.family.Add(na);
            if (!Save.family.Contains(who) && Save.family.Count < 8) Save.family.Add(who);
            WorldNet.I.SendRelay(from, Pack(56, null));
            Vector3 at = player != null ? player.transform.position : CathedralPos;
            FamilyCelebrate(at);
            AddChat("Família", "Você agora faz parte da família de " + who + "!", FamilyCol);
            WorldSave.Save();
        }
    }
}
