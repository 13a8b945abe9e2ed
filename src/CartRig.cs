using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Carrinho do mercador andarilho: carroça de madeira puxada atrás dele. O
    // carrinho se mantém a 2 m do mercador e trota até lá como se fosse puxado.
    public class CartRig : MonoBehaviour
    {
        public Fighter target;         // o mercador viajante que é puxado
        public int style;              // Especialidade: 0 comum, 1 cigano, 2 mercador, 3 ambulante, 4 cadavérico
        public bool open;              // vendedor aberto: o carrinho para e arma a barraca da lona

        private Transform body;
        private Transform awning;
        private readonly List<Transform> wheels = new List<Transform>();
        private float lastY, wheelAng, wheelSpd;
        private float lastSpd, bumpT, tilt;

        // Cor da lona, que é a identidade de cada especialidade no mapa.
        public static Color StyleColor(int s)
        {
            switch (s)
            {
                case 1: return VoxelFactory.Hex("ff6a9a");   // cigano: fita rosa
                case 2: return VoxelFactory.Hex("e8b46a");   // mercador: lona em tom de couro
                case 3: return VoxelFactory.Hex("ffd34d");   // ambulante: lona de circo
                case 4: return VoxelFactory.Hex("6a5a4a");   // cadavérico: véu escuro
                default: return VoxelFactory.Hex("b8885a");
            }
        }

        public static CartRig Create(Transform parent, Fighter target, int style)
        {
            var rigGo = new GameObject("CarrinhoMercador");
            // worldPositionStays=true keeps the world position, and the position set below
            // overrides it anyway.
            rigGo.transform.SetParent(parent, true);
            var rig = rigGo.AddComponent<CartRig>();
            rig.target = target;
            rig.style = style;
            // Para a parte de trás do mercador, já atrelado e pronto para o passo.
            Vector3 f = target.facing.sqrMagnitude > 0.01f ? target.facing.normalized : Vector3.forward;
            // The cart starts 2 m behind the merchant, which is the same rest distance LateUpdate
            // keeps, so it does not lurch in the first frame.
            rigGo.transform.position = target.transform.position - f * 2f;
            rigGo.transform.rotation = Quaternion.LookRotation(f);
            rig.lastY = rigGo.transform.position.y;
            rig.Build();
            return rig;
        }

        private static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false)
        {
            // Only the glowing pieces pass glow, and they receive !glow=false in the next flag,
            // the reverse of every other piece.
            return VoxelFactory.Cube(p, pos, size, c, glow, false, !glow, "v");
        }

        // Carroça em metros a partir do pino no chão, com os varais para +Z, na
        // direção do mercador.
        private void Build()
        {
            Color wood, dark, hoop, accent, fabric;
            switch (style)
            {
                case 1: // cigano: fitas rosa e ciano na madeira desbotada
                    wood = VoxelFactory.Hex("c9935a");
                    dark = VoxelFactory.Hex("8a5a32");
                    hoop = VoxelFactory.Hex("4ad8ff");
                    accent = VoxelFactory.Hex("ff6a9a");
                    fabric = VoxelFactory.Hex("fff1a8");
                    break;
                case 2: // mercador: couro e lona bege com faixa vermelha
                    wood = VoxelFactory.Hex("b88a5a");
                    dark = VoxelFactory.Hex("7a5432");
                    hoop = VoxelFactory.Hex("d9433f");
                    accent = VoxelFactory.Hex("e8b46a");
                    fabric = VoxelFactory.Hex("b8402a");
                    break;
                case 3: // ambulante: madeira escura, lona de circo vermelha e detalhes dourados
                    wood = VoxelFactory.Hex("6a1a2a");
                    dark = VoxelFactory.Hex("3a0a14");
                    hoop = VoxelFactory.Hex("ffd34d");
                    accent = VoxelFactory.Hex("b8202a");
                    fabric = VoxelFactory.Hex("fff1a8");
                    break;
                case 4: // cadavérico: madeira escura, aro de osso e véu escuro
                    wood = VoxelFactory.Hex("4a3a2c");
                    dark = VoxelFactory.Hex("2a2018");
                    hoop = VoxelFactory.Hex("c8b070");
                    accent = VoxelFactory.Hex("1a1820");
                    fabric = VoxelFactory.Hex("f4efe4");
                    break;
                default:
                    wood = VoxelFactory.Hex("b8885a");
                    dark = VoxelFactory.Hex("7a5432");
                    hoop = VoxelFactory.Hex("5a3a24");
                    accent = VoxelFactory.Hex("3a8a4a");
                    fabric = VoxelFactory.Hex("f4efe4");
                    break;
            }

            // All the box parts hang from body, so the bounce and tilt in LateUpdate move the
            // whole box, including wheels and awning.
            body = VoxelFactory.Pivot(transform, Vector3.zero, "Corpo");
            // Estrutura e caixa.
            B(body, new Vector3(0f, 0.62f, 0f), new Vector3(1.5f, 0.12f, 1.9f), dark);            // soalho
            B(body, new Vector3(0f, 0.9f, -0.93f), new Vector3(1.5f, 0.50f, 0.08f), wood);         // frente
            B(body, new Vector3(0f, 0.9f, 0.93f), new Vector3(1.5f, 0.50f, 0.08f), wood);          // traseira
            foreach (float s in new[] { -1f, 1f })
            {
                B(body, new Vector3(s * 0.73f, 0.90f, 0f), new Vector3(0.08f, 0.50f, 1.9f), wood);    // lateral
                B(body, new Vector3(s * 0.74f, 1.17f, 0f), new Vector3(0.10f, 0.06f, 1.95f), hoop);   // beiral
                for (int r = -1; r <= 1; r++)   // réguas verticais das laterais
                    B(body, new Vector3(s * 0.775f, 0.90f, r * 0.6f), new Vector3(0.04f, 0.50f, 0.07f), dark);
                B(body, new Vector3(s * 0.45f, 0.72f, 1.55f), new Vector3(0.07f, 0.07f, 1.3f), dark); // varal
            }
            // Travessa dos varais e eixo sob a carroça.
            B(body, new Vector3(0f, 0.72f, 2.18f), new Vector3(0.97f, 0.08f, 0.08f), dark);           // travessa
            B(body, new Vector3(0f, 0.50f, 0f), new Vector3(1.7f, 0.08f, 0.08f), VoxelFactory.Hex("3a3440"), false); // eixo
            // Rodas girando pelo eixo local X.
            foreach (float s in new[] { -1f, 1f })
            {
                // The wheel pivot sits at a height of 0.48, which matches the radius used in
                // LateUpdate to turn distance into rotation.
                Transform w = VoxelFactory.Pivot(body, new Vector3(s * 0.88f, 0.48f, 0f), "Roda");
                for (int i = 0; i < 12; i++)   // aro faceteado de 12 blocos
                {
                    float a = i / 12f * Mathf.PI * 2f;
                    // Each rim block is turned by 90° minus a around X so it stays tangent to the circle.
                    B(w, new Vector3(0f, Mathf.Sin(a) * 0.44f, Mathf.Cos(a) * 0.44f), new Vector3(0.10f, 0.12f, 0.25f), dark)
                        .transform.localRotation = Quaternion.Euler(90f - a * Mathf.Rad2Deg, 0f, 0f);
                }
                for (int i = 0; i < 4; i++)    // raios em cruz
                    B(w, Vector3.zero, new Vector3(0.06f, 0.06f, 0.84f), wood)
                        .transform.localRotation = Quaternion.Euler(i * 45f, 0f, 0f);
                B(w, Vector3.zero, new Vector3(0.14f, 0.16f, 0.16f), hoop);  // cubo
                wheels.Add(w);
            }
            // Bagagem por cima: sacos e barris.
            B(body, new Vector3(-0.35f, 0.88f, -0.45f), new Vector3(0.55f, 0.42f, 0.55f), VoxelFactory.Hex("a87a50"));
            B(body, new Vector3(0.35f, 0.82f, -0.5f), new Vector3(0.45f, 0.30f, 0.45f), VoxelFactory.Hex("d8c8a0"));
            // Barril com aro.
            B(body, new Vector3(0.3f, 0.95f, 0.35f), new Vector3(0.36f, 0.56f, 0.36f), VoxelFactory.Hex("8a5a32"));
            B(body, new Vector3(0.3f, 0.95f, 0.35f), new Vector3(0.40f, 0.06f, 0.40f), VoxelFactory.Hex("4a4858"));
            B(body, new Vector3(-0.32f, 0.80f, 0.38f), new Vector3(0.42f, 0.26f, 0.42f), accent);   // saco na cor da especialidade
            // Enfeites por especialidade.
            if (style == 1)   // cigano: bandeirolas brilhantes
                for (int c = 0; c < 5; c++)
                    B(body, new Vector3(-0.6f + c * 0.3f, 1.22f, -0.93f), new Vector3(0.12f, 0.12f, 0.12f),
                        c % 2 == 0 ? VoxelFactory.Hex("ff6a9a") : VoxelFactory.Hex("ffe84a"), true);
            if (style == 2)   // mercador: cobertor e fardo por cima
            {
                B(body, new Vector3(0f, 1.12f, 0.10f), new Vector3(1.3f, 0.06f, 0.9f), VoxelFactory.Hex("b8402a"));
                B(body, new Vector3(-0.35f, 1.30f, -0.45f), new Vector3(0.30f, 0.36f, 0.30f), VoxelFactory.Hex("d8834a"));
            }
            if (style == 3)   // ambulante: placa e lâmpada de circo
            {
                B(body, new Vector3(0f, 1.30f, -0.93f), new Vector3(0.5f, 0.22f, 0.1f), VoxelFactory.Hex("ffd34d"), true);
                B(body, new Vector3(0f, 1.48f, -0.93f), new Vector3(0.14f, 0.14f, 0.10f), VoxelFactory.Hex("ff3a5a"), true);
            }
            if (style == 4)   // cadavérico: poste com véu e lanterna
            {
                B(body, new Vector3(0.62f, 1.60f, -0.85f), new Vector3(0.05f, 1.40f, 0.05f), dark);
                B(body, new Vector3(0.62f, 2.10f, -0.6f), new Vector3(0.03f, 0.4f, 0.5f), VoxelFactory.Hex("1a1820"));
                B(body, new Vector3(0.64f, 2.10f, -0.6f), new Vector3(0.03f, 0.14f, 0.14f), VoxelFactory.Hex("f4efe4"), true);
            }
            // Lona em arco sobre a carroça, armada ao abrir para vender.
            awning = VoxelFactory.Pivot(body, Vector3.zero, "Lona");
            foreach (float s in new[] { -1f, 1f })     // quatro varas de sustentação
                foreach (float r in new[] { -1f, 1f })
                    B(awning, new Vector3(s * 0.7f, 1.6f, r * 0.85f), new Vector3(0.07f, 0.95f, 0.07f), dark);
            for (int i = 0; i < 6; i++)    // faixas em arco, listradas enviesando
                B(awning, new Vector3(-0.68f + i * 0.272f, 2.12f, 0f), new Vector3(0.272f, 0.08f, 2.1f),
                    i % 2 == 0 ? accent : fabric, false).transform.localRotation = Quaternion.Euler(0f, 0f, (i < 3 ? 1f : -1f) * 6f);
            for (int i = 0; i < 7; i++)    // barra ondulada da beira
                B(awning, new Vector3(-0.75f + i * 0.25f, 2.0f, 1.08f), new Vector3(0.20f, 0.14f, 0.04f),
                    i % 2 == 0 ? accent : fabric);
            // Placa com o brasão da especialidade.
            B(awning, new Vector3(0f, 1.30f, 1f), new Vector3(0.9f, 0.32f, 0.05f), dark);
            B(awning, new Vector3(0f, 1.30f, 1.03f), new Vector3(0.7f, 0.18f, 0.02f), VoxelFactory.Hex("ffd34d"), true);
            // The awning starts hidden. LateUpdate switches it on only when open is true.
            awning.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // Once the merchant is destroyed, the cart destroys itself along with it.
            if (target == null) { Destroy(gameObject); return; }
            // dt is capped at 0.05 s so that a frame spike does not make the smoothing and the
            // speed estimate jump.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            Vector3 tp = target.transform.position, cp = transform.position;
            Vector3 dirFlat = new Vector3(tp.x - cp.x, 0f, tp.z - cp.z);
            float dist = dirFlat.magnitude;
            Vector3 travel = Vector3.zero;
            Vector3 face = target.facing.sqrMagnitude > 0.01f ? Combat.Flat(target.facing).normalized : transform.forward;
            if (open)
            {
                // Ancorado logo atrás do mercador, virado para onde ele olha.
                Vector3 slot = tp - face * 2f;
                // This is frame-rate-independent smoothing: 1-exp(-7*dt) of the remaining distance
                // is covered each frame, about 30% at 0.05 s.
                Vector3 cur = Vector3.Lerp(new Vector3(cp.x, 0f, cp.z), new Vector3(slot.x, 0f, slot.z), 1f - Mathf.Exp(-dt * 7f));
                // At more than 8 m the cart snaps straight to the slot instead of sliding across
                // the map.
                if (dist > 8f) cur = new Vector3(slot.x, 0f, slot.z);   // mercador deu um salto: teleporta
                travel = cur - new Vector3(cp.x, 0f, cp.z);
                cp.x = cur.x; cp.z = cur.z;
            }
            else
            {
                // The 0.02 m slack stops small jitter from moving the cart. When moving, it is
                // pulled to exactly 2 m in a single frame.
                if (dist > 2.02f) travel = dirFlat.normalized * (dist - 2f);
                // Travel is zeroed on a teleport so the jump does not count as wheel speed.
                if (dist > 8f) { cp = tp - dirFlat.normalized * 2f; travel = Vector3.zero; }   // teleporte de apoio
                cp += travel;
            }
            // Height follows the merchant's Y with smoothing only, so the cart does not sample the
            // terrain under itself.
            lastY = Mathf.Lerp(lastY, tp.y, 1f - Mathf.Exp(-dt * 10f));   // acompanha o terreno suave
            cp.y = lastY;
            transform.position = cp;
            Vector3 look = open ? face : (dirFlat.sqrMagnitude > 0.01f ? dirFlat.normalized : transform.forward);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), 1f - Mathf.Exp(-dt * 8f));
            // Only the forward component of the movement turns the wheels, and its sign makes them
            // roll backward when reversing.
            float sp = Vector3.Dot(travel, transform.forward), instant = dt > 0f ? sp / dt : 0f;
            wheelSpd = Mathf.Lerp(wheelSpd, instant, 1f - Mathf.Exp(-dt * 10f));
            // The rotation angle is distance / radius(0.48) in degrees, kept between 0 and 360 so
            // the float does not grow without bound.
            wheelAng = Mathf.Repeat(wheelAng + wheelSpd * dt / 0.48f * Mathf.Rad2Deg, 360f);
            foreach (var w in wheels) w.localRotation = Quaternion.Euler(wheelAng, 0f, 0f);
            if (body != null)
            {
                // Solavancos e inclinação da caixa conforme a velocidade das rodas.
                float amt = Mathf.Clamp01(Mathf.Abs(wheelSpd) / 4f);
                bumpT += Mathf.Abs(wheelSpd) * dt;
                float bob = (Mathf.Sin(bumpT * 5.3f) * 0.6f + Mathf.Sin(bumpT * 8.7f) * 0.4f) * 0.025f * amt;
                // Acceleration is estimated from the change in wheel speed and clamped to ±3, so a
                // teleport or a stop does not flip the box over.
                float accel = Mathf.Clamp((wheelSpd - lastSpd) / Mathf.Max(dt, 0.001f) * 0.4f, -3f, 3f);
                lastSpd = wheelSpd;
                tilt = Mathf.Lerp(tilt, -accel, 1f - Mathf.Exp(-dt * 6f));
                body.localPosition = new Vector3(0f, bob, 0f);
                body.localRotation = Quaternion.Euler(tilt + Mathf.Sin(bumpT * 3.1f) * 1.2f * amt, 0f, Mathf.Sin(bumpT * 2.3f) * amt);
            }
            // SetActive is called only when the state changes, to avoid repeated calls every
            // frame.
            if (awning != null && awning.gameObject.activeSelf != open) awning.gameObject.SetActive(open);
        }
    }
}
