/*
 * Small nested helper classes of WorldMode, each holding a back-reference (owner, or a panel that
 * leads to owner) plus a few captured values, so their methods can be handed out as Action or Func
 * callbacks to dialogs, debug buttons and DebugJump. The debug panel's entries mostly follow one
 * path: change Save, then call owner.ApplyStats(false), persist with WorldSave.Save() and report
 * with a Toast or chat line. Jump entries pass DebugJump a function that yields the target
 * position rather than a fixed position. Per-item scopes (spawns, docks, dungeons, zones,
 * stations) reach the world only through panel.owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private sealed partial class CorruptTunnelScope
        {
            /// <summary>
            /// Places a solid block over the segment from a to b, resting on the lowest cave roof
            /// found along it, with a randomly added crack decoration inside it.
            /// </summary>
            internal void CapTunnel(Vector3 a, Vector3 b)
            {
                var mid = (a + b) * 0.5f;
                var floor = float.MaxValue;
                // Samples CaveRoofY at five evenly spaced points (t = 0, 0.25, 0.5, 0.75, 1) and
                // keeps the lowest; for samples 40, 35, 38, 41, 39 the floor is 35.
                for (int k = 0; k <= 4; k++) floor = Mathf.Min(floor, CaveRoofY(Vector3.Lerp(a, b, k / 4f)));
                // A lowest sample more than 200 above Y is rejected and the floor falls back to Y.
                if (floor > Y + 200f) floor = Y;
                // Half-extents cover half the x and z span plus 2 on each side; for a=(0,_,0) and
                // b=(10,_,4) this gives (7, 0, 4), centred on mid.
                var half = new Vector3(Mathf.Abs(b.x - a.x) * 0.5f + 2f, 0f, Mathf.Abs(b.z - a.z) * 0.5f + 2f);
                // Height is at least 22 above the floor, plus Next01() scaled by TunnelCeil.
                var roof = floor + 22f + Next01() * TunnelCeil;
                // The solid box starts 4 below the floor and is tinted from crysA toward black by
                // NarrIn.
                AddBox(solid, new Vector3(mid.x - half.x, floor - 4f, mid.z - half.z), new Vector3(mid.x + half.x, roof, mid.z + half.z), Color.Lerp(crysA, Color.black, NarrIn), false, true);
                // Next01 is drawn a second time here, after the roof roll, so reordering these
                // lines changes which random values each box gets. The deco box's footprint is
                // scaled by NarrOut and it is inset 2 from the floor and the roof.
                if (Next01() < 0.5f) AddBox(deco, new Vector3(mid.x - half.x * NarrOut, floor + 2f, mid.z - half.z * NarrOut), new Vector3(mid.x + half.x * NarrOut, roof - 2f, mid.z + half.z * NarrOut), crackA, true, false);
            }
            internal void ExitCorruption()
            {
                owner.LeaveCorruption(true);
            }
            internal bool InCorruptPhaseOne()
            {
                return owner.corruptPhase == 1;
            }
        }

        /// <summary>
        /// Carries what a craft pitch needs to close or come back: the owning WorldMode, the reopen
        /// callback and a lazily filled dismiss handler.
        /// </summary>
        private sealed class CraftOfferScope
        {
            public WorldMode owner;
            public Action reopen;

            public System.Action onDismiss;
            /// <summary>
            /// Invokes reopen directly; the field must be assigned before this is called, or the
            /// call throws.
            /// </summary>
            internal void Reopen()
            {
                reopen();
            }
        }

        /// <summary>
        /// Builds the accept dialog for craft chain cc, in either its fresh or its resumed form,
        /// and handles the accept choice.
        /// </summary>
        private sealed class CraftPitchScope
        {
            public int cc;
            public bool paused;

            public CraftOfferScope offer;
            public System.Action onAccept;
            /// <summary>
            /// Publishes the dialog by assigning owner.dialog; Accept clears that same field.
            /// </summary>
            internal void ShowPitch()
            {
                var d = new Dialog { title = CjTitle[cc], color = CraftGreen };
                // CjStep is negated and clamped to at least 1. A CjStep of -3 resumes at step 3,
                // while 0 or any positive value yields step 1.
                int nextStep = Mathf.Max(1, -offer.owner.CjStep(cc));
                // When paused, the text names the step to resume and its goal; otherwise it names
                // the goal of step 1.
                d.text = CjPitch(cc) + (paused ? $"\n\nVocê parou na etapa {nextStep}: <b>{CjGoal(cc, nextStep)}</b>." : $"\n\nPrimeira etapa: <b>{CjGoal(cc, 1)}</b>.");
                // The accept button's label depends on paused, but it is wired to Accept either
                // way.
                d.Add(paused ? "Retomar missão" : "Aceitar missão", Accept).F();
                // The dismiss handler is created once and stored in offer.onDismiss, so later
                // pitches reuse the same delegate, which calls offer.reopen when run.
                d.Add("Agora não", offer.onDismiss ?? (offer.onDismiss = () => offer.reopen()));
                offer.owner.dialog = d;
            }
            /// <summary>
            /// Registers the chain through CjAccept first, then drops the dialog.
            /// </summary>
            internal void Accept()
            {
                offer.owner.CjAccept(cc);
                offer.owner.dialog = null;
            }
        }

        /// <summary>
        /// Backs every entry of the debug panel. owner is the live world and bg the sky/time
        /// controller. skyHomeSpotFn caches a position delegate so JumpSkyHome does not allocate a
        /// new one on each use.
        /// </summary>
        private sealed class DebugPanelScope
        {
            public WorldMode owner;
            public Background bg;
            public Func<Vector3> spotFn1;

            public Func<Vector3> spotFn2;

            public Func<Vector3> spotFn3;

            public Func<Vector3> spotFn4;

            public Func<Vector3> spotFn5;

            public Func<Vector3> skyHomeSpotFn;

            public Func<Vector3> spotFn7;

            public Func<Vector3> spotFn8;

            public Func<Vector3> spotFn9;

            public Func<Vector3> spotFn10;

            public Func<Vector3> spotFn11;

            public Func<Vector3> spotFn12;
            internal void Levels1()
            {
                owner.DebugLevels(1);
            }
            internal void Levels5()
            {
                owner.DebugLevels(5);
            }
            internal void Levels10()
            {
                owner.DebugLevels(10);
            }
            /// <summary>
            /// Applies 50 debug levels, then drops one colossus piece for each of the five listed
            /// slots. Save.weapon is passed so the pieces can be matched to the current weapon.
            /// </summary>
            internal void Levels50WithColossus()
            {
                owner.DebugLevels(50);
                var pp = owner.player.transform.position;                                  // at the player (not the portal) — pickup range
                foreach (ItemType ty in new[] { ItemType.Weapon, ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back })
                    owner.GmGive(ItemGen.ColossusPiece(owner.rng, ty, Save.weapon), pp);
            }
            internal void WeaponsPlus5()
            {
                // 5 weapon levels' XP per equipped weapon
                foreach (int wh in Save.equipped)
                {
                    // Indices outside 0..41 are skipped, so they never index weaponXp.
                    if (wh < 0 || wh >= 42) continue;
                    // Each pass adds WeaponXpFor of the level that WeaponLevel reports at that
                    // moment. It runs at most five times and stops early once WeaponLevel reaches
                    // AscMax.
                    for (int k = 0; k < 5 && Save.WeaponLevel(wh) < AscMax; k++) Save.weaponXp[wh] += WorldSave.WeaponXpFor(Save.WeaponLevel(wh));
                }
                // ApplyStats runs before saving so the refreshed stats reflect the new XP; the
                // toast only reports the change.
                owner.ApplyStats(false); owner.Toast("Armas +5 níveis", "pontos de arma liberados  (K)", Color.magenta); WorldSave.Save();
            }
            /// <summary>
            /// Raises every classic weapon to AscMax, marks each as ascended, and makes sure one
            /// ascension is active.
            /// </summary>
            internal void AscendAll()
            {
                foreach (int ui in WeaponRegistry.ClassicAll)
                {
                    while (Save.WeaponLevel(ui) < AscMax) Save.weaponXp[ui] += WorldSave.WeaponXpFor(Save.WeaponLevel(ui));
                    Save.SetAscBit(ui);
                }
                // Migrate runs before Active is read, so the active index is checked against
                // migrated data.
                AscensionTree.Migrate(Save);
                if (AscensionTree.Active(Save) < 0)
                {
                    // Prefers the current weapon if it is ascended; otherwise it falls back to
                    // index 0. A negative Save.weapon also falls back to 0.
                    int pick = Save.weapon >= 0 && AscensionTree.Ascended(Save, Save.weapon) ? Save.weapon : 0;
                    owner.ActivateAscension(pick);
                }
                owner.ApplyStats(false); WorldSave.Save(); owner.Toast("Ascensões liberadas", "todas as classes ascendidas  •  ative uma na aba ASCENSÃO (K)", WorldMode.AscGold);
            }
            /// <summary>
            /// Gives the active ascension the sum of AscXpFor(0) through AscXpFor(AscMax-1), the
            /// total XP of every ascension level.
            /// </summary>
            internal void ActiveAscensionMax()
            {
                AscensionTree.Migrate(Save);
                int act = AscensionTree.Active(Save);
                // With no active ascension (a negative index), it only shows a toast and changes
                // nothing.
                if (act < 0) { owner.Toast("Nenhuma Ascensão ativa", "ascenda e ative uma classe antes", WorldMode.C("")); return; }
                long total = 0L;
                for (int k = 0; k < AscMax; k++) total += AscensionTree.AscXpFor(k);
                // The slot's XP is overwritten rather than added to, so running this twice gives
                // the same result.
                Save.ascXpW[act] = total;
                owner.ApplyStats(false); WorldSave.Save();
                owner.Toast(AscensionTree.AscClassName(act) + " no nível 60", "30 pontos para distribuir  (K > ASCENSÃO)", WorldMode.AscGold);
            }
            /// <summary>
            /// Gives the same full XP total to every classic weapon that is ascended, and counts
            /// how many were raised.
            /// </summary>
            internal void AllAscensionsMax()
            {
                AscensionTree.Migrate(Save);
                long total = 0L;
                for (int k = 0; k < AscMax; k++) total += AscensionTree.AscXpFor(k);
                int n = 0;
                foreach (int wh in WeaponRegistry.ClassicAll)
                {
                    // Weapons past the end of ascXpW, or not yet ascended, are skipped and not
                    // counted.
                    if (wh >= Save.ascXpW.Length || !AscensionTree.Ascended(Save, wh)) continue;
                    Save.ascXpW[wh] = total; n++;
                }
                owner.ApplyStats(false); WorldSave.Save();
                // When n is 0, both toast lines switch to a hint to run the ascend-all entry
                // first.
                owner.Toast(n > 0 ? $"{n} ascensões no nível 60" : "Nenhuma classe ascendida", n > 0 ? "30 pontos em cada  (K > ASCENSÃO)" : "use \"Ascender todas as classes\" antes", WorldMode.AscGold);
            }
            internal void GiveStarters()
            {
                // every starter not already owned
                foreach (int wh in WeaponRegistry.ClassicAll)
                    if (!Save.OwnsWeapon(wh)) owner.GmGive(ItemGen.Starter(wh), owner.player.transform.position);
                Save.chosenStart = true; // the tester chose their path
            }
            /// <summary>
            /// Clears all spent passive points, then recomputes stats so the removed bonuses stop
            /// applying at once.
            /// </summary>
            internal void ResetPassives()
            {
                Save.passives.Clear(); owner.ApplyStats(false); owner.Toast("Passivas resetadas", "todos os pontos voltaram", Color.magenta);
            }
            internal void GuildLevels1()
            {
                owner.DebugGuildLevels(1);
            }
            internal void GuildLevels5()
            {
                owner.DebugGuildLevels(5);
            }
            internal void GuildLevels50()
            {
                owner.DebugGuildLevels(50);
            }
            /// <summary>
            /// Adds IceRaidLevel to every material slot and 5000 gold, then gives four random
            /// equipment items and three runes at the player's level, each with its own random
            /// rarity from owner.rng.
            /// </summary>
            internal void GiveMaterials()
            {
                for (int i = 0; i < Materials.Count; i++) Save.mats[i] += IceRaidLevel;
                Save.gold += 5000;
                for (int k = 0; k < 4; k++) owner.GmGive(ItemGen.Equipment(owner.rng, Save.level, (Rarity)(byte)owner.rng.Next(0, 5), null, false, false), owner.player.transform.position);
                for (int k = 0; k < 3; k++) owner.GmGive(ItemGen.Rune(owner.rng, Save.level, (Rarity)(byte)owner.rng.Next(0, 5), Element.None), owner.player.transform.position);
            }
            /// <summary>
            /// Drops one equipment item for each rarity value from 0 to 5 (six items) 2.5 units in
            /// front of the player. A fresh System.Random is used, so owner.rng's sequence is not
            /// advanced.
            /// </summary>
            internal void DropAllRarities()
            {
                if (owner.player == null) return;
                System.Random r = new System.Random();
                Vector3 pos = owner.player.transform.position + owner.player.transform.forward * 2.5f;
                // The level is clamped to at least 1, so a save at level 0 still produces valid
                // items.
                for (int k = 0; k <= 5; k++) owner.DropItem(ItemGen.Equipment(r, Mathf.Max(1, Save.level), (Rarity)k, null, false, false), pos);
                owner.Toast("Drop de teste", "Comum, Raro, Épico, Lendário, Celestial e Mítico no chão", Color.magenta);
            }
            /// <summary>
            /// Unlocks every cosmetic, using the returned count in the toast, and unlocks every
            /// EpicGear index from 0 to All.Length-1.
            /// </summary>
            internal void UnlockCollection()
            {
                int n = Cosmetics.UnlockAll();
                for (int i = 0; i < EpicGear.All.Length; i++) EpicGear.Unlock(i);
                owner.Toast("Coleção completa", $"{n} visuais liberados na Aurora (e na Arena)", VoxelFactory.Hex("ff8fc0"));
            }
            /// <summary>
            /// Adds InspectMaxBytes to gold and one project to each of the first three
            /// houseProjects slots.
            /// </summary>
            internal void HousingTest()
            {
                Save.gold += InspectMaxBytes;
                for (int i = 0; i < 3; i++) Save.houseProjects[i]++;
                owner.Toast("Moradia de teste", "+60.000 Ygras e 1 projeto de cada casa", UnityEngine.Color.magenta);
            }
            /// <summary>
            /// Sets passXp to (PassLevel+1)*1000, capped at 50000, rather than adding to it, so
            /// partial progress is replaced. At level 7 passXp becomes 8000. The level-up effect
            /// plays only if PassLevel actually rose.
            /// </summary>
            internal void PassPlus1()
            {
                var was = owner.PassLevel; Save.passXp = Mathf.Min(50000, (owner.PassLevel + 1) * 1000); WorldSave.Save();
                if (owner.PassLevel > was) PassLevelFx.Play(owner.PassLevel, owner.PassLevel - was, owner.PassLevelRewardText(was, owner.PassLevel));
            }
            /// <summary>
            /// Same as PassPlus1 with +5: at level 7 passXp becomes 12000, and at level 48 the cap
            /// holds it at 50000.
            /// </summary>
            internal void PassPlus5()
            {
                var was = owner.PassLevel; Save.passXp = Mathf.Min(50000, (owner.PassLevel + 5) * 1000); WorldSave.Save();
                if (owner.PassLevel > was) PassLevelFx.Play(owner.PassLevel, owner.PassLevel - was, owner.PassLevelRewardText(was, owner.PassLevel));
            }
            /// <summary>
            /// Keeps an existing spouse name and uses a placeholder only when none is set.
            /// </summary>
            internal void TestWedding()
            {
                owner.Wed(string.IsNullOrEmpty(Save.spouse) ? "Par de Teste" : Save.spouse, new List<string> { "Filho de Teste" });
            }
            /// <summary>
            /// Each jump passes a position function that DebugJump calls, not a precomputed
            /// position. The fixed cabin jumps below all pass true and target height 170.2.
            /// </summary>
            internal void JumpSky()
            {
                owner.DebugJump(() => WorldMode.SkySpawn + Vector3.up * NarrOut, true);
            }
            internal void JumpGalleryCabin()
            {
                owner.DebugJump(() => new Vector3(42f, 170.2f, GalCabinZ), true);
            }
            internal void JumpEastCabin()
            {
                owner.DebugJump(() => new Vector3(72f, 170.2f, -11.5f), true);
            }
            internal void JumpKaraoke()
            {
                owner.DebugJump(() => WorldMode.KaraokeCenter + new Vector3(0, 0.2f, -6), true);
            }
            internal void JumpFarCabin()
            {
                owner.DebugJump(() => new Vector3(84f, 170.2f, 10f), true);
            }
            internal void JumpGalleryDoor()
            {
                owner.DebugJump(() => new Vector3(-66f, 170.2f, 0f), true);
            }
            internal void JumpHeroCabin()
            {
                owner.DebugJump(() => new Vector3(GalHoldZ1, 170.2f, -178f), true);
            }
            internal void JumpForest()
            {
                owner.DebugJump(ForestSpot, false);
            }
            /// <summary>
            /// The zone spot is looked up by DebugZoneSpot when DebugJump calls this method.
            /// </summary>
            internal Vector3 ForestSpot()
            {
                return owner.DebugZoneSpot(Zone.Forest);
            }
            internal void JumpSwamp()
            {
                owner.DebugJump(SwampSpot, false);
            }
            internal Vector3 SwampSpot()
            {
                return owner.DebugZoneSpot(Zone.Swamp);
            }
            internal void JumpTree()
            {
                owner.DebugJump(TreeSpot, false);
            }
            internal Vector3 TreeSpot()
            {
                // Targets 6 units south of the tree door, and SafeSpot adjusts that point before
                // it is used.
                return owner.SafeSpot(WorldGen.TreeDoor + new Vector3(0, 0, -6));
            }
            internal void JumpHeroSword()
            {
                owner.DebugJump(HeroSwordSpot, false);
            }
            internal Vector3 HeroSwordSpot()
            {
                return owner.SafeSpot(owner.gen.HeroSword + new Vector3(0f, 0.5f, -30f));
            }
            internal void JumpVein()
            {
                owner.DebugJump(VeinSpot, false);
            }
            internal Vector3 VeinSpot()
            {
                // Always uses the first vein, so gen.veins must have at least one entry.
                return owner.SafeSpot(owner.gen.veins[0].pos + new Vector3(0, 0, GalHAz0));
            }
            /// <summary>
            /// Searches 24 directions around the first dock's boat for the deep-water point
            /// farthest from the coast. Radii start at 60, step by CorruptDonutOuter and go up to
            /// SideBuildR.
            /// </summary>
            internal void JumpDeepSea()
            {
                var pp = owner.gen.docks[0].boat;
                Vector3 best = pp;
                // Starting at -1 lets the first deep sample win even if CoastDist returns 0. If no
                // sample is deep, best stays at the boat position.
                float bestDist = -1f;
                for (int a = 0; a < 24; a++)
                {
                    float ang = a / SvmFogCell * Mathf.PI * 2f;
                    for (float rr = 60f; rr <= SideBuildR; rr += CorruptDonutOuter)
                    {
                        Vector3 spot = pp + new Vector3(Mathf.Cos(ang) * rr, 0, Mathf.Sin(ang) * rr);
                        if (!owner.gen.IsDeep(spot.x, spot.z)) continue;
                        float d = owner.CoastDist(spot.x, spot.z);
                        if (d > bestDist) { bestDist = d; best = spot; }
                    }
                }
                // The lambda captures best, so DebugJump reads the chosen point when it calls the
                // function.
                owner.DebugJump(() => new Vector3(best.x, 0.39999998f, best.z), false);
                // An owned boat is placed 6 units east of the landing spot, lowered by shipSink,
                // and switched on.
                if (Save.hasBoat && owner.boat != null) { owner.boat.position = new Vector3(best.x + 6, 1f - owner.shipSink, best.z); owner.boat.gameObject.SetActive(true); }
                owner.lastLandPos = Vector3.zero;                                          // spawned deep at sea, not beached
                owner.Toast("Mar fundo", "X para mergulhar", VoxelFactory.Hex("63e6ff"));
            }
            /// <summary>
            /// Searches for the highest point within 2500 of the player's horizontal position, with
            /// x and z mapped to a Vector2.
            /// </summary>
            internal void HighestNearby()
            {
                var pq = new Vector2(owner.player.transform.position.x, owner.player.transform.position.z);
                owner.DebugHighest(pq, 2500f, false);
            }
            internal void GoElfWest()
            {
                // Elf destinations go through WorldGen.ElfP and are then snapped to the terrain
                // with Ground before DebugGoTo.
                Vector3 pick = owner.Ground(WorldGen.ElfP(-140f, 8f));
                owner.DebugGoTo(pick);
            }
            internal void GoElfEast()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(232f, SkyInner));
                owner.DebugGoTo(pick);
            }
            internal void GoElfCouncil()
            {
                // Uses DebugGoExact without grounding: the council centre raised by NarrOut and 12
                // units to the south.
                Vector3 pick = owner.gen.elfCouncilCenter + new Vector3(0, NarrOut, -12f);
                owner.DebugGoExact(pick);
            }
            internal void GoElfSouth()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(-80f, -300f));
                owner.DebugGoTo(pick);
            }
            internal void GoElfSouthWest()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(-160f, -80f));
                owner.DebugGoTo(pick);
            }
            internal void GoElfArcade()
            {
                owner.DebugGoExact(owner.gen.ElfArcadeSpot);
            }
            internal void GoElfBridge()
            {
                owner.DebugGoExact(owner.gen.ElfBridgeSpot);
            }
            internal void GoElfFarSouth()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(-130f, -330f));
                owner.DebugGoTo(pick);
            }
            internal void GoElfKnoll()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(WorldGen.ElfKnoll.x, WorldGen.ElfKnoll.y - GalHoldZ1));
                owner.DebugGoTo(pick);
            }
            internal void GoElfNorthEast()
            {
                Vector3 pick = owner.Ground(WorldGen.ElfP(GlHalf, -40f));
                owner.DebugGoTo(pick);
            }
            internal void GoCity()
            {
                owner.DebugGoTo(owner.Ground(WorldGen.CityPicos));
            }
            /// <summary>
            /// Picks the main-road point with the highest AlpsW that lies more than 900 from
            /// CityPicos, comparing squared distances against 810000.
            /// </summary>
            internal void GoAlpsRoad()
            {
                // bw starts at 0, so only points with a positive AlpsW can be picked. With a null
                // road or no qualifying point, the target stays at CityPicos.
                Vector2 pick = WorldGen.CityPicos; float bw = 0f;
                if (WorldGen.MainRoad != null)
                    for (int a = 0; a < WorldGen.MainRoad.Length; a++)
                    {
                        float w = WorldGen.AlpsW(WorldGen.MainRoad[a].x, WorldGen.MainRoad[a].y);
                        if (w > bw && (WorldGen.MainRoad[a] - WorldGen.CityPicos).sqrMagnitude > 900f * 900f) { bw = w; pick = WorldGen.MainRoad[a]; }
                    }
                owner.DebugGoTo(owner.Ground(pick));
            }
            internal void HighestFar()
            {
                owner.DebugHighest(new Vector2(-12800f, ReviveWait), 3900f, true);
            }
            internal void SailTo0()
            {
                owner.DebugSailTo(0);
            }
            internal void SailTo1()
            {
                owner.DebugSailTo(1);
            }
            /// <summary>
            /// Finds the nearest non-boss elite spawn by squared distance, jumps 22 units south of
            /// it, and reports its name and level in chat.
            /// </summary>
            internal void JumpNearestElite()
            {
                SpawnSpot best = null; float bd = float.MaxValue; var pp = owner.player.transform.position;
                // Bosses are excluded even when their definition is marked elite.
                foreach (var sp in owner.gen.spawns) { if (sp.boss || !MonsterDefs.Get(sp.def).elite) continue; float d = (sp.pos - pp).sqrMagnitude; if (d < bd) { bd = d; best = sp; } }
                if (best == null) { owner.AddChat("Sistema", "Nenhum monstro épico neste reino.", Color.magenta); return; }
                // A separate local is captured by the lambda, so the later respawn change and the
                // jump target use the same spot.
                SpawnSpot spot = best;
                owner.DebugJump(() => owner.SafeSpot(spot.pos + new Vector3(0f, 0f, -22f)), false);
                spot.respawnAt = 0f; // ensure the encounter is live right away
                owner.AddChat("Sistema", "Perto de " + MonsterDefs.Get(spot.def).name + " (Nv " + spot.level + ")", Color.magenta);
            }
            internal void JumpSkyHome()
            {
                owner.DebugJump(skyHomeSpotFn ?? (skyHomeSpotFn = new Func<Vector3>(SkyHomeSpot)), true);
            }
            /// <summary>
            /// Stands 3.5 units from the sky portal along the normalized Combat.Flat of its negated
            /// position, and 0.6 up. Unlike GroundHomeSpot, the result does not pass through
            /// SafeSpot.
            /// </summary>
            internal Vector3 SkyHomeSpot()
            {
                return owner.skyHomePortal + Combat.Flat(-owner.skyHomePortal).normalized * 3.5f + Vector3.up * 0.6f;
            }
            internal void JumpGroundHome()
            {
                owner.DebugJump(GroundHomeSpot, false);
            }
            internal Vector3 GroundHomeSpot()
            {
                return owner.SafeSpot(owner.groundHomePortal + Combat.Flat(-owner.groundHomePortal).normalized * 3.5f + Vector3.up * 0.6f);
            }
            internal void GoHome()
            {
                owner.RequestHome(null);
            }
            /// <summary>
            /// Applies a PHay build op to the home view; the view is flushed and the toast shown
            /// only when DoOp reports success.
            /// </summary>
            internal void HomeAnimalsReady()
            {
                if (owner.DoOp(owner.homeView, new BuildOp(PHay, 0, 0, 0))) { owner.FlushOps(owner.homeView); owner.Toast("Ilha do Lar", "produção dos animais pronta", WorldMode.HomeCol); }
            }
            internal void BlocksCommand()
            {
                owner.BuildCommand("/blocos", "/blocos");
            }
            internal void JumpRaid()
            {
                owner.DebugJump(RaidSpot, false);
            }
            internal Vector3 RaidSpot()
            {
                return owner.SafeSpot(owner.gen.raidEntrance + new Vector3(0, 0.6f, -6));
            }
            /// <summary>
            /// Jumps beside the raid entrance and then starts raid 0 right away. The ice raid
            /// version starts raid 1.
            /// </summary>
            internal void EnterRaid()
            {
                owner.DebugJump(RaidEnterSpot, false); owner.EnterRaid(0, -1);
            }
            internal Vector3 RaidEnterSpot()
            {
                return owner.SafeSpot(owner.gen.raidEntrance + new Vector3(0, 0.6f, -6));
            }
            internal void JumpIceRaid()
            {
                owner.DebugJump(IceRaidSpot, false);
            }
            internal Vector3 IceRaidSpot()
            {
                return owner.SafeSpot(owner.gen.iceRaidEntrance + new Vector3(0, 0.6f, -7));
            }
            internal void EnterIceRaid()
            {
                owner.DebugJump(IceRaidEnterSpot, false); owner.EnterRaid(1, -1);
            }
            internal Vector3 IceRaidEnterSpot()
            {
                return owner.SafeSpot(owner.gen.iceRaidEntrance + new Vector3(0, 0.6f, -7));
            }
            /// <summary>
            /// Setting the ownership flags and shipType before BuildBoat lets the rebuild use the
            /// new ship: galleon is type 1, caravel type 2.
            /// </summary>
            internal void GiveGalleon()
            {
                Save.hasBoat = true; Save.hasGalleon = true; Save.shipType = 1; owner.BuildBoat();
            }
            internal void GiveCaravel()
            {
                Save.hasBoat = true; Save.hasCaravel = true; Save.shipType = 2; owner.BuildBoat();
            }
            internal void SailNearKraken()
            {
                owner.FkSailFrom(WorldMode.KrakenHome + new Vector3(60f, 0f, -420f), 0f);
            }
            internal void SailKrakenEdge()
            {
                // Starts sailing at KrakenHome's x, 1100 inside the world's half-extent
                // WorldGen.Half on z.
                owner.FkSailFrom(new Vector3(WorldMode.KrakenHome.x, 0f, WorldGen.Half - 1100f), 0f);
            }
            internal void JumpYard()
            {
                owner.DebugJump(YardSpot, false);
            }
            internal Vector3 YardSpot()
            {
                return owner.SafeSpot(owner.yardPos + new Vector3(0f, 0f, -5f));
            }
            internal void GoPortEast()
            {
                owner.DebugGoTo(owner.Ground(WorldGen.PortEast));
            }
            internal void GoPortWest()
            {
                owner.DebugGoTo(owner.Ground(WorldGen.PortWest));
            }
            internal void SwitchRealm()
            {
                // 1 - realm swaps realm 0 and realm 1.
                owner.RequestRealm(1 - owner.gen.realm, false);
            }
            /// <summary>
            /// Maps time-of-day fractions to degrees, so DeltaAngle handles the wrap at midnight.
            /// The result is true within 12°, which is 1/30 of a day. For timeOfDay 0.98 and tod
            /// 0.01: 352.8° vs 3.6° differ by 10.8°, so the result is true.
            /// </summary>
            internal bool NearTime(float tod)
            {
                return Mathf.Abs(Mathf.DeltaAngle(bg.timeOfDay * 360f, tod * 360f)) < 12f;
            }
            internal void SetMorning()
            {
                bg.SetDebugTime(0.29f);
            }
            internal bool IsMorning()
            {
                return NearTime(0.29f);
            }
            internal void SetNoon()
            {
                bg.SetDebugTime(0.5f);
            }
            internal bool IsNoon()
            {
                return NearTime(0.5f);
            }
            internal void SetEvening()
            {
                bg.SetDebugTime(0.71f);
            }
            internal bool IsEvening()
            {
                return NearTime(0.71f);
            }
            internal void SetNight()
            {
                bg.SetDebugTime(0.96f);
            }
            internal bool IsNight()
            {
                return NearTime(0.96f);
            }
            /// <summary>
            /// Switches to NarrIn when the sky reports Night above 0.5, otherwise to 0.98.
            /// </summary>
            internal void ToggleDayNight()
            {
                bg.SetDebugTime(bg.Night > 0.5f ? NarrIn : 0.98f);
            }
            internal void AdvanceTime()
            {
                // Moves the clock forward by 1/12 of a day, and SetDebugTime receives the raw sum.
                bg.SetDebugTime(bg.timeOfDay + 1f / 12f);
            }
            internal void ResetTime()
            {
                bg.SetDebugTime(-1f);
            }
            internal void WeatherAuto()
            {
                bg.SetDebugWeather(-1);
            }
            /// <summary>
            /// Any negative debugWeather counts as automatic, matching the -1 that WeatherAuto
            /// sets.
            /// </summary>
            internal bool IsWeatherAuto()
            {
                return bg.debugWeather < 0;
            }
            internal void Weather0()
            {
                bg.SetDebugWeather(0);
            }
            internal bool IsWeather0()
            {
                return bg.debugWeather == 0;
            }
            internal void Weather1()
            {
                bg.SetDebugWeather(1);
            }
            internal bool IsWeather1()
            {
                return bg.debugWeather == 1;
            }
            internal void Weather2()
            {
                bg.SetDebugWeather(2);
            }
            internal bool IsWeather2()
            {
                return bg.debugWeather == 2;
            }
            internal void Weather3()
            {
                bg.SetDebugWeather(3);
            }
            internal bool IsWeather3()
            {
                return bg.debugWeather == 3;
            }
            internal void PlayWorldIntro()
            {
                // The intro runs only in realm 0, outside dungeons, and while no cutscene flag is
                // on.
                if (owner.gen == null || owner.gen.realm != 0 || owner.inDungeon || owner.cutOn) return;
                // The debug panel is hidden and sky mode cleared before the intro begins.
                owner.showDebug = false;
                if (owner.inSky) owner.inSky = false;
                owner.BeginWorldIntro();
            }
            internal void GmOnline()
            {
                owner.RequestGmOnline(true);
            }
            internal void ToggleStandBot()
            {
                // Turning the bot on requires WorldNet.Online, but turning it off is allowed
                // offline, since the check passes whenever StandBotOn is already true.
                if (!WorldNet.Online && !WorldBots.StandBotOn) { owner.Toast("Robô de teste", "precisa estar online no servidor", Color.magenta); return; }
                WorldBots.ToggleStandBot();
                owner.Toast("Robô de teste", WorldBots.StandBotOn ? "Testador [bot] na frente da fonte de Himmelstor: aceita grupo, duelo, troca, amizade e guilda" : "removido", Color.magenta);
            }
        }

        /// <summary>
        /// Gives the four armour pieces (head, chest, legs, back) of boss set k at the player, at
        /// least level 1; no weapon is included.
        /// </summary>
        private sealed class BossSetScope
        {
            public int k;
            public DebugPanelScope panel;
            internal void GiveSet()
            {
                var pp = panel.owner.player.transform.position;
                foreach (ItemType t in new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back })
                    panel.owner.GmGive(ItemGen.BossSetPiece(panel.owner.rng, Mathf.Max(1, Save.level), k, t), pp);   // at the player, in range
            }
        }

        /// <summary>
        /// Jumps next to one spawn spot and makes it live at once. The distance to stand back
        /// depends on the monster: 26 for dragons, 75 when def.colossus is 0 or more, 16 otherwise.
        /// </summary>
        private sealed class SpawnJumpScope
        {
            public SpawnSpot spot;
            public MonsterDef def;
            public DebugPanelScope panel;

            public Func<Vector3> spotFn;
            internal void Jump()
            {
                // respawnAt is cleared after the jump request so the encounter is live on arrival.
                panel.owner.DebugJump(Spot, false); spot.respawnAt = 0f;
            }
            internal Vector3 Spot()
            {
                return panel.owner.SafeSpot(spot.pos + new Vector3(0f, 0f, spot.dragon ? -26f : def.colossus >= 0 ? -75f : -16f));
            }
        }

        /// <summary>
        /// Uses the same 22-unit southward offset as JumpNearestElite, run through SafeSpot.
        /// </summary>
        private sealed class EliteSpotScope
        {
            public SpawnSpot spot;
            public DebugPanelScope panel;
            internal Vector3 Spot()
            {
                return panel.owner.SafeSpot(spot.pos + new Vector3(0f, 0f, -22f));
            }
        }

        /// <summary>
        /// Snaps a stored 2D point to the ground and walks there through DebugGoTo.
        /// </summary>
        private sealed class GoToScope
        {
            public Vector2 to;
            public DebugPanelScope panel;
            internal void Go()
            {
                panel.owner.DebugGoTo(panel.owner.Ground(to));
            }
        }

        /// <summary>
        /// d0 is a dungeon entrance; the jump lands 5 units south of it after SafeSpot.
        /// </summary>
        private sealed class DungeonJumpScope
        {
            public Vector3 d0;
            public DebugPanelScope panel;

            public Func<Vector3> spotFn;
            internal void Jump()
            {
                panel.owner.DebugJump(Spot, false);
            }
            internal Vector3 Spot()
            {
                return panel.owner.SafeSpot(d0 + new Vector3(0f, 0f, -5f));
            }
        }

        /// <summary>
        /// Reaches the world through the dungeon scope's panel; de is the exit, with the same
        /// 5-unit offset as the entrance.
        /// </summary>
        private sealed class DungeonExitScope
        {
            public Vector3 de;
            public DungeonJumpScope dungeon;

            public Func<Vector3> spotFn;
            internal void Jump()
            {
                dungeon.panel.owner.DebugJump(Spot, false);
            }
            internal Vector3 Spot()
            {
                return dungeon.panel.owner.SafeSpot(de + new Vector3(0f, 0f, -5f));
            }
        }

        private sealed class GoToPointScope
        {
            public Vector2 to;
            public DebugPanelScope panel;
            internal void Go()
            {
                panel.owner.DebugGoTo(panel.owner.Ground(to));
            }
        }

        /// <summary>
        /// k indexes both openEntrances and openZones, so those two lists must stay the same length
        /// and order.
        /// </summary>
        private sealed class OpenZoneScope
        {
            public int k;
            public DebugPanelScope panel;

            public Func<Vector3> spotFn;
            internal void Jump()
            {
                panel.owner.DebugJump(Spot, false);
            }
            internal Vector3 Spot()
            {
                return panel.owner.SafeSpot(WorldGen.OpenDoor(panel.owner.gen.openEntrances[k], panel.owner.gen.openZones[k]) + new Vector3(0, 0, -5));
            }
        }

        /// <summary>
        /// Jumps to the dock's land point rather than its boat point.
        /// </summary>
        private sealed class DockScope
        {
            public Dock dk;
            public DebugPanelScope panel;

            public Func<Vector3> spotFn;
            internal void Jump()
            {
                panel.owner.DebugJump(Spot, false);
            }
            internal Vector3 Spot()
            {
                return panel.owner.SafeSpot(dk.land);
            }
        }

        private sealed class StationScope
        {
            public TrainStation s;
            public DebugPanelScope panel;
            /// <summary>
            /// Platform positions are used exactly, raised by NarrOut, with no ground snap.
            /// </summary>
            internal void Go()
            {
                panel.owner.DebugGoExact(s.platform + Vector3.up * NarrOut);
            }
        }

        private sealed partial class DebugJumpScope
        {
            public Vector3 target;
            public DebugPanelScope panel;

            public Func<Vector3> spotFn;
            /// <summary>
            /// Passes TargetSpot as the position function with false, like the other non-sky jumps.
            /// </summary>
            internal void Jump()
            {
                panel.owner.DebugJump(TargetSpot, false);
            }
        }
    }
}
