/*
 * Supplies the Bagunca-mode side of SurvivorsMode: label helpers choose between bag names and
 * classic rune or crystal names, after clamping any index into range. BuildSticker draws a voxel
 * card icon for a crystal, and BagStickerIcon requests it from BagIcons keyed by the clamped
 * index. AddBagTrees fills the shared trees dictionary with three branches for each bag character.
 * BagResetRun clears per-run bag state such as bagKills, splats, fans, effects and projectiles.
 * BagOnKill advances bagKills and gives character-specific rewards at kill milestones, and
 * BagMalletSlam is a coroutine that animates a mallet dropping onto a point and lifting away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // ---------- COMIDAGEDDON extra: personagens toscos do bag ----------
    /// <summary>No bag, personagens idiotas: padeiro, vó, pombo, cavaleiro da lata de leite,
    /// estagiário, goblin de academia, slime e gato de cozinha, com árvores próprias.
    /// Cristais/runas viram figurinhas e mandingas.</summary>
    public partial class SurvivorsMode
    {
        // ---------- textos / labels do bag ----------
        private static int ElIdx(int e) => Mathf.Clamp(e, 0, Elements.Names.Length - 1);

        /// <summary>
        /// ElIdx clamps against Elements.Names, and BagRuneNames is read with that same index, so
        /// BagRuneNames needs at least as many entries as Elements.Names. For example, e = -2 reads
        /// entry 0, and an e past the end reads the last element name.
        /// </summary>
        private static string RuneName(int e) =>
            Bagunca ? BagRuneNames[ElIdx(e)] : "Runa de " + Elements.Names[ElIdx(e)];

        /// <summary>
        /// Same lookup as RuneName, but the classic branch returns the bare element name without
        /// the "Runa de " prefix, which suits tight labels.
        /// </summary>
        private static string RuneShort(int e) =>
            Bagunca ? BagRuneNames[ElIdx(e)] : Elements.Names[ElIdx(e)];

        /// <summary>
        /// The effect text comes from BagRuneEffects or Elements.Effects under the same clamp, so
        /// BagRuneEffects has the same length requirement as BagRuneNames.
        /// </summary>
        private static string RuneEffect(int e) =>
            Bagunca ? BagRuneEffects[ElIdx(e)] : Elements.Effects[ElIdx(e)];

        /// <summary>
        /// The short label differs from RunesSection only in classic mode. In bag mode both return
        /// "MANDINGAS".
        /// </summary>
        private static string RunesLabel => Bagunca ? "MANDINGAS" : "RUNAS";

        /// <summary>
        /// This is the section heading, so the classic text is longer than RunesLabel.
        /// </summary>
        private static string RunesSection => Bagunca ? "MANDINGAS" : "RUNAS MÁGICAS";

        /// <summary>
        /// The clamp is sized from ClassicCrystalNames, yet BagCrystalNames and CrystalColors are
        /// read with the same index. Both need at least as many entries as ClassicCrystalNames.
        /// </summary>
        private static int CkIdx(int k) => Mathf.Clamp(k, 0, ClassicCrystalNames.Length - 1);

        /// <summary>
        /// The full title prefixes both modes: "Figurinha " in bag mode and "Cristal de " in
        /// classic mode.
        /// </summary>
        private static string CrystalTitle(int k) =>
            Bagunca ? "Figurinha " + BagCrystalNames[CkIdx(k)] : "Cristal de " + ClassicCrystalNames[CkIdx(k)];

        /// <summary>
        /// Card names keep the "Figurinha " prefix in bag mode, but the classic name stands alone
        /// without "Cristal de ".
        /// </summary>
        private static string CrystalCardName(int k) =>
            Bagunca ? "Figurinha " + BagCrystalNames[CkIdx(k)] : ClassicCrystalNames[CkIdx(k)];

        /// <summary>
        /// The pickup notice uses "NOVA" for the feminine figurinha and "NOVO" for the classic
        /// crystal. Only the bag branch adds the "Figurinha " prefix.
        /// </summary>
        private static string NewCrystalTitle(int k) =>
            Bagunca ? "NOVA: Figurinha " + BagCrystalNames[CkIdx(k)] : "NOVO: " + ClassicCrystalNames[CkIdx(k)];

        /// <summary>
        /// Short label, used where CrystalsSection would be too long.
        /// </summary>
        private static string CrystalsLabel => Bagunca ? "FIGURINHAS" : "CRISTAIS";

        /// <summary>
        /// Section heading. Both modes end with "DE PODER".
        /// </summary>
        private static string CrystalsSection => Bagunca ? "FIGURINHAS DE PODER" : "CRISTAIS DE PODER";

        // ---------- ícones feitos de voxel (figurinha) ----------
        /// <summary>Figurinha do bag: cartão voxel com mini-arte dentro.</summary>
        private static void BuildSticker(Transform p, int k, Color col, float s)
        {
            // Short alias for VoxelFactory.Hex that keeps the many colour arguments below
            // readable.
            System.Func<string, Color> X = VoxelFactory.Hex;
            // Holds the parent transform and scale, and the same context is passed by ref to every
            // StickerBox call in this method.
            var _a = new StickerCtx { p = p, s = s };
            // base: cartão branco, borda colorida e faixa escura embaixo
            StickerBox(0f, 0f, 0.50f, 0.66f, 0.03f, Color.white, false, ref _a);
            // The inner panel uses the sticker colour blended 25% toward white and is slightly
            // smaller than the white card, which leaves a white rim.
            StickerBox(0f, 0.02f, 0.42f, 0.54f, 0.04f, Color.Lerp(col, Color.white, 0.25f), false, ref _a);
            // The dark strip at y = -0.27 uses the sticker colour blended 25% toward black, near
            // the bottom of the 0.66-tall card.
            StickerBox(0f, -0.27f, 0.42f, 0.07f, 0.045f, Color.Lerp(col, Color.black, 0.25f), false, ref _a);
            // k is not clamped here, so the default branch draws for the last index and for any
            // other value outside 0 to 6. BagStickerIcon always passes a clamped index.
            switch (k)
            {
                // Two overlapping pieces, each a darker outer box with a lighter, smaller box in
                // front. The second pair is offset right and down and drawn further forward.
                case 0: // PÃO_DE_SAL: casca + miolo
                    StickerBox(-0.05f, 0.06f, 0.18f, 0.24f, 0.07f, X("a06018"), false, ref _a);
                    StickerBox(-0.05f, 0.06f, 0.12f, 0.16f, 0.08f, X("e0a050"), false, ref _a);
                    StickerBox(0.06f, -0.02f, 0.18f, 0.24f, 0.09f, X("a06018"), false, ref _a);
                    StickerBox(0.06f, -0.02f, 0.12f, 0.16f, 0.1f, X("e0a050"), false, ref _a);
                    break;
                // Two eye shapes are mirrored at x = ±0.09, each a dark box with a light centre
                // placed in front of it, followed by dark strokes above them.
                case 1: // MIAU_MIAU: focinho gato + olhos + bigodes
                    StickerBox(-0.09f, 0.05f, 0.13f, 0.11f, 0.07f, X("201812"), false, ref _a);
                    StickerBox(-0.09f, 0.05f, 0.08f, 0.06f, 0.08f, X("bfeaff"), false, ref _a);
                    StickerBox(0.09f, 0.05f, 0.13f, 0.11f, 0.07f, X("201812"), false, ref _a);
                    StickerBox(0.09f, 0.05f, 0.08f, 0.06f, 0.08f, X("bfeaff"), false, ref _a);
                    StickerBox(0f, 0.07f, 0.06f, 0.02f, 0.07f, X("201812"), false, ref _a);
                    StickerBox(0f, 0.18f, 0.2f, 0.04f, 0.07f, X("201812"), false, ref _a);
                    StickerBox(0f, 0.15f, 0.08f, 0.04f, 0.07f, X("201812"), false, ref _a);
                    break;
                // A horizontal bar with vertical bars at x = ±0.12 and shorter ones at ±0.17, all
                // sharing one colour and depth.
                case 2: // MIGALHAS: farelos
                    StickerBox(0f, 0.03f, 0.28f, 0.035f, 0.07f, X("c08030"), false, ref _a);
                    StickerBox(-0.12f, 0.03f, 0.05f, 0.16f, 0.07f, X("c08030"), false, ref _a);
                    StickerBox(0.12f, 0.03f, 0.05f, 0.16f, 0.07f, X("c08030"), false, ref _a);
                    StickerBox(-0.17f, 0.03f, 0.04f, 0.11f, 0.07f, X("c08030"), false, ref _a);
                    StickerBox(0.17f, 0.03f, 0.04f, 0.11f, 0.07f, X("c08030"), false, ref _a);
                    break;
                // Three concentric squares alternate red, dark, red, and each smaller square sits
                // further forward so it shows over the previous one. A small red square at the top
                // adds one last layer.
                case 3: // BALDE_VERMELHO: anéis vermelhos
                    StickerBox(0f, 0.03f, 0.28f, 0.28f, 0.07f, X("e83a3a"), false, ref _a);
                    StickerBox(0f, 0.03f, 0.19f, 0.19f, 0.08f, X("201812"), false, ref _a);
                    StickerBox(0f, 0.03f, 0.10f, 0.10f, 0.09f, X("e83a3a"), false, ref _a);
                    StickerBox(0.02f, 0.05f, 0.03f, 0.03f, 0.1f, X("e83a3a"), false, ref _a);
                    break;
                // A 2×2 grid of differently coloured squares at x = ±0.055 and y = 0.08 or -0.03,
                // plus a thin bar below them.
                case 4: // LATA_DE_BISCOITO: lata mostarda + jujubas
                    StickerBox(-0.055f, 0.08f, 0.10f, 0.1f, 0.07f, X("8a5a10"), false, ref _a);
                    StickerBox(0.055f, 0.08f, 0.10f, 0.1f, 0.07f, X("a870f0"), false, ref _a);
                    StickerBox(-0.055f, -0.03f, 0.10f, 0.1f, 0.07f, X("e8d020"), false, ref _a);
                    StickerBox(0.055f, -0.03f, 0.1f, 0.1f, 0.07f, X("c03018"), false, ref _a);
                    StickerBox(0.02f, -0.13f, 0.03f, 0.1f, 0.07f, X("8a5a10"), false, ref _a);
                    break;
                // A wide base with a dark band near its top and a small side piece, topped by two
                // small white and red bits above.
                case 5: // JUJUBA: pão de mel + chocolate + açúcar
                    StickerBox(0f, -0.01f, 0.18f, 0.14f, 0.07f, X("d89020"), false, ref _a);
                    StickerBox(0f, 0.055f, 0.16f, 0.03f, 0.08f, X("5a3020"), false, ref _a);
                    StickerBox(0.115f, 0f, 0.04f, 0.08f, 0.07f, X("d89020"), false, ref _a);
                    StickerBox(-0.04f, 0.13f, 0.03f, 0.05f, 0.07f, X("ffffff"), false, ref _a);
                    StickerBox(0.03f, 0.16f, 0.03f, 0.05f, 0.07f, X("e83a3a"), false, ref _a);
                    break;
                // A large yellow square with a darker inner square in front, two small holes
                // further forward, and a red mark at the lower right.
                case 6: // CHEIRO_DE_QUEIJO: mini-queijo com furinhos
                    StickerBox(0f, 0.04f, 0.30f, 0.30f, 0.07f, X("f0c820"), false, ref _a);
                    StickerBox(0f, 0.06f, 0.16f, 0.16f, 0.08f, X("c08010"), false, ref _a);
                    StickerBox(-0.03f, 0.02f, 0.025f, 0.05f, 0.09f, X("c08010"), false, ref _a);
                    StickerBox(0.03f, 0.02f, 0.025f, 0.05f, 0.09f, X("c08010"), false, ref _a);
                    StickerBox(0.09f, -0.1f, 0.04f, 0.06f, 0.08f, X("e83a3a"), false, ref _a);
                    break;
                // Two upright bars and a cross bar, all red, with dark caps at the top of each
                // upright.
                default: // CPF_CANCELADO: X vermelho grosso
                    StickerBox(-0.07f, 0.06f, 0.06f, 0.18f, 0.07f, X("e83a3a"), false, ref _a);
                    StickerBox(0.07f, 0.06f, 0.06f, 0.18f, 0.07f, X("e83a3a"), false, ref _a);
                    StickerBox(0f, -0.04f, 0.20f, 0.06f, 0.07f, X("e83a3a"), false, ref _a);
                    StickerBox(-0.07f, 0.17f, 0.06f, 0.05f, 0.08f, X("201812"), false, ref _a);
                    StickerBox(0.07f, 0.17f, 0.06f, 0.05f, 0.08f, X("201812"), false, ref _a);
                    break;
            }
        }

        /// <summary>
        /// Returns the sticker texture for crystal index k, built by BuildSticker at scale 1 with
        /// that crystal's colour.
        /// </summary>
        private static Texture2D BagStickerIcon(int k)
        {
            // The index is clamped once, so the key, the drawing and the colour all agree. For
            // example, k = -3 becomes 0 and uses key "fig0".
            int kk = CkIdx(k);
            // Distinct in-range indices give distinct keys ("fig0", "fig1", …), while any
            // out-of-range k shares the key of the nearest end.
            return BagIcons.Get("fig" + kk, t => BuildSticker(t, kk, CrystalColors[kk], 1f),
                new Vector3(0f, 0f, 0f));
        }

        // ---------- árvores xepas do bag ----------
        private static void AddBagTrees()
        {
            // 1) PADEIRO
            trees["bag_padeiro"] = new[] {
                B("Massa Pesada", "ffd08a",
                    N("Sova Forte", TStat.Basic, 0.08f),
                    N("Rolo de Carvalho", TStat.Dmg, 0.04f),
                    N("Pancada Seca", TStat.CritDmg, 0.12f),
                    N("Mão de Padeiro", TStat.AtkSpd, 0.05f),
                    N("Farinha no Olho", TStat.Crit, 0.03f),
                    Cap("Mestre Padeiro", TStat.Basic, 0.15f, TStat.Dmg, 0.08f)),
                B("Fornada", "ff9a4a",
                    N("Fermento", TStat.Skill, 0.06f),
                    N("Forno Quente", TStat.Cdr, 0.05f),
                    N("Assadeira Larga", TStat.Area, 0.06f),
                    N("Fornada Dupla", TStat.Ult, 0.1f),
                    N("Massa Crescendo", TStat.UltCharge, 0.1f),
                    Cap("Padaria Lotada", TStat.Ult, 0.2f, TStat.UltCharge, 0.12f)),
                B("Barriga Cheia", "f4f2ea",
                    N("Café Reforçado", TStat.Hp, 0.06f),
                    N("Avental Grosso", TStat.Armor, 0.03f),
                    N("Lanche da Tarde", TStat.Regen, 0.002f),
                    N("Entrega Rápida", TStat.Move, 0.03f),
                    N("Cesta de Pães", TStat.Pickup, 0.1f),
                    Cap("Pão de Sal Infinito", TStat.Hp, 0.12f, TStat.Regen, 0.005f)),
            };
            // 2) VÓ
            trees["bag_vo"] = new[] {
                B("Ponto Certeiro", "ff8ac8",
                    N("Mira de Vó", TStat.Crit, 0.03f),
                    N("Tricô Ligeiro", TStat.AtkSpd, 0.05f),
                    N("Agulha Afiada", TStat.CritDmg, 0.12f),
                    N("Ponto Corrido", TStat.Basic, 0.08f),
                    N("Experiência", TStat.Dmg, 0.04f),
                    Cap("Vó Lendária", TStat.Crit, 0.08f, TStat.CritDmg, 0.25f)),
                B("Novelo", "6ac8ff",
                    N("Lã Grossa", TStat.Skill, 0.06f),
                    N("Paciência", TStat.Cdr, 0.05f),
                    N("Cachecol Comprido", TStat.Area, 0.06f),
                    N("Novelão", TStat.Ult, 0.1f),
                    N("Fofoca", TStat.UltCharge, 0.1f),
                    Cap("Novelo do Juízo", TStat.Skill, 0.12f, TStat.Ult, 0.15f)),
                B("Reflexos", "c8f08a",
                    N("Chinelo Pronto", TStat.Dodge, 0.08f),
                    N("Caminhada no Parque", TStat.Move, 0.03f),
                    N("Chá de Camomila", TStat.Regen, 0.002f),
                    N("Saúde de Ferro", TStat.Hp, 0.06f),
                    N("Bolsa Grande", TStat.Pickup, 0.1f),
                    Cap("Ninja Aposentada", TStat.Dodge, 0.15f, TStat.Move, 0.06f)),
            };
            // 3) POMBO
            trees["bag_pombo"] = new[] {
                B("Bico de Aço", "ffd08a",
                    N("Migalha Grossa", TStat.Basic, 0.08f),
                    N("Olho de Pombo", TStat.Crit, 0.03f),
                    N("Bicada Certa", TStat.CritDmg, 0.12f),
                    N("Arremesso Rápido", TStat.AtkSpd, 0.05f),
                    N("Fome de Milho", TStat.Dmg, 0.04f),
                    Cap("Rei da Praça", TStat.Basic, 0.15f, TStat.AtkSpd, 0.1f)),
                B("Revoada", "8e96a8",
                    N("Turma da Praça", TStat.Ult, 0.1f),
                    N("Ru-Ru Forte", TStat.Skill, 0.06f),
                    N("Asas Largas", TStat.Area, 0.06f),
                    N("Arrulho Ligeiro", TStat.Cdr, 0.05f),
                    N("Fofoca de Pombo", TStat.UltCharge, 0.1f),
                    Cap("Bando Inteiro", TStat.Ult, 0.2f, TStat.UltCharge, 0.12f)),
                B("Voo Rasante", "5ac8a0",
                    N("Pernas Finas", TStat.Move, 0.03f),
                    N("Esquiva de Pombo", TStat.Dodge, 0.08f),
                    N("Capacete Firme", TStat.Armor, 0.03f),
                    N("Pão Velho", TStat.Regen, 0.002f),
                    N("Bico Ímã", TStat.Pickup, 0.1f),
                    Cap("Pombo Correio", TStat.Move, 0.08f, TStat.Dodge, 0.08f)),
            };
            // 4) CAVALEIRO DA LATA DE LEITE
            trees["bag_latinha"] = new[] {
                B("Lata Afiada", "c8d8ff",
                    N("Tampa Pesada", TStat.Basic, 0.08f),
                    N("Borda Cortante", TStat.CritDmg, 0.12f),
                    N("Arremesso Firme", TStat.Dmg, 0.04f),
                    N("Giro de Tampa", TStat.AtkSpd, 0.05f),
                    N("Mira de Cavaleiro", TStat.Crit, 0.03f),
                    Cap("Cavaleiro de Aço", TStat.Basic, 0.15f, TStat.Dmg, 0.08f)),
                B("Honra da Lata", "e84848",
                    N("Escudo Polido", TStat.Skill, 0.06f),
                    N("BLONG Forte", TStat.Area, 0.06f),
                    N("Ordem Reciclada", TStat.Cdr, 0.05f),
                    N("Desmonte Rápido", TStat.Ult, 0.1f),
                    N("Lata Barulhenta", TStat.UltCharge, 0.1f),
                    Cap("Grão-Mestre da Lata", TStat.Ult, 0.18f, TStat.Skill, 0.1f)),
                B("Amassado", "8e96a6",
                    N("Alumínio Duplo", TStat.Armor, 0.03f),
                    N("Lata Cheia", TStat.Hp, 0.06f),
                    N("Ferrugem Não", TStat.Regen, 0.002f),
                    N("Rolar Ladeira", TStat.Move, 0.03f),
                    N("Ímã de Lata", TStat.Pickup, 0.1f),
                    Cap("Indestrutível", TStat.Armor, 0.08f, TStat.Hp, 0.12f)),
            };
            // 5) ESTAGIÁRIO
            trees["bag_estagiario"] = new[] {
                B("Tutorial", "9a8aff",
                    N("Leu o Manual", TStat.Skill, 0.06f),
                    N("Café Arcano", TStat.Cdr, 0.05f),
                    N("Área Grande Demais", TStat.Area, 0.06f),
                    N("Professor Atento", TStat.Ult, 0.1f),
                    N("Ligou o Professor", TStat.UltCharge, 0.1f),
                    Cap("Efetivado!", TStat.Skill, 0.15f, TStat.Area, 0.1f)),
                B("Varinha", "ffe04a",
                    N("Fita Nova", TStat.Basic, 0.08f),
                    N("Estrela Brilhante", TStat.Crit, 0.03f),
                    N("Feitiço Forte", TStat.Dmg, 0.04f),
                    N("Erro Crítico", TStat.CritDmg, 0.12f),
                    N("Varinha Turbo", TStat.AtkSpd, 0.05f),
                    Cap("Mago Júnior", TStat.Dmg, 0.1f, TStat.Crit, 0.05f)),
                B("Sobrevivência", "8affc8",
                    N("Plano de Saúde", TStat.Hp, 0.06f),
                    N("Capa Grossa", TStat.Armor, 0.03f),
                    N("Lanchinho", TStat.Regen, 0.002f),
                    N("Correr do Chefe", TStat.Move, 0.03f),
                    N("Coleta", TStat.Pickup, 0.1f),
                    Cap("Estagiário Imortal", TStat.Armor, 0.08f, TStat.Hp, 0.1f)),
            };
            // 6) GOBLIN DE ACADEMIA
            trees["bag_goblin"] = new[] {
                B("Treino de Braço", "7aff6a",
                    N("Rosca Direta", TStat.Basic, 0.08f),
                    N("Carga Pesada", TStat.Dmg, 0.04f),
                    N("Soco Explosivo", TStat.CritDmg, 0.12f),
                    N("Série Rápida", TStat.AtkSpd, 0.05f),
                    N("Foco no Alvo", TStat.Crit, 0.03f),
                    Cap("Shape Monstro", TStat.Dmg, 0.1f, TStat.Basic, 0.12f)),
                B("Dia de Perna", "ffd21a",
                    N("Agachamento", TStat.Area, 0.06f),
                    N("Anilha Extra", TStat.Skill, 0.06f),
                    N("Descanso Curto", TStat.Cdr, 0.05f),
                    N("Supino Pesado", TStat.Ult, 0.1f),
                    N("Pré-Treino Forte", TStat.UltCharge, 0.1f),
                    Cap("Terremoto Fit", TStat.Ult, 0.2f, TStat.Area, 0.08f)),
                B("Dieta", "e84848",
                    N("Frango com Batata", TStat.Hp, 0.06f),
                    N("Couro Grosso", TStat.Armor, 0.03f),
                    N("Whey", TStat.Regen, 0.002f),
                    N("Cardio", TStat.Move, 0.03f),
                    N("Pegada Firme", TStat.Pickup, 0.1f),
                    Cap("Goblin de Ferro", TStat.Hp, 0.12f, TStat.Armor, 0.06f)),
            };
            // 7) SLIME
            trees["bag_slime"] = new[] {
                B("Conteúdo", "6affd8",
                    N("Flash Forte", TStat.Basic, 0.08f),
                    N("Ângulo Bom", TStat.Crit, 0.03f),
                    N("Viral", TStat.CritDmg, 0.12f),
                    N("Postagem Diária", TStat.AtkSpd, 0.05f),
                    N("Algoritmo", TStat.Dmg, 0.04f),
                    Cap("Trending Topics", TStat.Basic, 0.15f, TStat.Crit, 0.06f)),
                B("Live", "ff4a8a",
                    N("Anel de Luz", TStat.Skill, 0.06f),
                    N("Engajamento", TStat.Area, 0.06f),
                    N("Agenda", TStat.Cdr, 0.05f),
                    N("Live Longa", TStat.Ult, 0.1f),
                    N("Chuva de Likes", TStat.UltCharge, 0.1f),
                    Cap("Influencer do Ano", TStat.Ult, 0.2f, TStat.UltCharge, 0.12f)),
                B("Gosma", "4ad8a8",
                    N("Gelatina Firme", TStat.Hp, 0.06f),
                    N("Pele Gosmenta", TStat.Dodge, 0.08f),
                    N("Regeneração Slime", TStat.Regen, 0.002f),
                    N("Escorregar", TStat.Move, 0.03f),
                    N("Gruda Tudo", TStat.Pickup, 0.1f),
                    Cap("Slime Supremo", TStat.Regen, 0.006f, TStat.Hp, 0.1f)),
            };
            // 8) GATO DE COZINHA
            trees["bag_gato"] = new[] {
                B("Cozinha Quente", "ffb04a",
                    N("Frigideira de Ferro", TStat.Basic, 0.08f),
                    N("Tempero Certo", TStat.Dmg, 0.04f),
                    N("Ao Ponto", TStat.CritDmg, 0.12f),
                    N("Mão Rápida", TStat.AtkSpd, 0.05f),
                    N("Faro Felino", TStat.Crit, 0.03f),
                    Cap("Estrela Michelin", TStat.Basic, 0.15f, TStat.CritDmg, 0.2f)),
                B("Banquete", "e84848",
                    N("Receita Secreta", TStat.Skill, 0.06f),
                    N("Mise en Place", TStat.Cdr, 0.05f),
                    N("Mesa Grande", TStat.Area, 0.06f),
                    N("Prato Principal", TStat.Ult, 0.1f),
                    N("Fome de Gato", TStat.UltCharge, 0.1f),
                    Cap("Chef Supremo", TStat.Ult, 0.18f, TStat.Skill, 0.1f)),
                B("Sete Vidas", "8aff6a",
                    N("Vida de Gato", TStat.Hp, 0.06f),
                    N("Cair em Pé", TStat.Dodge, 0.08f),
                    N("Soneca", TStat.Regen, 0.002f),
                    N("Patas Leves", TStat.Move, 0.03f),
                    N("Bigode Sensível", TStat.Pickup, 0.1f),
                    Cap("Oitava Vida", TStat.Hp, 0.12f, TStat.Regen, 0.005f)),
            };
        }

        /// <summary>Esquiva extra da vó no bag (15%).</summary>
        private float BagDodge => Bagunca && (UnityEngine.Object)player != (UnityEngine.Object)null &&
            Char.id == "bag_vo" ? 0.15f : 0f;

        /// <summary>Dano passivo escalado pelo poder da classe e pelo nível do mapa/fase.</summary>
        private float PassiveDmg(float b) =>
            b * (1f + 0.15f * (classPw - 1f)) * (1f + 0.05f * (MapTier * 3 + stageLevel));

        /// <summary>
        /// Clears the bag state of the current run. It destroys the scene objects of splats and
        /// fans before emptying their lists, so no stale references remain.
        /// </summary>
        private void BagResetRun()
        {
            // Kill milestones in BagOnKill are counted from this reset, so a new run starts its
            // 15, 18 and 20 kill cycles from zero.
            bagKills = 0;
            bagSplatT = 3f;
            // The cast to UnityEngine.Object makes the comparison use Unity's equality, which also
            // treats already-destroyed transforms as null, so those entries are skipped rather
            // than destroyed twice.
            foreach (var s in bagSplats) if ((UnityEngine.Object)s.t != (UnityEngine.Object)null)
                    UnityEngine.Object.Destroy(s.t.gameObject);
            // The list is emptied only after the loop, because clearing first would drop the
            // references needed to destroy the objects.
            bagSplats.Clear();
            foreach (var f in bagFans) if ((UnityEngine.Object)f.t != (UnityEngine.Object)null)
                    UnityEngine.Object.Destroy(f.t.gameObject);
            bagFans.Clear();
            BagFx.Clear();
            BagProj.ClearAll();
            BagMobReset();
        }

        /// <summary>
        /// Runs once per kill. It counts the kill, calls BagItemOnKill, then applies the current
        /// character's milestone reward based on bagKills.
        /// </summary>
        private void BagOnKill(Fighter victim)
        {
            // Kills made while the player is missing or dead are not counted, so milestones do not
            // advance then.
            if ((UnityEngine.Object)player == (UnityEngine.Object)null || !player.IsAlive) return;
            // BagItemOnKill runs on every counted kill for every character, before the
            // character-specific switch.
            bagKills++;
            BagItemOnKill();
            var c = player.transform.position;
            switch (Char.id)
            {
                case "bag_padeiro":
                    // Fires on kills 20, 40, 60 and so on since the last BagResetRun.
                    if (bagKills % 20 == 0)
                    {
                        // Without NetClient, an orb drops about 2 units ahead of the player's
                        // facing and 0.6 to the right. As a network client the player is healed by
                        // 8% of max HP instead, for example 16 with maxHp 200.
                        if (!NetClient) DropOrb(c + Combat.Flat(player.facing).normalized * 2f + Vector3.right * 0.6f, 0, true);
                        else player.Heal(player.maxHp * 0.08f, true);
                        // The speech line and sound play in both branches, whether an orb dropped
                        // or a heal was given.
                        BagFx.Say(player.transform, "Olha o pão quentinho!", Char.color, 1.6f, 2.7f);
                        Sfx.Play(Snd.Pop, 0.6f, 1.1f, 0.06f);
                    }
                    break;
                case "bag_slime":
                    // Fires on kills 15, 30, 45 and so on, adding one fan each time.
                    if (bagKills % 15 == 0) BagSpawnFans(1);
                    break;
                case "bag_gato":
                    // Fires on kills 18, 36 and so on, healing 7% of max HP, for example 10.5 with
                    // maxHp 150.
                    if (bagKills % 18 == 0)
                    {
                        player.Heal(player.maxHp * 0.07f, true);
                        // The burst is centred 1.6 units above the player's position taken at the
                        // start of the method.
                        Fx.Burst(c + Vector3.up * 1.6f, new Color(1f, 0.75f, 0.4f), 10, 4f, 0.12f, 0.6f,
                            6f, 0.6f);
                        // Random.value is below 0.5 about half the time, so the two lines come up
                        // roughly equally often.
                        BagFx.Say(player.transform,
                            UnityEngine.Random.value < 0.5f ? "Petisco pronto! Miau!" : "Ao ponto!",
                            Char.color, 1.5f, 2.7f);
                        Sfx.Play(Snd.Munch, 0.7f, 1.2f, 0.06f);
                    }
                    break;
                // Any other character id gets only the kill count and BagItemOnKill.
                default: break;
            }
        }

        /// <summary>Martelo gigante que desce sobre c, fica um instante e volta a subir
        /// (só visual).</summary>
        private IEnumerator BagMalletSlam(Vector3 c, float r)
        {
            // The pivot is parented under root, starts 7 units above c, and all parts below are
            // built relative to it.
            var t = VoxelFactory.Pivot(root, c + Vector3.up * 7f, "MarteloDeBife");
            // The size scales with the radius but is held between 1 and 2.4. For example, r = 2
            // gives 0.7, raised to 1; r = 5 gives 1.75; r = 10 gives 3.5, capped at 2.4.
            float s = Mathf.Clamp(r * 0.35f, 1f, 2.4f);
            BC(t, 0f, 1.6f * s, 0f, 0.30f * s, 3.2f * s, 0.30f * s, VoxelFactory.Hex("a8784a"), false); // cabo
            BC(t, 0f, 0f, 0f, 1.6f * s, 1.0f * s, 1.1f * s, VoxelFactory.Hex("c8ccd6"), false);         // cabeça
            // k % 3 - 1 and k / 3 - 1 each run through -1, 0 and 1, so the nine studs form a 3×3
            // grid on the face. They are spaced 0.45·s apart in x and 0.3·s apart in z, at 0.55·s
            // below the head centre.
            for (int k = 0; k < 9; k++)
                BC(t, (k % 3 - 1) * 0.45f * s, -0.55f * s, (k / 3 - 1) * 0.3f * s, 0.2f * s, 0.15f * s,
                    0.2f * s, VoxelFactory.Hex("e8ecf2"), false); // cravos na face
            float tt = 0f;
            // Drops from 7 units to 0.7·s over 0.14 seconds. The loop also ends if the pivot was
            // destroyed elsewhere, which stops the coroutine from moving a dead transform.
            while (tt < 0.14f && (UnityEngine.Object)t != (UnityEngine.Object)null)
            {
                // tt / 0.14 can pass 1 on the last frame, but Mathf.Lerp clamps its factor, so the
                // mallet never sinks below 0.7·s.
                tt += Time.deltaTime; t.position = c + Vector3.up * Mathf.Lerp(7f, 0.7f * s, tt / 0.14f);
                yield return null;
            }
            // Holds the mallet at the bottom for 0.22 seconds before it lifts.
            yield return new WaitForSeconds(0.22f);
            tt = 0f;
            // Rises from 0.7·s to 9 units over 0.2 seconds, ending above the 7-unit start height.
            while (tt < 0.2f && (UnityEngine.Object)t != (UnityEngine.Object)null)
            {
                tt += Time.deltaTime; t.position = c + Vector3.up * Mathf.Lerp(0.7f * s, 9f, tt / 0.2f);
                yield return null;
            }
            // The null check covers a pivot destroyed during the animation. Otherwise the mallet
            // is removed after about 0.56 seconds plus frame rounding.
            if ((UnityEngine.Object)t != (UnityEngine.Object)null) UnityEngine.Object.Destroy(t.gameObject);
        }
    }
}
