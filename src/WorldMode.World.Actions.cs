using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    // Ações do laço do mundo: voo (asas, Espada Voadora, montaria voadora), passos, a entrada
    // nas masmorras abertas, o corte de árvore, as luzes élficas e a ficha do personagem.
    public partial class WorldMode : MonoBehaviour
    {
        float footT;
        Vector3 footLast;

        // Voo do quadro: a montaria voadora tem o próprio controle; asas e Espada Voadora sobem
        // com Espaço e descem com Shift, pousam ao tocar o chão descendo. As recargas do voo
        // (impulso, evasão, rasante) descem aqui.
        void UpdateFlight(float dt)
        {
            boostCd = Mathf.Max(0f, boostCd - dt);
            evadeCd = Mathf.Max(0f, evadeCd - dt);
            diveCd = Mathf.Max(0f, diveCd - dt);
            if (player == null || !player.IsAlive) return;
            bool canInput = !InputLocked && !chatOpen && !TalkTyping && dialog == null;
            if (OnFlyingMount) { UpdateMountFlight(dt, canInput); return; }
            if (!wingsOn && mySword == null)
            {
                // asas recolhidas: Espaço no ar abre de novo
                if (wingsReady && canInput && !player.Grounded && InputUtil.KeyDown(AVKey.Space)) ToggleWings();
                return;
            }
            Vector3 pos = player.transform.position;
            if (inDungeon || player.swimming || onBoat || Riding || TowerNoFly(pos))
            {
                if (wingsOn) DismissWings(true); else DismissSword(true);
                return;
            }
            Hud.FlyMode = true; player.flying = true;
            float v = 0f;
            if (canInput && InputUtil.KeyHeld(AVKey.Space)) v += 1f;
            if (canInput && InputUtil.KeyHeld(AVKey.Shift) && !MinusDown()) v -= 1f;
            float ground = inSky ? 170f : gen != null ? gen.Ground(pos.x, pos.z) : pos.y - 2f;
            if (!inSky) ground = Mathf.Max(ground, RuneTrigger);
            if (Physics.Raycast(pos + Vector3.up * .3f, Vector3.down, out var gpRay, 3f))
                ground = Mathf.Max(ground, gpRay.point.y);
            float alt = pos.y - ground;
            if (v < 0f && (alt < .35f || player.Grounded))
            {
                // pousou: as asas se recolhem (Espaço voa de novo); a espada volta à bainha
                if (wingsOn)
                {
                    wingsOn = false; wingsReady = true;
                    Hud.FlyMode = false;
                    player.flying = false; player.flyInput = 0f; player.flyTilt = Quaternion.identity;
                    flyPitch = flyBank = 0f;
                    using (NetSync.Local()) Fx.Ring(pos, .6f, new Color(1f, 1f, 1f, .6f), 30, 8f, .16f, .2f, .4f);
                }
                else DismissSword(true);
                return;
            }
            float flyTop = inSky ? 280f : FlyTerrainTop(pos, ground) + HeroRaidDrop;
            if (pos.y > flyTop && v > 0f) v = 0f;
            player.flyInput = Mathf.Clamp(v * 1.2f, -1.3f, 1.3f);
            bool boost = mySword != null && canInput && InputUtil.KeyHeld(AVKey.Q);
            if (mySword != null) mySword.boost = boost;
            player.flySpeed = mySword != null ? (boost ? 30f : 19f) : 15f;
            Hud.FlyCd[0] = boostCd; Hud.FlyCd[1] = evadeCd;
            float yawRate = lastFacing.sqrMagnitude > .01f ? Vector3.SignedAngle(lastFacing, player.facing, Vector3.up) / Mathf.Max(dt, .0001f) : 0f;
            lastFacing = player.facing;
            flyBank = Mathf.Lerp(flyBank, Mathf.Clamp(-yawRate * .1f, -25f, 25f), 1f - Mathf.Exp(-dt * 5f));
            flyPitch = Mathf.Lerp(flyPitch, (boost ? 10f : 4f) * Mathf.Clamp01(Combat.Flat(player.cmd.move).magnitude) - v * 8f, 1f - Mathf.Exp(-dt * 4f));
            player.flyTilt = Quaternion.Euler(flyPitch, 0f, flyBank);
            if (boost && Random.value < dt * 30f)
                using (NetSync.Local()) Fx.Mote(pos + Vector3.up * 1.2f + Random.insideUnitSphere * 1.5f, -player.facing * 18f,
                    SwordRig.Edge(Save.swordColor), new Color(1, 1, 1, 0), .06f, .4f);
        }

        // Passos: poeira do chão sob o herói andando (mais rápido = mais vezes).
        void UpdateFootsteps(Vector3 p)
        {
            float dt = Time.deltaTime;
            if (player == null || dt <= 0f) { footLast = p; return; }
            Vector3 d = p - footLast; d.y = 0f;
            footLast = p;
            float spd = d.magnitude / dt;
            if (spd > 40f) return;                                    // teleporte
            bool ground = player.Grounded && !player.flying && !player.swimming && !player.diving && !player.sitting;
            if (!ground || spd < 3f || gen == null) { footT = 0f; return; }
            footT -= dt;
            if (footT > 0f) return;
            footT = Mathf.Lerp(0.42f, 0.2f, Mathf.Clamp01((spd - 3f) / 9f));
            StepFx(p, spd, player.mounted);
        }

        // Entra numa masmorra aberta: uma instância só, de todos os jogadores, por entrada.
        void EnterOpenDungeon(int idx)
        {
            if (inDungeon || player == null || gen == null || idx < 0 || idx >= gen.openEntrances.Count) return;
            StopEmote(); StandUp(false);
            instDiff = 0;
            inOpen = true; openIdx = idx;
            dungeonIndex = idx; dungeonZone = gen.openZones[idx];
            dungeonOwner = 0;
            // longe da grade das masmorras privadas; o x separa uma entrada da outra
            dOrigin = new Vector3(9000f + idx * 1400f, 0f, 0f);
            ClearMobPuppets();
            dungeonExitReturn = WorldGen.OpenDoor(gen.openEntrances[idx], dungeonZone) + new Vector3(0f, NarrOut, -4.5f);
            DespawnAllMonsters();
            inDungeon = true;
            GoToDepth(0);
            Fx.Banner(WorldGen.OpenName(dungeonZone).ToUpperInvariant(), "masmorra aberta  •  todos juntos  •  " + Zones.LevelText(dungeonZone),
                      WorldGen.OpenColor(dungeonZone), 3f);
        }

        // Corte de árvore (o ponto de interação chama com o índice da árvore).
        IEnumerator Chop(int i) => ChopTree(i);

        // Desmonta as luzes da cidade élfica (frutos, halos, manchas e as luzes de verdade).
        void ClearElfGlow()
        {
            foreach (ElfFruit f in egFruits) if (f != null && f.pivot != null) Destroy(f.pivot.gameObject);
            egFruits.Clear();
            foreach (GameObject g in egCellGo) if (g != null) Destroy(g);
            foreach (Mesh m in egCellMesh) if (m != null) Destroy(m);
            egCellGo.Clear(); egCellMesh.Clear(); egCellBase.Clear(); egCellCenter.Clear();
            egNearFruit.Clear(); egNearSentry.Clear();
            for (int l = 0; l < egLights.Length; l++)
            {
                if (egLights[l] != null) Destroy(egLights[l].gameObject);
                egLights[l] = null; egLightSrc[l] = -1; egLightCur[l] = 0f;
            }
            egSrc = null; egSrcInt = null;
            egK = -1f;
        }

        // ---- ficha do personagem ----
        void OpenCharTab(int tab)
        {
            showChar = true;
            charTab = Mathf.Clamp(tab, 0, 1);
            charSel = 0;
            showInv = showTree = showMap = showQuests = showSocial = showCompanions = false;
            Sfx.Play(Snd.Click, 0.5f, 1.15f);
        }

        void ToggleCharPanel()
        {
            if (showChar) { showChar = false; Sfx.Play(Snd.Click, 0.5f, 0.9f); return; }
            OpenCharTab(charTab);
        }

        // Vestir uma peça de armadura pedida na mochila (clique direito ou arrasto até o espaço).
        void RequestArmorEquip(Item it)
        {
            if (it == null || it.type == ItemType.Weapon || it.type == ItemType.Rune || it.type == ItemType.None) return;
            if (Save.FindItem(it.uid) == null) return;
            if (InCombat) { CombatLockMsg(); return; }
            if (it.level > Save.level + 5) { Toast(it.name, "requer nível " + (it.level - 5), new Color(1f, 0.6f, 0.5f)); return; }
            EquipItem(it);
            equipSlotSel = (int)it.type - 1;
            invSel = it.uid;
        }
    }
}
