/*
 * Builds the corruption altar content: debug actions for corruption runs and shard grants, a sky
 * altar placed on the first free spot found around the map centre, its stepped octagonal geometry
 * emitted as boxes, and a crystal with shards, halos, light and particles above it.
 * ReserveCorruptAltarSky must run before BuildCorruptAltarSky, because the latter reads the
 * skyAltarFound and skyAltarXZ values the former sets. RegisterCorruptAltar adds each altar to
 * corruptAltars together with an interactable that opens the corruption panel. UpdateCorruptAltars
 * then creates or destroys each altar's crystal by player distance. The crystal mesh and material
 * are built once and kept in static fields shared by all crystals.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
	public partial class WorldMode : MonoBehaviour
	{
		/// <summary>
		/// Registers the corruption debug buttons on the given tab. Several of them act only when
		/// the local player owns a running corruption and corruptPhase is 1; otherwise they show a
		/// toast and change nothing.
		/// </summary>
		private void BuildCorruptDebug(int tab)
		{
			// ====== CORRUPÇÕES DIMENSIONAIS ======
			DA(tab, "Corrupções Dimensionais", "Teleportar ao Cristal da Corrupção", "Altar da Corrupção de Himmelstor", "portal", delegate
			{
				// Prefers the sky altar and falls back to the first registered altar. With an
				// empty list the loop does nothing and the toast below fires.
				CorruptAltar corruptAltar = ((corruptAltars.Count > 0) ? corruptAltars[0] : null);
				foreach (CorruptAltar corruptAltar2 in corruptAltars)
				{
					if (corruptAltar2.sky)
					{
						corruptAltar = corruptAltar2;
						break;
					}
				}
				if (corruptAltar == null)
				{
					Toast("Sem altar", "o Altar da Corrupção não foi montado", CorruptPurple);
					return;
				}
				// The destination sits 9 units along negative z from the altar top, and the
				// altar's sky flag is passed with it.
				Vector3 dest = corruptAltar.top + new Vector3(0f, NarrOut, -9f);
				DebugJump(() => dest, corruptAltar.sky);
			});
			DA(tab, "Corrupções Dimensionais", "+10 Fragmentos Corruptos", "entrada das Corrupções", "plus", delegate
			{
				// Material slot 28 is the shard count these entries use; the save is written after
				// the pop so the grant persists.
				Save.mats[28] += 10;
				GainPop(28, 10);
				WorldSave.Save();
			}, keep: true);
			DA(tab, "Corrupções Dimensionais", "Entrar na Corrupção (sem custo)", "Nível de Ruptura liberado mais alto, sozinho", "star", delegate
			{
				if (inDungeon)
				{
					LeaveDungeon(false);
				}
				// Clearing the member list first makes the run solo. The seed comes from
				// Random.Next(1, int.MaxValue), so it lies between 1 and int.MaxValue - 1 and is
				// never 0.
				corruptMembers.Clear();
				EnterCorruption(RuptureUnlocked, rng.Next(1, int.MaxValue), 0u, CorruptRunTime);
			});
			DA(tab, "Corrupções Dimensionais", "Encher barra da corrupção", "chama o Chefe Corrupto (dentro da corrida)", "swords", delegate
			{
				if (!inCorruption || !DungeonOwnerIsMe || corruptPhase != 1)
				{
					Toast("Fora da corrida", "entre numa Corrupção primeiro", CorruptPurple);
				}
				else
				{
					// Setting progress straight to CorruptNeed fills the bar in one step.
					corruptProgress = CorruptNeed;
					corruptGainPulse = 1f;
				}
			});
			DA(tab, "Corrupções Dimensionais", "Liberar todos os Níveis de Ruptura", "Ruptura 1 a 50", "crown", delegate
			{
				Save.ruptureMax = 50;
				WorldSave.Save();
			}, keep: true);
			DA(tab, "Corrupções Dimensionais", "+1 minuto na corrida", "tempo extra (teste)", "plus", delegate
			{
				if (inCorruption)
				{
					// Outside a corruption the press does nothing.
					corruptTimeLeft += 60f;
				}
			}, keep: true);
			DA(tab, "Corrupções Dimensionais", "Ir para a arena do chefe", "pula a corrida e chama o Chefe Corrupto", "portal", delegate
			{
				if (!inCorruption || !DungeonOwnerIsMe || corruptPhase != 1)
				{
					Toast("Fora da corrida", "entre numa Corrupção primeiro", CorruptPurple);
				}
				else
				{
					CorruptStartBoss();
				}
			});
			DA(tab, "Corrupções Dimensionais", "Chefe Corrupto: reroll afixos", "sorteia afixos novos para o chefe vivo", "star", delegate
			{
				if (!inCorruption || !DungeonOwnerIsMe || corruptBoss == null || !corruptBoss.IsAlive)
				{
					Toast("Sem Chefe Corrupto", "vá para a arena do chefe primeiro", CorruptPurple);
				}
				else
				{
					CorruptRerollAffixes();
				}
			}, keep: true);
			DA(tab, "Corrupções Dimensionais", "Chefe Corrupto: forçar afixo", "troca o último afixo pelo próximo da lista", "swords", delegate
			{
				// Also requires at least one affix, because the last index is read below.
				if (!inCorruption || !DungeonOwnerIsMe || corruptBoss == null || !corruptBoss.IsAlive || corruptAffixes.Count == 0)
				{
					Toast("Sem Chefe Corrupto", "vá para a arena do chefe primeiro", CorruptPurple);
					return;
				}
				int num = corruptAffixes.Count - 1;
				CAffix cAffix = corruptAffixes[num];
				// Steps through the six affix values starting after the current last one and stops
				// at the first value the boss does not already have. Example: if the last affix is
				// 5 and 0 is taken, it tries (5+1)%6 = 0 and then 1. If all six are present, six
				// steps bring it back to the starting value.
				for (int i = 0; i < 6; i++)
				{
					cAffix = (CAffix)(byte)(((byte)cAffix + 1) % 6);
					if (!corruptAffixes.Contains(cAffix))
					{
						break;
					}
				}
				// The extras of the replaced affix are cleared, and the damage multiplier and
				// shield flag are reset, so nothing from the old affix carries over. Crystals are
				// spawned only when the new affix is CrystalShield.
				ClearCorruptBossExtras();
				corruptAffixes[num] = cAffix;
				corruptAffixT[(int)(byte)cAffix] = 1.5f;
				corruptBoss.damageTakenMult = corruptBossTakenBase;
				corruptShield50 = false;
				if (cAffix == CAffix.CrystalShield)
				{
					SpawnCorruptCrystals();
				}
				// State is sent only when there are other members to receive it.
				if (corruptMembers.Count > 0)
				{
					SendCorruptState();
				}
				Toast("Afixo: " + CAffixNames[(int)(byte)cAffix], CAffixHints[(int)(byte)cAffix], CorruptPurple);
			}, keep: true);
			DA(tab, "Corrupções Dimensionais", "Cosmético dimensional", "libera um que ainda falta (Coroa, Anel ou Aura do Vazio)", "gem", delegate
			{
				// Drops at the player's position, or at the origin when there is no player. force
				// is set to true.
				TryDropCorruptCosmetic(50, (player != null) ? player.transform.position : Vector3.zero, force: true);
			}, keep: true);
		}

		/// <summary>
		/// Registers three shard-grant buttons for 1, 10 and 50 shards. The label uses the singular
		/// form only for 1, and each delegate captures its own copy n.
		/// </summary>
		private void BuildCorruptShardDebug(int tab)
		{
			foreach (int num in new int[] 
			{
				1,
				10,
				50
			})
			{
				int n = num;
				DA(tab, "Itens e Ygras", (n == 1) ? "+1 Fragmento Corrupto" : ("+" + n + " Fragmentos Corruptos"), "entrada das Corrupções Dimensionais", "plus", delegate
				{
					Save.mats[28] += n;
					GainPop(28, n);
					WorldSave.Save();
				}, keep: true);
			}
		}

		/// <summary>
		/// Scans rings outward from radius EgShowR to MapFilterW in steps of 2. On each ring it
		/// tests angles in 3° steps, starting on the positive x axis, looking for a point whose
		/// 31-unit circle is not reserved. The first hit wins, so the altar lands on the innermost
		/// ring with room; for example, a free point at angle 0 gives (r, 0). The inner break ends
		/// the ring, and the outer loop condition stops the search.
		/// </summary>
		private void ReserveCorruptAltarSky()
		{
			skyAltarFound = false;
			for (float num = EgShowR; num <= MapFilterW && !skyAltarFound; num += 2f)
			{
				for (float num2 = 0f; num2 < 360f; num2 += 3f)
				{
					float x = Mathf.Cos(num2 * (MathF.PI / 180f)) * num;
					float num3 = Mathf.Sin(num2 * (MathF.PI / 180f)) * num;
					if (!IsReserved(x, num3, 31f))
					{
						skyAltarXZ = new Vector2(x, num3);
						skyAltarFound = true;
						break;
					}
				}
			}
			// The spot is reserved so later placements keep clear of it. If no spot was found,
			// skyAltarFound stays false and BuildCorruptAltarSky builds nothing.
			if (skyAltarFound)
			{
				Reserve(skyAltarXZ.x, skyAltarXZ.y, 31f);
			}
		}

		private void BuildCorruptAltarSky()
		{
			// Existing sky altars are dropped first, so a rebuild does not leave two entries in
			// corruptAltars.
			corruptAltars.RemoveAll((CorruptAltar a) => a.sky);
			if (!skyAltarFound)
			{
				return;
			}
			// The altar base is at height 170. Colliding boxes go to skyBoxes and decorative ones
			// to skyDeco.
			Vector3 vector = new Vector3(skyAltarXZ.x, 170f, skyAltarXZ.y);
			BuildCorruptAltarBoxes(vector, delegate(Vector3 mn, Vector3 mx, Color col, bool collide, bool glow)
			{
				(collide ? skyBoxes : skyDeco).Add(new WorldGen.Box
				{
					min = mn,
					max = mx,
					col = col,
					collide = collide,
					glow = glow
				});
			});
			RegisterCorruptAltar(vector, sky: true, "Himmelstor");
		}

		/// <summary>
		/// The crystal anchor sits 3 units above the base, which is the platform height used in
		/// BuildCorruptAltarBoxes. The interactable is offered only outside dungeons, on the
		/// player's current layer (sky or ground), while the panel is closed and no rift is busy.
		/// </summary>
		private void RegisterCorruptAltar(Vector3 baseC, bool sky, string city)
		{
			CorruptAltar altar = new CorruptAltar
			{
				top = baseC + Vector3.up * 3f,
				sky = sky,
				city = city
			};
			corruptAltars.Add(altar);
			interactables.Add(new Interactable
			{
				pos = altar.top + new Vector3(0f, NarrOut, 0f),
				radius = 7f,
				prompt = "Usar o Cristal da Corrupção",
				available = () => !inDungeon && altar.sky == inSky && !showCorrupt && !RiftBusy,
				use = OpenCorruptPanel
			});
		}

		/// <summary>
		/// Returns true when any altar on the player's current layer is strictly closer than radius
		/// to p.
		/// </summary>
		private bool CorruptNearAltar(Vector3 p, float radius)
		{
			foreach (CorruptAltar corruptAltar in corruptAltars)
			{
				if (corruptAltar.sky == inSky && (corruptAltar.top - p).magnitude < radius)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Half-width of an octagon of half-size R at offset z: min(R, R·√2 − |z|). Example with R
		/// = 10: at z = 0 it returns 10, and at z = 8 it returns 14.14 − 8 = 6.14, because the
		/// diagonal edge cuts in once |z| exceeds about 4.14.
		/// </summary>
		private static float OctHalf(float R, float z)
		{
			return Mathf.Min(R, R * 1.41421f - Mathf.Abs(z));
		}

		/// <summary>
		/// Emits every altar piece through B as world-space min and max corners with a colour, a
		/// collide flag and a glow flag. Heights are measured from c.y, and the platform top is at
		/// y = 3. Only the structural pieces collide; trims and inlays are decoration.
		/// </summary>
		private static void BuildCorruptAltarBoxes(Vector3 c, Action<Vector3, Vector3, Color, bool, bool> B)
		{
			Color color = CHex("d8d0e4");
			Color color2 = CHex("c4bad6");
			Color color3 = CHex("4a3a5e");
			Color color4 = CHex("2a2036");
			Color color5 = CHex("33283f");
			Color color6 = CHex("b46bff");
			Color color7 = CHex("d58cff");
			Color color8 = CHex("e2b65a");
			float num = AltarTopR;
			float y = 3f;
			float yy = c.y;
			AltarOctSlab(num + 0.8f, 0f, 0.5f, color3, true, false, c, B);
			AltarOctSlab(num, 0f, y, color, true, false, c, B);
			AltarOctSlab(num + 0.06f, 1.15f, 1.3f, color6, false, true, c, B);
			AltarOctSlab(num + 0.06f, y - 0.75f, y - 0.62f, color8, false, false, c, B);
			AltarOctSlab(num + NarrOut, y - 0.32f, y, color2, false, false, c, B);
			AltarOctSlab(num + 0.32f, y - 0.4f, y - 0.33f, color6, false, true, c, B);
			AltarSquareSlab(13.6f, y, y + 0.04f, color4, false, false, c, B);
			AltarSquareSlab(GalGunY, y + 0.04f, y + 0.06f, color5, false, false, c, B);
			AltarRing(MemStoneR, 72, 0.5f, y + 0.04f, 0.05f, color6, true, 0, c, B);
			AltarRing(7f, IceRaidLevel, NarrIn, y + 0.06f, 0.05f, color7, true, 0, c, B);
			// Eight directions offset by π/8. Each direction gets a row of glowing studs from
			// radius 7.6 to 13.2, plus a plate with a glowing cross at radius 10.4, a further π/8
			// round. Example: for m = 0 the studs run at 22.5° and the plate sits at 45°.
			for (int m = 0; m < 8; m++)
			{
				float num2 = (float)m / 8f * MathF.PI * 2f + 0.3926991f;
				for (float r = 7.6f; r < 13.2f; r += RollTime)
				{
					float num3 = c.x + Mathf.Cos(num2) * r;
					float num4 = c.z + Mathf.Sin(num2) * r;
					B(new Vector3(num3 - 0.16f, yy + y + 0.04f, num4 - 0.16f), new Vector3(num3 + 0.16f, yy + y + 0.085f, num4 + 0.16f), color6, false, true);
				}
				float num5 = num2 + 0.3926991f;
				float num6 = c.x + Mathf.Cos(num5) * 10.4f;
				float num7 = c.z + Mathf.Sin(num5) * 10.4f;
				B(new Vector3(num6 - 0.9f, yy + y + 0.04f, num7 - 0.9f), new Vector3(num6 + 0.9f, yy + y + 0.12f, num7 + 0.9f), color5, false, false);
				B(new Vector3(num6 - 0.6f, yy + y + 0.12f, num7 - 0.12f), new Vector3(num6 + 0.6f, yy + y + 0.16f, num7 + 0.12f), color7, false, true);
				B(new Vector3(num6 - 0.12f, yy + y + 0.12f, num7 - 0.6f), new Vector3(num6 + 0.12f, yy + y + 0.16f, num7 + 0.6f), color7, false, true);
			}
			AltarSquareSlab(GalHAx1, y, y + AltarStepRise, color5, true, false, c, B);
			AltarRing(4.7f, ExploreCell, 0.4f, y + 0.05f, AltarStepRise, color6, true, 0, c, B);
			// Four stairway directions; side is dir rotated 90°, so (0, -1) gives side (1, 0).
			// Both are passed to AltarSideBox.
			Vector2[] dirs = new Vector2[]
			{
				new Vector2(0f, -1f),
				new Vector2(0f, 1f),
				new Vector2(1f, 0f),
				new Vector2(-1f, 0f)
			};
			for (int v = 0; v < dirs.Length; v++)
			{
				Vector2 dir = dirs[v];
				Vector2 side = new Vector2(0f - dir.y, dir.x);
				// There are twelve steps. Step z rises to (z+1)·AltarStepRise and reaches num +
				// (12−z)·0.6, so the lowest step reaches furthest out: z = 0 ends at num + 7.2 and
				// z = 11 at num + 0.6. The step colour alternates by parity.
				for (int z = 0; z < 12; z++)
				{
					float stepTop = (z + 1) * AltarStepRise;
					float stepEdge = num + (float)(12 - z) * 0.6f;
					AltarSideBox(num - 1f, stepEdge, -5f, 5f, 0f, stepTop, (z % 2 == 0) ? color : color2, true, false, dir, side, c, B);
					AltarSideBox(stepEdge - 0.06f, stepEdge + 0.01f, -4.8f, QdHold, stepTop - 0.07f, stepTop - 0.01f, color6, false, true, dir, side, c, B);
				}
				// 7.2 matches the outer edge of the lowest step (12 × 0.6), so the side walls run
				// the full length of the stairs.
				float rampLen = 7.2000003f;
				for (int n = 0; n < 4; n++)
				{
					float num8 = num + (float)n * rampLen / 4f;
					float num9 = num + (float)(n + 1) * rampLen / 4f;
					// Each quarter of the wall is lower than the last: with y = 3 the heights are
					// 3.8, 3.05, 2.3 and 1.55 going outward. Walls stand on both sides at ±5.1 to
					// 5.8, each with a cap strip.
					float num10 = y - (float)n * (y / 4f) + 0.8f;
					foreach (float num11 in new float[] { -1f, 1f })
					{
						AltarSideBox(num8, num9 + 0.02f, num11 * 5.1f, num11 * 5.8f, 0f, num10, color3, true, false, dir, side, c, B);
						AltarSideBox(num8, num9 + 0.02f, num11 * 5.05f, num11 * 5.85f, num10, num10 + 0.12f, color8, false, false, dir, side, c, B);
					}
				}
				// Each side of a stairway gets two lamp posts: one at the foot, past the ramp at
				// ground level, and one at the platform edge at height y. Each post stacks a
				// shaft, a cap, a glow band and a tip.
				foreach (float num12 in new float[] { -1f, 1f })
				{
					foreach ((float, float) item in new (float, float)[]
					{
						(num + rampLen + 0.6f, 0f),
						(num - 1.2f, y)
					})
					{
						float item2 = item.Item1;
						float item3 = item.Item2;
						AltarSideBox(item2 - 0.5f, item2 + 0.5f, num12 * 5.95f, num12 * 6.95f, item3, item3 + 2.3f, color2, true, false, dir, side, c, B);
						AltarSideBox(item2 - RollTime, item2 + RollTime, num12 * 5.75f, num12 * 7.15f, item3 + 2.3f, item3 + GainLife, color8, false, false, dir, side, c, B);
						AltarSideBox(item2 - 0.32f, item2 + 0.32f, num12 * 6.13f, num12 * 6.77f, item3 + GainLife, item3 + 3.25f, color7, false, true, dir, side, c, B);
						AltarSideBox(item2 - 0.16f, item2 + 0.16f, num12 * 6.29f, num12 * 6.61f, item3 + 3.25f, item3 + 3.65f, CHex("f0d0ff"), false, true, dir, side, c, B);
					}
				}
			}
			// Eight pillars at radius 15.6, placed half a step apart from the directions above ((m
			// + 0.5)/8 of a turn, so 22.5°, 67.5° and so on). Each has a base, a shaft up to 6.4
			// above the platform, a glow band, a cap and a glowing tip.
			for (int num78 = 0; num78 < 8; num78++)
			{
				float num79 = ((float)num78 + 0.5f) / 8f * MathF.PI * 2f;
				float num80 = c.x + Mathf.Cos(num79) * 15.6f;
				float num81 = c.z + Mathf.Sin(num79) * 15.6f;
				B(new Vector3(num80 - RiftClose, yy + y, num81 - RiftClose), new Vector3(num80 + RiftClose, yy + y + 0.5f, num81 + RiftClose), color3, true, false);
				B(new Vector3(num80 - 0.6f, yy + y + 0.5f, num81 - 0.6f), new Vector3(num80 + 0.6f, yy + y + 6.4f, num81 + 0.6f), color, true, false);
				B(new Vector3(num80 - 0.63f, yy + y + 3.1f, num81 - 0.63f), new Vector3(num80 + 0.63f, yy + y + 3.3f, num81 + 0.63f), color6, false, true);
				B(new Vector3(num80 - RiftClose, yy + y + 6.4f, num81 - RiftClose), new Vector3(num80 + RiftClose, yy + y + GalGunY, num81 + RiftClose), color8, false, false);
				B(new Vector3(num80 - 0.35f, yy + y + GalGunY, num81 - 0.35f), new Vector3(num80 + 0.35f, yy + y + 7.9f, num81 + 0.35f), color6, false, true);
				B(new Vector3(num80 - 0.18f, yy + y + 7.9f, num81 - 0.18f), new Vector3(num80 + 0.18f, yy + y + GalHalfW, num81 + 0.18f), CHex("f0d0ff"), false, true);
			}
		}

		/// <summary>
		/// Builds the crystal once and returns the cached mesh afterwards. There are five rings of
		/// eight points, from an apex at 5.3 down to a tip at -4.1, and alternate rings are turned
		/// half a step. Triangles that would collapse onto a zero-radius ring are skipped, which
		/// gives 8 + 16 + 16 + 8 = 48 triangles. Every triangle gets its own three vertices, so
		/// RecalculateNormals yields flat facets.
		/// </summary>
		private static Mesh CorruptCrystalMesh()
		{
			if (corruptCrystalMesh != null)
			{
				return corruptCrystalMesh;
			}
			var rings = new (float r, float y, float turn)[]
			{
				(0f, 5.3f, 0f),
				(1.25f, RuneR, 0.5f),
				(2.05f, RollTime, 0f),
				(1.75f, -0.7f, 0.5f),
				(0f, -4.1f, 0f)
			};
			Vector3 RP(int ring, int p)
			{
				(float r, float y, float turn) = rings[ring];
				// p = 8 lands on the same angle as p = 0, which closes each ring.
				float num = (p + turn) / 8f * (MathF.PI * 2f);
				return new Vector3(Mathf.Cos(num) * r, y, Mathf.Sin(num) * r);
			}
			List<Vector3> list = new List<Vector3>();
			List<int> list2 = new List<int>();
			void addTri(Vector3 a, Vector3 b, Vector3 c)
			{
				int count = list.Count;
				list.Add(a);
				list.Add(b);
				list.Add(c);
				list2.Add(count);
				list2.Add(count + 1);
				list2.Add(count + 2);
			}
			for (int num = 0; num < rings.Length - 1; num++)
			{
				for (int num2 = 0; num2 < 8; num2++)
				{
					Vector3 vector = RP(num, num2);
					Vector3 vector2 = RP(num, num2 + 1);
					Vector3 vector3 = RP(num + 1, num2);
					Vector3 vector4 = RP(num + 1, num2 + 1);
					if (rings[num].r > 0.001f)
					{
						addTri(vector, vector2, vector4);
					}
					if (rings[num + 1].r > 0.001f)
					{
						addTri(vector, vector4, vector3);
					}
				}
			}
			Mesh mesh = new Mesh
			{
				name = "CristalDaCorrupcao"
			};
			mesh.SetVertices(list);
			// Tests the first triangle: if its normal points toward the vertical axis, every
			// triangle is flipped so the faces point outward. Every triangle is built with the
			// same winding, so one test settles the whole mesh.
			Vector3 vector5 = Vector3.Cross(list[list2[1]] - list[list2[0]], list[list2[2]] - list[list2[0]]);
			Vector3 vector6 = (list[list2[0]] + list[list2[1]] + list[list2[2]]) / 3f;
			if (Vector3.Dot(vector5, new Vector3(vector6.x, 0f, vector6.z)) < 0f)
			{
				for (int i = 0; i < list2.Count; i += 3)
				{
					int num3 = list2[i + 1];
					list2[i + 1] = list2[i + 2];
					list2[i + 2] = num3;
				}
			}
			mesh.SetTriangles(list2, 0);
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			corruptCrystalMesh = mesh;
			return mesh;
		}

		/// <summary>
		/// Tries to build the material only once. Later calls return the cached result, which stays
		/// null if neither shader was available. HideAndDontSave keeps the material out of the
		/// hierarchy and out of saving.
		/// </summary>
		private static Material CorruptCrystalMat()
		{
			if (corruptCrystalTried)
			{
				return corruptCrystalMat;
			}
			corruptCrystalTried = true;
			Shader shader = Resources.Load<Shader>("RennemexVoidCrystal");
			if (shader != null && shader.isSupported)
			{
				corruptCrystalMat = new Material(shader)
				{
					name = "VoidCrystal",
					hideFlags = HideFlags.HideAndDontSave
				};
			}
			else
			{
				Shader shader2 = Shader.Find("Sprites/Default");
				if (shader2 != null)
				{
					corruptCrystalMat = new Material(shader2)
					{
						name = "VoidCrystalFallback",
						color = new Color(0.62f, NarrOut, 1f, 1f),
						hideFlags = HideFlags.HideAndDontSave
					};
				}
			}
			return corruptCrystalMat;
		}

		/// <summary>
		/// The crystal root sits 7.2 above the altar top. The body and the six shards share the
		/// cached mesh and material. Shards lie on a circle of radius 4.4, at height sin(2θ)·1.2 −
		/// 0.5, with scales alternating 0.22 and 0.15. Example: shard 1 (θ = 60°) sits at about
		/// (2.2, 0.54, 3.81).
		/// </summary>
		private GameObject BuildCorruptCrystal(Vector3 top)
		{
			GameObject gameObject = new GameObject("CristalDaCorrupcao");
			gameObject.transform.SetParent(root, worldPositionStays: false);
			gameObject.transform.position = top + Vector3.up * 7.2f;
			CorruptCrystalFx corruptCrystalFx = gameObject.AddComponent<CorruptCrystalFx>();
			Material material = CorruptCrystalMat();
			GameObject gameObject2 = new GameObject("Corpo");
			gameObject2.transform.SetParent(gameObject.transform, worldPositionStays: false);
			gameObject2.AddComponent<MeshFilter>().sharedMesh = CorruptCrystalMesh();
			MeshRenderer meshRenderer = gameObject2.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = material;
			meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;
			corruptCrystalFx.body = gameObject2.transform;
			Transform transform = new GameObject("Lascas").transform;
			transform.SetParent(gameObject.transform, worldPositionStays: false);
			corruptCrystalFx.orbit = transform;
			for (int i = 0; i < 6; i++)
			{
				float num = (float)i / 6f * (MathF.PI * 2f);
				GameObject gameObject3 = new GameObject("Lasca");
				gameObject3.transform.SetParent(transform, worldPositionStays: false);
				gameObject3.transform.localPosition = new Vector3(Mathf.Cos(num) * 4.4f, Mathf.Sin(num * 2f) * 1.2f - 0.5f, Mathf.Sin(num) * 4.4f);
				gameObject3.transform.localScale = Vector3.one * ((i % 2 == 0) ? 0.22f : 0.15f);
				gameObject3.transform.localRotation = Quaternion.Euler((float)i * 23f, (float)i * 61f, (float)i * 17f);
				gameObject3.AddComponent<MeshFilter>().sharedMesh = CorruptCrystalMesh();
				MeshRenderer meshRenderer2 = gameObject3.AddComponent<MeshRenderer>();
				meshRenderer2.sharedMaterial = material;
				meshRenderer2.shadowCastingMode = ShadowCastingMode.Off;
				meshRenderer2.receiveShadows = false;
			}
			List<Transform> list = new List<Transform>();
			// Halos are added only when PoolMat() returns a material; otherwise the effect gets an
			// empty halo array. The outer halo is 17 wide with alpha 0.22, and the inner one is 9
			// wide with alpha 0.35.
			if (PoolMat() != null)
			{
				foreach (var (num2, a) in new (float, float)[]
				{
					(17f, 0.22f),
					(9f, 0.35f)
				})
				{
					GameObject gameObject4 = new GameObject("Halo");
					gameObject4.transform.SetParent(gameObject.transform, worldPositionStays: false);
					SpriteRenderer spriteRenderer = gameObject4.AddComponent<SpriteRenderer>();
					spriteRenderer.sprite = HaloSprite();
					spriteRenderer.sharedMaterial = poolMat;
					spriteRenderer.color = new Color(CorruptPurple.r, CorruptPurple.g, CorruptPurple.b, a);
					gameObject4.transform.localScale = Vector3.one * num2;
					list.Add(gameObject4.transform);
				}
			}
			corruptCrystalFx.halos = list.ToArray();
			GameObject gameObject5 = new GameObject("Luz");
			gameObject5.transform.SetParent(gameObject.transform, worldPositionStays: false);
			Light light = gameObject5.AddComponent<Light>();
			light.type = LightType.Point;
			light.color = CorruptPurple;
			light.range = 28f;
			light.intensity = RuneTrigger;
			light.shadows = LightShadows.None;
			corruptCrystalFx.glowLight = light;
			GameObject gameObject6 = new GameObject("PoeiraDoVazio");
			gameObject6.transform.SetParent(gameObject.transform, worldPositionStays: false);
			CrystalParticles(gameObject6.transform, spiral: false);
			GameObject gameObject7 = new GameObject("Espiral");
			gameObject7.transform.SetParent(gameObject.transform, worldPositionStays: false);
			gameObject7.transform.localPosition = new Vector3(0f, -7f, 0f);
			CrystalParticles(gameObject7.transform, spiral: true);
			// The disc is placed just under the spiral emitter and rotated 90° about x so that it
			// lies flat.
			Transform transform2 = VoxelFactory.Pivot(gameObject.transform, new Vector3(0f, -7.05f, 0f), "Disco");
			transform2.localRotation = Quaternion.Euler(90f, 0f, 0f);
			transform2.gameObject.AddComponent<RaidPortalFx>().Build(CorruptPurple, 0.62f, CHex("6a2ad8"), floor: true);
			return gameObject;
		}

		/// <summary>
		/// Returns without particles when there is no material or the particle scale is 0 or less.
		/// The emission rate is multiplied by that scale.
		/// </summary>
		private static void CrystalParticles(Transform t, bool spiral)
		{
			Material material = VoidParticleMat();
			if (material == null || GfxPrefs.ParticleScale <= 0f)
			{
				return;
			}
			ParticleSystem particleSystem = t.gameObject.AddComponent<ParticleSystem>();
			// Stops and clears the new system first, because Unity does not allow main.duration to
			// be set while a system is playing.
			particleSystem.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
			ParticleSystem.MainModule main = particleSystem.main;
			main.loop = true;
			main.duration = 4f;
			main.playOnAwake = false;
			main.simulationSpace = ParticleSystemSimulationSpace.Local;
			main.startLifetime = (spiral ? new ParticleSystem.MinMaxCurve(2.5f, 4f) : new ParticleSystem.MinMaxCurve(2f, RippleSpeed));
			main.startSpeed = (spiral ? new ParticleSystem.MinMaxCurve(0.1f, 0.4f) : new ParticleSystem.MinMaxCurve(0.8f, 2.4f));
			main.startSize = (spiral ? new ParticleSystem.MinMaxCurve(0.16f, 0.4f) : new ParticleSystem.MinMaxCurve(0.18f, 0.6f));
			main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.78f, NarrIn, 1f, 1f), new Color(NarrIn, 0.4f, 1f, 0.9f));
			main.maxParticles = 300;
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			emission.rateOverTime = (spiral ? TrSpeed : 26f) * GfxPrefs.ParticleScale;
			ParticleSystem.ShapeModule shape = particleSystem.shape;
			// The spiral emits from a circle rotated to lie flat. Orbital y velocity and a
			// negative radial velocity make the particles wind inward as they rise. The dust emits
			// from a sphere and drifts upward.
			if (spiral)
			{
				shape.shapeType = ParticleSystemShapeType.Circle;
				shape.radius = TrRibWide;
				shape.rotation = new Vector3(90f, 0f, 0f);
			}
			else
			{
				shape.shapeType = ParticleSystemShapeType.Sphere;
				shape.radius = 2.4f;
			}
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;
			velocityOverLifetime.enabled = true;
			velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
			if (spiral)
			{
				velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(0f, 0f);
				velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(1.6f, 3f);
				velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, 0f);
				velocityOverLifetime.orbitalY = new ParticleSystem.MinMaxCurve(NormDmg);
				velocityOverLifetime.radial = new ParticleSystem.MinMaxCurve(-1.1f);
			}
			else
			{
				velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(0f, 0f);
				velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(0.2f, 0.8f);
				velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, 0f);
			}
			ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
			colorOverLifetime.enabled = true;
			// Alpha fades in over the first 15% of a particle's life. Size shrinks linearly to 0.2
			// of the start size.
			Gradient gradient = new Gradient();
			gradient.SetKeys(new GradientColorKey[2]
			{
				new GradientColorKey(Color.white, 0f),
				new GradientColorKey(new Color(RollTime, 0.5f, 1f), 1f)
			}, new GradientAlphaKey[4]
			{
				new GradientAlphaKey(0f, 0f),
				new GradientAlphaKey(1f, 0.15f),
				new GradientAlphaKey(RollTime, RollTime),
				new GradientAlphaKey(0f, 1f)
			});
			colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
			ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particleSystem.sizeOverLifetime;
			sizeOverLifetime.enabled = true;
			sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));
			ParticleSystemRenderer component = particleSystem.GetComponent<ParticleSystemRenderer>();
			component.sharedMaterial = material;
			component.shadowCastingMode = ShadowCastingMode.Off;
			component.receiveShadows = false;
			particleSystem.Play();
		}

		/// <summary>
		/// Runs at most every 0.5 s by counting altarTimer down with deltaTime. A crystal is built
		/// within 170 units, on the player's layer and outside dungeons. It is destroyed when that
		/// no longer holds or beyond 230 units. Between 170 and 230 it is left as it is, so
		/// hovering near one distance does not rebuild it repeatedly. Example: at 200 units an
		/// existing crystal stays and a missing one is not built.
		/// </summary>
		private void UpdateCorruptAltars(Vector3 pp)
		{
			altarTimer -= Time.deltaTime;
			if (!(altarTimer > 0f))
			{
				altarTimer = 0.5f;
				foreach (CorruptAltar corruptAltar in corruptAltars)
				{
					bool flag = !inDungeon && corruptAltar.sky == inSky;
					float magnitude = (corruptAltar.top - pp).magnitude;
					if (flag && magnitude < 170f && corruptAltar.crystal == null)
					{
						corruptAltar.crystal = BuildCorruptCrystal(corruptAltar.top);
					}
					else if (corruptAltar.crystal != null && (!flag || magnitude > 230f))
					{
						UnityEngine.Object.Destroy(corruptAltar.crystal);
						corruptAltar.crystal = null;
					}
				}
			}
		}

		/// <summary>
		/// A null transform is ignored. The aura is centred half a radius above t and its light
		/// reaches three radii: with a radius of 2, the offset is 1 and the light range is 6.
		/// </summary>
		private void AttachCorruptAura(Transform t, float radius)
		{
			if (!(t == null))
			{
				GameObject gameObject = new GameObject("AuraDoVazio");
				gameObject.transform.SetParent(t, worldPositionStays: false);
				gameObject.transform.localPosition = Vector3.up * radius * 0.5f;
				VoidParticles(gameObject.transform, radius * 0.6f, radius, 45f, 0.18f, 0.6f);
				Light light = gameObject.AddComponent<Light>();
				light.type = LightType.Point;
				light.color = CorruptPurple;
				light.range = radius * 3f;
				light.intensity = 1.6f;
				light.shadows = LightShadows.None;
			}
		}
	}
}
