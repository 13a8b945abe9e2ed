/*
 * Helper objects that each hold the values one WorldMode callback needs and expose that callback
 * as a method. The build-object removal helper undoes a placed object through DoOp, refunds it,
 * plays feedback and saves. The corruption helpers draw glowing vein boxes onto a list, gate the
 * start of a corrupt point, and answer a relay invite. The remaining helpers forward stored values
 * to SupportFx, Tooltip or a binary writer. Several helpers reach WorldMode only through another
 * helper's world field, so that helper must be filled in first.
 */
using SelvaNex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        private sealed class RemoveObjScope {
            public WorldMode world;
            public BuildView v;
            public int oid;
            public bool house;
            public int k;
            public BuildObj o;
            public RemoveObjScope() {
            }
            /// <summary>
            /// The view can leave buildViews before this runs, so it returns early without changing
            /// anything. The refund only happens when DoOp accepts op 5 for oid.
            /// </summary>
            internal void Remove() { if (!world.buildViews.Contains(v)) return;
                    if (!world.DoOp(v, new BuildOp(5, oid))) return;
                    // House objects give back a project by incrementing houseProjects at k - 100,
                    // so k must be at least 100 here. Other objects refund half of ObjPrice(k)
                    // unless BmFree is set.
                    if (house) Save.houseProjects[k - 100]++; else if (!BmFree) Save.gold += ObjPrice(k) / 2;
                    Sfx.Play(Snd.Click, 0.6f, 0.8f);
                    // Places the burst 0.4 above the object's cell, converted from o.pos by the
                    // BuildCore axis helpers and offset by the view's origin.
                    Vector3 bp = v.origin + new Vector3(BuildCore.OX(o.pos), BuildCore.OY(o.pos) + 0.4f, BuildCore.OZ(o.pos));
                    // The burst is emitted inside a NetSync.Local() block, and the world is saved
                    // after every successful removal.
                    using (NetSync.Local()) Fx.Burst(bp, C(""), 14, 4, 0.12f, 0.5f, 6, 0.6f); WorldSave.Save(); }
            /// <summary>
            /// Closes the open UI before removing, so the removal runs with nothing open.
            /// </summary>
            internal void CloseAndRemove() { world.Close();
                                    Remove(); }
        }
        private sealed class AreaGlowScope {
            public WorldMode world;
            public Vector3 p;
            public Color c;
            public AreaGlowScope() {
            }
            internal void Glow() { SupportFx.AreaGlow(p, 12, c); }
        }
        private sealed class FighterMarkScope {
            public Fighter ff;
            public ClassFx es;
            public FighterMarkScope() {
            }
            internal void Mark() { SupportFx.BuffMark(ff, es.stat, es.v); }
        }
        private sealed class PlayerMarkScope {
            public ClassFx es;
            public WorldMode.AreaGlowScope area;
            public PlayerMarkScope() {
            }
            /// <summary>
            /// Reads the player through the shared AreaGlowScope's world field, so that scope must
            /// already be set.
            /// </summary>
            internal void Mark() { SupportFx.BuffMark(area.world.player, es.stat, es.v); }
        }
        private sealed class PickedMarkScope {
            public Fighter.BuffStat bsel;
            public float vsel;
            public WorldMode.AreaGlowScope area;
            public PickedMarkScope() {
            }
            internal void Mark() { SupportFx.BuffMark(area.world.player, bsel, vsel); }
        }
        private sealed class TooltipScope {
            public WorldMode world;
            public Vector2 tipAt;
            public string tipName, tipDesc;
            public Color tipCol;
            public TooltipScope() {
            }
            internal void Show() { world.Tooltip(tipAt, tipName, tipDesc, tipCol); }
        }
        private sealed class CorruptVeinScope {
            public WorldMode world;
            public System.Random rnd;
            public CorruptPoint c;
            public List<WorldGen.Box> boxes;
            public CorruptVeinScope() {
            }
            /// <summary>
            /// Maps NextDouble's [0,1) into [a,b); for example, Range(-0.35, 0.35) with a roll of
            /// 0.75 gives 0.175.
            /// </summary>
            internal float Range(float a, float b) { return a + (float)rnd.NextDouble() * (b - a); }
            /// <summary>
            /// Samples ground at the corrupt point's x/z plus the local offset and returns the
            /// height relative to the point, so boxes are built in the point's local frame.
            /// </summary>
            internal float LocalGround(float lx, float lz) { return world.gen.Ground(c.pos.x + lx, c.pos.z + lz) - c.pos.y; }
            internal void AddBox(Vector3 mn, Vector3 mx, Color col, bool glow = false, bool collide = false) { boxes.Add(new WorldGen.Box { min = mn, max = mx, col = (Color32)col, glow = glow, collide = collide }); }
            /// <summary>
            /// Walks forward in 0.55 steps, turning up to 0.35 rad each way per step, so len 5.5
            /// gives 10 steps. Each step adds a dark base 0.08 wider on each side and a thinner
            /// glowing strip on top that is brighter for the first 2 units. Width shrinks along the
            /// walk by a factor of RollTime. With 7% odds per step it forks at ±0.9 rad for 60% of
            /// the remaining length, and depth stops at 2.
            /// </summary>
            internal void Vein(Vector2 p, float ang, float len, float w, int depth) { float t = 0; while (t < len) { float step = 0.55f; ang += Range(-0.35f, 0.35f); p += new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * step; t += step; float g = LocalGround(p.x, p.y); float ww = w * (1 - t / len * RollTime); AddBox(new Vector3(p.x - ww - 0.08f, g + 0.06f, p.y - ww - 0.08f), new Vector3(p.x + ww + 0.08f, g + 0.1f, p.y + ww + 0.08f), new Color(0.06f, 0.02f, 0.1f)); AddBox(new Vector3(p.x - ww, g + 0.08f, p.y - ww), new Vector3(p.x + ww, g + 0.13f, p.y + ww), Color.Lerp(CpPurple, Color.white, t < 2 ? 0.4f : 0.1f), glow: true); if (depth < 2 && rnd.NextDouble() < 0.07) Vein(p, ang + ((rnd.NextDouble() < 0.5) ? 0.9f : -0.9f), (len - t) * 0.6f, ww * RollTime, depth + 1); } }
        }
        private sealed class CorruptPointScope {
            public CorruptPoint cp;
            public WorldMode.CorruptVeinScope scope;
            public CorruptPointScope() {
            }
            /// <summary>
            /// A point can start only when no event is running, it has a visual that is not
            /// cleaned, and the player is neither in a dungeon nor in the sky.
            /// </summary>
            internal bool CanStart() { return scope.world.cpEvent == null && cp.vis != null && !cp.visClean && !scope.world.inDungeon && !scope.world.inSky; }
            internal void Start() { scope.world.CpStart(cp); }
        }
        private sealed class CorruptDialogScope {
            public WorldMode world;
            public WorldNet net;
            public CorruptDialogScope() {
            }
            internal void CloseDialog() { world.dialog = null; }
        }
        private sealed class CorruptTriggerScope {
            public uint owner;
            public WorldMode.CorruptDialogScope scope;
            public CorruptTriggerScope() {
            }
            /// <summary>
            /// The dialog is cleared before the checks, so it closes even when the player is in a
            /// dungeon or below level 50. Only then is the owner remembered and a packet with a
            /// single byte 1 relayed to them.
            /// </summary>
            internal void Accept() { scope.world.dialog = null; if (scope.world.inDungeon || Save.level < 50) return;
                                scope.world.corruptPendingOwner = owner; scope.net.SendRelay(owner, Pack((byte)86
                                        , w => w.Write((byte)1))); }
        }
        private sealed class CorruptStateWriter {
            public int seed;
            public int tier;
            public float left;
            public CorruptStateWriter() {
            }
            /// <summary>
            /// Field order is byte 7, int seed, one byte of tier, then float left; tier is cast to
            /// byte, so values above 255 wrap, and the reader must match this order.
            /// </summary>
            internal void Write(System.IO.BinaryWriter w) { w.Write((byte)7); w.Write(seed); w.Write((byte)tier); w.Write(left); }
        }
        private sealed class AreaRollScope {
            public System.Random rd;
            public Vector3 A;
            internal float Roll() { return (float)rd.NextDouble(); }
            /// <summary>
            /// Accepts points whose Combat.Flat offset from A is shorter than 43.
            /// </summary>
            internal bool InRange(Vector3 p) { return Combat.Flat(p - A).magnitude < 43f; }
        }
    }
}
