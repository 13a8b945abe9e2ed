/*
 * Drives two parts of the world screen. The first is the community forum: a form for writing a new
 * topic, and a scrollable list of posts with delete buttons. The second is companions. It spawns
 * the local pet, decides and toggles mounting, stores mount colours in Save, and buys mounts. It
 * writes the local appearance for the network and mirrors remote players' pets, mounts and swords.
 * It also renders an off-screen preview stage. The shared state is Save, myPet/myMount, the
 * remotePets/remotePetKey maps keyed by remote id, and compPreviewKey. Setting compPreviewKey to
 * int.MinValue makes the next UpdateCompanionPreview rebuild the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws the new-topic form for commCur and sends it when "Publicar" is pressed. "Cancelar"
        /// goes back to view 1, closes the item picker and clears keyboard focus before returning,
        /// so nothing else is drawn that frame.
        /// </summary>
        void DrawCommunityNewTopic(Rect b)
        {
            // The id is read once into a local, so the send lambda below writes the community that
            // was shown when the form was drawn.
            var com = commCur; int cid = com.id;
            if (Gui.Button(new Rect(b.x, b.y + 4, 140, 40), "‹ Cancelar", Gui.PanelLight, 15)) { commView = 1; commPicker = false; GUIUtility.keyboardControl = 0; return; }
            Gui.Text(new Rect(b.x + 156, b.y + 8, 200, 30), "Novo tópico", 22, Color.white, TextAnchor.UpperLeft, 1);
            UText(new Rect(b.x + 330, b.y + 12, b.width - 340, 24), com.name, 16, Color.Lerp(RGB(com.color), Color.white, 0.4f), TextAnchor.UpperLeft);
            float yy = b.y + 64f;
            Gui.Text(new Rect(b.x, yy + 10, 80, 22), "Título", 15, Gui.GlassSub);
            commTopicNewTitle = Gui.Field(new Rect(b.x + 80, yy, b.width - 200, 42), commTopicNewTitle, CommTitleMaxC, false, "CommTitle");
            // The counter treats a null title as empty and shows the length against CommTitleMaxC.
            Gui.Text(new Rect(b.xMax - 110, yy, 110, 42), (commTopicNewTitle ?? "").Length + " / " + CommTitleMaxC, 12, Gui.GlassHint, TextAnchor.MiddleCenter);
            yy += 56;
            Gui.Text(new Rect(b.x, yy + 10, 80, 22), "Texto", 15, Gui.GlassSub);
            // The text area drops from 300 to 150 high while the picker is open, which leaves room
            // for the picker drawn at the bottom.
            float hh = commPicker ? 150 : 300;
            commTopicNewText = CommArea(new Rect(b.x + 80, yy, b.width - 80, hh), commTopicNewText, 1000, "CommTopicText");
            yy += hh + 6;
            Gui.Text(new Rect(b.xMax - 120, yy, 120, 20), (commTopicNewText ?? "").Length + " / " + 1000, 12, Gui.GlassHint, TextAnchor.UpperRight);
            yy += 22f;
            // CommExtras returns the text, possibly changed, under the same 1000-character limit
            // as the area above it.
            commTopicNewText = CommExtras(new Rect(b.x + 80, yy, b.width - 280, 34), commTopicNewText, 1000);
            if (Gui.Button(new Rect(b.xMax - 180, yy - 4, 180, 46), "Publicar", Gui.Accent, 18))
            {
                // Validation runs on trimmed copies. For example, "  ab " becomes "ab", which has
                // length 2 and is rejected. An empty body is rejected next. Only when both pass is
                // anything sent.
                string t = (commTopicNewTitle ?? "").Trim(), x = (commTopicNewText ?? "").Trim();
                if (t.Length < 3) CommNote("O título precisa de pelo menos 3 letras.");
                else if (x.Length == 0) CommNote("Escreva alguma coisa no tópico.");
                else
                {
                    // Local topic state is reset before sending: no posts, page 0, topic id 0, and
                    // the new title. commOpeningTopic is raised, so the list starts empty.
                    commOpeningTopic = true; commPosts.Clear(); commPostPage = 0; commTopicId = 0; commTopicTitle = t;
                    WorldNet.I.SendSocial(107, w =>
                    {
                        // The field order is community id, title, then text. Whatever reads this
                        // message must read the fields in the same order.
                        w.Write(cid); w.Write(t); w.Write(x); // o texto por último (pode ser grande)
                    });
                    commPicker = false; GUIUtility.keyboardControl = 0;
                }
            }
            yy += 50;
            // The picker takes all the height left down to the bottom of b.
            if (commPicker) commTopicNewText = CommItemPicker(new Rect(b.x + 80, yy, b.width - 80, b.yMax - yy), commTopicNewText, 1000);
            else Gui.Para(new Rect(b.x + 80, yy, b.width - 80, 60), "Dica: o dono da comunidade pode fixar o tópico no topo. Respostas aparecem do mais antigo para o mais novo.", 14, Gui.GlassHint);
        }
        /// <summary>
        /// Works in two passes over commPosts. The first pass converts each text with PostRich and
        /// measures its height, so the scroll content height is known before GUI.BeginScrollView.
        /// The second pass draws the rows. A row is max(24, text height) + 48 for the header, and
        /// rows are spaced 8 apart. For example, text 60 high gives a 108 row and advances y by
        /// 116.
        /// </summary>
        void DrawCommPosts(Rect area, int cid, int tid)
        {
            GUIStyle st = CommPostStyle();
            float rowW = area.width - 20; float w = rowW - 32;
            // The rich strings are kept per post so PostRich runs once per post per call, and the
            // draw pass reuses the exact text it measured.
            string[] rich = new string[commPosts.Count]; float[] rowH = new float[commPosts.Count]; float total = 0;
            for (int i = 0; i < commPosts.Count; i++)
            {
                rich[i] = PostRich(commPosts[i].text);
                rowH[i] = Mathf.Max(24, st.CalcHeight(Gui.Tmp(rich[i]), w)) + 48f; total += rowH[i] + 8;
            }
            // The content is never shorter than the area, so a short list still fills the scroll
            // view.
            Rect content = new Rect(0, 0, rowW, Mathf.Max(area.height, total));
            commPostScroll = GUI.BeginScrollView(area, commPostScroll, content);
            float y = 0; Event e = Event.current; bool saved = Loc.Suspend;
            for (int i = 0; i < commPosts.Count; i++)
            {
                var p = commPosts[i]; Rect r = new Rect(0, y, rowW, rowH[i]);
                // Only the first post of page 0 counts as the topic starter. It is highlighted and
                // never gets a delete button.
                bool starter = commPostPage == 0 && i == 0;      // o “OP” do tópico
                Gui.GlassRow(r, r.Contains(e.mousePosition), starter);
                Gui.GlassAvatar(new Rect(r.x + 12, r.y + 8, 28, 28), p.author);
                UText(new Rect(r.x + 50, r.y + 8, r.width - 300, 24), p.author + (p.author == Save.charName ? "  " + Loc.T("(você)") : ""), 15, Gui.Electric, TextAnchor.UpperLeft, 1);
                // When the delete button is shown, the date box narrows from 236 to 150 so it does
                // not overlap the button.
                Gui.Text(new Rect(r.xMax - 250, r.y + 8, p.canDel && !starter ? 150 : 236, 24), CommDate(p.when), 12, Gui.GlassHint, TextAnchor.UpperRight);
                if (p.canDel && !starter)
                {
                    // The post id and current page are copied at draw time and sent with the
                    // request. The page is written as a ushort.
                    int pid = p.id; int page = commPostPage;
                    if (Gui.Button(new Rect(r.xMax - 92, r.y + 6, 80, 28), "Apagar", new Color(.3f, .12f, .12f, .95f), 12))
                    {
                        // commOpeningTopic is raised on delete, just as it is when publishing.
                        commOpeningTopic = true;
                        WorldNet.I.SendSocial(110, w => { w.Write(cid); w.Write(tid); w.Write(pid); w.Write((ushort)page); });
                    }
                }
                // Loc.Suspend is on only while the post body is drawn. It goes back to the value
                // saved before the loop, both after each row and again after the loop.
                Loc.Suspend = true;
                Gui.Crisp(new Rect(r.x + 16, r.y + 40, w, rowH[i] - 48), rich[i], st);
                Loc.Suspend = saved;
                y += rowH[i] + 8;
            }
            Loc.Suspend = saved;
            // "Carregando..." is drawn inside the scroll view whenever the list is empty.
            if (commPosts.Count == 0) Gui.Text(new Rect(0, 16, rowW, 26), "Carregando...", 15, Gui.GlassHint, TextAnchor.UpperCenter);
            GUI.EndScrollView();
        }

        /// <summary>
        /// Always destroys the current pet first. A new one is made only when a player exists and
        /// Save.pet is a non-negative index contained in Save.pets. It spawns 1.2 units behind the
        /// player's facing and 0.2 units up. UpdateCompanions calls this again whenever myPet is
        /// null.
        /// </summary>
        void RefreshPet()
        {
            if (myPet != null) UnityEngine.Object.Destroy(myPet.gameObject);
            myPet = null;
            if (player == null || Save.pet < 0 || !Save.pets.Contains(Save.pet)) return;
            Vector3 at = player.transform.position - player.facing * 1.2f + Vector3.up * 0.2f;
            myPet = PetFollower.Create(root, player, Save.pet, Save.petAcc, at);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails sets why and returns false. A
        /// ground mount must be owned. A flying mount must be owned and level 50 must be reached.
        /// So an unowned flying mount reports "ainda não está disponível" rather than the buy
        /// message. Place checks (dungeon, boat, swimming, sitting, dead, tavern) come last.
        /// </summary>
        bool CanMount(out string why)
        {
            why = "";
            if (Save.level < AscMax) { why = "Montarias liberam no nível " + AscMax; return false; }
            if (Save.mount < 0) { why = "Escolha uma montaria (P)"; return false; }
            if (!Companions.IsFlying(Save.mount) && !MountOwned(Save.mount))
            { why = "Compre esta montaria no Mestre de Estábulo (P)"; return false; }
            if (Companions.IsFlying(Save.mount))
            {
                if (!MountOwned(Save.mount)) { why = "Esta montaria ainda não está disponível"; return false; }
                if (Save.level < 50) { why = "Montarias voadoras liberam no nível " + 50; return false; }
            }
            if (inDungeon) { why = "Não dá para montar na masmorra"; return false; }
            if (onBoat || player == null || player.swimming || player.sitting || dead) { why = "Agora não"; return false; }
            if (curTavern != null) { why = "Dentro de casa, não!"; return false; }
            return true;
        }
        /// <summary>
        /// Dismounts if either the rig exists or the mounted flag is set, so a leftover flag is
        /// cleared as well. When CanMount fails, why is shown as floating text above the player.
        /// Otherwise the rig is attached and the burst and ring play, the ring using the mount's
        /// detail colour. ApplyStats(false) runs on both the mount and dismount paths.
        /// </summary>
        void ToggleMount()
        {
            if (player == null) return;
            if (myMount != null || player.mounted) { Dismount(); return; }
            string why;
            if (!CanMount(out why)) { Fx.Text(why, player.transform.position + Vector3.up * GainLife, new Color(1f, RollTime, 0.6f), 0.9f, 1.2f); return; }
            myMount = AttachMyMount();
            var col = Companions.Mount(Save.mount).detail;
            Fx.Burst(player.transform.position + Vector3.up * 0.6f, new Color(0.9f, 0.9f, 0.95f), 24, 5f, 0.2f, .6f, 4f, .6f);
            Fx.Ring(player.transform.position, 0.4f, col, 24, 6f, 0.15f, .2f, .4f);
            Sfx.Play(Snd.Blink, 0.6f, 0.8f, 0.06f);
            ApplyStats(false);
        }
        void Dismount()
        {
            // myMount is set to null whether or not a rig was there. Only the Remove call depends
            // on the null check.
            if (myMount != null) myMount.Remove(); myMount = null;
            if (player != null)
            {
                player.mounted = false; player.mountSeat = 0f;
                Fx.Burst(player.transform.position + Vector3.up * 0.6f, new Color(0.9f, 0.9f, 0.95f), 16, 4f, 0.18f, .5f, 4f, .6f);
                ApplyStats(false);
            }
        }
        /// <summary>
        /// Returns -1 when the colour array is missing or m is outside it. Otherwise the stored
        /// value is filtered through ValidCoat. MountManeOf works the same way for manes.
        /// </summary>
        int MountCoatOf(int m)
        {
            if (Save.mountCoat == null || m < 0 || m >= Save.mountCoat.Length) return -1;
            return MountCoats.ValidCoat(Save.mountCoat[m]);
        }
        int MountManeOf(int m)
        {
            if (Save.mountMane == null || m < 0 || m >= Save.mountMane.Length) return -1;
            return MountCoats.ValidMane(Save.mountMane[m]);
        }
        /// <summary>
        /// Never shrinks. The same array comes back when it already holds n entries. Otherwise old
        /// values are copied and new slots are set to -1. For example, [2,5] with n=4 gives
        /// [2,5,-1,-1].
        /// </summary>
        static int[] Grow(int[] a, int n)
        {
            if (a != null && a.Length >= n) return a;
            int[] b = new int[n];
            for (int i = 0; i < n; i++) b[i] = (a != null && i < a.Length) ? a[i] : -1;
            return b;
        }
        /// <summary>
        /// int.MinValue for coat or mane means that part stays unchanged. Both arrays are grown to
        /// Mounts.Length first so index m can be written. The save is written and the preview key
        /// is reset. If the player is riding mount m right now, the rig is rebuilt so the new
        /// colours show at once.
        /// </summary>
        void SetMountColors(int m, int coat, int mane)
        {
            int n = Companions.Mounts.Length;
            Save.mountCoat = Grow(Save.mountCoat, n);
            Save.mountMane = Grow(Save.mountMane, n);
            if (coat != int.MinValue) Save.mountCoat[m] = MountCoats.ValidCoat(coat);
            if (mane != int.MinValue) Save.mountMane[m] = MountCoats.ValidMane(mane);
            WorldSave.Save();
            compPreviewKey = int.MinValue;
            if (myMount != null && player != null && player.mounted && Save.mount == m)
            {
                myMount.Remove(); myMount = AttachMyMount();
            }
        }
        /// <summary>
        /// A negative Save.mount is clamped to 0 before the rig is attached.
        /// </summary>
        MountRig AttachMyMount()
        {
            int m = Mathf.Max(0, Save.mount);
            return MountRig.Attach(player, m, MountCoatOf(m), MountManeOf(m));
        }
        /// <summary>
        /// Returns true without charging if the mount is already owned. It returns false if gold is
        /// short, or if the mount flies and the level is under 50. Ownership is a bit per index in
        /// flyMounts or groundMounts: m=3 sets bit 8. A rider without a sword is dismounted, then m
        /// is selected and saved.
        /// </summary>
        bool BuyMount(int m)
        {
            var d = Companions.Mount(m);
            if (MountOwned(m)) return true;
            if (Save.gold < d.price) return false;
            if (d.fly && Save.level < 50) return false;
            Save.gold -= d.price;
            if (d.fly) Save.flyMounts |= (1 << m); else Save.groundMounts |= (1 << m);
            if (player != null && player.mounted && mySword == null) Dismount();
            Save.mount = m; WorldSave.Save();
            Fx.Banner("NOVA MONTARIA!", d.name + "  •  aperte N para invocar", Gui.Accent, 2.2f);
            Sfx.Play(Snd.Victory, 0.6f, 1.2f);
            compPreviewKey = int.MinValue;
            return true;
        }
        /// <summary>
        /// Multiplies moveMult and damageTakenMult in place, so calling it twice without resetting
        /// them compounds the effect. It does nothing unless the player is mounted with a valid
        /// mount and no sword.
        /// </summary>
        void ApplyMountStats()
        {
            if (player == null || !player.mounted || Save.mount < 0 || mySword != null) return;
            var d = Companions.Mount(Save.mount);
            player.moveMult *= d.speed;
            if (d.variant == 1) player.damageTakenMult *= RiftClose; // escamas reforçadas
        }

        /// <summary>
        /// Zeroes the holder rotation so the renderer bounds are measured axis-aligned. It then
        /// combines every renderer's bounds and scales the model so its largest side equals size.
        /// The 0.05 floor keeps the divisor above zero. For example, a largest side of 2 with size
        /// 0.95 gives k = 0.475. The holder rotation is restored at the end.
        /// </summary>
        void FitPreview(Transform t, float size, float centerY)
        {
            var qh = compHolder.rotation;
            compHolder.rotation = Quaternion.identity;
            t.localScale = Vector3.one; t.localPosition = Vector3.zero;
            var rs = t.GetComponentsInChildren<Renderer>();
            if (rs.Length > 0)
            {
                Bounds b = rs[0].bounds;
                for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
                float k = size / Mathf.Max(0.05f, Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)));
                // The bounds were measured at scale 1 and position zero, so the centre in holder
                // space times k is where the centre lands after scaling. Subtracting it centres
                // the model horizontally and puts it at centerY.
                Vector3 ls = compHolder.InverseTransformPoint(b.center) * k;
                t.localScale = Vector3.one * k;
                t.localPosition = new Vector3(-ls.x, centerY - ls.y, -ls.z);
            }
            compHolder.rotation = qh;
        }
        /// <summary>
        /// Runs each frame. P toggles the companion panel only when no text field has focus and
        /// chat, dialog and menu are closed. Opening the panel hides the other panels and
        /// preselects the current pet or mount, at least 0. The player is dismounted automatically
        /// on blocking states unless a sword is out. A missing rig is re-attached while mounted,
        /// and a missing owned pet is respawned.
        /// </summary>
        void UpdateCompanions()
        {
            if (player == null) return;
            bool canType = !petNameFocused && !CartTyping && !TalkTyping;
            if (InputUtil.KeyDown(AVKey.P) && !chatOpen && dialog == null && !menuOpen && canType)
            {
                showCompanions = !showCompanions;
                if (showCompanions) { showInv = showTree = showMap = showChar = showCart = showShopView = false; compSel = compTab == 0 ? Mathf.Max(0, Save.pet) : Mathf.Max(0, Save.mount); }
            }
            if (mySword == null && player.mounted && (player.Busy || player.swimming || player.sitting || onBoat || inDungeon || dead || curTavern != null)) Dismount();
            if (player.mounted && myMount == null && mySword == null) myMount = AttachMyMount();
            if (myPet == null && Save.pet >= 0 && Save.pets.Contains(Save.pet)) RefreshPet();
        }
        void WriteCompanionApp(BinaryWriter w)
        {
            // Writes -1 when the selected pet is not owned.
            w.Write((short)(Save.pet >= 0 && Save.pets.Contains(Save.pet) ? Save.pet : -1));
            w.Write((byte)Mathf.Clamp(Save.petAcc, 0, 255));
            // A mount is reported only while the player is mounted without a sword; otherwise -1
            // is sent. Values of 6 or more are written as 0.
            int mt = player != null && player.mounted && mySword == null ? Save.mount : -1;
            w.Write((sbyte)(mt >= 6 ? 0 : mt));
        }
        void WriteMountLookApp(BinaryWriter w)
        {
            // Same mount rule as above. Coat and mane go out as bytes through MountCoats.ToByte,
            // with -1 when there is no mount.
            int mt = player != null && player.mounted && mySword == null ? Save.mount : -1;
            w.Write((sbyte)mt);
            w.Write(MountCoats.ToByte(mt >= 0 ? MountCoatOf(mt) : -1));
            w.Write(MountCoats.ToByte(mt >= 0 ? MountManeOf(mt) : -1));
        }
        void SyncRemoteCompanions(WorldNet.Remote rm)
        {
            Fighter f = rm.f; if (f == null) return;
            // The key packs pet and accessory as pet*100+acc. For example, pet 3 with accessory 7
            // gives 307, and no pet gives -1. The remote's follower is rebuilt when the follower
            // is missing or the key differs.
            int key = rm.pet < 0 ? -1 : rm.pet * 100 + rm.petAcc;
            PetFollower pf; remotePets.TryGetValue(rm.id, out pf);
            int oldKey; remotePetKey.TryGetValue(rm.id, out oldKey);
            if (pf == null || oldKey != key)
            {
                if (pf != null) UnityEngine.Object.Destroy(pf.gameObject);
                remotePets.Remove(rm.id);
                if (rm.pet >= 0) { pf = PetFollower.Create(root, f, rm.pet, rm.petAcc, f.transform.position - f.facing + Vector3.up * 0.2f); remotePets[rm.id] = pf; }
                remotePetKey[rm.id] = key;
            }
            // Pets need only the fighter, but sword and mount rigs are looked up under the model,
            // so nothing below runs without one.
            if (f.model == null) return;
            var sw = f.model.root.GetComponentInChildren<SwordRig>();
            // A sword and a mount are never shown together. With the sword on, any mount rig is
            // removed, and the sword is rebuilt if model, colour, glow or aura differ. Otherwise
            // the sword is removed and the mount is rebuilt on any index, coat or mane change, or
            // removed when the mount is -1.
            if (rm.swordOn)
            {
                var mrDown = f.model.root.GetComponentInChildren<MountRig>();
                if (mrDown != null) mrDown.Remove();
                if (sw != null && (sw.model != rm.swordModel || sw.color != rm.swordColor || sw.glowLv != rm.swordGlow || sw.auraLv != rm.swordAura)) { sw.Remove(); sw = null; }
                // The static material and halo are set before every Attach, as in the sword
                // preview.
                if (sw == null) { SwordRig.AddMat = PoolMat(); SwordRig.Halo = HaloSprite(); SwordRig.Attach(f, rm.swordModel, rm.swordColor, rm.swordGlow, rm.swordAura); }
            }
            else
            {
                if (sw != null) sw.Remove();
                var mr = f.model.root.GetComponentInChildren<MountRig>();
                if (mr != null && rm.mount >= 0 && (mr.index != rm.mount || mr.coat != rm.mountCoat || mr.mane != rm.mountMane)) { mr.Remove(); mr = null; }
                if (rm.mount >= 0 && mr == null) MountRig.Attach(f, rm.mount, rm.mountCoat, rm.mountMane);
                else if (rm.mount < 0 && mr != null) mr.Remove();
            }
        }
        /// <summary>
        /// Destroys the remote's pet, if any, and drops both map entries for that id.
        /// </summary>
        void ForgetRemoteCompanions(uint id)
        {
            PetFollower pf;
            if (remotePets.TryGetValue(id, out pf) && pf != null) UnityEngine.Object.Destroy(pf.gameObject);
            remotePets.Remove(id); remotePetKey.Remove(id);
        }
        void ClearCompanions()
        {
            if (myPet != null) UnityEngine.Object.Destroy(myPet.gameObject);
            // myMount is only cleared here. Remove is not called on it.
            myPet = null; myMount = null;
            foreach (var kv in remotePets) if (kv.Value != null) UnityEngine.Object.Destroy(kv.Value.gameObject);
            remotePets.Clear(); remotePetKey.Clear();
            showCompanions = false;
            // The texture is released before it is destroyed. The stage references are set to
            // null, so the next EnsureCompanionStage builds a new stage.
            if (compRT != null) { compRT.Release(); UnityEngine.Object.Destroy(compRT); }
            compRT = null; compStage = null; compCam = null; compPreviewKey = int.MinValue;
        }
        void DrawPetName()
        {
            // The label height is 0.5 for pets of kind 0 and 0.9 otherwise. The label is skipped
            // when the point is closer than 0.5 in front of the camera or farther than
            // CorruptDonutOuter.
            if (myPet == null || string.IsNullOrEmpty(Save.petName) || cam == null || InputLocked) return;
            Vector3 sp = myPet.transform.position + Vector3.up * (myPet.def.kind == 0 ? 0.5f : 0.9f);
            Vector3 s = cam.WorldToScreenPoint(sp);
            if (s.z < 0.5f || s.z > CorruptDonutOuter) return;
            // Screen y is flipped and both axes are divided by Gui.Scale to get GUI coordinates.
            Vector2 gp = new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale);
            Gui.Text(new Rect(gp.x - 100, gp.y - 12, 200, 22), Save.petName, 14, new Color(1f, 0.92f, 0.75f), TextAnchor.MiddleCenter, 1);
        }


        /// <summary>
        /// Builds the preview stage once. It sits at y -420 with its own disabled camera, a point
        /// light and a floor slab. The camera draws into a 640×520 texture with a 16-bit depth
        /// buffer, only when UpdateCompanionPreview calls Render.
        /// </summary>
        void EnsureCompanionStage()
        {
            if (compStage != null) return;
            compStage = new GameObject("CompanionStage").transform;
            compStage.SetParent(root, false);
            compStage.position = new Vector3(SurvY, -420f, SurvY);
            compHolder = VoxelFactory.Pivot(compStage, Vector3.zero, "Holder");
            var camGo = new GameObject("CompanionCam");
            camGo.transform.SetParent(compStage, false);
            compCam = camGo.AddComponent<Camera>();
            compCam.enabled = false;
            compCam.clearFlags = CameraClearFlags.SolidColor;
            compCam.backgroundColor = new Color(0.09f, 0.10f, 0.16f, 1);
            compCam.fieldOfView = 32f; compCam.nearClipPlane = 0.05f; compCam.farClipPlane = TunnelCeil;
            compRT = new RenderTexture(640, 520, 16) { name = "CompanionRT" };
            compCam.targetTexture = compRT;
            var ld = new GameObject("CompanionLight");
            ld.transform.SetParent(compStage, false);
            ld.transform.localPosition = new Vector3(-1.5f, 2.5f, GalHAz0);
            var l = ld.AddComponent<Light>();
            l.type = LightType.Point; l.range = 10f; l.intensity = 2.4f; l.color = new Color(1f, .95f, .86f);
            VoxelFactory.Cube(compStage, new Vector3(0, -0.05f, 0), new Vector3(3.2f, .1f, 3.2f), new Color(0.2f, 0.24f, 0.32f), false, false);
        }

        void UpdateCompanionPreview()
        {
            EnsureCompanionStage();
            // The key folds in everything that changes the preview, so the model is rebuilt only
            // when the key differs. For example, tab 1, mount 2, coat 4, mane -1 gives 700000 +
            // 2000 + 5*30 + 0 = 702150.
            int key = compTab == 2 && flyPrevWing >= 0 ? 400000 + flyPrevWing * 1000 + Save.look.hairStyle * 10 + Save.look.outfitStyle :
                compTab == 2 ? 300000 + swordPrevModel * 1000 + Save.swordColor * 100 + swordPrevGlow * 10 + swordPrevAura :
                compTab == 1 ? 700000 + compSel * 1000 + (MountCoatOf(compSel) + 1) * 30 + (MountManeOf(compSel) + 1) : (compTab * 100000 + compSel * 100 + (compTab == 0 && Save.pet == compSel ? Save.petAcc : 0));
            if (key != compPreviewKey)
            {
                compPreviewKey = key;
                // Children are destroyed from last to first before the new model is built under
                // the holder.
                for (int i = compHolder.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(compHolder.GetChild(i).gameObject);
                if (compTab == 0)
                {
                    var p = PetFollower.Create(compHolder, null, compSel, Save.pet == compSel ? Save.petAcc : 0, compHolder.position);
                    p.preview = true;
                    FitPreview(p.transform, 0.95f, 0.32f);
                    compCam.transform.localPosition = new Vector3(0, 0.9f, -3.2f);
                    compCam.transform.localRotation = Quaternion.Euler(12, 0, 0);
                }
                else if (compTab == 2 && flyPrevWing >= 0)
                {
                    var look = Save.look.Clone();
                    // The wing preview dresses a clone of the look, so Save.look itself is not
                    // changed.
                    EpicGear.Wear(look, flyPrevWing, EpicSlot.Back);
                    var fg = new GameObject("VitrineAsas"); fg.transform.SetParent(compHolder, false);
                    fg.transform.localPosition = new Vector3(0, 0.05f, 0);
                    // o boneco do jogador, com as asas de verdade — não a miniatura
                    VoxelFactory.BuildCharacter(fg.transform, look, Gui.Accent);
                    foreach (var ef in fg.GetComponentsInChildren<EpicFx>()) ef.preview = true;
                    compCam.farClipPlane = 20f;
                    compCam.transform.localPosition = new Vector3(0, 1.45f, -6.2f);
                    compCam.transform.localRotation = Quaternion.Euler(6, 0, 0);
                }
                else if (compTab == 2)
                {
                    SwordRig.AddMat = PoolMat(); SwordRig.Halo = HaloSprite();
                    var sw = SwordRig.Preview(compHolder, swordPrevModel, Save.swordColor, swordPrevGlow, swordPrevAura);
                    sw.transform.localPosition = new Vector3(0, -0.6f, 0);
                    compCam.farClipPlane = 30f;
                    compCam.transform.localPosition = new Vector3(0, 3.6f, -9.5f);
                    compCam.transform.localRotation = Quaternion.Euler(16, 0, 0);
                }
                else
                {
                    var mr = MountRig.Preview(compHolder, compSel, MountCoatOf(compSel), MountManeOf(compSel));
                    // Only ground mounts are refit. Flying mounts keep the scale MountRig.Preview
                    // gives them.
                    if (!Companions.IsFlying(compSel)) FitPreview(mr.transform, 2.9f, 0.75f);
                    compCam.transform.localPosition = new Vector3(0, 1.6f, -5.4f);
                    compCam.transform.localRotation = Quaternion.Euler(10, 0, 0);
                }
            }
            // Uses unscaled time, so the model keeps turning at 32 degrees per second while the
            // game is paused. The camera renders on every call.
            compHolder.localRotation = Quaternion.Euler(0, 200 + Time.unscaledTime * 32f, 0);
            compCam.Render();
        }
    }
}
