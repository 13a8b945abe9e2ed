using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // O herói visto de fora (Fighter.GainXp, EquipBossSet, MountBoat… do painel de depuração) e as
    // formas curtas de chamadas do mundo.
    public partial class WorldMode : MonoBehaviour
    {
        internal void HeroGainXp(int amount) => GainXp(amount);
        internal int GuildLevelNow => myGuild != null ? myGuild.ext.level : 0;
        internal Vector3 SkyHomePortal => skyHomePortal;

        // as quatro peças (lendárias) do conjunto de chefe, já vestidas
        internal void HeroEquipBossSet(int set)
        {
            var rng = new System.Random();
            for (int t = 1; t <= 4; t++) EquipItem(Save.AddItem(ItemGen.BossSetPiece(rng, Mathf.Max(1, Save.level), set, (ItemType)t)));
        }

        // XP direto na arma w (o nível vem do XP acumulado)
        internal void HeroWeaponXp(int w, int amount)
        {
            if (w < 0 || w >= Save.weaponXp.Length) return;
            Save.weaponXp[w] += Mathf.Max(1, amount);
            ApplyStats(false);
            WorldSave.Save();
        }

        // ganha o navio (1 galeão, 2 caravela) e já embarca nele, com a velocidade dada
        internal void HeroMountShip(int type, float speed)
        {
            Save.hasBoat = true;
            if (type == 1) Save.hasGalleon = true; else Save.hasCaravel = true;
            Save.shipType = type;
            BuildBoat();
            Board();
            boatSpeed = speed;
            WorldSave.Save();
        }

        void AddChat(string who, string text) => AddChat(who, text, Gui.Electric);

        // heal/fill: a vida volta cheia
        void ApplyStats(bool heal = false, bool fill = false) => ApplyStats(heal || fill);

        // roteiro com tempo máximo: passado maxSecs, a cena acaba como se fosse pulada
        void PlayCut(IEnumerator body, Action end, float maxSecs)
        {
            PlayCut(body, end);
            StartCoroutine(CutLimit(cutCo, maxSecs));
        }

        IEnumerator CutLimit(Coroutine co, float maxSecs)
        {
            float t = 0f;
            while (co != null && cutCo == co && t < maxSecs) { t += Time.deltaTime; yield return null; }
            if (co != null && cutCo == co) cutSkip = true;
        }

        // pedido de entrar na Corrupção de outro jogador: sem resposta em 15 s, desiste
        IEnumerator CorruptPendingTimeout(uint from)
        {
            yield return new WaitForSeconds(15f);
            if (corruptPendingOwner == from) corruptPendingOwner = 0;
        }

        // objeto da Ilha do Lar com a produção do curral: última ração e quando a próxima sai
        class HomeObj : BuildObj
        {
            public long lastLootAt, nextLootAt;
            public int type => kind;
            public bool Alive => true;   // os objetos do lote estão de pé enquanto estão no lote
        }

        private partial class BuildView
        {
            public List<HomeObj> objects
            {
                get
                {
                    var list = new List<HomeObj>();
                    foreach (var o in plot.objs)
                    {
                        long at = plot.pens.TryGetValue(o.id, out long a) ? a : 0;
                        bool pen = BuildCore.IsPen(o.kind) && at > 0;
                        list.Add(new HomeObj { id = o.id, pos = o.pos, kind = o.kind, rot = o.rot, lastLootAt = at,
                            nextLootAt = pen ? at + BuildCore.PenSecs[o.kind - BuildCore.PenKind0] : long.MaxValue });
                    }
                    return list;
                }
            }

            public AnimalHomeDef Def(BuildObj o) => HomeEconomy.Def(o.kind) as AnimalHomeDef;

            // nada no jogo encurta o ciclo do curral (PenReady usa o PenSecs inteiro)
            public float Bonus(BuildObj o) => 0f;

            public static implicit operator BuildPlot(BuildView v) => v?.plot;
        }
    }
}
