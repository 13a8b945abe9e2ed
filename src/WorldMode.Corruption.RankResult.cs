/*
 * Draws the Corruption ranking tab, the online results screen and a debug action, and keeps the
 * state that the results screen reads. While the ranking tab is open, it asks the server for the
 * TOP 100 on a timer and draws only the rows that are visible. With no server, it draws a single
 * row built from the save. During a run, the player's own damage is added up each frame and
 * relayed to every group member once per second. Members' reports go into corruptDmg, and chest
 * loot goes into corruptLoot. DrawCorruptResult rebuilds corruptEnd every half second from that
 * shared state. ResetCorruptResultData clears it, and CorruptLootDone forces an immediate rebuild.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Aba TOP 100 do modal de Corrupções, entrada de debug do ranking, placar de dano do grupo
    // e a tela de resultado da Corrupção.
    //
    //   void DrawCorruptRanking(Rect body)   // aba TOP 100
    //   void BuildCorruptRankDebug(int tab)  // debug "Corrupções Dimensionais"
    //   void ResetCorruptResultData()        // zera dano/loot de resultado
    //   void TrackCorruptDamage(float dt)    // soma seu dano e manda pro grupo (1/s)
    //   void ReadCorruptDamage(uint,...)     // placar de dano de um integrante
    //   void RecordCorruptLoot(...)          // loot do baú → resultado
    //   void CorruptLootDone()               // loot pronto → mostra o resultado
    //   void BuildCorruptEnd(bool win)       // colunas DANO / % DO GRUPO no ResultsScreen
    public partial class WorldMode
    {
        // ---- ABA TOP 100 do modal ----
        // Os 3 primeiros ganham uma medalha colorida; os demais, "#N".
        static void CorruptRankBadge(Rect r, int pos)
        {
            // Positions 1 to 3 get a round medal in gold, silver or bronze. Any other positive
            // position is drawn as "#N", and 0 or below draws "—", which is what the offline row
            // passes.
            if (pos >= 1 && pos <= 3)
            {
                Color gold = pos == 1 ? RankGold : (pos == 2 ? RankSilver : RankBronze);
                // The medal diameter follows the row height minus 4 but is capped at 30. For a
                // 40-tall row, min(36, 30) gives 30.
                float d = Mathf.Min(r.height - 4f, 30f);
                Rect c = new Rect(r.center.x - d / 2f, r.center.y - d / 2f, d, d);
                // The faint halo is 3 px larger on each side, and its radius grows by the same 3
                // so it stays a circle.
                Gui.RoundRect(new Rect(c.x - 3f, c.y - 3f, c.width + 6f, c.height + 6f), new Color(gold.r, gold.g, gold.b, 0.18f), d / 2f + 3f);
                Gui.RoundRect(c, gold, d / 2f);
                Gui.RoundFrame(c, new Color(1f, 1f, 1f, 0.55f), 1.5f, d / 2f);
                Gui.Text(c, pos.ToString(), 16, new Color(0.12f, 0.08f, 0.04f), TextAnchor.MiddleCenter, 0);
                return;
            }
            Gui.Text(r, pos > 0 ? "#" + pos.ToString() : "—", 15, new Color(1f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 0);
        }

        // Linha do ranking: medalha + nome (com o subtítulo embaixo, via CorruptRowSub)
        // + GUILDA + ruptura + tempo + data. A linha do jogador destaca com a borda roxa;
        // as 3 primeiras com uma tarja da cor da medalha.
        void DrawCorruptRankRow(Rect row, int pos, CRankRow x, bool me)
        {
            Event e = Event.current;
            Gui.GlassRow(row, row.Contains(e.mousePosition), me, 12f);
            // The player's own purple frame takes precedence, so a top-3 player sees the frame
            // instead of the medal stripe on their row.
            if (me)
                Gui.RoundFrame(row, new Color(CorruptPurple.r, CorruptPurple.g, CorruptPurple.b, 0.9f), 1.5f, 5f);
            else if (pos >= 1 && pos <= 3)
            {
                Color gold = pos == 1 ? RankGold : (pos == 2 ? RankSilver : RankBronze);
                Gui.RoundRect(new Rect(row.x, row.y, 4f, row.height), new Color(gold.r, gold.g, gold.b, 0.85f), 2f);
            }
            float w = row.width;
            CorruptRankBadge(new Rect(row.x + 6f, row.y, 50f, row.height), pos);
            string sub = CorruptRowSub(x); // vazio quando não há o que mostrar embaixo do nome
            // The name column starts 64 px in and leaves 400 px for the right-side columns, which
            // sit at w-390, w-290, w-200 and w-112. DrawCorruptRankHeader uses the same offsets,
            // so header and rows line up.
            float nx = row.x + 64f, nw = w - 64f - 400f;
            // The previous Loc.Suspend value is saved and restored after the name, subtitle and
            // guild cells. This leaves whatever state the caller had untouched.
            bool lSusp = Loc.Suspend;
            Loc.Suspend = true;
            // With a subtitle, the name takes the top 22 px and the subtitle starts at y+23.
            // Without one, the name is centred in the full row height.
            if (sub.Length > 0)
            {
                Gui.TextFit(new Rect(nx, row.y + 3f, nw, 22f), x.name, 16, pos == 1 ? RankGold : (me ? new Color(0.92f, 0.82f, 1f) : Color.white), TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(nx, row.y + 23f, nw, FarCell), sub, PTile, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            }
            else
            {
                Gui.TextFit(new Rect(nx, row.y, nw, row.height), x.name, 16, pos == 1 ? RankGold : (me ? new Color(0.92f, 0.82f, 1f) : Color.white), TextAnchor.MiddleLeft, 1);
            }
            // GUILDA — largura FIXA, centrada no seu próprio espaço, antes de Ruptura. Tag [XXX] em
            // ciano quando o personagem tem guilda; "—" (cinza apagado) na falta.
            Gui.TextFit(new Rect(row.x + w - 390f, row.y, 90f, row.height), string.IsNullOrEmpty(x.tag) ? "—" : "[" + x.tag + "]", 14, string.IsNullOrEmpty(x.tag) ? Gui.GlassHint : Gui.Electric, TextAnchor.MiddleCenter, 0);
            Loc.Suspend = lSusp;
            Gui.Text(new Rect(row.x + w - 290f, row.y, EgAnimR, row.height), x.tier.ToString(), PStar, CorruptPurple, TextAnchor.MiddleCenter, 1);
            // Times are stored in milliseconds and converted to seconds for CorruptClock, so 95500
            // shows as 95.5 s.
            Gui.Text(new Rect(row.x + w - 200f, row.y, EgAnimR, row.height), CorruptClock(x.ms / 1000f), 16, Color.white, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(row.x + w - 112f, row.y, 100f, row.height), CorruptRowDate(x), PHay, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
        }

        void DrawCorruptRankHeader(Rect h)
        {
            Color ch = new Color(RiftClose, RollTime, 1f, RiftClose);
            float w = h.width;
            Gui.Text(new Rect(h.x + 6f, h.y, 50f, h.height), "#", PHay, ch, TextAnchor.MiddleCenter, 0);
            // The width w-464 matches the row's name width of w-64-400.
            Gui.Text(new Rect(h.x + 64f, h.y, w - 464f, h.height), "Jogador", PHay, ch, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(h.x + w - 390f, h.y, 90f, h.height), "Guilda", PHay, ch, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(h.x + w - 290f, h.y, EgAnimR, h.height), "Ruptura", PHay, ch, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(h.x + w - 200f, h.y, EgAnimR, h.height), "Tempo", PHay, ch, TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(h.x + w - 112f, h.y, 100f, h.height), "Data", PHay, ch, TextAnchor.MiddleCenter, 0);
        }

        void DrawCorruptRanking(Rect body)
        {
            Gui.GlassInset(body, TunnelCeil);
            Event e = Event.current;
            // Both the online flag and a live WorldNet instance are required; otherwise the
            // offline view is drawn.
            bool online = WorldNet.Online && WorldNet.I != null;
            float now = UnityEngine.Time.unscaledTime;
            // pede ao abrir e a cada 30 s; o "Atualizar" pede na hora
            if (online && e.type == EventType.Repaint && now - corruptTopReqAt >= 30f) RequestCorruptTop();

            Rect area = new Rect(body.x + TunnelCeil, body.y + 10f, body.width - 28f, body.height - 20f);
            Rect head = new Rect(area.x, area.y, area.width, 32f);
            Gui.Glyph(new Rect(head.x + 4f, head.y + 6f, 20f, 20f), "crown", RankGold);
            // The season label is appended only after a server answer has arrived.
            string season = online && corruptTopGot ? "  •  " + Loc.T("Temporada") + " " + corruptTopSeason.ToString() : "";
            var lSusp = Loc.Suspend;
            Loc.Suspend = true;
            Gui.Text(new Rect(head.x + 32f, head.y, area.width * 0.5f, head.height), "TOP 100" + season, PStar, Color.white, TextAnchor.MiddleLeft, 1);
            Loc.Suspend = lSusp;
            if (!online)
            {
                DrawCorruptRankOffline(new Rect(area.x, head.yMax + 8f, area.width, area.yMax - head.yMax - 8f));
                return;
            }
            Rect btn = new Rect(area.xMax - 118f, head.y + 1f, 118f, 30f);
            // For 3 s after a request the button is drawn dimmed. The click is also ignored during
            // that time, because of the && rdy.
            bool rdy = now - corruptTopReqAt > 3f;
            if (Gui.Button(btn, "Atualizar", rdy ? Gui.PanelLight : new Color(0.2f, 0.2f, AltarStepRise, 0.6f), 14) && rdy) RequestCorruptTop();
            if (corruptTopGot)
            {
                // A position of 0 or less means the character is not in the ranking.
                string pos = corruptTopPos > 0 ? Loc.T("Sua posição") + ": #" + corruptTopPos.ToString() : Loc.T("Você ainda não está no ranking");
                var lSusp2 = Loc.Suspend;
                Loc.Suspend = true;
                Gui.TextFit(new Rect(area.x + area.width * 0.5f, head.y, area.width * 0.5f - 140f, head.height), pos, 15, corruptTopPos > 0 ? new Color(0.92f, 0.8f, 1f) : Gui.GlassSub, TextAnchor.MiddleRight, 1);
                Loc.Suspend = lSusp2;
            }
            Rect h = new Rect(area.x, head.yMax + 6f, area.width, 22f);
            // The header is 20 px narrower to match the scroll content width (list.width - 20),
            // which leaves room for the scrollbar.
            DrawCorruptRankHeader(new Rect(h.x, h.y, h.width - 20f, h.height));
            Gui.Rect(new Rect(h.x, h.yMax + 1f, h.width, 1f), new Color(1f, 1f, 1f, 0.12f));
            bool haveMine = corruptTopMine != null;
            // 54 px are reserved at the bottom for the pinned row of the player's own entry. The
            // footer text takes another 22 px.
            float footer = haveMine ? 54f : 0f;
            float listBottom = area.yMax - 22f - footer;
            Rect list = new Rect(area.x, h.yMax + 6f, area.width, listBottom - h.yMax - 6f);
            if (!corruptTopGot)
            {
                // If no answer has arrived 8 s after the last request, the loading text turns into
                // the no-response message.
                bool late = now - corruptTopReqAt > 8f;
                Gui.Para(new Rect(list.x + 20f, list.y + CorruptDonutOuter, list.width - CorruptDonutOuter, EgAnimR), late
                    ? "O servidor não respondeu. Ele pode estar desatualizado (o ranking precisa do servidor novo)."
                    : "Carregando o ranking...", 16, late ? new Color(1f, 0.7f, 0.6f) : Gui.GlassSub);
            }
            else if (corruptTop.Count == 0)
                Gui.Para(new Rect(list.x + 20f, list.y + CorruptDonutOuter, list.width - CorruptDonutOuter, EgAnimR), "Ninguém no ranking ainda. Vença uma Corrupção para ser o primeiro!", 16, Gui.GlassSub);
            else
            {
                // Rows are 40 px tall and spaced 42 px apart. The content is at least as tall as
                // the view, so a short list does not collapse the scroll area.
                Rect content = new Rect(0f, 0f, list.width - 20f, Mathf.Max(list.height, corruptTop.Count * 42f));
                corruptRankScroll = GUI.BeginScrollView(list, corruptRankScroll, content);
                // Only the rows in view are drawn, plus one extra row on each side. With scroll y
                // 420 and a view 300 tall: i0 = 10-1 = 9, and i1 = ceil(720/42)+1 = 19, capped at
                // Count-1.
                int i0 = Mathf.Max(0, Mathf.FloorToInt(corruptRankScroll.y / 42f) - 1);
                int i1 = Mathf.Min(corruptTop.Count - 1, Mathf.CeilToInt((corruptRankScroll.y + list.height) / 42f) + 1);
                for (int i = i0; i <= i1; i++)
                    DrawCorruptRankRow(new Rect(0f, i * 42f, content.width, 40f), i + 1, corruptTop[i], (i + 1) == corruptTopPos);
                GUI.EndScrollView();
            }
            if (haveMine)
            {
                Rect mine = new Rect(area.x, listBottom + 6f, area.width - 20f, 40f);
                // The player's row is drawn again outside the scroll view, so it stays visible
                // even when it is scrolled past or lies beyond the top 100.
                DrawCorruptRankRow(mine, corruptTopPos, corruptTopMine, true);
            }
            string foot = (corruptTopGot ? Loc.T("Personagens no ranking") + ": " + corruptTopTotal.ToString() + "  •  " : "")
                        + Loc.T("Ordem: maior Nível de Ruptura, depois o menor tempo") + "  •  "
                        + Loc.T("atualiza a cada 30 s");
            var lSusp3 = Loc.Suspend;
            Loc.Suspend = true;
            Gui.TextFit(new Rect(area.x, area.yMax - 20f, area.width, 20f), foot, 12, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            Loc.Suspend = lSusp3;
        }

        // Sem servidor: o ranking dos 100 melhores não existe, mas o RECORDE DESTE
        // PERSONAGEM fica gravado no save e aparece aqui.
        void DrawCorruptRankOffline(Rect b)
        {
            Gui.Para(new Rect(b.x + 10f, b.y + 4f, b.width - 20f, 50f),
                "Sem servidor: o ranking dos 100 melhores precisa do servidor online. " +
                "Aqui aparece só o seu recorde neste personagem.", 15, new Color(1f, 0.82f, 0.6f, 0.9f));
            Rect h = new Rect(b.x, b.y + 64f, b.width, 22f);
            DrawCorruptRankHeader(h);
            Gui.Rect(new Rect(h.x, h.yMax + 1f, h.width, 1f), new Color(1f, 1f, 1f, 0.12f));
            // A ruptureBest of 0 means no win has been recorded on this character.
            if (Save.ruptureBest > 0)
            {
                // The save stores the best time in seconds, so it is rounded to milliseconds here:
                // 123.4567 s becomes 123457. Position 0 makes the badge show "—".
                CRankRow mine = new CRankRow { name = string.IsNullOrEmpty(Save.charName) ? "—" : Save.charName, tag = Save.guildTag ?? "",
                    tier = Save.ruptureBest, ms = Mathf.RoundToInt(Save.ruptureBestTime * 1000f),
                    cls = Save.weapon, date = Loc.T("neste PC") };
                DrawCorruptRankRow(new Rect(b.x, h.yMax + 8f, b.width, 40f), 0, mine, true);
            }
            else
                Gui.Text(new Rect(b.x, h.yMax + 20f, b.width, 30f), "Você ainda não venceu nenhuma Corrupção.", PCrystal, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(b.x, h.yMax + 60f, b.width, SvmFogCell), "Corrupções vencidas: " + Save.corruptClears.ToString(), 15, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
        }

        // ---------------------------------------------------------------- debug
        void BuildCorruptRankDebug(int tab)
        {
            DA(tab, "Corrupções Dimensionais", "Ranking: enviar resultado de teste", "Ruptura e tempo sorteados, como GM (precisa do servidor)", "crown", () =>
            {
                if (!WorldNet.Online || WorldNet.I == null) { Toast("Sem servidor", "o ranking precisa do servidor online", CorruptPurple); return; }
                // A 2 s cooldown drops repeated clicks on the debug entry.
                if (UnityEngine.Time.unscaledTime - corruptRankTestAt < 2f) return;
                corruptRankTestAt = UnityEngine.Time.unscaledTime;
                // Next(0, 3) returns 0 to 2, so the tier is the best tier (at least 1) plus 0, 1
                // or 2, clamped to 1..50. A best of 7 yields 7, 8 or 9.
                int tier = Mathf.Clamp(Mathf.Max(Save.ruptureBest, 1) + rng.Next(0, 3), 1, 50);
                // NextDouble is in [0, 1), so this gives a run time from 60 up to (not including)
                // 290 seconds, in the unit CorruptClock takes.
                float ms = 60f + (float)rng.NextDouble() * 230f;
                SubmitCorruptRank(tier, ms, true);
                Toast("Ranking: teste", "Ruptura " + tier.ToString() + "  •  " + CorruptClock(ms), CorruptPurple);
            }, true, null);
        }

        // ---------------------------------------------------------------- dano, loot e resultado online
        // Zera o que o resultado usa.
        void ResetCorruptResultData()
        {
            corruptDmg.Clear(); corruptLoot.Clear();
            corruptMyDmg = 0f; corruptDealt = 0f; corruptDealer = null;
            corruptDmgSendT = 0f; corruptLootReady = false;
            corruptLootGold = corruptLootOrbs = corruptLootShards = corruptLootEss = corruptLootXp = 0;
            // A shownAt of -1 and a build time of -9 make the next DrawCorruptResult call pass its
            // 0.5 s check at once and rebuild from the cleared data.
            corruptEnd.shownAt = -1f; corruptEndBuilt = -9f;
        }

        // Soma o dano do MEU jogador (player.damageDealt) enquanto a Corrupção corre (fases 1 a 3)
        // e manda o total ao grupo uma vez por segundo.
        void TrackCorruptDamage(float dt)
        {
            if (player != null)
            {
                // When the player object changes, the baseline is reset to its current
                // damageDealt. Otherwise the new object's whole counter would be counted as a
                // single gain.
                if (player != corruptDealer) { corruptDealer = player; corruptDealt = player.damageDealt; }
                float gain = player.damageDealt - corruptDealt;
                // Only positive gains below 1e9 are counted, and only in phases 1 to 3. A counter
                // that drops or jumps hugely adds nothing. For example, damageDealt going from 500
                // to 740 adds 240.
                if (gain > 0f && gain < 1e9f && corruptPhase >= 1 && corruptPhase <= 3)
                    corruptMyDmg += gain;
                // The baseline moves every frame, even when the gain was ignored. Damage done
                // outside phases 1 to 3 is therefore never counted later.
                corruptDealt = player.damageDealt;
            }
            // Solo or offline, the total still accumulates for the results screen; only the relay
            // is skipped.
            if (corruptMembers.Count == 0 || !WorldNet.Online || WorldNet.I == null) return;
            corruptDmgSendT -= dt;
            // After a reset the timer is 0, so the first call sends at once. Later sends happen
            // about once per second of dt.
            if (corruptDmgSendT > 0f) return;
            corruptDmgSendT = 1f; // 1 s de granularidade do placar basta
            // The value is copied into a local before the lambda that Pack runs to build the
            // payload.
            float d = corruptMyDmg;
            // The payload is message 86 with sub-code 9, followed by one float. That float is what
            // ReadCorruptDamage reads with ReadSingle.
            byte[] f = Pack(86, w => { w.Write((byte)9); w.Write(d); });
            // The same packet is relayed to each group member separately.
            foreach (uint mid in corruptMembers) WorldNet.I.SendRelay(mid, f);
        }

        // Placar de um integrante do grupo. Quem não está na corrida é ignorado.
        void ReadCorruptDamage(uint from, BinaryReader r)
        {
            // The float is read before the checks, so the payload is always consumed, even when
            // the report is ignored.
            float v = r.ReadSingle();
            if (!inCorruption || !corruptMembers.Contains(from)) return;
            // Reports are running totals, so each new value replaces the member's previous one
            // rather than adding to it.
            if (v >= 0f && v < 1e10f) corruptDmg[from] = v; // ignora valor fora de faixa
        }

        // Guarda o loot do baú e os totais pro resultado.
        void RecordCorruptLoot(List<Item> drops, int gold, int orbs, int shards, int ess, int xp)
        {
            // Clearing first makes a second call replace the loot instead of adding to it. Null
            // drops leave the list empty.
            corruptLoot.Clear();
            if (drops != null) corruptLoot.AddRange(drops);
            corruptLootGold = gold; corruptLootOrbs = orbs; corruptLootShards = shards; corruptLootEss = ess; corruptLootXp = xp;
        }

        // Loot pronto: força a reconstrução do resultado e o mostra de novo.
        void CorruptLootDone()
        {
            // Outside a Corruption the call does nothing, so the flag and the screen stay
            // untouched.
            if (!inCorruption) return;
            corruptLootReady = true;
            corruptEnd.shownAt = -1f;
            // These use the same sentinel values as ResetCorruptResultData, so the next draw
            // rebuilds the screen with the loot included.
            corruptEndBuilt = -9f;
            showCorruptResult = true;
        }

        // ---------------------------------------------------------------- resultado online
        void BuildCorruptEnd(bool win)
        {
            ResultsScreen d = corruptEnd;
            // The same ResultsScreen object is cleared and refilled on every rebuild.
            d.Clear();
            d.outcome = win ? 1 : 0;
            d.title = win ? "VITÓRIA" : "DERROTA";
            d.mode = "CORRUPÇÃO DIMENSIONAL";
            d.sub = win ? "Corrupção purificada!" : "A Corrupção venceu desta vez";
            d.rowsTitle = "JOGADORES";
            d.cols = new[] { "DANO", "% DO GRUPO" };
            // The total is the player's own damage plus the latest report of each member. Members
            // with no report add nothing.
            float total = corruptMyDmg;
            foreach (uint id in corruptMembers) { if (corruptDmg.TryGetValue(id, out float v)) total += v; }
            int myWep = Save.weapon;
            // The player's row is always first. Offline, or with an id of 0, the portrait uses id
            // 1.
            d.rows.Add(new ResultsScreen.Row { name = string.IsNullOrEmpty(Save.charName) ? "Você" : Save.charName, sub = WeaponLabel(myWep),
                color = new Color(0.78f, 0.6f, 1f), portrait = Save.look != null ? HeadPortraits.Get(WorldNet.I != null && WorldNet.I.MyId != 0 ? WorldNet.I.MyId : 1u, Save.look) : null,
                vals = new[] { ResultsScreen.Short(corruptMyDmg), CorruptPct(corruptMyDmg, total) }, sort = corruptMyDmg, me = true });
            foreach (uint mid in corruptMembers)
            {
                // A member with no report gets v = 0 from TryGetValue, which shows 0 and 0%.
                corruptDmg.TryGetValue(mid, out float v);
                // An unknown remote gives weapon -1, which WeaponLabel turns into an empty label.
                int wep = WorldNet.I != null && WorldNet.I.remotes.TryGetValue(mid, out WorldNet.Remote rm) ? rm.weapon : -1;
                d.rows.Add(new ResultsScreen.Row { name = RemoteName(mid), sub = WeaponLabel(wep), color = new Color(0.55f, 0.75f, 1f), portrait = PartyPortrait(mid),
                    vals = new[] { ResultsScreen.Short(v), CorruptPct(v, total) }, sort = v });
            }
            // MVP needs at least two rows and a top damage above 0. The strict > keeps the first
            // row on ties, so the player wins ties.
            if (d.rows.Count > 1)
            {
                ResultsScreen.Row best = null;
                foreach (var rw in d.rows) if (best == null || rw.sort > best.sort) best = rw;
                if (best != null && best.sort > 0f) best.mvp = true;
            }
            d.AddStat("corrupt", "Nível de Ruptura", corruptTier.ToString(), new Color(0.85f, 0.65f, 1f));
            d.AddStat("skull", "Nível dos monstros", Gui.LvText(CorruptionMonsterLevel(corruptTier)), new Color(1f, 0.85f, 0.8f));
            if (corruptAffixes.Count > 0) d.AddStat("flame", "Afixos do chefe", corruptAffixes.Count.ToString(), new Color(1f, 0.6f, 0.4f));
            // corruptMembers does not include the player, so the count adds one.
            if (corruptMembers.Count > 0) d.AddStat("party", "Jogadores na corrida", (corruptMembers.Count + 1).ToString());
            if (win)
            {
                if (corruptUnlockedNext) d.AddStat("portal", "Ruptura liberada", (corruptTier + 1).ToString(), Gui.Accent);
                if (corruptNewRecord) d.AddStat("crown", "Recorde pessoal", "Novo recorde!", new Color(1f, 0.85f, 0.4f));
                d.totalLabel = "Tempo final:";
                d.totalValue = CorruptClock(corruptClearTime);
            }
            else d.AddStat("clock", "Tempo da corrida", CorruptClock(corruptElapsed), new Color(1f, 0.5f, 0.5f));
            // Recompensas: só depois que o baú entregou o loot.
            if (win && corruptLootReady)
            {
                foreach (Item it in corruptLoot) d.AddItem(it);
                if (corruptLootGold > 0) d.AddReward("coin", Gui.Accent, "+" + ResultsScreen.Short(corruptLootGold), "Ygras");
                // Materials 29, 28 and PStar go through AddMatReward, which skips counts of zero
                // or below.
                AddMatReward(d, 29, corruptLootOrbs);
                if (corruptLootShards > 0) AddMatReward(d, 28, corruptLootShards);
                AddMatReward(d, PStar, corruptLootEss);
                if (corruptLootXp > 0) d.AddReward("star", new Color(0.55f, 1f, 0.65f), "+" + ResultsScreen.Short(corruptLootXp), "XP");
                d.rewardsNote = "Os itens caíram na frente do baú: pegue antes de voltar ao altar.";
            }
            else d.rewardsEmpty = win ? "Abra o baú do tesouro: o loot aparece aqui" : "Sem recompensa desta vez";
        }

        static void AddMatReward(ResultsScreen d, int m, int n)
        {
            // A zero or negative count adds no reward line.
            if (n <= 0) return;
            d.AddReward(ItemIcons.Material(m), Materials.Colors[m], "x" + n.ToString(), Materials.Names[m]);
        }

        /// <summary>
        /// Any index outside the registry, including -1, gives an empty label.
        /// </summary>
        static string WeaponLabel(int w) { return w >= 0 && w < WeaponRegistry.Names.Length ? WeaponRegistry.Names[w] : ""; }

        // Parcela do jogador no dano total do grupo.
        static string CorruptPct(float v, float total) { return total > 0f ? Mathf.RoundToInt(v / total * 100f) + "%" : "—"; }

        void DrawCorruptResult()
        {
            // The screen shows only while the flag is set and the phase is 3 (win) or 4 (loss).
            if (!inCorruption || !showCorruptResult || (corruptPhase != 3 && corruptPhase != 4)) return;
            bool win = corruptPhase == 3;
            // reconstrói a cada 0,5 s: o dano do grupo e o loot podem chegar com a tela aberta
            if (UnityEngine.Time.unscaledTime - corruptEndBuilt > 0.5f)
            {
                corruptEndBuilt = UnityEngine.Time.unscaledTime;
                BuildCorruptEnd(win);
            }
            // Draw returns the frame that ResultsScreen.Btn uses to place the two buttons.
            Rect b = corruptEnd.Draw();
            if (win)
            {
                if (!corruptChestOpen)
                {
                    // This button only hides the screen so the player can reach the chest.
                    // CorruptLootDone shows it again once the loot is in.
                    if (Gui.Button(ResultsScreen.Btn(b, 0, 2, FallFxR, FarCell), "Abrir o baú", Gui.Accent, PEmber)) showCorruptResult = false;
                    if (Gui.Button(ResultsScreen.Btn(b, 1, 2, FallFxR, FarCell), "Voltar ao altar", CorruptPurple, PCrystal)) { showCorruptResult = false; LeaveCorruption(true); }
                }
                else
                {
                    if (Gui.Button(ResultsScreen.Btn(b, 0, 2, FallFxR, FarCell), "Pegar o loot", Gui.Accent, PEmber)) showCorruptResult = false;
                    if (Gui.Button(ResultsScreen.Btn(b, 1, 2, FallFxR, FarCell), "Voltar ao altar", CorruptPurple, PCrystal)) { showCorruptResult = false; LeaveCorruption(true); }
                }
            }
            else
            {
                // On a loss there are no buttons, only a countdown. It is rounded up and never
                // goes below 0, so 2.3 s left shows "3 s".
                Rect c = ResultsScreen.Btn(b, 0, 1, CpFieldR, FarCell);
                Gui.RoundRect(c, new Color(0.04f, 0.04f, 0.08f, 0.75f), 10f);
                Gui.Text(c, "Voltando ao altar em " + Mathf.CeilToInt(Mathf.Max(0f, corruptEndAt - Time.time)).ToString() + " s", 16, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            }
        }
    }
}
