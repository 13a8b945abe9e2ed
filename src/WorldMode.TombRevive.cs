/*
 * Handles the tomb-and-revive flow in a networked world and builds the sky rune table. Tomb
 * messages from peers, keyed by sender id, create, move or remove a local entry that holds a
 * position, a name, a built GameObject and an Interactable; using that interactable sets
 * revivingId and reviveT, and ReviveTombsAround relays a packet to each peer whose tomb lies
 * inside a flat radius. When this client is dead and revivable, an incoming relay calls ReviveAt,
 * which respawns the player at its own tomb, clears that tomb and broadcasts its removal;
 * GiveUpAndRespawn is the other way out. The rune-table part builds static blocks plus a spinning
 * floating rune under skyRoot, emits rune words while the player is near, and runs an intro
 * coroutine before showing the runecraft UI.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Reads one tomb message from peer from: a bool, then three floats for the position, in
        /// that order. A false flag removes that peer's tomb; a true one creates it or moves it.
        /// </summary>
        void OnTombBroadcast(uint from, BinaryReader r)
        {
            bool exists = r.ReadBoolean();
            // The three floats are read before the flag is checked, so a removal message is
            // consumed to the same length as a placement.
            var p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            if (!exists)
            {
                // Only ever delete the tomb of whoever actually left.
                RemoveTomb(from);
                return;
            }
            if (tombs.TryGetValue(from, out Tomb old))
            {
                // A repeat message that lands within about 0.7 units of the existing tomb (squared
                // distance under 0.5) is ignored, so the stone, light and interactable aren't
                // rebuilt; a shift of 0.6 gives 0.36 and returns here, while a shift of 1 tears
                // the old tomb down before the new one is built.
                if ((old.pos - p).sqrMagnitude < 0.5f) return;
                RemoveTomb(from);
            }
            string who = RemoteName(from);
            var t = new Tomb { pos = p, name = who, go = BuildTomb(p, who) };
            uint capId = from;
            // available lets the prompt work only while revivingId is zero, so one revive runs at
            // a time; use records this peer's id in revivingId and restarts reviveT at zero.
            t.it = new Interactable
            {
                pos = p,
                radius = 3f,
                prompt = "Reviver " + who + " (segure perto do túmulo)",
                available = () => revivingId == 0,
                use = () => { revivingId = capId; reviveT = 0f; Fx.Text("Revivendo...", p + Vector3.up * 2.6f, new Color(1f, 0.92f, 0.55f), 0.7f, 1.6f); Sfx.Play(Snd.Rune, 0.7f, 1.3f, 0.06f); }
            };
            // The interactable goes into the shared interactables list and the Tomb into tombs
            // under the sender id; RemoveTomb undoes both, plus the GameObject.
            interactables.Add(t.it);
            tombs[from] = t;
        }

        void RemoveTomb(uint id)
        {
            // An id with no tomb returns with no effect, so a removal for an unknown or already
            // removed peer is ignored.
            if (!tombs.TryGetValue(id, out Tomb t)) return;
            if (t.go != null) Destroy(t.go);
            if (t.it != null) interactables.Remove(t.it);
            tombs.Remove(id);
        }

        void OnReviveRelay(uint from)
        {
            // Acts only while the local player is dead, still revivable and has a tomb. ReviveAt
            // and GiveUpAndRespawn both clear canBeRevived, so a relay that arrives after either
            // is dropped here.
            if (!dead || !canBeRevived || myTomb == null) return;
            ReviveAt(myTomb.pos, RemoteName(from));
        }

        public void ReviveTombsAround(Vector3 center, float radius)
        {
            // Without a WorldNet instance nothing is sent and no chat line is posted. The tombs
            // dictionary itself is never changed by this method.
            if (WorldNet.I == null) return;
            foreach (var kv in tombs)
                if (Combat.Flat(kv.Value.pos - center).magnitude <= radius)
                {
                    // The relay goes to the tomb's owner, the dictionary key, and one chat line is
                    // added for each tomb inside the radius.
                    WorldNet.I.SendRelay(kv.Key, Pack(72));
                    AddChat("Sistema", "O Renascer trouxe " + kv.Value.name + " de volta!", new Color(1f, 0.92f, 0.55f));
                }
        }

        /// Bring ME back at the tomb.
        void ReviveAt(Vector3 pos, string by)
        {
            // Both flags are cleared first, so OnReviveRelay ignores any further relay for this
            // death.
            dead = false;
            canBeRevived = false;
            if (player != null)
            {
                // The old body is taken out of fighters before it is destroyed, so the list holds
                // no destroyed entry. SpawnPlayer must leave a new player behind, because the
                // lines after it use player directly.
                fighters.Remove(player);
                Destroy(player.gameObject);
            }
            // The new body appears 0.3 units above the tomb position and gets half health with 2.5
            // of invulnerability; with maxHp 200 it comes back at 100.
            SpawnPlayer(pos + Vector3.up * 0.3f);
            player.hp = player.maxHp * 0.5f;
            player.invuln = 2.5f;
            // The local tomb is cleared and its removal broadcast, so peers drop their copy and
            // its revive prompt through OnTombBroadcast.
            ClearMyTomb();
            SendTomb(false);
            // The camera's old follow target was just destroyed, so it is pointed at the new body
            // and snapped one unit above it at its current follow distance.
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.SnapTo(player.transform.position + Vector3.up * 1f, CameraRig.I.followDist);
            }
            SupportFx.Recorded(() =>
            {
                SupportFx.Ripples(pos, 3f, new Color(1f, 0.92f, 0.55f), 2, 1.2f);   // the pulse travelling outward
                SupportFx.Glyph(pos + Vector3.up * 3.1f, ReviveCross, new Color(1f, 0.92f, 0.55f), 0.13f, 2.2f);
                // Ten motes at 36 degree steps on a ring of radius 0.6 around the tomb, each
                // rising at 1.6 units per second.
                for (int k = 0; k < 10; k++)
                {
                    float a = k / 10f * Mathf.PI * 2f;
                    Fx.Mote(pos + new Vector3(Mathf.Cos(a) * 0.6f, 0.2f, Mathf.Sin(a) * 0.6f), Vector3.up * 1.6f, Color.white, new Color(1f, 0.92f, 0.55f), 0.07f, 0.9f);
                }
            });
            Sfx.Play(Snd.Victory, 0.8f, 1.2f);
            // The subtitle names the reviver, or uses a generic line when by is null or empty.
            Fx.Banner("REVIVIDO!", string.IsNullOrEmpty(by) ? "de volta à luta" : by + " te trouxe de volta", new Color(1f, 0.92f, 0.55f));
        }

        void GiveUpAndRespawn()
        {
            // canBeRevived is cleared before the tomb is removed, so a revive relay arriving after
            // this point is ignored; the removal is broadcast and then the normal respawn runs.
            canBeRevived = false;
            ClearMyTomb();
            SendTomb(false);
            Respawn();
        }

        GameObject BuildTomb(Vector3 p, string name)
        {
            // Every cube below is placed in local coordinates under this object, so the whole tomb
            // sits at p and RemoveTomb's single Destroy removes all of it, angel and light
            // included.
            var go = new GameObject("Tomb_" + name) { transform = { position = p } };
            var t = go.transform;
            var stone = VoxelFactory.Hex("9a968e");
            var dark = VoxelFactory.Hex("7a766e");
            VoxelFactory.Cube(t, new Vector3(0, 0.08f, 0), new Vector3(1.3f, 0.16f, 1.9f), VoxelFactory.Hex("6a5a48"), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 0.18f, 0.1f), new Vector3(1f, 0.12f, 1.5f), VoxelFactory.Hex("5a9a44"), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 0.55f, -0.75f), new Vector3(0.9f, 0.9f, 0.2f), stone, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 1.0f, -0.75f), new Vector3(0.7f, 0.15f, 0.2f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 0.62f, -0.64f), new Vector3(0.1f, 0.42f, 0.04f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 0.7f, -0.64f), new Vector3(0.3f, 0.1f, 0.04f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0.35f, 0.25f, 0.2f), new Vector3(0.12f, 0.14f, 0.12f), VoxelFactory.Hex("ffffff"), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(-0.3f, 0.25f, 0.45f), new Vector3(0.12f, 0.14f, 0.12f), VoxelFactory.Hex("ff9ab8"), false, false, true, "v");

            // The angel - spread wings.
            var angel = VoxelFactory.Pivot(t, new Vector3(1.1f, 1.7f, -0.2f), "Angel");
            var holy = new Color(0.97f, 0.97f, 1f);
            var halo = new Color(0.86f, 0.9f, 1f);
            VoxelFactory.Cube(angel, new Vector3(0f, -0.15f, 0f), new Vector3(0.42f, 0.7f, 0.32f), holy, true, false, true, "v");     // skirted robe
            VoxelFactory.Cube(angel, new Vector3(0f, -0.55f, 0f), new Vector3(0.52f, 0.2f, 0.4f), halo, true, false, true, "v");      // hem line
            VoxelFactory.Cube(angel, new Vector3(0f, 0.38f, 0f), new Vector3(0.34f, 0.34f, 0.32f), holy, true, false, true, "v");     // head
            VoxelFactory.Cube(angel, new Vector3(0f, 0.48f, 0.02f), new Vector3(0.38f, 0.16f, 0.36f), halo, true, false, true, "v");  // wimple band
            VoxelFactory.Cube(angel, new Vector3(0f, 0.72f, 0f), new Vector3(0.36f, 0.04f, 0.36f), new Color(1f, 0.88f, 0.4f), true, false, true, "v"); // halo disc
            VoxelFactory.Cube(angel, new Vector3(0f, 0.72f, 0f), new Vector3(0.22f, 0.05f, 0.22f), new Color(1f, 0.95f, 0.7f), true, false, true, "v"); // gold at its heart
            // Two small cubes mirrored left and right of the angel's centre line.
            foreach (float side in new[] { -1f, 1f })
                VoxelFactory.Cube(angel, new Vector3(side * 0.12f, -0.05f, 0.2f), new Vector3(0.1f, 0.3f, 0.08f), holy, true, false, true, "v");
            var wingL = VoxelFactory.Pivot(angel, new Vector3(-0.15f, 0.05f, -0.16f), "WingL");
            var wingR = VoxelFactory.Pivot(angel, new Vector3(0.15f, 0.05f, -0.16f), "WingR");
            // Both wings share one cube layout: each x offset is multiplied by dir, so the left
            // wing extends toward negative x and the right toward positive.
            foreach (var (pivot, dir) in new[] { (wingL, -1f), (wingR, 1f) })
            {
                VoxelFactory.Cube(pivot, new Vector3(dir * 0.3f, 0.1f, 0f), new Vector3(0.6f, 0.4f, 0.06f), holy, true, false, true, "v");       // broad feather span
                VoxelFactory.Cube(pivot, new Vector3(dir * 0.55f, 0.3f, 0f), new Vector3(0.3f, 0.3f, 0.05f), halo, true, false, true, "v");       // the touch of colour at its end
                VoxelFactory.Cube(pivot, new Vector3(dir * 0.25f, -0.18f, 0f), new Vector3(0.4f, 0.2f, 0.05f), halo, true, false, true, "v");     // lower feathers
            }
            var body = go.AddComponent<TombAngel>();
            // TombAngel gets the angel and both wing pivots, the transforms it works on.
            body.angel = angel; body.wingL = wingL; body.wingR = wingR;
            var l = new GameObject("AngelLight");
            // Parenting with worldPositionStays false keeps the light at the angel pivot's origin.
            l.transform.SetParent(angel, false);
            var light = l.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.95f, 0.8f);
            light.range = 6f;
            light.intensity = 1.2f;
            return go;
        }

        /// <summary>
        /// Dims the whole screen and draws a 660 by 200 box, centred horizontally at 56 percent of
        /// the screen height; with Gui.W at 1920 the box starts at x 630. The 340 wide button is
        /// centred in the box, and pressing it calls GiveUpAndRespawn.
        /// </summary>
        void DrawDeathRevive()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.12f, 0.1f, 0.2f, 0.35f));
            var box = new Rect(Gui.W / 2f - 330, Gui.H * 0.56f, 660, 200);
            Gui.Box(box, new Color(0.06f, 0.05f, 0.1f, 0.92f), new Color(1f, 0.92f, 0.6f, 0.6f));
            Gui.Text(new Rect(box.x, box.y + 16, box.width, 40), "VOCÊ CAIU", 32, new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(box.x + 20, box.y + 58, box.width - 40, 50), "Um anjo guarda o seu túmulo. Um aliado pode te reviver chegando perto (F).", 18, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, 0);
            if (Gui.Button(new Rect(box.x + box.width / 2f - 170, box.y + 122, 340, 56), "VOLTAR AO SANTUÁRIO", Gui.Accent, 20, false))
                GiveUpAndRespawn();
        }

        /// Builds a rune table: a carved stand, a tower with a pool on top and a floating rune above it.
        void BuildRuneTable(Vector3 p)
        {
            // Only p.x and p.z are read; the heights given to SB are literal values.
            float x = p.x, z = p.z;
            Color marble = C("2a2636"), rim = C("3a3448"), brass = C("5a5470"), gold = C("d9b75a");
            Color panel = C(""), glow = C("63e6ff");
            SB(x, 0f, z, 4.2f, 0.16f, 3.6f, rim, true, false);     // wide carved stand
            SB(x, 0.16f, z, 3.5f, 0.12f, 2.9f, marble, true, false); // marble round
            foreach (float s in new[] { -1f, 1f })                 // carved relief blocks along the stand
            {
                SB(x, 0.285f, z + s * 1.3f, 3.2f, 0.02f, 0.08f, panel, false, true);
                SB(x + s * 1.6f, 0.285f, z, 0.08f, 0.02f, 2.6f, panel, false, true);
            }
            for (int k = 0; k < 10; k++)                            // glowing glyphs circling the stand
            {
                float a = k / 10f * Mathf.PI * 2f;
                var gp = new Vector3(Mathf.Cos(a) * 1.35f, 0f, Mathf.Sin(a) * 1.15f);
                // Glyphs near the middle of the z-negative edge are skipped: k 7 (252 degrees)
                // gives about x -0.42 and z -1.09, within both limits, and k 8 mirrors it, so
                // eight of the ten glyphs are built.
                if (Mathf.Abs(gp.z + 1.15f) < 0.4f && Mathf.Abs(gp.x) < 0.7f) continue;
                SB(x + gp.x, 0.285f, z + gp.z, 0.22f, 0.02f, 0.06f, glow, false, true);
                // Each glyph is two thin bars crossed at right angles.
                SB(x + gp.x, 0.285f, z + gp.z, 0.06f, 0.02f, 0.2f, glow, false, true);
            }
            SB(x, 0.28f, z, 1.1f, 0.65f, 0.75f, rim, true, false);  // the tower
            SB(x, 0.28f, z, 1.4f, 0.12f, 1f, brass, false, false);   // banding
            SB(x, 0.93f, z, 2.1f, 0.2f, 1.35f, marble, true, false); // the pool
            SB(x, 1.13f, z, 2.15f, 0.05f, 1.4f, gold, false, false); // gold rim
            SB(x, 1.135f, z, 1.85f, 0.05f, 1.1f, C(""), false, false);
            SB(x, 1.19f, z, 0.9f, 0.02f, 0.06f, panel, false, true); // the cross on the surface
            SB(x, 1.19f, z, 0.06f, 0.02f, 0.9f, panel, false, true);
            for (int k = 0; k < 12; k++)                            // a crown of stones just above the water
            {
                float a = k / 12f * Mathf.PI * 2f;
                // Every third stone (k 0, 3, 6 and 9) uses the glow colour, so four of the twelve
                // are lit.
                SB(x + Mathf.Cos(a) * 0.42f, 1.19f, z + Mathf.Sin(a) * 0.42f, 0.1f, 0.02f, 0.1f, k % 3 == 0 ? glow : panel, false, true);
            }
            float f = z - 0.38f;
            // Four vertical strips at x offsets -0.36, -0.12, 0.12 and 0.36, each with a short
            // tick whose height alternates between 0.6 and 0.68.
            for (int i = 0; i < 4; i++) { float xx = x - 0.36f + i * 0.24f; SB(xx, 0.45f, f, 0.05f, 0.34f, 0.02f, panel, false, true); SB(xx + 0.05f, 0.6f + i % 2 * 0.08f, f, 0.1f, 0.04f, 0.02f, panel, false, true); }
            foreach (float side in new[] { -1f, 1f }) SB(x + side * 0.56f, 0.45f, z, 0.02f, 0.3f, 0.2f, glow, false, true);
            foreach (var c in new[] { new Vector2(-0.85f, 0.5f), new Vector2(0.85f, 0.5f), new Vector2(-0.85f, -0.5f) })
            {
                SB(x + c.x, 1.18f, z + c.y, 0.1f, 0.22f, 0.1f, C(""), false, false); // the stone proper, set on the pool's rim
                SB(x + c.x, 1.4f, z + c.y, 0.06f, 0.08f, 0.06f, C(""), false, true); // its top tenon
            }
            SB(x + 0.7f, 1.18f, z - 0.35f, 0.32f, 0.05f, 0.42f, C(""), false, false);
            SB(x + 0.55f, 1.22f, z - 0.35f, 0.28f, 0.03f, 0.38f, C(""), false, false);
            SB(x + 0.85f, 1.22f, z - 0.35f, 0.28f, 0.03f, 0.38f, C(""), false, false);
            SB(x + 0.55f, 1.25f, z - 0.35f, 0.14f, 0.01f, 0.2f, panel, false, true);
            foreach (var c in new[] { new Vector2(-1.75f, -1.45f), new Vector2(1.75f, -1.45f), new Vector2(-1.75f, 1.45f), new Vector2(1.75f, 1.45f) })
            {
                SB(x + c.x, 0.16f, z + c.y, 0.5f, 0.3f, 0.5f, rim, true, false);                   // four low square blocks
                bool frontSide = c.y > 0f;
                // Corners with positive z offset get a glowing tall post and a dark short one; the
                // other two corners get the reverse.
                SB(x + c.x, 0.46f, z + c.y, 0.26f, 1.2f, 0.26f, frontSide ? glow : panel, false, true);    // lit or dark, alternating
                SB(x + c.x + 0.14f, 0.46f, z + c.y, 0.16f, 0.7f, 0.16f, frontSide ? panel : glow, false, true); // the opposite beside it
                SB(x + c.x, 1.66f, z + c.y, 0.14f, 0.22f, 0.14f, Color.white, false, true); // the cap on top
            }
            // The floating part lives at height 170 under skyRoot, not with the stand blocks;
            // position is set after parenting, so 170 is a world height.
            var floatPos = new Vector3(x, 170f, z);
            var node = new GameObject("MesaRunica").transform;
            node.SetParent(skyRoot, false);
            node.position = floatPos;
            var torus = VoxelFactory.Pivot(node, new Vector3(0f, 1.22f, 0f), "Circulo");
            // Sixteen bars on a ring of radius 0.62, each turned by -a so it lies along the
            // circle; every fourth bar is white.
            for (int k = 0; k < 16; k++) { float a = k / 16f * Mathf.PI * 2f; VoxelFactory.Cube(torus, new Vector3(Mathf.Cos(a) * 0.62f, 0f, Mathf.Sin(a) * 0.62f), new Vector3(0.12f, 0.015f, 0.04f), k % 4 == 0 ? Color.white : panel, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f); }
            torus.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 25f, 0f);
            // runeFloat is kept in a field, and UpdateRuneTableFx does nothing while it is still
            // null.
            runeFloat = VoxelFactory.Pivot(node, new Vector3(0f, 2.15f, 0f), "RunaFlutuante");
            var rs = runeFloat.gameObject.AddComponent<Spinner>(); rs.speed = new Vector3(0f, 55f, 0f); rs.bobAmount = 0.1f; rs.bobSpeed = 1.6f;
            Color slab = C("3a3650");
            VoxelFactory.Cube(runeFloat, Vector3.zero, new Vector3(0.34f, 0.46f, 0.1f), slab, false, false, false, "v");        // the body
            VoxelFactory.Cube(runeFloat, new Vector3(0f, 0.25f, 0f), new Vector3(0.24f, 0.06f, 0.09f), slab * 0.9f, false, false, false, "v"); // top horn
            VoxelFactory.Cube(runeFloat, new Vector3(0f, -0.25f, 0f), new Vector3(0.26f, 0.06f, 0.09f), slab * 0.85f, false, false, false, "v"); // bottom horn
            foreach (float side in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(runeFloat, new Vector3(0f, 0f, side * 0.055f), new Vector3(0.04f, 0.32f, 0.01f), panel, true, false, false, "v");
                VoxelFactory.Cube(runeFloat, new Vector3(0f, 0.07f, side * 0.055f), new Vector3(0.18f, 0.035f, 0.01f), panel, true, false, false, "v");
                VoxelFactory.Cube(runeFloat, new Vector3(0.05f, -0.07f, side * 0.055f), new Vector3(0.13f, 0.03f, 0.01f), glow, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 40f);  // cyan accents
                VoxelFactory.Cube(runeFloat, new Vector3(-0.05f, -0.07f, side * 0.055f), new Vector3(0.13f, 0.03f, 0.01f), glow, true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -40f);
            }
            var orbit = VoxelFactory.Pivot(node, new Vector3(0f, 2.15f, 0f), "Orbita");
            // The orbit ring is tilted and spins opposite to the rune, at 90 degrees per second.
            orbit.localRotation = Quaternion.Euler(18f, 0f, 8f);
            for (int k = 0; k < 8; k++) { float a = k / 8f * Mathf.PI * 2f; VoxelFactory.Cube(orbit, new Vector3(Mathf.Cos(a) * 0.42f, 0f, Mathf.Sin(a) * 0.42f), Vector3.one * (k % 2 == 0 ? 0.06f : 0.04f), k % 2 == 0 ? Color.white : glow, true, false, false, "v"); }
            orbit.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, -90f, 0f);
            var lg = new GameObject("LuzRunica"); lg.transform.SetParent(node, false); lg.transform.localPosition = new Vector3(0f, 2f, 0f);
            var light = lg.AddComponent<Light>(); light.type = LightType.Point; light.color = C("b88aff"); light.range = 8f; light.intensity = 1.6f;
        }

        /// <summary>
        /// The rune level must reach Req for the tier; tier 0 needs nothing else, while a higher
        /// tier also needs the tree's best at least that tier, so tier 2 requires runeBest[tree] of
        /// 2 or more. tier must be a valid index into Req.
        /// </summary>
        bool RuneUnlocked(int tree, int tier) => Save.runeLevel >= RuneCraft.Req[tier] && (tier == 0 || Save.runeBest[tree] >= tier);

        void UpdateRuneTableFx(Vector3 pp)
        {
            // Works only in the sky after the table has been built, and only within 35 flat units
            // of the first table position, compared as squared distances.
            if (!inSky || runeFloat == null) return;
            if (Combat.Flat(pp - RuneTablePositions[0]).sqrMagnitude > 35f * 35f) return;
            bool isStation = craftStation == 1;
            runeWordT -= Time.deltaTime;
            if (runeWordT <= 0f)
            {
                // Spawn interval: 0.18 seconds while the station intro plays, 0.55 at the station
                // otherwise, 0.4 away from it.
                runeWordT = isStation ? (stationAnim ? 0.18f : 0.55f) : 0.4f;
                var src = isStation ? stationPos : RuneTablePositions[UnityEngine.Random.Range(0, RuneTablePositions.Length)];
                // At the station with a glyph active, words take that tree's colour; otherwise
                // each is given one of two colours at random, half the time each.
                var col = isStation && glyphOn
                        ? RuneCraft.TreeColor(glyphTree)
                        : UnityEngine.Random.value < 0.5f ? C("") : C("63e6ff");
                // Words appear 1.35 units above the chosen source, scattered up to 0.6 in x and
                // 0.4 in z, with two to four of whatever count RuneWord.Spawn takes.
                var wp = src + new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), 1.35f, UnityEngine.Random.Range(-0.4f, 0.4f));
                RuneWord.Spawn(skyRoot, wp, col, UnityEngine.Random.Range(2, 5));
            }
        }

        /// <summary>
        /// The point effects use, 1.25 units above the station position.
        /// </summary>
        Vector3 TableTop => stationPos + Vector3.up * 1.25f;

        IEnumerator RuneIntro()
        {
            // Poses the player, then plays six rounds of ring and motes 0.2 seconds apart, about
            // 1.2 seconds in all. Each round first checks that craftStation is still 1, and stops
            // if it is not.
            stationAnim = true;
            if (player != null)
            {
                player.Pose(new Vector3(-80f, 18f, 0f), new Vector3(-80f, -18f, 0f), new Vector3(14f, 0f, 0f), 10f);
            }
            var aura = VoxelFactory.Hex("b46bff");
            for (int k = 0; k < 6; k++)
            {
                if (craftStation != 1) yield break;
                Fx.Ring(TableTop, 0.2f, new Color(aura.r, aura.g, aura.b, 0.7f), 14, 2.5f, 0f, 0.05f, 0.5f);
                for (int j = 0; j < 4; j++)
                    Fx.Mote(TableTop + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0f, UnityEngine.Random.Range(-0.4f, 0.4f)),
                        Vector3.up * UnityEngine.Random.Range(0.6f, 1.4f), Color.white, aura, 0.06f, 0.9f);
                // A rune sound on rounds 0, 2 and 4, pitched 1.1, 1.26 and 1.42.
                if (k % 2 == 0) Sfx.Play(Snd.Rune, 0.35f, 1.1f + k * 0.08f);
                yield return new WaitForSeconds(0.2f);
            }
            // Checked again after the last wait, so leaving the station during the final 0.2
            // seconds does not open the runecraft screen.
            if (craftStation != 1) yield break;
            stationAnim = false;
            showRunecraft = true;
        }
    }
}
