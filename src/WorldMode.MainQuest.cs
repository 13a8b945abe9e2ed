/*
 * Runs the main quest: per-frame checks, event hooks, dialog, step advancement and the tracker
 * entries built from the current step. UpdateMainQuest runs every frame but does its full work
 * only twice a second. That work migrates older saves, ticks side systems, and advances Purify,
 * Boat and Island steps by polling the world. MainQuestOnKill and MainQuestOnPurify react to game
 * events, and MainQuestTalk advances Talk steps and hand-ins through dialog buttons. Every advance
 * goes through MqAdvance, which pays the step's reward, resets Save.mainProg and sets
 * Save.mainState to 1 (in progress; 2 means ready to hand in). MainQuestAnchor and QuestEntries
 * turn the current step into a map point and a goal line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Newtonsoft.Json;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- MAIN QUEST ----------
        void UpdateMainQuest()
        {
            // Corruption points still update every frame; only the checks after the countdown
            // below are throttled.
            if (player == null || gen == null) return;
            UpdateCorruptPoints();
            // The countdown resets to 0.5 s, so the rest of this method runs about twice per
            // second whatever the frame rate.
            mqCheckT -= Time.deltaTime;
            if (mqCheckT > 0f) return;
            mqCheckT = .5f;

            // saves already past step 4 without the glider receive it now
            if (!Save.glider && Save.mainStep >= 4 && Save.mainStep < 1000)
                GiveGlider("O Batedor Kael mandou o planador para você, pela ajuda na estrada da floresta.");
            // These side systems share the same half-second throttle, and they run before the step
            // checks below.
            MqClearRoadNpcs();
            UpdateSideQuests();
            UpdateCraftJourney();
            // A state of 0 is treated as unset and normalised to 1, so the `mainState == 1` checks
            // below can match.
            if (Save.mainState == 0) Save.mainState = 1;

            // migração para o rumo oeste: contas que já progrediram voltam à etapa do oeste
            if (!Save.mainWest) {
                // The flag is set first so this block runs once per save. A save at step 2 or
                // later is pulled back to step 2 with progress cleared (step 7 becomes 2). Steps 0
                // and 1 keep their place. The save is written at once so a reload cannot repeat
                // the migration.
                Save.mainWest = true;
                if (Save.mainStep >= 2) {
                    Save.mainStep = 2; Save.mainProg = 0; Save.mainState = 1;
                    Fx.Banner("MISSÃO PRINCIPAL", "A jornada agora segue para o oeste!", MainGold, 3f);
                }
                Save.mainVer = 2;
                WorldSave.Save();
            }
            // Later migrations run after the westward one, in this order, on every tick.
            MqMigrateV2();
            MqMigrateV3();

            UpdateChronicles();

            // `abandoned` means the main quest is paused; none of the automatic advances below
            // apply while it is.
            var s = MqCur;
            bool abandoned = QuestOff("main");
            // etapa de purificação cujo lugar JÁ foi purificado: a etapa avança direto
            if (s.kind == MqKind.Purify && CpPurifiedId(s.cp) && cpEvent == null && !inOpening
                && !abandoned) {
                Fx.Banner("MISSÃO PRINCIPAL", s.title + "  •  você já tinha purificado este lugar!", MainGold, 2.6f);
                MqAdvance();
                return;
            }
            // BARCO: assim que QUALQUER barco seu está na água, a etapa fica pronta para entregar
            if (s.kind == MqKind.Boat && Save.mainState == 1 && !abandoned) {
                if (Save.hasBoat || Save.hasGalleon || Save.hasCaravel) {
                    Save.mainState = 2;
                    Fx.Banner("BARCO NA ÁGUA!", "fale com o Capitão Ivo", MainGold, 2.6f);
                    Sfx.Play(Snd.Victory, .6f, 1.2f);
                    WorldSave.Save();
                }
            }
            // ILHA: se o jogador pisou numa ilha grande do mundo atual, a etapa avança
            if (s.kind == MqKind.Island && !abandoned && gen.realm == 0 && !inSky && !inDungeon) {
                var pp = player.transform.position;
                bool onLand = false;
                foreach (var isl in WorldGen.Islands)
                    if (isl.big) {
                        var wpos = WorldGen.ToWorld3(isl.c);
                        // The radius is scaled by WarpK (never below 1) and shrunk to 95%: r = 40
                        // with WarpK 0.8 gives 40 × 1 × 0.95 = 38. The player must also be higher
                        // than 1.3.
                        if (Combat.Flat(pp - wpos).magnitude < isl.r * Mathf.Max(1f, WorldGen.WarpK) * .95f
                            && pp.y > 1.3f) { onLand = true; break; }
                    }
                if (onLand) {
                    Fx.Banner("NOVA TERRA À VISTA!", "você chegou a uma ilha além do horizonte", MainGold, 3f);
                    MqAdvance();
                }
            }
        }
        /// <summary>
        /// Counts a kill only during a Kill step in state 1, with the quest not paused, in realm 0.
        /// The kill position, measured on x and z, must also lie within MqHuntR of the hunt's
        /// centre.
        /// </summary>
        void MainQuestOnKill(Vector3 pos)
        {
            var s = MqCur;
            if (s.kind != MqKind.Kill || Save.mainState != 1) return;
            if (QuestOff("main")) return;              // abatido com a missão pausada — não conta
            if (inDungeon || inSky || (gen != null && gen.realm != 0)) return;
            var hc = MqHuntC(s.hunt);
            if ((new Vector2(pos.x, pos.z) - hc).magnitude > MqHuntR) return;   // must be in the hunting ground
            // Min keeps progress from passing the count. With count 5, kills 1–4 show "title n/5"
            // floating text, and the fifth sets state 2 so the player must go to s.npc.
            Save.mainProg = Mathf.Min(s.count, Save.mainProg + 1);
            if (Save.mainProg >= s.count) {
                Save.mainState = 2;
                Fx.Banner("MISSÃO PRINCIPAL CONCLUÍDA", "siga a estrada até " + s.npc, MainGold, 2.8f);
                Sfx.Play(Snd.Victory, .7f, 1.2f);
            } else
                Fx.Text(s.title + "  " + Save.mainProg + "/" + s.count, pos + Vector3.up * 3.9f, MainGold, .85f, 1.4f);
        }
        // a corruption point was purified: if it is the current step's place, the step's closing
        // line goes to the chat and the quest advances.
        void MainQuestOnPurify(string cpId)
        {
            var s = MqCur;
            // cpId must equal the step's own point; purifying any other point leaves the quest
            // unchanged.
            if (s.kind != MqKind.Purify || s.cp != cpId || QuestOff("main")) return;
            // The closing line is posted only when the step has a non-empty one.
            if (!string.IsNullOrEmpty(s.done)) AddChat("Missão Principal", s.done, MainGold);
            MqAdvance();
        }
        // dialog with a main-quest NPC: the current step's line with a button that advances the quest;
        // NPCs the step doesn't want fall through to the chronicles' talk.
        bool MainQuestTalk(string npcName, Action normal)
        {
            // Resuming a paused quest takes priority over the current step's dialog.
            if (QuestResumeTalk(npcName, normal)) return true;   // missão pausada: retomar antes da etapa
            // NPCs the step doesn't want get the chronicles' dialog, and its result is returned as
            // is.
            if (!MqWants(npcName)) return ChronTalk(npcName, normal);
            var s = MqCur;
            var d = new Dialog { title = npcName, color = MainGold };
            // The first talk after the opening, before a weapon is chosen, opens the starter
            // picker instead of advancing. The quest stays at step 0 until the player talks to
            // this NPC again.
            if (s.kind == MqKind.Talk && s.npc == NpcLyra && Save.mainStep == 0 && Save.openPlayed && !Save.chosenStart) {
                d.text = "Então vocês são a caravana que veio do Reino Antigo… o Ancião Thalor mandou o recado pelas raízes. Seja bem-vindo a Himmelstor.\n\n" + LyraRaceLine()
                    + "\n\nMas me escute: o mal do Rei Fraturado está acordando lá fora, e ninguém deve andar por aí sem se proteger. Antes de tudo, escolha uma arma. A que você quiser: a que combinar mais com você.";
                d.Add("Escolher minha arma", () => { Close(); OpenStarterInMap(Vector3.zero); }).F();
                dialog = d;
                return true;
            }
            if (s.kind == MqKind.Talk) {
                string ntxt = MqTalkText(s);
                d.text = ntxt;
                var nxt = Save.mainStep + 1 < MqSteps.Length ? MqSteps[Save.mainStep + 1] : null;
                // The button label depends on the next step's kind (Kill, Purify) or on being at
                // step 0; every variant closes the dialog and advances.
                d.Add(nxt != null && nxt.kind == MqKind.Kill ? "Pode contar comigo!" : nxt != null && nxt.kind == MqKind.Purify ? "Vou purificar!" : Save.mainStep == 0 ? "Iniciar a jornada" : "Entendido", () => { Close(); MqAdvance(); }).F();
            } else {
                // Any non-Talk step that reaches this dialog is a hand-in. The reward text leaves
                // out gold when it is zero.
                d.text = s.done ?? "Obrigado!";
                d.Add("Receber recompensa (" + s.xp + " XP" + (s.gold > 0 ? ", " + s.gold + " Ygras" : "") + ")", () => { Close(); MqAdvance(); }).F();
            }
            // "Other matters" is offered only when a fallback exists and the NPC is Mara, Ivo or
            // not a main-quest NPC.
            if (normal != null && (npcName == NpcMara || npcName == NpcIvo || !IsMainQuestNpc(npcName))) d.Add("Outros assuntos", () => { Close(); normal(); });
            dialog = d;
            return true;
        }
        /// <summary>
        /// Returns the step's own talk line, except for the first step after the opening, which
        /// gets a fixed line.
        /// </summary>
        string MqTalkText(MqStep s)
        {
            // after the opening, Lyra's first step has its own line
            if (Save.openPlayed && s.npc == NpcLyra && Save.mainStep == 0)
                return "Ótima escolha! Com ela na mão você já pode se defender lá fora.\n\nO poder do Rei Fraturado está vazando outra vez, e os Fraturados andam pelas estradas. Desça pelo círculo mágico e siga a estrada para o <b>oeste</b>. Limpe os Prados de Alvor pelo caminho e procure a <b>Patrulheira Bram</b>, mais adiante na estrada.O mal do Rei Fraturado está acordando. Desça pelo círculo mágico e siga a estrada para o <b>oeste</b>. Limpe os Prados de Alvor pelo caminho e procure a <b>Patrulheira Bram</b>, mais adiante na estrada.";
            return s.talk;
        }
        void MqAdvance()
        {
            // An End step is terminal: no reward, no step change, no save.
            var s = MqCur;
            if (s.kind == MqKind.End) return;
            if (s.gold > 0) { Save.gold += s.gold; if (player != null) Fx.Text("+" + s.gold + " Ygras", player.transform.position + Vector3.up * 2.2f, MainGold, 1f, 1.3f); }
            if (s.xp > 0) GainXp(s.xp);
            // Captured before the increment, because the glider belongs to finishing step 3, not
            // to reaching it.
            bool givesGlider = Save.mainStep == 3;
            Save.mainStep++;
            // a jornada do oeste pula a etapa "leste": depois da abertura vai direto para o oeste
            if (Save.openPlayed && Save.mainStep == 1) Save.mainStep = 2;
            Save.mainProg = 0; Save.mainState = 1;
            var nxt = MqCur;
            Fx.Banner("MISSÃO PRINCIPAL", nxt.title, MainGold, 2.6f);
            Sfx.Play(Snd.Gong, .6f, 1.25f);
            // planador: concluir a etapa 3 entrega o planador
            if (givesGlider && !Save.glider) GiveGlider("O Batedor Kael te deu o planador que ele usa para vigiar a floresta.");
            // BARCO: se a próxima etapa é o barco e você JÁ tem um na água, ela fica pronta para entregar
            if (nxt.kind == MqKind.Boat && (Save.hasBoat || Save.hasGalleon || Save.hasCaravel))
                Save.mainState = 2;
            // Saved once, after every field has its final value.
            WorldSave.Save();
        }

        // distance to the nearest solid cell within 7 around p (7 if none); -1 while the area isn't loaded
        float MqClearance(Vector2 p)
        {
            int cx = Mathf.FloorToInt(p.x), cz = Mathf.FloorToInt(p.y);
            float best = 7f;
            for (int dz = -7; dz <= 7; dz++)
                for (int dx = -7; dx <= 7; dx++) {
                    float dist = Mathf.Sqrt(dx * dx + dz * dz);
                    if (dist >= best) continue;
                    bool solid = gen.SolidAt(cx + dx, cz + dz, out bool loaded);
                    if (!loaded) return -1f;
                    if (solid) best = dist;
                }
            return best;
        }
        // road NPCs standing too close to walls are moved, once, to the clearest spot along their road
        void MqClearRoadNpcs()
        {
            // Only NPCs within TravSpawnMin of the player are tested, where the terrain is likely
            // loaded.
            if (gen == null || gen.realm != 0 || player == null) return;
            var pp = player.transform.position;
            foreach (var kv in mqRoad) {
                // mqClear marks NPCs already handled. An NPC is added only after its clearance is
                // measured, so one in an unloaded area is retried on a later tick.
                if (mqClear.Contains(kv.Key) || !mqNpcs.TryGetValue(kv.Key, out var npc) || npc == null) continue;
                var np = npc.transform.position;
                if (Combat.Flat(np - pp).magnitude > TravSpawnMin) continue;
                float clear = MqClearance(new Vector2(np.x, np.z));
                if (clear < 0f) continue;
                mqClear.Add(kv.Key);
                // NPCs with 5.5 or more of clearance stay where they are.
                if (clear >= 5.5f) continue;
                // The road runs from a to b, and ph is the NPC's fraction along it.
                var (a, b, ph) = kv.Value;
                float len = Mathf.Max(1f, (b - a).magnitude);
                var bestPos = new Vector2(np.x, np.z);
                float bestScore = clear;
                // Offsets of up to ±24 units along the road are turned into fractions by dividing
                // by the road length (at least 1) and clamped to the road's ends. Each offset is
                // combined with six sideways offsets.
                foreach (float along in new[] { 0f, 4f, -4f, 8f, -8f, 12f, -12f, 18f, -18f, 24f, -24f })
                    foreach (float side in new[] { 3.2f, -3.2f, 4.5f, -4.5f, 2.6f, -2.6f }) {
                        var cand = RoadAt(a, b, Mathf.Clamp01(ph + along / len), side);
                        float cc = MqClearance(cand);
                        if (cc < 0f) continue;
                        // Clearance counts up to 6, minus 0.02 per unit moved along the road.
                        // Clearance 6 at 4 units scores 5.92 and beats 5.9 at 0. A candidate must
                        // beat the best by 0.01, and the best starts at the current clearance.
                        float score = Mathf.Min(cc, 6f) - Mathf.Abs(along) * 0.02f;
                        if (score > bestScore + 0.01f) { bestScore = score; bestPos = cand; }
                    }
                // If no candidate scores better, the NPC stays in place.
                if ((bestPos - new Vector2(np.x, np.z)).sqrMagnitude < 0.01f) continue;
                // The spot is set 0.1 above the ground height and then passed through SafeSpot.
                var dest = SafeSpot(new Vector3(bestPos.x, gen.Ground(bestPos.x, bestPos.y) + 0.1f, bestPos.y));
                npc.transform.position = dest;
                // Interaction points follow the NPC, or the player would have to interact at its
                // old position.
                foreach (var it in interactables) if (it.npcT == npc.transform) it.pos = dest;
                // The NPC faces a point slightly back along the road, toward a.
                var back = RoadAt(a, b, Mathf.Max(0f, ph - 0.03f), 0f);
                var look = new Vector3(back.x - dest.x, 0f, back.y - dest.z);
                if (npc.model != null && look.sqrMagnitude > 0.01f) npc.model.root.rotation = Quaternion.LookRotation(look.normalized);
            }
        }

        // ---------- QUEST TRACKER ----------
        // where the tracker and the map point for the main quest, plus its goal line
        bool MainQuestAnchor(out Vector3 anchor, out string goal)
        {
            // Returns true only when anchor is usable, but goal is filled in the End case as well.
            anchor = Vector3.zero; goal = "";
            if (inOpening) return OpeningAnchor(out anchor, out goal);
            var s = MqCur;
            if (s.kind == MqKind.End) { goal = s.goal; return false; }
            if (QuestOff("main")) return MqResumeAnchor(out anchor, out goal);
            Npc npc = null;
            if (s.npc != null) mqNpcs.TryGetValue(s.npc, out npc);
            switch (s.kind) {
                case MqKind.Talk:
                    goal = s.goal;
                    // Lyra is reached through the tree's magic circle from the ground. Any other
                    // NPC, seen from the sky, is reached by going down through SkyDescend.
                    if (s.npc == NpcLyra && !inSky) { anchor = WorldGen.TreeCircle; goal = s.goal + " (suba pelo círculo mágico da árvore)"; return true; }
                    if (s.npc != NpcLyra && inSky) { anchor = SkyDescend; goal = s.goal + " (desça pelo círculo mágico)"; return true; }
                    if (npc == null) {
                        // An NPC that isn't spawned falls back to the matching side-quest giver's
                        // position, when that giver is valid.
                        if (SideGiverByName(s.npc, out var giver) && giver.ok) { anchor = GiverPos(giver); return true; }
                        return false;
                    }
                    anchor = npc.transform.position;
                    return true;
                case MqKind.Purify:
                    goal = s.goal;
                    if (inSky) { anchor = SkyDescend; return true; }
                    return CpPos(s.cp, out anchor);
                case MqKind.Kill:
                    // Once the hunt is done, the tracker points to the step's NPC instead of the
                    // hunting ground.
                    if (Save.mainState == 2) {
                        goal = "Siga a estrada para o oeste e fale com " + s.npc;
                        if (inSky) { anchor = SkyDescend; return true; }
                        if (npc == null) return false;
                        anchor = npc.transform.position;
                        return true;
                    }
                    goal = s.goal + "  " + Save.mainProg + "/" + s.count;
                    if (inSky) { anchor = SkyDescend; return true; }
                    return MqHuntAnchor(s.hunt, out anchor);
                case MqKind.Boat:
                    // The goal line changes to the hand-in once a boat is on the water.
                    goal = Save.mainState == 2 ? "Fale com o Capitão Ivo, no Porto Oeste" : s.goal;
                    if (npc == null) return false;
                    anchor = npc.transform.position;
                    return true;
                case MqKind.Island:
                    goal = s.goal;
                    if (inSky) { anchor = SkyDescend; return true; }
                    // Picks the big island nearest the player on the horizontal plane; false when
                    // no island is big.
                    float best = float.MaxValue;
                    var from = player != null ? player.transform.position : Vector3.zero;
                    foreach (var isl in WorldGen.Islands)
                        if (isl.big) {
                            var wpos = WorldGen.ToWorld3(isl.c);
                            float dist = Combat.Flat(from - wpos).magnitude;
                            if (dist < best) { best = dist; anchor = wpos; }
                        }
                    return best < float.MaxValue;
                default:
                    return false;
            }
        }
        // hunting ground centre; once inside it, the nearest live spawn spot (rechecked every 1.5 s)
        bool MqHuntAnchor(int hunt, out Vector3 anchor)
        {
            // Always returns true. Without a player or world, or outside the ground, the anchor is
            // the centre at ground height.
            var hc = MqHuntC(hunt);
            anchor = new Vector3(hc.x, gen != null ? gen.Ground(hc.x, hc.y) : 0f, hc.y);
            if (player == null || gen == null) return true;
            var pp = player.transform.position;
            if ((new Vector2(pp.x, pp.z) - hc).magnitude > MqHuntR) return true;
            // Unscaled time lets the refresh run even with a zero time scale.
            if (Time.unscaledTime - mqHuntAt > 1.5f) {
                mqHuntAt = Time.unscaledTime; mqHuntOk = false;
                // The nearby spawn indices are filled into mqSpotTmp.
                gen.SpotsNear(pp, 400f, mqSpotTmp);
                float best = float.MaxValue;
                // When openSpotBase is positive, indices from it upward are skipped.
                int limit = gen.openSpotBase > 0 ? gen.openSpotBase : gen.spawns.Count;
                foreach (int i in mqSpotTmp) {
                    if (i >= limit) continue;
                    var sp = gen.spawns[i];
                    if (sp.boss || sp.count <= 0) continue;
                    if ((new Vector2(sp.pos.x, sp.pos.z) - hc).magnitude > MqHuntR) continue;
                    float d2 = (sp.pos - pp).sqrMagnitude;
                    // mqHuntOk is reset on every refresh, so a ground with no live spawns falls
                    // back to its centre.
                    if (d2 < best) { best = d2; mqHuntPos = sp.pos; mqHuntOk = true; }
                }
            }
            if (mqHuntOk) anchor = mqHuntPos;
            return true;
        }
        void DrawQuestTracker()
        {
            DrawQuestTrackerBig();
        }
        // a pulsing diamond built from stacked GUI rects over a soft glow
        public static void QuestCrystalIcon(Vector2 c, Color col, float s, float t)
        {
            // Width pulses between 0.55 s and 1.0 s following |cos(2.2 t)|.
            float w = s * (0.55f + 0.45f * Mathf.Abs(Mathf.Cos(t * 2.2f)));
            Gui.RadialGlow(new Rect(c.x - s * 1.8f, c.y - s * 1.8f, s * 3.6f, s * 3.6f), new Color(col.r, col.g, col.b, 0.35f));
            var m = GUI.matrix;
            // Layer 0 is taller, darker and full width; layer 1 is shorter, lighter and 55% as
            // wide.
            for (int layer = 0; layer < 2; layer++) {
                float h = layer == 0 ? s * 1.25f : s * 0.9f;
                float hw = layer == 0 ? w : w * 0.55f;
                var lc = layer == 0 ? Color.Lerp(col, Color.black, 0.25f) : Color.Lerp(col, Color.white, 0.45f);
                const int rows = 8;
                for (int i = 0; i < rows; i++) {
                    float v = (i + 0.5f) / rows;
                    // Each row's half-width tapers linearly from the middle: row 0 (v = 0.0625)
                    // gets 0.125 hw, row 3 (v = 0.4375) gets 0.875 hw.
                    float half = hw * (1f - Mathf.Abs(v * 2f - 1f));
                    float y = c.y - h + v * h * 2f;
                    // The extra 0.5 height overlaps rows so no gaps show between them.
                    Gui.Rect(new Rect(c.x - half, y - h / rows, half * 2f, h * 2f / rows + 0.5f), lc);
                }
            }
            GUI.matrix = m;
        }
        List<QEntry> QuestEntries()
        {
            var list = new List<QEntry>();
            var s = MqCur;
            // Only the goal is used; the anchor is discarded.
            MainQuestAnchor(out _, out var goal);
            // The opening never shows the abandoned status.
            bool off = !inOpening && QuestOff("main");
            list.Add(new QEntry {
                key = "main", main = true, col = MainGold, title = inOpening ? OpeningTitle : s.title, goal = goal,
                status = off ? "Abandonada  •  fale com " + MqGiver() + " para retomar desta etapa" : "Missão principal",
                foot = "marcada em dourado no mapa", journey = 1
            });
            ChronQuestEntries(list);
            EpicQuestEntries(list);
            SideQuestEntries(list);
            FieldQuestEntries(list);
            CraftJourneyEntries(list);
            BramQuestEntry(list);
            // The colossi entry appears only while colossusQuest is 1 and legendQuest is 0; at 5
            // kills it switches to the hand-in text.
            if (Save.colossusQuest == 1 && Save.legendQuest == 0) {
                int done = ColossiDone;
                list.Add(new QEntry {
                    key = "colossi", main = false, col = SideBlue, title = "As Cinco Corrupções Ancestrais", colList = true,
                    goal = done >= 5 ? "Volte à Guardiã Lunara" : "Elimine as Corrupções  " + done + "/5",
                    status = done >= 5 ? "Pronta para entregar à Guardiã Lunara" : "Em andamento  " + done + "/5",
                    body = "Cinco Corrupções Ancestrais, fontes de energia corrupta do Rei Fraturado, pulsam nas pontas do Reino Corrompido. Elimine cada uma delas (uma de cada) e volte à Guardiã Lunara, no salão do Castelo do Firmamento.",
                    reward = "Recompensa: Conjunto Primordial (nível 50)",
                    foot = "os inimigos mais fortes que existem: vá em grupo"
                });
            }
            return list;
        }
    }
}
