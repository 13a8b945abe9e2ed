using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Ataques dos chefes da NECRÓPOLE e do chefe corrompido.
    //
    //     Grilhões da Tumba  - pilares sob cada alvo e em pontos aleatórios da arena.
    //     Lâminas da Necrose - leque de linhas de lâminas a partir do chefe.
    //     Foice do Crepúsculo - varridas em cone amplo, alternando de lado.
    //     Raio da Morte      - raio contínuo varrendo um arco.
    //     Marca da Perdição  - inimigos marcados explodem e amaldiçoam quem ficar perto.
    //     Grito do Pavor     - área enorme: dano leve + `fear`.
    //     Portões da Morte   - anel interno e faixa externa, em ordem aleatória.
    public partial class MonsterWeapon : Weapon
    {
        // Grilhões da Tumba - pilares de sombra caem sob cada alvo após o aviso.
        private IEnumerator NecroChains(int ph)
        {
            owner.actionMove = 0;
            owner.superArmor = true;
            owner.Pose(new Vector3(-120f, 30f, 0), new Vector3(-120f, -30f, 0), new Vector3(-12f, 0, 0), 14f);
            Fx.Text("GRILHÕES DA TUMBA", Pos + Vector3.up * (2.4f * S), d.fx, 1.6f, 1.3f);
            Sfx.Play(Snd.Rune, 0.9f * MobVol, 0.55f);
            // alvos = posição de cada NecroTarget + (2 + fase) pontos aleatórios na arena.
            var pts = new List<Vector3>();
            foreach (var e in NecroTargets(45f))
            {
                pts.Add(e.transform.position);
                if (ph >= 3) // Fase 3: um pilar extra perto de cada alvo.
                {
                    Vector2 g3 = Random.insideUnitCircle * 6f;
                    pts.Add(Combat.ClampToArena(Pos, e.transform.position + new Vector3(g3.x, 0f, g3.y), 0.5f));
                }
            }
            for (int j = 0; j < 2 + ph; j++)
            {
                Vector2 rn = Random.insideUnitCircle * 20f;
                pts.Add(Combat.ClampToArena(Pos, Pos + new Vector3(rn.x, 0f, rn.y), 0.5f));
            }
            float w = ph >= 3 ? 1.2f : 1.5f;
            foreach (var p in pts)
            {
                Telegraph.Circle(p, 2.8f, w, TC(), owner);
                Fx.MobRing(p, 2.6f, d.fx, 20, 0.4f, 0.12f, 0.18f, w);
            }
            WarnUp(w, true);
            yield return W(w);
            foreach (var p in pts)
            {
                for (int i = 0; i < 6; i++)
                {
                    float a = i / 6f * Mathf.PI * 2f;
                    Fx.Lightning(p + new Vector3(Mathf.Cos(a) * 2.6f, 0.1f, Mathf.Sin(a) * 2.6f),
                        p + Vector3.up * 1.4f, Color.Lerp(d.fx, NecroBone, 0.4f), 0.14f, 7, 0.5f);
                }
                Fx.Pillar(p, d.fx, 5f, 1.4f, 0.6f);
                Fx.MobBurst(p, NecroBone, 10, 6f, 0.12f, 0.5f, 10f, 1.2f);
                Combat.Radial(owner, p, 2.8f, H(d.dmg * 0.7f, 2f), 2f);
            }
            Sfx.Play(Snd.HeavyHit, 1f * MobVol, 0.6f);
            Fx.Shake(0.4f, 0.25f);
            owner.superArmor = false;
            yield return W(0.6f);
        }

        // Lâminas da Necrose - rajada de lâminas de sombra varrendo o chão em
        // leque; na fase 3 vem uma segunda rodada, defasada meia fatia.
        private IEnumerator NecroLines(int ph)
        {
            owner.actionMove = 0;
            owner.superArmor = true;
            Fx.Text("LÂMINAS DA NECROSE", Pos + Vector3.up * (2.4f * S), d.fx, 1.6f, 1.3f);
            int n = ph == 1 ? 6 : 8;
            float a0 = Random.value * 360f;
            int rounds = ph >= 3 ? 2 : 1;
            for (int rd = 0; rd < rounds; rd++)
            {
                owner.Pose(new Vector3(-160f, 0, 0), new Vector3(-30f, 0, 0), new Vector3(-20f, rd == 0 ? 30f : -30f, 0), 14f);
                var dirs = new List<Vector3>();
                for (int i = 0; i < n; i++)
                    dirs.Add(Quaternion.Euler(0f, a0 + i * 360f / n + rd * 180f / n, 0f) * Vector3.forward);
                float w = rd == 0 ? 1.5f : 1f;
                foreach (var dv in dirs)
                    Telegraph.Line(Pos, dv, 32f, 4f, w, TC(), owner);
                WarnUp(w, true);
                yield return W(w);
                owner.Pose(new Vector3(40f, 0, 0), new Vector3(40f, 0, 0), new Vector3(30f, 0, 0), 60f);
                foreach (var dv in dirs)
                {
                    Combat.Line(owner, Pos, dv, 32f, 4f, H(d.dmg * 1.1f, 0.5f, 4f), 9f);
                    for (int s = 1; s <= 10; s++)
                    {
                        Vector3 q = Pos + dv * (s * 3.1f);
                        Fx.Pillar(q, s % 2 == 0 ? d.fx : NecroBone, 3.2f + s % 3, 0.7f, 0.45f);
                        if (s % 2 == 0) Fx.MobBurst(q, NecroBone, 5, 5f, 0.12f, 0.5f, 12f, 1.4f);
                    }
                }
                Sfx.Play(Snd.Explosion, 0.8f * MobVol, 0.8f);
                Fx.Shake(0.5f, 0.3f);
                yield return W(0.35f);
            }
            owner.superArmor = false;
            yield return W(0.6f);
        }

        // Marca da Perdição - alguns inimigos ficam MARCADOS: afaste-se do
        // grupo antes da explosão escura.
        private IEnumerator NecroCurse(int ph)
        {
            owner.actionMove = 0;
            owner.Pose(new Vector3(-140f, 40f, 0), new Vector3(-20f, 0, 0), new Vector3(-10f, 0, 0), 14f);
            Fx.Text("MARCA DA PERDIÇÃO", Pos + Vector3.up * (2.4f * S), NecroCurseC, 1.6f, 1.3f);
            Sfx.Play(Snd.UltCharge, 0.7f * MobVol, 0.5f);
            var cand = NecroTargets(50f);
            int nMark = Mathf.Min(cand.Count, Mathf.Min(ph, 3) + (HeroInst ? 1 : 0)); // instância heroica: +1 marcado
            var marked = new List<Fighter>();
            while (marked.Count < nMark && cand.Count > 0)
            {
                int k = Random.Range(0, cand.Count);
                marked.Add(cand[k]);
                cand.RemoveAt(k);
            }
            foreach (var f in marked)
                Fx.Text("MARCADO! AFASTE-SE DO GRUPO", f.transform.position + Vector3.up * 3.4f, NecroCurseC, 1.2f, 2.6f);
            for (float t = 0; t < 3.2f; t += 0.3f)
            {
                foreach (var f in marked)
                {
                    if (f == null || !f.IsAlive) continue;
                    Vector3 fp = f.transform.position;
                    Fx.MobRing(fp, 4.5f, NecroCurseC, 30, 0.2f, 0.1f, 0.16f, 0.35f);
                    Fx.MobBurst(fp + Vector3.up * 2.6f, NecroCurseC, 2, 1f, 0.12f, 0.5f, -2f, 0.6f);
                }
                yield return W(0.3f);
            }
            var spots = new List<Vector3>();
            foreach (var f in marked)
            {
                if (f == null || !f.IsAlive) continue;
                spots.Add(f.transform.position);
                Telegraph.Circle(f.transform.position, 4.5f, 0.8f, Telegraph.Heavy, owner);
            }
            yield return W(0.8f);
            foreach (var p in spots)
            {
                var hi = H(d.dmg * 0.9f, 0.3f, 2f);
                hi.curse = 10f; // a explosão amaldiçoa quem estiver na área
                Combat.Radial(owner, p, 4.5f, hi, 6f);
                Fx.Pillar(p, NecroCurseC, 9f, 2f, 0.7f);
                Fx.MobRing(p, 0.5f, NecroCurseC, 44, 12f, 0.3f, 0.3f, 0.6f);
                Fx.MobBurst(p + Vector3.up, new Color(0.15f, 0.05f, 0.25f), 16, 6f, 0.2f, 0.9f, -1f, 1.2f);
            }
            Sfx.Play(Snd.Explosion, 0.9f * MobVol, 0.6f);
            Fx.Shake(0.5f, 0.3f);
            yield return W(0.5f);
        }

        // Grito do Pavor - área de 19m ao redor do chefe: dano leve + medo.
        // Fase 3: os Grilhões da Tumba vêm logo atrás.
        private IEnumerator NecroFear(int ph)
        {
            owner.actionMove = 0;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175f, 40f, 0), new Vector3(-175f, -40f, 0), new Vector3(-30f, 0, 0), 12f);
            Fx.Text("GRITO DO PAVOR", Pos + Vector3.up * (2.6f * S), NecroCurseC, 1.9f, 1.6f);
            Sfx.Play(Snd.UltCharge, 1f * MobVol, 0.4f);
            float w = ph >= 3 ? 1.7f : 2.1f;
            Telegraph.Circle(Pos, 19f, w, Telegraph.Heavy, owner);
            WarnUp(w, true);
            for (float t = 0; t < w; t += 0.25f)
            {
                Fx.MobRing(Pos, 19f * (t / w), NecroCurseC, 36, 0.3f, 0.2f, 0.25f, 0.3f);
                yield return W(0.25f);
            }
            var hi = H(d.dmg * 0.55f, 0f, 0f);
            hi.fear = 3f;
            Combat.Radial(owner, Pos, 19f, hi, 6f);
            for (int i = 0; i < 4; i++) // ondas de choque
                Fx.MobRing(Pos, 0.5f + i, i % 2 == 0 ? NecroCurseC : Color.white,
                    60, 18f + i * 5f, 0.4f + i * 0.4f, 0.32f, 0.8f);
            Fx.Flash(NecroCurseC, 0.45f);
            Fx.Shake(0.9f, 0.4f);
            Sfx.Play(Snd.UltBoom, 0.9f * MobVol, 0.5f);
            owner.superArmor = false;
            if (ph >= 3)
            {
                yield return W(0.4f);
                yield return NecroChains(ph); // Grilhões logo atrás
            }
            else
                yield return W(0.8f);
        }

        // Portões da Morte - dois tempos em ordem aleatória: anel interno
        // (raio 11 ao redor do chefe) e faixa externa (entre 13 e 34m).
        private IEnumerator NecroGates(int ph)
        {
            owner.actionMove = 0;
            owner.superArmor = true;
            bool inFirst = Random.value < 0.5f;
            owner.Pose(new Vector3(-100f, 60f, 0), new Vector3(-100f, -60f, 0), new Vector3(-15f, 0, 0), 14f);
            Fx.Text(inFirst ? "PORTÕES DA MORTE  •  FUJAM DELE, DEPOIS VOLTEM" : "PORTÕES DA MORTE  •  VENHAM ATÉ ELE, DEPOIS FUJAM",
                Pos + Vector3.up * (2.6f * S), d.fx, 1.5f, 2f);
            for (int round = 0; round < 2; round++)
            {
                bool inner = (round == 0) == inFirst;
                float w = round == 0 ? (ph >= 3 ? 1.6f : 2f) : 1.4f;
                if (inner)
                {
                    // Círculo cheio ao redor do chefe.
                    Telegraph.Circle(Pos, 11f, w, Telegraph.Heavy, owner);
                }
                else
                {
                    // Faixa externa: dois anéis de círculos de aviso (19m e 28m).
                    for (int s = 0; s < 20; s++)
                    {
                        float a = s / 20f * Mathf.PI * 2f;
                        Telegraph.Circle(Pos + new Vector3(Mathf.Cos(a) * 19f, 0f, Mathf.Sin(a) * 19f), 6.5f, w, Telegraph.Heavy, owner);
                        if (s % 2 == 0) Telegraph.Circle(Pos + new Vector3(Mathf.Cos(a + 0.16f) * 28f, 0f, Mathf.Sin(a + 0.16f) * 28f), 7f, w, Telegraph.Heavy, owner);
                    }
                }
                WarnUp(w, true);
                yield return W(w);
                var hi = H(d.dmg * 1.6f, 0.6f, 5f);
                if (inner)
                {
                    Combat.Radial(owner, Pos, 11f, hi, 14f);
                    for (int i = 0; i < 3; i++)
                        Fx.MobRing(Pos, 0.5f + i, i == 1 ? Color.white : d.fx, 50, 14f + i * 4f, 0.3f + i * 0.4f, 0.3f, 0.6f);
                    Fx.Pillar(Pos, d.fx, 14f, 6.6f, 0.6f);
                }
                else
                {
                    foreach (var f in NecroTargets(60f))
                    {
                        float d2 = Combat.Flat(f.transform.position - Pos).magnitude;
                        if (d2 <= 13f || d2 >= 34f) continue;
                        HitOne(f, hi, Combat.Flat(f.transform.position - Pos).normalized * 10f);
                    }
                    for (int i = 0; i < 24; i++)
                    {
                        float a = i / 24f * Mathf.PI * 2f;
                        Fx.Pillar(Pos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(15f, 30f),
                            i % 2 == 0 ? d.fx : NecroBone, 6f, 1.2f, 0.5f);
                    }
                }
                Fx.Shake(0.7f, 0.35f);
                Sfx.Play(Snd.Explosion, 1f * MobVol, inner ? 0.7f : 0.55f);
                yield return W(0.25f);
            }
            owner.superArmor = false;
            yield return W(0.7f);
        }

        // Volley alto com tema de alma.
        private IEnumerator SoulVolley()
        {
            Fx.Text("GRITO DOS MORTOS", Pos + Vector3.up * (2.8f * S), d.fx, 1.2f, 0.9f);
            return Volley(14, 180f, 0.75f);
        }

        // Colheita Sombria: 3 ondas de explosões pela arena, depois consome os
        // minions da raid (cada um cura 2,5% da vida máxima) e fecha com uma
        // explosão grande ao redor do corpo.
        private IEnumerator SoulHarvest()
        {
            owner.actionMove = 0;
            owner.superArmor = true;
            owner.Pose(new Vector3(-175f, 10f, 0), new Vector3(-175f, -10f, 0), new Vector3(-25f, 0, 0), 12f);
            Fx.Text("COLHEITA SOMBRIA", Pos + Vector3.up * (3f * S), d.fx, 1.7f, 1.6f);
            Sfx.Play(Snd.UltCharge, 1f * MobVol, 0.45f, 0f);
            Fx.Flash(d.fx, 0.3f);
            // 3 ondas: cada inimigo a menos de 36m (alvos de novo a cada uma)
            for (int wave = 0; wave < 3; wave++)
            {
                var pts = new List<Vector3>();
                foreach (var f in Combat.Enemies(owner))
                {
                    var diff = f.transform.position - Pos;
                    if (diff.magnitude < 36f) pts.Add(f.transform.position);
                }
                for (int i = 0; i < 3; i++) // cai também ao redor do corpo
                {
                    Vector2 rn = Random.insideUnitCircle * 13f;
                    pts.Add(Combat.ClampToArena(Pos, Pos + new Vector3(rn.x, 0f, rn.y), 0.5f));
                }
                foreach (var p in pts)
                    Telegraph.Circle(p, 2.6f, 0.95f, TC(false), owner);
                yield return W(0.95f);
                foreach (var p in pts)
                {
                    Fx.Pillar(p, d.fx, 7f, 0.9f, 0.5f);
                    Fx.MobBurst(p, d.fx, 12, 7f, 0.14f, 0.5f, 6f, 1f, C(1.6f, 0.1f, 2.4f));
                    Combat.Radial(owner, p, 2.6f, H(d.dmg * 0.95f, 0.3f, 3f), 6f);
                }
                Sfx.Play(Snd.Explosion, 0.7f * MobVol, 1.3f);
                Fx.Shake(0.3f, 0.15f);
            }
            // consome os minions da raid; cada um cura o chefe.
            int trazidas = WorldMode.I != null ? WorldMode.I.RaidConsumeMinions(owner) : 0;
            if (trazidas > 0)
            {
                owner.Heal(owner.maxHp * 0.025f * trazidas);
                Fx.Text("devorou " + trazidas + " almas", Pos + Vector3.up * (2.4f * S), d.fx, 1.1f, 1.3f);
            }
            Telegraph.Circle(Pos, 11f, 1.4f, TC(), owner);
            WarnUp(1.4f, true);
            yield return W(1.4f);
            Combat.Radial(owner, Pos, 11f, H(d.dmg * 2.1f, 0.8f, 8f), 20f);
            for (int i = 0; i < 4; i++)
                Fx.MobRing(Pos, 0.5f + i * 0.5f, i % 2 == 0 ? d.fx : Color.white,
                    56, 16f + i * 4f, 0.2f + i * 0.3f, 0.3f, 0.7f);
            Fx.Flash(d.fx, 0.5f);
            Fx.Shake(1.1f, 0.45f);
            Sfx.Play(Snd.UltBoom, 1f * MobVol, 0.7f, 0f);
            owner.superArmor = false;
            yield return W(1f);
        }

        // ===== Chefe corrompido =====
        // Alcance dos golpes: alcance base do mob, crescendo com a escala.
        private float CorruptReach
        {
            get
            {
                return d.range * Mathf.Max(1f, S * 0.8f);
            }
        }

        // Ataque básico: cuspidor com alvo longe -> Ranged; alvo perto
        // (folga < reach*0.5) fora da etapa final -> varrida; senão -> slam.
        // `step` 2 é a etapa final; o gate usa o inimigo MAIS PRÓXIMO.
        private IEnumerator CorruptBasic(int step)
        {
            var near = Combat.NearestEnemy(owner, 60f);
            float reach = CorruptReach;
            float gV = near != null ? Mathf.Max(0f, Combat.Flat(near.transform.position - Pos).magnitude
                - near.bodyRadius - owner.bodyRadius * 0.6f) : 0f;
            if (d.basic == MAttack.Spit && gV > reach * 0.5f) return Ranged();
            if (gV < reach * 0.5f && step != 2) return CorruptSweep();
            return CorruptSlam();
        }

        // Varrida: trava a mira, aviso em cone de 200 graus, avanço curto e
        // golpe em arco de 100 graus.
        private IEnumerator CorruptSweep()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            bool heavy = d.basic == MAttack.Smash;
            float reach = CorruptReach;
            float wind = Wind(0.5f);
            owner.Pose(new Vector3(-20f, 0f, 95f), new Vector3(-40f, 0f, -25f), new Vector3(-10f, -38f, 0f), 14f);
            Telegraph.Cone(Pos, dir, reach + 0.3f, 200f, wind, TC(false), owner);
            WarnUp(wind);
            WorldMode.I?.CorruptBossAttackFx(owner, 10, Pos, dir, wind / WaitScale, reach);
            yield return W(wind);
            owner.Pose(new Vector3(-100f, 0f, 15f), new Vector3(-30f, 0f, -40f), new Vector3(8f, 42f, 0f), 75f);
            owner.Dash(dir * 6f, 0.08f);
            Sfx.Play(Snd.HeavySwing, 0.9f * MobVol, 0.75f);
            Combat.Arc(owner, Pos, dir, reach, 100f, H(d.dmg, heavy ? 0.4f : 0.22f, heavy ? 4f : 0f, heavy), heavy ? 11f : 8f);
            yield return W(0.12f);
            owner.Pose(new Vector3(-35f, 0f, 30f), new Vector3(5f, 0f, -10f), new Vector3(16f, 25f, 0f), 9f);
            yield return W(0.42f);
        }

        // Slam: aviso em círculo à frente, avanço de 7m e impacto CENTRADO no
        // local do aviso, com superArmor até o impacto.
        private IEnumerator CorruptSlam()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            float reach = CorruptReach;
            Vector3 at = Pos + dir * reach * 0.62f;
            at.y = Pos.y;
            float rad = Mathf.Max(2.2f, reach * 0.48f);
            float wind = Wind(0.72f);
            owner.Pose(new Vector3(-172f, 0f, 18f), new Vector3(-172f, 0f, -18f), new Vector3(-28f, 0f, 0f), 11f);
            Telegraph.Circle(at, rad, wind + 0.06f, TC(), owner);
            WarnUp(wind, true);
            WorldMode.I?.CorruptBossAttackFx(owner, 11, at, dir, (wind + 0.06f) / WaitScale, rad);
            yield return W(wind);
            owner.Pose(new Vector3(-12f, 0f, 8f), new Vector3(-12f, 0f, -8f), new Vector3(46f, 0f, 0f), 85f);
            owner.Dash(dir * 7f, 0.07f);
            yield return W(0.06f);
            Combat.Radial(owner, at, rad, H(d.dmg, 0.45f, 5f, true), 11f);
            Sfx.Play(Snd.HeavyHit, 1f * MobVol, 0.6f);
            Sfx.Play(Snd.Land, 1f * MobVol, 0.8f);
            owner.superArmor = false;
            yield return W(0.14f);
            owner.Pose(new Vector3(-35f, 0f, 12f), new Vector3(-35f, 0f, -12f), new Vector3(30f, 0f, 0f), 6f);
            yield return W(0.62f);
        }

static bool HeroInst=>WorldMode.I!=null&&WorldMode.I.InstHeroic;
Vector3 NecroHome=>owner!=null&&owner.brain is MonsterBrain b?b.home:Pos;
// Foice do Crepúsculo. R=20, ou R=24 na instância heroica.
// Fase 3: terceira varrida. Cone de aviso de 200 graus, golpe em arco de 100 graus;
// cada varrida alterna o lado.
IEnumerator NecroSweep(int ph){owner.actionMove=0f;owner.superArmor=true;var dir=LockAim();float R=HeroInst?24f:20f;int n=ph>=3?3:2;
 Fx.Text("FOICE DO CREPÚSCULO",Pos+Vector3.up*(2.6f*S),d.fx,1.7f,1.4f);
 for(int k=0;k<n;k++){var dk=k%2==0?dir:-dir;owner.facing=dk;
  owner.Pose(new Vector3(-110f,k%2==0?90f:-90f,0),new Vector3(-50f,0,0),new Vector3(-12f,k%2==0?70f:-70f,0),12f);
  float w=Wind(k==0?1.3f:0.95f);Telegraph.Cone(Pos,dk,R,200f,w,TC(),owner);WarnUp(w,true);Sfx.Play(Snd.Wind,0.7f*MobVol,0.5f);yield return W(w);
  owner.Pose(new Vector3(-80f,k%2==0?-90f:90f,0),new Vector3(-40f,0,0),new Vector3(0,k%2==0?-80f:80f,0),60f);
  Fx.SlashArc(Pos,dk,R*0.95f,200f,d.fx,1.6f*S,k%2==1,0.20f);Fx.SlashArc(Pos,dk,R*0.7f,200f,NecroBone,1.1f*S,k%2==1,0.12f,0.1f);
  Combat.Arc(owner,Pos,dk,R,100f,H(d.dmg*1.5f,0.45f,4f),14f);
  for(int j=0;j<7;j++)Fx.MobBurst(Pos+Quaternion.Euler(0,-90+j*30,0)*dk*(R*0.8f),d.fx,6,6f,0.14f,0.5f,10f,1f,NecroBone);
  Sfx.Play(Snd.HeavySwing,1f*MobVol,0.5f+k*0.08f);Fx.Shake(0.55f,0.25f);yield return W(0.30f);}
 owner.superArmor=false;yield return W(0.7f);}
// Raio da Morte. Arco de perigo cobrindo a varredura inteira + linha-aviso no ponto de
// partida; depois o raio varre o arco de forma contínua.
IEnumerator NecroDeathRay(int ph){owner.actionMove=0f;owner.superArmor=true;var dir=LockAim();float sweep=ph>=3?150f:110f;if(HeroInst)sweep+=30f;
 float sgn=Random.value<0.5f?1f:-1f;
 Vector3 start=Quaternion.Euler(0,-sweep*0.5f*sgn,0)*dir;
 owner.Pose(new Vector3(-170f,0,0),new Vector3(-30f,0,0),new Vector3(-20f,0,0),12f);
 Fx.Text("RAIO DA MORTE",Pos+Vector3.up*(2.6f*S),NecroCurseC,1.8f,1.5f);
 Vector3 from=Pos+Vector3.up*(1.9f*S);
 float w=Wind(1.6f);
 // arco de perigo (dura também a varredura) + linha-aviso no ponto de partida.
 Telegraph.Cone(Pos,dir,46f,sweep+8f,w+2.2f,Telegraph.Danger,owner);
 Telegraph.Line(Pos,start,46f,2.6f,w,TC(),owner);
 WarnUp(w,true);Fx.Shot(2,from,dir,0f,NecroCurseC,2.2f,w);Sfx.Play(Snd.UltCharge,1f*MobVol,0.5f);yield return W(w);
 Sfx.Play(Snd.Zap,1f*MobVol,0.45f);Fx.Flash(NecroCurseC,0.25f);
 // varredura contínua: dano a cada 0.12s; o hitSet zera a cada 0.5s.
 float dur=ph>=3?2.3f:2.6f;
 float t=0f,tick=0f,reset=0f;
 var rayHits=new HashSet<Fighter>();
 int rayKey=77700+(owner.GetHashCode()&255);
 while(t<dur&&owner!=null&&owner.IsAlive){
  float f=t/dur;Vector3 cur=Quaternion.Euler(0,sweep*f*sgn,0)*start;owner.facing=cur;
  from=Pos+Vector3.up*(1.9f*S);
  Fx.Shot(1,from,(Pos+cur*46f-from).normalized,48f,NecroCurseC,2.86f,rayKey);
  tick-=Time.deltaTime;reset-=Time.deltaTime;
  if(reset<=0f){reset=0.5f;rayHits.Clear();}
  if(tick<=0f){tick=0.12f;
   Combat.Line(owner,Pos,cur,46f,2.6f,H(d.dmg*0.55f,0.05f,0f,false),7f,rayHits);
   Fx.MobBurst(Pos+cur*Random.Range(8f,46f),NecroCurseC,4,5f,0.12f,0.4f,6f,1f,Color.white);Fx.Shake(0.15f,0.10f);}
  t+=Time.deltaTime;yield return null;}
 owner.superArmor=false;yield return W(0.8f);}
    }
}
