/*
 * Survival-mode part of WorldMode that draws the minimap, keeps the item bag and tool wear, shows
 * the held item in the player's hand, and finds and mines the targeted block. Each frame
 * SvUpdatePlay handles hotbar input, then calls SvEquipHeld to sync weapon and hand model, then
 * SvAim, which casts a voxel ray through SvRayBlock and sets svHasTarget, svTarget, svTargetN and
 * svTargetB. The highlight, mining and swing code all read those fields. Items live in svBag keyed
 * by id, and negative ids stand for groups summed over their members. svWear counts uses of the
 * current item of each id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        bool DrawSurvMinimap(Rect r)
        {
            // Returns false without drawing when not in survival or with no player, and true once
            // the map is drawn.
            if (!inSurvival || player == null) return false;
            Vector3 pp = player.transform.position;
            Vector3Int pb = SvBlockOf(pp);
            // The 128x128 texture and its pixel buffer are created once and reused.
            // HideAndDontSave keeps the texture out of the scene hierarchy and saving.
            if (svMap == null)
            {
                svMap = new Texture2D(128, 128, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                svMapPx = new Color32[128 * 128];
            }
            // Rebuilds when the 0.6s timer runs out, or when the player is more than 8 blocks from
            // the rebuild center (squared distance over 64). For example, moving 6 blocks in x and
            // 6 in z gives 72 and forces a rebuild.
            if (Time.unscaledTime > svMapT || (new Vector2Int(pb.x, pb.z) - svMapC).sqrMagnitude > 64)
            {
                svMapT = Time.unscaledTime + 0.6f;
                svMapC = new Vector2Int(pb.x, pb.z);
                SvBuildMinimap(pb);
            }
            Gui.Rect(r, new Color(0.03f, 0.05f, 0.06f, 1f));
            // Between rebuilds the texture stays centered on svMapC at one texel per block, so the
            // sampled window slides by the player's offset. Being 5 blocks east gives u = 5/128 ≈
            // 0.039, so the window starts at 0.189 instead of 0.15.
            float u = (pb.x - svMapC.x) / 128f, v = (pb.z - svMapC.y) / 128f;
            Rect tc = new Rect(0.15f + u, 0.15f + v, 0.7f, 0.7f);
            GUI.DrawTextureWithTexCoords(r, svMap, tc);
            // The window is 70% of the texture, so the rect spans about 89.6 blocks, and marker
            // positions use that same scale.
            float view = 128 * 0.7f;
            Vector2 ToMap(Vector3 w)
            {
                // Offsets from the player's exact position are scaled so that view blocks fill the
                // rect. World z is subtracted because GUI y grows downward.
                Vector3 d = (w - pp) / view;
                return new Vector2(r.center.x + d.x * r.width, r.center.y - d.z * r.height);
            }
            // inimigos e outros sonhadores
            foreach (Fighter f in fighters)
            {
                // Dead fighters and the local player are skipped, since the player is drawn
                // separately at the center.
                if (f == null || !f.IsAlive || f == player) continue;
                Vector2 m = ToMap(f.transform.position);
                // Markers outside the rect are dropped, not clamped to its edge.
                if (!r.Contains(m)) continue;
                // Remote players get an 8px blue square and monsters a 5px red one. Other fighters
                // draw nothing.
                if (f.remotePlayer) Gui.Rect(new Rect(m.x - 4f, m.y - 4f, 8f, 8f), new Color(0.55f, 0.85f, 1f));
                else if (f.isMonster) Gui.Rect(new Rect(m.x - 2.5f, m.y - 2.5f, 5f, 5f), new Color(1f, 0.3f, 0.3f));
            }
            // animais (amarelo)
            foreach (SvAnimal a in svAnimals)
            {
                if (a == null || a.t == null) continue;
                Vector2 m = ToMap(a.t.position);
                if (r.Contains(m)) Gui.Rect(new Rect(m.x - 2f, m.y - 2f, 4f, 4f), new Color(1f, 0.9f, 0.6f));
            }
            // cama do sonhador (vermelho)
            if (svInv != null && svInv.hasBed)
            {
                // The stored bed coordinates are passed straight in as a position.
                Vector2 m = ToMap(new Vector3(svInv.bx, svInv.by, svInv.bz));
                if (r.Contains(m)) Gui.Rect(new Rect(m.x - 4f, m.y - 4f, 8f, 8f), new Color(0.95f, 0.3f, 0.3f));
            }
            SvMiniWaypoint(r, pp, view);
            // você no centro com a direção do jogador
            Gui.Rect(new Rect(r.center.x - 5f, r.center.y - 5f, 10f, 10f), Color.white);
            // The facing marker sits 9px from the center along player.facing, with z flipped just
            // as in ToMap.
            Vector3 dirv = player.facing;
            Vector2 tip = new Vector2(r.center.x + dirv.x * 9f, r.center.y - dirv.z * 9f);
            Gui.Rect(new Rect(tip.x - 2f, tip.y - 2f, 4f, 4f), SvGold);
            // bioma atual e dono do mundo
            int bio = svGen == null ? 0 : svGen.BiomeAt(pb.x, pb.z);
            // The label reads "Cavernas" when underground, "Ilhas Flutuantes" above height 88 over
            // a column whose islTop is positive, and otherwise the biome name.
            string bn = svUnder ? "Cavernas" : pb.y > 88 && svGen != null && svGen.Column(pb.x, pb.z).islTop > 0 ? "Ilhas Flutuantes" : SvBiome.Names[bio];
            Gui.Text(new Rect(r.x, r.y + 4f, r.width, 24f), bn, 15, Color.Lerp(SvGen0Col(bio), Color.white, 0.5f), TextAnchor.UpperCenter, 2);
            // The owner line appears only when online and this client is not the one conducting
            // the world.
            if (!SvConductsHere && WorldNet.Online) Gui.Text(new Rect(r.x, r.yMax - 22f, r.width, 20f), "mundo de " + svOwnerName, 12, new Color(1f, 1f, 1f, 0.7f), TextAnchor.UpperCenter, 2);
            return true;
        }

        static Color SvGen0Col(int b) { return SvWorldGen.BiomeColor(b); }

        void SvBuildMinimap(Vector3Int pb)
        {
            // chão sólido mais alto da coluna, cor da face de cima sombreada; dentro da
            // caverna corta na cota do olho.
            Color32 deep = new Color32(20, 34, 48, 255);
            // Texel (dx,dz) maps to block (pb.x+dx-64, pb.z+dz-64), so the player's block lands on
            // texel (64,64).
            int half = 64;
            for (int dz = 0; dz < 128; dz++)
            {
                for (int dx = 0; dx < 128; dx++)
                {
                    int wx = pb.x + dx - half, wz = pb.z + dz - half;
                    SvChunk c = SvChunkAt(wx, wz);
                    // Columns in chunks that are missing or not fully generated get the flat deep
                    // color.
                    if (c == null || !c.genDone) { svMapPx[dz * 128 + dx] = deep; continue; }
                    // &15 gives the local 0–15 index inside a 16-wide chunk, and it also works for
                    // negative world coordinates.
                    int lx = wx & 15, lz = wz & 15;
                    // Above ground the search starts at 127. Underground it starts 3 above the
                    // player's block, so the cave ceiling does not cover the map.
                    int top = SvTopSolid(wx, wz, svUnder ? pb.y + 3 : 127);
                    // A column with no solid block below the start height also gets the deep
                    // color.
                    if (top < 0) { svMapPx[dz * 128 + dx] = deep; continue; }
                    byte id = c.b[SvWorldGen.Idx(lx, top, lz)];
                    Color col;
                    // When the cell at IceRaidLevel holds id 8 and the solid top is lower, the
                    // column blends from light to dark blue over AltarTopR blocks of depth.
                    if (!svUnder && top < IceRaidLevel && c.b[SvWorldGen.Idx(lx, IceRaidLevel, lz)] == 8)
                        col = Color.Lerp(new Color(0.25f, 0.55f, 0.85f), new Color(0.08f, 0.22f, 0.45f), Mathf.Clamp01((IceRaidLevel - top) / AltarTopR));
                    else
                    {
                        col = SvB.D[id].top;
                        // The shading compares against the column at wx-1. Each block of height
                        // difference changes brightness by 6%, clamped to 0.75–1.2. A top 3 blocks
                        // above the neighbour gives 1.18.
                        int north = SvTopSolid(wx - 1, wz, svUnder ? pb.y + 3 : 127);
                        float shade = north < 0 ? 1f : Mathf.Clamp(1f + (top - north) * 0.06f, 0.75f, 1.2f);
                        col *= shade;
                        // Underground, tops further below eye level darken, reaching the full 60%
                        // blend at 20 blocks down.
                        if (svUnder) col = Color.Lerp(col, Color.black, Mathf.Clamp01((pb.y - top) / 20f) * 0.6f);
                    }
                    col.a = 1f;
                    svMapPx[dz * 128 + dx] = (Color32)col;
                }
            }
            // All 16384 pixels go up in a single Apply per rebuild, not per texel.
            svMap.SetPixels32(svMapPx);
            svMap.Apply();
        }

        /// <summary>RMB no survival fica com o mundo quando o item na mão é colocável, comida ou o
        /// bastão, ou quando o alvo é uma bancada.</summary>
        bool SvRmbBlocks => inSurvival && svPanel == 0 && svInv != null &&
            (SvItems.Placeable(SvHeld) || (svHasTarget && SvB.D[svTargetB].station) || SvItems.IsFood(SvHeld, out _) || SvHeld == 195);

        // ------------------------------------------------------------------
        int SvHeld => svInv == null ? 0 : ((svInv.bar[Mathf.Clamp(svInv.sel, 0, 8)] != 0 && SvCount(svInv.bar[Mathf.Clamp(svInv.sel, 0, 8)]) > 0) ? svInv.bar[Mathf.Clamp(svInv.sel, 0, 8)] : 0);

        /// <summary>
        /// A missing key counts as zero, so callers never need to check the bag for the id first.
        /// </summary>
        int SvCount(int id)
        {
            // Group members are counted recursively and a null group sums to 0. SvTake then fails
            // on any positive request for it.
            if (id < 0) // grupo: soma de todas as variedades
            {
                int n = 0;
                int[] grp = SvItems.Group(id);
                if (grp != null) foreach (int v in grp) n += SvCount(v);
                return n;
            }
            return svBag.TryGetValue(id, out int c) ? c : 0;
        }

        /// <summary>Consome do inventário (crafting). Falso se não tem o bastante.</summary>
        bool SvTake(int id, int n)
        {
            // A request for zero or fewer items succeeds without touching the bag.
            if (n <= 0) return true;
            // The full amount is checked first, so a group take never stops halfway through its
            // members.
            if (SvCount(id) < n) return false;
            // Members are drained in array order. Taking 4 from a group whose members hold 2 and 5
            // takes 2 from the first and 2 from the second.
            if (id < 0) // grupo: tira dos membros na ordem
            {
                int[] grp = SvItems.Group(id);
                foreach (int v in grp)
                {
                    int take = Mathf.Min(SvCount(v), n);
                    if (take > 0) { SvTake(v, take); n -= take; }
                    if (n <= 0) break;
                }
                return true;
            }
            // The key is sure to exist here, because the count check above returned false for any
            // id not in the bag.
            svBag[id] -= n;
            if (svBag[id] <= 0) { svBag.Remove(id); svWear.Remove(id); } // item gasto: o próximo começa do zero
            return true;
        }

        /// <summary>Põe no inventário; item novo ocupa o primeiro espaço livre da barra.</summary>
        void SvAdd(int id, int n, bool popup = true)
        {
            // Ids of zero or below, including group ids, cannot be added.
            if (id <= 0 || n <= 0) return;
            svBag.TryGetValue(id, out int had);
            svBag[id] = had + n;
            // A hotbar slot is assigned only when the stack was empty before and the id is not
            // already on the bar. The first slot that is empty or whose item ran out is reused.
            // With no such slot the item stays in the bag unslotted.
            if (had == 0 && svInv != null && System.Array.IndexOf(svInv.bar, id) < 0)
                for (int i = 0; i < 9; i++)
                    if (svInv.bar[i] == 0 || SvCount(svInv.bar[i]) <= 0) { svInv.bar[i] = id; break; }
            if (popup && player != null) SvFeedAdd(id, n);
        }

        /// <summary>Gasta um uso da ferramenta; no fim da vida útil ela quebra.</summary>
        void SvWearOut(int id)
        {
            // Items that do not wear, or are not owned, are left untouched.
            if (!SvItems.Wears(id) || SvCount(id) <= 0) return;
            int u = svWear.TryGetValue(id, out int w) ? w : 0;
            u++;
            // Max uses are scaled by the skill multiplier and rounded. With 60 uses and a
            // multiplier of 1.5 the limit is 90, and the 90th use breaks the tool.
            if (u < Mathf.RoundToInt(SvItems.MaxUses(id) * SvSkillDurMult()))
            {
                svWear[id] = u;
                return;
            }
            // The wear is cleared before SvTake removes one item, so the next tool with the same
            // id starts with full durability.
            svWear.Remove(id);
            SvTake(id, 1);
            Sfx.Play(Snd.Shatter, 0.7f, 0.7f);
            if (player != null) Fx.Text(SvItems.Name(id) + " quebrou!", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.55f, 0.4f), 0.85f, 1.4f);
        }

        /// <summary>Quanto da vida útil da ferramenta ainda sobra (0–1).</summary>
        float SvDur(int id)
        {
            if (!SvItems.Wears(id)) return 1f;
            int u = svWear.TryGetValue(id, out int w) ? w : 0;
            // Max(1, …) keeps the division defined when max uses times the multiplier is below 1.
            return 1f - u / Mathf.Max(1f, SvItems.MaxUses(id) * SvSkillDurMult());
        }

        /// <summary>Sincroniza a arma e a mão direita (bloco/item) com o slot
        /// selecionado. force=true reavalia mesmo sem troca de item.</summary>
        void SvEquipHeld(bool force)
        {
            if (player == null || svInv == null) return;
            int h = SvHeld;
            // Unless force is set, nothing changes while the held id matches the last one synced.
            if (!force && h == svLastHeld) return;
            svLastHeld = h;
            bool wep = SvItems.IsWeapon(h);
            // Any non-weapon, including an empty hand, uses weapon model 6.
            int mdl = wep ? SvItems.WeaponModel[SvItems.WeaponKind(h)] : 6; // vazio = desarmado
            if (player.weaponId != mdl) player.SwitchWeapon(mdl);
            // Stats are recomputed after the model switch, so they follow the newly held item.
            ApplyStats(false);
            // The hand model is shown only when the held item is not a weapon.
            SvHold(!wep, h);
            if (wep) Sfx.Play(Snd.WeaponSwap, 0.5f);
        }

        void SvHold(bool on, int id)
        {
            if (player == null || player.model == null || player.model.weaponSocket == null) return;
            Transform s = player.model.weaponSocket;
            // int.MinValue marks the state with no held item shown. The early return skips
            // rebuilding when the same key is shown and no model is missing.
            int key = on ? id : int.MinValue;
            if (key == svHeldShown && (svHeld != null || !on || id == 0)) return;
            if (svHeld != null) Destroy(svHeld);
            svHeld = null;
            svHeldShown = key;
            // esconde os filhos do socket (o nosso se chama SvMao)
            for (int i = 0; i < s.childCount; i++)
            {
                Transform ch = s.GetChild(i);
                if (ch.name == "SvMao") continue;
                ch.gameObject.SetActive(!on);
            }
            // The left socket's children are hidden too, and are shown again when on is false.
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(!on);
            player.holdingTool = on && id != 0;
            if (on && id != 0)
            {
                // The pivot is named SvMao so that the hiding loop above leaves it alone on later
                // calls.
                Transform piv = VoxelFactory.Pivot(s, Vector3.zero, "SvMao");
                SvItemModel(piv, id);
                svHeld = piv.gameObject;
            }
            // The model's renderer list is refreshed after children were added, removed or
            // toggled.
            player.model.CollectRenderers();
        }

        /// <summary>Modelo na mão: ferramenta, bastão, bloco ou item genérico.</summary>
        static void SvItemModel(Transform pv, int id)
        {
            if (SvItems.IsTool(id))
            {
                int tier = SvItems.ToolTier(id);
                // Tool tiers fold into four model tiers: 0 and 1 stay as they are, 2–3 become 2,
                // and 4 and up become 3.
                BuildTools.BuildModel(pv, BuildTools.Tool(SvItems.ToolKind(id), tier <= 1 ? tier : tier <= 3 ? 2 : 3));
                // Tier 2 shares tier 3's model, so renderers named "v" whose material red channel
                // is above 0.8 are recolored with TierColor(2).
                if (tier == 2) foreach (MeshRenderer r in pv.GetComponentsInChildren<MeshRenderer>())
                        if (r.transform.name == "v" && r.sharedMaterial != null && r.sharedMaterial.color.r > 0.8f) r.sharedMaterial = VoxelFactory.Lit(SvItems.TierColor(2));
            }
            else if (id == 195)
            {
                // bastão: graveto castanho comprido + fio branco brilhante
                VoxelFactory.Cube(pv, new Vector3(0, 0, 0.5f), new Vector3(0.05f, 0.05f, 1.2f), new Color(0.55f, 0.4f, 0.25f), false, false, true);
                // Id 195 gets a thin glowing thread hanging down from the far end of the stick.
                VoxelFactory.Cube(pv, new Vector3(0, -0.4f, 1.1f), new Vector3(0.01f, 0.8f, 0.01f), Color.white, true, false, false);
            }
            else
            {
                Color col = SvItems.ItemColor(id);
                // Ids below 128 are blocks with entries in SvB.D. Higher ids are items with no
                // block definition, drawn as a smaller cube that never glows.
                bool glow = id < 128 && SvB.D[id].glow;
                VoxelFactory.Cube(pv, new Vector3(0, 0, 0.18f), Vector3.one * (id < 128 ? 0.28f : 0.2f), col, glow, false, true);
                // Blocks that are not plants get a thin slab on top in the block's top-face color.
                if (id < 128 && !SvB.D[id].plant) VoxelFactory.Cube(pv, new Vector3(0, 0.135f, 0.18f), new Vector3(0.285f, 0.02f, 0.285f), SvB.D[id].top, glow, false, true);
            }
        }

        /// <summary>Raycast um-a-um por cubo dentro da janela do mundo aberto.</summary>
        bool SvRayBlock(Ray ray, float maxDist, out Vector3Int hit, out Vector3Int normal)
        {
            // Walks the grid one cell at a time along the ray, in coordinates relative to
            // svOrigin, and returns the first solid cell with the face that was entered.
            hit = default; normal = default;
            Vector3 o = ray.origin - svOrigin, d = ray.direction;
            int x = Mathf.FloorToInt(o.x), y = Mathf.FloorToInt(o.y), z = Mathf.FloorToInt(o.z);
            int sx = d.x > 0 ? 1 : -1, sy = d.y > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            // dx, dy and dz are the ray distance needed to cross one whole cell on each axis. A
            // near-zero direction component becomes infinity, so that axis is never stepped.
            float dx = Mathf.Abs(d.x) > 1e-6f ? 1f / Mathf.Abs(d.x) : float.PositiveInfinity;
            float dy = Mathf.Abs(d.y) > 1e-6f ? 1f / Mathf.Abs(d.y) : float.PositiveInfinity;
            float dz = Mathf.Abs(d.z) > 1e-6f ? 1f / Mathf.Abs(d.z) : float.PositiveInfinity;
            // tx, ty and tz hold the ray distance to the first cell boundary on each axis,
            // measured from the origin's position inside its cell.
            float tx = float.IsInfinity(dx) ? float.PositiveInfinity : (sx > 0 ? x + 1 - o.x : o.x - x) * dx;
            float ty = float.IsInfinity(dy) ? float.PositiveInfinity : (sy > 0 ? y + 1 - o.y : o.y - y) * dy;
            float tz = float.IsInfinity(dz) ? float.PositiveInfinity : (sz > 0 ? z + 1 - o.z : o.z - z) * dz;
            float t = 0; Vector3Int n = Vector3Int.zero;
            // The walk stops after 600 cells or once the distance passed exceeds maxDist.
            for (int i = 0; i < 600 && t <= maxDist; i++)
            {
                // dentro da caverna a visão é cortada na cota do olho
                if (y >= 0 && y < 128 && (!svUnder || y < svCutY))
                {
                    byte b = SvGet(x, y, z);
                    // Ids 255, 0 and 8 let the ray through. i > 0 skips the starting cell, so the
                    // cell holding the ray origin is never hit.
                    if (b != 255 && b != 0 && b != 8 && i > 0)
                    {
                        // The normal points opposite the last step, toward the cell the ray came
                        // from.
                        hit = new Vector3Int(x, y, z); normal = n; return true;
                    }
                }
                // The axis with the nearest boundary advances. On ties, y is chosen over x, and z
                // over both.
                if (tx < ty && tx < tz) { x += sx; t = tx; tx += dx; n = new Vector3Int(-sx, 0, 0); }
                else if (ty < tz) { y += sy; t = ty; ty += dy; n = new Vector3Int(0, -sy, 0); }
                else { z += sz; t = tz; tz += dz; n = new Vector3Int(0, 0, -sz); }
            }
            return false;
        }

        void SvAim()
        {
            svHasTarget = false;
            Camera cam = Camera.main;
            if (cam == null || player == null) return;
            // With a locked cursor the ray goes through the screen center, otherwise through the
            // mouse position.
            Ray ray = cam.ScreenPointToRay(Cursor.lockState == CursorLockMode.Locked ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : (Vector2)InputUtil.MousePos());
            float d0 = (cam.transform.position - player.transform.position).magnitude;
            // The ray starts at the camera, so its length adds the camera-to-player distance plus
            // 8 of slack. The real reach check follows.
            if (!SvRayBlock(ray, d0 + SvReach + 8f, out Vector3Int b, out Vector3Int nn)) return;
            Vector3 center = SvWorldOf(b.x, b.y, b.z) + Vector3.one * 0.5f;
            Vector3 chest = player.transform.position + Vector3.up * 1.1f;
            // The reach is measured from chest height to the block center and extended by the
            // reach skill.
            if ((center - chest).magnitude > SvReach + SvSkillReach()) return;
            svHasTarget = true; svTarget = b; svTargetN = nn; svTargetB = SvGet(b.x, b.y, b.z);
        }

        void SvEnsureHi()
        {
            // The highlight is built only once and then moved and toggled each frame.
            if (svHi != null) return;
            svHi = new GameObject("SvMira").transform;
            if (svRoot != null) svHi.SetParent(svRoot, false);
            Color wc = new Color(1, 1, 1, 0.9f);
            // Builds 12 thin bars along the unit cube's edges: the two bits of c pick the corner
            // for each axis. A length of 1.02 overlaps the corners.
            for (int axis = 0; axis < 3; axis++)
                for (int c = 0; c < 4; c++)
                {
                    float a = (c & 1) == 0 ? 0f : 1f, b = (c & 2) == 0 ? 0f : 1f;
                    Vector3 at, sc;
                    if (axis == 0) { at = new Vector3(0.5f, a, b); sc = new Vector3(1.02f, 0.03f, 0.03f); }
                    else if (axis == 1) { at = new Vector3(a, 0.5f, b); sc = new Vector3(0.03f, 1.02f, 0.03f); }
                    else { at = new Vector3(a, b, 0.5f); sc = new Vector3(0.03f, 0.03f, 1.02f); }
                    VoxelFactory.Cube(svHi, at, sc, wc, true, false, false);
                }
            // rachadura: cubo preto um tico maior, transparente até o jogador mirar o bloco e ir quebrando
            GameObject crk = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Collider cc = crk.GetComponent<Collider>();
            // The collider is removed so the crack cube does not take part in physics or ray hits.
            if (cc != null) Destroy(cc);
            crk.name = "Rachadura";
            crk.transform.SetParent(svHi, false);
            crk.transform.localPosition = Vector3.one * 0.5f;
            crk.transform.localScale = Vector3.one * 1.01f;
            Shader sh = Shader.Find("Sprites/Default");
            // The material starts fully transparent, so the crack stays invisible until SvMine
            // raises its alpha. Queue 3050 draws it after the default transparent queue of 3000.
            svCrackMat = new Material(sh) { color = new Color(0, 0, 0, 0), renderQueue = 3050 };
            MeshRenderer mr = crk.GetComponent<MeshRenderer>();
            mr.sharedMaterial = svCrackMat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            svCrack = crk.transform;
        }

        void SvUpdatePlay(Vector3 pp)
        {
            if (svInv == null) return;
            // Drops update every frame, even when input is blocked.
            SvUpdateDrops(pp, Time.deltaTime);
            svStationT -= Time.deltaTime;
            // Nearby stations are rescanned every 0.3s instead of every frame.
            if (svStationT <= 0f) { svStationT = 0.3f; SvScanStations(pp); }
            bool free = !InputLocked && !chatOpen && dialog == null && !dead;
            if (free)
            {
                // Number keys pick slots 0–8 directly.
                for (int i = 0; i < 9; i++) if (InputUtil.KeyDown(SvBarKey(i))) { svInv.sel = i; Sfx.Play(Snd.Click, 0.35f, 1.3f); }
                if (svFirstPerson && svPanel == 0 && !KeyboardBrain.CursorFree)
                {
                    float sc = InputUtil.Scroll();
                    // Scrolling up moves to the previous slot with wraparound, because adding 8
                    // mod 9 subtracts 1, so slot 0 goes to 8.
                    if (sc > 0.01f) { svInv.sel = (svInv.sel + 8) % 9; Sfx.Play(Snd.Click, 0.25f, 1.4f); }
                    else if (sc < -0.01f) { svInv.sel = (svInv.sel + 1) % 9; Sfx.Play(Snd.Click, 0.25f, 1.4f); }
                }
            }
            // Runs after the selection changes, so the hand model follows on the same frame.
            SvEquipHeld(false);
            bool wepHeld = SvItems.IsWeapon(SvHeld);
            KeyboardBrain.Unarmed = !wepHeld || svLoading;
            if (!SvSkillUlt()) player.ult = Mathf.Min(player.ult, 99f); // sem a skill: barra de ult nunca enche
            svUseCd -= Time.deltaTime;
            // Cleared every frame before input is handled.
            svMiningNow = false;
            SvAtkAnimTick();
            // While input is blocked, loading or a panel is open, mining progress is cancelled and
            // the highlight hidden before any aiming.
            if (!free || svLoading || svPanel != 0) { SvStopMine(); if (svHi != null && svHi.gameObject.activeSelf) svHi.gameObject.SetActive(false); return; }
            SvAim();
            SvEnsureHi();
            if (svHi.gameObject.activeSelf != svHasTarget) svHi.gameObject.SetActive(svHasTarget);
            // The highlight is placed at the block's minimum corner, because its bars span 0–1
            // locally.
            if (svHasTarget) svHi.position = SvWorldOf(svTarget.x, svTarget.y, svTarget.z);
            bool cursor = KeyboardBrain.CursorFree;
            if (!wepHeld) SvPrimary(cursor); // com arma o LMB fica com o combate
            else SvStopMine();
            // Right-use needs the cursor to be captured and the use cooldown to have run out.
            if (InputUtil.MouseDown(1) && !cursor && svUseCd <= 0f) SvRightUse();
            // Credited materials are announced in one toast once svCreditT passes, and then the
            // counter resets.
            if (svCreditN > 0 && Time.time > svCreditT)
            {
                Toast("Materiais da Ilha e da Guilda", "+" + svCreditN + " materiais coletados no survival também foram para o seu inventário de construção", SvGold);
                svCreditN = 0;
            }
        }

        /// <summary>
        /// i must be 0–8. A new key array is built on every call.
        /// </summary>
        static AVKey SvBarKey(int i) { return new[] { AVKey.Alpha1, AVKey.Alpha2, AVKey.Alpha3, AVKey.Alpha4, AVKey.Alpha5, AVKey.Alpha6, AVKey.Alpha7, AVKey.Alpha8, AVKey.Alpha9 }[i]; }

        void SvStopMine()
        {
            // The pose is cleared only when a block was being mined and the player is not busy
            // with another action.
            if (svMineKey != int.MinValue && player != null && player.hasPose && !player.Busy) player.ClearPose();
            svMineKey = int.MinValue; svMineT = 0;
            if (svCrackMat != null) svCrackMat.color = new Color(0, 0, 0, 0);
        }

        void SvMine()
        {
            SvB.Def d = SvB.D[svTargetB];
            if (!d.valid) return;
            int held = SvHeld;
            if (svTargetB == PObsidian) { SvBlockMsg("Rocha do Fundo: não dá para quebrar"); return; }
            // pick is -1 unless the held item is a tool of kind 0, otherwise it is that tool's
            // tier.
            int pick = SvItems.IsTool(held) && SvItems.ToolKind(held) == 0 ? SvItems.ToolTier(held) : -1;
            // The pickaxe rule applies to blocks whose tool is 1, except plants, stations and id
            // 7.
            if (d.tool == 1 && !d.plant && !d.station && svTargetB != 7)
            {
                if (pick < 0) { SvBlockMsg(d.name + ": precisa de uma picareta"); SvSwing(Color.gray, false); return; }
                // The tier index is clamped to 0–4 so TierNames is never read out of range.
                if (pick < d.tier) { SvBlockMsg(d.name + ": precisa de picareta " + SvItems.TierNames[Mathf.Clamp(d.tier,0,4)] + " ou melhor"); SvSwing(Color.gray, false); return; }
            }
            int key = SvWorldGen.Pack(svTarget.x, svTarget.y, svTarget.z);
            // Progress is keyed by the packed block position. Aiming at a different block restarts
            // the timer and recomputes the break time for the held item and skill.
            if (key != svMineKey) { svMineKey = key; svMineT = 0f; svMineNeed = SvItems.BreakTime(svTargetB, held, SvSkillGather(d)); }
            svMineT += Time.deltaTime;
            SvSwing(d.side, true);
            // p runs from 0 to 1, and the 0.01 floor keeps a zero break time from dividing by
            // zero.
            float p = Mathf.Clamp01(svMineT / Mathf.Max(0.01f, svMineNeed));
            if (svCrackMat != null)
            {
                // Crack opacity rises from 0.10 to 0.60 as p goes from 0 to 1.
                svCrackMat.color = new Color(0, 0, 0, 0.10f + 0.5f * p);
                svCrack.localScale = Vector3.one * (1.01f + 0.02f * Mathf.Sin(Time.time * 40f) * p); // treme a medida que racha
            }
            if (svMineT < svMineNeed) return;
            // The key is reset before breaking, so the next block starts a fresh timer.
            svMineKey = int.MinValue; svMineT = 0f;
            SvBreak(svTarget, svTargetB, held);
        }

        /// <summary>Aviso de bloqueio acima do jogador, no máximo um a cada 2,5s (tempo sem escala).</summary>
        void SvBlockMsg(string text)
        {
            // Messages arriving within 2.5s of the last one are dropped, not queued.
            if (Time.unscaledTime < svBlockMsgT) return;
            svBlockMsgT = Time.unscaledTime + 2.5f;
            if (player != null) Fx.Text(text, player.transform.position + Vector3.up * 2.5f, new Color(1f, 0.7f, 0.5f), 0.7f, 1.6f);
        }

        void SvSwing(Color col, bool chips)
        {
            if (player == null) return;
            float dtn = Time.deltaTime;
            svSwingT += dtn;
            // Each 0.3s cycle spends its first 45% in the raised pose and the rest in the
            // downswing pose.
            float loop = Mathf.Repeat(svSwingT, 0.30f) / 0.30f;
            if (!player.Busy)
            {
                if (loop < 0.45f) player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 26f);
                else player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 48f);
            }
            // Aims at the center of the targeted face: block center plus half the face normal.
            Vector3 target = SvWorldOf(svTarget.x, svTarget.y, svTarget.z) + Vector3.one * 0.5f + (Vector3)svTargetN * 0.5f;
            Vector3 dir = Combat.Flat(target - player.transform.position);
            // The player turns toward the face on the ground plane, unless it is almost straight
            // above or below.
            if (dir.sqrMagnitude > 0.01f) player.facing = dir.normalized;
            // True only on the frame where svSwingT has just crossed a multiple of 0.3, so chips
            // and sound fire once per swing.
            if (Mathf.Repeat(svSwingT, 0.3f) < dtn)
            {
                if (chips) using (NetSync.Scope scope = NetSync.Local()) Fx.Burst(target + (Vector3)svTargetN * 0.05f, col, 4, 2.5f, 0.07f, 0.35f, 8f, 0.6f);
                Sfx.Play(Snd.Mine, 0.3f, 0.9f + Random.value * 0.3f);
            }
        }
    }
}
