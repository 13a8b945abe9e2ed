using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Coisas que cliente e servidor precisam concordar ao pé da letra: quantos por lado
    /// cada modo tem, onde cada partida é desenhada, de quantos pontos cada modo joga.
    /// </summary>
    public static class ArenaPvp
    {
        public const int MinLevel = 20;
        public const int Modes = 3; // 1x1, 2x2, 4x4
        public static readonly string[] ModeNames = { "1x1", "2x2", "4x4" };
        public const int Maps = 3;
        public static readonly string[] MapNames = { "Bosque das Cerejeiras",
                                                     "Clareira de Lumenrael",
                                                     "Ruínas do Deserto" };
        // uma frase do que tem em cada mapa -- aparece na ficha da arena, pra quem vai
        // entrar ver com o que está se metendo
        public static readonly string[] MapSubs = { "cerejeiras em flor, pontes de madeira e lanternas",
                                                    "árvores élficas gigantes e pedra branca",
                                                    "colunas de arenito quebradas e névoa de areia" };

        /// <summary>
        /// A cor que fala com quem já joga: as cerejeiras em flor são rosa, Lumenrael é
        /// azul-élfico, as Ruínas do Deserto são ouro de areia. Bolinha ou chip de mapa
        /// pinta com ela e a pessoa não precisa ler o nome pra saber onde a próxima luta é.
        /// </summary>
        public static Color MapColor(int map)
        {
            switch (map)
            {
                case 0: return new Color(1f, 0.60f, 0.78f);
                case 1: return new Color(0.45f, 0.82f, 1f);
                default: return new Color(1f, 0.78f, 0.42f);
            }
        }

        public const int Slots = 81;             // 9x9 na ilha invisível do PvP
        public const float ArenaY = -1600f;      // Y da ilha: arena, falas e preview
        public const float SlotSpacing = 700f;   // ≥ 2 × RING_MAX de pvp.js
        public const byte Area = 5;

        /// <summary>Canto da área 5 onde a partida <paramref name="slot"/> é desenhada.</summary>
        public static Vector3 OriginOf(int slot)
        {
            slot = Mathf.Clamp(slot, 0, Slots - 1);
            // Column is slot % 9 and row is slot / 9, each shifted by -4 so the 9x9 grid is
            // centred on zero. Slot 0 lands at (-2800, -1600, -2800), slot 40 at (0, -1600, 0) and
            // slot 80 at (2800, -1600, 2800). Out-of-range slots are clamped first, so they share
            // an edge cell.
            return new Vector3((slot % 9 - 4) * SlotSpacing, ArenaY, (slot / 9 - 4) * SlotSpacing);
        }

        // Tamanho da área ajustado para não "vazar" os mapas (clareiras dos biomas)
        /// <summary>Raio do anel de cada modo (a arena quadrada tem esse raio +8 em tudo).</summary>
        public static float RadiusOf(int mode)
        {
            switch (mode)
            {
                case 1: return 26;                       // 2x2
                // Any mode 0 or below counts as 1x1 (20), and any mode above 1 counts as 4x4 (32).
                default: return mode <= 0 ? 20 : 32;     // 1x1 / 4x4
            }
        }

        /// <summary>Desloque de spawn relativo ao centro da arena, olhando para o centro.</summary>
        public static Vector3 SpawnOffset(int mode, int team, int idx)
        {
            int tsz = TeamSize(mode);
            float rad = RadiusOf(mode);
            // Places team members evenly on either side of zero, 3.2 apart. In 4x4, idx 0..3 gives
            // -4.8, -1.6, 1.6 and 4.8. An idx outside the team is clamped to an end spot.
            float sideways = (Mathf.Clamp(idx, 0, tsz - 1) - (tsz - 1) * 0.5f) * 3.2f;
            float dz = rad - 4.5f;
            // Both sides stand rad - 4.5 from the centre, so 1x1 gives z = ±15.5. Any team other
            // than 0 takes the +Z side with X mirrored.
            return team == 0 ? new Vector3(sideways, 0f, -dz)
                             : new Vector3(-sideways, 0f, dz);
        }

        /// <summary>Onde a parede fecha a passagem da arena (em Z local, antes da borda do anel).</summary>
        public static float GateZ(int mode) { return RadiusOf(mode) - 8.5f; }

        public static readonly string[] TierNames = {
            "Bronze", "Prata", "Ouro", "Platina", "Diamante", "Mestre", "Lenda" };
        /// <summary>
        /// This has one entry fewer than TierNames. Lenda is reached only through the position
        /// check in TierOf, never by rating alone.
        /// </summary>
        public static readonly int[] TierMin = { 0, 1100, 1300, 1500, 1700, 1900 };

        public const float AcceptTime = 10f;    // janela pra aceitar o desafio
        public const float LoadTime = 15f;      // chegada à arena
        public const float PrepTime = 5f;       // contagem antes de lutar
        public const float RoundTime = 150f;    // limite de cada round
        public const float RoundEndTime = 4f;   // placar do round
        public const float EndTime = 9f;        // resultado final
        public const float SuddenDeath = 30f;   // últimos segundos: o anel encolhe
        public const float RingMin = 5f;        // raio mínimo quando o anel fecha
        public const int WinRounds = 2;         // rounds pra levar a partida
        public const int MaxRounds = 5;         // limite de rounds

        // fases partilhadas com o servidor (vivem na ficha da partida)
        public const byte PLoad = 0, PPrep = 1, PFight = 2, PRoundEnd = 3, PEnded = 4;

        /// <summary>Tamanho de cada lado em cada modo (1x1 / 2x2 / 4x4).</summary>
        public static int TeamSize(int mode)
        {
            if (mode <= 0) return 1;
            return mode == 1 ? 2 : 4;
        }

        /// <summary>
        /// Raio atual do anel: normalmente o já conhecido, mas, nos
        /// <see cref="SuddenDeath"/> segundos finais, desliza até <see cref="RingMin"/>
        /// pra ninguém estacionar atrás da parede até o fim do tempo.
        /// </summary>
        public static float RingRadius(int mode, byte phase, float phaseLeft)
        {
            float full = RadiusOf(mode) + 1f;     // 1 = GRACE de dist() no servidor
            // Outside PFight, or before the last SuddenDeath seconds, the ring stays at full size.
            if (phase != PFight || phaseLeft >= SuddenDeath) return full;
            // In the last SuddenDeath seconds of a fight the ring shrinks linearly. For 1x1, full
            // is 21, so at 15 s left the radius is Lerp(5, 21, 0.5) = 13. At 0 s or below, the
            // clamp holds it at RingMin.
            return Mathf.Lerp(RingMin, full, Mathf.Clamp01(phaseLeft / SuddenDeath));
        }

        // medalha pelo rating -- a mesma conta do servidor, que é quem publica a posição.
        // Lenda = top 100 com chão: antes disso não dá, e quem passa do chão e ainda não
        // entrou no top 100 continua sendo Mestre.
        public const int StartRating = 1000;
        public const int LegendTop = 100, LegendMin = 1900;

        public static int TierOf(int rating, int pos)
        {
            // Lenda needs both a published position from 1 to 100 and at least LegendMin rating.
            // Position 0 or below means unranked. The result is TierMin.Length (6), which has no
            // threshold of its own in TierMin.
            if (pos > 0 && pos <= LegendTop && rating >= LegendMin) return TierMin.Length; // Lenda
            // The loop stops before index 0, so any rating under 1100, including negative ones,
            // falls through to Bronze. For example, 1250 gives 1 (Prata), and 2000 outside the top
            // 100 gives 5 (Mestre).
            for (int i = TierMin.Length - 1; i > 0; i--) if (rating >= TierMin[i]) return i;
            return 0;
        }

        public static Color TierColor(int tier)
        {
            switch (tier)
            {
                case 0: return new Color(0.82f, 0.55f, 0.34f);
                case 1: return new Color(0.78f, 0.84f, 0.92f);
                case 2: return new Color(1f, 0.82f, 0.32f);
                case 3: return new Color(0.42f, 0.95f, 0.85f);
                case 4: return new Color(0.5f, 0.75f, 1f);
                case 5: return new Color(0.82f, 0.5f, 1f);
                default: return new Color(1f, 0.42f, 0.38f); // Lenda
            }
        }

        /// <summary>Quanto muda o rating de quem joga (score 1 = ganhou, 0,5 = empate, 0 = perdeu).</summary>
        public static int EloDelta(float mine, float theirs, float score, int games)
        {
            // This is the expected score. With mine 1000, theirs 1200, k 40: exp ≈ 0.24, a win
            // gives +30 and a loss gives -10. Equal ratings give ±20.
            float exp = 1f / (1f + Mathf.Pow(10f, (theirs - mine) / 400f));
            float k = games < 10 ? 40f : games < 30 ? 32f : 24f;
            // From 2000 rating the step is capped at 20 whatever the game count.
            if (mine >= 2000f) k = Mathf.Min(k, 20f);
            int d = Mathf.RoundToInt(k * (score - exp));
            // A win always moves at least +1 and a loss at least -1, even against a much weaker
            // side. A draw can give 0.
            if (score > 0.99f && d < 1) d = 1;
            if (score < 0.01f && d > -1) d = -1;
            return d;
        }

        public static string Clock(float s)
        {
            // Rounds up, so 0.2 s shows "0:01" and only a true zero or negative value shows
            // "0:00". 150 shows "2:30".
            int v = Mathf.Max(0, Mathf.CeilToInt(s));
            return (v / 60) + ":" + (v % 60).ToString("00");
        }

        public const float RoundSeconds = RoundTime;                      // duração do round
        /// <summary>
        /// Elapsed round time at which the ring starts closing: 150 - 30 = 120 s.
        /// </summary>
        public const float RingStartSeconds = RoundTime - SuddenDeath;    // quando o anel começa a fechar
        /// <summary>Depuração: todas as classes clássicas no nível de ascensão e ascendidas, no save atual.</summary>
        public static void DebugAscendAll(Fighter player, Fighter boss)
        {
            var s = WorldSave.Current;
            if (s == null) return;
            foreach (int w in WeaponRegistry.ClassicAll)
            {
                while (s.WeaponLevel(w) < AscensionTree.MaxPoints) s.weaponXp[w] += WorldSave.WeaponXpFor(s.WeaponLevel(w));
                s.SetAscBit(w);
            }
            AscensionTree.Migrate(s);
            // Writes the changed save straight away.
            WorldSave.Save();
        }
    }

    /// <summary>
    /// A regra da partida: pvp.js no servidor tem que dizer exatamente isto.
    /// </summary>
    public class ArenaCore
    {
        public class P
        {
            public uint id; public string name = ""; public string key = ""; public byte team, idx;
            public bool alive = true, left, arrived, credited;
            public float hp = 1f; public float dmg, outFor;
            public int kills, deaths;
            public int rating = ArenaPvp.StartRating, level;
            public byte cls = 255;   // escolhida na preparação; 255 = nenhuma
        }
        public readonly List<P> players = new List<P>();
        public int id, slot;
        public byte mode, map, phase;
        public float phaseLeft;
        public int round;
        public int scoreA, scoreB;
        public sbyte roundWinner = -1, winner = -1;
        /// <summary>
        /// Every state change sets this. Nothing in this class clears it.
        /// </summary>
        public bool changed;   // esta partida mexeu em jogador -- o dono republica o lobby

        public P Find(uint pid) { foreach (var p in players) if (p.id == pid) return p; return null; }
        public int Alive(int team)
        {
            int n = 0; foreach (var p in players) if (p.team == team && p.alive && !p.left) n++; return n;
        }
        public int Present(int team)   // quem ainda está na partida, vivo ou não
        {
            int n = 0; foreach (var p in players) if (p.team == team && !p.left) n++; return n;
        }

        public float TeamHp(int team)
        {
            // The divisor counts every member of the team, including dead and departed ones. A 2x2
            // side with one player at 0.8 and one who left averages 0.4.
            float sum = 0; int n = 0;
            foreach (var p in players)
            {
                if (p.team != team) continue;
                n++; if (p.alive && !p.left) sum += Mathf.Clamp01(p.hp);
            }
            return n > 0 ? sum / n : 0f;
        }

        public void Tick(float dt)
        {
            // The timer keeps counting down in every phase. PEnded has no case, so the match stays
            // there.
            phaseLeft -= dt;
            switch (phase)
            {
                case ArenaPvp.PLoad:   // todo mundo lá, ou acabou o tempo
                    bool all = true;
                    foreach (var p in players) if (!p.left && !p.arrived) all = false;
                    if (!all && phaseLeft > 0f) break;
                    // Anyone still not arrived when loading ends is marked left and dead, so the
                    // forfeit check below treats them as gone.
                    foreach (var p in players) if (!p.arrived && !p.left) { p.left = true; p.alive = false; }
                    // If a whole side never arrived, the match ends here without playing a round.
                    if (CheckForfeit()) break;
                    StartRound();
                    break;
                case ArenaPvp.PPrep:
                    if (phaseLeft <= 0f)
                    {
                        phase = ArenaPvp.PFight; phaseLeft = ArenaPvp.RoundTime; changed = true;
                    }
                    break;
                case ArenaPvp.PFight:
                    int want = Alive(0), thm = Alive(1);
                    // Elimination is checked before the timer. If both sides hit zero together the
                    // result is 2, a draw. Result codes are 0 for team 0, 1 for team 1 and 2 for a
                    // draw.
                    if (want == 0 || thm == 0) { EndRound(want > 0 ? 0 : thm > 0 ? 1 : 2); break; }
                    if (phaseLeft <= 0f)
                    {
                        float a = TeamHp(0), b = TeamHp(1);
                        // On timeout the round goes to the higher average team hp. A gap under
                        // 0.005 counts as a draw (2).
                        EndRound(Mathf.Abs(a - b) < 0.005f ? 2 : a > b ? 0 : 1);
                    }
                    break;
                case ArenaPvp.PRoundEnd:
                    if (phaseLeft > 0f) break;
                    if (CheckForfeit()) break;
                    // Drawn rounds score for nobody, so MaxRounds caps the match. A 1-1 after five
                    // rounds ends as a draw.
                    if (scoreA >= ArenaPvp.WinRounds || scoreB >= ArenaPvp.WinRounds ||
                        round >= ArenaPvp.MaxRounds)
                    {
                        EndMatch(scoreA > scoreB ? 0 : scoreB > scoreA ? 1 : 2); break;
                    }
                    StartRound();
                    break;
            }
        }

        void StartRound()
        {
            round++; phase = ArenaPvp.PPrep; phaseLeft = ArenaPvp.PrepTime; roundWinner = -1;
            foreach (var p in players)
            { p.alive = !p.left; p.hp = 1f; p.credited = false; }
            changed = true;
        }

        void EndRound(int w)
        {
            if (w == 0) scoreA++; else if (w == 1) scoreB++;
            roundWinner = (sbyte)w; phase = ArenaPvp.PRoundEnd; phaseLeft = ArenaPvp.RoundEndTime;
            changed = true;
        }

        public void EndMatch(int w)
        {
            // Only the first result sticks. Later calls, including ones from outside this class,
            // do nothing.
            if (phase == ArenaPvp.PEnded) return;
            winner = (sbyte)w; phase = ArenaPvp.PEnded; phaseLeft = ArenaPvp.EndTime;
            changed = true;
        }

        /// <summary>Se sumiu um lado todo, o outro vence; se sumiram os dois, é empate.</summary>
        bool CheckForfeit()
        {
            int a = Present(0), b = Present(1);
            if (a > 0 && b > 0) return false;
            EndMatch(a > 0 ? 0 : b > 0 ? 1 : 2);
            return true;
        }

        public void Died(uint pid, uint killer)
        {
            if (phase != ArenaPvp.PFight) return;
            P v = Find(pid); if (v == null || v.left) return;
            if (v.alive) { v.alive = false; v.hp = 0f; v.deaths++; changed = true; }
            // A repeated report of the same death does not count the death again, but a later
            // report naming a killer can still credit a kill once.
            if (v.credited || killer == 0) return;
            P k = Find(killer);
            // Self-kills and team kills credit nobody.
            if (k != null && k != v && k.team != v.team) { k.kills++; v.credited = true; }
        }

        public void Left(uint pid)
        {
            P p = Find(pid); if (p == null || p.left) return;
            p.left = true; p.alive = false; p.hp = 0f; changed = true;
            // During loading, departures are settled by the PLoad branch when loading ends. After
            // the end, nothing more is decided.
            if (phase != ArenaPvp.PLoad && phase != ArenaPvp.PEnded) CheckForfeit();
        }

        public void Write(BinaryWriter w)
        {
            // Read consumes fields in exactly this order and width, so both methods must change
            // together.
            w.Write(id); w.Write((byte)slot); w.Write(mode); w.Write(map); w.Write(phase);
            w.Write(phaseLeft);
            w.Write((byte)Mathf.Clamp(round, 0, 255));
            w.Write((byte)Mathf.Clamp(scoreA, 0, 255));
            w.Write((byte)Mathf.Clamp(scoreB, 0, 255));
            w.Write(roundWinner); w.Write(winner);
            // At most 16 players are sent. The key and credited fields are never sent.
            int n = Mathf.Min(players.Count, 16); w.Write((byte)n);
            for (int i = 0; i < n; i++)
            {
                var p = players[i];
                w.Write(p.id); w.Write(p.name ?? ""); w.Write(p.team); w.Write(p.idx);
                // The flag bits are 1 = alive, 2 = left, 4 = arrived. Read decodes the same bits.
                w.Write((byte)((p.alive ? 1 : 0) | (p.left ? 2 : 0) | (p.arrived ? 4 : 0)));
                w.Write(Mathf.Clamp01(p.hp));
                w.Write((byte)Mathf.Clamp(p.kills, 0, 255)); w.Write((byte)Mathf.Clamp(p.deaths, 0, 255));
                w.Write(Mathf.Clamp(Mathf.RoundToInt(p.dmg), 0, int.MaxValue));
                // Rating and level are clamped to 0..32767 to fit a short.
                w.Write((short)Mathf.Clamp(p.rating, 0, 32767));
                w.Write(p.cls);
                w.Write((short)Mathf.Clamp(p.level, 0, 32767));
            }
        }

        public static ArenaCore Read(BinaryReader r)
        {
            var s = new ArenaCore {
                id = r.ReadInt32(), slot = r.ReadByte(), mode = r.ReadByte(), map = r.ReadByte(),
                phase = r.ReadByte(), phaseLeft = r.ReadSingle(),
                round = r.ReadByte(), scoreA = r.ReadByte(), scoreB = r.ReadByte(),
                roundWinner = r.ReadSByte(), winner = r.ReadSByte() };
            // An out-of-range mode or map is clamped to the last one instead of indexing past the
            // name arrays.
            s.mode = (byte)Mathf.Min(s.mode, ArenaPvp.Modes - 1);
            s.map = (byte)Mathf.Min(s.map, ArenaPvp.Maps - 1);
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                var p = new P { id = r.ReadUInt32(), name = r.ReadString(), team = r.ReadByte(), idx = r.ReadByte() };
                int f = r.ReadByte();
                p.alive = (f & 1) != 0; p.left = (f & 2) != 0; p.arrived = (f & 4) != 0;
                p.hp = r.ReadSingle(); p.kills = r.ReadByte(); p.deaths = r.ReadByte();
                p.dmg = r.ReadInt32(); p.rating = r.ReadInt16(); p.cls = r.ReadByte();
                p.level = r.ReadInt16();
                // Any team above 1 is read as team 1, so every player counts for one of the two
                // sides.
                p.team = (byte)Mathf.Min(p.team, 1);
                s.players.Add(p);
            }
            return s;
        }

        // fases da partida com os nomes usados no mundo
        public const byte Wait = ArenaPvp.PLoad, Prep = ArenaPvp.PPrep, Fight = ArenaPvp.PFight, Between = ArenaPvp.PRoundEnd, Done = ArenaPvp.PEnded;
    }
}
