using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // --- agents de NPC por território -------------------------------------

        // tipos: 0 guerreiro circula em volta da praça, 1 lojista vai e volta
        // entre a loja e os postes, 2 mestre de artes, 3 arquiteto imperial que
        // percorre a obra, 4 a 7 da guilda (estrategista, engenheiro, armeiro, agricultor)

        // ângulo da praça: a direção do santuário; sem santuário, um ângulo fixo por id
        private float TerrPlazaAngle(int id)
        {
            Vector3 plaza = WorldTerritories.CorePos(id);
            if (TerrShrineReady)
            {
                Vector3 d = terrShrinePos[id] - plaza;
                if (d.x * d.x + d.z * d.z > 1f)
                    return Mathf.Atan2(d.z, d.x);
            }
            return id * 1.37f + 0.6f + 1.2f;
        }

        // ponto da praça `id` a `r` do centro, `off` rad afastado da direção do santuário
        private Vector3 TerrPlazaPoint(int id, float off, float r)
        {
            Vector3 c = WorldTerritories.CorePos(id);
            float a = TerrPlazaAngle(id) + off;
            return TerrGround(c.x + Mathf.Cos(a) * r, c.z + Mathf.Sin(a) * r);
        }
        private Vector3 TerrBoardSpot(int id) => TerrPlazaPoint(id, 0.6f, 12.6f);
        private Vector3 TerrArchSpot(int id) => TerrPlazaPoint(id, -0.6f, 12.6f);

        // desloca o ângulo em passos de 0,6 rad até ficar a pelo menos TrSpeed
        // graus da direção da praça e das duas vizinhas
        private static float TerrAvoid(float ang, float plaza)
        {
            for (int k = 0; k < 12; k++)
            {
                bool bad = false;
                foreach (float a in new[] { plaza, plaza + 0.6f, plaza - 0.6f })
                    if (Mathf.Abs(Mathf.DeltaAngle(ang * Mathf.Rad2Deg, a * Mathf.Rad2Deg)) < TrSpeed) bad = true;
                if (!bad) return ang;
                ang += 0.6f;
            }
            return ang;
        }

        // yaw de gameplay (yaw 0 = frente em -forward, ver Fighter.FacingRotation)
        private static Quaternion FaceTo(Vector3 from, Vector3 to)
        {
            Vector3 d = Combat.Flat(to - from);
            if (d.sqrMagnitude <= 0.01f) return Quaternion.identity;
            return Quaternion.LookRotation(-d.normalized);
        }

        private TerrNpcActor SpawnTerrNpc(TerrNpcSite s, int type, int i, Vector3 home,
                                          System.Random rnd, Color colA, Color colB)
        {
            CharacterLook look = CharacterLook.RandomAny(rnd);
            string name = (look.gender == 1 ? TerrNpcNamesF : TerrNpcNamesM)[rnd.Next(TerrNpcNamesM.Length)];
            TerrNpcActor a = new TerrNpcActor { type = type, idx = i, home = home, target = home,
                wait = (float)rnd.NextDouble() * 3f, speed = type >= 4 ? 0.9f : (type == 1 ? 1.8f : (type == 0 ? 1.4f : 1.3f)) };
            int tid = s.terr;
            TerrNpcActor self = a;
            Npc n = MakeNpc(name, TerrNpcRole[type], home, look, () => TerrNpcTalk(tid, self));
            n.custom = (x, ph) => TerrNpcPose(self, x, ph);
            n.transform.SetParent(s.root.transform, true);
            a.npc = n;
            a.inter = interactables.Count > 0 ? interactables[interactables.Count - 1] : null;
            // o guerreiro, o lojista e o arquiteto perdem a marca de missão;
            // o mestre de artes e os de guilda ficam com ela
            if (type != 2 && type < 4) { var tq = n.GetComponentInChildren<QuestCrystal>(); if (tq != null) Destroy(tq.gameObject); }
            TerrNpcGear(a, colA, colB);
            return a;
        }

        // conversa do NPC de território: o mestre de artes abre a loja da casa,
        // o arquiteto oferece os projetos, os de guilda falam como em cidade e
        // os demais dizem uma fala e o tempo de contrato restante
        private void TerrNpcTalk(int id, TerrNpcActor a)
        {
            if (a == null || a.npc == null) return;
            if (a.type == 2) { OpenHomeUi(5, 0); return; }
            if (a.type == 3)
            {
                Territory dt = WorldTerritories.Get(id);
                Dialog g = new Dialog
                {
                    title = a.npc.npcName + "  -  " + a.npc.role,
                    color = dt != null && dt.owner != null ? dt.owner.ColorA : HomeGold
                };
                g.text = "Projetos prontos para o império: casas, torres, muralhas e mais. Com construtores contratados eles saem mais baratos.";
                g.Add("Projetos do Império (Arquiteto Imperial)", () => { Close(); OpenImpShop(0); });
                g.Add("Ver projetos de blocos", () => { Close(); OpenBuildInv(3); });
                g.Add("Comprar blocos e materiais", () => { Close(); OpenHomeUi(5, 0); });
                g.Add("Até mais", Close).F();
                dialog = g;
                return;
            }
            if (a.type >= 4) { TerrCityTalk(id, a); return; }

            Territory t = WorldTerritories.Get(id);
            string[] lines = TerrNpcLines[a.type];
            Dialog d = new Dialog
            {
                title = a.npc.npcName + "  -  " + a.npc.role,
                color = t != null && t.owner != null ? t.owner.ColorA : HomeGold
            };
            d.text = lines[UnityEngine.Random.Range(0, lines.Length)];
            long left = TerrContractLeft(t, a.type);
            if (left > 0) d.text += "\nContrato com " + (t.owner != null ? t.owner.guildName : "a guilda") + ": mais " + TerrLeftText(left) + ".";
            d.Add("Até mais", Close).F();
            dialog = d;
        }

        // segundos restantes do contrato mais longo do tipo no território
        private static long TerrContractLeft(Territory t, int type)
        {
            if (t == null) return 0;
            long now = TerritoryRules.Now();
            long best = 0;
            foreach (TerritoryNpc tn in t.npcs)
                if (tn.type == type && tn.until - now > best) best = tn.until - now;
            return best;
        }

        private static string TerrLeftText(long secs)
        {
            if (secs >= 86400) return (secs / 86400) + " d " + ((secs % 86400) / 3600) + " h";
            if (secs >= 3600) return (secs / 3600) + " h";
            return Math.Max(1, secs / 60) + " min";
        }

        // IA do NPC de território: para e olha o jogador que chega perto (menos
        // o guerreiro), espera, escolhe o próximo ponto e caminha pelo chão
        private void TickTerrActor(TerrNpcSite s, TerrNpcActor a, float dt)
        {
            if (a.npc == null) return;
            Transform tr = a.npc.transform;
            Vector3 pos = tr.position;
            Vector3 who = player != null ? player.transform.position : pos;
            bool agreed = (who - pos).sqrMagnitude < 3.2f * 3.2f && a.type != 0;
            if (a.inter != null) a.inter.pos = pos;   // o alvo de mira do "F" acompanha o NPC

            if (a.wait > 0f || agreed)
            {
                a.wait -= dt;
                a.moving = false;
                if (agreed && a.npc.model != null)
                    a.npc.model.root.rotation = Quaternion.Slerp(a.npc.model.root.rotation,
                        Quaternion.LookRotation(Combat.Flat(who - pos).normalized + Vector3.forward * 0.0001f), dt * 5f);
                if (a.wait <= 0f && !agreed) { TerrNextTarget(s, a); a.working = false; }
                return;
            }
            Vector3 d = Combat.Flat(a.target - pos);
            if (d.magnitude < 0.35f)
            {
                a.moving = false;
                switch (a.type)
                {
                    case 0: a.wait = UnityEngine.Random.Range(3f, 7f); break;                                  // guerreiro: só olhada pela área
                    case 1: a.working = a.leg == 0; a.wait = a.leg == 0 ? UnityEngine.Random.Range(5f, 8f) : 1.5f; break; // lojista: vende no poste
                    case 3: a.working = true; a.wait = UnityEngine.Random.Range(6f, 10f); break;               // arquiteto: vigia a obra
                    case 4: case 5:                                                                            // guildeiros: na função
                        a.working = UnityEngine.Random.value < 0.75f; a.wait = UnityEngine.Random.Range(5f, 9f); break;
                    default: a.wait = UnityEngine.Random.Range(4f, 9f); break;
                }
                if (a.npc.model != null)
                {
                    Vector3 face = a.type == 0 ? Combat.Flat(pos - s.core)
                        : a.type == 2 || a.type >= 4 ? Combat.Flat(s.core - pos) : d;              // mestre e os de guilda olham a praça
                    if (face.sqrMagnitude > 0.01f)
                        a.npc.model.root.rotation = Quaternion.LookRotation(face.normalized);
                }
                return;
            }
            a.moving = true;
            Vector3 step = d.normalized * Mathf.Min(a.speed * dt, d.magnitude);
            Vector3 np = pos + step;
            np.y = gen.Ground(np.x, np.z);
            tr.position = np;
            if (a.npc.model != null)
                a.npc.model.root.rotation = Quaternion.Slerp(a.npc.model.root.rotation,
                    Quaternion.LookRotation(d.normalized), dt * 8f);
        }

        // próximo ponto no tipo: o guerreiro gira em volta da praça, o lojista
        // vai e volta entre loja e postes, os demais ficam perto de casa e o
        // arquiteto vai a um bloco da obra ou a um ponto do campo
        private void TerrNextTarget(TerrNpcSite s, TerrNpcActor a)
        {
            Vector3 plaza = s.core;
            switch (a.type)
            {
                case 0:
                {
                    float ang = Mathf.Atan2(a.target.z - plaza.z, a.target.x - plaza.x) + UnityEngine.Random.Range(0.6f, 1.1f);
                    float rr = UnityEngine.Random.Range(15f, 20f);
                    a.target = TerrGround(plaza.x + Mathf.Cos(ang) * rr, plaza.z + Mathf.Sin(ang) * rr);
                    break;
                }
                case 1:
                    if (a.leg == 0 && s.nodes.Count > 0 && a.working) { a.leg = 1; a.target = s.store + TerrVecExt.Flat(UnityEngine.Random.insideUnitSphere) * 1.2f; }       // volta para a loja
                    else { a.leg = 0; Vector3 node = s.nodes.Count > 0 ? s.nodes[(a.idx + UnityEngine.Random.Range(0, s.nodes.Count)) % s.nodes.Count] : s.store; a.target = node + TerrVecExt.Flat(UnityEngine.Random.insideUnitSphere) * 1.5f; }
                    a.target = TerrGround(a.target.x, a.target.z);
                    break;
                case 2: case 4: case 5: case 6: case 7:
                    a.target = a.home + TerrVecExt.Flat(UnityEngine.Random.insideUnitSphere) * (a.type >= 4 ? 0.5f : 0.8f);
                    a.target = TerrGround(a.target.x, a.target.z);
                    break;
                default:
                {
                    Vector3 tgt = a.home;
                    BuildView bv = ViewByKey("ter:" + s.terr);
                    if (bv != null && bv.plot.blocks.Count > 0)
                    {
                        int target = UnityEngine.Random.Range(0, bv.plot.blocks.Count);
                        int i = 0;
                        foreach (var kv in bv.plot.blocks)
                            if (i++ >= target) { tgt = bv.origin + new Vector3(BuildCore.PX(kv.Key) + 0.5f, 0f, BuildCore.PZ(kv.Key) + 1.6f); break; }
                    }
                    else
                    {
                        float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                        float rr = UnityEngine.Random.Range(12f, 30f);
                        tgt = new Vector3(plaza.x + Mathf.Cos(ang) * rr, 0f, plaza.z + Mathf.Sin(ang) * rr);
                    }
                    a.target = TerrGround(tgt.x, tgt.z);
                    break;
                }
            }
        }

        // caminhada e trabalho
        private static void TerrNpcPose(TerrNpcActor a, Npc n, float ph)
        {
            CharacterModel m = n.model;
            if (m == null) return;
            if (a.moving)
            {
                float sp = 7f * Mathf.Clamp(a.speed / 1.6f, 0.8f, 1.2f);
                float sw = Mathf.Sin(ph * sp) * 30f;
                m.legL.localRotation = Quaternion.Euler(sw, 0f, 0f);
                m.legR.localRotation = Quaternion.Euler(-sw, 0f, 0f);
                m.armL.localRotation = Quaternion.Euler(-sw * 0.6f, 0f, -8f);
                m.armR.localRotation = a.type == 0 ? Quaternion.Euler(-20f, 0f, 8f) : Quaternion.Euler(sw * 0.6f, 0f, 8f);  // guerreiro segura a lança
                m.hips.localPosition = new Vector3(0f, m.hipsY + Mathf.Abs(Mathf.Sin(ph * sp)) * 0.05f, 0f);
                m.torso.localRotation = Quaternion.Euler(a.type == 1 && a.leg == 1 ? 12f : 5f, 0f, 0f);
                return;
            }
            float br = Mathf.Sin(ph * 2f);
            m.legL.localRotation = Quaternion.Slerp(m.legL.localRotation, Quaternion.identity, 0.2f);
            m.legR.localRotation = Quaternion.Slerp(m.legR.localRotation, Quaternion.identity, 0.2f);
            m.hips.localPosition = new Vector3(0f, m.hipsY + br * 0.012f, 0f);
            if (a.working)
            {
                float rate = (a.type == 3 || a.type == 4) ? 1.6f : (a.type == 5 ? 2.2f : 1.1f);
                float g = (ph * rate) % 1f;
                float s = g < 0.7f ? Mathf.SmoothStep(0f, 1f, g / 0.7f) : 1f - (g - 0.7f) / 0.3f;
                m.armR.localRotation = Quaternion.Euler(-150f * s + 10f, 0f, 10f);
                m.armL.localRotation = Quaternion.Euler(-70f * s, 0f, -10f);
                m.torso.localRotation = Quaternion.Euler(14f - 18f * s, 0f, 0f);
            }
            else
            {
                m.armL.localRotation = Quaternion.Euler(-5f + br * 2f, 0f, -8f);
                m.armR.localRotation = a.type == 0 ? Quaternion.Euler(-20f, 0f, 8f) : Quaternion.Euler(-5f - br * 2f, 0f, 8f);                              // segura a lança
                m.torso.localRotation = Quaternion.Euler(2f + br, 0f, 0f);
            }
        }

        // traje por tipo, com as cores da casa
        private void TerrNpcGear(TerrNpcActor a, Color colA, Color colB)
        {
            CharacterModel m = a.npc.model;
            if (m == null || m.torso == null) return;
            Color rope = C("8a6040"), metal = C("f2ece0");
            switch (a.type)
            {
                case 0:   // guerreiro de guarda: couraça e tabardo da casa mãe, lança na mão
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.3f, 0.2f), new Vector3(0.5f, 0.62f, 0.04f), colA, false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0, 0.3f, 0.225f), new Vector3(0.12f, 0.62f, 0.02f), colB, false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0, 0.3f, -0.2f), new Vector3(0.5f, 0.62f, 0.04f), colA, false, false, true, "v");
                    if (m.head != null) VoxelFactory.Cube(m.head, new Vector3(0, 0.38f, 0), new Vector3(0.62f, 0.2f, 0.62f), metal, false, false, true, "v");
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.3f, 0.1f), new Vector3(0.08f, 2.2f, 0.08f), rope, false, false, true, "v");       // haste da lança
                        VoxelFactory.Cube(m.handR, new Vector3(0, 1.45f, 0.1f), new Vector3(0.14f, 0.3f, 0.06f), metal, false, false, true, "v");        // gume da lança
                        VoxelFactory.Cube(m.handR, new Vector3(0, 1.22f, 0.1f), new Vector3(0.18f, 0.12f, 0.12f), colA, false, false, true, "v");        // flâmula da lança
                    }
                    break;
                case 1:   // comerciante: sacola na cintura, cajado
                    VoxelFactory.Cube(m.torso, new Vector3(0.28f, 0f, 0.05f), new Vector3(0.1f, 0.3f, 0.3f), C("7a5236"), false, false, true, "v");
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.25f, 0.06f), new Vector3(0.07f, 0.9f, 0.07f), rope, false, false, true, "v");
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.68f, 0.06f), new Vector3(0.62f, 0.09f, 0.09f), C("101016"), false, false, true, "v");
                    }
                    break;
                case 2:   // mestre de artes: manto escuro
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.12f, 0.2f), new Vector3(0.5f, 0.55f, 0.04f), C("101016"), false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0, 0.32f, 0.225f), new Vector3(0.24f, 0.1f, 0.02f), colA, false, false, true, "v");   // gola nas cores da casa
                    break;
                case 4:   // estrategista: capa e bastão na mão direita, blocos nas mãos
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.1f, 0.2f), new Vector3(0.5f, 0.62f, 0.04f), C("4a3428"), false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0, 0.36f, 0.225f), new Vector3(0.3f, 0.06f, 0.02f), C("c9a24a"), false, false, true, "v");
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.18f, 0.06f), new Vector3(0.06f, 0.6f, 0.06f), rope, false, false, true, "v");
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.5f, 0.06f), new Vector3(0.26f, 0.16f, 0.16f), C("101016"), false, false, true, "v");
                        VoxelFactory.Cube(m.handR, new Vector3(0, -0.02f, 0), new Vector3(0.2f, 0.16f, 0.2f), C("5a4030"), false, false, true, "v");     // bloco encaixado
                    }
                    if (m.handL != null) VoxelFactory.Cube(m.handL, new Vector3(0, -0.02f, 0), new Vector3(0.2f, 0.16f, 0.2f), C("5a4030"), false, false, true, "v");
                    break;
                case 5:   // engenheiro mecânico: avental de oficina com alça de rebite e a chave na mão
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.1f, 0.2f), new Vector3(0.5f, 0.6f, 0.04f), C("b08458"), false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0.12f, 0.02f, 0.225f), new Vector3(0.14f, 0.14f, 0.03f), C("8a6040"), false, false, true, "v");   // bolso da trena
                    VoxelFactory.Cube(m.torso, new Vector3(0.15f, 0.12f, 0.24f), new Vector3(0.02f, 0.16f, 0.02f), C("e8c040"), false, false, true, "v");   // alça de rebite lateral direita
                    if (m.head != null) VoxelFactory.Cube(m.head, new Vector3(0f, 0.34f, 0.04f), new Vector3(0.56f, 0.1f, 0.62f), colA, false, false, true, "v");   // viseira de oficina
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.12f, 0.06f), new Vector3(0.05f, 0.36f, 0.05f), rope, false, false, true, "v");   // cabo da chave
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.32f, 0.06f), new Vector3(0.16f, 0.1f, 0.1f), C("101016"), false, false, true, "v"); // cabeça da chave
                    }
                    break;
                case 6:   // armeiro: peitoral e o cutelo na mão
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.04f, 0.2f), new Vector3(0.52f, 0.5f, 0.04f), C("f2ece0"), false, false, true, "v");
                    VoxelFactory.Cube(m.torso, new Vector3(0, 0.3f, 0.225f), new Vector3(0.5f, 0.05f, 0.02f), colA, false, false, true, "v");   // faixa nas cores da casa
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.08f, 0.1f), new Vector3(0.16f, 0.2f, 0.16f), C("c08a52"), false, false, true, "v");
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.19f, 0.1f), new Vector3(0.14f, 0.03f, 0.14f), C(""), false, false, true, "v");    // cinta na base
                        VoxelFactory.Cube(m.handR, new Vector3(0.1f, 0.08f, 0.1f), new Vector3(0.04f, 0.12f, 0.05f), rope, false, false, true, "v"); // cabo de couro na mão
                    }
                    break;
                case 7:   // agricultor: avental verde com gola mostarda, chapéu de palha de aba larga
                    if (m.head != null)
                    {
                        VoxelFactory.Cube(m.head, new Vector3(0f, 0.33f, 0f), new Vector3(0.82f, 0.05f, 0.82f), C("c8a060"), false, false, true, "v"); // aba larga de palha
                        VoxelFactory.Cube(m.head, new Vector3(0f, 0.42f, 0f), new Vector3(0.48f, 0.16f, 0.48f), C("d8b070"), false, false, true, "v"); // copa de palha
                        VoxelFactory.Cube(m.head, new Vector3(0f, 0.37f, 0f), new Vector3(0.5f, 0.05f, 0.5f), colA, false, false, true, "v");           // fita nas cores da casa
                    }
                    VoxelFactory.Cube(m.torso, new Vector3(-0.3f, 0f, 0.05f), new Vector3(0.1f, 0.34f, 0.32f), C("3a6b3a"), false, false, true, "v");  // bolso do avental, verde
                    VoxelFactory.Cube(m.torso, new Vector3(0f, 0.15f, 0f), new Vector3(0.54f, 0.05f, 0.46f), C("e0a82e"), false, false, true, "v");     // gola mostarda
                    break;
                default:  // aldeão: avental, chapéu e cabaça
                    VoxelFactory.Cube(m.torso, new Vector3(0, -0.08f, 0), new Vector3(0.56f, 0.12f, 0.46f), C("a87448"), false, false, true, "v");
                    if (m.head != null) VoxelFactory.Cube(m.head, new Vector3(0, 0.36f, 0), new Vector3(0.6f, 0.16f, 0.6f), C("f0c040"), false, false, true, "v");
                    if (m.handR != null)
                    {
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.2f, 0.06f), new Vector3(0.07f, 0.7f, 0.07f), rope, false, false, true, "v");
                        VoxelFactory.Cube(m.handR, new Vector3(0, 0.55f, 0.06f), new Vector3(0.3f, 0.16f, 0.16f), C("101016"), false, false, true, "v"); // cabaça de vinho
                    }
                    break;
            }
        }
    }
}
