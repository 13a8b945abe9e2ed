using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // ------------------------------------------------------- SIDE QUESTS (missões secundárias)

        /// <summary>Colheita/mineração: conta o golpe final se um recurso com essa madeira/material morreu.</summary>
        void SideQuestOnGather(int mat, bool wood, Vector3 pos)
        {
            var any = false;
            for (int i = 0; i < Save.sqActive.Count; i++)
            {
                var q = SqGet(Save.sqActive[i]);
                if (q == null || !(q.craft || q.gather)) continue;
                if (q.wood != wood || q.mat != mat) continue;
                var p = SqProg(i);
                if (p >= q.count) continue;
                SetSqProg(i, ++p);
                any = true;
                var gc = q.gather ? SideBlue : CraftGreen;
                if (p >= q.count) { sqDoneNow.Add(q); } // completa de graça ao fim do lote
                else Fx.Text(q.title + "  " + p + "/" + q.count, pos + Vector3.up * 3.2f, gc, RiftClose, 1.4f);
            }
            if (any) sqAnchorQ = null;
            SqFinishPending();
        }

        /// <summary>Purificação: conta o ponto no passo certo ("" = qualquer).</summary>
        void SideQuestOnPurify(string cpId)
        {
            var pt = CpGet(cpId);
            if (pt == null) return;
            for (int i = 0; i < Save.sqActive.Count; i++)
            {
                var q = SqGet(Save.sqActive[i]);
                if (q == null || !q.purify) continue;
                // Local do passo: a zona onde o ponto FOI PLANTADO (pontos stage 1 nascem numa área e se
                // espalham; o criador da missão escolhe onde purificar)
                if (q.zone != Zone.None && q.zone != pt.zone && q.zone != pt.mobZone) continue;
                var p = SqProg(i);
                if (p >= q.count) continue;
                SetSqProg(i, ++p);
                if (p >= q.count) sqDoneNow.Add(q);
            }
            sqAnchorQ = null;
            SqFinishPending();
        }

        /// <summary>Completa AUTOMATICAMENTE toda missão cujo objetivo chegou a 100% — sem precisar voltar falar
        /// com o NPC (o usuário não aceita quest que parece incompleta). A recompensa é a mesma da entrega.</summary>
        void SqAutoCompleteReady()
        {
            for (int i = 0; i < Save.sqActive.Count; i++)
            {
                var q = SqGet(Save.sqActive[i]);
                if (q != null && SqProg(i) >= q.count) sqDoneNow.Add(q);
            }
            SqFinishPending();
            // Missão da torre celeste: já concluída? Completa aqui como rede de segurança.
            if (Save.bramState == 2 || (Save.bramState == 1 && Save.bramProg >= 50))
                BramComplete();
        }

        void SqFinishPending()
        {
            if (sqDoneNow.Count == 0) return;
            var list = new List<SqDef>(sqDoneNow); sqDoneNow.Clear();
            foreach (var q in list) SqAutoComplete(q);
        }

        /// <summary>Dropa a entrega SOZINHA quando está concluída — sem precisar voltar falar com o NPC.
        /// Pedido do usuário: "missões secundárias já estando completa mas precisando falar com o npc para
        /// terminar". SqTurnIn cuida da entrega. Anuncia no chat e com som.</summary>
        void SqAutoComplete(SqDef q)
        {
            if (q == null) return;
            var idx = Save.sqActive.IndexOf(q.id);
            if (idx < 0 || SqProg(idx) < q.count) return;
            var craftTurn = q.craft && !q.gather;   // mesma regra do SqTurnIn: colheita também dá direito ao repeatable
            SqTurnIn(q);
            if (craftTurn)
                ShowQuestDone("MISSÃO DE OFÍCIO CONCLUÍDA", q.title, SqDoneWhat(q), q.giver != null ? ("de " + q.giver.name) : null, CraftGreen,
                    0, q.gold,
                    ("+" + q.craftXp + " XP de " + (q.wood ? "Lenhador" : "Mineração"), QdXp),
                    ("+" + q.matN + " " + Materials.Names[q.mat], QdItem),
                    (q.bonusN > 0 ? ("+" + q.bonusN + " " + Materials.Names[q.bonusMat]) : null, QdItem));
            else
                ShowQuestDone("MISSÃO SECUNDÁRIA CONCLUÍDA", q.title, SqDoneWhat(q), q.giver != null ? ("de " + q.giver.name) : null, SideBlue,
                    q.xp, q.gold,
                    (q.id == GliderQuest ? "Planador" : null, QdItem));
            AddChat("Sistema", "Missão concluída: " + q.title + " (" + q.rewardText + ").", craftTurn ? CraftGreen : SideBlue);
            Sfx.Play(Snd.Victory, RollTime, 1.2f);
        }

        static string SqGoal(SqDef q, int p)
        {
            if (p >= q.count) return "Concluída";
            if (q.craft || q.gather)
                return (q.wood ? "Corte " : "Minere ") + q.what + "  " + p + "/" + q.count;
            if (q.purify)
            {
                var where = q.zone != Zone.None ? " (" + Zones.Name(q.zone) + ")" : "";
                return "Purifique pontos de corrupção" + where + "  " + p + "/" + q.count;
            }
            if (q.loot != null)
                return "Colete " + q.loot + " (" + q.monster + ")  " + p + "/" + q.count;
            return "Derrote " + q.monster + "  " + p + "/" + q.count;
        }

        /// <summary>Ponto de corrupção ainda sujo mais perto do player.</summary>
        bool SqPurifyAnchor(SqDef q, out Vector3 a)
        {
            a = Vector3.zero;
            if (cpoints == null || player == null) return false;
            var me = player.transform.position;
            var best = float.MaxValue;
            var found = false;
            foreach (var pt in cpoints)
            {
                if (!pt.ok || CpClean(pt)) continue;
                if (q.zone != Zone.None && q.zone != pt.zone && q.zone != pt.mobZone) continue;
                var d = Combat.Flat(pt.pos - me).sqrMagnitude;
                if (d < best) { best = d; a = pt.pos; found = true; }
            }
            return found;
        }

        // ---- progresso (mesmos arrays do save) + rastreio ----

        void SetSqProg(int i, int v)
        {
            while (Save.sqProg.Count <= i) Save.sqProg.Add(0);
            Save.sqProg[i] = v;
        }

        /// <summary>Missão rastreada (sqTrack → a primeira que valer dos dois mundos).</summary>
        SqDef SqTracked(out int idx)
        {
            idx = -1;
            var n = Save.sqActive.Count;
            if (n == 0) return null;
            // Começa pelo nome GRAVADO (indexado pela posição REAL dele)
            var start = string.IsNullOrEmpty(Save.sqTrack) ? 0 : Mathf.Max(0, Save.sqActive.IndexOf(Save.sqTrack));
            for (int k = 0; k < n; k++)
            {
                int i = (start + k) % n;
                var q = SqGet(Save.sqActive[i]);
                if (q != null) { idx = i; return q; }
            }
            return null;
        }

        /// <summary>Onde está o ALVO de uma secundária: local de caça/purificação (+ detalhe).</summary>
        bool SideQuestAnchor(out Vector3 anchor, out string goal)
        {
            var q = SqTracked(out var qi);
            MapIcons.SideColor = q != null && q.craft ? CraftGreen : SideBlue;   // ● NPC / ✕ destino pintam na cor do ofício ([2.0.0])
            if (q == null) { anchor = Vector3.zero; goal = ""; return false; }
            var p = SqProg(qi);
            if (q != sqAnchorQ || p != sqAnchorProg || sqAnchorSky != inSky || Time.unscaledTime - sqAnchorAt > 0.5f)
                RecomputeSideAnchor(q, p);
            anchor = sqAnchorPos; goal = sqAnchorGoal; return sqAnchorOk;
        }

        void RecomputeSideAnchor(SqDef q, int p)
        {
            var sameDef = q == sqAnchorQ && p == sqAnchorProg && sqAnchorSky == inSky;
            sqAnchorQ = q; sqAnchorProg = p; sqAnchorAt = Time.unscaledTime; sqAnchorSky = inSky;   // localização ~2x/s + em troca de progresso/reino (não às 30/s)
            var gv = q.giver;                // cacheado: 1 chamada alocadora no máx. por entrega
            var done = p >= q.count;
            if (!sameDef) sqAnchorGoal = SqGoal(q, p);   // o texto depende só de (def, progresso): não monta string a cada 0,5 s
            sqAnchorOk = false;
            if (gen == null || gen.realm != 0) return;
            if (inSky) { sqAnchorPos = SkyDescend; sqAnchorOk = true; return; }   // anda até a descida
            if (done || q.craft || q.gather)
            {
                if (!done && CraftResAnchor(q, out var res)) { sqAnchorPos = res; sqAnchorOk = true; return; }
                if (gv.ok) { sqAnchorPos = GiverPos(gv); sqAnchorOk = true; }
                return;
            }
            if (q.purify) { sqAnchorOk = SqPurifyAnchor(q, out sqAnchorPos); return; }
            if (q.boss) { sqAnchorPos = gen.bossPos; sqAnchorOk = true; return; }
            if (HuntSpot(q.zone, q.DefId, out var hs)) { sqAnchorPos = hs; sqAnchorOk = true; return; }
            for (int i = 0; i < gen.shrineZones.Length; i++)
                if (gen.shrineZones[i] == q.zone) { sqAnchorPos = gen.shrines[i]; sqAnchorOk = true; return; }
        }

        /// <summary>Árvore/veio desbloqueado DA MADEIRA que a missão pede mais perto.</summary>
        bool CraftResAnchor(SqDef q, out Vector3 a)
        {
            a = Vector3.zero;
            if (player == null || gen == null) return false;
            var me = player.transform.position;
            if (q.wood) gen.LumberNear(me, ReviveWait, sqTmp); else gen.VeinsNear(me, ReviveWait, sqTmp);
            var best = 360000f;
            var found = false;
            foreach (var i in sqTmp)
            {
                if (!SqResAt(q.wood, i, q.mat, out var pos2)) continue;
                if (q.wood ? !TreeReadyNoRegrow(i) : Save.minedVeins.Contains(gen.VeinBase + i)) continue;
                var d = (pos2.x - me.x) * (pos2.x - me.x) + (pos2.y - me.z) * (pos2.y - me.z);
                if (d < best) { best = d; a = q.wood ? gen.lumberTrees[i].pos : gen.veins[i].pos; found = true; }
            }
            return found;
        }

        bool SideTracked(out string title, out Color col)
        {
            var q = SqTracked(out _);
            title = q != null ? q.title : ""; col = q != null && q.craft ? CraftGreen : SideBlue;
            return q != null;
        }

        /// <summary>A missão rastreada é de ofício? (ganha aura verde no ponto/minimapa)</summary>
        bool SideTrackedIsCraft { get { var q = SqTracked(out _); return q != null && q.craft; } }

        /// <summary>Entradas do Diário (missões secundárias): verde = ofício, azul = apoio.</summary>
        void SideQuestEntries(List<QEntry> list)
        {
            var track = SqTracked(out _);
            for (int i = 0; i < Save.sqActive.Count; i++)
            {
                var q = SqGet(Save.sqActive[i]);
                if (q == null) continue;
                var p = SqProg(i);
                var done = p >= q.count;
                var gv = q.giver;
                var goal = SqGoal(q, p);
                list.Add(new QEntry {
                    key = q.key, main = false, craft = q.craft, col = q.craft ? CraftGreen : SideBlue,
                    title = q.title, goal = goal,
                    status = done ? "Pronta para entregar: " + gv.name : "Em andamento  " + p + "/" + q.count,
                    body = q.intro + (q.craft ? "\nMissão de ofício: pode ser repetida uma vez por dia." : ""),
                    reward = "Recompensa: " + q.rewardText,
                    foot = (q == track ? "rastreada no canto da tela" : "abra para rastrear") + "  •  " + gv.name + (string.IsNullOrEmpty(gv.place) ? "" : " (" + gv.place + ")"),
                });
            }
        }

        void SideQuestTrackKey(string key)
        {
            if (string.IsNullOrEmpty(key) || !key.StartsWith("sq:", System.StringComparison.Ordinal)) return;
            var id = key.Substring(3);
            if (!Save.sqActive.Contains(id)) return;    // só rastreia o que está ativo; id antigo/órfão não gruda o mapa
            Save.sqTrack = id;
            sqAnchorQ = null;                  // recalcula o ponto do rastreado
        }

        // ---- marcadores no mapa ----

        /// <summary>NPCs de missão secundária no mapa: silhueta na cor do ofício/apoio (verde ofício, azul apoio) — descobre quem oferece o quê ([2.0.0]).</summary>
        void DrawSideGiversMap(Rect r, float x0, float z0, float vw, float vh, float size, bool withTips)
        {
            if (sideGivers == null || gen == null || gen.realm != 0) return;
            foreach (var gv in sideGivers)
            {
                if (!gv.ok || gv.npc != null) continue;
                var col = SideGiverColor(gv);
                if (col.a < 0.05f) continue;
                var fp = MapToScreen(r, x0, z0, vw, vh, new Vector3(gv.spot.x, 0, gv.spot.y));
                if (!r.Contains(fp)) continue;
                MapIcons.NpcBadge(fp, gv.role, gv.name, size);   // insígnia: chapéu/ícone do papel (o nome aparece no hover)
                if (withTips) mapTips.Add(new MapTip { pos = fp, rad = size / 2f, title = gv.name, sub = gv.tipSub, col = gv.craft ? CraftGreen : SideBlue });
            }
        }

        // ------------------------------------------------------- CARTAZES FLUTUANTES

        void BuildFloatSigns()
        {
            signsBuilt = true; floatSigns.Clear();
            void S(Vector3 p, string t, string s, string ic, Color c, bool sky) => floatSigns.Add(new FloatSign { pos = p, sky = sky, title = t, sub = s, icon = ic, col = c });
            S(portalPos + Vector3.up * 7.6f, "ARENA", "Modo Arena  •  PvP", "swords", new Color(NarrIn, .75f, 1f), true);
            S(KaraokeCenter + new Vector3(0, 9f, -14f), "PALCO", "Toque ou cante para subir no ranking", "guitar", new Color(1f, NarrIn, .75f), true);
            if (StageEnabled) S(StageCenter + new Vector3(0, 12f, 4f), "PALCO CELESTE", "Toque no ritmo", "guitar", new Color(1f, .4f, NarrIn), true);
            S(SkyDescend + Vector3.up * 11.5f, "DRAZYG", "Descer ao mundo", "portal", new Color(1f, RiftClose, NarrIn), true);
            if (gen != null && gen.realm == 0) S(new Vector3(WorldGen.TreeCircle.x, 11.5f, WorldGen.TreeCircle.z - 2f), "HIMMELSTOR", "Subir ao Reino dos Céus", "portal", new Color(.55f, .95f, 1f), false);   // elevador embaixo da Guilda (anel vazio)
            foreach (var st in trainStations) S(st.platform + Vector3.up * TrRibWide, st.name.ToUpperInvariant(), "Locomotiva Celestial  •  F para embarcar", "train", new Color(.55f, .95f, 1f), false);
        }

        void DrawFloatSigns()
        {
            if (cam == null || player == null) return;
            if (!signsBuilt) BuildFloatSigns();
            var t = Time.unscaledTime;
            foreach (var s in floatSigns)
            {
                if (s.sky != inSky) continue;
                var lift = Mathf.Sin(t * 1.4f + s.pos.x * .1f) * 0.35f;       // flutuação suave
                var wp = s.pos + Vector3.up * lift;
                var dist = Vector3.Distance(cam.transform.position, wp);
                if (dist > 36f) continue;
                var sp = cam.WorldToScreenPoint(wp);
                if (sp.z < 0.5f) continue;                                   // atrás da câmera
                var vis = Mathf.Clamp01((36f - dist) / 15f) * Mathf.Clamp01((dist - 3f) / 4f);   // some ao passar perto e ao ficar longe
                if (vis <= 0.01f) continue;
                // o tamanho segue a distância (0,55–1,35x)
                var sc = Mathf.Clamp(26f / Mathf.Max(8f, dist), 0.55f, 1.35f);
                var sx = sp.x / Gui.Scale;
                var sScr = (Screen.height - sp.y) / Gui.Scale;               // y invertido (coordenadas da GUI)
                var ic = 64f * sc;
                var dest = new Rect(sx - ic / 2f, sScr - ic - 30f * sc, ic, ic);            // ícone redondo acima do ponto
                var pulse = 1f + 0.03f * Mathf.Sin(t * 3f);                               // pulsa suave
                var glowR = new Rect(dest.center.x - ic * 0.56f * pulse, dest.center.y - ic * 0.56f * pulse, ic * 1.12f * pulse, ic * 1.12f * pulse);
                Gui.RoundRect(glowR, new Color(s.col.r, s.col.g, s.col.b, 0.14f * vis), glowR.width / 2f);
                Gui.RoundRect(dest, new Color(0.06f, 0.06f, 0.12f, 0.78f * vis), ic / 2f);
                Gui.RoundFrame(dest, new Color(s.col.r, s.col.g, s.col.b, 0.95f * vis), 2.5f * sc, ic / 2f);
                Gui.RoundFrame(new Rect(dest.x + 4f * sc, dest.y + 4f * sc, dest.width - 8f * sc, dest.height - 8f * sc),
                    new Color(1f, 1f, 1f, 0.18f * vis), 1f, ic / 2f - 4f * sc);
                var ico = Gui.MenuIcon(s.icon);
                if (ico != null)
                {
                    var pc = GUI.color;
                    // o ícone é uma silueta branca: tinge na cor do marco de leve (misturado com branco, pra silhueta não morrer)
                    GUI.color = new Color(Mathf.Lerp(s.col.r, 1f, .55f), Mathf.Lerp(s.col.g, 1f, .55f), Mathf.Lerp(s.col.b, 1f, .55f), vis);
                    var inset = ic * (0.22f + 0.025f * Mathf.Sin(t * 2.4f));   // ícone respira junto
                    GUI.DrawTexture(new Rect(dest.x + inset, dest.y + inset, dest.width - inset * 2f, dest.height - inset * 2f), ico, ScaleMode.ScaleToFit, true);
                    GUI.color = pc;
                }
                // legenda num pill abaixo do ícone, com uma faixa clara deslizando por dentro
                var ps = Gui.SnapSize(22f * sc);
                var lp = Loc.Suspend; Loc.Suspend = false;
                var txCur = Loc.T(s.title);
                var subCur = Loc.T(s.sub);
                Loc.Suspend = lp;
                float pw = Mathf.Max(90f * sc, txCur.Length * ps * 0.66f + 28f * sc), ph = 34f * sc;
                var pill = new Rect(sx - pw / 2f, dest.yMax + 6f * sc, pw, ph);
                Gui.RoundRect(pill, new Color(0.06f, 0.06f, 0.12f, 0.72f * vis), ph / 2f);
                Gui.RoundFrame(pill, new Color(s.col.r, s.col.g, s.col.b, 0.80f * vis), 1.5f, ph / 2f);
                var nw = Mathf.Repeat(t * 0.8f + s.pos.z * 0.01f, 1.6f) - 0.3f;
                if (nw > 0f && nw < 1f)
                    Gui.RoundRect(new Rect(pill.x + pill.width * nw - 10f * sc, pill.y + 3f, 20f * sc, pill.height - 6f),
                        new Color(1f, 1f, 1f, 0.12f * vis * Mathf.Sin(nw * Mathf.PI)), 8f * sc);
                Gui.Text(pill, txCur, ps,
                    new Color(1, 1, 1, vis), TextAnchor.MiddleCenter, 2);
                if (sc > 0.75f)
                    Gui.Text(new Rect(sx - 180f, pill.yMax + 2f, 360f, 22f), subCur, Gui.SnapSize(13f * sc),
                        new Color(Mathf.Lerp(s.col.r, 1f, .5f), Mathf.Lerp(s.col.g, 1f, .5f), Mathf.Lerp(s.col.b, 1f, .5f), .85f * vis), TextAnchor.UpperCenter, 1);
            }
        }

        // ------------------------------------------------------- CORPO DOS MUNDOS

        /// <summary>Altura do chão no ponto (catacumba, céu ou terreno).</summary>
        public float GroundHere(float x, float z)
        {
            if (inDungeon) return inCorruption && corruptOpenMap ? CorruptGroundAt(x, z) : dungeonFloorY;
            if (inSky) return 170f;
            return gen.Ground(x, z);
        }

        /// <summary>Zona vigente — em catacumba é a FIXA daquela catacumba (nada de mostrar "Oeste" dentro da cripta).</summary>
        public Zone ZoneHere(Vector3 p) => inDungeon ? dungeonZone : inSky ? Zone.Sky : gen.ZoneAt(p.x, p.z);

        void BuildSky()
        {
            srng = new System.Random(4242);
            skyRoot = new GameObject("ReinoDosCeus").transform;
            skyRoot.SetParent(root, false);
            Reserve(0f, 0f, 31f);                   // praça central + corredores cardeais
            Reserve(ColoCenter.x, ColoCenter.z, 32f + 3f); // resguarda o Panteão (Coloseu)
            Reserve(-84f, 0f, 27f);                 // Taverna do Dragão (grande)
            Reserve(60f, -60f, 13f);               // Taverna da Folha de Prata (clara)
            Reserve(52f, 0f, 12f);                  // Mercado Celeste
            Reserve(ExploreRadius, 0f, 12f);       // Círculo da Descida (leste)
            Reserve(88f, 0f, 12f);                 // Campo de Treino (ala leste)
            Reserve(104f, 0f, 10f);                // Biblioteca Estelar (mais a leste, folga da ilhota oeste)
            Reserve(72f, GalHoldZ0, 11.5f);        // elevador Himmelstor (ao sul da Guilda)
            Reserve(91.2f, 18.8f, 9.5f);           // Estábulo Celeste (interno e afastado da trilha principal)
            Reserve(72f, 46f, 17f);                // Ilhota de Mudinhas (norte-leste)
            Reserve(42f, -24f, 8f);                // Casa da Rajada de Vento (desviada da ponte do Palco)
            Reserve(SkyDescend.x, SkyDescend.z, 13f); // Anel da descida (com folga do Portão de Espinhos)
            Reserve(-44f, 50f, 9f);                // ilhota norte-oeste (Torre das Estrelas)
            Reserve(-30f, -40f, 9f);               // ilhota sul-oeste (forja estelar)
            if (StageEnabled) Reserve(StageCenter.x, StageCenter.z + FarCell, 50f);  // Palco Celeste na nuvem norte
            Reserve(WarehousePos.x, WarehousePos.z, 10f);                  // Armazém Celeste (ilhota sul)
            ReserveCathedral();                    // Santo dos Santos (AO OESTE; reserva ANTES da ponte)
            ReserveTowerCastle();                  // Torre Celestial (NE, gêmea do Altar) + Castelo (SE)
            ReserveStable();                       // Estábulo dos Voos (ala nordeste, ilhota própria)
            ReserveSkyLots();                      // Arsenal / Biblioteca / Ferreiro (lotes novos, desviados dos eixos)
            ReserveCorruptAltarSky();              // capela fechada que só abre na noite da corrupção
            ReserveMemorialSky();                  // Memorial dos Heróis celeste (nordeste, reserva antes de tudo)
            BuildSkyFloor();
            BuildSkyUnderside();
            BuildRail();                           // cerca + trilhos dourados nos flancos (aesthetic fantasia, sem colisão)
            BuildFountain();                       // fonte aérea com água falante
            BuildPlazaRing();                      // anel de honra da praça central (4 estátuas por classe)
            BuildColosseum();                      // arena de treino celeste (leste, afastada da trilha)
            var tavan = BuildGrandTavern("Taverna do Dragão Dourado", new Vector2(-84f, 0f), C("dfa96e")); // dourada, taverna grande (oeste)
            var tav2 = BuildTavern("Taverna da Folha de Prata", new Vector2(60f, -60f), FarCell, TunnelCeil, 3, C("e9eef2"), 3.8f); // verde celeste clara ao sudeste
            BuildMarket();                         // mercado da classe adjacente à taverna grande
            BuildDescentCircle();                  // Círculo da Descida de Rajz'ag (leste)
            BuildTrainingYard();                   // campo de treino dos poderes (pedido: campo + grade, ponto roxo)
            BuildLibrary();                        // biblioteca mística celeste (ala leste)
            BuildSkyTreesAndHouses();              // árvores Strom + casas vivas + cogumelos mágicos
            BuildFloatingIslets();                 // ilhotas com Bichinhos Celestes + folha de avião
            BuildWarehouse();                      // Armazém Celeste na ilhota sul (AO LADO do Palco)
            BuildKaraoke();                        // palco de karaokê com karateca (sul, na trilha da Folha de Prata)
            BuildOuterDistricts();                 // bairros/avenidas: reserva genérica + prédios residenciais/comerciais/institucionais
            Reserve(60f, -178f, 51.12f); // reserva do Palco (PalcoR + coroa) ANTES de paredes/postes/decoração
            BuildStage();                          // palco aberto celeste + concurso de karaokê
            BuildCathedral();                      // Santuário do Santo dos Santos (AO OESTE; cruza a ponte oeste)
            BuildCelestialTower();                 // Altar do Abismo transferido para a Torre Celestial (NE, gêmea do Altar)
            BuildImperialCastle();                 // castelo imperial (recoste do muro; inclui armaria + 5 santuários)
            BuildStable();                         // Estábulo das Pegasi (ala nordeste)
            BuildCorruptAltarSky();                // Capela dos Antigos (norte-oeste, selada durante o dia)
            BuildMemorialSky();                    // Memorial dos Heróis celeste (nordeste, fora dos eixos)
            BuildSkyDecor();                       // varandas, lampadários, caminhos entre ilhas
            BuildGameHall();                       // Sala do Jogo (conforto interno + câmera vigilante)
            WorldGen.BuildBoxMeshChunked(skyRoot, "SkyCity", skyBoxes, gen.LitMat, gen.GlowMat, true, SvmFogCell);
            WorldGen.BuildBoxMeshChunked(skyRoot, "SkyDeco", skyDeco, gen.LitMat, gen.GlowMat, false, SvmFogCell);
            skyUnderGo = WorldGen.BuildBoxMeshChunked(skyRoot, "SkyUnder", skyUnder, gen.LitMat, gen.GlowMat, false, 64f, true);
            BuildSkyFar();
            canopies.Clear();
            foreach (var cl in canopyLists)
                canopies.Add(WorldGen.BuildBoxMesh(skyRoot, "Canopy", cl, gen.LitMat, gen.GlowMat, false, false).GetComponent<MeshRenderer>());
            canopyLists.Clear();
            BuildSkyNav();
            BuildSkyPeople(tavan, tav2);
            BuildSkyMinimap();
        }

        void Reserve(float x, float z, float r) => reserved.Add(new KeyValuePair<Vector2, float>(new Vector2(x, z), r));
        bool IsReserved(float x, float z, float pad)
        {
            if (Mathf.Abs(x) < 6f + pad || Mathf.Abs(z) < 6f + pad) return true;     // corredores cardeais + spawn
            var rr = Mathf.Sqrt(x * x + z * z);
            if (rr > 55f - pad && rr < 65f + pad) return true;                       // caminho externo em anel
            if (rr > 367f - pad) return true;                                        // borda externa
            if (rr > 116f - pad && rr < 124f + pad) return true;                     // TRILHO nas ilhotas da rota Leste
            if (rr > 241f - pad && rr < 251f + pad) return true;                     // TRILHO do bairro Oeste
            foreach (var c in reserved) if (Vector2.Distance(c.Key, new Vector2(x, z)) < c.Value + pad) return true;
            return false;
        }

        /// <summary>Caixa (altura relativa ao chão celeste), empilhando na lista da torre.</summary>
        void SB(float cx, float y0, float cz, float sx, float sy, float sz, Color col = default, bool collide = true, bool glow = false, bool sand = false, bool lit = false)
            => (collide ? skyBoxes : (canopyTarget ?? skyDeco)).Add(new WorldGen.Box
            {
                min = new Vector3(cx - sx / 2f, 170f + y0, cz - sz / 2f),
                max = new Vector3(cx + sx / 2f, 170f + y0 + sy, cz + sz / 2f),
                col = col, collide = collide, glow = glow || lit
            });

        void SBList(List<WorldGen.Box> list, float cx, float y0, float cz, float sx, float sy, float sz, Color col, bool glow = false, bool collide = true)
            => list.Add(new WorldGen.Box
            {
                min = new Vector3(cx - sx / 2f, 170f + y0, cz - sz / 2f),
                max = new Vector3(cx + sx / 2f, 170f + y0 + sy, cz + sz / 2f),
                col = col, collide = collide, glow = glow
            });

        /// <summary>Anel de colunas em volta de um centro.</summary>
        void RingBoxes(float cx, float cz, float r, int segs, float size, float y0, float h, Color col, bool collide = false, bool glow = false, float skipAng = -999f, float skipHalf = 0f, Color? alt = null)
        {
            for (int i = 0; i < segs; i++)
            {
                var a = i * 360f / segs;
                if (skipAng > -900f && Mathf.Abs(Mathf.DeltaAngle(a, skipAng)) < skipHalf) continue;
                var rad = a * Mathf.Deg2Rad;
                // variação determinística por índice (perfil + cor + altura) — sem srng: não desloca o layout da cidade
                var c = (alt.HasValue && i % 2 == 1) ? alt.Value : col;
                var hi = h + (i % 4) * 0.006f;            // alturas parecidas, nunca idênticas
                var sj = i * 0.0015f;                     // perfis levemente diferentes em vez de um cilindro único
                SB(cx + Mathf.Cos(rad) * r, y0, cz + Mathf.Sin(rad) * r, size + sj, hi, size + sj * RollTime, c, collide, glow);
            }
        }
        Color SkyFloorColor(float x, float z)
        {
            var cathF = CathedralFloor(x, z);
            if (cathF.HasValue) return cathF.Value;
            var r = Mathf.Sqrt(x * x + z * z);
            // xadrez suave (placas alternadas) pra a praça ler como praça, não como campo liso:
            var chk = (Mathf.FloorToInt(x / 2f) + Mathf.FloorToInt(z / 2f)) % 2 == 0;
            // variação por placa ±2,5% — pisos nunca viram uma chapa única plasticamente limpa:
            float ph = (Mathf.FloorToInt(x * 7.3f) * 31 + Mathf.FloorToInt(z * 5.1f) * PCrystal & 7) / 7f * 0.05f - 0.025f;
            Color Mar(Color c) => new Color(Mathf.Clamp01(c.r + ph), Mathf.Clamp01(c.g + ph), Mathf.Clamp01(c.b + ph), 1f);
            // Coloseu: piso xadrez da arena com faixa na borda
            var dC = Vector2.Distance(new Vector2(x, z), new Vector2(ColoCenter.x, ColoCenter.z));
            if (dC < ColoArena) return dC > 13.3f ? C("b6aa92") : Mar(chk ? C("eadcc0") : C("d5c09c"));
            if (r < 29f)
            {
                // faixa é ANEL interno fechado (r 12–13 e 27–28,5)
                if (r > 12f && r < 13f || r > 27f && r < 28.5f) return C("b6aa92");
                var ang = Mathf.Atan2(z, x) * Mathf.Rad2Deg;
                // mosaico de pétalas: 8 segmentos radiais entre as faixas
                if (r > 13f && r < 27f && Mathf.Abs(Mathf.Sin(ang * 8f * Mathf.Deg2Rad)) > 0.93f) return C("d8c69a");
                return Mar(chk ? C("f4eede") : C("ece3d4"));   // praça branco-creme celeste
            }
            // avenidas cardeais com frisos nas bordas
            if (Mathf.Abs(x) < 4.5f || Mathf.Abs(z) < 4.5f)
                return Mathf.Min(Mathf.Abs(Mathf.Abs(x) - 4f), Mathf.Abs(Mathf.Abs(z) - 4f)) < 0.5f && (Mathf.Abs(x) < 4.5f ^ Mathf.Abs(z) < 4.5f)
                    ? C("b6aa92") : Mar(chk ? C("f4eede") : C("cabfaa"));
            if (r > 58.5f && r < 59.5f) return C("b6aa92");
            if (r > 55f && r < 63f) return Mar(chk ? C("f4eede") : C("cabfaa"));  // calçada celeste em anel
            if (r > 96.5f && r < 97.3f) return C("b6aa92");
            if (r > 116f)
            {
                // placas maiores fora do anel interno
                var chk4 = (Mathf.FloorToInt(x / 4f) + Mathf.FloorToInt(z / 4f) & 1) == 0;
                if (r < 119.5f || r > 245.5f && r < 247f) return C("b6aa92");            // frisos dos trilhos
                if (r < 124f || r > 241f && r < 251f) return Mar(chk4 ? C("efe6d8") : C("cabfaa"));
                // NUVEM DO PALCO
                var dSt = Vector2.Distance(new Vector2(x, z), new Vector2(StageCenter.x, StageCenter.z + FarCell));
                if (StageEnabled && dSt < CorruptCrossL)
                    return dSt > 42.6f ? C("b6aa92") : Mar(chk4 ? C("efe6d8") : C("33263a"));
                if (Mathf.Abs(x) < 4.5f || Mathf.Abs(z) < 4.5f) return Mar(chk4 ? C("efe6d8") : C("cabfaa"));
                // grama em manchas (biomas lidos de longe)
                var nn = Mathf.PerlinNoise(x * 0.035f + ExploreRadius, z * 0.035f + ExploreRadius);
                if (nn > 0.5f) return Mar(C("66ad5a"));      // grama escura (mosaico)
                if (nn < NarrOut) return Mar(C("78b866"));    // grama clara
                return Mar(chk4 ? C("bfb69c") : C("cec4b0"));
            }
            if (Mathf.PerlinNoise(x * 0.06f + 30f, z * 0.06f + 30f) > 0.52f) return Mar(C("6cb05e"));
            return Mar(chk ? C("bfb69c") : C("cec4b0"));
        }
    }
}
