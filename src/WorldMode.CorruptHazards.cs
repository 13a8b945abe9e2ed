/*
 * Runs the corruption challenge's hazards and boss-fight presentation on each peer. Affix events
 * arrive as binary messages from the dungeon owner, and ReadCorruptAffixEvent decodes them.
 * ApplyCorruptAffixEvent then shows telegraphs and effects and queues timed CHazard entries in
 * corruptHazards. UpdateCorruptHazards advances those entries each frame and damages only the
 * local player, through CorruptHazardHit. It removes an entry once its life runs out or it has
 * struck. The file also drives the crystal-shield visual and tethers, draws the challenge HUD, and
 * provides the room lookup, respawn point and instability roll that use the corruption room list.
 */
using Unity.Netcode;
using Unity.Collections;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Telegraph = SelvaNex.Telegraph;

namespace SelvaNex {
public partial class WorldMode : MonoBehaviour {
    /// <summary>
    /// Decodes one affix event in this layout: a kind byte, a position, four floats a–d, a count
    /// byte (0–255), then that many x/z pairs. Each pair's Y is pinned to CorruptY.
    /// </summary>
    void ReadCorruptAffixEvent(uint from, System.IO.BinaryReader r) {
      byte kind = r.ReadByte();
      var p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
      float a = r.ReadSingle(), b = r.ReadSingle(), c = r.ReadSingle(), d = r.ReadSingle();
      int n = r.ReadByte();
      List<Vector3> pts = new List<Vector3>(n);
      for (int i = 0; i < n; i++)
        pts.Add(new Vector3(r.ReadSingle(), CorruptY, r.ReadSingle()));
      // The whole payload is read before this filter, so a dropped event still leaves the reader
      // past its bytes. Only events sent by the current dungeon owner are applied, and the owner
      // itself skips them.
      if (!inCorruption || from != dungeonOwner || DungeonOwnerIsMe) return;
      ApplyCorruptAffixEvent(kind, p, a, b, c, d, pts);
    }

    /// <summary>Aplica visuais/avisos de um afixo de corrupção (calculado pelo host).</summary>
    void ApplyCorruptAffixEvent(byte kind, Vector3 p, float a, float b, float c, float d, List<Vector3> pts) {
      if (!inCorruption || dungeonRoot == null) return;
      CorruptVfx.Root = dungeonRoot;
      Fighter boss = CorruptBossRef;
      // Anchor for floating labels, placed above the boss's head: controller height times Y scale
      // plus one. A boss with height 2 and scale 1.5 gets a label 4 units up. Without a controller
      // the offset is 6, and without a boss the anchor is 6 above p.
      Vector3 tip = boss != null ? boss.transform.position + Vector3.up * (boss.cc != null ? boss.cc.height * boss.transform.localScale.y + 1f : 6f) : p + Vector3.up * 6f;
      switch (kind) {
        case 1:   // PULSO DO VAZIO — onda expandindo + aviso de pulo (client visual)
          using (Fx.Essential()) {
            Telegraph.Spawn(Telegraph.Shape.Circle, p, Vector3.forward, d + 1.6f, 0f, c, Telegraph.Heavy);
            Fx.Text("PULSO DO VAZIO  •  PULE!", tip, CAffixColors[0], 1.6f, c + 0.4f);
          }
          using (NetSync.Local()) {
            CorruptVfx.Rune(p, d + 1.6f, CAffixColors[0], c, 45f);
            if (boss != null && boss.model != null) CorruptVfx.Charge(boss.model.torso != null ? boss.model.torso : boss.transform, CAffixColors[0], c, CorruptBossHeight(boss) * 0.16f);
          }
          Sfx.Play(Snd.UltCharge, 0.7f, 0.6f);
          // For the pulse, a is damage, b is expansion speed, c is the delay before release and d
          // is the start radius. Life covers the delay plus the time to grow from d to 46. With
          // c=1.2, d=4 and b=14, life is 1.2 + 42/14 = 4.2 s. Max(1, b) keeps a zero or tiny speed
          // from blowing up the division.
          corruptHazards.Add(new CHazard { kind = 1, p = p, delay = c, dmg = a, speed = b, radius = d,
            life = c + (46f - d) / Mathf.Max(1f, b) });
          break;
        case 2:   // chão ardente — brasas douradas (poça de fogo própria)
          // Keeps at most 34 burning floors. When the cap is reached, the oldest one is dropped
          // before the new one is added. Here a is damage, b is radius and c is lifetime.
          if (CountHazards(2) >= 34) RemoveOldestHazard(2);
          corruptHazards.Add(new CHazard { kind = 2, p = p, dmg = a, radius = b, life = c });
          break;
        case 3:   // chuva de meteoritos (candidatos em pts)
          if (pts == null) break;
          using (Fx.Essential()) {
            foreach (var pp in pts) Telegraph.Spawn(Telegraph.Shape.Circle, pp, Vector3.forward, c, 0f, b, Telegraph.Danger);
            Fx.Text("CHUVA DE FRAGMENTOS", tip, CAffixColors[4], 1.4f, b + 0.3f);
          }
          using (NetSync.Local()) {
            foreach (var pp in pts) CorruptVfx.Rune(pp, c, CAffixColors[4], b + 0.05f, 90f);
          }
          Sfx.Play(Snd.Vortex, 0.6f, 1.4f);
          // Each meteor lands 0.03 s after the previous one. With ten points, the last impact
          // comes at b + 0.27. The update loop removes each meteor on impact, and its life is only
          // a few hundredths of a second past its own impact time.
          for (int i = 0; i < pts.Count; i++)
            corruptHazards.Add(new CHazard { kind = 3, p = pts[i], delay = b + i * 0.03f, dmg = a, radius = c,
              life = b + i * 0.03f + 0.05f });
          break;
        case 4:   // portal instável — explode: ilusão, suga e zona de erro
          using (Fx.Essential()) {
            Telegraph.Spawn(Telegraph.Shape.Circle, p, Vector3.forward, c, 0f, b, Telegraph.Heavy);
            Fx.Text("FENDA INSTÁVEL!", p + Vector3.up * 3f, CAffixColors[5], 1.5f, b + 0.3f);
          }
          using (NetSync.Local()) {
            Fx.Warp(p, CorruptPurple, true);
            CorruptVfx.Rune(p, c, CAffixColors[5], b, -80f);
            CorruptVfx.Rift(p + Vector3.up * 0.1f, 7.5f, 2.6f, b * 0.8f, b * 0.2f + 0.15f, 0.35f, CAffixColors[5], true);
          }
          Sfx.Play(Snd.Portal, 0.8f, 0.7f);
          // For the rift, a is damage, b is the fuse and c is the blast radius. The entry is
          // removed when it explodes at t ≥ b.
          corruptHazards.Add(new CHazard { kind = 4, p = p, delay = b, dmg = a, radius = c, life = b + 0.05f });
          break;
        case 5:   // altares do invocador
          if (pts == null) break;
          using (Fx.Essential()) {
            foreach (var pp in pts) Telegraph.Spawn(Telegraph.Shape.Circle, pp, Vector3.forward, 1.8f, 0f, b,
              new Color(1f, 0.42f, 0.6f, 0.7f));
            Fx.Text("INVOCADOR", tip, CAffixColors[1], 1.4f, b + 0.3f);
          }
          using (NetSync.Local()) {
            foreach (var pp in pts) CorruptVfx.Rift(pp + Vector3.up * 0.25f, 3.8f, 1.6f, b * 0.85f, 0.45f, 0.4f,
              Color.Lerp(CAffixColors[1], CorruptPurple, 0.5f));
          }
          Sfx.Play(Snd.Vortex, 0.7f, 0.9f);
          break;
        case 6:   // espalhar — NOVA(S) SALA(S) reconfiguradas (ou responde à zona em área acidental)
          // A d above 0.5 picks the smaller toast for a single reconfigured room. Otherwise the
          // full banner, gong and screen shake play.
          if (d > 0.5f) {
            Toast("Uma sala se reconfigurou", "a corrupção trouxe mais monstros", CorruptPurple);
            Sfx.Play(Snd.Vortex, 0.6f, 1.2f);
          } else {
            Fx.Banner("A CORRUPÇÃO SE ESPALHA!", "novos bandos surgiram nas salas já limpas", CorruptPurple, 2.8f);
            Sfx.Play(Snd.Gong, 0.7f, 0.8f);
            Fx.Shake(0.3f, 0.5f);
          }
          if (pts != null) using (NetSync.Local()) {
            foreach (var pp in pts) {
              Fx.Pillar(pp, CorruptPurple, 16f, 2.6f, 1.4f);
              Fx.Ring(pp, 0.6f, CorruptPurple, 40, 10f, 0.2f, 0.3f, 0.7f);
            }
          }
          break;
        case 7:   // escudo de cristal (Necrosante spawna separado por eventos)
          Fx.Banner("ESCUDO DE CRISTAL", "quebre os cristais em volta da arena", new Color(0.55f, 0.85f, 1f), 2.6f);
          Sfx.Play(Snd.Rune, 0.8f, 0.8f);
          break;
        case 9:   // INTRODUÇÃO DO BOSS: carta + trava
          // The intro count comes from a as a float rounded to the nearest int.
          CorruptBossIntroApply(p, Mathf.RoundToInt(a));
          break;
        case 10:  // ATAQUE DO BOSS — avisos da mecânica (dados em pts)
        case 11:
        case 8:   // BOSS BAIXO: fase 2 chamando a câmera
          CorruptBossAttackApply(kind, p, a, b, c);
          break;
        case 12: case 13: case 14: case 15:   // MECÂNICAS ÉPICAS (posição = origem)
          CorruptMechEvent(kind, p, a, b, c, d);
          break;
      }
    }

    /// <summary>
    /// Linear scan of the list, so the cost grows with the number of live hazards.
    /// </summary>
    int CountHazards(byte kind) {
      int n = 0;
      foreach (var h in corruptHazards) if (h.kind == kind) n++;
      return n;
    }

    /// <summary>Remove o hazard mais antigo do tipo (cap visual — gameplay intacta).</summary>
    void RemoveOldestHazard(byte kind) {
      // New hazards are only ever appended, so the first match in list order is the oldest. Its
      // object and fire effect are released before the entry is removed.
      for (int i = 0; i < corruptHazards.Count; i++) {
        if (corruptHazards[i].kind == kind) {
          if (corruptHazards[i].vis != null) Destroy(corruptHazards[i].vis);
          CorruptVfx.FireRemove(corruptHazards[i].fx);
          corruptHazards.RemoveAt(i);
          break;
        }
      }
    }

    /// <summary>Fim do desafio: remove todos os hazards.</summary>
    void ClearCorruptHazards() {
      // Fire effects are released with one FireClear call after the list is emptied. Only vis
      // objects are destroyed one by one.
      foreach (var h in corruptHazards) if (h.vis != null) Destroy(h.vis);
      corruptHazards.Clear();
      CorruptVfx.FireClear();
    }

    /// <summary>Dano de hazard — só no dono (local ou host). Clients via snapshot.</summary>
    void CorruptHazardHit(float dmg, Vector3 from, float kb, float stun) {
      // Skips when the local player is missing, dead, or the damage is not positive.
      if (player == null || !player.IsAlive || dead || dmg <= 0f) return;
      var away = Combat.Flat(player.transform.position - from);
      // Knockback points horizontally away from the source. Within 0.1 units of it (squared length
      // 0.01), the direction falls back to the reverse of the player's facing.
      away = away.sqrMagnitude > 0.01f ? away.normalized : -player.facing;
      player.TakeHit(new HitInfo { damage = dmg, stun = stun, fxColor = CorruptPurple, knockback = away * kb, heavy = true });
    }

    /// <summary>Hazards da corrupção (cada cliente roda os seus — dano local; HP já replica).</summary>
    void UpdateCorruptHazards(float dt) {
      // The burning-floor cooldown ticks even when no hazards exist. It is one timer shared by all
      // floors, so the player takes at most one fire hit per 0.5 s however many pools overlap.
      corruptFireTick -= dt;
      if (corruptHazards.Count == 0) return;
      Vector3 py = player != null ? player.transform.position : Vector3.zero;
      bool alive = player != null && player.IsAlive && !dead;
      // Walks backwards so RemoveAt on the current entry does not skip the next one.
      for (int i = corruptHazards.Count - 1; i >= 0; i--) {
        var h = corruptHazards[i];
        h.t += dt;
        bool done = h.t >= h.life;
        switch (h.kind) {
          case 1: // Pulso do Vazio — desenhado com o tijolo do jogo, rachando o chão
            if (h.t >= h.delay) {
              // Ring radius after release. With radius 4 and speed 14, the ring is at 18 one
              // second after the delay.
              float dist = h.radius + (h.t - h.delay) * h.speed;
              // The visual object and impact effects are created once, on the first frame after
              // the delay.
              if (!h.started) {
                h.started = true;
                h.vis = new GameObject("PulsoDoVazio");
                h.vis.transform.SetParent(dungeonRoot, false);
                h.pulse = h.vis.AddComponent<VoidPulseFx>();
                h.pulse.Init(CAffixColors[0]);
                Sfx.Play(Snd.UltBoom, 0.7f, 0.65f);
                CorruptVfx.ShakeAt(h.p, 0.5f, 0.3f, 45f);
                using (NetSync.Local()) {
                  Fx.Shockwave(h.p, h.radius + 1f, CAffixColors[0], 1.2f);
                  CorruptVfx.Crack(h.p, h.radius + 2f, CAffixColors[0], 3f);
                }
              }
              if (h.pulse != null) h.pulse.Set(h.p + Vector3.up * 0.25f, dist, dt);
              if (alive && !h.hit) {
                float off = Combat.Flat(py - h.p).magnitude;
                // Hits when the player's distance from the centre is within 0.85 + 0.6·bodyRadius
                // of the ring and the player is grounded, so jumping over it avoids damage. With
                // the ring at 18 and bodyRadius 0.5, a player at 18.5 is hit (0.5 < 1.15). The hit
                // flag limits each pulse to one hit.
                if (Mathf.Abs(off - dist) < 0.85f + player.bodyRadius * 0.6f && player.Grounded) {
                  h.hit = true;
                  CorruptHazardHit(h.dmg, h.p, 9f, 0.25f);
                  Fx.HitStop(0.06f, 0.06f);
                }
              }
            }
            break;
          case 2: // Chão Ardente — brasas no chão + hitbox
            // The fire effect is registered on the first tick and kept in h.fx so removal can
            // release it.
            if (!h.started) { h.started = true; h.fx = CorruptVfx.FireAdd(h.p, h.radius, h.life); }
            // respira o chão (0.55–1.0) — revela o tijolo por baixo, sem apagar o vermelho
            h.baseFlash = Mathf.Lerp(0.55f, 1f,
              Mathf.Clamp01(h.t / 0.3f) * Mathf.Clamp01((h.life - h.t) / 1f));
            // Each frame spawns a mote with probability dt·4·baseFlash, which is about four per
            // second at full brightness.
            if (UnityEngine.Random.value < dt * 4f * h.baseFlash) { // partículas — console local
              Vector2 d = UnityEngine.Random.insideUnitCircle * h.radius * 0.8f;
              using (NetSync.Local()) Fx.Mote(h.p + new Vector3(d.x, 0.2f, d.y), Vector3.up * UnityEngine.Random.Range(1.5f, 3f),
                new Color(1f, 0.75f, 0.4f), new Color(0.6f, 0.15f, 1f), 0.12f, 0.7f, 0f);
            }
            // Damage is only dealt between 0.3 s after start and 0.6 s before expiry, and only to
            // a grounded player inside radius + half the body radius.
            if (alive && corruptFireTick <= 0f && h.t > 0.3f && h.t < h.life - 0.6f) {
              if (Combat.Flat(py - h.p).magnitude < h.radius + player.bodyRadius * 0.5f && player.Grounded) {
                corruptFireTick = 0.5f;
                {
                  if (player != null) player.TakeHit(new HitInfo { damage = h.dmg, fxColor = CorruptFire });
                }
              }
            }
            break;
          case 3: { // Meteorito do Fragmento — cadente rasgando a névoa, tudo na queda
            // The falling crystal appears this many seconds before impact.
            const float wind = 0.3f;
            if (!h.started && h.t >= h.delay - wind) {
              h.started = true;
              h.vis = new GameObject("FragmentoCaindo");
              h.vis.transform.SetParent(dungeonRoot, false);
              // Starts 18 units above the target and a small 0.15 scale, flipped upside down with
              // a random spin.
              h.vis.transform.position = h.p + Vector3.up * 18f;
              h.vis.transform.localScale = Vector3.one * 0.15f;
              h.vis.transform.rotation = Quaternion.Euler(180f, UnityEngine.Random.value * 360f, 0f);
              // estilo Elden: cristal roxo + trail de cometa
              var mf = h.vis.AddComponent<MeshFilter>(); mf.sharedMesh = CorruptCrystalMesh();
              var mr = h.vis.AddComponent<MeshRenderer>(); mr.sharedMaterial = CorruptCrystalMat();
              mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
              mr.receiveShadows = false;
              var tr = h.vis.AddComponent<TrailRenderer>();
              tr.time = 0.22f; tr.widthMultiplier = 0.9f;
              tr.widthCurve = AnimationCurve.Linear(0, 1, 1, 0);
              tr.minVertexDistance = 0.3f;
              tr.numCapVertices = 0;
              tr.sharedMaterial = CorruptVfx.LineMat;
              tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
              tr.receiveShadows = false;
              var grad = new Gradient();
              grad.SetKeys(new[] { new GradientColorKey(CorruptVfx.Hot, 0f), new GradientColorKey(CAffixColors[4], 1f) },
                new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
              tr.colorGradient = grad;
            }
            // queda (hostV rápido, cliente R passa os últimos ~0,3s de t)
            if (h.vis != null) {
              // f goes from 0 to 1 over the wind window. Squaring it makes the fall accelerate. At
              // f=0.5 the height is Lerp(18, 0.6, 0.25) = 13.65, and at impact it is 0.6.
              float f = Mathf.Clamp01((h.t - (h.delay - wind)) / wind);
              h.vis.transform.position = h.p + Vector3.up * Mathf.Lerp(18f, 0.6f, f * f);
            }
            if (!h.hit && h.t >= h.delay) {
              // Setting done removes the meteor this same frame, whatever its remaining life.
              h.hit = true; done = true;
              using (NetSync.Local()) {
                Fx.Burst(h.p + Vector3.up * 0.5f, CorruptPurple, 14, 7f, 0.12f, 0.5f, 14f, 0.8f, CHex("f0d0ff"));
                Fx.Ring(h.p, 0.3f, CorruptPurple, 20, 7f, 0.15f, 0.22f, 0.35f);
                CorruptVfx.Crack(h.p, h.radius * 1.2f, CAffixColors[4], 2.5f);
                CorruptVfx.Debris(h.p + Vector3.up * 0.4f, 3, 7f, 0.22f, CorruptY);
              }
              CorruptVfx.ShakeAt(h.p, 1f, 0.15f, 10f);
              // Plays the shatter sound only for hazards whose list index is divisible by three,
              // so a shower plays about a third as many.
              if (i % 3 == 0) Sfx.Play(Snd.Shatter, 0.55f, 1.2f + UnityEngine.Random.value * 0.3f);
              // The meteor and rift blasts use a wider margin (0.7·bodyRadius) than fire and do
              // not require the player to be grounded.
              if (alive && Combat.Flat(py - h.p).magnitude < h.radius + player.bodyRadius * 0.7f) {
                CorruptHazardHit(h.dmg, h.p, 5f, 0.2f);
                Fx.HitStop(0.05f, 0.08f);
              }
            }
            break;
          }
          case 4: // Estilhaço de Realidade — explosão de ILUSÃO + zona de erro
            if (!h.hit && h.t >= h.delay) {
              h.hit = true; done = true;
              var boss = CorruptBossRef;
              // The illusion effect on the boss only plays while the boss is alive and has a
              // model.
              if (boss != null && boss.IsAlive && boss.model != null) {
                float sh = CorruptBossHeight(boss);
                var bp = boss.transform.position;
                using (NetSync.Local()) {
                CorruptVfx.Ghost(boss.model, CAffixColors[5]);
                CorruptVfx.Implode(bp + Vector3.up * sh * 0.5f, sh * 0.7f, CAffixColors[5], CorruptY);
                }
              }
              using (NetSync.Local()) {
                for (int k = 0; k < 3; k++)
                  Fx.Ring(h.p, 0.4f + k * 0.5f, k == 1 ? Color.white : CorruptPurple, 48, 12f + k * 3f, 0.2f + k * 0.2f, 0.3f, 0.6f);
                Fx.Burst(h.p + Vector3.up, CorruptPurple, 24, 10f, 0.16f, 0.7f, 18f, 1f);
                Fx.Shockwave(h.p, h.radius, CAffixColors[5], 1.5f);
                CorruptVfx.Crack(h.p, h.radius * 1.1f, CAffixColors[5], 3.5f);
                CorruptVfx.Debris(h.p + Vector3.up * 0.6f, 8, 10f, 0.3f, CorruptY, 1f);
              }
              CorruptVfx.ShakeAt(h.p, 0.8f, 0.35f, 25f);
              Sfx.Play(Snd.HeavyHit, 1f, 0.6f);
              if (alive && Combat.Flat(py - h.p).magnitude < h.radius + player.bodyRadius * 0.7f) {
                CorruptHazardHit(h.dmg, h.p, 22f, 0.45f);
                Fx.HitStop(0.09f, 0.05f);
              }
            }
            break;
        }
        // Kinds 12–14 are ticked by CorruptMechTick, which finishes the entry by returning true.
        // This runs after the switch, since those kinds have no case there.
        if (h.kind >= 12 && h.kind <= 14) { if (CorruptMechTick(h, py, alive)) done = true; }
        // Every removal path destroys the visual and releases any fire effect, so finished hazards
        // leave nothing behind.
        if (done) {
          if (h.vis != null) Destroy(h.vis);
          CorruptVfx.FireRemove(h.fx);
          corruptHazards.RemoveAt(i);
        }
      }
    }

    /// <summary>Escudo de cristal: quantidade e posição replicam do host (snapshot); cada cliente atualiza o visual e o feixe.</summary>
    void UpdateCorruptShieldFx(float dt) {
      var boss = CorruptBossRef;
      int shieldN = 0;
      // The owner counts live crystals from its own list. Other peers use the replicated count in
      // corruptShieldNet.
      if (DungeonOwnerIsMe) {
        foreach (var cr in corruptCrystals)
          if (cr != null && cr.IsAlive) shieldN++;
      } else {
        shieldN = corruptShieldNet;
      }
      // The shield shows only in phase 2, with the boss alive and at least one crystal standing.
      bool active = boss != null && boss.IsAlive && corruptPhase == 2 && shieldN > 0;
      if (!active) {
        if (corruptShieldFx != null) { Destroy(corruptShieldFx); corruptShieldFx = null; corruptShieldSr = null; }
        // The links are also cleared when the crystal count is zero, even if no rune is present.
        if (corruptShieldRune != null || shieldN == 0) CorruptShieldLinks(null, false);
        return;
      }
      float bh = boss.cc != null ? boss.cc.height * boss.transform.localScale.y : 6f;
      if (corruptShieldFx == null && dungeonRoot != null) {
        corruptShieldFx = new GameObject("EscudoDeCristal");
        corruptShieldFx.transform.SetParent(dungeonRoot, false);
        corruptShieldSr = corruptShieldFx.AddComponent<SpriteRenderer>();
        corruptShieldSr.sprite = EpicGear.Soft();
        corruptShieldSr.sharedMaterial = EpicGear.AddMat;
        corruptShieldSr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      }
      if (corruptShieldFx == null) return;
      corruptShieldFx.transform.position = boss.transform.position + Vector3.up * bh * 0.5f;
      // The sprite scales with boss height but never goes below 6. A boss 4 units tall gets 7.6.
      corruptShieldFx.transform.localScale = Vector3.one * Mathf.Max(6f, bh * 1.9f);
      var cam = Camera.main;
      // Turns the sprite to match the main camera's rotation so it always faces the view.
      if (cam != null) corruptShieldFx.transform.rotation = cam.transform.rotation;
      if (corruptShieldSr != null)
        corruptShieldSr.color = new Color(0.5f, 0.75f, 1f, 0.28f + 0.08f * Mathf.Sin(Time.time * 4f));
      CorruptShieldLinks(boss, true);
      // feixe do boss aos cristais vivos — a cada 1,4s. Host lê transform/lista; cliente usa snapshot.
      corruptTetherT -= dt;
      // Lightning from each live crystal to the boss's mid-height is drawn every 1.4 s rather than
      // every frame.
      if (corruptTetherT <= 0f) {
        corruptTetherT = 1.4f;
        var bp = boss.transform.position + Vector3.up * bh * 0.5f;
        using (NetSync.Local()) {
          if (DungeonOwnerIsMe) {
            foreach (var cr in corruptCrystals)
              if (cr != null && cr.IsAlive)
                Fx.Lightning(cr.transform.position + Vector3.up * 1.7f, bp, new Color(0.55f, 0.8f, 1f), 0.12f, 8, 0.3f);
          } else {
            // Non-owners resolve crystals through their replicated ids in mobPuppets. Ids without
            // a live puppet are skipped.
            foreach (uint nid in corruptCrystalNet)
              if (mobPuppets.TryGetValue(nid, out var pc) && pc.f != null && pc.f.IsAlive)
                Fx.Lightning(pc.f.transform.position + Vector3.up * 1.7f, bp, new Color(0.55f, 0.8f, 1f), 0.12f, 8, 0.3f);
          }
        }
      }
    }

    /// <summary>HUD da corrupção: afixos ativos, escudo e relógio do reinado.</summary>
    void DrawCorruptBossHud(float t) {
      var b = boss;
      // Starts lower (136 instead of 110) when the boss's ult is ready.
      float y = b != null && b.UltReady ? 136f : 110f;
      int nA = corruptAffixes.Count;
      if (nA > 0) {
        float[] wd = new float[nA];
        float total = 0f;
        for (int i = 0; i < nA; i++) {
          // Each chip is the localized name width plus 34, clamped to 120–240. The total adds an
          // 8-unit gap between chips.
          wd[i] = Mathf.Clamp(Gui.TextWidth(Loc.T(CAffixNames[(byte)corruptAffixes[i]]), 14) + 34f, 120f, 240f);
          total += wd[i] + (i > 0 ? 8f : 0f);
        }
        // Centres the row. Chips of 150 and 200 give a total of 358, so the row starts at W/2 −
        // 179.
        float rx = Gui.W / 2f - total / 2f;
        for (int i = 0; i < nA; i++) {
          int idx = (byte)corruptAffixes[i];
          var c = CAffixColors[idx];
          var br = new Rect(rx, y, wd[i], 30f);
          Gui.RoundRect(new Rect(br.x, br.y + 2f, br.width, br.height), new Color(0f, 0f, 0f, 0.35f), 9f);
          Gui.RoundRect(br, new Color(0.06f, 0.03f, 0.1f, 0.9f), 9f);
          Gui.RoundFrame(br, new Color(c.r, c.g, c.b, 0.85f), 1.5f, 9f);
          float gl = 0.6f + 0.4f * Mathf.Sin(t * 3f + i);
          Gui.RoundRect(new Rect(br.x + 9f, br.y + 10f, 10f, 10f), new Color(c.r, c.g, c.b, gl), 5f);
          Gui.TextFit(new Rect(br.x + 24f, br.y, br.width - 30f, br.height), CAffixNames[idx], 14, Color.white,
            TextAnchor.MiddleLeft, 1);
          // The hint appears under a chip while the mouse is over it.
          if (br.Contains(Event.current.mousePosition))
            Gui.Text(new Rect(br.x - 40f, br.yMax + 2f, br.width + 80f, 20f), CAffixHints[idx], 12,
              new Color(c.r, c.g, c.b, 0.95f), TextAnchor.MiddleCenter, 1);
          rx += wd[i] + 8f;
        }
        // Each block pushes the next one down: the chips by 36 and the shield line by 24, with the
        // clock placed last.
        y += 36f;
      }
      int shieldLive = DungeonOwnerIsMe
        ? corruptCrystals.FindAll(f => f != null && f.IsAlive).Count
        : corruptShieldNet;
      if (shieldLive > 0) {
        float fl = 0.7f + 0.3f * Mathf.Sin(t * 5f);
        Gui.Text(new Rect(0f, y, Gui.W, 22f),
          "ESCUDO DE CRISTAL ATIVO  •  quebre os cristais (" + shieldLive + ")",
          15, new Color(0.55f, 0.85f, 1f, fl), TextAnchor.MiddleCenter, 2);
        y += 24f;
      }
      var rc = new Rect(Gui.W / 2f - 50f, y + 2f, 100f, 32f);
      // Under 60 seconds, the clock frame and text pulse toward red.
      bool low = corruptTimeLeft < 60f;
      float pulse = low ? 0.5f + 0.5f * Mathf.Sin(t * 6f) : 0f;
      Gui.RoundRect(rc, new Color(0.06f, 0.02f, 0.1f, 0.92f), 10f);
      Gui.RoundFrame(rc, Color.Lerp(new Color(0.8f, 0.52f, 1f, 0.9f), new Color(1f, 0.3f, 0.35f), low ? 0.5f + 0.5f * pulse : 0f), 2f, 10f);
      Gui.Text(rc, CorruptClock(corruptTimeLeft), 21,
        low ? Color.Lerp(Color.white, new Color(1f, 0.4f, 0.45f), pulse) : Color.white, TextAnchor.MiddleCenter, 2);
    }

    /// <summary>Sala onde o jogador está (indexado por ordem de gen → compatível com o host).</summary>
    int CorruptRoomAt(Vector3 p) {
      for (int i = 0; i < corruptRooms.Count; i++) {
        var rm = corruptRooms[i];
        // Returns the first room whose centre is within 85% of its radius, measured horizontally.
        // Overlapping rooms resolve to the lowest index, and -1 means no room.
        if (Combat.Flat(p - rm.c).magnitude < rm.r * 0.85f) return i;
      }
      return -1;
    }

    /// <summary>Reaparição do jogador durante o desafio (ossuário = onde ele caiu; cada nível continua a partir dali).</summary>
    Vector3 CorruptRespawnPoint() {
      // Room 0 and out-of-range indices both fall back to the run start.
      if (corruptLastRoom <= 0 || corruptLastRoom >= corruptRooms.Count) return corruptRunStart;
      Vector3 rc = corruptRooms[corruptLastRoom].c;
      // Tries 17 spots. The first is the centre, then eight at 3 units and eight at 6 units,
      // stepping 0.785 radians (about π/4). The outer ring lands close to the inner ring's
      // directions. The first spot with floor wins, raised 0.2 above the ground.
      for (int k = 0; k < 17; k++) { // varre perto do centro da sala
        Vector3 c = k == 0 ? rc : rc + new Vector3(Mathf.Cos(k * 0.785f), 0f, Mathf.Sin(k * 0.785f)) * (k <= 8 ? 3f : 6f);
        if (CorruptFloorAt(c))
          return new Vector3(c.x, CorruptGroundAt(c.x, c.z) + 0.2f, c.z);
      }
      return corruptRunStart;
    }

    /// <summary>Mesma rola que associa salas instáveis no step (espelho do lado do cliente).</summary>
    static bool CorruptIsUnstable(int seed, int tier) {
      // Deterministic for a seed, so the same seed and tier give the same answer each time this
      // runs. The chance is 0.3 + 0.008·tier, capped at 0.7. Tier 10 gives 0.38, and tier 50
      // reaches the cap.
      return new System.Random(seed ^ 0x5f17).NextDouble() < Mathf.Min(0.7f, 0.3f + 0.008f * tier);
    }

}
}
