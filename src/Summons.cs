using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Invocações do necromante: oito criaturas (slot 0..7), cada uma um monstro de MonsterDefs
    /// que luta do lado do dono (SummonBrain), do nível dele, e fica mais forte com o dano dele.
    /// Morta, a invocação só volta depois de Respawn[slot] segundos. O registro é estático e o
    /// SummonDriver (objeto que sobrevive à troca de cena) cuida de limpar e reposicionar.
    /// </summary>
    public static class Summons
    {
        public class Entry
        {
            public Fighter owner;
            public Fighter f;
            public int slot;
        }

        public static readonly string[] Names =
        {
            "Esqueleto Servo", "Lobo das Sombras", "Espectro", "Aranha da Cripta",
            "Diabrete", "Golem de Cristal", "Cavaleiro Morto-vivo", "Fantasma do Mar",
        };
        public static readonly string[] Descs =
        {
            "Um esqueleto guerreiro que segura a linha de frente.",
            "Um lobo sombrio, rápido, que morde quem ataca você.",
            "Um espectro que atravessa a batalha e drena os inimigos.",
            "Uma aranha grande que prende e envenena.",
            "Um diabrete de fogo que lança chamas de longe.",
            "Um golem de cristal lento, que aguenta muito dano.",
            "Um cavaleiro morto-vivo com golpes pesados.",
            "Um fantasma do mar que assombra tudo em volta.",
        };
        // monstro de MonsterDefs que dá o corpo e os golpes de cada invocação
        static readonly string[] BaseMonster =
        {
            "Esqueleto Guerreiro", "Lobo Sombrio", "Espectro Esquecido", "Aranha da Mata",
            "Diabrete de Fogo", "Golem de Cristal", "Cavaleiro do Trovão", "Fantasma do Mar",
        };
        public static readonly Color[] Colors =
        {
            VoxelFactory.Hex("d8d0c0"), VoxelFactory.Hex("8a7aff"), VoxelFactory.Hex("9af0ff"), VoxelFactory.Hex("7ad060"),
            VoxelFactory.Hex("ff8a3a"), VoxelFactory.Hex("c8a8ff"), VoxelFactory.Hex("5ae0b0"), VoxelFactory.Hex("6ab8ff"),
        };
        /// <summary>Segundos até a invocação poder voltar depois de morrer (é a recarga da habilidade).</summary>
        public static readonly float[] Respawn = { 20f, 25f, 30f, 35f, 40f, 50f, 60f, 75f };

        static readonly List<Entry> live = new List<Entry>();
        // (dono, slot) -> Time.time em que pode voltar
        static readonly Dictionary<(Fighter, int), float> readyAt = new Dictionary<(Fighter, int), float>();

        static int Slot(int i) => Mathf.Clamp(i, 0, Names.Length - 1);

        /// <summary>As invocações vivas do dono, na ordem dos slots.</summary>
        public static IEnumerable<Entry> Of(Fighter owner)
        {
            var list = new List<Entry>();
            foreach (var e in live) if (e.owner == owner && e.f != null && e.f.IsAlive) list.Add(e);
            list.Sort((a, b) => a.slot.CompareTo(b.slot));
            return list;
        }

        /// <summary>A invocação viva do slot, ou null.</summary>
        public static Fighter Get(Fighter owner, int i)
        {
            foreach (var e in live) if (e.owner == owner && e.slot == i && e.f != null && e.f.IsAlive) return e.f;
            return null;
        }

        public static float CooldownMax(Fighter owner, int i) => Respawn[Slot(i)];

        public static float CooldownLeft(Fighter owner, int i)
            => readyAt.TryGetValue((owner, i), out float t) ? Mathf.Max(0f, t - Time.time) : 0f;

        /// <summary>Lugar do slot em volta do dono: um leque atrás dele.</summary>
        public static Vector3 FollowPoint(Fighter owner, int i)
        {
            if (owner == null) return Vector3.zero;
            Vector3 f = owner.facing.sqrMagnitude > 0.01f ? owner.facing.normalized : Vector3.forward;
            float ang = (180f + (Slot(i) - 3.5f) * 26f) * Mathf.Deg2Rad;
            Vector3 dir = Quaternion.LookRotation(f) * new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
            return owner.transform.position + dir * (2.4f + (i % 2) * 0.8f);
        }

        /// <summary>Raio do círculo de conjuração no chão, pelo tamanho do monstro.</summary>
        public static float CircleRadius(int i)
        {
            var def = Def(i);
            return 1.1f + (def != null ? def.scale * 0.9f : 0.8f);
        }

        static MonsterDef Def(int i)
        {
            string n = BaseMonster[Slot(i)];
            foreach (var d in MonsterDefs.All) if (d.name == n) return d;
            foreach (var d in MonsterDefs.All) if (!d.boss && !d.dummy) return d;
            return null;
        }

        /// <summary>Cria a invocação do slot no ponto de seguir do dono (substitui a anterior do mesmo slot).</summary>
        public static Fighter Spawn(Fighter owner, int i)
        {
            if (owner == null) return null;
            i = Slot(i);
            Dismiss(owner, i);
            var def = Def(i);
            if (def == null) return null;
            SummonDriver.Ensure();
            Vector3 at = FollowPoint(owner, i);
            var go = new GameObject("Invocacao_" + Names[i]);
            if (owner.transform.parent != null) go.transform.SetParent(owner.transform.parent, true);
            go.transform.position = at;
            var f = go.AddComponent<Fighter>();
            f.InitMonster(def, Mathf.Max(1, owner.level), new SummonBrain { owner = owner });
            // do lado do dono
            f.team = owner.team;
            f.group = owner.group;
            f.teamColor = Colors[i];
            f.displayName = Names[i];
            f.damageMult *= Mathf.Max(0.5f, owner.damageMult);
            f.facing = owner.facing;
            var all = Combat.All;
            if (WorldMode.Active || SurvivorsMode.Active || BravanixMode.Active || MatchManager.I != null) all.Add(f);
            live.Add(new Entry { owner = owner, f = f, slot = i });
            return f;
        }

        /// <summary>Manda a invocação embora (sem contar como morte: não há recarga).</summary>
        public static void Dismiss(Fighter owner, int i)
        {
            for (int k = live.Count - 1; k >= 0; k--)
            {
                var e = live[k];
                if (e.owner != owner || e.slot != i) continue;
                live.RemoveAt(k);
                Remove(e.f, true);
            }
        }

        static void Remove(Fighter f, bool poof)
        {
            if (f == null) return;
            Combat.All.Remove(f);
            if (poof)
                using (NetSync.Local())
                    Fx.Burst(f.transform.position + Vector3.up * 0.8f, new Color(0.75f, 0.5f, 1f), 14, 4f, 0.1f, 0.5f, -1f, 0.6f);
            Object.Destroy(f.gameObject);
        }

        /// <summary>Tira todas as invocações e zera as recargas (saída do mundo).</summary>
        public static void Clear()
        {
            foreach (var e in live) if (e.f != null) { Combat.All.Remove(e.f); Object.Destroy(e.f.gameObject); }
            live.Clear();
            readyAt.Clear();
        }

        /// <summary>Passo do SummonDriver: quem morreu começa a recarga, dono sumido leva a
        /// invocação junto, e quem ficou longe demais volta para perto do dono.</summary>
        internal static void Tick()
        {
            for (int k = live.Count - 1; k >= 0; k--)
            {
                var e = live[k];
                if (e.f == null) { live.RemoveAt(k); continue; }
                if (!e.f.IsAlive)
                {
                    readyAt[(e.owner, e.slot)] = Time.time + Respawn[e.slot];
                    live.RemoveAt(k);
                    var dead = e.f;
                    Combat.All.Remove(dead);
                    Object.Destroy(dead.gameObject, 1.6f);
                    continue;
                }
                if (e.owner == null || !e.owner.IsAlive) { live.RemoveAt(k); Remove(e.f, true); continue; }
                Vector3 d = e.owner.transform.position - e.f.transform.position;
                if (d.sqrMagnitude > 40f * 40f) e.f.transform.position = FollowPoint(e.owner, e.slot);
            }
        }
    }
}
