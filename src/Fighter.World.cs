using UnityEngine;

namespace SelvaNex
{
    // O progresso do herói do mundo aberto lido a partir do lutador: tudo vive no save do mundo
    // (WorldSave.Current) e as mudanças passam pelo WorldMode, que refaz os atributos.
    public partial class Fighter
    {
        static WorldSave Hero => WorldSave.Current;

        /// <summary>XP dentro do nível atual e o custo do nível inteiro.</summary>
        public int xp => Hero != null ? Hero.xp : 0;
        public int XpNext => WorldSave.XpToNext(level);
        public void GainXp(int amount) { if (WorldMode.I != null) WorldMode.I.HeroGainXp(amount); }

        /// <summary>As armas do cinto (-1 = vazio), cinco casas.</summary>
        public int[] weaponLvl
        {
            get
            {
                var belt = new[] { -1, -1, -1, -1, -1 };
                if (Hero != null && Hero.equipped != null) System.Array.Copy(Hero.equipped, belt, Mathf.Min(5, Hero.equipped.Length));
                return belt;
            }
        }
        public void GainWeaponXp(int w, int amount) { if (WorldMode.I != null) WorldMode.I.HeroWeaponXp(w, amount); }

        /// <summary>Nível de cada classe (pontos das passivas).</summary>
        public int[] classLevel => Hero != null ? Hero.classLevel : new int[6];
        public int guildLevel => WorldMode.I != null ? WorldMode.I.GuildLevelNow : 0;

        public void EquipBossSet(int set) { if (WorldMode.I != null) WorldMode.I.HeroEquipBossSet(set); }
        public void MountBoat(float speed) { if (WorldMode.I != null) WorldMode.I.HeroMountShip(1, speed); }
        public void MountCaravel(float speed) { if (WorldMode.I != null) WorldMode.I.HeroMountShip(2, speed); }

        /// <summary>Eixos do movimento pedido: frente (W/S) e lado (A/D).</summary>
        public float axisW => cmd.move.z;
        public float axisR => cmd.move.x;

        /// <summary>O corpo conduzido agora: o próprio lutador.</summary>
        public Fighter[] chars => new[] { this };
        public int target => 0;

        /// <summary>Ascensão até o nível 60 (30 pontos): sem classe, a ativa (ou a arma em mãos); com classe, as armas
        /// principais dela.</summary>
        public void DebugAscensionLevel60(int cls = -1)
        {
            var s = Hero;
            if (s == null) return;
            if (cls < 0) { int w = AscensionTree.Active(s); AscendTo60(s, w >= 0 ? w : s.weapon); s.ascActive = w >= 0 ? w : s.weapon; }
            else foreach (int w in Jobs.MainWeapons(cls + 1) ?? new int[0]) AscendTo60(s, w);
            WorldSave.Save();
            if (WorldMode.I != null) WorldMode.I.ApplyStats(false);
        }

        static void AscendTo60(WorldSave s, int w)
        {
            if (w < 0 || w >= s.weaponXp.Length) return;
            while (s.WeaponLevel(w) < AscensionTree.MaxPoints) s.weaponXp[w] += WorldSave.WeaponXpFor(s.WeaponLevel(w));
            s.SetAscBit(w);
            AscensionTree.Migrate(s);
            long need = 0;
            for (int k = 0; k < AscensionTree.AscLevels; k++) need += AscensionTree.AscXpFor(k);
            s.ascXpW[w] = System.Math.Max(s.ascXpW[w], need);
        }
    }
}
