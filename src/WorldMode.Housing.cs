/*
 * Builds the hero sword effects over the altar and runs the housing lots. ReserveSkyLots fills
 * skyLots before BuildLots turns realm lots and sky lots into LotViews. Each LotView is keyed by a
 * string that Save.plots entries store. MakeLot builds the permanent frame and then the removable
 * content, and the sign's interactable opens LotMenu for buying, selling or entering build mode.
 * Each frame, UpdateHousing hides roofs around the player and opens build mode on G, and
 * DrawLotLabels draws the floating sign labels. OpenArchitectDialog sells house projects that
 * LotMenu hands back when a lot is sold.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // --- heroic sword effects: loot beam in hero gold, a spiral aura,
        //     rising particles and a glow on the ground around the altar
        void BuildHeroSwordFx()
        {
            // Effects exist only in realm 0 with a generated hero sword. heroFx must be assigned
            // before the Aura calls, since every Aura parents its particle system to it.
            if (gen == null || !gen.hasHeroSword || gen.realm != 0) return;
            heroFx = new GameObject("EspadaDoHeroiFx").transform;
            heroFx.SetParent(root, false);
            heroFx.position = gen.HeroSword;
            // blaze - vertical loot beam in hero colors
            var blaze = new GameObject("Feixe").transform;
            blaze.SetParent(heroFx, false);
            // The beam root is scaled by AltarTopR, so the height argument below is divided by the
            // same factor to undo that scale once the beam is built under it.
            blaze.localScale = Vector3.one * AltarTopR;
            float sh = 62.715004f;
            LootBeam.Build(blaze, 4, HeroGold, sh / AltarTopR);
            // spiral up over the altar
            Aura("AuraEspiral", 9f, 2.5f, 7f, 60f,
                new Color(1f, 0.9f, 0.55f), new Color(0.55f, 0.95f, 1f),
                0.5f, 1.1f, 1.2f, 220);
            // rising particles
            Aura("AuraSubindo", 15f, 1.2f, 9f, 28f,
                new Color(1f, 0.82f, 0.4f), new Color(1f, 0.97f, 0.8f),
                0.35f, 0.8f, 0.35f, 140);
            // glow on the ground
            Aura("BrilhoChao", 6f, 0.4f, 4f, 10f,
                new Color(1f, 0.85f, 0.45f), new Color(1f, 0.7f, 0.3f),
                2.5f, 4.5f, 0.1f, 40);
        }

        /// <summary>
        /// Creates one looping particle system under heroFx. It spawns on a flat ring of the given
        /// radius and rises at upMin..upMax per second, while orbit spins it around Y and a small
        /// radial pull draws it inward. rate is emitted per second and max caps the live count. For
        /// example, the spiral's 60 per second with 4–7 s lifetimes would want 240–420 particles,
        /// so it is capped at 220.
        /// </summary>
        void Aura(string name, float radius, float upMin, float upMax,
            float rate, Color a, Color b, float sizeMin, float sizeMax, float orbit, int max)
        {
            var ps = new GameObject(name).AddComponent<ParticleSystem>();
            ps.transform.SetParent(heroFx, false);
            ps.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            // Stops and clears the new system so it is configured while idle and only starts at
            // the Play call below.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = ps.main;
            m.loop = true;
            m.maxParticles = max;
            m.startLifetime = new ParticleSystem.MinMaxCurve(4f, 7f);
            m.startSpeed = 0f;
            m.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            m.startColor = new ParticleSystem.MinMaxGradient(a, b);
            m.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Pause culling stops simulating while the system is off screen.
            m.cullingMode = ParticleSystemCullingMode.Pause;
            var em = ps.emission;
            em.rateOverTime = rate;
            var sh = ps.shape;
            sh.enabled = true;
            // The circle shape lies in the local XY plane. The -90° X rotation lays it flat on the
            // ground, and radiusThickness 0.35 emits only from the outer 35% band of the radius.
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radius = radius;
            sh.radiusThickness = 0.35f;
            sh.rotation = new Vector3(-90f, 0f, 0f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            // Unity requires all velocity axes to use the same curve mode, so x and z get a zero
            // two-constant range to match the random y range.
            vel.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
            vel.y = new ParticleSystem.MinMaxCurve(upMin, upMax);
            vel.orbitalY = new ParticleSystem.MinMaxCurve(orbit);
            // Negative radial velocity draws particles slightly toward the axis, tightening the
            // orbit as they rise.
            vel.radial = new ParticleSystem.MinMaxCurve(-0.15f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // Color keys are white so the random start tint is kept. Alpha fades in to 0.9 by 15%
            // of life, eases to 0.6 at 70% and vanishes at the end.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.15f),
                        new GradientAlphaKey(0.6f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(grad);
            var siz = ps.sizeOverLifetime;
            siz.enabled = true;
            // The size multiplier starts at half, peaks at full size at 30% of life and shrinks to
            // 0.2.
            siz.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.2f)));
            var r = ps.GetComponent<ParticleSystemRenderer>();
            Shader add = Resources.Load<Shader>("DrazzygAdditive");
            // Falls back to the built-in sprite shader when the additive shader is missing or
            // unsupported on this device.
            if (add == null || !add.isSupported) add = Shader.Find("Sprites/Default");
            // Queue 3012 sits in the transparent range, after the default transparent queue of
            // 3000. A new material is made for each aura and shares the cached soft texture.
            r.sharedMaterial = new Material(add) { mainTexture = HeroSoft(), renderQueue = 3012 };
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            ps.Play();
            FxCull.Attach(ps, radius, 2.5f);
        }

        /// <summary>Soft circular texture, generated once.</summary>
        static Texture2D HeroSoft()
        {
            // The texture is cached in a static field, so every aura after the first reuses it.
            if (heroSoftTex != null) return heroSoftTex;
            var t = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the texture out of the hierarchy and alive across scene loads,
            // which matches the static cache outliving the scene.
            t.hideFlags = HideFlags.HideAndDontSave;
            heroSoftTex = t;
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // Maps pixel centers into -1..1. For example, x=0 gives 0.5/16-1 = -0.96875,
                    // and x=15 gives -0.03125.
                    float dx = (x + 0.5f) / 16f - 1f, dy = (y + 0.5f) / 16f - 1f;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Alpha is (1-d)^1.8, clamped at 0. Near the center (d≈0.044) it is about
                    // 0.92, and it reaches 0 at the edge circle and in the corners.
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - d), 1.8f)));
                }
            t.Apply();
            return heroSoftTex;
        }

        // interior pieces
        static bool IsInterior(int kind)
        {
            // Out-of-range kinds, including the negative house kinds, are never interior. Category
            // 4 marks interior pieces.
            return kind >= 0 && kind < BuildItems.Length && BuildItems[kind].cat == 4;
        }

        PlotData FindPlot(string key)
        {
            // Linear scan that skips null entries. The first plot with a matching key wins, and
            // null means the lot is unowned.
            foreach (var d in Save.plots) if (d != null && d.key == key) return d;
            return null;
        }

        /// <summary>The owner and the owner's family may edit a plot.</summary>
        bool CanEditPlot(PlotData d)
        {
            // Family membership is checked against the plot owner's name, so the family of the
            // current character may edit.
            return d != null && (d.owner == Save.charName
                || (Save.family != null && Save.family.Contains(d.owner)));
        }

        void ReserveSkyLots()
        {
            // Cleared first so repeated calls do not append duplicates.
            skyLots.Clear();
            var rings = new[] { 165f, 300f, 222f, 340f };
            // The loop header picks each ring's start angle, step and count cap. Rings beyond
            // SerpentR start at 3°, rings between 200 and 250 start at 14°, and others start at
            // 8°. Rings under 200 step 24°, then rings beyond SerpentR step 12°, rings under 250
            // step 18° and the rest 15°. The cap (12 or 32) compares against the whole list, so it
            // limits the running total across rings rather than each ring.
            foreach (float r in rings)
                for (float ang0 = r > SerpentR ? 3f : (r > 200f && r < 250f ? 14f : 8f); ang0 < 360f && skyLots.Count < (r < 200f || r == 300f ? 12 : 32); ang0 += r < 200f ? 24f : (r > SerpentR ? 12f : (r < 250f ? 18f : 15f)))
                {
                    float rad = ang0 * Mathf.Deg2Rad;
                    float x = Mathf.Cos(rad) * r, z = Mathf.Sin(rad) * r;
                    // A point within 15 of an already reserved spot is skipped. Accepted lots sit
                    // at height 170 and reserve 17 around themselves, wider than the test radius,
                    // so later candidates keep their distance.
                    if (!IsReserved(x, z, 15f)) { skyLots.Add(new Vector3(x, 170f, z)); Reserve(x, z, 17f); }
                }
        }

        /// <summary>(Re)builds every plot view.</summary>
        void BuildLots()
        {
            lotViews.Clear();
            if (gen == null) return;
            // Realm lots appear in any realm other than 0, and in realm 0 only when DrazygLotsOn.
            // Keys are "r<realm>:<index>", so the order of gen.lots must stay stable for saved
            // plots to find their lot.
            if (gen.realm != 0 || DrazygLotsOn)
                for (int i = 0; i < gen.lots.Count; i++)
                    MakeLot("r" + gen.realm + ":" + i, gen.lots[i], false);
            // Sky lots exist only in realm 0 with lots enabled, keyed "sky:<index>" into the
            // skyLots order set by ReserveSkyLots.
            if (gen.realm == 0 && DrazygLotsOn)
                for (int i = 0; i < skyLots.Count; i++)
                    MakeLot("sky:" + i, skyLots[i], true);
        }

        void ClearHousing()
        {
            // Unlike ExitBuild, this leaves build mode without saving.
            lotViews.Clear(); buildLot = null;
            if (buildGhost != null) Destroy(buildGhost.gameObject);
            buildGhost = null;
        }

        void MakeLot(string key, Vector3 c, bool sky)
        {
            var lv = new LotView { key = key, c = c, sky = sky };
            lv.root = new GameObject("Terreno " + key).transform;
            // Sky lots go under skyRoot when it exists, otherwise under the main root.
            lv.root.SetParent(sky && skyRoot != null ? skyRoot : root, false);
            lv.root.position = c;
            BuildLotFrame(lv);                                          // quina + placa (estrutura)
            // The sign pivot in BuildLotFrame sits at -H-0.6 = -10.6, so this offset and H must
            // change together.
            lv.signPos = c + new Vector3(0f, 0f, -10.6f);              // placa na frontal
            // the purchase sign: interactable with radius 3
            lv.it = new Interactable { pos = lv.signPos, radius = 3f };
            // The closure captures this LotView, so the menu always reflects its current Data.
            lv.it.use = () => LotMenu(lv);
            interactables.Add(lv.it);
            lotViews.Add(lv);
            // The frame is built first so RebuildLotContent can find the sign board at
            // "Placa/Quadro".
            RebuildLotContent(lv);
        }

        /// <summary>The permanent part: the lot's corners, edges and sign.</summary>
        void BuildLotFrame(LotView lv)
        {
            // H is the half-width, so posts and strips sit at ±10 around the center, matching the
            // ±10 test in LotAt.
            float H = 10f;                                              // lote 20x20
            var wood = C("534a4a"); var metal = C("9a9284");
            // corner posts
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    VoxelFactory.Cube(lv.root, new Vector3(sx * H, 0.4f, sz * H), new Vector3(0.5f, 0.8f, 0.5f), wood, false, true, true, "v");
                    VoxelFactory.Cube(lv.root, new Vector3(sx * H, 0.85f, sz * H), new Vector3(0.6f, 0.12f, 0.6f), metal, false, false, true, "v");
                }
            // flat edge strips
            foreach (float s in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(lv.root, new Vector3(0f, 0.03f, s * H), new Vector3(H * 2f, 0.06f, 0.25f), metal, false, false, false, "v");
                VoxelFactory.Cube(lv.root, new Vector3(s * H, 0.03f, 0f), new Vector3(0.25f, 0.06f, H * 2f), metal, false, false, false, "v");
            }
            // the purchase sign on the front
            var sign = VoxelFactory.Pivot(lv.root, new Vector3(0f, 0f, -H - 0.6f), "Placa");
            VoxelFactory.Cube(sign, new Vector3(0f, 0.8f, 0f), new Vector3(0.18f, 1.6f, 0.18f), C("2a261c"), false, true, true, "v");
            VoxelFactory.Cube(sign, new Vector3(0f, 1.55f, -0.05f), new Vector3(1.6f, 0.8f, 0.1f), C("8a6040"), false, false, true, "v");
            // This board's name is the path RebuildLotContent uses to recolor it.
            VoxelFactory.Cube(sign, new Vector3(0f, 1.55f, -0.11f), new Vector3(1.3f, 0.55f, 0.03f), C("f2ece0"), false, false, true, "Quadro");
        }

        /// <summary>Rebuilds the removable content (transforms parented to lv.content,
        /// destroyed wholesale - never touches the lot frame).</summary>
        void RebuildLotContent(LotView lv)
        {
            // The old content is dropped and a fresh pivot is made, so a rebuild never accumulates
            // pieces.
            if (lv.content != null) Destroy(lv.content.gameObject);
            lv.content = VoxelFactory.Pivot(lv.root, Vector3.zero, "Conteudo");
            // The roof is set only when a house is built, and UpdateHousing skips lots whose roof
            // is null.
            lv.roof = null;
            var d = lv.Data;
            // the sign's board color tells free and owned lots apart
            var quad = lv.root.Find("Placa/Quadro");
            // Green marks a lot for sale and red an owned one. The board is recolored on every
            // rebuild, so buying or selling updates it.
            if (quad != null) quad.GetComponent<MeshRenderer>().sharedMaterial = VoxelFactory.Lit(d == null ? C("8ae06a") : C("a02030"));
            if (d == null) return;
            // Valid house indices are 0..2, matching the three names and prices, and negative
            // means no house.
            if (d.house >= 0 && d.house < 3)
            {
                var hp = VoxelFactory.Pivot(lv.content, new Vector3(d.houseX, 0f, d.houseZ), "Casa");
                hp.localRotation = Quaternion.Euler(0f, d.houseRot, 0f);
                lv.roof = BuildHouse(hp, d.house);
            }
            foreach (var it in d.items)                         // placed build items
            {
                if (it == null || it.kind < 0 || it.kind >= BuildItems.Length) continue;
                // interior pieces sit on the house floor; the rest on the lot
                var ip = VoxelFactory.Pivot(lv.content, new Vector3(it.x, IsInterior(it.kind) ? HouseFloorY : 0f, it.z), BuildItems[it.kind].name);
                ip.localRotation = Quaternion.Euler(0f, it.rot, 0f);
                BuildItemModel(ip, it.kind, true);
            }
        }

        void LotMenu(LotView lv)
        {
            var d = lv.Data;
            // Ground lots cost 5000 and sky lots SkyLotPrice. Both menus and the labels use the
            // same rule.
            int price = lv.sky ? SkyLotPrice : 5000;
            if (d == null)                                              // compra
            {
                var di = new Dialog { title = "Terreno à venda", color = C("8ae06a") };
                di.text = (lv.sky
                    ? "Um terreno em Himmelstor, no reino dos céus."
                    : "Um terreno numa zona segura, pronto para receber a sua casa.")
                    + "\nPreço: " + price.ToString("N0") + " Ygras.  Cada personagem pode ter um terreno.";
                // Any plot in the save counts, so each character holds at most one lot.
                if (Save.plots.Count > 0)
                    di.text += "\n<color=#ff8a80>Você já tem um terreno.</color>";
                di.Add("Comprar terreno", () =>
                {
                    dialog = null;
                    // Both checks are repeated at click time because the warning above is
                    // informational only.
                    if (Save.plots.Count > 0) { Toast("Você já tem um terreno", "venda o atual na placa dele primeiro", C("ffd84d")); return; }
                    if (Save.gold < price) { Toast("Ygras insuficientes", "o terreno custa " + price.ToString("N0"), C("ffd84d")); return; }
                    Save.gold -= price;
                    // The plot stores this lot's key and the character's name, and that record is
                    // what turns the lot into an owned one.
                    Save.plots.Add(new PlotData { key = lv.key, owner = Save.charName });
                    RebuildLotContent(lv);
                    Sfx.Play(Snd.Coin, 0.9f, 1f, 0f);
                    Fx.Banner("TERRENO COMPRADO", "aperte G dentro do terreno para construir", C("8ae06a"), GainLife);
                    using (NetSync.Local()) Fx.Ring(lv.c + Vector3.up * 0.1f, 2f, C("8ae06a"), dur: 0.8f, maxR: 12f);
                    WorldSave.Save();
                });
                di.Add("Fechar", Close);
                dialog = di;
            }
            else                                                        // do dono ou da família: construção
            {
                var di = new Dialog { title = "Terreno de " + d.owner, color = C("8ae06a") };
                // HouseNames is indexed only when a house is placed.
                di.text = d.house >= 0 ? "Aqui fica o(a) " + HouseNames[d.house] + " de " + d.owner + "." : "Terreno de " + d.owner + ", ainda sem casa.";
                if (CanEditPlot(d))
                {
                    di.text += "\nNo modo construção dá para colocar a casa, árvores, jardim e decoração.";
                    di.Add("Modo construção", () => { dialog = null; EnterBuild(lv); });
                    // Family members may build, but only the owner sees the sell option.
                    if (d.owner == Save.charName)               // só o próprio vende (devolve metade)
                        di.Add("Vender terreno", () =>
                        {
                            var c2 = new Dialog { title = "Vender o terreno?", color = C("ff8080") };
                            // Integer division gives back half, for example 2500 of 5000.
                            c2.text = "Você recebe metade do valor de volta (" + (price / 2).ToString("N0") + " Ygras). A casa volta como projeto e os enfeites somem.";
                            c2.Add("Vender", () =>
                            {
                                // A placed house is credited back as a project so it can be built
                                // again, while placed items are discarded.
                                dialog = null; if (d.house >= 0) Save.houseProjects[d.house]++;
                                // Removing the plot frees the lot, and the rebuild below clears
                                // its content and turns the board green.
                                Save.plots.Remove(d);
                                Save.gold += price / 2;
                                RebuildLotContent(lv);
                                Sfx.Play(Snd.Coin, 0.7f, 0.8f, 0f);
                                WorldSave.Save();
                            });
                            c2.Add("Cancelar", Close);
                            dialog = c2;
                        });
                }
                di.Add("Fechar", Close);
                dialog = di;
            }
        }

        /// <summary>
        /// Returns the first lot in lotViews whose square of half-width 10+pad contains p on x and
        /// z, within 8 vertically. With pad 1, standing 10.5 from the center still counts.
        /// </summary>
        LotView LotAt(Vector3 p, float pad = 0f)
        {
            // lot frame: 10 around the lot center
            foreach (var lv in lotViews)
                if (Mathf.Abs(p.x - lv.c.x) < 10f + pad && Mathf.Abs(p.z - lv.c.z) < 10f + pad && Mathf.Abs(p.y - lv.c.y) < 8f)
                    return lv;
            return null;
        }

        /// <summary>Screen-space label for plots near the player (OnGUI).</summary>
        void DrawLotLabels()
        {
            // OnGUI runs several times per frame, so drawing happens only on the Repaint pass.
            if (player == null || cam == null || Event.current.type != EventType.Repaint) return;
            var pp = player.transform.position;
            foreach (var lv in lotViews)
            {
                var wp = lv.signPos + Vector3.up * 2.4f;
                float dist = (wp - pp).magnitude;
                if (dist > 28f) continue;
                var s = cam.WorldToScreenPoint(wp);
                // A negative z means the point is behind the camera.
                if (s.z < 0f) continue;
                // Screen coordinates start at the bottom, while GUI starts at the top, so y is
                // flipped and both axes are divided by the GUI scale.
                float gx = s.x / Gui.Scale, gy = (Screen.height - s.y) / Gui.Scale;
                // Labels are fully opaque within 22 and fade out by 28. For example, a distance of
                // 25 gives alpha 0.5.
                float a = Mathf.Clamp01((28f - dist) / 6f);
                var data = lv.Data;
                bool mine = data != null && CanEditPlot(data);
                string head = data == null ? "TERRENO À VENDA" : "TERRENO DE";
                string line = data == null ? ((lv.sky ? SkyLotPrice : 5000).ToString("N0") + " Ygras") : data.owner;
                // Green marks a lot for sale, gold one the player may edit, and muted purple
                // anyone else's.
                Color nameCol = data == null ? C("8ae06a") : mine ? C("ffd054") : C("89747e");
                // The width grows 9 per character plus 40, clamped to 120..280. An 11-character
                // line gives 139.
                float w = Mathf.Clamp(line.Length * 9f + 40f, 120f, 280f);
                var plate = new Rect(gx - w / 2, gy - 44f, w, 40f);
                Gui.RoundRect(plate, new Color(0.05f, 0.04f, 0.08f, 0.78f * a), 9f);
                Gui.RoundFrame(plate, new Color(nameCol.r, nameCol.g, nameCol.b, 0.6f * a), 1.2f, 9f);
                Gui.Text(new Rect(plate.x, plate.y + 2f, w, 15f), head, 10, new Color(0.85f, 0.85f, 0.9f, 0.85f * a), TextAnchor.MiddleCenter);
                Gui.Text(new Rect(plate.x, plate.y + 15f, w, 24f), line, 16, new Color(nameCol.r, nameCol.g, nameCol.b, a), TextAnchor.MiddleCenter, FontStyle.Bold);
            }
        }

        /// <summary>Per-frame: hides the roof while the player is inside a house.</summary>
        void UpdateHousing(Vector3 pp)
        {
            foreach (var lv in lotViews)
            {
                if (lv.roof == null) continue;
                var d = lv.Data;
                if (d == null || d.house < 0) continue;
                // player position in the house's local frame
                var cellW = lv.c + new Vector3(d.houseX, 0f, d.houseZ);
                // Rotating the offset by -houseRot undoes the house rotation, so the footprint
                // test below is axis-aligned.
                var local = Quaternion.Euler(0f, -d.houseRot, 0f) * (pp - cellW);
                // HouseSize holds the footprint, with its second component used as the local z
                // extent.
                var hs = HouseSize[d.house] * 0.5f;
                bool inside = Mathf.Abs(local.x) < hs.x && Mathf.Abs(local.z) < hs.y
                              && local.y > -1f && local.y < 9f;
                // SetActive is called only when the roof state must change.
                if (lv.roof.gameObject.activeSelf == inside)
                    lv.roof.gameObject.SetActive(!inside);
            }
            // build mode: enter with G inside your lot
            if (buildLot == null && !InputLocked && InputUtil.KeyDown(AVKey.G))
            {
                var here = LotAt(pp, 1f);
                if (here != null)
                {
                    var dd = here.Data;
                    if (dd == null) Toast("Terreno à venda", "compre na placa da frente", C("8ae06a"));
                    else if (!CanEditPlot(dd)) Toast("Terreno de " + dd.owner, "só o dono e a família podem construir", C("ffb04d"));
                    else EnterBuild(here);
                }
            }
            // Runs every frame, whether or not a build lot is active.
            UpdateBuild(pp);
        }

        void OpenArchitectDialog()
        {
            var d = new Dialog { title = "Arquiteta Celina  -  Projetos de Casa", color = C("8ad0ff") };
            // With lots closed, the dialog only reports owned projects and offers no purchase.
            if (!DrazygLotsOn)
            {
                // plots closed: only the owned projects are listed
                d.text = "Os terrenos do anel da Árvore Mãe e de Himmelstor estão fechados por enquanto."
                    + "\n\nEstamos preparando algo bem maior: a <b>Ilha do Lar</b>, uma ilha só sua, com espaço de sobra para construir e plantar. Os projetos de casa que você já comprou ficam guardados para ela."
                    + "\nSeus projetos: " + Save.houseProjects[0] + " Chalé  •  " + Save.houseProjects[1] + " Casa de Campo  •  " + Save.houseProjects[2] + " Mansão";
                d.Add("Fechar", Close);
                dialog = d;
                return;
            }
            d.text = "Olá! Eu desenho casas para qualquer terreno das zonas seguras: o anel de jardins da Árvore Mãe, Himmelstor e as capitais de Valhar."
                + "\nCompre um terreno na placa dele, compre um projeto aqui e construa no modo construção (G dentro do terreno)."
                + "\nSeus projetos: " + Save.houseProjects[0] + " Chalé  •  " + Save.houseProjects[1] + " Casa de Campo  •  " + Save.houseProjects[2] + " Mansão";
            for (int i = 0; i < 3; i++)
            {
                // A per-iteration copy is needed because a C# for loop shares one variable, which
                // would leave every callback seeing 3.
                int k = i;
                d.Add(HouseNames[k] + "  (" + HousePrice[k].ToString("N0") + " Ygras)", () =>
                {
                    if (Save.gold < HousePrice[k]) { Toast("Ygras insuficientes", HouseNames[k] + " custa " + HousePrice[k].ToString("N0"), C("ffd84d")); return; }
                    Save.gold -= HousePrice[k];
                    Save.houseProjects[k]++;
                    Sfx.Play(Snd.Coin, 0.9f, 1f, 0f);
                    Toast("Projeto comprado: " + HouseNames[k], "construa no seu terreno (G)", C("8ad0ff"));
                    WorldSave.Save();
                    // Reopening refreshes the project counts shown in the text.
                    OpenArchitectDialog();
                });
            }
            d.Add("Fechar", Close);
            dialog = d;
        }

        void EnterBuild(LotView lv)
        {
            buildLot = lv; buildEnterFrame = Time.frameCount;
            // a lot without a house opens the house category, otherwise the first item category
            buildCat = (lv.Data != null && lv.Data.house < 0) ? 0 : 1; buildSel = 0;
            buildRot = 0f;
            // -999 matches no house kind (-1..-3) or item index (≥0), which forces the preview
            // model to be rebuilt.
            ghostKind = -999;   // fresh model on the first preview
            Sfx.Play(Snd.Click, 0.6f, 1.1f, 0f);
            Toast("Modo construção", "clique: colocar  •  botão direito: remover  •  Q/E: girar  •  G/Esc: sair", C("8ae06a"));
        }

        void ExitBuild()
        {
            buildLot = null;
            if (buildGhost != null) Destroy(buildGhost.gameObject);
            buildGhost = null; ghostKind = -999;
            // Leaving build mode saves, so placements made while building are persisted on exit.
            WorldSave.Save();
        }

        /// <summary>Current selection as a build-table index (house: -1 - house).</summary>
        int SelectedKind()
        {
            // Houses are encoded as -1 - index, so selection 0 gives -1 and 2 gives -3. Decoding
            // is index = -1 - kind.
            if (buildCat == 0) return -1 - buildSel;
            return CatItems(buildCat)[Mathf.Clamp(buildSel, 0, CatItems(buildCat).Count - 1)];
        }

        static List<int> CatItems(int cat)
        {
            var list = new List<int>();
            // Indices are added in ascending table order, which fixes the order buildSel walks
            // through.
            for (int i = 0; i < BuildItems.Length; i++) if (BuildItems[i].cat == cat) list.Add(i);
            return list;
        }
    }
}
