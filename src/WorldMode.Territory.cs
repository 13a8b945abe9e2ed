/*
 * Runs the guild territory contest in the main realm, from planting a banner to building the
 * owner's settlement. A banner command passes a chain of checks and starts a local hold that lasts
 * ten seconds. UpdateTerritoryPlant cancels the hold on death, damage, walking away or leaving the
 * territory, and on success sends the request to the server. During a contest, TerritoryPvp lets
 * rival guilds fight, and the HUD shows smoothed live scores and the banner bars nearby. In owned
 * territories, UpdateTerritoryNpcs builds or tears down the settlement near the player, and hire
 * and crate requests go through the server, which confirms them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Disputa de territórios do mapa grande → estandarte fincado → contestação em
    /// tempo real (pontos por abate) → ao vencer, o território vira da guilda.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        #region plantar o estandarte

        /// <summary>/estandarte: se está dentro de um território não-dominado, começa a fincar.</summary>
        bool TryPlantTerritoryBanner()
        {
            // Banners only work on the surface of realm 0, outside dungeons and the sky, and
            // inside a territory (terrHere is -1 outside any). A false return lets the caller show
            // its own "enter a territory" hint, while every later refusal returns true after
            // explaining itself.
            if (gen == null || gen.realm != 0 || inDungeon || inSky || player == null || terrHere < 0) return false;
            var t = WorldTerritories.Get(terrHere);
            if (t == null) return false;
            if (!WorldNet.Online) { GuildMsg("A conquista dos territórios é só online."); return true; }
            if (myGuild == null) { GuildMsg("Você precisa estar numa guilda."); return true; }
            if (!GuildCan(ExploreCell)) { GuildMsg("Seu cargo não pode fincar o estandarte."); return true; }
            // GMs skip the guild level, time window and gold checks, but not the ownership or
            // fallen-banner checks.
            var bypass = WorldNet.IsGM; // GM é o Império: sem nível, sem horário, sem pagar
            if (!bypass && GExt.level < GuildProgress.SkillLevel[0])
            { GuildMsg($"A guilda precisa do nível {GuildProgress.SkillLevel[0]} para fincar o estandarte."); return true; }
            if (!bypass && !TerritoryRules.InWindow(DateTime.UtcNow))
            { GuildMsg($"O estandarte só pode ser fincado {TerritoryRules.WindowText}."); return true; }
            if (t.state == TerritoryState.Dominado)
            { GuildMsg($"{t.name} já é domínio de {t.owner?.guildName ?? "outra guilda"}. Só numa guerra (em breve)."); return true; }
            // Scores match on the exact guild name, so an entry exists only if this guild already
            // took part in the contest here.
            var mine = t.scores.Find(s => s.guildName == myGuild!.name);
            if (mine != null && mine.bannerUp) { GuildMsg("O estandarte da sua guilda já está fincado aqui."); return true; }
            // DownLeftNow is the remaining cooldown in seconds after the guild's banner fell, and
            // a new banner is refused until it reaches zero.
            if (mine != null && mine.DownLeftNow > 0)
            { GuildMsg($"O estandarte caiu: dá para fincar de novo em {mine.DownLeftNow} s."); return true; }
            // The 5000 gold is only checked here, and nothing in this method takes it from
            // Save.gold.
            if (!bypass && Save.gold < 5000)
            { GuildMsg($"Fincar o estandarte custa {5000:N0} Ygras."); return true; }
            // A non-negative terrPlantId means a hold is already running, so a repeated command
            // does nothing and still counts as handled.
            if (terrPlantId >= 0) return true; // já está fincando
            StartBannerPlacement(0);
            return true;
        }

        /// <summary>O hold é LOCAL: o servidor confere ao final.</summary>
        void StartTerritoryChannel(Vector3 at)
        {
            // Starts the hold state that UpdateTerritoryPlant advances each frame, recording the
            // territory, the spot and the player's last hurt time as the baseline for the cancel
            // checks.
            if (player == null || terrHere < 0) return;
            terrPlantId = terrHere;
            terrPlantT = 0f;
            terrPlantPos = at;
            terrPlantHurt = player.lastHurtTime;
            Sfx.Play(Snd.Rune, 0.6f, 0.8f);
        }

        void UpdateTerritoryPlant(float dt)
        {
            // Called each frame, this method does nothing unless a hold is active (terrPlantId >=
            // 0).
            if (terrPlantId < 0) return;
            string abort = null;
            // The checks run in order, so only the first failing reason is reported. Any hit after
            // the start moves lastHurtTime past the recorded value (with a 0.01 margin), and 121
            // is 11 squared, so moving more than 11 units on the flat plane cancels the hold.
            if (player == null || !player.IsAlive || dead) abort = "você caiu";
            else if (player.lastHurtTime > terrPlantHurt + 0.01f) abort = "você levou dano";
            else if (Combat.Flat(player.transform.position - terrPlantPos).sqrMagnitude > 121f)
                abort = "você se afastou do estandarte";
            else if (terrHere != terrPlantId) abort = "você saiu do território";
            if (abort != null)
            {
                // Clearing terrPlantId ends the hold, and the HUD bar disappears on the next draw.
                terrPlantId = -1;
                GuildMsg($"Fincar o estandarte foi cancelado: {abort}.");
                Sfx.Play(Snd.Beep, 0.5f, 0.6f);
                return;
            }
            terrPlantT += dt;
            // The chance per frame is dt*8, so about eight motes a second appear whatever the
            // frame rate. For example, at 60 fps each frame has roughly a 13% chance.
            if (UnityEngine.Random.value < dt * 8f)
                Fx.Mote(terrPlantPos + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), 0.2f, UnityEngine.Random.Range(-1.2f, 1.2f)), Vector3.up * RuneTrigger,
                    Color.white, myGuild != null ? RGB(myGuild.colA) : Gui.Accent, 0.14f, 1.2f);
            // The hold lasts 10 seconds, the same value the HUD uses to fill its bar and count
            // down.
            if (terrPlantT < 10f) return;

            // The id and position are copied to locals and terrPlantId is reset before sending, so
            // the lambda writes the finished hold's values and the hold cannot fire twice.
            // terrPlantPending marks that an answer from the server is awaited.
            int id = terrPlantId;
            terrPlantId = -1;
            Vector3 p = terrPlantPos;
            terrPlantPending = true;
            WorldNet.I!.SendSocial(131, w => { w.Write(id); w.Write(p.x); w.Write(p.y); w.Write(p.z); });
        }
        #endregion

        #region PvP de território

        /// <summary>Dois dentro de um território em disputa, os dois da mesma disputa e de
        /// guildas inimigas = aquele lugar libera o agro.</summary>
        bool TerritoryPvp(Fighter a, Fighter b)
        {
            // Returns true only when both fighters stand in the same contested territory, belong
            // to different guilds that are not empty, and both guilds have a score entry there. In
            // any other case this rule leaves aggression closed.
            if (a == null || b == null || gen == null || gen.realm != 0 || inDungeon || inSky) return false;
            var pa = a.transform.position; var pb = b.transform.position;
            int ta = WorldTerritories.TerritoryAt(pa.x, pa.z), tb = WorldTerritories.TerritoryAt(pb.x, pb.z);
            // A fighter outside all territories gives -1, so that pair is rejected here along with
            // any pair split across two territories.
            if (ta < 0 || ta != tb) return false;
            var t = WorldTerritories.Get(ta);
            if (t == null || t.state != TerritoryState.EmContestacao) return false;
            string ga = GuildOfFighter(a), gb = GuildOfFighter(b);
            if (string.IsNullOrEmpty(ga) || string.IsNullOrEmpty(gb) || ga == gb) return false;
            return t.scores.Exists(s => s.guildName == ga) && t.scores.Exists(s => s.guildName == gb);
        }

        string GuildOfFighter(Fighter f)
        {
            // Finds the guild of the local player from its own state, and the guild of a remote
            // player from the network's remote table by netId. Any other fighter, such as an NPC
            // or a monster, gets null and so never qualifies for territory PvP.
            if (f == player) return MyGuildName;
            if (f != null && f.remotePlayer && WorldNet.I != null && WorldNet.I.remotes.TryGetValue(f.netId, out var r))
                return r.guildName;
            return null;
        }
        #endregion

        #region comandos e HUD

        /// <summary>GM: forçar território pra testes. Devolve true se processou.</summary>
        bool TerritoryCommand(string lower, string raw)
        {
            // The first two commands are open to every player, and only the /terrlivre and
            // /terrfim commands further down need a GM account.
            if (lower == "/projetos" || lower == "/arquiteto")
            { OpenImpShop(0); return true; }
            if (lower == "/estandarte")
            {
                if (!TryPlantTerritoryBanner()) GuildMsg("Entre num território (ilhas de territórios) para fincar o estandarte.");
                return true;
            }
            // Prefix matching lets the command take an argument. "/terrlivre 3" targets territory
            // index 2, because players count from 1, and without a number it falls back to the
            // territory the player stands in.
            bool free = lower.StartsWith("/terrlivre"), end = lower.StartsWith("/terrfim");
            if (!free && !end) return false;
            if (!WorldNet.IsGM) { AddChat("Sistema", "Só contas de GM.", Gui.Electric); return true; }
            int id = terrHere;
            var parts = lower.Split(' ');
            if (parts.Length > 1 && int.TryParse(parts[1], out int n)) id = n - 1;
            if (id < 0 || id >= WorldTerritories.Count)
            { AddChat("Sistema", $"Entre num território ou diga o número (1 a {WorldTerritories.Count}).", Gui.Electric); return true; }
            // Opcode 0 frees the territory and 1 ends its contest. The server handles the request
            // and the client changes nothing locally.
            byte op = (byte)(free ? 0 : 1);
            WorldNet.I!.SendSocial(134, w => { w.Write(op); w.Write(id); });
            return true;
        }

        /// <summary>HUD da disputa: pontuação ao vivo do território onde o jogador está +
        /// barra do hold de fincar + barras do estandarte dos outros por perto.</summary>
        void DrawTerritoryContestHud()
        {
            // Site tags are drawn before the realm guard, so they still show in places where the
            // rest of this HUD is hidden.
            DrawTerrSiteTags();
            if (gen == null || gen.realm != 0 || player == null || inDungeon || inSky) return;

            DrawTerritoryBannerBars();

            // Hold de fincar (barra em volta do meio da tela)
            if (terrPlantId >= 0)
            {
                // The hold panel is 400 wide and centered horizontally at 62% of the screen
                // height. For example, after 4 s the bar is 40% full and the label reads "6 s".
                var r = new Rect(Gui.W / 2f - 200f, Gui.H * 0.62f, 400f, 54f);
                HudGlass.Panel(r, 12f);
                float k = Mathf.Clamp01(terrPlantT / 10f);
                var col = myGuild != null ? RGB(myGuild.colA) : Gui.Accent;
                Gui.Text(new Rect(r.x, r.y + 4f, r.width, GalHoldZ1),
                    $"FINCANDO O ESTANDARTE...  {Mathf.CeilToInt(10f - terrPlantT)} s",
                    14, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
                var bar = new Rect(r.x + FarCell, r.y + 30f, r.width - 32f, 12f);
                Gui.RoundRect(bar, new Color(0.08f, 0.1f, 0.2f, 0.8f), 6);
                // The fill is never narrower than the bar height, so at 0% the rounded bar still
                // shows as a small pill instead of vanishing.
                Gui.RoundRect(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * k), bar.height), col, 6);
            }

            if (terrHere < 0) return;
            var t = WorldTerritories.Get(terrHere);
            // The scoreboard needs a contested territory with at least one score entry. This also
            // guarantees that sorted[0] below exists.
            if (t == null || t.state != TerritoryState.EmContestacao || t.scores.Count == 0) return;

            // Placar no topo, do líder para baixo
            var sorted = new List<TerritoryScore>(t.scores);
            // The list is copied and sorted by points in descending order, which leaves the shared
            // score list untouched. Only the top four rows are drawn, and the box grows an extra
            // line when more guilds take part.
            sorted.Sort((a, b) => b.points.CompareTo(a.points));
            int rows = Mathf.Min(sorted.Count, 4);
            float w = 640f, rowH = GlHalf, pad = TrSpeed;
            float h = pad + rows * (rowH + 6f) + (sorted.Count > rows ? AltarTopR : 0f);
            var box = new Rect(Gui.W / 2f - w / 2f, ExploreRadius, w, h);
            HudGlass.Panel(box, TunnelCeil);

            // The timer text is shortened by removing its "em disputa" prefix, which the title
            // already says.
            string timer = TerritoryTimer(t) ?? "";
            Gui.TextFit(new Rect(box.x + FarCell, box.y + 6f, box.width - 32f, 22f),
                $"DISPUTA  •  {t.upperName}" + (timer.Length > 0 ? "  •  " + timer.Replace("em disputa  •  ", "") : ""),
                15, new Color(1f, 0.9f, 0.65f), TextAnchor.MiddleCenter, FontStyle.Bold);

            // The leader's points set the full bar width, and the value is at least 1 so a contest
            // where everyone has zero points does not divide by zero.
            int max = Mathf.Max(1, sorted[0].points);
            string mine = MyGuildName;
            float blink = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f);
            for (int i = 0; i < rows; i++)
            {
                var s = sorted[i];
                var col = s.ColorA;
                var row = new Rect(box.x + TunnelCeil, box.y + 32f + i * (rowH + 6f), box.width - 28f, rowH);
                // The row background is the guild color darkened to 22%. The player's own guild
                // gets a different alpha and a frame around the row.
                Gui.RoundRect(row, new Color(col.r * 0.22f, col.g * 0.22f, col.b * 0.22f, s.guildName == mine ? RiftClose : 0.6f), 10);
                // The pulsing glow marks the leader, but only once it has scored, so a tie at zero
                // shows no leader.
                if (i == 0 && s.points > 0) Gui.SoftGlow(row, new Color(col.r, col.g, col.b, AltarStepRise + 0.2f * blink), 8f);
                if (s.guildName == mine) Gui.RoundFrame(row, col, 1.6f, 10f);

                var badge = RemoteBadge(s.guildName, s.emblem, s.colA, s.colB, s.emblemVer);
                // In IMGUI, textures are drawn only during the Repaint event, and the badge is
                // skipped until RemoteBadge has a texture ready.
                if (badge.tex != null && Event.current.type == EventType.Repaint)
                    GUI.DrawTexture(new Rect(row.x + 6f, row.y + 4f, 28f, 28f), badge.tex);

                Gui.TextFit(new Rect(row.x + CorruptDonutOuter, row.y + 2f, TravHubR, AltarTopR),
                    (string.IsNullOrEmpty(s.guildTag) ? "" : $"[{s.guildTag}] ") + s.guildName,
                    14, Color.Lerp(col, Color.white, 0.35f), TextAnchor.MiddleLeft, FontStyle.Bold);
                string est = s.bannerUp ? $"estandarte de pé  •  {s.kills} abates"
                    : s.DownLeftNow > 0 ? $"estandarte caído  •  volta em {s.DownLeftNow} s"
                    : $"sem estandarte  •  {s.kills} abates";
                Gui.TextFit(new Rect(row.x + CorruptDonutOuter, row.y + AltarTopR, TravHubR, FarCell), est, PTile, new Color(1f, 1f, 1f, RollTime), TextAnchor.MiddleLeft, FontStyle.Normal);

                // barra de pontos relativa ao líder, suavizada entre os ticks do servidor
                string sk = t.id + "|" + s.guildName;
                terrShownPts.TryGetValue(sk, out float shown);
                // Using 1 - exp(-dt*4) moves the value toward the server score by the same amount
                // per second at any frame rate. For example, at 60 fps each frame closes about 6%
                // of the gap.
                shown = Mathf.Lerp(shown, s.points, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 4f));
                terrShownPts[sk] = shown;
                var bar = new Rect(row.x + CorruptNeed, row.y + 11f, row.width - SerpentR, TunnelCeil);
                Gui.RoundRect(bar, new Color(0.05f, 0.06f, 0.12f, 0.8f), 7);
                float fill = Mathf.Max(bar.height, bar.width * Mathf.Clamp01(shown / max));
                Gui.RoundRect(new Rect(bar.x, bar.y, fill, bar.height), col, 7);
                // A small highlight sits 10 units inside the end of the fill and pulses with the
                // same blink as the leader's glow.
                Gui.RoundRect(new Rect(bar.x + fill - 10f, bar.y + 2f, 8f, bar.height - 4f), new Color(1f, 1f, 1f, NarrIn + 0.35f * blink), 3);

                Gui.Text(new Rect(row.xMax - 84f, row.y, 76, row.height),
                    Mathf.RoundToInt(shown).ToString("N0"), PEmber, Color.white, TextAnchor.MiddleRight, FontStyle.Italic);
            }

            if (sorted.Count > rows)
                Gui.Text(new Rect(box.x, box.yMax - GalHoldZ1, box.width, FarCell),
                    $"+{sorted.Count - rows} guilda(s) na disputa", PTile, new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter, FontStyle.Normal);
        }

        /// <summary>Barra de vida acima de cada estandarte em disputa próximo (some com a distância).</summary>
        void DrawTerritoryBannerBars()
        {
            // Draws a health bar only for banners within 45 flat units of the player, and only
            // while their guild still has a score entry in that territory.
            var cam = Camera.main;
            if (cam == null || terrBanners.Count == 0) return;
            Vector3 me = player.transform.position;
            foreach (var b in terrBanners.Values)
            {
                float dist = Combat.Flat(b.pos - me).magnitude;
                if (dist > 45f) continue;
                var t = WorldTerritories.Get(b.terr);
                var sc = t?.scores.Find(x => x.guildName == b.guild);
                if (sc == null) continue;
                var p = cam.WorldToScreenPoint(b.pos + Vector3.up * 7.4f);
                // A point behind the camera gives a non-positive z after projection, and drawing
                // it would mirror the label onto the screen.
                if (p.z <= 0f) continue;
                // Screen y grows upward while GUI y grows downward, so y is flipped and both axes
                // are divided by Gui.Scale to reach GUI coordinates.
                float x = p.x / Gui.Scale, yy = (Screen.height - p.y) / Gui.Scale;
                // The opacity is full up to 35 units and fades to zero at 45. For example, at 40
                // units (45-40)/10 gives alpha 0.5.
                float a = Mathf.Clamp01((45f - dist) / 10f);
                var col = sc.ColorA;
                Gui.Text(new Rect(x - 120, yy - 30, CorruptNeed, GalHoldZ1), $"Estandarte de {sc.guildName}", 14,
                    new Color(Mathf.Lerp(col.r, 1f, 0.35f), Mathf.Lerp(col.g, 1f, 0.35f), Mathf.Lerp(col.b, 1f, 0.35f), a), TextAnchor.MiddleCenter, FontStyle.Italic);
                var bar = new Rect(x - ExploreRadius, yy - 8, 140, 10);
                Gui.RoundRect(new Rect(bar.x - 2, bar.y - 2, bar.width + 4, bar.height + 4), new Color(0, 0, 0, 0.6f * a), 5);
                Gui.Bar(bar, (float)sc.hp / sc.hpMax, new Color(col.r, col.g, col.b, a));
            }
        }

        /// <summary>Evento dos NPCs do território vindo do servidor: contratação confirmada
        /// ou caixotes entregues pelo armazém.</summary>
        void OnTerrNpcEvent(int kind, int id, string text)
        {
            var gold = new Color(1f, RiftClose, NarrIn);
            // Event kind 3 confirms a hire, and every other kind is treated as a crate delivery
            // whose count comes in the text.
            if (kind == 3)
            {
                // Contratação confirmada: o preço sai da bolsa agora.
                if (terrHirePrice > 0 && !WorldNet.IsGM)
                {
                    // The price saved by TerrHire is charged only now. It is clamped so gold never
                    // goes negative, GMs pay nothing, and the saved price is reset so a second
                    // confirmation charges nothing.
                    Save.gold = Mathf.Max(0, Save.gold - terrHirePrice);
                    WorldSave.Save();
                }
                terrHirePrice = 0;
                Sfx.Play(Snd.Coin, RollTime, 1f);
                Toast("IMPÉRIO", text, gold);
                return;
            }
            // Text that is not a number, or a count of zero or less, gives no loot, no sound and
            // no save.
            if (!int.TryParse(text, out int n) || n <= 0) return;
            string got = TerrCrateLoot(id, n);
            Sfx.Play(Snd.Loot, RollTime, 1f);
            Toast("Armazém do Império", $"{n}" + (n == 1 ? " caixote" : " caixotes") + ":  " + got, gold);
            WorldSave.Save();
        }

        /// <summary>Sorteia o conteúdo de n caixotes (conforme a paisagem do território),
        /// credita no inventário e devolve o resumo do que veio.</summary>
        string TerrCrateLoot(int id, int n)
        {
            var c = WorldTerritories.CorePos(id);
            byte b = WorldTerritories.ThemeAt(c.x, c.z);
            // The territory's core theme picks the third loot option. Themes 8 and 2 go to the
            // default case, themes 7 and 6 to case 3, and all other themes to case 2.
            int biomeList = (b == 8 || b == 2) ? 4 : (b == 7 || b == 6) ? 3 : 2;
            var sum = new Dictionary<int, int>();
            void Add(int blk, int q) { sum.TryGetValue(blk, out int cur); sum[blk] = cur + q; }

            // The generator has no seed, so each delivery rolls new contents.
            var r = new System.Random();
            for (int k = 0; k < n; k++)
            {
                // Each crate is a uniform three-way roll. For example, roll 0 gives the case 0
                // blocks, roll 1 the case 1 blocks, and roll 2 the theme's option.
                int roll = r.Next(3);
                switch (roll == 0 ? 0 : roll == 1 ? 1 : biomeList)
                {
                    // Materials go straight into Save.mats and do not appear in the returned
                    // summary, which lists only blocks.
                    case 0: Add(3, 12); Add(9, 4); if (r.NextDouble() < 0.4) Save.mats[r.NextDouble() < 0.5 ? 12 : PHay] += 2; break;
                    case 1: Add(PCrystal, 6); Add(PStar, 6); Save.mats[PObsidian]++; break;
                    case 2: Add(8, 10); break;
                    case 3: Add(4, 12); break;
                    default: Add(5, 10); Add(6, 3); break;
                }
            }
            var sb = new System.Text.StringBuilder();
            foreach (var kv in sum)
            {
                // Blocks are added up per id first, so the summary shows one "+amount name" for
                // each block even when several crates gave it.
                Save.blocks[kv.Key] += kv.Value;
                if (sb.Length > 0) sb.Append("  •  ");
                sb.Append('+').Append(kv.Value).Append(' ').Append(BlockDefs.Name(kv.Key));
            }
            return sb.ToString();
        }

        bool MyGuildOwns(int id)
        {
            var o = WorldTerritories.Owner(id);
            string mine = MyGuildName;
            // Names are compared ignoring case, and a player with no guild (empty name) never owns
            // a territory.
            return o != null && !string.IsNullOrEmpty(mine) && string.Equals(o.guildName, mine, StringComparison.OrdinalIgnoreCase);
        }

        void TerrHire(int id, int type, int days)
        {
            // Gold is only checked here. TerrHire saves the price and sends the request, and
            // OnTerrNpcEvent takes the gold when the server confirms.
            if (!WorldNet.Online || WorldNet.I == null) { Toast("Império", "os contratos ficam no servidor: jogue online", C(Gui.Red)); return; }
            if (!MyGuildOwns(id)) { Toast("Império", "só a guilda dona deste território contrata aqui", C(Gui.Red)); return; }
            int price = TerritoryNpcRules.Price(type, days);
            if (!WorldNet.IsGM && Save.gold < price)
            { Toast("Ygras insuficientes", TerritoryNpcRules.Names[type] + " por " + days + " dias custa " + price.ToString("N0"), C(Gui.Red)); return; }
            // Only one pending price is kept, so a second hire sent before the first confirmation
            // replaces it.
            terrHirePrice = price; // descontado quando o servidor confirmar a contratação
            WorldNet.I.SendSocial(136, w => { w.Write(id); w.Write((byte)type); w.Write((byte)days); });
            Sfx.Play(Snd.Click, 0.5f, NormDmg);
        }

        void TerrTakeCrates(int id)
        {
            // Offline, this method quietly does nothing. The crates arrive later as an
            // OnTerrNpcEvent delivery.
            if (!WorldNet.Online || WorldNet.I == null) return;
            if (!MyGuildOwns(id)) { Toast("Armazém do Império", "é da guilda dona deste território", C(Gui.Red)); return; }
            WorldNet.I.SendSocial(137, w => w.Write(id));
        }

        /// <summary>Derruba todos os assentamentos montados na tela.</summary>
        void ClearTerrNpcSites()
        {
            // Each site is dropped before the dictionary is cleared, which removes its entries
            // from the shared interactables and npcs lists.
            foreach (var s in terrSites.Values) DropTerrSite(s);
            terrSites.Clear();
        }

        void DropTerrSite(TerrNpcSite s)
        {
            // NPCs and prompts are removed from the world lists before their objects are
            // destroyed, so nothing is left pointing at a destroyed NPC.
            foreach (var a in s.actors)
            {
                if (a.inter != null) interactables.Remove(a.inter);
                if (a.npc != null) { npcs.Remove(a.npc); UnityEngine.Object.Destroy(a.npc.gameObject); }
            }
            s.actors.Clear();
            if (s.archIt != null) interactables.Remove(s.archIt);
            if (s.architect != null) { npcs.Remove(s.architect); UnityEngine.Object.Destroy(s.architect.gameObject); }
            s.archIt = null; s.architect = null;
            foreach (var it in s.its) interactables.Remove(it);
            s.its.Clear();
            // Destroying the root also removes all of its child objects, such as the board, desk,
            // store and stalls.
            if (s.root != null) UnityEngine.Object.Destroy(s.root);
        }

        // Assinatura do assentamento: muda quando muda o dono, a cor dele ou o número de
        // contratados de algum ofício — e aí o assentamento é montado de novo.
        static int TerrSiteSig(Territory t)
        {
            // The owner's name hash is mixed with its color, and then the count of each of the 8
            // trades is folded in. The result is also part of the NPC seed, so a rebuild after a
            // change can shuffle the layout.
            int h = t.owner != null ? t.owner.guildName.GetHashCode() ^ (t.owner.colA * 31) : 0;
            for (int k = 0; k < 8; k++) h = h * PCrystal + t.NpcCount(k);
            return h;
        }
        #endregion

        #region montagem por perto

        /// <summary>Monta ou derruba os assentamentos dos territórios dominados perto do jogador;
        /// confere a cada segundo ou quando marcado como sujo.</summary>
        void UpdateTerritoryNpcs(float dt)
        {
            // wantReal is false in dungeons, the sky, the home, during loading, or before
            // territory cores are ready, and then every existing site is dropped.
            bool wantReal = gen != null && gen.realm == 0 && !inDungeon && !inSky && !inHome
                && player != null && root != null && !loading && WorldTerritories.CoresReady;
            Vector3 rp = player != null ? player.transform.position : Vector3.zero;
            terrNpcCheckT -= dt;
            // The full scan runs once a second, or right away when terrNpcDirty is set, and resets
            // the timer either way.
            if (terrNpcDirty || terrNpcCheckT <= 0f)
            {
                terrNpcDirty = false;
                terrNpcCheckT = 1f;
                for (int t = 0; t < WorldTerritories.Count; t++)
                {
                    var ter = WorldTerritories.Get(t);
                    terrSites.TryGetValue(t, out var ex);
                    float d = Combat.Flat(ter.corePos - rp).magnitude;
                    // A site exists only for a dominated territory with an owner. An existing site
                    // and a new one are judged against different distance limits.
                    bool near = wantReal && ter.state == TerritoryState.Dominado && ter.owner != null
                        && d < (ex != null ? FallFxR : SideBuildR);
                    if (!near) { if (ex != null) { DropTerrSite(ex); terrSites.Remove(t); } continue; }
                    int sig = TerrSiteSig(ter);
                    // A site is kept when its signature still matches and its root still exists.
                    // If either changed, the site is dropped and rebuilt.
                    if (ex != null && ex.sig == sig && ex.root != null) continue;
                    if (ex != null) DropTerrSite(ex);
                    terrSites[t] = BuildTerrSite(t, ter, sig);
                }
            }
            foreach (var s in terrSites.Values)
            {
                // mudou o número de caixotes: refaz a pilha
                var shown = WorldTerritories.Get(s.terr);
                // Only up to 8 crates are drawn, so the pile is redrawn only when that capped
                // number changes.
                if (s.crateRoot != null && shown != null && s.crateShown != Mathf.Min(shown.crates, 8))
                    TerrShowCrates(s, shown.crates);
                // Actors are updated every frame, even between the once-a-second scans.
                foreach (var a in s.actors) TickTerrActor(s, a, dt);
            }
        }

        /// <summary>Ponto no chão real: x, altura do terreno, z.</summary>
        Vector3 TerrGround(float x, float z) => new Vector3(x, gen.Ground(x, z), z);

        /// <summary>Monta o assentamento do território dominado: quadro de contratos, prancheta
        /// e NPC do Arquiteto, armazém com os caixotes e os NPCs contratados de cada ofício.</summary>
        TerrNpcSite BuildTerrSite(int id, Territory t, int sig)
        {
            var s = new TerrNpcSite { terr = id, sig = sig, core = t.corePos };
            s.root = new GameObject("ImperioNPCs_" + id);
            s.root.transform.SetParent(root, false);
            Vector3 c = t.corePos;
            // Positions are placed by angle in radians and radius around the territory core, at
            // ground height.
            Vector3 Shore(float ang, float r) => TerrGround(c.x + Mathf.Cos(ang) * r, c.z + Mathf.Sin(ang) * r);
            // Stalls face away from the core. A point right on the core would have no direction,
            // so it keeps the identity rotation.
            Quaternion TerrStallFacing(Vector3 p) { Vector3 f = Combat.Flat(p - c); return f.sqrMagnitude > 0.01f ? Quaternion.LookRotation(f.normalized) : Quaternion.identity; }
            // home gives each territory its own base angle, so settlements are not all laid out
            // the same way.
            float home = id * 1.37f + 0.6f;
            Color a = t.owner.ColorA, b = t.owner.ColorB;
            float dir = TerrPlazaAngle(id);
            // Without the shrine positions, a spot around the core on the plaza angle is used,
            // which the board and the desk then face.
            Vector3 shrine = TerrShrineReady ? terrShrinePos[id] : Shore(dir, AltarTopR);
            s.board = TerrBoardSpot(id);
            var boardT = new GameObject("QuadroDeContratos").transform;
            boardT.SetParent(s.root.transform, false);
            boardT.position = s.board; boardT.rotation = FaceTo(s.board, shrine);
            TerrBoardModel(boardT, a, b);
            // buildId is copied to a local for the use callbacks, so each prompt opens the screens
            // for its own territory.
            int buildId = id;
            var iBoard = new Interactable { pos = s.board, radius = RippleSpeed, prompt = "Quadro de Contratos do Império: contratar NPCs", use = () => OpenTerrBoard(buildId, 0) };
            interactables.Add(iBoard); s.its.Add(iBoard);
            s.arch = TerrArchSpot(id);
            var deskT = new GameObject("PranchetaDoArquiteto").transform;
            deskT.SetParent(s.root.transform, false);
            // The desk is set 2.4 units to the side of the architect, along the line at right
            // angles to the direction toward the shrine.
            Vector3 baySide = Vector3.Cross(Vector3.up, Combat.Flat(shrine - s.arch).normalized);
            deskT.position = TerrGround(s.arch.x + baySide.x * 2.4f, s.arch.z + baySide.z * 2.4f);
            deskT.rotation = FaceTo(deskT.position, shrine);
            ImpDeskModel(deskT, a, b);
            // The look is seeded from the territory id, so the architect looks the same every time
            // the site is rebuilt.
            var look = CharacterLook.RandomAny(new System.Random(90210 + id));
            s.architect = MakeNpc(ArchitectName, ArchitectRole, s.arch, look, () => OpenArchitect(buildId));
            if (s.architect != null)
            {
                s.architect.transform.SetParent(s.root.transform, true);
                // The newest interactable is saved as the architect's, so DropTerrSite can remove
                // it later.
                s.archIt = interactables.Count > 0 ? interactables[interactables.Count - 1] : null;
                if (s.architect.model != null)
                {
                    var to = Combat.Flat(shrine - s.arch);
                    if (to.sqrMagnitude > 0.01f) s.architect.model.root.rotation = Quaternion.LookRotation(to.normalized);
                    // painel no peito com a insígnia, faixa na cabeça e alça da pasta na mão direita
                    var m = s.architect.model;
                    if (m.torso != null) { VoxelFactory.Cube(m.torso, new Vector3(0f, 0.1f, 0.21f), new Vector3(0.52f, 0.66f, 0.04f), Gui.Panel, false, false, true, "v"); VoxelFactory.Cube(m.torso, new Vector3(0f, GlBallR, 0.235f), new Vector3(0.12f, 0.12f, 0.02f), Gui.Accent, false, false, true, "v"); }
                    if (m.head != null) VoxelFactory.Cube(m.head, new Vector3(0f, GlBallR, 0f), new Vector3(0.66f, 0.14f, 0.66f), a, false, false, true, "v");
                    if (m.handR != null) VoxelFactory.Cube(m.handR, new Vector3(0f, 0.12f, 0.08f), new Vector3(0.08f, 0.5f, 0.08f), Gui.Panel, false, false, true, "v");
                }
            }

            // ---- armazém e barraca de materiais em ângulos afastados ----
            float angLight = TerrAvoid(home + 2.1f, dir), angDress = TerrAvoid(home + 4.2f, dir);
            // If the two angles are less than 30 degrees apart, the materials stall is pushed 0.8
            // rad further, checked again against the plaza angle.
            if (Mathf.Abs(Mathf.DeltaAngle(angLight * Mathf.Rad2Deg, angDress * Mathf.Rad2Deg)) < 30f)
                angDress = TerrAvoid(angDress + 0.8f, dir);
            s.store = Shore(angLight, 13f);
            var sTr = new GameObject("ArmazemDoImperio").transform;
            sTr.SetParent(s.root.transform, false);
            sTr.position = s.store; sTr.rotation = TerrStallFacing(s.store);
            s.crateRoot = TerrStoreModel(sTr, a, b);
            // The store model returns the root for the crates, and the pile is filled right away
            // from the territory's current crate count.
            TerrShowCrates(s, t.crates);
            var iStore = new Interactable { pos = s.store, radius = 3f, prompt = "Armazém do Império", use = () => OpenTerrCrates(buildId) };
            interactables.Add(iStore); s.its.Add(iStore);

            // pontos de passagem do assentamento
            for (int nd = 0; nd < 3; nd++)
                s.nodes.Add(Shore(home + 0.9f + nd * 2.1f, 30f + nd * 6f));

            // ---- NPCs contratados: até o máximo de cada ofício ----
            var rng = new System.Random(id * 977 + sig);
            int made = 0;
            for (int ty = 0; ty < 8; ty++)
            {
                // Each trade shows no more NPCs than its maximum, even when more are hired.
                int n = Mathf.Min(t.NpcCount(ty), TerritoryNpcRules.Max[ty]);
                for (int k = 0; k < n; k++)
                {
                    Vector3 at;
                    if (ty == 0)
                    {
                        // Trade 0 stands evenly around a circle of radius 17. For example, four
                        // NPCs are spaced pi/2 apart, starting at home.
                        at = Shore(home + k * (Mathf.PI * 2f / Mathf.Max(1, n)), 17f); // em roda, espaçados por igual
                    }
                    else if (ty == 2)                                // junto à barraca de materiais
                    {
                        s.stall = Shore(angDress, TunnelCeil);
                        var stTr = new GameObject("BarracaDeMateriais").transform;
                        stTr.SetParent(s.root.transform, false);
                        stTr.position = s.stall; stTr.rotation = TerrStallFacing(s.stall);
                        TerrStallModel(stTr, a, b);
                        // Trade 2 stands 1.2 units outside the stall, on the side facing away from
                        // the core, and is put back on the ground.
                        at = s.stall + (c - s.stall).normalized * -1.2f;
                        at = TerrGround(at.x, at.z);
                    }
                    else if (ty == 1) at = s.store;                  // no armazém
                    else if (ty >= 4)                                // estação do ofício
                        at = TerrCityStation(s, ty, home, TerrStallFacing);
                    else
                        at = Shore(home + 3f + k * 0.8f, 22f);
                    // Each actor is kept in s.actors, where UpdateTerritoryNpcs updates it each
                    // frame and DropTerrSite removes it.
                    s.actors.Add(SpawnTerrNpc(s, ty, k, at, rng, a, b));
                    made++;
                }
            }
            return s;
        }
        #endregion
    }
}
