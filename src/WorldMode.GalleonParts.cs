/*
 * Sends the player sailing from a given point and shows the floating "+n" material-gain popups,
 * with static helpers that build galleon hull pieces, stairs and lights. FkSailFrom gives a
 * galleon if none is owned, leaves sky, dungeon and sword states, moves the boat onto deep water
 * and boards it. GainPop adds to or merges entries in the shared gainPops list, which DrawGainPops
 * ages, prunes and draws beside the player's head.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void FkSailFrom(Vector3 p, float yaw)
        {
            dialog = null;
            if (!Save.hasBoat)
            {
                Save.hasBoat = true;
                Save.hasGalleon = true;
                Save.shipType = 1;
                BuildBoat();
            }
            // The build above may still leave boat null, so it is tried once more; if there is
            // still no boat, the method returns before touching player state.
            if (boat == null) BuildBoat();    // (re)build the craft
            if (boat == null) return;
            if (onBoat)
            {
                onBoat = false;
                player.frozen = false;
            }
            if (inSky) GoSky(false);
            if (inDungeon) LeaveDungeon(false);
            if (mySword != null) DismissSword(false);
            // Searches sideways in a widening zigzag for deep water, for up to 40 tries: from x,
            // k=0 gives x+10, k=1 gives x-10, k=2 gives x+20 and k=3 gives x-20; if none is deep,
            // p keeps the last offset.
            for (int k = 0; k < 40 && !gen.IsDeep(p.x, p.z); k++)
                p.x += (k % 2 == 0 ? 1f : -1f) * 10f * (k + 1); // on the land? the sea will do
            boatYaw = yaw;
            // The hull sits shipSink below height 1.
            boat.position = new Vector3(p.x, 1f - shipSink, p.z);
            boat.rotation = Quaternion.Euler(0f, yaw, 0f);
            boat.gameObject.SetActive(true);
            gen.EnsureArea(boat.position, 60f);
            if (player.cc != null) player.cc.enabled = true;
            player.Teleport(boat.position + Vector3.up * 2f);
            // The boat's spot is recorded as lastLandPos before boarding.
            lastLandPos = boat.position;
            Board();
        }

        public void GainPop(int mat, int n)
        {
            if (n <= 0) return;
            // Only a popup younger than 1.2 s with the same material absorbs the amount; its age
            // is pulled back to at most 0.3 s so it stays fully visible longer.
            for (int i = 0; i < gainPops.Count; i++) // the same material again:
            { // count on the figure already up there, and let it refresh
                if (gainPops[i].mat == mat && gainPops[i].t < 1.2f)
                { gainPops[i].n += n; gainPops[i].t = Mathf.Min(gainPops[i].t, 0.3f); return; }
            }
            // A new popup starts in the next row up; past five, the oldest is dropped.
            gainPops.Add(new GainPopup { mat = mat, n = n, t = 0, slot = gainPops.Count });
            if (gainPops.Count > 5) gainPops.RemoveAt(0);
        }
        void DrawGainPops()
        {
            if (gainPops.Count == 0 || player == null || cam == null) return;
            float dt = Time.unscaledDeltaTime;
            // Walks backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = gainPops.Count - 1; i >= 0; i--)
            { gainPops[i].t += dt; if (gainPops[i].t > GainLife) gainPops.RemoveAt(i); }
            Vector3 sp = cam.WorldToScreenPoint(player.transform.position + Vector3.up * 1.4f);
            // A point behind or too close to the camera is not drawn, though the popups have still
            // aged above.
            if (sp.z < 0.5f) return;
            Vector2 head = new Vector2(sp.x / Gui.Scale + 70f, (Screen.height - sp.y) / Gui.Scale);
            // Loc.Suspend is set for the drawing and restored to its earlier value afterwards.
            bool wasSus = Loc.Suspend; Loc.Suspend = true;
            for (int i = 0; i < gainPops.Count; i++)
            {
                GainPopup p = gainPops[i];
                p.slot = Mathf.MoveTowards(p.slot, i, dt * 6f); // step down when one above expires
                // Fades in over 0.25 s and out over the last 0.5 s of GainLife; at t=0.1 the eased
                // fade-in is 0.352, so the box starts (1-0.352)*18 ≈ 11.7 units left of its
                // resting spot.
                float inA = Mathf.Clamp01(p.t / 0.25f);
                float outA = Mathf.Clamp01((GainLife - p.t) / 0.5f);
                float a = Mathf.SmoothStep(0, 1, inA) * outA;
                float rise = (1f - Mathf.SmoothStep(0, 1, inA)) * -18f; // a soft slide-in, then a lift away
                float drift = p.t * 6f;
                Color c = Materials.Colors[Mathf.Clamp(p.mat, 0, Materials.Count - 1)];
                string s = "+" + p.n;
                float tw = Gui.TextWidth(s, 14) + 6f;
                // Rows stack upward 30 units per slot, and each popup also drifts up 6 units per
                // second of age.
                Rect r = new Rect(head.x + rise, head.y - p.slot * 30f - drift - 12f, 34f + tw + 12f, 26f);
                Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.28f * a), 13f);
                Gui.RoundRect(new Rect(r.x, r.y + 4, 3f, r.height - 8), new Color(c.r, c.g, c.b, 0.85f * a), 1.5f);
                Texture2D icon = ItemIcons.Material(p.mat);
                MaterialIcons.Halo(new Rect(r.x + 9f, r.y + 3f, GalHoldZ1, GalHoldZ1), p.mat, a);
                Color gc = GUI.color; GUI.color = new Color(1, 1, 1, a);
                if (icon != null) GUI.DrawTexture(new Rect(r.x + 9f, r.y + 3f, GalHoldZ1, GalHoldZ1), icon, ScaleMode.ScaleToFit, true);
                GUI.color = gc;
                Gui.Text(new Rect(r.x + 34f, r.y, tw + 10f, r.height), s, 14,
                    new Color(Mathf.Lerp(c.r, 1f, 0.5f), Mathf.Lerp(c.g, 1f, 0.5f), Mathf.Lerp(c.b, 1f, 0.5f), a),
                    TextAnchor.MiddleLeft, 1);
            }
            Loc.Suspend = wasSus;
        }

        // One brush for the hull pieces, from one place
        static GameObject GB(Transform p, float x, float y, float z, float sx, float sy, float sz,
            Color c, bool col = false, bool unlit = false, bool sh = true)
        {
            return VoxelFactory.Cube(p, new Vector3(x, y, z), new Vector3(sx, sy, sz),
                c, unlit, col, sh, "v");
        }
        // a stair set between two levels, the steps alternating two colours
        static void GalStairs(Transform p, float x, float w, float yLow, float yHigh, float z0, float z1, int n, Color a, Color b)
        {
            // Each step is a solid block from yLow up to its own top; with n=4 from 0 to 2 the
            // tops are 0.5, 1, 1.5 and 2. Depth uses the absolute z step so z1 may be below z0.
            float dy = (yHigh - yLow) / n, dz = (z1 - z0) / n;
            for (int s = 0; s < n; s++)
            {
                float yt = yLow + dy * (s + 1);
                GB(p, x, (yLow + yt) / 2f, z0 + dz * (s + 0.5f),
                   w, yt - yLow, Mathf.Abs(dz), s % 2 == 0 ? a : b, true);
            }
        }
        static void GalLight(Transform p, Vector3 at, float range, float intensity, Color c)
        {
            var g = new GameObject("LuzGaleao");
            g.transform.SetParent(p, false); g.transform.localPosition = at;
            var l = g.AddComponent<Light>();
            l.type = LightType.Point; l.range = range; l.intensity = intensity;
            // The light casts no shadows.
            l.color = c; l.shadows = LightShadows.None;
        }
    }
}
