/*
 * Holds a fixed table of manual class skills, keyed by weapon index, and answers lookups on it.
 * Rows 0 to 18 come from the class table, and weapon 41 maps to its own one-entry row. Skills come
 * in three kinds, each unlocked differently: summons by weapon level, performances as soon as the
 * weapon is owned, and the rest through the class passive tree. Performers keeps a shared map from
 * each fighter to the melody it is playing. ShowTime reads that map to detect a different melody
 * nearby and prunes dead entries along the way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Habilidades manuais de cada classe, com recarga; valem para o jogador e para o bot.
    public static class ClassSkills
    {
        /// <summary>
        /// Indexed by a summon's sub, not by its position in the row; for example sub 3 needs
        /// weapon level 15.
        /// </summary>
        public static readonly int[] UnlockLevel = {1, 5, 10, 15, 18, 21, 25, 28};   // nível da arma para cada summon (pelo sub)
        public static readonly int[] BuffLevel = {6, 14};                     // a 1ª e a 2ª magia de buff no nível 6 e 14
        /// <summary>
        /// Counts only the class rows (19), so weapon 41 is not included even though Has accepts
        /// it.
        /// </summary>
        public static int CountWeapons => Defs.Length;                        // só as classes
        /// <summary>
        /// True for 0 to 18 and for 41; any other index has no skills.
        /// </summary>
        public static bool Has(int weapon) => (weapon >= 0 && weapon < Defs.Length) || weapon == 41;   // a lança é da Dragon Lance

        /// <summary>
        /// Out-of-range indices are clamped rather than rejected: 25 reads row 18 and -3 reads row
        /// 0. Callers should check Has or Count first.
        /// </summary>
        private static ClassSkillDef[] Row(int weapon) => weapon == 41 ? LanceDefs : Defs[Mathf.Clamp(weapon, 0, Defs.Length - 1)];
        /// <summary>
        /// Returns 0 for an unknown weapon, unlike Row and Get, which clamp to a real row.
        /// </summary>
        public static int Count(int weapon) => weapon == 41 ? LanceDefs.Length : (weapon >= 0 && weapon < Defs.Length ? Defs[weapon].Length : 0);
        /// <summary>
        /// Both indices are clamped, so weapon 12 with i = 5 returns entry 1, Purificação.
        /// </summary>
        public static ClassSkillDef Get(int weapon, int i) { var a = Row(weapon); return a[Mathf.Clamp(i, 0, a.Length - 1)]; }

        /// <summary>
        /// Gives a buff skill's rank among the buff skills of its row, or -1 if i is out of range
        /// or the skill is not a buff.
        /// </summary>
        public static int BuffOrder(int weapon, int i)
        {
            var a = Row(weapon);
            if (i < 0 || i >= a.Length || !a[i].Buff) return -1;
            int n = 0;
            // Counts Buff-flagged entries before i; if entries 0 and 2 are buffs, i = 2 returns 1.
            for (int k = 0; k < i; k++) if (a[k].Buff) n++;
            return n;
        }
        /// <summary>
        /// Matches 15 and 16 only, although only row 15 holds performance entries.
        /// </summary>
        public static bool IsPerformer(int weapon) => weapon == 15 || weapon == 16;
        public static bool IsSummoner(int weapon) => weapon == 2;
        // a 5ª habilidade do necro é escondida
        public static bool HiddenSkill(int weapon, int i) => weapon == 2 && i == 4;
        /// <summary>
        /// Row 15 counts as both support and performer.
        /// </summary>
        public static bool IsSupport(int weapon) => weapon == 12 || weapon == 13 || weapon == 14 || weapon == 15;

        public static bool Unlocked(WorldSave s, int weapon, int i)
        {
            // Also rejects i outside the row, so Get's clamp never changes the index here.
            if (s == null || !s.OwnsWeapon(weapon) || i < 0 || i >= Count(weapon)) return false;
            var d = Get(weapon, i);
            if (d.summon)
            {
                // Summons ignore the passive tree. Necromancer entry 5 is Sum(4), so it unlocks at
                // weapon level 18; the clamp keeps a sub above 7 at level 28.
                return s.WeaponLevel(weapon) >= UnlockLevel[Mathf.Clamp(d.sub, 0, UnlockLevel.Length - 1)];
            }
            // Performances need only ownership of the weapon, which was already checked above.
            if (d.perform) return true;
            // A node of 0 or below counts as no node, so the skill stays locked.
            int node = PassiveTree.ClassNodeOf(weapon, i);
            return node > 0 && PassiveTree.Has(s, node);                  // habilidade vira nó da árvore de passivas da classe
        }
        /// <summary>
        /// Clamps to 0 to 41 before sampling the weapon's effect color.
        /// </summary>
        public static Color ColorOf(int weapon) => WeaponRegistry.Sample(Mathf.Clamp(weapon, 0, 41)).FxColor;

        // desc = o que faz.
        private static ClassSkillDef S(int style, string n, string d, float cd, float dur, params ClassFx[] fx) => new ClassSkillDef { name = n, desc = d, cd = cd, dur = dur, fx = fx, style = style };
        // especial: 1 intocável, 2 sangue de berserker, 4 cura da party, 5 escudo, 6 imune, 7 purificação, 8 acorde dissonante, 9 mushin, 10 roda do destino, 11 palmas do chi
        private static ClassSkillDef Sp(int style, string n, string d, float cd, float dur, int special, float val, params ClassFx[] fx) => new ClassSkillDef { name = n, desc = d, cd = cd, dur = dur, fx = fx, special = special, val = val, style = style };
        /// <summary>
        /// The recharge (cd) equals the summon's respawn time, which the description also shows
        /// rounded to whole seconds; sub records the summon index for UnlockLevel and the spawn.
        /// </summary>
        private static ClassSkillDef Sum(int i) => new ClassSkillDef { name = Summons.Names[i], desc = Summons.Descs[i] + " Segue você, luta até morrer e fica mais forte com o seu nível e equipamento. Morreu: recarrega " + Summons.Respawn[i].ToString("0") + " s. Aperte a tecla de novo para dispensar.", cd = Summons.Respawn[i], dur = 0f, summon = true, sub = i };
        /// <summary>
        /// Every melody shares a fixed 30 s recharge and has no duration; sub is the melody index
        /// that Performers stores.
        /// </summary>
        private static ClassSkillDef Perf(int i, string n, string d) => new ClassSkillDef { name = n, desc = d, cd = 30f, dur = 0f, perform = true, sub = i };
        /// <summary>
        /// party defaults to false, so an effect applies only to the caster unless it is marked for
        /// the party.
        /// </summary>
        private static ClassFx F(Fighter.BuffStat s, float v, bool party = false) => new ClassFx(s, v, party);

        /// <summary>
        /// Short aliases keep the table rows readable; some rows still spell out Fighter.BuffStat
        /// in full, with the same result.
        /// </summary>
        const Fighter.BuffStat Dmg = Fighter.BuffStat.Damage, Def = Fighter.BuffStat.Defense, Mov = Fighter.BuffStat.Move, Steal = Fighter.BuffStat.Lifesteal,
                               Haste = Fighter.BuffStat.Haste, Crit = Fighter.BuffStat.Crit, Skill = Fighter.BuffStat.Skill, Cdr = Fighter.BuffStat.Cdr,
                               Luck = Fighter.BuffStat.Luck, Atk = Fighter.BuffStat.AtkSpd;

        // style = o estilo da habilidade (cor dela no HUD); summon = invoca companheiro; sub = índice do summon ou da melodia.
        static readonly ClassSkillDef[][] Defs =
        {
            // 0
            new[]
            {
                Sp(2, "Mushin", "Mente vazia: +30% de chance de crítico por 8 s e as recargas das habilidades voltam na hora.", 50, 8, 9, 0, F(Fighter.BuffStat.Crit, 0.3f)),
            },
            // 1
            new[]
            {
                Sp(0, "Fúria do Titã", "+30% de dano e imune a atordoamento, medo e empurrões por 8 s.", 40, 8, 6, 0, F(Fighter.BuffStat.Damage, .3f)),
            },
            // 2 (Necromancer)
            new[]
            {
                Sum(0), Sum(1), Sum(2), Sum(3),
                S (3, "Tomo Proibido", "+30% de dano das habilidades e 8% de roubo de vida por 10 s.", 40, 10, F(Skill, .3f), F(Steal, .08f)),
                Sum(4), Sum(5), Sum(6), Sum(7),
            },
            // 3
            new[]
            {
                S (1, "Vento Favorável", "+25% de velocidade de ataque, +20% de velocidade e +15% de dano das habilidades por 10 s.", 35, 10, F(Atk,.25f), F(Mov,.2f), F(Skill,.15f)),
            },
            // 4
            new[]
            {
                S (1, "Tambor Cheio", "+40% de velocidade de ataque e +15% de chance de crítico por 8 s.", 35, 8, F(Atk,.4f), F(Crit,.15f)),
            },
            // 5
            new[]
            {
                S (3, "Sobrecarga Elemental", "+35% de dano das habilidades e -25% no tempo de recarga por 8 s.", 40, 8, F(Skill,.35f), F(Cdr,.25f)),
            },
            // 6
            new[]
            {
                Sp(0, "Chi Inabalável", "Abre um círculo de chi no chão e desfere 32 palmadas rapidíssimas em todos os inimigos dentro dele, travando-os; no fim, uma palmada dupla de chi arremessa todos para fora.", 22, 0, 11, 0),
            },
            // 7
            new[]
            {
                Sp(2, "Véu da Morte", "Fica intocável por 1,2 s; depois +40% de velocidade e +30% de chance de crítico por 6 s.", 30, 6, 1, 0, F(Mov,.4f), F(Crit,.3f)),
            },
            // 8
            new[]
            {
                Sp(0, "Sangue de Berserker", "Paga 15% da vida atual: +40% de dano e 10% de roubo de vida por 8 s.", 45, 8, 2, 0, F(Dmg,.4f), F(Steal,.1f)),
            },
            // 9
            new[]
            {
                S (1, "Olho de Falcão", "+30% de dano e +20% de chance de crítico por 10 s.", 40, 10, F(Dmg,.3f), F(Crit,.2f)),
            },
            // 10
            new[]
            {
                Sp(3, "Égide Rúnica", "Escudo de runas que absorve dano igual a 25% da sua vida e +20% de dano das habilidades por 8 s.", 35, 8, 5, .25f, F(Skill,.2f)),
            },
            // 11
            new[]
            {
                S (2, "Mãos Leves", "+35% de velocidade de ataque, +20% de velocidade e +15% de chance de drop por 10 s.", 35, 10, F(Atk,.35f), F(Mov,.2f), F(Luck,.15f)),
            },
            // 12
            new[]
            {
                S (4, "Bênção da Luz", "Você e a party em volta (12 m): +15% de dano e -15% de dano recebido por 12 s.", 35, 12, F(Dmg,.15f,true), F(Def,.15f,true)),
                Sp(4, "Purificação", "Tira maldição e medo da party em volta e cura 15% da vida de todos.", 25, 0, 7, .15f),
            },
            // 13
            new[]
            {
                Sp(0, "Baluarte", "Escudo que absorve dano igual a 30% da sua vida; a party em volta ganha metade (8 s).", 35, 8, 5, .3f),
                Sp(0, "Juramento do Guardião", "Imune a atordoamento, medo e empurrões e -30% de dano recebido; a party em volta recebe -15% (8 s).", 40, 8, 6, 0, F(Def,.3f), F(Def,.15f,true)),
            },
            // 14
            new[]
            {
                Sp(4, "Fonte da Vida", "A party em volta cura 6% da vida por segundo durante 5 s.", 30, 5, 4, .06f),
                S (4, "Graça Celestial", "Você e a party em volta: -20% no tempo de recarga e +10% de velocidade por 12 s.", 40, 12, F(Cdr,.2f,true), F(Mov,.1f,true)),
            },
            // 15 (Performer)
            new[]
            {
                Perf(0, "The Bards Toast", "Performance: você e os aliados a até 10 m curam 3% da vida por segundo. Focado na música: anda devagar e não ataca. Aperte de novo ou C para parar."),
                Perf(1, "Windsweep Lullaby", "Performance: você e os aliados a até 10 m ganham +30% de velocidade. Focado na música: anda devagar e não ataca. Aperte de novo ou C para parar."),
                Perf(2, "La Virtud", "Performance: você e os aliados a até 10 m ganham -25% de recarga e +25% de dano das habilidades. Focado na música. Aperte de novo ou C para parar."),
                Perf(3, "La Espada de Acero", "Performance: você e os aliados a até 10 m causam +15% de dano e recebem -15% de dano. Focado na música. Aperte de novo ou C para parar."),
                S (5, "Refrão Heroico", "Você e a party em volta: +20% de dano e +15% de velocidade de ataque por 12 s.", 35, 12, F(Dmg,.2f,true), F(Atk,.15f,true)),
                Sp(5, "Acorde Dissonante", "Inimigos em volta (8 m) causam -25% de dano e recebem +20% de dano por 8 s.", 35, 8, 8, 0f),
            },
            // 16
            new[]
            {
                S (5, "Ritmo", "+25% de velocidade de ataque por 8 s.", 30, 8, F(Atk,.25f)),
            },
            // 17
            new[]
            {
                Sp(3, "Roda do Destino", "Tira uma carta por 10 s: +35% de dano, +30% de crítico, -35% de recarga ou +40% de velocidade (sorteado).", 35, 10, 10, 0f),
            },
            // 18
            new[]
            {
                S (3, "Dobra do Tempo", "-35% no tempo de recarga e +25% de velocidade por 8 s.", 40, 8, F(Cdr,.35f), F(Mov,.25f)),
            },
        };

        // Lança da Dragon Lance (arma 41).
        private static readonly ClassSkillDef[] LanceDefs =
        {
            S (0, "Escamas do Dragão", "Escamas espectrais cobrem o corpo: -25% de dano recebido e +15% de dano por 8 s.", 40, 8, F(Def,.25f), F(Dmg,.15f)),
        };
    }

    /// <summary>
    /// Tracks live performances so that performers with different melodies can detect one another.
    /// </summary>
    public static class Performers
    {
        // a melodia que cada performer está a tocar neste momento.
        private static readonly Dictionary<Fighter, int> kind = new Dictionary<Fighter, int>();
        /// <summary>
        /// Global switch; while false, ShowTime always returns false and does no pruning.
        /// </summary>
        public static bool ShowTimeOn;

        /// <summary>
        /// Turning on stores or overwrites the fighter's melody, and turning off removes the
        /// fighter; a null fighter is ignored.
        /// </summary>
        public static void Set(Fighter f, int k, bool on)
        {
            if (f == null) return;
            if (on) kind[f] = k; else kind.Remove(f);
        }

        // true se outro performer vivo, a tocar uma melodia diferente da sua, está dentro do raio.
        public const float ShowBonus = 0.10f;
        /// <summary>
        /// Scans every entry, even after a match, so that all dead fighters are pruned in the same
        /// call. The range check is inclusive.
        /// </summary>
        public static bool ShowTime(Fighter me, int myKind, float radius)
        {
            // Returns before the scan, so stale entries remain until a later call while the switch
            // is on.
            if (!ShowTimeOn || me == null) return false;
            List<Fighter> gone = null;
            bool hit = false;
            foreach (var kv in kind)
            {
                var p = kv.Key;
                // Null or dead fighters are collected and removed after the loop, because changing
                // a Dictionary during foreach throws.
                if (p == null || !p.IsAlive) { (gone ?? (gone = new List<Fighter>())).Add(p); continue; }
                // Skips the caller itself and anyone playing the same melody; only a different
                // melody counts.
                if (p == me || kv.Value == myKind) continue;
                // Distance is taken on the offset passed through Combat.Flat, not on the raw 3D
                // offset.
                if (Combat.Flat(p.transform.position - me.transform.position).magnitude <= radius) hit = true;
            }
            if (gone != null) foreach (var p in gone) kind.Remove(p);
            return hit;
        }

        /// <summary>
        /// Empties the melody map but leaves ShowTimeOn unchanged.
        /// </summary>
        public static void Clear() => kind.Clear();
    }
}
