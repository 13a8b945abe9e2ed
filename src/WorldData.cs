using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Escrita direta no save do mundo (WorldSave.Current), usada pelos atalhos de teste: dá
    /// itens, materiais, Ygras e pontos, e libera o que não tem campo próprio no save (anéis
    /// sagrados, conjunto demoníaco, escudos) guardando a chave em Save.cosmetics. Cada chamada
    /// marca o save para gravar.
    /// </summary>
    public static class WorldData
    {
        static WorldSave S => WorldSave.Current;
        static System.Random rng = new System.Random();

        static void Mark(string key) { if (!S.cosmetics.Contains(key)) S.cosmetics.Add(key); WorldSave.Save(); }
        static bool Has(string key) => S.cosmetics.Contains(key);

        public static void AddItem(Item it)
        {
            if (it == null) return;
            S.AddItem(it);
            WorldSave.Save();
        }

        /// <summary>Pontos de ascensão para gastar.</summary>
        public static void AddPoints(int n) { S.ascPoints += Mathf.Max(0, n); WorldSave.Save(); }

        public static void AddMaterial(int id, int n)
        {
            if (id < 0 || id >= S.mats.Length) return;
            S.mats[id] += n;
            WorldSave.Save();
        }

        /// <summary>Ygras.</summary>
        public static void AddKrw(int n) { S.gold += n; WorldSave.Save(); }

        /// <summary>Barco e galeão próprios.</summary>
        public static void SetOwnsBoat(bool v) { S.hasBoat = v; S.hasGalleon = v; WorldSave.Save(); }

        public static void AddDemonSet(int team) { if (DemonSet.Owns(team)) Mark("demon:" + team); }

        public static bool HasShield(int n) => Has("shield:" + n);
        public static void AddShield(int n) => Mark("shield:" + n);

        public static void AddStyle(CosmeticEntry o) { if (o != null) Cosmetics.Unlock(o.kind, o.index); }

        // ------------------------------------------------------------ celestiais
        /// <summary>Peça celestial nova (arma quando weapon, senão armadura); raised = do nível máximo.</summary>
        public static Item FreeCelestial(bool weapon, bool raised)
        {
            int lv = raised ? WorldSave.MaxLevel : Mathf.Max(1, S.level);
            return ItemGen.Equipment(rng, lv, Rarity.Celestial, weapon ? ItemType.Weapon : (ItemType)rng.Next(1, 5), true);
        }

        public static void AddCelestial(Item it) => AddItem(it);

        /// <summary>Arma celestial da classe (nula se a classe não tiver arma própria).</summary>
        public static Item FreeClassCelestial(CharacterType c, bool raised)
        {
            int job = (int)c + 1;
            int[] main = Jobs.MainWeapons(job);
            if (main == null || main.Length == 0) return null;
            var it = FreeCelestial(true, raised);
            it.name += " (" + Jobs.Name(job, false) + ")";
            return it;
        }

        public static void AddClassCelestial(Item it) => AddItem(it);

        // ------------------------------------------------------------ anéis sagrados
        public static bool HasSacred(int id) => Has("ring:" + id);

        public static void AddSacred(HomeRing r) { if (r != null) Mark("ring:" + r.id); }

        /// <summary>Um anel sagrado que ainda não tem: dourado quando gold, de prata senão; any = qualquer grau.</summary>
        public static HomeRing FreeSacred(bool gold, bool any)
        {
            foreach (var r in HomeRingDefs.All)
                if (!HasSacred(r.id) && (any || r.tier == (gold ? 1 : 0))) return r;
            return null;
        }

        /// <summary>Os anéis que o conjunto demoníaco dá (de prata e/ou dourados).</summary>
        public static List<HomeRing> OwnedDemonRings(bool silver, bool gold)
            => HomeRingDefs.All.FindAll(r => (silver && r.tier == 0) || (gold && r.tier == 1));

        /// <summary>Liga ou desliga o efeito do anel dourado id.</summary>
        public static void SetGoldenRingDo(int id, bool on)
        {
            string key = "ringdo:" + id;
            if (on) Mark(key);
            else { S.cosmetics.Remove(key); WorldSave.Save(); }
        }
    }
}
