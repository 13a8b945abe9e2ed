/*
 * Builds a realm's world data: it places shrines, settlements and world-boss sites, registers
 * flat-height terrain stamps around them, and works out each grid cell's height, zone and flag
 * bits. PrepareDataOnly fixes the order of work. Placement fills shrineList and worldBosses, then
 * Flatten adds stamps around those points, and shrine heights are read from Ground only after
 * every stamp exists. Stamps live in a list with a spatial index, stampGrid, which ApplyStamps
 * reads when CellBase samples a cell. Cube and AddBox put boxes either into the current tile's 8x8
 * chunk buckets or into a static per-chunk store that StaticBlocked queries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
	public partial class WorldGen
	{
		public void PrepareDataOnly()
		{
			// Reseeding here means any draws from rng in the steps below repeat for the same Seed,
			// so reordering these calls changes the world.
			rng = new System.Random(Seed);
			PlaceShrines();
			PlaceSettlements();
			AddHubStationShrine();
			// Boss den: define the arena's footprint so the pit and cliff rise in its own
			// surroundings, then plant the boss on the flat.
			Flatten(bossPos.x, bossPos.z, 2.5f, LairR, 58f);
			// Only the port of the current realm gets a pad: in realm 0 it sits 4 units west of
			// PortPos, otherwise 8 units east of ValharPort.
			if (realm == 0) Flatten(PortPos.x - 4f, PortPos.y, 2f, 20f, 30f);
			else Flatten(ValharPort.x + 8f, ValharPort.y, 2f, 12f, 20f);
			for (int i = 0; i < shrineList.Count; i++)
			{
				// City and settlement shrines are skipped here. Every other shrine gets a pad that
				// is flat out to 4 units and blends back to the terrain by 6.
				if (IsCityShrine(i) || IsSettlementShrine(i)) continue;
				Vector3 s = shrineList[i];
				// The target is the quantized raw height at the shrine, but never below 2.
				Flatten(s.x, s.z, Mathf.Max(2f, Quantize(RawHeight(s.x, s.z))), 4f, 6f);
			}
			foreach (var wb in worldBosses)
				Flatten(wb.pos.x, wb.pos.z, Mathf.Max(2f, Quantize(RawHeight(wb.pos.x, wb.pos.z))), 18f, 26f);
			PlaceHeroSword();
			PlaceLots();
			StampFalls();
			// The arrays stay index-aligned because every shrine add also adds its zone to
			// shrineZoneList.
			shrines = shrineList.ToArray();
			shrineZones = shrineZoneList.ToArray();
			// Shrine y stays 0 during placement and is set here, after every Flatten call above.
			for (int i = 0; i < shrines.Length; i++) shrines[i].y = Ground(shrines[i].x, shrines[i].z);
			PlaceSpotsChestsVeins();
		}

		public static Vector2 PortPos { get { return PortEast; } }

		/// <summary>
		/// Samples the centre of cell (x,z) and returns its quantized height q, zone zn and flag
		/// bits f. Bit 1 marks paved cells, bit 2 marks low water-edge cells, bit 8 marks inner
		/// ocean bands, and ElfSpotRuneOrb marks rune spots.
		/// </summary>
		void CellBase(int x, int z, out float q, out Zone zn, out byte f)
		{
			float cx = x + 0.5f, cz = z + 0.5f;
			f = 0;
			// Open sea in realm 0 returns at once with height 0, so it gets no stamps, roads or
			// rune marks.
			if (realm == 0 && OpenSea(cx, cz)) { q = 0f; zn = Zone.Ocean; f = ChunkSize; return; }
			zn = ComputeZone(cx, cz);
			float r = Mathf.Sqrt(cx * cx + cz * cz);
			float layer = realm == 0 ? LayoutRadius(r) : r;
			// Stamps act on the raw height before quantizing, so Flatten pads override the noise.
			q = Quantize(ApplyStamps(cx, cz, RawHeight(cx, cz)));
			bool coast = (realm == 0 ? ContinentL(cx, cz) > 0.06f : layer < coastIn - 2f);
			// On coast cells, land below 1 drops one unit and is clamped into the shelf band. For
			// example, q 0.5 becomes -0.5. Ocean cells, and land at 1 or above, are raised to at
			// least 0.5.
			if (coast)
			{
				// Clamp to the shelf band, not just -0.5.
				if (q < 1f && zn != Zone.Ocean) q = Mathf.Clamp(q - 1f, ElfRiverY, -0.5f);
				else q = Mathf.Max(q, 0.5f);
			}
			float dep = 0f;
			bool pond = realm == 0 && zn == Zone.Ocean && PondDepth(cx, cz, out dep);
			// Depth 0 gives height 0.5 and depth 1 gives -1.5; for example, depth 0.5 lerps to
			// -0.5 before quantizing.
			if (pond) q = Quantize(Mathf.Lerp(0.5f, -1.5f, dep));
			bool elfPaved;
			if (realm == 0)
			{
				// Cells within V of either axis are paved between radii ElfFloor and WarpR0.
				elfPaved = (Mathf.Abs(cx) < V || Mathf.Abs(cz) < V) && r > ElfFloor && r < WarpR0;
				// Ring roads at radius 74 and TrStationHalf, each 2.2 units wide on either side,
				// apply only to ocean-zone cells.
				bool stn = zn == Zone.Ocean
					&& (Mathf.Abs(r - 74f) < 2.2f || Mathf.Abs(r - TrStationHalf) < 2.2f);
				// Beyond radius 155, any cell within V of a road is paved unless it lies in the
				// Forgotten zone.
				bool spoke = r > 155f && zn != Zone.Forgotten && RoadDist(cx, cz) < V;
				elfPaved = elfPaved || stn || spoke;
			}
			else elfPaved = ValharRoad(cx, cz, r);
			if (realm == 0 && zn == Zone.Forgotten && q >= 1f && FKRoad(cx, cz)) elfPaved = true;
			// A paved cell is lifted to at least 1.5, so a road never sits in water.
			if (elfPaved) { f |= 1; q = Mathf.Max(q, 1.5f); }
			if (realm == 0 && zn == Zone.Ocean && r > 13f && r < 26f) f |= 8;
			// In realm 1, bit 8 marks ocean cells within 27 units of the nearest capital instead
			// of the 13 to 26 radius ring used in realm 0.
			if (realm == 1 && zn == Zone.Ocean) { float rng2; NearestCapital(cx, cz, out rng2); if (rng2 < 27f) f |= 8; }
			bool soft = realm == 0 && coast && !pond && !elfPaved && zn != Zone.Ocean && zn != Zone.Swamp && q < 1f;
			bool plain = !coast && q < 1f && !elfPaved && zn != Zone.Forgotten && zn != Zone.Swamp && zn != Zone.Ocean;
			// Because of the else-if, a cell gets either ChunkSize or bit 2 here, never both. Bit
			// 2 goes only to low cells that are not paved and are land or pond.
			if ((q <= 0f && !coast) || plain || soft) f |= ChunkSize;
			else if (q < 1f && (zn != Zone.Ocean || pond) && !elfPaved) f |= 2;
			// H01 with salt 7 makes sparse, position-fixed rune orbs: about 1.2% of Ruins cells,
			// and 0.35% of unpaved Forgotten cells at height 1.5 or above.
			if (zn == Zone.Ruins && H01(x, z, 7) < 0.012f) f |= ElfSpotRuneOrb;
			if (zn == Zone.Forgotten && q >= 1.5f && (f & 1) == 0 && H01(x, z, 7) < 0.0035f) f |= ElfSpotRuneOrb;
			// A rune ring around the boss arena (r 17.4 → 18.6), the circle at its foot (r 43 → 44)
			// and a cross through its middle. Pure function of position, so every player agrees.
			float bR = Vector2.Distance(new Vector2(cx, cz), new Vector2(bossPos.x, bossPos.z));
			// && binds tighter than ||, so the outer band, the inner band and the cross are
			// independent alternatives.
			if (bR > 17.4f && bR < 18.6f || bR > 43f && bR < 44f || bR < 17f && (Mathf.Abs(cz - bossPos.z) < 0.7f || Mathf.Abs(cx - bossPos.x) < 0.7f)) f |= ElfSpotRuneOrb;
			if (realm == 0 && zn == Zone.Volcano && q < 7.8f)
			{
				Island vi = Islands[1];
				// Marks the volcano core, meaning cells below 7.8 within 13% of Islands[1]'s
				// radius, measured in layout space.
				if (Vector2.Distance(ToLayout(cx, cz), vi.c) < vi.r * 0.13f) f |= ElfSpotRuneOrb;
			}
		}

		// Terrain stamps: force a footprint to a flat target height, kept through later surface passes.
		void Flatten(float cxw, float czw, float target, float inner, float outer, bool settle = false)
		{
			// idx is read before Add, so it is the index of the new stamp.
			int idx = stamps.Count;
			stamps.Add(new Stamp {x = cxw, z = czw, target = target, inner = inner, outer = outer, settle = settle});
			// FloorDiv floors negative coordinates, so the stamp is listed in every stamp cell
			// that its square of half-width outer touches.
			int cx0 = WorldGen.FloorDiv(Mathf.FloorToInt(cxw - outer), StampCell), cx1 = WorldGen.FloorDiv(Mathf.CeilToInt(cxw + outer), StampCell);
			int cz0 = WorldGen.FloorDiv(Mathf.FloorToInt(czw - outer), StampCell), cz1 = WorldGen.FloorDiv(Mathf.CeilToInt(czw + outer), StampCell);
			for (int cz = cz0; cz <= cz1; cz++)
				for (int ccx = cx0; ccx <= cx1; ccx++)
				{
					long k = WorldGen.Key2(ccx, cz);
					List<int> lst;
					if (!stampGrid.TryGetValue(k, out lst)) stampGrid[k] = lst = new List<int>();
					lst.Add(idx);
				}
		}

		// Applies the stamps touching (fx,fz)'s cell, in insertion order (last write wins).
		float ApplyStamps(float fx, float fz, float h)
		{
			if (stamps.Count == 0) return h;
			List<int> lst;
			// Only the point's own stamp cell is looked up; Flatten listed each stamp in every
			// cell its reach overlaps.
			if (!stampGrid.TryGetValue(WorldGen.Key2(WorldGen.FloorDiv(Mathf.FloorToInt(fx), StampCell), WorldGen.FloorDiv(Mathf.FloorToInt(fz), StampCell)), out lst)) return h;
			foreach (int si in lst)
			{
				Stamp s = stamps[si];
				// Settle stamps are ignored while noSettleStamps is set.
				if (s.settle && noSettleStamps) continue;
				float dx = fx - s.x, dz = fz - s.z;
				float d = Mathf.Sqrt(dx * dx + dz * dz);
				if (d > s.outer) continue;
				// A Smooth weight of 0 gives the stamp target and a weight of 1 keeps the incoming
				// height. Each later stamp blends over the result of the earlier ones.
				h = Mathf.Lerp(s.target, h, Smooth(s.inner, s.outer, d));
			}
			return h;
		}

		// ===================== Shrines =====================
		void PlaceShrines()
		{
			if (realm == 1)
			{
				// One village on each capital's river knoll.
				foreach (Vector2 cp in Capitals)
				{
					// Subtracting along the capital's own direction moves the shrine ElfKnollR
					// units toward the origin.
					Vector2 k = cp - cp.normalized * ElfKnollR;
					AddShrine(k);
				}
				// Six spokes 60 degrees apart, with three shrines on each at different radii.
				for (int i = 0; i < 6; i++)
				{
					AddShrine(Polar(i * 60f + CapitalWall / 2f, SkyY));
					AddShrine(Polar(i * 60f + LotHalf, 250f));
					AddShrine(Polar(i * 60f + 45f, WarpR0));
				}
				AddShrine(Polar(0f, 75f));
				AddShrine(Polar(180f, 75f));
			}
			else
			{
				for (int i = 0; i < 4; i++) AddShrine(Polar(i * 90f + 45f, 50f));
				PlaceContinentShrines();
				// The mirror shrine is added only when exactly 63 shrines exist, and the tip group
				// only when exactly 64 exist, so these indices depend on the earlier counts.
				if (shrineList.Count == 63)
				{
					shrineList.Add(new Vector3(FKShrine.x, 0, FKShrine.y));
					shrineZoneList.Add((Zone)ElfSpotMirror);
				}
				if (shrineList.Count == 64)
				{ // each tip's shrine set back inward from it
					for (int i = 0; i < 5; i++)
					{
						Vector2 tip = FKTip(i), inw = (FKC - tip).normalized;
						// Each tip shrine sits 165 units inward from its tip and 22 units to the
						// left of that inward direction.
						Vector2 s = tip + inw * 165f + new Vector2(-inw.y, inw.x) * 22f;
						shrineList.Add(new Vector3(s.x, 0, s.y));
						shrineZoneList.Add((Zone)ElfSpotMirror);
					}
					shrineList.Add(new Vector3(FKC.x - 70f, 0, FKC.y + 34f));
					shrineZoneList.Add((Zone)ElfSpotMirror);
				}
				AddCityShrines();
				PrepareTerritories();
			}

			PlaceBossSites();
		}

		void AddShrine(Vector2 lp)
		{
			Vector2 w = ToWorld(lp);
			shrineList.Add(new Vector3(w.x, 0, w.y));
			shrineZoneList.Add(ComputeZone(w.x, w.y));
		}

		void PlaceBossSites()
		{
			// Site drops zones whose RegionBoss is negative. Realm 1 levels are capped at 45;
			// realm 0 uses the boss def's lvMax plus LevelOffset.
			void Site(Vector2 lp, Zone z, string place)
			{
				Vector2 w = ToWorld(lp);
				// The per-region world-boss kind is data (MonsterDefs.RegionBoss), not a fixed enum.
				int bd = MonsterDefs.RegionBoss(z);
				if (bd < 0) return;
				MonsterDef dbd = MonsterDefs.Get(bd);
				worldBosses.Add(new WorldBoss { pos = new Vector3(w.x, 0, w.y), zone = z, def = bd, level = realm == 1 ? Mathf.Min(45, Zones.Max(z) + 1) : dbd.lvMax + Zones.LevelOffset, place = place });
			}

			if (realm == 0)
			{
				Site(FindSpot(new Vector2(1300f, 1100f), Zone.Meadow, 2600f), Zone.Meadow, "Clareira do Rei Gosma");
				Site(FindSpot(new Vector2(-1900f, 2600f), Zone.Forest, 2600f), Zone.Forest, "Toca do Lobo Ancião");
				Site(FindSpot(new Vector2(-9200f, -2700f), Zone.Desert, 2600f), Zone.Desert, "Fosso do Colosso");
				Site(FindSpot(new Vector2(-3300f, -3100f), Zone.Swamp, 2600f), Zone.Swamp, "Ninho da Matriarca");
				Site(FindSpot(new Vector2(-13300f, 2600f), Zone.Ice, 2600f), Zone.Ice, "Trono do Yeti Ancestral");
				Site(FindSpot(new Vector2(3400f, 1700f), Zone.Jungle, 2600f), Zone.Jungle, "Coração da Selva");
				// A lair on every big island, a quarter of its radius out from the centre.
				foreach (Island isle in isles)
				{
					// Big islands that are neither Jungle nor alpine get a lair, placed outward
					// from the island centre along the direction from the origin.
					if (isle.big && isle.zone != Zone.Jungle && !isle.alpine)
						Site(isle.c + isle.c.normalized * isle.r * 0.25f, isle.zone, "Covil de " + Zones.Name(isle.zone));
				}
				PlaceColossusSites();
				Site(FindSpot(new Vector2(3600f, -2300f), Zone.Ruins, 2600f), Zone.Ruins, "Ruínas do Trovão Caído");
				Site(FindSpot(new Vector2(-8800f, 3200f), Zone.Ruins, 2600f), Zone.Ruins, "Salão do Cavaleiro Caído");
				Site(FindSpot(new Vector2(-12900f, -2900f), Zone.Swamp, 2600f), Zone.Swamp, "Lagoa da Matriarca");
				Site(FindSpot(new Vector2(-10200f, -500f), Zone.Desert, 2600f), Zone.Desert, "Dunas do Colosso");
				Site(FindSpot(new Vector2(-14600f, 400f), Zone.Ice, 2600f), Zone.Ice, "Geleira do Yeti");
				Site(FindSpot(new Vector2(-3600f, 2900f), Zone.Jungle, 2600f), Zone.Jungle, "Templo da Rainha da Selva");
				Site(FindSpot(new Vector2(-6900f, -900f), Zone.Forest, 2600f), Zone.Forest, "Bosque do Lobo Ancião");
				return;
			}

			// Realm 1 has six sites at radius 235, on the same angles as the SkyY shrines.
			for (int i = 0; i < 6; i++)
			{
				Vector2 lp = Polar(i * 60f + CapitalWall / 2f, 235f);
				Vector2 w = ToWorld(lp);
				Site(lp, ComputeZone(w.x, w.y), "Domínio de Valhar");
			}
		}

		// ===================== Static boxes =====================
		static int ChunkOf(float w)
		{
			// Floors first, so -0.5 falls in chunk -1 rather than 0.
			return FloorDiv(Mathf.FloorToInt(w), ChunkSize);
		}

		void AddBox(Vector3 min, Vector3 max, Color col, bool collide = true, bool glow = false)
		{
			// bottom is set when cubeBottoms is on, or for a non-glow box with alpha at or below
			// 0.5, which covers the sway colours from Sw.
			Box b = new Box { min = min, max = max, col = (Color32)col, collide = collide, glow = glow, bottom = cubeBottoms || !glow && col.a <= 0.5f };
			if (elfSolidOn && collide) ElfSolidMark(min, max);
			if (elfSolidOn) ElfTopMark(min, max);
			Vector3 mid = (min + max) * 0.5f;
			// The bucket is chosen by the box centre, so a box that spans chunks is stored once.
			int ccx = ChunkOf(mid.x), ccz = ChunkOf(mid.z);
			Tile t = curTile;
			if (t == null)
			{
				// No tile being built: the box goes to the static per-chunk store.
				long k = Key2(ccx, ccz);
				List<Box> lst;
				if (!staticBoxes.TryGetValue(k, out lst)) staticBoxes[k] = lst = new List<Box>();
				lst.Add(b);
				return;
			}
			// Clamping sends a box whose centre lies outside the tile into the nearest edge bucket
			// of its 8x8 grid.
			int lx = Mathf.Clamp(ccx - t.tx * 8, 0, 7), lz = Mathf.Clamp(ccz - t.tz * 8, 0, 7);
			List<Box> cell = t.boxes[lz * 8 + lx];
			if (cell == null) t.boxes[lz * 8 + lx] = cell = new List<Box>();
			cell.Add(b);
			// Only colliding boxes that start below y 12 mark ground cells as blocked.
			if (collide && min.y < 12f) MarkBlocked(t, min, max);
		}

		public bool StaticBlocked(Vector3 min, Vector3 max)
		{
			// The scan reaches one extra chunk on each side because boxes are filed by centre and
			// may reach into neighbouring chunks. Overlap uses strict comparisons, so touching
			// faces do not block.
			int cx0 = ChunkOf(min.x) - 1, cx1 = ChunkOf(max.x) + 1;
			int cz0 = ChunkOf(min.z) - 1, cz1 = ChunkOf(max.z) + 1;
			for (int cz = cz0; cz <= cz1; cz++)
				for (int ccx = cx0; ccx <= cx1; ccx++)
				{
					List<Box> lst;
					if (!staticBoxes.TryGetValue(Key2(ccx, cz), out lst)) continue;
					foreach (Box b in lst)
					{
						if (b.collide && b.max.x > min.x && b.min.x < max.x && b.max.y > min.y && b.min.y < max.y && b.max.z > min.z && b.min.z < max.z)
							return true;
					}
				}
			return false;
		}

		static void MarkBlocked(Tile t, Vector3 min, Vector3 max)
		{
			// The range is clipped to the tile's 256-unit span, and bit 4 is set on cells from
			// floor(min) up to, but not including, ceil(max).
			int x0 = Mathf.Max(t.X0, Mathf.FloorToInt(min.x)), x1 = Mathf.Min(t.X0 + 256, Mathf.CeilToInt(max.x));
			int z0 = Mathf.Max(t.Z0, Mathf.FloorToInt(min.z)), z1 = Mathf.Min(t.Z0 + 256, Mathf.CeilToInt(max.z));
			for (int wz = z0; wz < z1; wz++)
				for (int wx = x0; wx < x1; wx++)
					t.fl[t.Local(wx, wz)] |= 4;
		}

		void Cube(float cx, float y0, float cz, float sx, float sy, float sz, Color c, bool collide = true, bool glow = false, bool nightOnly = false,
			bool col = true, bool floor = false, bool emit = false, bool light = false, bool castShadow = true)
		{
			// Outros nomes dos chamadores: col e floor (sólido), emit (brilho), light (lanterna acesa só à noite).
			// A sombra é da malha do chunk: caixa sólida projeta, folhagem pequena que balança não; castShadow não muda isso.
			collide = collide && col || floor; glow |= emit; nightOnly |= light;
			// The box scales about heroC. For example, with heroK 2 a piece 1 unit from the centre
			// moves to 2 units away and its sizes double.
			if (heroK != 1f)
			{
				// Scale the piece about the hero centre.
				cx = heroC.x + (cx - heroC.x) * heroK;
				cz = heroC.z + (cz - heroC.z) * heroK;
				y0 = heroC.y + (y0 - heroC.y) * heroK;
				sx *= heroK;
				sy *= heroK;
				sz *= heroK;
			}
			// Glow alpha is 0.6 for night-only lights and 1 otherwise, so the alpha rule in AddBox
			// never marks a glow box as bottom.
			if (glow) c.a = nightOnly ? 0.6f : 1f;
			AddBox(new Vector3(cx - sx / 2f, y0, cz - sz / 2f), new Vector3(cx + sx / 2f, y0 + sy, cz + sz / 2f), c, collide, glow);
		}

		static Color Sw(Color c, float sway = 0.5f)
		{
			// Sway is stored in alpha: 0 gives 0.5, 0.5 gives 0.25 and 1 gives 0.
			c.a = 0.5f - Mathf.Clamp01(sway) * 0.5f;
			return c;
		}

		// Parses "#rrggbb" (or "rrggbb"), cached per string.
		static Color C(string hex)
		{
			int Hx(char ch)
			{
				// OR-ing with 0x20 lowercases a letter, so 'A' and 'a' both map to 10.
				if (ch > '9') return (ch | 0x20) - 'a' + 10;
				return ch - '0';
			}
			ConcurrentDictionary<string, Color> cache = HexCacheBox.D;
			Color col;
			if (cache.TryGetValue(hex, out col)) return col;
			string s = hex.StartsWith("#") ? hex.Substring(1) : hex;
			// At least six hex digits must follow the optional '#'; alpha is always 1. A shorter code
			// gives the default colour, as VoxelFactory.Hex does when parsing fails.
			if (s.Length < 6) return default;
			// For example, "#ff8000" gives red 1, green 128/255 (about 0.502), blue 0 and alpha 1.
			col = new Color((Hx(s[0]) * 16 + Hx(s[1])) / 255f, (Hx(s[2]) * 16 + Hx(s[3])) / 255f, (Hx(s[4]) * 16 + Hx(s[5])) / 255f, 1f);
			cache[hex] = col;
			return col;
		}

		static bool PondDepth(float x, float z, out float depth)
		{
			depth = 0f;
			foreach (Vector2 p in Ponds)
			{
				float dx = x - p.x, dz = z - p.y;
				float d2 = dx * dx + dz * dz;
				// Ponds farther than 9 units (81 squared) are skipped before any noise is
				// computed.
				if (d2 > 81f) continue;
				// The noise moves the rim up to 1.1 units either side of PondR.
				float rim = PondR + (Perlin(x * 0.17f + p.x, z * 0.17f + p.y) - 0.5f) * 2.2f;
				float d = Mathf.Sqrt(d2);
				if (d < rim)
				{
					// Depth reaches 1 at 2.6 units inside the rim. For example, with a rim of 5
					// and d 3.7, depth is 0.5. The first pond that contains the point wins.
					depth = Mathf.Clamp01((rim - d) / 2.6f);
					return true;
				}
			}
			return false;
		}
	}
}
