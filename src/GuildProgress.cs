/*
 * Holds the pure guild progression rules and the per-guild state they act on. GuildProgress is a
 * stateless table of constants plus helpers for the XP curve, passive bonus, member capacity, rank
 * permission bitmasks and a string hash. GuildExtState stores level, XP, blessing expiry times and
 * banner data, and relies on those helpers to level up and to check and apply blessings. All its
 * times are in TimeSpan ticks, but on the wire they travel as seconds remaining, so WriteWire and
 * ReadWire must keep the same field order. Fix is run after loading to repair out-of-range values.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Regra pura da guilda: nivel 1..50, perks cumulativos e bencaos em segundos.</summary>
    public static class GuildProgress
    {
        public const int MaxLevel = 50;
        public const float PassivePerLevel = 0.02f;
        /// <summary>
        /// Rank values index RankNames and the per-rank permission array; RankMaster has no stored
        /// entry because Has always grants it everything.
        /// </summary>
        public const int RankOfficer = 0, RankVice = 1, RankCommander = 2, RankMaster = 3;
        /// <summary>
        /// Single-bit flags combined with OR; PermAll is the OR of all six (63), and PermBits and
        /// PermNames list them in the same order.
        /// </summary>
        public const int PermInvite = 1, PermRequests = 2, PermKick = 4, PermBuff = 8, PermEmblem = 16, PermBanner = 32, PermAll = 63;
        public const int ReqExpireDays = 7, ReqMaxPerPlayer = 3, ReqMaxPerGuild = 50, ReqMsgMax = 80;
        public const int SkBanner = 0, SkBuffXp = 1, SkBuffMat = 2, SkBuffGold = 3, SkBuffAll = 4;
        /// <summary>
        /// Blessing indices for buffUntil (0..2) and buffCd (0..3); BuffAll has a cooldown slot but
        /// no expiry slot of its own.
        /// </summary>
        public const int BuffXp = 0, BuffMat = 1, BuffGold = 2, BuffAll = 3, BuffSeconds = 86400;
        public const int ActDungeon = 0, ActRaid = 1, ActBoss = 2;
        public const double MemberXpPerSec = 15, MemberXpBurst = 20000;

        public static readonly string[] RankNames = { "Oficial", "Vice-comandante", "Comandante", "Mestre da Guilda" };
        public static readonly int[] PermBits = { PermInvite, PermRequests, PermKick, PermBuff, PermEmblem, PermBanner };
        public static readonly string[] PermNames =
            { "Convidar jogadores", "Aceitar/recusar pedidos de entrada", "Expulsar membros (cargos abaixo)", "Ativar bênçãos de 24 h", "Editar brasão", "Fincar/Pegar estandarte" };
        /// <summary>Padrao: Oficial sem permissoes; Vice convida, aceita pedidos e ativa bencaos; Comandante tudo menos o brasao. O Mestre sempre tem tudo.</summary>
        public static readonly int[] DefaultPerms = { 0, PermInvite | PermRequests | PermBuff, PermAll & ~PermEmblem };

        /// <summary>
        /// Indexed by the Sk constants: the guild level that unlocks each skill.
        /// </summary>
        public static readonly int[] SkillLevel = { 10, 20, 30, 40, 50 };
        public static readonly string[] SkillNames = { "Estandarte da Guilda", "Bênção da Sabedoria", "Bênção da Colheita", "Bênção da Fortuna", "Bênção Imperial" };
        public static readonly string[] SkillDesc =
        {
            "Fincar estandarte: num território livre (das 18h às 23h) abre a disputa de 30 min para conquistá-lo; fora deles, finca o estandarte com o brasão onde estiver. Pegar estandarte recolhe. (Padrão: Mestre e Comandante.)",
            "Por 24 h todos os membros ganham +10% de EXP.",
            "Por 24 h todos os membros coletam +20% de materiais.",
            "Por 24 h todos os membros ganham +20% de Ygras.",
            "Ativa as três bênçãos ao mesmo tempo por 24 h." };
        public static readonly string[] SkillIcon = { "escudo", "estrela", "fogo", "sol", "relâmpago" };
        public static readonly float[] BuffValue = { 0.10f, 0.20f, 0.20f };
        /// <summary>
        /// Seconds, indexed by blessing kind: two days for each single blessing and seven days for
        /// BuffAll.
        /// </summary>
        public static readonly int[] BuffCooldown = { 2 * 86400, 2 * 86400, 2 * 86400, 7 * 86400 };
        /// <summary>
        /// Both indexed by the Act constants, with cooldowns in seconds (8, 20 and 5 minutes).
        /// </summary>
        public static readonly int[] ActXp = { 1500, 4000, 2500 };
        public static readonly int[] ActCooldown = { 8 * 60, 20 * 60, 5 * 60 };

        /// <summary>
        /// XP needed to go from lvl to lvl+1, zero at the cap; lvl 1 needs 3000, lvl 2 needs
        /// 3000+1500+250 = 4750, lvl 49 needs 651000.
        /// </summary>
        public static int XpToNext(int lvl) { return lvl >= MaxLevel ? 0 : 3000 + 1500 * (lvl - 1) + 250 * (lvl - 1) * (lvl - 1); }
        /// <summary>
        /// Level 1 gives 0 and each level adds 0.02, so level 50 gives 0.98.
        /// </summary>
        public static float PassiveBonus(int level) { return PassivePerLevel * Mathf.Clamp(level - 1, 0, MaxLevel - 1); }
        public static string RankName(int r) { return RankNames[Mathf.Clamp(r, 0, RankNames.Length - 1)]; }
        /// <summary>
        /// Returns a copy so a guild can edit its permissions without changing the shared defaults.
        /// </summary>
        public static int[] NewPerms() { return (int[])DefaultPerms.Clone(); }
        /// <summary>
        /// The master passes every check; any other rank needs its bit set in perms[rank], and a
        /// null array or an out-of-range rank means no permission.
        /// </summary>
        public static bool Has(int[] perms, int rank, int perm)
        { return rank >= RankMaster || (perms != null && rank >= 0 && rank < perms.Length && (perms[rank] & perm) != 0); }
        /// <summary>
        /// Integer division adds 10 slots per full ten levels: level 25 gives 70, level 50 gives
        /// 100.
        /// </summary>
        public static int Capacity(int level) { return 50 + 10 * (Mathf.Clamp(level, 1, MaxLevel) / 10); }
        /// <summary>
        /// Maps blessing kind 0..3 to skill index 1..4, which skips the banner skill, so kind 0
        /// needs SkillLevel[1] = 20.
        /// </summary>
        public static int BuffSkill(int kind) { return Mathf.Clamp(kind, BuffXp, BuffAll) + 1; }
        /// <summary>Hash estavel do brasao para o LOD dos outros jogadores.</summary>
        public static int Hash(string data)
        {
            if (string.IsNullOrEmpty(data)) return 0;
            // FNV-1a over the UTF-16 chars; unchecked lets the multiply wrap.
            uint h = 2166136261;
            for (int i = 0; i < data.Length; i++) { h ^= data[i]; unchecked { h *= 16777619; } }
            int x = (int)(h & 0x7FFFFFFF);
            // The sign bit is cleared and 0 becomes 1, so 0 only ever means an empty emblem.
            return x == 0 ? 1 : x;
        }
    }

    /// <summary>Estado de Guild.Ext: nivel/xp/bencaos/estandarte.</summary>
    [System.Serializable]
    public class GuildExtState
    {
        public int level = 1, xp;
        public long totalXp;
        /// <summary>
        /// Absolute expiry times in ticks, indexed BuffXp..BuffGold; buffCd also has a slot for
        /// BuffAll.
        /// </summary>
        public long[] buffUntil = new long[3];
        public long[] buffCd = new long[4];
        public bool bannerUp;
        public int bannerRealm;
        public float bx, by, bz;
        public string bannerBy = "";

        /// <summary>
        /// Resizes to n while keeping the existing prefix, and returns the same array when the
        /// length already matches.
        /// </summary>
        static long[] Grow(long[] a, int n)
        { if (a != null && a.Length == n) return a; var b = new long[n]; if (a != null) System.Array.Copy(a, b, System.Math.Min(n, a.Length)); return b; }

        /// <summary>Deixa os dados do disco validos.</summary>
        public void Fix()
        {
            level = Mathf.Clamp(level, 1, GuildProgress.MaxLevel);
            // XP is kept at zero once the cap is reached, matching AddXp.
            if (xp < 0 || level >= GuildProgress.MaxLevel) xp = 0;
            if (totalXp < 0) totalXp = 0;
            buffUntil = Grow(buffUntil, 3); buffCd = Grow(buffCd, 4);
            if (bannerBy == null) bannerBy = "";
            if (float.IsNaN(bx) || float.IsNaN(by) || float.IsNaN(bz)) bannerUp = false;
        }

        /// <summary>Soma XP e sobe de nivel ate o maximo; retorna quantos niveis subiram.</summary>
        public int AddXp(long amount)
        {
            // Non-positive amounts change nothing, not even totalXp.
            if (amount <= 0) return 0;
            totalXp += amount;
            if (level >= GuildProgress.MaxLevel) { xp = 0; return 0; }
            long left = xp + amount; int ups = 0;
            // Can climb several levels in one call: from level 1 with 0 XP, adding 8000 spends
            // 3000 and then 4750, leaving 250 at level 3, whose 7000 cost stops the loop, and 2 is
            // returned.
            while (level < GuildProgress.MaxLevel && left >= GuildProgress.XpToNext(level)) { left -= GuildProgress.XpToNext(level); level++; ups++; }
            xp = level >= GuildProgress.MaxLevel ? 0 : (int)System.Math.Min(left, int.MaxValue);
            return ups;
        }

        public bool BuffOn(int k, long now) { return buffUntil != null && k >= 0 && k < buffUntil.Length && buffUntil[k] > now; }
        /// <summary>
        /// Converts ticks to whole seconds (10,000,000 ticks each), giving 0 once expired and
        /// capping at int.MaxValue.
        /// </summary>
        public static int SecsLeft(long until, long now) { return until > now ? (int)System.Math.Min(int.MaxValue, (until - now) / 10000000L) : 0; }

        /// <summary>Null quando pode ativar; senao o motivo para mostrar ao jogador.</summary>
        public string CanBuff(int kind, bool allowed, long now)
        {
            if (kind < 0 || kind > 3) return "Bênção desconhecida.";
            if (!allowed) return "Seu cargo não pode ativar bênçãos.";
            // Blessings unlock at levels 20, 30, 40 and 50 for kinds 0..3.
            int need = GuildProgress.SkillLevel[GuildProgress.BuffSkill(kind)];
            if (level < need) return "A guilda precisa do nível " + need + ".";
            // Each kind has its own cooldown, so BuffAll being in cooldown does not block the
            // single blessings.
            if (buffCd[kind] > now) return "Essa bênção ainda está em recarga.";
            return null;
        }

        /// <summary>Aplica uma bencao por 24 h; reativar nao encurta uma que ja dure mais.</summary>
        public void ApplyBuff(int kind, long now)
        {
            // Expects kind 0..3, as checked by CanBuff, and buffUntil and buffCd arrays sized by
            // Fix.
            long until = now + GuildProgress.BuffSeconds * System.TimeSpan.TicksPerSecond;
            // BuffAll extends all three blessings, but only its own cooldown slot is set below.
            if (kind == GuildProgress.BuffAll) { for (int k = 0; k < 3; k++) buffUntil[k] = System.Math.Max(buffUntil[k], until); }
            else buffUntil[kind] = System.Math.Max(buffUntil[kind], until);
            buffCd[kind] = now + GuildProgress.BuffCooldown[kind] * (long)System.TimeSpan.TicksPerSecond;
        }

        /// <summary>Le e escreve em segundos restantes para evitar problemas de relogios diferentes.</summary>
        public void WriteWire(System.IO.BinaryWriter w, long now)
        {
            // Times are sent relative to the sender's now, so the two sides' clocks never need to
            // agree; ReadWire reads these fields in this exact order.
            w.Write((short)level); w.Write(xp); w.Write(totalXp);
            for (int k = 0; k < 3; k++) w.Write(SecsLeft(buffUntil[k], now));
            for (int k = 0; k < 4; k++) w.Write(SecsLeft(buffCd[k], now));
            w.Write(bannerUp); w.Write((byte)Mathf.Clamp(bannerRealm, 0, 255));
            w.Write(bx); w.Write(by); w.Write(bz); w.Write(bannerBy ?? "");
        }

        public static GuildExtState ReadWire(System.IO.BinaryReader r, long now)
        {
            var g = new GuildExtState();
            g.level = r.ReadInt16(); g.xp = r.ReadInt32(); g.totalXp = r.ReadInt64();
            // A zero remaining value becomes 0, meaning inactive; anything else is rebased on the
            // receiver's own now.
            for (int k = 0; k < 3; k++) { int s = r.ReadInt32(); g.buffUntil[k] = s > 0 ? now + s * (long)System.TimeSpan.TicksPerSecond : 0; }
            for (int k = 0; k < 4; k++) { int s = r.ReadInt32(); g.buffCd[k] = s > 0 ? now + s * (long)System.TimeSpan.TicksPerSecond : 0; }
            g.bannerUp = r.ReadBoolean(); g.bannerRealm = r.ReadByte(); g.bx = r.ReadSingle(); g.by = r.ReadSingle(); g.bz = r.ReadSingle(); g.bannerBy = r.ReadString();
            // Clamps level and sizes arrays in case the stream held bad values.
            g.Fix(); return g;
        }
    }
}
