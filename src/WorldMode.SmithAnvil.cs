/*
 * Runs the smith's anvil station: the idle hammer taps, the camera framing at a crafting bench,
 * swapping the carried weapon for a sledge prop, the three-blow opening, and the IMGUI panel where
 * recipes are picked and forged. The coroutines and the panel share state. stationAnim marks a
 * scripted animation: it halts the idle taps and makes the panel's buttons ignore clicks. The
 * coroutines keep going only while craftStation is 0 and stop at their next check otherwise.
 * AnvilIntro must finish before showSmith is set, and showSmith is what lets UpdateCraftCam slide
 * the camera aside for the panel.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Idle tap: rest pose, wait NarrIn, a quick downward tap with small sparks and a soft
        /// anvil ring, then back to rest. idleTapping stays true for the whole run.
        /// </summary>
        IEnumerator IdleTap()
        {
            idleTapping = true;
            // smith idle: arm raised, fingering his tools at the bench
            if (player != null && !stationAnim) player.Pose(new Vector3(-115f, 10f, 0f), new Vector3(-45f, 0f, 0f), new Vector3(-4f, 0f, 0f), 9f);
            yield return new WaitForSeconds(NarrIn);
            // Checked again after every wait, because a strike animation or leaving the station
            // may have started in between. The tap would otherwise fight StrikeAnvil's poses.
            if (player != null && !stationAnim && craftStation == 0)
            {
                player.Pose(new Vector3(-58f, 0f, 0f), new Vector3(-45f, 0f, 0f), new Vector3(14f, 0f, 0f), 40f);
                yield return new WaitForSeconds(0.08f);
                if (!stationAnim && craftStation == 0)
                {
                    // Five faint sparks at a quarter of a strike's volume, with the pitch jittered
                    // by ±0.05 so repeated taps don't sound identical.
                    Fx.Sparks(AnvilTop, Vector3.up, VoxelFactory.Hex("ffb060"), 5, 4.5f, 1f, 0.25f);
                    Sfx.Play(Snd.Anvil, 0.22f, 1.1f + UnityEngine.Random.Range(-0.05f, 0.05f), 0.06f);
                }
                yield return new WaitForSeconds(0.25f);
                if (player != null && !stationAnim && craftStation == 0)
                    player.Pose(new Vector3(-50f, 10f, 0f), new Vector3(-35f, 0f, 0f), new Vector3(8f, 0f, 0f), 10f);
            }
            // Cleared on every path, including when the checks above skipped the tap.
            idleTapping = false;
        }

        /// <summary>
        /// At a crafting station the camera swings behind the hero toward the bench, and while a
        /// station panel is open it slides sideways by the part of the view the panel covers.
        /// </summary>
        void UpdateCraftCam(CameraRig rig, float dt)
        {
            if (player == null) return;
            // Flattened direction from the hero to the bench. When the two nearly coincide
            // (squared length under 0.001), the hero's facing stands in so Normalize never gets a
            // zero vector.
            Vector3 toS = Combat.Flat(stationPos - player.transform.position);
            if (toS.sqrMagnitude < 0.001f) toS = player.facing;
            toS.Normalize();
            // camera goes behind him, angled 32° off the line to the station
            float wantYaw = Mathf.Atan2(-toS.x, -toS.z) * Mathf.Rad2Deg + 32f;
            // Frame-rate independent easing: k = 1 - e^(-6·dt). At 60 fps k ≈ 0.095 per frame, and
            // about 63% of the gap closes in 1/6 s whatever the frame rate.
            float k = 1f - Mathf.Exp(-dt * 6f);
            rig.followYaw = Mathf.LerpAngle(rig.followYaw, wantYaw, k);
            rig.followPitch = Mathf.Lerp(rig.followPitch, 17f, k);
            rig.followDist = Mathf.Lerp(rig.followDist, 5.4f, k);
            rig.followHeight = Mathf.Lerp(rig.followHeight, 1.25f, k);
            rig.fovBoost = 0f;
            // How far to push the camera sideways so the hero stays clear of the panel.
            float shift = 0f;
            bool atStation = showSmith || showRunecraft;
            if (atStation)
            {
                Camera cam = Camera.main;
                float vfov = cam != null ? cam.fieldOfView : 60f;
                float aspect = cam != null ? cam.aspect : 16f / 9f;
                // Half the visible width at the follow distance: dist · tan(vfov/2) · aspect. With
                // dist 5.4, a 60° view and 16:9, that is 5.4 · 0.577 · 1.778 ≈ 5.54 units.
                float halfW = rig.followDist * Mathf.Tan(vfov * 0.5f * Mathf.Deg2Rad) * aspect;
                // the panel spans 1240px of the screen; the offset follows its share of Gui.W
                float panelW = (Mathf.Clamp01(1240f / Mathf.Max(1f, Gui.W)) + 1f) * 0.5f - 0.5f; panelW = (panelW * 2f) * halfW;
                shift = -panelW;
            }
            // With no panel open the target is 0, so the same easing slides the camera back to
            // centre.
            rig.followSide = Mathf.Lerp(rig.followSide, shift, k);
        }

        /// <summary>
        /// Holds the smith's sledge in his hands, like the hammer he uses at the anvil:
        /// the weapon he carries is hidden while the prop is out.
        /// </summary>
        void HoldHammer(bool on, bool hammer = true)
        {
            // Any missing link in the player→model→socket chain means there is nowhere to put the
            // prop, so nothing changes.
            if (player == null || player.model == null || player.model.weaponSocket == null) return;
            Transform sock = player.model.weaponSocket;
            // remove the prop, whatever it is - the weapon OR a stale sledge. The old version only
            // cleared the sledge, so the weapon stayed on his back while the sledge piled on.
            for (int i = sock.childCount - 1; i >= 0; i--)
            {
                // The loop runs from the last child down because destroying and re-parenting
                // children shifts the indices of those after them. Detaching before Destroy
                // matters because Destroy is deferred to the end of the frame: without it, the
                // Find below and the child count would still see the old sledge.
                Transform c = sock.GetChild(i);
                if (c.name == "SmithHammer") { if (!on) { c.SetParent(null, false); Destroy(c.gameObject); } }
                else c.gameObject.SetActive(!on);
            }
            // The off-hand socket has no sledge to skip, so every child there is simply shown or
            // hidden.
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(!on);

            // weapon fx would keep playing while the weapon is hidden
            foreach (var fx in sock.GetComponents<WeaponFx>()) fx.enabled = !on;
            // Only WeaponFx components sitting on the socket objects themselves are toggled.
            if (player.model.weaponSocketL != null)
                foreach (var fx in player.model.weaponSocketL.GetComponents<WeaponFx>()) fx.enabled = !on;

            // hammer = false hides the weapons without adding a sledge. Turning off ends here,
            // after the weapons were shown again.
            if (!on || !hammer) { player.model.CollectRenderers(); return; }
            // Keeps a second call from stacking another sledge on the first.
            if (sock.Find("SmithHammer") != null) return;
            // The grip sits in the right hand, the head out at the end of the shaft.
            Transform h = VoxelFactory.Pivot(sock, Vector3.zero, "SmithHammer");
            // The prop is built along the socket's local z. The shaft is 0.6 long and centred at
            // 0.26, so it runs from -0.04 to 0.56, and the head sits at 0.58, just past its end.
            var wood = VoxelFactory.Hex("7a5236");
            var head = VoxelFactory.Hex("5a5a66");
            VoxelFactory.Cube(h, new Vector3(0f, 0f, 0.26f), new Vector3(0.07f, 0.07f, 0.6f), wood, false, false, true, "v");
            VoxelFactory.Cube(h, new Vector3(0f, 0f, 0.03f), new Vector3(0.09f, 0.09f, 0.08f), VoxelFactory.Hex("4a3020"), false, false, true, "v");      // grip wrap
            VoxelFactory.Cube(h, new Vector3(0f, 0f, 0.58f), new Vector3(0.16f, 0.3f, 0.16f), head, false, false, true, "v");                          // head
            VoxelFactory.Cube(h, new Vector3(0f, 0.17f, 0.58f), new Vector3(0.18f, 0.05f, 0.18f), Color.Lerp(head, Color.white, 0.3f), false, false, true, "v");  // head up top
            VoxelFactory.Cube(h, new Vector3(0f, -0.17f, 0.58f), new Vector3(0.18f, 0.05f, 0.18f), Color.Lerp(head, Color.white, 0.3f), false, false, true, "v"); // head bottom
            // Called after the new cubes exist so the model's renderer list takes them in.
            player.model.CollectRenderers();
        }

        /// <summary>Where the steel goes, just above the anvil's face.</summary>
        Vector3 AnvilTop { get { return stationPos + Vector3.up * 1.45f; } }

        /// <summary>
        /// Opening sequence: mark the animation, swap in the sledge, pause 0.35 s, strike three
        /// times, then open the panel. The three blows take about 1.95 s.
        /// </summary>
        IEnumerator AnvilIntro()
        {
            stationAnim = true;
            HoldHammer(true);                 // sledge in his hands, like at the anvil
            yield return new WaitForSeconds(0.35f);
            // Three good rings and it's ready.
            yield return StrikeAnvil(3, 1f);
            // Leaving the station before the blows finish means showSmith is never set and the
            // panel does not open.
            if (craftStation != 0) yield break;                         // they walked away mid-heat
            // From here the panel's buttons respond again and the idle taps may run.
            stationAnim = false;
            showSmith = true;
            Sfx.Play(Snd.UltCharge, 0.3f, 1.6f, 0f);
        }

        /// <summary>
        /// One sledge blow. An exertion, not a weapon swing, so it poses the arms directly -
        /// the same way the runecaster touches her bench - rather than borrowing an attack clip.
        /// </summary>
        IEnumerator StrikeAnvil(int n, float heat)
        {
            // Each blow lasts 0.32 + 0.07 + 0.26 = 0.65 s: cock back, strike, then impact effects
            // 0.07 s into the swing so they land as the hammer meets the steel. Both checks stop
            // mid-blow if the player is gone or the station changes.
            for (int i = 0; i < n; i++)
            {
                if (player == null || craftStation != 0) yield break;
                player.Pose(new Vector3(-165f, 10f, 0f), new Vector3(-40f, 0f, 0f), new Vector3(-12f, 0f, 0f), 20f);   // cocked back
                yield return new WaitForSeconds(0.32f);
                if (player == null || craftStation != 0) yield break;
                player.Pose(new Vector3(-55f, 0f, 0f), new Vector3(-45f, 0f, 0f), new Vector3(22f, 0f, 0f), 75f);   // the blow; the palms thrust the hammer down
                yield return new WaitForSeconds(0.07f);
                // AnvilTop is stationPos raised 1.45 units, the point where the steel lies.
                Vector3 top = AnvilTop;
                // heat - 1 is the blend factor, so heat 1 gives the plain orange and heat 2 the
                // pale yellow. Lerp clamps factors outside 0..1.
                Color spark = Color.Lerp(VoxelFactory.Hex("ffb060"), VoxelFactory.Hex("fff1a8"), heat - 1f);
                Fx.Sparks(top, Vector3.up, spark, 10 + i * 3, 7f, 1f, 0.35f);
                Fx.Burst(top, VoxelFactory.Hex("ff8a2a"), 4, 2.5f, 0.07f, 0.35f, 6f, 0.6f);
                Fx.Ring(top - Vector3.up * 0.05f, 0.1f, new Color(1f, 0.75f, 0.4f, 0.8f), 12, 3.5f, 0f, 0.06f, 0.22f);
                Sfx.Play(Snd.Anvil, 0.75f, 0.95f + i * 0.06f, 0.06f);
                Fx.Shake(0.05f, 0.06f);
                yield return new WaitForSeconds(0.26f);
            }
            // Returns to the same rest pose IdleTap uses, eased a little faster.
            if (player != null)
                player.Pose(new Vector3(-50f, 10f, 0f), new Vector3(-35f, 0f, 0f), new Vector3(8f, 0f, 0f), 12f);
        }

        /// <summary>The tree selected on the right - a weapon, or one of the side trees.</summary>
        int SmithTree { get { return smithTab != 0 ? PEmber + smithTab - 1 : smithWeapon; } }

        /// <summary>A tier needs the smith level AND the tier below it - the tree is a road.</summary>
        bool SmithUnlocked(int tree, int tier)
        { return Save.smithLevel >= SmithBook.Req[tier] && (tier == 0 || Save.smithBest[tree] >= tier); }

        void DrawSmith()
        {
            // Built lazily and kept, because GUI.skin can only be read inside OnGUI.
            if (descStyle == null) { descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 16, fontStyle = FontStyle.Bold }; descStyle.normal.textColor = Color.white; }

            // A pending reveal or tutorial takes over the whole panel for this frame.
            if (craftReveal != null) { DrawCraftReveal(); return; }
            if (DrawCraftTutorial(false)) return;

            Color orange = VoxelFactory.Hex("ff9a3c");
            Rect rootRect = new Rect(30f, 50f, 1180f, Gui.H - 90f);
            Gui.GlassPanel(rootRect, 20f);
            Gui.RoundRect(new Rect(rootRect.x + 24f, rootRect.y, rootRect.width - 48f, 3f), new Color(orange.r, orange.g, orange.b, 0.85f), 1.5f);
            // While a strike animation plays, every button below still draws but ignores clicks.
            bool busy = stationAnim;

            Gui.Text(new Rect(rootRect.x + 28f, rootRect.y + 16f, 700f, 40f), "BIGORNA  ·  FERREIRO", 30, orange, TextAnchor.UpperLeft, 2);
            int lv = Save.smithLevel, need = SmithBook.XpNeed(lv);
            Gui.Text(new Rect(rootRect.x + 28f, rootRect.y + 58f, 400f, 26f), "Nível de ferreiro " + lv + (lv >= 50 ? "  (máximo)" : ""), 19, Color.white, TextAnchor.UpperLeft, 1);
            // Bar fraction is xp / need, shown full at level 50.
            Gui.Bar(new Rect(rootRect.x + 300f, rootRect.y + 64f, 360f, 14f), lv >= 50 ? 1f : Save.smithXp / (float)need, orange);
            Gui.Text(new Rect(rootRect.x + 670f, rootRect.y + 58f, 200f, 26f), lv >= 50 ? "" : Save.smithXp + " / " + need, 15, new Color(1, 1, 1, 0.65f), TextAnchor.UpperLeft, 1);
            Gui.Text(new Rect(rootRect.x + 20f, rootRect.y + 18f, rootRect.width - 48f, 30f), "Ygras " + Save.gold, 22, Gui.Accent, TextAnchor.UpperRight, 1);

            // ---------- classification tabs ----------
            string[] tabNames = { "Armas", "Cabeça", "Peitoral", "Pernas", "Costas" };
            float tabY = rootRect.y + 96f;
            for (int i = 0; i < tabNames.Length; i++)
                if (Gui.Button(new Rect(rootRect.x + 28f + i * 116, tabY, 110, 42), tabNames[i], Gui.PanelLight, PCrystal, smithTab == i) && !busy && smithTab != i) { smithTab = i; smithTier = 0; smithVariant = false; }
            // Opens the tool tab on the axe when the owned axe is below the owned pickaxe, so the
            // weaker tool is offered first.
            if (Gui.Button(new Rect(rootRect.x + 28f + 580, tabY, 140, 42), "Ferramentas", Gui.PanelLight, PCrystal, smithTab == 6) && !busy && smithTab != 6) { smithTab = 6; toolSelAxe = Save.axeOwned < Save.pickaxeOwned; }
            if (Gui.Button(new Rect(rootRect.x + 28f + 580 + 148, tabY, 170, 42), "Aprimorar +10", new Color(0.36f, 0.2f, 0.06f, 0.95f), PCrystal, smithTab == 7) && !busy && smithTab != 7) { smithTab = 7; plusMsg = null; }
            if (Gui.Button(new Rect(rootRect.xMax - 228, tabY, 200, 42), "Aprimorar (3D)", new Color(0.3f, 0.18f, 0.08f, 0.95f), PCrystal, smithTab == 5) && !busy && smithTab != 5) { smithTab = 5; OpenEnhance(EquippedWeaponItem(Save.weapon)); }
            // Tabs 7, 5 and 6 hand the area below the tabs to their own drawers and return, so the
            // tree code below only ever runs for tabs 0–4.
            if (smithTab == 7) { DrawPlusTab(rootRect, tabY + 56, busy, false); return; }
            if (smithTab == 5) { DrawEnhance(rootRect, tabY + 56, busy); return; }
            if (smithTab == 6) { DrawToolForgeTab(rootRect, tabY + 56, busy); return; }

            float y = tabY + 56;
            if (smithTab == 0)
            {
                // one cell per weapon tree
                float cw = 60f;
                for (int wk = 0; wk < PEmber; wk++)
                {
                    // Cells are 60 px wide with a 2.5 px gap.
                    Rect cv = new Rect(rootRect.x + 28f + wk * (cw + 2.5f), y, cw, cw);
                    bool busyCell = smithWeapon == wk;
                    Gui.RoundRect(cv, new Color(1, 1, 1, busyCell ? 0.22f : 0.06f), 10f);
                    if (busyCell) Gui.RoundFrame(cv, orange, 2f, 10f);
                    var ic = ItemIcons.WeaponTypeIcon(wk);
                    if (ic != null) GUI.DrawTexture(new Rect(cv.x + 8f, cv.y + 6f, cw - 16, cw - 16), ic, ScaleMode.ScaleToFit);
                    int got = Save.smithBest[wk];
                    // Badge shows tiers reached out of the eight on a road.
                    if (got > 0) Gui.Text(new Rect(cv.x, cv.yMax - 16, cv.width - 4, 14), got + "/8", 11, Gui.Accent, TextAnchor.MiddleRight, 1);
                    if (cv.Contains(Event.current.mousePosition))
                        Gui.Text(new Rect(rootRect.x + 28f, y + cw + 4f, 600, 22), WeaponRegistry.Names[wk] + "  ·  " + WeaponRegistry.ClassName(wk), 15, Color.white, TextAnchor.UpperLeft, 1);
                    // An invisible button over the cell catches the click. Choosing a new weapon
                    // resets tier and variant as a tab change does.
                    if (GUI.Button(cv, GUIContent.none, GUIStyle.none) && !busy && smithWeapon != wk)
                    { smithWeapon = wk; smithTier = 0; smithVariant = false; Sfx.Play(Snd.Click, 0.4f, 1.2f, 0); }
                }
                y += cw + 30f;
            }
            else y += 4f;

            // ---------- the tree ----------
            int tree = SmithTree;
            // SmithTree maps tab 0 to smithWeapon and tab t ≥ 1 to PEmber + t - 1. Weapon trees
            // take indices 0..PEmber-1 and the four side trees follow, which is why tn subtracts
            // PEmber.
            Rect nm = new Rect(rootRect.x + 20f, y, rootRect.width - 40f, 300f);
            Gui.RoundRect(nm, new Color(0, 0, 0, 0.28f), 14f);
            string tn = SmithBook.IsWeapon(tree) ? WeaponRegistry.Names[tree] : SmithBook.TreeNames[tree - PEmber];
            Gui.Text(new Rect(nm.x + 18f, nm.y + 10f, 600, 26), "RECEITAS: " + tn.ToUpperInvariant(), 18, Gui.Electric, TextAnchor.UpperLeft, 1);

            const float NM = 84f;
            // Layout of one road: eight 84 px nodes with centres span/7 apart. At nm.width 1140,
            // span = 996 and the step ≈ 142.3 px, which leaves ≈ 58.3 px of connector between
            // nodes.
            float span = nm.width - 60f - NM;
            float my0 = nm.y + 52f, my1 = nm.y + 190f;
            Vector2[] c = new Vector2[8];
            for (int i = 0; i < 8; i++) c[i] = new Vector2(nm.x + 30f + NM / 2 + i * span / 7f, my0 + NM / 2);
            for (int i = 0; i < 8; i++)
            {
                // Segment i lights once smithBest passes i, the same test SmithNode uses for a
                // forged node.
                Color road = Save.smithBest[tree] > i ? new Color(1f, 0.7f, 0.3f, 0.9f) : new Color(1, 1, 1, 0.14f);
                if (i < 7) Gui.Rect(new Rect(c[i].x + NM / 2, c[i].y - 2, span / 7f - NM, 4), road);
                // Tiers with a variant get a vertical link from the bottom of the main node down
                // to the variant node 138 px below.
                if (SmithBook.HasVariant(i)) Gui.Rect(new Rect(c[i].x - 2, c[i].y + NM / 2, 4, my1 - my0 - NM + 6), SmithUnlocked(tree, i) ? new Color(1f, 0.7f, 0.3f, 0.55f) : new Color(1, 1, 1, 0.14f));
            }
            for (int i = 0; i < 8; i++)
            {
                SmithNode(new Rect(c[i].x - NM / 2, my0, NM, NM), tree, i, false, busy);
                if (SmithBook.HasVariant(i)) SmithNode(new Rect(c[i].x - NM / 2, my1, NM, NM), tree, i, true, busy);
            }

            // ---------- the selected recipe ----------
            float iy = nm.yMax + 14f;
            Rect inlay = new Rect(rootRect.x + 20f, iy, rootRect.width - 40f, rootRect.yMax - iy - 20f);
            Gui.RoundRect(inlay, new Color(1, 1, 1, 0.04f), 14f);

            // smithTier is clamped to 0..7 so the cost tables are always indexed in range.
            int tier = Mathf.Clamp(smithTier, 0, 7);
            bool wantVar = smithVariant && SmithBook.HasVariant(tier);
            // A freshly forged item stays on show until smithResultT. After that, the preview is
            // rebuilt every frame from the recipe.
            Item it = smithResult != null && Time.unscaledTime < smithResultT ? smithResult : SmithBook.Make(tree, tier, wantVar, Save.smithLevel, MakerName, null);

            Rect prev = new Rect(inlay.x + 14f, inlay.y + 14f, 250f, Mathf.Min(250f, inlay.height - 28f));
            Gui.RoundRect(prev, new Color(it.RarityColor.r, it.RarityColor.g, it.RarityColor.b, 0.09f), 12f);
            ItemPreview.Draw(prev, it, Save.look);

            float tx = prev.xMax + 20f, tw = 400f;
            if (it == smithResult) Gui.Text(new Rect(tx, inlay.y + 10f, tw, 24), "VOCÊ FORJOU!", 18, Gui.Accent, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(tx, inlay.y + 34f, tw, 30f), it.name, 22, it.RarityColor, TextAnchor.UpperLeft, 1);
            GUIStyle desc = new GUIStyle(descStyle) { fontSize = 15 };
            // The variant note is added only to the preview, not to the item just forged.
            Gui.L(new Rect(tx, inlay.y + 70f, tw, inlay.height - 80f), it.Describe(Save) + (wantVar && it != smithResult ? "\n<color=#9ad0ff>Variante " + SmithBook.VariantName(tree) + ": " + SmithBook.VariantDesc(tree) + "</color>" : ""), desc);

            // materials column, right of the preview
            float rx = tx + tw + 20f, rw = inlay.xMax - rx - 16f;
            Gui.Text(new Rect(rx, inlay.y + 14f, rw, 24), "MATERIAIS", 17, Gui.Electric, TextAnchor.UpperLeft, 1);
            // CostRow clears have for any material the player is short of, so after these rows
            // have is true only if every listed material is on hand.
            int ore = SmithBook.Ore[tier], oreN = SmithBook.OreCost(tier, wantVar);
            int extra = SmithBook.Extra[tier], extraN = SmithBook.ExtraQty[tier];
            int gold = SmithBook.GoldCost(tier, wantVar);
            bool have = true;
            float cy = inlay.y + 44;
            CostRow(ref cy, rx, rw, ore, oreN, ref have);
            CostRow(ref cy, rx, rw, extra, extraN, ref have);
            int woodM = SmithBook.WoodMat(tree, tier);
            // The wood cost depends on the passive-tree saving for the equipped weapon. Recipes
            // with no wood material (index below 0) or a zero cost skip the row.
            int woodN = woodM >= 0 ? SmithBook.WoodCost(tree, tier, wantVar, PassiveTree.Compute(Save, Save.weapon).woodSave) : 0;
            if (woodM >= 0 && woodN > 0) CostRow(ref cy, rx, rw, woodM, woodN, ref have);
            bool goldOk = Save.gold >= gold;
            Gui.Text(new Rect(rx, cy, rw, 24), gold + " Ygras", 17, goldOk ? Gui.Accent : new Color(1f, 0.5f, 0.45f), TextAnchor.UpperLeft, 1);
            cy += 34;

            bool unlocked = SmithUnlocked(tree, tier);
            string why = null;
            // The first failing rule is shown, in this order. The "Forje antes" branch is reached
            // only when the level is enough yet the tier is locked, which SmithUnlocked allows
            // only for tier above 0, so Metal[tier - 1] stays in range.
            if (Save.smithLevel < SmithBook.Req[tier]) why = "Precisa de ferreiro nível " + SmithBook.Req[tier];
            else if (!unlocked) why = "Forje antes: " + SmithBook.Metal[tier - 1];
            else if (!have) why = "Faltam materiais";
            else if (!goldOk) why = "Faltam Ygras";
            else if (Save.BagCount >= Save.bagSize) why = "Mochila cheia";
            // With no blocker, the XP shown doubles while the tier has not been reached yet
            // (smithBest ≤ tier).
            if (why != null) Gui.Text(new Rect(rx, cy, rw, 24), why, 16, new Color(1f, 0.55f, 0.5f), TextAnchor.UpperLeft, 1);
            else Gui.Text(new Rect(rx, cy, rw, 24), "+" + SmithBook.XpFor(tier) * (Save.smithBest[tree] > tier ? 1 : 2)
                + " exp. de ferreiro" + (Save.smithBest[tree] > tier ? "" : " (primeira vez: em dobro)"), 15, new Color(0.6f, 1f, 0.7f), TextAnchor.UpperLeft, 1);

            Rect btnF = new Rect(rx, inlay.yMax - 132, rw, 60);
            bool canF = why == null && !busy;
            // The costs computed above are passed in unchanged, so the forge charges exactly what
            // the panel showed.
            if (Gui.Button(btnF, busy ? "FORJANDO..." : "FORJAR", canF ? Color.Lerp(orange, Color.black, 0.3f) : new Color(0.2f, 0.17f, 0.17f, 0.9f), 26, false) && canF)
                StartCoroutine(SmithCraft(tree, tier, wantVar, ore, oreN, extra, extraN, gold, woodM, woodN));

            // Leaving is also blocked during a strike, so the station can't close mid-animation
            // from the panel.
            if (Gui.Button(new Rect(rx, inlay.yMax - 62, rw, 46), "SAIR DA BIGORNA", Gui.PanelLight, PEmber, false) && !busy) CloseStation();

            // ---------- the long table, when the pointer is on the smith level ----------
            if (new Rect(rootRect.x + 28f, rootRect.y + 56f, 640f, 30f).Contains(Event.current.mousePosition))
            {
                // Perk table for the current level, shown only while the pointer rests on the
                // level line.
                Rect tt = new Rect(rootRect.x + 28f, rootRect.y + 90f, 520f, 170f);
                Gui.RoundRect(tt, new Color(0.02f, 0.02f, 0.04f, 0.96f), 12f);
                Gui.L(new Rect(tt.x + 14, tt.y + 10, tt.width - 28, tt.height - 20), SmithBook.PerksText(lv), desc);
            }
            Gui.Text(new Rect(Gui.W - 520f, Gui.H - 56f, 480, 26), "Esc ou \"Sair da bigorna\" para voltar", 15, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleRight, 1);
        }

        void CostRow(ref float y, float x, float w, int mat, int n, ref bool ok)
        {
            // ok is only ever cleared, never set, so several calls sharing one flag add up to a
            // single all-present check.
            bool has = Save.mats[mat] >= n;
            if (!has) ok = false;
            GUI.DrawTexture(new Rect(x, y, 26, 26), ItemIcons.Material(mat), ScaleMode.ScaleToFit);
            Gui.TextFit(new Rect(x + 32f, y + 2, w - 32, 24), n + "x " + Materials.Names[mat] + "  (" + Save.mats[mat] + ")", 16, has ? Color.white : new Color(1f, 0.5f, 0.45f), TextAnchor.UpperLeft, 1);
            // Each row takes 32 px, and the caller's y advances for the next one.
            y += 32f;
        }

        /// <summary>
        /// One recipe on a road. Lit = forged before, gold ring = the recorded tier,
        /// locked = shows the smith level it waits for.
        /// </summary>
        void SmithNode(Rect nr, int tree, int tier, bool variant, bool busy)
        {
            // SmithUnlocked: the level must reach Req[tier], and tiers above 0 also need smithBest
            // ≥ tier, so tier 3 opens only after tier 2 has been reached.
            bool unlocked = SmithUnlocked(tree, tier);
            bool best = Save.smithBest[tree] > tier;
            bool pick = smithTier == tier && smithVariant == variant;
            // Built with no maker name, since only the icon and look are used.
            Item pv = SmithBook.Make(tree, tier, variant, Save.smithLevel, null, null); // icons only depend on the recipe
            Color rar = RarityInfo.Colors[(int)SmithBook.Rar[tier]];

            // Pulse phase is offset by tier so neighbouring nodes don't throb in step. The halo
            // shows only on nodes that are open but not yet forged.
            float glow = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3f + tier);
            if (unlocked && !best) Gui.RoundRect(new Rect(nr.x - 6, nr.y - 6, nr.width + 12, nr.height + 12), new Color(rar.r, rar.g, rar.b, 0.12f + 0.12f * glow), nr.width / 2f + 6f);
            Gui.RoundRect(nr, unlocked ? new Color(0.12f, 0.1f, 0.12f, 0.98f) : new Color(0.06f, 0.06f, 0.07f, 0.95f), nr.width / 2f);
            // Frame colour, in order of priority: selected white, forged gold, open in rarity
            // colour, else faint.
            Gui.RoundFrame(nr, pick ? Color.white : best ? new Color(1f, 0.75f, 0.35f) : unlocked ? new Color(rar.r, rar.g, rar.b, 0.9f) : new Color(1, 1, 1, 0.15f), pick ? 3f : 2f, nr.width / 2f);

            Texture2D icon = ItemIcons.Get(pv);
            // Locked: keep its own icon, just ghosted - the player should still see what's there.
            var oldC = GUI.color; if (!unlocked) GUI.color = new Color(1, 1, 1, 0.28f);
            if (icon != null) GUI.DrawTexture(new Rect(nr.x + 16, nr.y + 16, nr.width - 32, nr.height - 32), icon, ScaleMode.ScaleToFit);
            // GUI.color is restored so the ghosting does not spill onto later drawing.
            GUI.color = oldC;
            if (best) Gui.Text(new Rect(nr.xMax - 26, nr.y - 2, 26, 26), "✓", 20, new Color(1f, 0.8f, 0.35f), TextAnchor.MiddleCenter, 2);

            string metal = variant ? SmithBook.VariantName(tree) : SmithBook.Metal[tier];
            Gui.TextFit(new Rect(nr.x - 30, nr.yMax + 4, nr.width + 60, 20), metal, 14, unlocked ? Color.white : new Color(1, 1, 1, 0.45f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(nr.x - 30, nr.yMax + 22, nr.width + 60, 18), "ferreiro " + SmithBook.Req[tier], 12,
                Save.smithLevel >= SmithBook.Req[tier] ? new Color(1, 1, 1, 0.55f) : new Color(1f, 0.5f, 0.45f, 0.8f), TextAnchor.MiddleCenter, 1);

            // Picking a node clears smithResult so the preview switches from the last forged item
            // to this recipe.
            if (GUI.Button(nr, GUIContent.none, GUIStyle.none) && !busy) { smithTier = tier; smithVariant = variant; smithResult = null; Sfx.Play(Snd.Click, 0.4f, 1.3f, 0f); }
        }
    }
}
