/*
 * Arena PvP debug entries, the arena portal decoration and the Celestial Tower Ascension system
 * live here as one part of WorldMode. Ascension XP enters through GainAscXp, which turns it into
 * levels and celestial points in Save. OpenAscStats spends those points into Save.ascSpent, and
 * ApplyAscension reads that array to scale the player's stats. OpenElderDialog is the hub that
 * leads to the stat screen, to AscendWeapon and to switching the active Ascension. FixAscSave must
 * run before any code indexes ascSpent, and each menu is shown by assigning a new Dialog to the
 * dialog field.
 */
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Fills the given debug tab with Arena PvP shortcuts: solo map entries, bot matches,
        /// leaving, phase skips and server-side rating edits through ArenaGmSetRating.
        /// </summary>
        private void BuildArenaPvpDebug(int tab)
        {
            DA(tab, "Arena PvP", "Arena PvP: abrir o menu", "filas, ranking, histórico e temporada", "swords", OpenArenaPvpMenu);
            for (int m = 0; m < 3; m++)
            {
                // The loop variable is copied so each lambda keeps its own map index; capturing m
                // directly would make every entry see the final value 3.
                int mi = m;
                // Solo entries pass the map index with a fixed 1 and false, while the bot entries
                // below pass a random map from rng.Next(3) (0 to 2), the mode index and true.
                DA(tab, "Arena PvP", "Arena PvP: entrar sozinho no mapa " + (m + 1), ArenaPvp.MapNames[m] + "  •  tamanho 2x2, sem rodadas", "portal", () => ArenaStartPractice(mi, 1, false));
            }
            for (int mode = 0; mode < 3; mode++)
            {
                int mi = mode;
                DA(tab, "Arena PvP", "Arena PvP: simular partida contra bots " + ArenaPvp.ModeNames[mode], "mapa sorteado  •  melhor de 3, sem rating", "robot", () => ArenaStartPractice(rng.Next(3), mi, true));
            }
            // Does nothing outside the arena; inside, it calls LeaveArenaPvp(true), which the
            // label describes as a forfeit in a real match.
            DA(tab, "Arena PvP", "Arena PvP: sair da arena", "volta ao mundo (numa partida de verdade conta como desistência)", "unstuck", () => { if (inArenaPvp) LeaveArenaPvp(true); });
            // Only acts in practice during phase 1, setting phaseLeft to 0.05 so the preparation
            // phase ends almost at once.
            DA(tab, "Arena PvP", "Arena PvP: pular o preparo", "só no treino contra bots", "star", () => { if (inArenaPvp && arenaPractice && arenaCore != null && arenaCore.phase == 1) arenaCore.phaseLeft = 0.05f; });
            // Only acts in practice during phase 2; Mathf.Min caps the remaining time at 30
            // seconds and never lengthens it.
            DA(tab, "Arena PvP", "Arena PvP: fechar o anel agora", "só no treino contra bots", "flame", () => { if (inArenaPvp && arenaPractice && arenaCore != null && arenaCore.phase == 2) arenaCore.phaseLeft = Mathf.Min(arenaCore.phaseLeft, 30f); });
            for (int mode = 0; mode < 3; mode++)
            {
                int mi = mode;
                // The new value is computed from the locally cached arenaRating, so repeated
                // clicks step from the last value sent; the −100 entry is floored at 0 before
                // ArenaGmSetRating clamps it again.
                DA(tab, "Arena PvP", "Ajustar rating " + ArenaPvp.ModeNames[mode] + " +100", "no servidor (GM)", "plus", () => ArenaGmSetRating(mi, arenaRating[mi] + 100), true);
                DA(tab, "Arena PvP", "Ajustar rating " + ArenaPvp.ModeNames[mode] + " −100", "no servidor (GM)", "plus", () => ArenaGmSetRating(mi, Mathf.Max(0, arenaRating[mi] - 100)), true);
            }
            // Sends one rating message for each of the three modes, each set to 1900.
            DA(tab, "Arena PvP", "Rating de Mestre nos 3 formatos", "1900 (Lenda se estiver no top 100)", "crown", () => { for (int mode = 0; mode < 3; mode++) ArenaGmSetRating(mode, 1900); }, true);
            DA(tab, "Arena PvP", "Zerar a minha Arena PvP", "rating 1000, sem vitórias e sem histórico", "unstuck", () => {
                if (!WorldNet.Online || WorldNet.I == null) { Toast("Sem servidor", "o rating fica no servidor", ArenaGold); return; }
                // Social message 90 with sub-byte 1 asks for a reset, while ArenaGmSetRating uses
                // sub-byte 0 for setting a rating; clearing arenaHistGot marks the local history
                // as not fetched.
                WorldNet.I.SendSocial(90, w => { w.Write((byte)1); });
                arenaHistGot = false;
            });
        }

        /// <summary>
        /// Needs an online WorldNet instance, otherwise it only shows a toast. Mode and value are
        /// clamped before sending, so mode 5 with value 6000 goes out as mode 2 with rating 5000.
        /// The payload is sub-byte 0, a mode byte and an int rating. The local cache is then
        /// updated at once, and all three top-list flags are cleared so the rankings are reloaded.
        /// </summary>
        private void ArenaGmSetRating(int mode, int value)
        {
            if (!WorldNet.Online || WorldNet.I == null) { Toast("Sem servidor", "o rating fica no servidor", ArenaGold); return; }
            int m = Mathf.Clamp(mode, 0, 2);
            int v = Mathf.Clamp(value, 0, 5000);
            WorldNet.I.SendSocial(90, w => { w.Write((byte)0); w.Write((byte)m); w.Write(v); });
            arenaRating[m] = v;
            for (int i = 0; i < 3; i++) arenaTopGot[i] = false;
            Toast("Rating " + ArenaPvp.ModeNames[m], v + "  •  " + ArenaPvp.TierNames[ArenaPvp.TierOf(v, 0)], ArenaGold);
        }

        /// <summary>Dois estandartes gigantes e duas espadas cruzadas no topo: o portal da Arena PvP agora avisa onde pisar.</summary>
        private void BuildArenaPvpPortalDeco(Vector3 pp)
        {
            // Nothing is built when there is no sky root to parent the decoration to.
            if (skyRoot == null) return;
            Transform deco = VoxelFactory.Pivot(skyRoot, pp, "ArenaPvpPortalDeco");
            Color wood = VoxelFactory.Hex("d9d2c2"), gold = VoxelFactory.Hex("e8c46a");
            // side −1 places the blue post at x −3.4 and side +1 places the red one at +3.4. Each
            // post is a wooden base, a dark pole and a gold cap.
            foreach (float side in new[] { -1f, 1f })
            {
                Color team = side < 0 ? ArenaBlue : ArenaRed;
                VoxelFactory.Cube(deco, new Vector3(side * 3.4f, 0.4f, 0f), new Vector3(0.9f, 0.8f, 0.9f), wood, false, false, true, "v");
                VoxelFactory.Cube(deco, new Vector3(side * 3.4f, 2.8f, 0f), new Vector3(0.22f, 4.2f, 0.22f), VoxelFactory.Hex("5a3a24"), false, false, true, "v");
                VoxelFactory.Cube(deco, new Vector3(side * 3.4f, 5.0f, 0f), new Vector3(0.36f, 0.3f, 0.36f), gold, true, false, true, "v");
                // The banner pivot sits 0.12 outward from the pole, and the cloth is offset by
                // side·0.55, so each banner hangs away from the portal's centre; FlagWave is
                // attached to this pivot.
                Transform banner = VoxelFactory.Pivot(deco, new Vector3(side * 3.4f + side * 0.12f, 4.6f, 0f), "Estandarte");
                VoxelFactory.Cube(banner, new Vector3(side * 0.55f, -0.9f, 0f), new Vector3(1.0f, 1.8f, 0.06f), team * 0.85f, false, false, true, "v");
                VoxelFactory.Cube(banner, new Vector3(side * 0.55f, -0.9f, 0.04f), new Vector3(0.42f, 0.42f, 0.03f), Color.white, true, false, true, "v");
                banner.gameObject.AddComponent<FlagWave>();
            }
            Transform swords = VoxelFactory.Pivot(deco, new Vector3(0f, 7.2f, 0f), "EspadasCruzadas");
            // Two sword pivots rotated +40° and −40° about Z form the cross. Each blade sits above
            // its pivot, with the crossguard and grip below it.
            foreach (float ang in new[] { 40f, -40f })
            {
                Transform sw = VoxelFactory.Pivot(swords, Vector3.zero, "Espada");
                sw.localRotation = Quaternion.Euler(0f, 0f, ang);
                VoxelFactory.Cube(sw, new Vector3(0f, 0.55f, 0f), new Vector3(0.16f, 1.8f, 0.06f), VoxelFactory.Hex("e8f4ff"), true, false, false, "v");
                VoxelFactory.Cube(sw, new Vector3(0f, -0.42f, 0f), new Vector3(0.6f, 0.12f, 0.12f), gold, true, false, false, "v");
                VoxelFactory.Cube(sw, new Vector3(0f, -0.72f, 0f), new Vector3(0.1f, 0.5f, 0.1f), VoxelFactory.Hex("6a4128"), false, false, false, "v");
            }
            // The crossed swords turn about the vertical axis at a speed value of 50 on Y.
            swords.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 50f, 0f);
            // A warm point light at height 6.5 with range 7 and no shadows lights the swords.
            Light glow = new GameObject("ArenaPvpGlow").AddComponent<Light>();
            glow.transform.SetParent(deco, false);
            glow.transform.localPosition = new Vector3(0f, 6.5f, 0f);
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.75f, 0.45f);
            glow.range = 7f;
            glow.intensity = 1.1f;
            glow.shadows = LightShadows.None;
        }


        #region Torre Celestial + Ascensão

        /// <summary>
        /// Reserves ground around the tower (radius 30) and the castle (radius 52) using only their
        /// X and Z coordinates.
        /// </summary>
        private void ReserveTowerCastle()
        {
            Reserve(TowerPos.x, TowerPos.z, 30f);
            Reserve(CastlePos.x, CastlePos.z, 52f);
        }

        // ----- dados da Ascensão -----
        private int AscNeed => Mathf.RoundToInt(WorldSave.XpToNext(50) * (1.2f + Save.ascLevel * 0.15f));

        /// <summary>
        /// Guarantees ascSpent has at least six slots, one per celestial stat. A missing or short
        /// array is replaced by a six-entry array that keeps the old values, and an array longer
        /// than six is left unchanged.
        /// </summary>
        private void FixAscSave()
        {
            if (Save.ascSpent == null || Save.ascSpent.Length < 6)
            {
                int[] old = new int[6];
                if (Save.ascSpent != null) for (int i = 0; i < Save.ascSpent.Length && i < 6; i++) old[i] = Save.ascSpent[i];
                Save.ascSpent = old;
            }
        }

        /// <summary>Rende XP de ascensão.</summary>
        private void GainAscXp(int amount)
        {
            // Ignored at the Ascension cap or for amounts of zero or less. The loop re-reads
            // AscNeed after each level-up, and AscNeed grows with ascLevel as XpToNext(50)·(1.2 +
            // 0.15·level): level 0 needs 1.2× and level 4 needs 1.8×. One large grant can
            // therefore cross several levels, each paying its own cost and giving one point.
            if (Save.ascLevel >= AscMax || amount <= 0) return;
            Save.ascXp += amount;
            bool up = false;
            while (Save.ascLevel < AscMax && Save.ascXp >= AscNeed)
            {
                Save.ascXp -= AscNeed;
                Save.ascLevel++;
                Save.ascPoints++;
                up = true;
            }
            // At the cap any leftover XP is dropped, so the counter stays at zero.
            if (Save.ascLevel >= AscMax) Save.ascXp = 0;
            // Effects and the save only happen when a level was gained and a player exists.
            if (up && player != null)
            {
                Vector3 at = player.transform.position;
                Toast("Ascensão " + Save.ascLevel, "+1 ponto celestial  (Ancião, Torre Celestial)", AscCol);
                Fx.Pillar(at, AscCol, 16f, 1.6f, 1f);
                Fx.Ring(at, 0.4f, AscCol, 48, 10f, 0.2f, 0.25f, 0.7f);
                Sfx.Play(Snd.Victory, 0.8f, 1.1f, 0f);
                WorldSave.Save();
            }
        }

        /// <summary>Aplica os % da Ascensão no jogador.</summary>
        private void ApplyAscension()
        {
            Weapon.AscensionOpen = w => false;              // a área de ascensão é pelo Ancião, não pela aba
            // With no player the method returns before touching the save or any stats.
            if (player == null) return;
            FixAscSave();
            int[] s = Save.ascSpent;
            // Bonuses are multiplied or added onto the player's current values, so calling this
            // twice without resetting the stats would stack them. Ten points give damage ×1.2, max
            // HP ×1.3, +0.10 crit chance, +0.2 attack speed, cooldown ×0.85 (never below 0.35) and
            // damage taken ×0.85.
            player.damageMult *= 1f + 0.02f * s[0];
            player.maxHp *= 1f + 0.03f * s[1];
            player.critChance += 0.01f * s[2];
            player.atkSpeed += 0.02f * s[3];
            player.cooldownMult = Mathf.Max(0.35f, player.cooldownMult * (1f - 0.015f * s[4]));
            player.damageTakenMult *= 1f - 0.015f * s[5];
        }

        /// <summary>
        /// Builds the Elder's main menu from the weapon in hand. That index is clamped to 0..41,
        /// and the stat option appears only at character level 50 or above.
        /// </summary>
        private void OpenElderDialog()
        {
            FixAscSave();
            Dialog d = new Dialog { title = "Ancião Elarion  -  Torre Celestial", color = AscCol };
            int wep = Mathf.Clamp(Save.weapon, 0, 41);
            bool allowed = Save.level >= 50;
            // AscBit marks a class as already ascended, while IsAscended only means the weapon has
            // reached AscMax and may ascend.
            bool asc = Save.AscBit(wep);
            if (!allowed)
                d.text = "Bem-vindo à Torre Celestial, jovem. Este livro guarda o caminho da Ascensão: quando sua alma alcançar o nível " + 50 + ", toda experiência passará a fortalecê-la além dos limites mortais. Volte quando chegar lá.";
            else
                d.text = "Ascensão " + Save.ascLevel + " / " + AscMax +
                         (Save.ascLevel >= AscMax ? "   •   no auge" : "   •   XP " + Save.ascXp + " / " + AscNeed) +
                         "\nPontos celestiais livres: " + Save.ascPoints +
                         "\nArma em mãos: " + WeaponRegistry.Names[wep] +
                         (asc ? "  •  " + AscensionTree.AscClassName(wep).ToUpperInvariant() + " (nível " + AscensionTree.ShownLevel(Save, wep) + " / 60)"
                              : (Save.IsAscended(wep) ? "  •  pronta para ascender!" : "  •  nível " + Save.WeaponLevel(wep) + " / " + AscMax));

            if (allowed) d.Add("Fortalecer a alma (pontos celestiais)", OpenAscStats);
            // The ascend option is listed even before the weapon qualifies; AscendWeapon then
            // rejects it with a toast and reopens this menu.
            if (!asc) d.Add("Ascender: " + WeaponRegistry.Names[wep] + " → " + AscensionTree.AscClassName(wep) + (Save.IsAscended(wep) ? "" : "  (precisa do nível " + AscMax + ")"), () => AscendWeapon(wep));
            // Se ascendeu mais de uma classe, pode ascender a outra sem trocar a arma em mãos
            foreach (int other in WeaponRegistry.ClassicAll)
                if (other != wep && Save.IsAscended(other) && !Save.AscBit(other))
                { int w = other; d.Add("Ascender: " + WeaponRegistry.Names[w] + " → " + AscensionTree.AscClassName(w), () => AscendWeapon(w)); }
            // Só uma Ascensão fica ativa: dá para trocar a qualquer hora.
            AscensionTree.Migrate(Save);
            // Migrate runs first so Active reflects the current save; every ascended class other
            // than the active one gets a switch entry.
            foreach (int w in WeaponRegistry.ClassicAll)
                if (AscensionTree.Ascended(Save, w) && w != AscensionTree.Active(Save))
                { int ww = w; d.Add("Ativar a Ascensão: " + AscensionTree.AscClassName(ww), () => { Close(); ActivateAscension(ww); }); }
            // Active returns a negative value when no Ascension is active, so the guide entry is
            // hidden then.
            if (AscensionTree.Active(Save) >= 0)
                d.Add("Rever o guia da Ascensão ativa", () => ShowAscGuide(AscensionTree.Active(Save)));
            d.Add("O que é a Ascensão?", () =>
            {
                Dialog e = new Dialog { title = "Ascensão", color = AscCol };
                e.text = "• Quando uma classe chega ao nível " + AscMax + ", venha até mim para ASCENDÊ-LA: ela vira a classe ascendida (o Espadão vira Berserker...).\n"
                       + "• A classe ascendida ganha mais 30 níveis (31 a 60), com 1 ponto de ascensão por nível, para a aba ASCENSÃO da árvore (K).\n"
                       + "• No centro da constelação fica a SUPREMA ASCENDIDA: uma segunda ultimate da classe (tecla X), com recarga por tempo.\n"
                       + "• Depois do nível " + 50 + " do personagem, o XP vira XP de Ascensão (até " + AscMax + ").\n"
                       + "• Cada nível de Ascensão dá 1 ponto celestial: dano, vida, crítico, velocidade de ataque, recarga e defesa (até 10 em cada).\n"
                       + "• Na aba ASCENSÃO você vê todas as classes, mas só distribui pontos nas que já ascenderam.\n"
                       + "• Só UMA Ascensão fica ATIVA (a sua classe principal): as passivas e a Suprema dela valem com qualquer arma, e só ela sobe de nível (com a XP de qualquer arma). As Supremas dividem a recarga.";
                // Going back rebuilds the Elder menu so its figures are current.
                e.Add("Voltar", OpenElderDialog);
                dialog = e;
            });
            d.Add("Até logo", Close);
            dialog = d;
        }

        #endregion

        /// <summary>Libera a Montaria Voadora (a partir do nível 50).</summary>
        private void LearnSwordArt()
        {
            // Below level 50 only a toast is shown. Otherwise the flag is set, earned gear is
            // rechecked, the game is saved and any open dialog is closed.
            if (Save.level < 50) { Toast("Ainda não", "a Montaria Voadora libera no nível " + 50, C(FG)); return; }
            Save.swordArt = true;
            EpicGear.CheckEarned();
            WorldSave.Save();
            dialog = null;
            if (player != null)
            {
                Vector3 at = player.transform.position;
                Fx.Pillar(at, C("8fe0ff"), 24f, 2.0f, 1.3f);
                Fx.Ring(at, 0.4f, C("3ab8ff"), 60, 12f, 0.25f, 0.3f, 0.9f);
            }
            // The sounds and banner play even when there is no player; only the pillar and ring
            // need its position.
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0f);
            Sfx.Play(Snd.Victory, 0.8f, 1.0f, 0f);
            Fx.Banner("MONTARIA VOADORA", "aperte - para voar com as asas (dá para lutar no ar)  •  Shift + - : Espada Voadora", C("ffb070"), 3.6f);
        }

        /// <summary>
        /// Lists the six celestial stats, each capped at 10 points. After any change the menu
        /// reopens itself so the labels show the new totals.
        /// </summary>
        private void OpenAscStats()
        {
            FixAscSave();
            Dialog d = new Dialog { title = "Pontos celestiais: " + Save.ascPoints, color = AscCol };
            d.text = "Cada ponto é permanente e vale para todas as armas.";
            for (int i = 0; i < 6; i++)
            {
                // The index is copied per iteration so each button raises its own stat and not the
                // loop's final value.
                int idx = i;
                d.Add(AscStatNames[i] + "  " + Save.ascSpent[i] + "/10   (" + AscStatDesc[i] + ")", () =>
                {
                    // Each click needs a free point and a stat below 10, checked in that order. It
                    // moves one point into the stat, then ApplyStats(fill: false) recomputes the
                    // player before the save.
                    if (Save.ascPoints <= 0) { Toast("Sem pontos celestiais", "suba de Ascensão depois do nível máximo", C(FG)); return; }
                    if (Save.ascSpent[idx] >= 10) { Toast("No máximo", AscStatNames[idx] + " já está em 10", C(FG)); return; }
                    Save.ascSpent[idx]++;
                    Save.ascPoints--;
                    ApplyStats(fill: false);
                    if (player != null) using (NetSync.Scope _ = NetSync.Local()) Fx.Burst(player.transform.position + Vector3.up, AscCol, 14, 4f, 0.12f, 0.6f);
                    Sfx.Play(Snd.Coin, 0.6f, 1.3f, 0f);
                    WorldSave.Save();
                    OpenAscStats();
                });
            }
            d.Add("Redistribuir os pontos (grátis)", () =>
            {
                // Refunds every spent point back into ascPoints at no cost and zeroes all six
                // stats.
                for (int i = 0; i < 6; i++) { Save.ascPoints += Save.ascSpent[i]; Save.ascSpent[i] = 0; }
                ApplyStats(fill: false);
                WorldSave.Save();
                OpenAscStats();
            });
            d.Add("Voltar", OpenElderDialog);
            dialog = d;
        }

        /// <summary>Troca a classe da arma pela Ascensão (ex.: Espadão -> Berserker). Cada classe ascendida tem 30 níveis na aba ASCENSÃO (1 ponto por nível).</summary>
        private void AscendWeapon(int w)
        {
            // Requires the weapon to have reached AscMax; otherwise it toasts and returns to the
            // Elder menu.
            if (!Save.IsAscended(w)) { Toast("Ainda não", WeaponRegistry.Names[w] + " precisa chegar ao nível " + AscMax + " (Ascensão)", C(FG)); OpenElderDialog(); return; }
            // Marks the class as ascended before the stats are recomputed and saved.
            Save.SetAscBit(w);
            ApplyStats(fill: false);
            WorldSave.Save();
            dialog = null;
            if (player != null)
            {
                Vector3 at = player.transform.position;
                Fx.Pillar(at, AscCol, 22f, 2.2f, 1.4f);
                Fx.Ring(at, 0.4f, AscCol, 60, 12f, 0.25f, 0.3f, 0.9f);
                if (towerBook != null) Fx.Pillar(towerBook.position, C("8fbbff"), 30f, 1.2f, 1.2f);
            }
            Sfx.Play(Snd.UltCharge, 0.8f, 1.2f, 0f);
            Sfx.Play(Snd.Victory, 0.8f, 1.0f, 0f);
            Fx.Banner("VOCÊ SE TORNOU " + AscensionTree.AscClassName(w).ToUpperInvariant() + "!", WeaponRegistry.Names[w] + " " + WeaponRegistry.Ascended.ToLowerInvariant() + "  •  mais 30 níveis (1 ponto por nível) na aba ASCENSÃO (K)", AscCol, 4f);
            AddChat("Ascensão", WeaponRegistry.Names[w] + " ascendeu: agora você é " + AscensionTree.AscClassName(w) + "! Cada nível do 31 ao 60 dá 1 ponto na aba ASCENSÃO (K).", AscCol);
            treeTab = 1;                    // já abre na aba ASCENSÃO, na classe que acabou de ascender
            ascTabWeapon = w;

            AscensionTree.Migrate(Save);                    // a primeira Ascensão que chega ganha o guia e já vira a principal
            int active = AscensionTree.Active(Save);
            // With no active Ascension, or when this class is already active but its guide has not
            // been shown, the class is activated directly and the method stops.
            if (active < 0 || (active == w && !Save.ascGuide)) { ActivateAscension(w); return; }
            // Já tem outra Ascensão ativa: esta fica guardada, e o Ancião pergunta antes de trocar.
            if (active != w)
            {
                // When this class is already active and its guide was seen, nothing more happens.
                // Otherwise a dialog lets the player switch to the new class or keep the current
                // one.
                Dialog dlg = new Dialog { title = "Ascensão", color = AscCol };
                dlg.text = "Você agora tem duas classes ascendidas, mas só <b>uma</b> pode ficar ativa (a sua classe principal).\n\n" +
                           "Ativa agora: <b>" + AscensionTree.AscClassName(active) + "</b>.\n" +
                           "Quer ativar <b>" + AscensionTree.AscClassName(w) + "</b>? Dá para trocar quando quiser na aba ASCENSÃO (K).";
                int nw = w;
                dlg.Add("Ativar " + AscensionTree.AscClassName(w), () => { Close(); ActivateAscension(nw); }).F();
                dlg.Add("Manter " + AscensionTree.AscClassName(active), Close);
                dialog = dlg;
            }
        }
    }
}
