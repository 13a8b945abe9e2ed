/*
 * Defines the colour themes and the fixed piece-by-piece layouts of the three race tracks.
 * MakeTheme fills a Theme for id 0, id 1, or any other id. Each Build method stores its theme in
 * the shared theme field and then calls S_Start, a run of straights, turns and obstacle pieces
 * with Checkpoint calls between sections, and S_Finish. Straight and IceFloor wrap S_Straight and
 * S_Ramp to add speed pads and item rows.
 */
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class RaceMode
    {
        /// <summary>
        /// Shorthand for VoxelFactory.Hex, used for every colour literal in these files.
        /// </summary>
        static Color H(string h) => VoxelFactory.Hex(h);

        Theme MakeTheme(int id)
        {
            // kind keeps the id, and Prop, GroundDeco and ApplyTrackAtmosphere branch on it. Ids 0
            // and 1 get their own palettes, and every other id gets the third one.
            var th = new Theme { kind = id };
            if (id == 0)        // FLORESTA: neblina cinza de manha, sol nascendo
            {
                th.floor = H("62a34a"); th.floor2 = H("579442"); th.edge = H("");
                th.wall = H("");  th.accent = H("e8c27a"); th.glow = H("ffe08a");
                th.water = H(""); th.ground = H(""); th.fog = H("");
                th.tint = H("8ac8ff"); th.post = H("");
                th.metal = H("c9a24a");
                // Background.timeOfDay is set from tod by ApplyTrackAtmosphere and again by
                // HoldAtmosphere.
                th.tod = 0.42f;
            }
            else if (id == 1)   // DESERTO: dourado, tarde clara, vento quente de areia
            {
                th.floor = H("e2c27c"); th.floor2 = H("d6b26a"); th.edge = H("b08a50");
                th.wall = H("c08a50");  th.accent = H("f2d48a"); th.glow = H("ffb347");
                th.water = H("");  th.ground = H("e6c486");      th.fog = H("f0dca8");
                th.tint = H("9ad0ff"); th.post = H("");
                th.metal = H("b8a27a");
                th.tod = 0.55f;
            }
            else                // GELO: classico, neve caindo
            {
                th.floor = H("eef4ff"); th.floor2 = H("dfe9f7"); th.edge = H("");
                th.wall  = H("");  th.accent = H(""); th.glow = H("8affff");
                th.water = H("");  th.ground = H("c8d8ea"); th.fog = H("");
                th.tint = H(""); th.post = H("");
                th.metal = H("");
                th.tod = 0.36f;
            }
            return th;
        }

        // ---------------- partes ----------------
        void Straight(float len, int speedPads = 0, bool items = false)
        {
            // Pads sit at the centres of speedPads equal slices and alternate sides. For example,
            // len 30 with 3 pads puts them at 5, 15 and 25, laterally -2.2, +2.2 and -2.2. With
            // zero pads the loop never runs, so nothing is divided by zero.
            for (int k = 0; k < speedPads; k++)
                SpeedPad(len * (k + 0.5f) / speedPads, (k % 2 == 0 ? -1f : 1f) * 2.2f, 2.6f);
            // The item row, when requested, goes at 60% of the length.
            if (items) ItemRowAt(len * 0.6f);
            S_Straight(len, true, true);
        }

        void IceFloor(float len, bool items = false)
        {
            if (items) ItemRowAt(len * 0.5f);
            // A ramp with zero rise that uses SIce, with an optional item row at the halfway
            // point.
            S_Ramp(len, 0f, SIce);
        }

        // ---------------- FLORESTA ----------------
        void BuildForestTrack()
        {
            // The theme is assigned before any piece, since Prop, GroundDeco and the atmosphere
            // methods read it.
            theme = MakeTheme(0);
            S_Start();
            Straight(24f, 1, items: true);
            // c0 Ventilador + videiras
            S_Turn(45f, 18f);
            S_Spinners(28f, 2, 110f);
            Straight(8f);
            S_Gap(4f);
            Straight(14f);
            // The forest is split by five Checkpoint calls, while the desert and ice builds each
            // use four.
            Checkpoint();
            S_Ramp(18f, 4.5f);
            Straight(10f, items: true);
            S_Logs(30f, 3);
            S_Turn(-90f, 16f);
            Straight(12f);
            // c1 Tronco giratorio + cogumelos-trampolim
            S_Split(42f);
            Straight(10f);
            Checkpoint();
            S_JumpUp(4f, 5f);
            // bW is 7 only for the straight and hammer piece that follow. It is reset to 9 before
            // the slide, so every later piece sees 9.
            bW = 7f;
            Straight(18f, 1);
            S_Hammers(26f, 2);
            bW = 9f;
            S_Slide(42f, 10f, false);    // jump + vai e vem (cogumelos) + deslizador
            Straight(10f, items: true);
            // c2 Tombo na cratera (tombador longo)
            S_MovingGap(3, 3.2f, 3.6f);
            Straight(10f);
            Checkpoint();
            S_Turn(90f, 14f);
            S_FallTiles(17f);
            Straight(12f, items: true);
            // c3a Jardim exotico (ventilador de alto alcance)
            S_Spinners(30f, 3, 120f);
            S_Turn(-60f, 16f);
            S_Belt(24f, 4f);
            Straight(8f);
            Checkpoint();
            // c3b Carrossel de troncos
            S_Crushers(24f, 3);
            S_Ramp(14f, 3f);
            Straight(4f);                       // respiro antes do salto
            S_Gap(6.5f);
            Straight(14f, items: true);
            S_Logs(24f, 2);
            S_Turn(45f, 18f);
            Straight(16f, 2);
            Checkpoint();
            // c4 Cerca de jardim + cogumelos-trampolim
            S_Hammers(20f, 2);
            S_Slide(30f, 6f, false);     // cogumelos no sobe e desce + deslizador
            Straight(30f, 3);
            S_Finish();
        }

        // ---------------- DESERTO ----------------
        void BuildDesertTrack()
        {
            // Follows the forest pattern with the desert palette, never assigns bW, and gives
            // S_Slide false as its third argument each time.
            theme = MakeTheme(1);
            S_Start();
            Straight(20f, 1, items: true);
            // c0 Muralha de tijolos + pedras rolando
            S_Turn(-30f, 20f);
            S_Crushers(26f, 3);
            Straight(10f);
            S_Rollers(36f, 7f, 9f, 2.6f);
            Straight(10f, items: true);
            Checkpoint();
            // c1 Escorregador de areia + deserto abrasador
            S_Slide(45f, 9f, false);
            Straight(4f);
            S_Gap(5f);
            Straight(12f);
            S_Spinners(28f, 2, 125f);
            S_Turn(90f, 16f);
            S_Belt(26f, 5f);
            Straight(10f, items: true);
            Checkpoint();
            // c2 Ruinas antigas (pista larga) + esmagador de colunas
            S_Split(40f);
            Straight(4f);
            S_JumpUp(5f, 5f);
            Straight(16f, 1);
            S_Hammers(26f, 2);
            S_Turn(-90f, 14f);
            Straight(4f);
            S_MovingGap(3, 3.4f, 3.4f);
            Straight(12f, items: true);
            Checkpoint();
            // c3 Pedras rolando + escorregador rapido
            S_Rollers(30f, 6f, 10f, 2.2f);
            Straight(8f);
            S_Slide(36f, 8f, false);
            S_FallTiles(14f);
            Straight(10f);
            S_Crushers(20f, 2);
            S_Turn(45f, 18f);
            Checkpoint();
            // c4 Tuneis desabando + Esfinge elevadora
            S_Logs(26f, 2);
            Straight(4f);
            S_Gap(6.5f);
            Straight(10f, items: true);
            S_Spinners(24f, 2, 135f);
            Straight(34f, 3);
            S_Finish();
        }

        // ---------------- GELO (o classico: mesma pista do jogo) ----------------
        void BuildIceTrack()
        {
            // The ice build is the only one that uses IceFloor, and it always passes true as
            // S_Slide's third argument.
            theme = MakeTheme(2);
            S_Start();
            Straight(18f, 1, items: true);
            S_Ramp(24f, 5f);
            S_Spinners(26f, 2, 130f);
            S_Turn(60f, 16f);
            IceFloor(30f);
            Straight(4f);
            S_Gap(4.5f);
            Straight(10f, items: true);
            Checkpoint();
            // c1 Abismo
            S_Rollers(38f, 8f, 9f, 2.4f);
            Straight(6f);
            S_Hammers(26f, 2);
            S_Turn(-90f, 14f);
            Straight(4f);
            S_MovingGap(4, 3.4f, 3.2f);
            Straight(10f, items: true);
            Checkpoint();
            // c2 Caixas trem-bala + Velocistas do Galinheiro
            S_Slide(50f, 12f, true);
            Straight(6f);
            S_Ramp(12f, 2.5f);
            S_Gap(6.5f);
            Straight(4f);
            S_FallTiles(17f);
            Straight(10f, items: true);
            S_Split(44f);
            Straight(6f);
            Checkpoint();
            // c3 Lago de Gelo + Tornado de Pratos
            S_JumpUp(5f, 5f);
            S_Logs(26f, 3);
            S_Turn(90f, 16f);
            IceFloor(26f, true);
            S_Crushers(22f, 3);
            Straight(10f, items: true);
            Checkpoint();
            // c4 Cachoeira (esguicho) + Trem-bala do Abismo
            S_Belt(24f, 5f);
            Straight(6f);
            S_Rollers(30f, 6f, 11f, 2f);
            Straight(6f);
            S_Slide(44f, 10f, true);
            Straight(6f);
            S_Spinners(24f, 2, 140f);
            // Every track ends on a straight with three speed pads before S_Finish: 30 units on
            // the forest track, 34 on the desert and 36 on ice.
            Straight(36f, 3);
            S_Finish();
        }
    }
}
