/*
 * Runs the starter-weapon reveal, the storage warehouse and the community shop screens. A pending
 * starter pick animates over several GUI passes; ChooseStarter then grants and equips the item,
 * saves, releases the tutorial camera hold and starts a short pose coroutine. BuildWarehouse
 * places the building, an NPC whose dialog leads to OpenStorage, and an interactable that opens
 * storage directly. DrawStorage moves items between the bag and the storage lists through
 * StorageList and saves after each move. Shop state (owned set, pending order, error text and its
 * time) is filled by OnShopSocial from server messages and read by BuyItem and the shop draw
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Set by OpenStorage and cleared by the close button in DrawStorage.
        /// </summary>
        bool showStorage;

        void DrawStarterPick(Rect card)
        {
            // Copied locally because the finish step resets starterPick to -1 before ChooseStarter
            // receives the value.
            int pick = starterPick;
            Weapon show = WeaponRegistry.Sample(pick);
            Color wc = show.FxColor;
            // The timer advances only on Repaint, so the several GUI events of one frame don't
            // speed up the animation.
            if (Event.current.type == EventType.Repaint) starterPickT += Time.unscaledDeltaTime;
            float t = starterPickT;
            // screen point above the new hero
            Vector2 m = stageCam != null && stageHero != null
                ? (Vector2)stageCam.WorldToScreenPoint(stageHero.transform.position + Vector3.up * NormDmg * (Save.look != null ? VoxelFactory.RaceScale(Save.look) : 1f))
                : new Vector2(Screen.width * 0.35f, Screen.height * 0.5f);
            // WorldToScreenPoint has a bottom-left origin, so y is flipped to GUI's top-left
            // origin and both axes are divided by Gui.Scale. For example, y 200 on a 1080-high
            // screen at scale 1 becomes 880.
            m = new Vector2(m.x / Gui.Scale, (Screen.height - m.y) / Gui.Scale);
            // three rings expanding in the weapon's colour
            for (int ri = 0; ri < 3; ri++)
            {
                // Each ring starts 0.15 s after the previous one and grows over 0.9 s; at t = 0.6,
                // ring 2 has rt = (0.6 - 0.3) / 0.9 ≈ 0.33. Rings whose rt is outside (0, 1) are
                // skipped, so none draws before its start or after it ends.
                float rt = Mathf.Clamp01((t - ri * 0.15f) / 0.9f);
                if (rt <= 0f || rt >= 1f) continue;
                // The diameter grows toward 1100 while alpha and line width shrink as rt rises, so
                // each ring fades as it widens.
                float d = Mathf.Lerp(EgAnimR, 1100f, rt);
                Gui.RoundFrame(new Rect(m.x - d / 2f, m.y - d / 2f, d, d),
                    new Color(wc.r, wc.g, wc.b, (1f - rt) * 0.8f), 6f * (1f - rt) + 1f, d / 2f);
            }
            // name + class, letter by letter toward the top of the screen
            float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.15f) / 0.4f));
            string nm = show.Name.ToUpperInvariant();
            // Typewriter reveal at 30 letters per second after a 0.1 s delay, clamped to the name
            // length; at t = 0.3, six letters show.
            int shown = Mathf.Clamp(Mathf.FloorToInt((t - 0.1f) * 30f), 0, nm.Length);
            // GUI.color is saved here and restored after the title, so the fade tint doesn't carry
            // into later GUI drawing.
            Color was = GUI.color;
            // Alpha multiplies the fade-in by a fade-out that reaches zero at t = 1.6; the NarrOut
            // divisor sets how long that fade-out lasts.
            GUI.color = new Color(1, 1, 1, fade * Mathf.Clamp01((1.6f - t) / NarrOut));
            ClassTitle(0f, Gui.H * 0.18f, Gui.W, nm, shown, 62, wc, true);
            Gui.Text(new Rect(0f, Gui.H * 0.18f + 64f, Gui.W, 30f),
                WeaponRegistry.ClassName(pick), 20, Color.white, TextAnchor.MiddleCenter, 1);
            GUI.color = was;
            // Detects the step where t passes 0.2 by comparing t with t minus this frame's delta.
            if (t > 0.2f && t - Time.unscaledDeltaTime <= 0.2f) Sfx.Play(Snd.Victory, 0.5f, 1.35f, 0);
            if (t >= 1.6f)
            {
                // Cleared before ChooseStarter so a later GUI event doesn't finish the same pick
                // again.
                starterPick = -1;
                ChooseStarter(pick);
            }
        }

        /// <summary>
        /// Grants the starter item for weapon w and makes it that weapon's equipped item. It marks
        /// the choice as made and saves, then removes the preview stage and switches the player to
        /// the weapon. Finally it hands camera and input back to normal play.
        /// </summary>
        void ChooseStarter(int w)
        {
            Item it = ItemGen.Starter(w);
            Save.AddItem(it);
            Save.weaponEquip[w] = it.uid;            // equipped in that class's own sheet
            Save.chosenStart = true;
            showStarter = false;
            starterSel = -1;
            DestroyStage();
            SwitchToWeapon(w);
            // Stats and equipment are recomputed only if the switch actually left the player
            // holding weapon w.
            if (player != null && player.weaponId == w) { ApplyStats(true); RefreshEquipment(); }
            Fx.Banner(WeaponRegistry.Names[w].ToUpperInvariant(), "sua jornada começa aqui  •  libere mais habilidades na árvore (K)",
                WeaponRegistry.Sample(w).FxColor, 3f);
            // This single save records the new item, its equip slot and chosenStart together.
            WorldSave.Save();
            // Release the tutorial's held framing/input — the player takes control right after the toast.
            if (starterOv)
            {
                starterOv = false;
                RestoreStarterBlockers();
                // The camera override stays in place while cutOn is set, so a running cutscene
                // keeps its framing.
                if (!cutOn) { CameraRig.Override = false; CameraRig.OvFov = -1f; }
            }
            // Snap the camera back to normal third-person follow.
            if (player != null && CameraRig.I != null)
                CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            if (player != null) StartCoroutine(StarterShowcase(WeaponRegistry.Sample(w).FxColor));
            OpeningAfterStarter();
        }

        /// <summary>
        /// Poses the player while a pillar, three staggered rings and a burst play at the spot
        /// where they stand. After NormDmg seconds it clears the pose.
        /// </summary>
        IEnumerator StarterShowcase(Color fx)
        {
            if (player == null) yield break;
            Vector3 at = player.transform.position;
            player.Pose(new Vector3(-165f, 15f, 0f), new Vector3(-30f, -10f, 0f), new Vector3(-10f, 0f, 0f),
                TunnelCeil);
            Fx.Pillar(at, fx, 9f, 1.4f, 0.8f);
            for (int i = 0; i < 3; i++) Fx.Ring(at, NarrOut + i * 0.4f, i == 1 ? Color.white : fx, 36, 8f + i * 3f, 0.15f + i * 0.2f, AltarStepRise, 0.6f);
            Fx.Burst(at + Vector3.up, fx, FounderTitle, 7f, 0.16f, 0.8f, 4f, 1.2f, Color.white);
            Sfx.Play(Snd.Rune, RollTime, NormDmg, 0.06f);
            yield return new WaitForSeconds(NormDmg);
            // Re-checked after the wait because the player can be gone by then.
            if (player != null) player.ClearPose();
        }

        /// <summary>
        /// Builds the warehouse from boxes placed by SB around WarehousePos: foundation, walls with
        /// a door gap in front, corner posts, a stepped roof, a sign, crate props and two chests
        /// outside. It then adds a night light, the keeper NPC whose interaction opens the dialog,
        /// and an interactable that opens storage directly.
        /// </summary>
        void BuildWarehouse()
        {
            var c = WarehousePos;
            const float w = 11f, d = 8f, h = GalHAx1;
            var wood = C("8a6040"); var trim = C("3a3335"); var floor = C("28314c");
            SB(c.x, 0f, c.z, w + 1f, NarrOut, d + 1f, floor, true);           // concrete foundation
            SB(c.x, NarrOut, c.z + d / 2f, w, h, 0.5f, C("c4ccd8"), true);     // back wall (solid)
            SB(c.x - w / 2f, NarrOut, c.z, 0.5f, h, d, C("c4ccd8"), true);     // side wall
            SB(c.x + w / 2f, NarrOut, c.z, 0.5f, h, d, C("c4ccd8"), true);
            // The two front wall pieces sit on either side of the centre, leaving the doorway
            // between them; the lintel closes it from above.
            SB(c.x - RippleSpeed, NarrOut, c.z - d / 2f, 3.8f, h, 0.5f, C("c4ccd8"), true); // front wall around the door
            SB(c.x + RippleSpeed, NarrOut, c.z - d / 2f, 3.8f, h, 0.5f, C("c4ccd8"), true);
            SB(c.x, NarrOut + h - 1f, c.z - d / 2f, GalHoldY, 1f, 0.5f, C("c4ccd8"), true); // lintel
            // corner posts
            foreach (var sx in new[] { -1f, 1f })
                foreach (var sz in new[] { -1f, 1f })
                    SB(c.x + sx * w / 2f, NarrOut, c.z + sz * d / 2f, RollTime, h + NarrOut, RollTime, trim, true);
            // Four roof layers, each 0.5 high and 2.4 narrower than the one below, in alternating
            // colours; layer 3 is 11 + 1.2 - 7.2 = 5 wide.
            for (int i = 0; i < 4; i++)
                SB(c.x, NarrOut + h + i * 0.5f, c.z, w + 1.2f - i * 2.4f, 0.5f, d + 1.2f - i * StageH,
                   i % 2 == 0 ? C("b85a3a") : C("c86a4a"), false);
            SB(c.x, NarrOut + h - AltarStepRise, c.z - d / 2f - NarrOut, w + 0.8f, AltarStepRise, 0.4f, C("d9b75a"), false);
            SB(c.x, NarrOut + h + 0.2f, c.z - d / 2f - NarrIn, 3.2f, 0.9f, 0.15f, wood, false);   // sign board
            SB(c.x, NarrOut + h + NarrIn, c.z - d / 2f - 0.55f, 1f, 0.4f, 0.05f, Color.white, false, true);
            // stacked goods inside (props)
            var cols = new[] { "a87a50", "8a6040", "b88a5a" };
            for (int i = 0; i < 6; i++)
            {
                // Crates form a 3-by-2 grid with 1.4 spacing. For i = 4 the column is 1 and the
                // row is 1, giving gx = c.x - 2.6 and gz = c.z + 1.
                float gx = c.x - 4f + (i % 3) * 1.4f, gz = c.z + 2.4f - (i / 3) * 1.4f;
                SB(gx, NarrOut, gz, 1.2f, NormDmg, 1.2f, C(cols[i % 3]), true);
                SB(gx, 1.4f, gz, 1.25f, 0.12f, 1.25f, trim, false);         // lids
            }
            for (int i = 0; i < 3; i++) SB(c.x + 4f, NarrOut + i * NormDmg, c.z + GainLife, NormDmg, 1.05f, NormDmg, C(cols[(i + 1) % 3]), true);
            foreach (var sx in new[] { -1f, 1f })                            // locked steel chests — the client storage
            {
                // The two chests are mirrored 2.3 either side of the centre, 1.6 in front of the
                // front wall.
                SB(c.x + sx * 2.3f, 0f, c.z - d / 2f - 1.6f, 0.9f, 1.2f, 0.9f, trim, true);
                SB(c.x + sx * 2.3f, 1.2f, c.z - d / 2f - 1.6f, 0.95f, 0.1f, 0.95f, C("d9b75a"), false);     // golden bands
            }
            AddNightLight(new Vector3(c.x, c.y + 5.4f, c.z - d / 2f - 1f), C("ffe0a0"), 9f, NormDmg);
            MakeNpc("Guardião Bruno", "Armazém", new Vector3(c.x + 1.2f, c.y + 2f, c.z - d / 2f - 1.4f),
                new CharacterLook { gender = 0, hairStyle = 1, skin = 2, eyeStyle = 1, outfitStyle = 14, accessory = 27,
                    hairO = C("3a2418"), outfitO = C("5a3a2e"), accentO = C("d9b75a"), eyeO = C("6a4a2e") }, OpenStorageDialog);
            interactables.Add(new Interactable { pos = new Vector3(c.x - 1.4f, c.y + 2f, c.z - d / 2f - 1f), radius = 2f,
                prompt = "Abrir o armazém", use = OpenStorage });
        }

        /// <summary>
        /// Builds the keeper's dialog, showing current storage count against capacity. Its open
        /// option closes the dialog before opening storage, and AddCartOption receives this method
        /// as its callback.
        /// </summary>
        void OpenStorageDialog()
        {
            Dialog d = new Dialog { title = "Guardião Bruno  -  Armazém", color = C("d9b75a") };
            d.text = "Seus tesouros ficam seguros aqui, viajante. O armazém guarda até " + Save.storageSize + " itens e é só seu.\n"
                + "Guardados: " + Save.storage.Count + "/" + Save.storageSize;
            d.Add("Abrir o armazém", () => { Close(); OpenStorage(); });
            AddCartOption(d, OpenStorageDialog);
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenStorage()
        {
            showStorage = true;
            // Opening storage hides the other panels, and both list scroll positions reset to the
            // top.
            showInv = showForge = showRuneTable = showCompanions = showSocial = false;
            storageScrollL = storageScrollR = Vector2.zero;
            Sfx.Play(Snd.Loot, 0.5f, 0.9f);
        }

        /// <summary>
        /// Draws the two-column storage panel on each GUI pass and performs at most one move per
        /// pass. A click in the bag list moves the item into storage; a click in the storage list
        /// moves it into the bag. Each move is checked against the target's capacity and followed
        /// by a save; a refused move changes nothing and doesn't save.
        /// </summary>
        void DrawStorage()
        {
            Rect p = new Rect(Gui.W / 2f - 620f, 90f, 1240f, 840f);
            Gui.Box(p, new Color(0.06f, 0.05f, 0.09f, 0.97f), C("d9b75a"));
            Gui.Text(new Rect(p.x + 30f, p.y + FarCell, 600f, 44f), "ARMAZÉM", 36, C("fff1c8"), TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(p.x + 30f, p.y + 62f, 900f, 24f),
                "Clique num item para mover entre a mochila e o armazém. Itens equipados ficam na mochila.",
                16, new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleLeft, 0);
            // Returns right after closing, so no list is drawn or moved in the same pass.
            if (Gui.Button(new Rect(p.xMax - 200f, p.y + AltarTopR, 170f, 44f), "FECHAR", Gui.PanelLight, PEmber, false))
            { showStorage = false; return; }

            // The bag column lists only unequipped items, so equipped gear can't be moved into
            // storage from here.
            List<Item> bag = new List<Item>();
            foreach (var item in Save.items) if (item != null && !Save.IsEquipped(item)) bag.Add(item);

            // 1240 wide minus 90 for the margins and gap gives two columns of 575 each.
            float half = (p.width - 90f) / 2f;
            Rect bagArea = new Rect(p.x + 30f, p.y + 100f, half, p.height - 130f);
            Rect stArea = new Rect(bagArea.xMax + 30f, bagArea.y, half, bagArea.height);
            Item clicked = null;
            bool fromBag = false;
            if (StorageList(bagArea, "MOCHILA  " + bag.Count + "/" + Save.bagSize, bag, ref storageScrollL, out Item cb)) { clicked = cb; fromBag = true; }
            // The first list's ev.Use() consumes the mouse event, so at most one list can report a
            // click per event.
            if (StorageList(stArea, "ARMAZÉM  " + Save.storage.Count + "/" + Save.storageSize, Save.storage, ref storageScrollR, out Item cs)) { clicked = cs; fromBag = false; }
            if (clicked == null) return;
            if (fromBag)
            {
                if (Save.storage.Count >= Save.storageSize)
                {
                    Toast("Armazém cheio", "tire algo de lá primeiro", C("ff9a8a"));
                    Sfx.Play(Snd.Beep, 0.6f, 0.6f); return;
                }
                // Runes are released from the item before it leaves the bag list.
                ReleaseRunes(clicked, true);
                Save.items.Remove(clicked);
                Save.storage.Add(clicked);
            }
            else
            {
                // The bag-full check uses Save.BagCount, not the filtered list count shown in the
                // bag header.
                if (Save.BagCount >= Save.bagSize)
                {
                    Toast("Mochila cheia", "guarde algo no armazém primeiro", C("ff9a8a"));
                    Sfx.Play(Snd.Beep, 0.6f, 0.6f); return;
                }
                Save.storage.Remove(clicked);
                Save.items.Add(clicked);
            }
            // The sound's pitch tells the direction apart: lower when storing, higher when taking
            // out.
            Sfx.Play(Snd.Click, 0.6f, fromBag ? 0.9f : 1.15f);
            WorldSave.Save();
        }

        /// <summary>
        /// Draws one scrollable list with a title and returns true when a row was left-clicked in
        /// this event, passing that item out. Null entries are skipped but still take up their row
        /// position, and an empty list shows a placeholder.
        /// </summary>
        bool StorageList(Rect area, string title, List<Item> list, ref Vector2 scroll, out Item clicked)
        {
            clicked = null;
            Gui.RoundRect(area, new Color(1f, 1f, 1f, 0.04f), 12f);
            Gui.Text(new Rect(area.x + FarCell, area.y + 10f, area.width - 32f, 28f), title, 20, Gui.Electric, TextAnchor.MiddleLeft);
            Rect box = new Rect(area.x + 8f, area.y + 46f, area.width - FarCell, area.height - 54f);
            float rowH = 54f;
            // Content height is 54 per row but never less than the box height; for example, 20
            // items need 1080.
            Rect view = new Rect(0f, 0f, box.width - GalHoldZ1, Mathf.Max(box.height, list.Count * rowH));
            scroll = GUI.BeginScrollView(box, scroll, view);
            Event ev = Event.current;
            for (int i = 0; i < list.Count; i++)
            {
                Item it = list[i]; if (it == null) continue;
                Rect r = new Rect(4f, i * rowH, view.width - 8f, rowH - 6f);
                // Inside the scroll view, the mouse position is already in view coordinates, so it
                // can be tested directly against the row rects.
                bool hover = r.Contains(ev.mousePosition);
                Gui.RoundRect(r, new Color(1f, 1f, 1f, hover ? 0.12f : 0.05f), 8f);
                ItemIcons.Slot(new Rect(r.x + 6f, r.y + 3f, r.height - 6f, r.height - 6f), it, false);
                float tx = r.x + r.height + 8f;
                Gui.Text(new Rect(tx, r.y + 4f, r.width - 200f, 24f), it.name, 17, it.RarityColor);
                Gui.Text(new Rect(tx, r.y + 26f, r.width - 200f, 20f), it.TypeName + " · " + RarityInfo.Name(it.rarity) + " · nível " + it.level,
                    13, new Color(1f, 1f, 1f, 0.55f));
                if (it.IsEquipment)
                    Gui.Text(new Rect(r.xMax - 120f, r.y, 108f, r.height), it.Score.ToString("N0"), 16, Gui.Accent, TextAnchor.MiddleRight);
                // Using the event stops other controls, including the second list, from reacting
                // to the same click.
                if (hover && ev.type == EventType.MouseDown && ev.button == 0) { clicked = it; ev.Use(); }
            }
            if (list.Count == 0)
                Gui.Text(new Rect(0f, 20f, view.width, 30f), "vazio", 16, new Color(1f, 1f, 1f, 0.4f), TextAnchor.MiddleCenter);
            GUI.EndScrollView();
            return clicked != null;
        }

        // --- Community shop: Founder pack + passes (paid with Pix) ---

        // A cosmetic reads as owned when it's in the server-granted set — plus, in the Unity Editor while
        // offline, a test purchase recorded in the local save.
        public static bool ShopHas(string id)
        {
            if (shopOwned.Contains(id)) return true;
            var save = WorldSave.Current;
            // Offline Editor purchases carry a "teste:" prefix in the save, so they stay apart
            // from server-granted ids.
            return Application.isEditor && !WorldNet.Online && save != null &&
                   save.cosmetics != null && save.cosmetics.Contains("teste:" + id);
        }

        public static string Price(int cents)
        {
            // Formats integer cents with a comma decimal: 1999 gives "R$ 19,99" and 500 gives "R$
            // 5,00".
            return "R$ " + (cents / 100) + "," + (cents % 100).ToString("00");
        }

        /// <summary>
        /// Reads shop sub-messages from r in the order their fields are written: 32 replaces the
        /// owned set, 31 carries a payment order, 33 confirms a purchase and 35 reports a failure.
        /// Any other code is ignored.
        /// </summary>
        void OnShopSocial(byte sub, BinaryReader r)
        {
            switch (sub)
            {
                case 32:   // owned set
                    shopOwned.Clear();
                    // The count is read as a single byte, so one message lists at most 255 owned
                    // ids.
                    int oc = r.ReadByte();
                    for (int i = 0; i < oc; i++) shopOwned.Add(r.ReadString());
                    // The test flag is optional at the end of the message; when it is absent,
                    // shopServerTest keeps its previous value.
                    if (r.BaseStream.Position < r.BaseStream.Length) shopServerTest = r.ReadBoolean();
                    break;
                case 31:   // payment order
                    ShopOrder o = new ShopOrder
                    {
                        id = r.ReadString(), item = r.ReadString(), name = r.ReadString(),
                        cents = r.ReadInt32(), pix = r.ReadString(), test = r.ReadBoolean(),
                        waiting = true, since = Time.unscaledTime
                    };
                    // A test order is discarded and shown as an error, leaving no pending order.
                    if (o.test) { shopOrder = null; shopErr = "A loja abre em breve."; shopErrAt = Time.unscaledTime; break; }
                    o.qr = QrCode.Texture(o.pix, 6);
                    // The previous order's QR texture is destroyed before the order is replaced,
                    // so each replaced order doesn't leave a texture behind.
                    if (shopOrder != null && shopOrder.qr != null) Destroy(shopOrder.qr);
                    shopOrder = o;
                    break;
                case 33:   // purchase confirmed
                    string item = r.ReadString();
                    shopOwned.Add(item);
                    // The pending order is cleared only if it is for the confirmed item; the
                    // banner and sound play either way.
                    if (shopOrder != null && shopOrder.item == item)
                    {
                        if (shopOrder.qr != null) Destroy(shopOrder.qr);
                        shopOrder = null;
                    }
                    Fx.Banner("COMPRA CONFIRMADA", ItemName(item) + "  ·  obrigado por apoiar o Draziland!", PassGold, 3.2f);
                    Sfx.Play(Snd.Victory, 0.7f, 1.2f);
                    break;
                case 35:   // failure
                    shopErr = r.ReadString(); shopErrAt = Time.unscaledTime;
                    // A placeholder order created by BuyItem has no pix string yet. On failure it
                    // is dropped so the overlay closes, while an order already showing a code
                    // stays open.
                    if (shopOrder != null && shopOrder.pix == null) shopOrder = null;   // the order never came
                    break;
            }
        }

        static string ItemName(string item)
        {
            // Display names for the known shop ids; any other id is shown as-is.
            switch (item) { case "pass1": return "Passe Premium  ·  Temporada 1"; case "founder": return "Pacote de Fundador"; default: return item; }
        }

        /// <summary>
        /// When online, creates a local placeholder order with no pix string yet (price from
        /// ShopPrice, or 0), so the payment overlay shows its waiting state. It then sends request
        /// 30 with the id, and the server's message 31 replaces the placeholder. When offline, the
        /// Editor records a test purchase in the save, and any other build shows an error.
        /// </summary>
        void BuyItem(string item)
        {
            if (ShopHas(item)) return;   // already bought and delivered
            if (WorldNet.Online && WorldNet.I != null)
            {
                if (shopServerTest) { shopErr = "A loja abre em breve."; shopErrAt = Time.unscaledTime; Sfx.Play(Snd.Beep, 0.5f, 0.8f); return; }
                shopOrder = new ShopOrder { item = item, name = ItemName(item),
                    cents = ShopPrice.TryGetValue(item, out int c) ? c : 0, waiting = true, since = Time.unscaledTime };
                WorldNet.I.SendSocial(30, w => w.Write(item));
                Sfx.Play(Snd.Click, 0.5f, 1.2f);
                return;
            }
            // Offline: test purchase, only from the Unity Editor. Recorded in the local save.
            if (Application.isEditor)
            {
                // Guarded so that repeated test buys don't add duplicate entries.
                if (!Save.cosmetics.Contains("teste:" + item)) Save.cosmetics.Add("teste:" + item);
                // The id "pass1" also turns on the premium pass flag in the save.
                if (item == "pass" + 1) Save.passPremium = true;
                WorldSave.Save();
                Fx.Banner("COMPRA DE TESTE", ItemName(item) + "  ·  só no Unity, sem servidor", PassGold, GainLife);
                Sfx.Play(Snd.Victory, 0.6f, 1.2f);
            }
            else { shopErr = "Entre no servidor para comprar."; shopErrAt = Time.unscaledTime; }
        }

        /// <summary>
        /// Modal overlay for shopOrder. While pix is null it shows a creating message; otherwise it
        /// shows the QR, the copy-paste code, a copy button and animated waiting text. Closing
        /// destroys the QR texture and drops the order, but a later message 33 still adds the item
        /// to the owned set.
        /// </summary>
        void DrawShopOrder(Rect full, Vector2 mouse)
        {
            if (shopOrder == null) return;
            Gui.RoundRect(full, new Color(0f, 0f, 0f, 0.55f), 22f);
            Rect card = new Rect(full.center.x - 380f, full.center.y - SerpentR, TerrSubR, 660f);
            Gui.GlassPanel(card, 22f);
            ShopOrder o = shopOrder;
            Titles.VoxelText(new Rect(card.x, card.y + AltarTopR, card.width, CorruptDonutOuter), "PAGAR COM PIX", FounderTitle, PassGold, 1f, 2, TextAnchor.MiddleCenter, false);
            Gui.Text(new Rect(card.x, card.y + 60f, card.width, 24f), o.name + "   ·   " + Price(o.cents), 18, Color.white, TextAnchor.MiddleCenter, 1);
            if (o.pix == null)
            {
                Gui.Text(new Rect(card.x, card.y + 280f, card.width, 30f), "Criando a cobrança...", 18, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            }
            else
            {
                Rect qrArea = new Rect(card.center.x - HeroRaidDrop, card.y + 98f, CpFieldR, CpFieldR);
                Gui.RoundRect(new Rect(qrArea.x - 10f, qrArea.y - 10f, qrArea.width + GalHoldZ1, qrArea.height + GalHoldZ1), Color.white, FarCell);
                if (o.qr != null) GUI.DrawTexture(qrArea, o.qr, ScaleMode.ScaleToFit, false);
                else Gui.Text(qrArea, "QR indisponível", 16, Color.black, TextAnchor.MiddleCenter);
                Gui.Text(new Rect(card.x + CorruptDonutOuter, qrArea.yMax + AltarTopR, card.width - EgAnimR, 22f),
                    "Abra o app do seu banco, escolha PIX e leia o QR Code (ou use o copia e cola).", 14, Gui.GlassSub, TextAnchor.MiddleCenter);
                Rect copyBox = new Rect(card.x + 60f, qrArea.yMax + 48f, card.width - 120f, CorruptDonutOuter);
                Gui.RoundRect(copyBox, new Color(0f, 0f, 0f, 0.35f), 10f);
                Gui.TextFit(new Rect(copyBox.x + 12f, copyBox.y, copyBox.width - EgShowR, copyBox.height),
                    o.pix, 13, new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleLeft);
                if (Gui.Button(new Rect(copyBox.xMax - 132f, copyBox.y + 4f, 126f, 32f), "Copiar código", Gui.PanelLight, 14, false))
                { GUIUtility.systemCopyBuffer = o.pix; Toast("PIX", "código copiado", PassGold); }
                // Repeat cycles from 0 to 4 at two units per second, so truncating it gives 0 to 3
                // dots, changing every half second.
                float dots = Mathf.Repeat(Time.unscaledTime * 2f, 4f);
                Gui.Text(new Rect(card.x, copyBox.yMax + FarCell, card.width, 24f), "Aguardando o pagamento" + new string('.', (int)dots) + "   (libera sozinho quando o PIX cair)",
                    15, new Color(0.6f, 1f, 0.7f), TextAnchor.MiddleCenter, 1);
            }
            if (Gui.GlassClose(new Rect(card.xMax - 56f, card.y + FarCell, GlHalf, GlHalf)))
            {
                if (o.qr != null) Destroy(o.qr);
                shopOrder = null;
            }
        }

        void DrawShopError(Rect full)
        {
            // The latest error shows for 4 seconds after shopErrAt and then hides; shopErr itself
            // is not cleared.
            if (shopErr == null || Time.unscaledTime - shopErrAt > 4f) return;
            Rect er = new Rect(full.center.x - 300f, full.yMax - 70f, 600f, 44f);
            Gui.RoundRect(er, new Color(0.35f, 0.08f, 0.06f, 0.9f), 14f);
            Gui.Text(er, shopErr, 16, Color.white, TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Shows the player's name plate in the founder style, the perk list and a buy area. That
        /// area depends on whether the pack is owned and on the server's test flag.
        /// </summary>
        void DrawFounderTab(Rect body, Vector2 mouse)
        {
            Gui.GlassInset(body, 20f);
            bool owned = ShopHas("founder");
            Titles.VoxelText(new Rect(body.x, body.y + CorruptDonutOuter, body.width, 50f), "PACOTE DE FUNDADOR", 34, PassGold, 1f, 3, TextAnchor.MiddleCenter, false);
            Gui.Text(new Rect(body.x, body.y + 96f, body.width, 24f), "Apoie o Draziland desde o começo. Tudo só visual: nada que dê vantagem.", 16, Gui.GlassSub, TextAnchor.MiddleCenter);
            // An empty character name falls back to a generic hero label.
            string who = string.IsNullOrEmpty(Save.charName) ? "Herói" : Save.charName;
            Rect showRect = new Rect(body.center.x - CpFieldR, body.y + 150f, 640f, 170f);
            Gui.RoundRect(showRect, new Color(0f, 0f, 0f, 0.3f), 18f);
            // Loc.Suspend is switched on only around the plate and then restored to whatever it
            // was before.
            bool loc = Loc.Suspend; Loc.Suspend = true;
            Titles.Plate(new Vector2(showRect.center.x, showRect.center.y + 40f), who, NameStyles.Col(8), FounderTitle, 1f, 34, false);
            Loc.Suspend = loc;
            string[] perks = { "Título lendário  “Fundador de Draziland”", "Estilo de nome exclusivo  “Fundador”  (dourado e azul, animado)",
                "Seu nome nos créditos do site game.example", "Acesso imediato a todos os testes (Closed Alpha, Beta e testes)" };
            for (int i = 0; i < perks.Length; i++)
                Gui.Text(new Rect(body.center.x - 300f, showRect.yMax + 30f + i * ExploreCell, 600f, 28f), "◆   " + perks[i], 17, Color.white, TextAnchor.MiddleLeft, 1);
            Rect buy = new Rect(body.center.x - HeroRaidDrop, showRect.yMax + 172f, CpFieldR, 56f);
            if (owned) Gui.Text(buy, "✔  Você é Fundador. Obrigado!", 20, new Color(0.5f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
            else if (WorldNet.Online && shopServerTest) Gui.MenuButton(buy, "Em breve", null, 0, 20);  // loja test OFF (server toggle)
            else if (Gui.MenuButton(buy, "Comprar no site", "star", 4, 20)) Application.OpenURL("https://game.example/#perfil");
            // The hint line appears whenever the pack isn't owned, including in test mode.
            if (!owned) Gui.Text(new Rect(body.x, buy.yMax + 10f, body.width, 22f), "a compra é feita no seu perfil em game.example (PIX, cartão e PayPal)", 13, Gui.GlassHint, TextAnchor.MiddleCenter);
        }
    }
}
