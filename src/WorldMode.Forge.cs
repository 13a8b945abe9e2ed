using System;
using UnityEngine;

namespace SelvaNex
{
    // A bigorna e a mesa rúnica como ESTAÇÕES no mundo: o personagem para na mesa, vira pra ela,
    // a câmera guarda o estado atual e o painel abre. Ao sair, a tela some, a câmera VOLTA pro
    // modo normal (distância, altura, inclinação, giro) e o personagem LARGA A POSE.
    public partial class WorldMode
    {
        // NOME DE EXIBIÇÃO do personagem que forja/runa; "você" quando não há nome.
        string MakerName { get {
            // A null save is handled the same way as an empty name.
            return Save == null || string.IsNullOrEmpty(Save.charName) ? "você" : Save.charName;
        } }

        // ------------------------------------------------ ENTRADA: parou na mesa e usou
        // Entrada de uma estação: o personagem vai pro stand, vira pra mesa e o painel abre.
        // kind 0 = bigorna, 1 = runecraft.
        //   pos    = onde fica a mesa
        //   stand  = onde o jogador fica de frente pra ela
        void StartStation(int kind, Vector3 pos, Vector3 stand)
        {
            // Ignored while another station, intro, panel or dialog is active, or while the player
            // is busy or dead, so two stations never overlap.
            if (player == null || stationAnim || craftStation >= 0 || BigPanel || dialog != null || player.Busy || !player.IsAlive) return;
            // MESA OCUPADA por outro jogador: recusa com aviso.
            if (StationBusy(stand))
            {
                Fx.Text(kind == 0 ? "Esta bigorna está em uso — use outra" : "Esta mesa rúnica está em uso — use outra",
                    player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.6f), 0.8f, 1.6f);
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
                return;
            }
            if (player.mounted) Dismount();
            StopEmote(); // a estação substitui o emote
            // Levels are clamped to 1..50 and the best-score arrays grown before any panel reads
            // them.
            Save.smithLevel = Mathf.Clamp(Save.smithLevel, 1, 50);
            Save.runeLevel = Mathf.Clamp(Save.runeLevel, 1, 50);
            if (Save.smithBest == null || Save.smithBest.Length < ExploreCell) Save.smithBest = new int[ExploreCell];
            if (Save.runeBest == null || Save.runeBest.Length < ExploreCell) Save.runeBest = new int[ExploreCell];
            // posiciona no stand e vira de frente pra mesa
            Vector3 cur0 = player.transform.position;
            // Only x and z come from the stand; the current height is kept.
            player.Teleport(new Vector3(stand.x, cur0.y, stand.z));
            Vector3 toT = Combat.Flat(pos - stand);
            // Facing is left unchanged when the table and stand are about 0.03 m apart or closer,
            // to avoid normalizing a near-zero vector.
            if (toT.sqrMagnitude > 0.001f) player.facing = toT.normalized;
            craftStation = kind;
            stationPos = pos;
            // guarda a câmera atual pra restaurar na saída
            CameraRig cr = CameraRig.I;
            if (cr != null)
            {
                // Saved before craftCam lets the station camera take over; CloseStation restores
                // these values.
                camDist0 = cr.followDist;
                camPitch0 = cr.followPitch;
                camHeight0 = cr.followHeight;
                camYaw0 = cr.followYaw;
            }
            craftCam = true;
            if (kind == 0)
            {
                smithWeapon = Mathf.Clamp(Save.weapon, 0, PCrystal);
                smithResult = null;
                StartCoroutine(AnvilIntro());
            }
            else
            {
                runeResult = null;
                glyphOn = false;
                HoldHammer(true);
                StartCoroutine(RuneIntro());
            }
        }

        // A mesa está ocupada quando outro jogador vivo está a menos de 0,85 m do stand.
        bool StationBusy(Vector3 stand)
        {
            foreach (Fighter f in fighters)
                if (f != null && f != player && f.remotePlayer && f.IsAlive && Combat.Flat(f.transform.position - stand).magnitude < 0.85f) return true;
            return false;
        }

        // ------------------------------------------------ SAÍDA: fecha a tela e a câmera volta
        void CloseStation()
        {
            // Returns early only when neither the station nor the station camera is active, so a
            // half-open state is still cleaned up.
            if (craftStation < 0 && !craftCam) return;
            showSmith = showRunecraft = false;
            glyphOn = false;
            craftReveal = null;
            // a aba de edição de arma fecha junto com o painel
            if (smithTab == 5) { WeaponEditor.ClearPending(); smithTab = 0; }
            craftStation = -1;
            craftCam = false;
            stationAnim = false;
            HoldHammer(false, true);
            // o personagem larga a pose de trabalho
            if (player != null) player.ClearPose();
            // volta pro modo de câmera normal, com os valores guardados na entrada
            CameraRig rig = CameraRig.I;
            if (rig != null)
            {
                rig.followSide = 0f;
                // A stored distance of 0 or less, such as the -1 written below, means nothing was
                // saved, so the camera is left as it is.
                if (camDist0 > 0f) { rig.followDist = camDist0; rig.followPitch = camPitch0; rig.followHeight = camHeight0; rig.followYaw = camYaw0; }
            }
            camDist0 = -1f;
            WorldSave.Save();
        }

        // ------------------------------------------------ aplica o pose e olha pra mesa
        void UpdateStation()
        {
            if (craftStation < 0) return;
            // morreu ou se afastou da mesa → sai da estação sozinho
            if (player == null || !player.IsAlive || Combat.Flat(player.transform.position - stationPos).magnitude > 3.2f)
            { CloseStation(); return; }
            // SEMPRE OLHA PRA MESA
            Vector3 toT = Combat.Flat(stationPos - player.transform.position);
            if (toT.sqrMagnitude > 0.001f) player.facing = toT.normalized;
            // While the intro animation runs, only the facing is updated.
            if (stationAnim) return;
            idleTapT -= Time.deltaTime;
            // martelada ocasional na bigorna, sem emendar na anterior
            if (craftStation == 0 && showSmith && idleTapT <= 0f && !idleTapping && Time.unscaledTime - anvilTapAt > 1.6f)
            {
                idleTapT = UnityEngine.Random.Range(2f, 3.2f);
                StartCoroutine(IdleTap());
            }
            if (craftStation == 1 && showRunecraft)
            {
                // pose de conjuração, com motes roxos subindo da mesa
                player.Pose(new Vector3(-80f, AltarTopR, 0f), new Vector3(-80f, -18f, 0f), new Vector3(TunnelCeil, 0f, 0f), 8f);
                if (idleTapT <= 0f)
                {
                    // The rune table shares idleTapT with the anvil and uses it here as a mote
                    // timer, about 7 motes per second.
                    idleTapT = 0.14f;
                    Color mc = VoxelFactory.Hex("b46bff");
                    Fx.Mote(stationPos + Vector3.up * 1.35f + new Vector3(UnityEngine.Random.Range(-0.35f, 0.35f), 0f, UnityEngine.Random.Range(-0.35f, 0.35f)),
                        Vector3.up * UnityEngine.Random.Range(0.4f, 1f), Color.white, mc, 0.05f, 0.8f);
                }
            }
        }
    }
}
