using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// Boneco do jogador no hall, SEM NetworkObject. Posição, aparência, pose de minigame e um
    /// pequeno conjunto de gestos. A legenda com o nome fica a cargo do chamador, como no lobby.
    public class MgAvatar
    {
        public Transform root;          // posição + yaw global
        Transform holder;               // pivô da movimentação (squash, hop de vitória, derrota)
        Transform ring;                 // anel da equipe que roda no chão
        Transform wPivot, wPivotL;      // mãos principal e livre, sob weaponSocket/weaponSocketL
        Transform basket;               // cesto de peixes na costa, só para o Pesca
        float baseScale = 1f;
        float sq, sqV;                  // squash da aterrissagem: mola amortecida
        float flashT;
        float hitT; Vector3 hitDir = Vector3.back; float hitPow;

        public CharacterModel model;
        public float yaw;
        public float moveSpeed;         // m/s, alimenta a animação de andar
        public float stunT;
        public int pose;                // Idle, Cheer, Sad, Down
        public bool air;

        float walk, t0, spin, cheerHop, downT;
        CharacterLook avLook;
        int weaponId = -2;              // id do arquivo em wPivot, -2 = nenhum instanciado

        int swingStyle; float swingT = -1f, swingDur = 0.3f;

        /// A mão que socou alterna para o jab parecer bilateral.
        int punchSide;

        public const int Idle = 0, Cheer = 1, Sad = 2, Down = 3;
        public const int SwPunch = 0, SwSlash = 1, SwHeavy = 2, SwShoot = 3, SwCast = 4, SwThrow = 5;

        // movimento que o jogador mesmo faz serve de referência para inclinar no sentido da curva
        Vector3 lastPos, velS;
        float lastYaw, yawRate, lastSpeed, accLean;
        float bank;

        bool wasAir; float airT;
        bool posInit;
        int carryShown;
        Color carryColor;
        readonly List<GameObject> carryBlocks = new();
        int cheerKind = -1;

        public bool Visible => root != null && root.gameObject.activeSelf;
        public Vector3 Head => root == null ? Vector3.zero : root.position + Vector3.up * (2.3f + cheerHop);
        public Vector3 Hand => model == null || model.weaponSocket == null ? (root == null ? Vector3.zero : root.position + Vector3.up) : model.weaponSocket.position;
        public int WeaponId => weaponId;

        public void Build(Transform parent, CharacterLook look, Color teamColor, string label)
        {
            root = new GameObject("MgBoneco_" + label).transform;
            root.SetParent(parent, false);

            holder = VoxelFactory.Pivot(root, Vector3.zero, "Holder");
            float sc = VoxelFactory.RaceScale(look);
            // Shrinks bigger races only partly: 75% of the way from 1 to the race scale. A scale
            // of 2 gives 1/1.75, about 0.57, and scales below 1 are treated as 1, so small races
            // keep baseScale 1.
            baseScale = 1f / Mathf.Lerp(1f, Mathf.Max(1f, sc), 0.75f);
            holder.localScale = Vector3.one * baseScale;

            avLook = look;
            model = VoxelFactory.BuildCharacter(holder, look ?? CharacterLook.Random(), teamColor);

            ring = VoxelFactory.Pivot(root, new Vector3(0f, 0.05f, 0f), "Anel");
            for (int i = 0; i < 14; i++)
            {
                float a = i / 14f * Mathf.PI * 2f;
                GameObject v = VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.58f,
                    new Vector3(0.2f, 0.03f, 0.09f), teamColor);
                v.transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }

            // as mãos ficam sob os sockets do CharacterModel, na mesma escala e sob a mesma
            // animação que o dono já tem, sem importar prefab nenhum
            if (model.weaponSocket != null)
                wPivot = VoxelFactory.Pivot(model.weaponSocket, Vector3.zero, "MgArma");
            if (model.weaponSocketL != null)
                wPivotL = VoxelFactory.Pivot(model.weaponSocketL, Vector3.zero, "MgArmaL");

            // cesto de pesca: começa escondido e só aparece com peixes dentro
            if (model.torso != null)
            {
                basket = VoxelFactory.Pivot(model.torso, new Vector3(0f, 0.15f, -0.34f), "Cesto");
                Color wood = VoxelFactory.Hex("8a5a32"), rim = VoxelFactory.Hex("6a4224");
                VoxelFactory.Cube(basket, new Vector3(0f, -0.08f, -0.08f), new Vector3(0.62f, 0.08f, 0.46f), rim, false, false, true);
                VoxelFactory.Cube(basket, new Vector3(-0.3f, 0.12f, -0.08f), new Vector3(0.06f, 0.4f, 0.46f), wood, false, false, true);
                VoxelFactory.Cube(basket, new Vector3(0.3f, 0.12f, -0.08f), new Vector3(0.06f, 0.4f, 0.46f), wood, false, false, true);
                VoxelFactory.Cube(basket, new Vector3(0f, 0.12f, -0.3f), new Vector3(0.62f, 0.4f, 0.06f), wood, false, false, true);
                VoxelFactory.Cube(basket, new Vector3(-0.2f, 0.3f, 0.12f), new Vector3(0.06f, 0.06f, 0.2f), VoxelFactory.Hex("c9a24a"), false, false, true);
                VoxelFactory.Cube(basket, new Vector3(0.2f, 0.3f, 0.12f), new Vector3(0.06f, 0.06f, 0.2f), VoxelFactory.Hex("c9a24a"), false, false, true);
                basket.gameObject.SetActive(false);
            }

            model.CollectRenderers();
            t0 = Random.value * 10f;
        }

        public void Destroy()
        {
            if (root != null) Object.Destroy(root.gameObject);
            // After this, Tick returns early because root and holder are null.
            root = null; holder = null; model = null;
            carryBlocks.Clear();
        }

        public void SetVisible(bool on)
        {
            // SetActive is only called when the state actually changes.
            if (root != null && root.gameObject.activeSelf != on) root.gameObject.SetActive(on);
        }

        public void Place(Vector3 p) { if (root != null) root.position = p; }

        static void ClearPivot(Transform t)
        {
            if (t == null) return;
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Transform c = t.GetChild(i);
                // The child is unparented before Destroy, which is deferred, so the model built
                // next frame never sees the stale children.
                c.SetParent(null, false);
                Object.Destroy(c.gameObject);
            }
            WeaponFx fx = t.GetComponent<WeaponFx>();
            if (fx != null) Object.Destroy(fx);
        }

        // só reinstancia quando o id muda, então o minigame pode chamar a cada tick sem custo
        public void SetWeapon(int id)
        {
            // Calling again with the same id does nothing. With no model, the id stays unchanged,
            // so a later call after a rebuild will still apply.
            if (id == weaponId || model == null) return;
            weaponId = id;
            ClearPivot(wPivot); ClearPivot(wPivotL);
            // A negative id only clears both hands.
            if (id < 0) return;

            try
            {
                Weapon def = WeaponRegistry.Create(id);
                // If HallLook builds the model, the generic weapon model is skipped. The off hand
                // is only passed in for dual-wield ids.
                if (HallLook.BuildWeapon(avLook, def, id, wPivot, WeaponRegistry.DualWield(id) ? wPivotL : null, false))
                    return;
                if (wPivot != null) def.BuildModel(wPivot, false);
                // a arma dupla precisa das duas mãos, caso contrário a esquerda fica vazia
                if (wPivotL != null && WeaponRegistry.DualWield(id)) def.BuildOffhand(wPivotL, false);
            }
            catch (System.Exception e) { Debug.LogWarning("[Minigames] modelo da arma " + id + ": " + e.Message); }
        }

        public void SetCarry(int n, Color c)
        {
            if (basket == null) return;
            // Up to 12 fish are shown. They are stacked in rows of 3 that alternate their depth.
            n = Mathf.Clamp(n, 0, 12);
            // Nothing is done unless the count or the colour changes. A colour change repaints
            // every visible fish.
            if (n == carryShown && c == carryColor) return;
            carryColor = c;

            basket.gameObject.SetActive(n > 0);
            while (carryBlocks.Count < n)
            {
                int i = carryBlocks.Count;
                GameObject f = VoxelFactory.Cube(basket,
                    new Vector3((i % 3 - 1) * 0.18f, 0.05f + (i / 3) * 0.17f, -0.10f + ((i / 3) % 2) * 0.06f),
                    Vector3.one * 0.17f, c);
                f.transform.localRotation = Quaternion.Euler(i * 23f, i * 41f, i * 17f);
                carryBlocks.Add(f);
            }
            // reaproveita os peixes já criados e só esconde os que sobram
            for (int i = 0; i < carryBlocks.Count; i++)
            {
                bool show = i < n;
                if (carryBlocks[i].activeSelf != show) carryBlocks[i].SetActive(show);
                if (show)
                {
                    MeshRenderer mr = carryBlocks[i].GetComponent<MeshRenderer>();
                    // Every fourth fish is lightened 40% toward white so the pile shows some
                    // variation.
                    if (mr != null) mr.sharedMaterial = VoxelFactory.Unlit(i % 4 == 3 ? Color.Lerp(c, Color.white, 0.4f) : c);
                }
            }
            carryShown = n;
        }

        public void Swing(int style, float dur = 0.3f)
        {
            // The minimum duration of 0.08 s keeps the progress step dt/swingDur bounded. A new
            // Swing restarts any swing in progress.
            swingStyle = style; swingDur = Mathf.Max(0.08f, dur); swingT = 0f;
            if (style == SwPunch) punchSide = 1 - punchSide;
        }

        public void Flash(float t = 0.12f) { flashT = t; }

        public void Hit(Vector3 kbWorld, float pow = 1f)
        {
            // Hit strength is clamped to 0.4–2, which scales the tilt, the recoil and the squash
            // kick.
            flashT = 0.12f; hitT = 1f; hitPow = Mathf.Clamp(pow, 0.4f, 2f);
            kbWorld.y = 0f;
            // With no horizontal push, the figure is knocked backward along its own facing.
            hitDir = kbWorld.sqrMagnitude > 0.0001f ? kbWorld.normalized : (root != null ? -root.forward : Vector3.back);
            sqV -= 4f * hitPow;
        }

        public void Tick(float dt)
        {
            if (root == null || holder == null || !root.gameObject.activeSelf) return;
            float now = Time.time + t0;
            dt = Mathf.Max(dt, 0.0001f);
            // The celebration style is picked once per avatar from its random phase offset t0, so
            // it is always 0, 1 or 2 and stays the same for that avatar.
            if (cheerKind < 0) cheerKind = Mathf.Abs(Mathf.RoundToInt(t0 * 1000f)) % 3;

            // velocidade do próprio eixo global, suavizada o bastante para o yaw não tremer
            Vector3 pos = root.position;
            // On the first tick the previous position and yaw are seeded, so the first frame does
            // not read a huge velocity or turn rate from the origin.
            if (!posInit)
            {
                lastPos = pos;
                lastYaw = yaw;
                posInit = true;
            }
            // dt is clamped above zero, so a zero-length frame cannot divide by zero here or in
            // the acceleration and yaw rates.
            Vector3 rawVel = (pos - lastPos) / dt;
            // More than 30 m/s (squared magnitude 900) is treated as a jump in position, not
            // motion, so it cannot kick the lean, the bank or the landing squash.
            if (rawVel.sqrMagnitude > 900f) rawVel = Vector3.zero;        // teleporte entre voltas
            lastPos = pos;
            // This is frame-rate independent smoothing. The blend factor 1 - exp(-dt*k) gives the
            // same settling time at any fps, for example about 0.21 at dt 1/60 with k 14. The same
            // pattern is used for all the Lerp and Slerp calls below.
            velS = Vector3.Lerp(velS, rawVel, 1f - Mathf.Exp(-dt * 14f));
            float upV = velS.y;

            // aceleração horizontal com sinal: chegada freando vira lean para trás, saída vira para frente
            float horAccel = (moveSpeed - lastSpeed) / dt;
            lastSpeed = moveSpeed;
            accLean = Mathf.Lerp(accLean, Mathf.Clamp(horAccel * 0.6f, -10f, 12f), 1f - Mathf.Exp(-dt * 6f));

            // variação de yaw por segundo, com sinal: referência para o banking ao curvar
            float yawDelta = Mathf.DeltaAngle(lastYaw, yaw);
            lastYaw = yaw;
            yawRate = Mathf.Lerp(yawRate, yawDelta / dt, 1f - Mathf.Exp(-dt * 10f));

            // The stun spin resets to zero when the stun ends, so the figure faces yaw again
            // without extra rotation.
            if (stunT > 0f) { stunT -= dt; spin += dt * 600f; if (stunT <= 0f) spin = 0f; }
            // swingT runs from 0 to 1 over swingDur and is set to -1 when no swing is active,
            // which is why the checks below use >= 0.
            if (swingT >= 0f) { swingT += dt / swingDur; if (swingT >= 1f) swingT = -1f; }
            // The hit reaction lasts 0.38 s, with hitT falling from 1 to 0.
            if (hitT > 0f) hitT = Mathf.Max(0f, hitT - dt / 0.38f);

            // o squash de aterrissagem sai da velocidade vertical suavizada
            if (air && !wasAir && upV > 0.5f) sqV -= 7f;              // recuo de leve ao sair do chão
            // Landings after less than 0.12 s in the air, such as brief ground flicker, get no
            // squash or dust.
            if (!air && wasAir && airT > 0.12f)
            {
                // A fall at 14 m/s or faster gives full impact. The squash then reaches 0.9, and a
                // gentle touch gives at least 0.2.
                float imp = Mathf.Clamp01(-upV / 14f);                // força do impacto por queda vertical
                sq = Mathf.Max(sq, imp * 0.7f + 0.2f);
                Dust(4);
            }
            airT = air ? airT + dt : 0f;
            wasAir = air;
            // mola amortecida: velocidade += (alvo - pos) * k - c * vel, com alvo em 0
            sqV += (-170f * sq - 13f * sqV) * dt;
            // The clamp keeps a large sqV from driving the scale negative or flipping it. Stretch
            // is held to -0.6 and squash to 1.1.
            sq = Mathf.Clamp(sq + sqV * dt, -0.6f, 1.1f);

            // a pose deitada entra e sai aos poucos
            if (pose == Down) downT = Mathf.MoveTowards(downT, 1f, dt * 4f);
            else downT = Mathf.MoveTowards(downT, 0f, dt * 6f);

            // At 6.5 m/s the run blend reaches its full value. This fwd value scales the stride,
            // lean, bob and bank.
            float fwd = Mathf.Clamp01(moveSpeed / 6.5f);
            bool runPose = !air && pose == Idle && fwd > 0.05f;

            // banking nas curvas: inclina para o lado da curva
            bank = Mathf.Lerp(bank, runPose ? Mathf.Clamp(-yawRate * 0.035f * fwd, -14f, 14f) : 0f, 1f - Mathf.Exp(-dt * 8f));

            // The lying tilt is applied outside the yaw, so the figure falls along its own facing.
            // The run lean and bank are applied in local space after it.
            Quaternion rot = Quaternion.Euler(-82f * downT, yaw + spin, 0f)
                              * Quaternion.Euler(runPose ? accLean * 0.5f + 4f * fwd : 0f, 0f, bank);
            // The stun wobble is a circular ±10 degree tilt applied in world space on top of the
            // body rotation.
            if (stunT > 0f) rot = Quaternion.Euler(Mathf.Sin(now * 7f) * 10f, 0f, Mathf.Cos(now * 7f) * 10f) * rot;
            // golpe recebido: o corpo tomba no sentido do empurrão
            if (hitT > 0f)
            {
                // This pulse peaks early and fades out. At hitT 0.5, k = sin(pi/2) * 0.8 = 0.8.
                float k = Mathf.Sin(hitT * Mathf.PI) * (0.6f + 0.4f * hitT);
                // The tilt axis is perpendicular to both the push and up, so the body tips toward
                // hitDir. A push that is pure up or down leaves no axis, and no tilt is applied.
                Vector3 up = Vector3.Cross(Vector3.up, hitDir);
                if (up.sqrMagnitude > 0.0001f) rot = Quaternion.AngleAxis(24f * hitPow * k, up.normalized) * rot;
            }
            // vitória: o eixo roda uma vez no meio da comemoração, leve o suficiente para não virar tontura
            if (pose == Cheer && cheerKind == 1)
            {
                // Over a 2.4 s cycle, the spin happens in the 30% window between 55% and 85%.
                float cy = Mathf.Repeat(now / 2.4f, 1f);
                if (cy > 0.55f && cy < 0.85f)
                    rot = Quaternion.Euler(0f, Mathf.SmoothStep(0f, 360f, (cy - 0.55f) / 0.3f), 0f) * rot;
            }
            // Stuns and hits snap straight to the target rotation, so a fast wobble is not dulled
            // by smoothing. Other poses ease in.
            holder.localRotation = stunT > 0f || hitT > 0f
                ? rot
                : Quaternion.Slerp(holder.localRotation, rot, 1f - Mathf.Exp(-dt * 16f));

            float cheerY = 0f;
            if (pose == Cheer)
            {
                // cadência do pulo conforme o estilo de comemoração
                float rate = cheerKind == 2 ? 7f : 6f;
                cheerY = Mathf.Abs(Mathf.Sin(now * rate)) * (cheerKind == 1 ? 0.22f : 0.38f);
                // ao tocar o chão no fim do pulo, comprime como quem acabou de soltar a mola
                if (prevHop > 0.03f && cheerY <= 0.03f) sq = Mathf.Max(sq, 0.35f);
                cheerHop = cheerY;
            }
            else cheerHop = Mathf.MoveTowards(cheerHop, 0f, dt * 3f);
            prevHop = cheerY;

            holder.localPosition = new Vector3(0f, cheerHop + downT * 0.25f, 0f);
            // squash&stretch: escala eleva em volume quando comprime em altura
            float ss = sq;
            // Height shrinks by 20% per unit of sq while width grows by 16%, which roughly keeps
            // the volume.
            holder.localScale = new Vector3(baseScale * (1f + 0.16f * ss), baseScale * (1f - 0.2f * ss), baseScale * (1f + 0.16f * ss));

            // anel da equipe fica no próprio eixo, então não pode herdar o squash nem o banking
            if (ring != null) ring.localRotation = Quaternion.Euler(0f, now * 30f, 0f);
            // The flash pops the scale up by flashT*0.9. At the default 0.12 s it starts about 11%
            // larger.
            if (flashT > 0f) { flashT -= dt; holder.localScale *= 1f + Mathf.Max(0f, flashT) * 0.9f; }

            CharacterModel m = model;
            // Without a hips bone the per-limb pose is skipped, but placement, squash and ring
            // still run.
            if (m == null || m.hips == null) return;

            // Cadence rises with speed, from 7 rad/s up to 15.5 rad/s at full fwd.
            if (runPose) walk += dt * (7f + 8.5f * fwd);
            float s = Mathf.Sin(walk);
            // curva de potência: levanta rápido perto do neutro e segura o bastante no pico,
            // passada mais nítida e de mais amplitude, sem explodir na escala humana
            float sp = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 0.8f);
            float breathe = Mathf.Sin(now * 2.2f);
            // a amplitude da passada sobe com o fwd
            float legAmp = Mathf.Lerp(18f, 50f, fwd), armAmp = Mathf.Lerp(16f, 56f, fwd);
            float bob = runPose ? (Mathf.Cos(walk * 2f) * 0.5f + 0.5f) * 0.075f * fwd : 0f;
            float sag = pose == Sad ? -0.05f : 0f;

            // quadril: balanço lateral da passada, respiração, sobe e desce e o caimento da tristeza
            m.hips.localPosition = Vector3.Lerp(m.hips.localPosition,
                new Vector3(runPose ? s * 0.03f * fwd : 0f, m.hipsY + breathe * 0.015f + bob + sag, 0f),
                1f - Mathf.Exp(-dt * 20f));
            // poeira dos passos na corrida
            if (runPose && fwd > 0.6f && !air)
            {
                stepDust -= dt;
                // Dust is only spawned near the peak of the stride, when |sin| > 0.92, and then at
                // most once every 0.22 s.
                if (stepDust <= 0f && Mathf.Abs(s) > 0.92f) { stepDust = 0.22f; Dust(2); }
            }

            Quaternion legL, legR, armL, armR, torso, headRot;
            if (air && pose != Down)
            {
                // ph goes from 0 while rising at 3 m/s to 1 while falling at 5 m/s. It blends a
                // tucked jump pose into a spread fall pose.
                float ph = Mathf.InverseLerp(3f, -5f, upV);
                legL = Quaternion.Slerp(Quaternion.Euler(-62f, 0f, -4f), Quaternion.Euler(-18f, 0f, -9f), ph);
                legR = Quaternion.Slerp(Quaternion.Euler(-22f, 0f, 4f), Quaternion.Euler(8f, 0f, 9f), ph);
                armL = Quaternion.Slerp(Quaternion.Euler(-150f, 0f, -22f), Quaternion.Euler(-95f, 0f, -62f), ph);
                armR = Quaternion.Slerp(Quaternion.Euler(-135f, 0f, 22f), Quaternion.Euler(-95f, 0f, 62f), ph);
                torso = Quaternion.Euler(Mathf.Lerp(-8f, 6f, ph), 0f, 0f);
                headRot = Quaternion.Euler(Mathf.Lerp(-10f, 6f, ph), 0f, 0f);
                // com arma, o braço direito fica a meio caminho da guarda
                if (weaponId >= 0)
                    armR = Quaternion.Slerp(armR, Quaternion.Euler(-60f, 0f, 20f), 0.5f);
            }
            else if (pose == Cheer)
            {
                // cheerKind is 0, 1 or 2. Kind 2 falls to default, and kind 1 also gets the spin
                // and the lower hop above.
                switch (cheerKind)
                {
                    // braços alternando no alto
                    case 0:
                    {
                        float talk = Mathf.Sin(now * 12f);
                        armL = Quaternion.Euler(talk > 0f ? -175f : -70f, 0f, -16f);
                        armR = Quaternion.Euler(talk > 0f ? -70f : -175f, 0f, 16f);
                        torso = Quaternion.Euler(-6f, Mathf.Sin(now * 6f) * 8f, 0f);
                        headRot = Quaternion.Euler(-14f, 0f, 0f);
                        break;
                    }
                    // braços na cintura e a cabeça balançando
                    case 1:
                        armL = Quaternion.Euler(-95f, 0f, -70f);
                        armR = Quaternion.Euler(-95f, 0f, 70f);
                        torso = Quaternion.Euler(-4f, 0f, 0f);
                        headRot = Quaternion.Euler(-12f, 0f, Mathf.Sin(now * 3f) * 8f);
                        break;
                    // jabs altos com o torso balançando
                    default:
                    {
                        float jab = Mathf.Sin(now * 5f) * 22f;
                        armL = Quaternion.Euler(-165f, 0f, -14f + jab);
                        armR = Quaternion.Euler(-165f, 0f, 14f + jab);
                        torso = Quaternion.Euler(-5f, 0f, -jab * 0.3f);
                        headRot = Quaternion.Euler(-10f, 0f, -jab * 0.4f);
                        break;
                    }
                }
                // pernas saltitando em abdução leve
                float hop = Mathf.Max(0f, Mathf.Sin(now * 6f));
                legL = Quaternion.Euler(-hop * 30f, 0f, -4f);
                legR = Quaternion.Euler(-(1f - hop) * 12f, 0f, 4f);
            }
            else if (pose == Sad)
            {
                float breathe2 = Mathf.Sin(now * 1.3f);
                legL = Quaternion.Euler(4f, 0f, -2f);
                legR = Quaternion.Euler(-2f, 0f, 2f);
                armL = Quaternion.Euler(10f, 0f, -2f);
                armR = Quaternion.Euler(10f, 0f, 2f);
                torso = Quaternion.Euler(18f + breathe2 * 3f, 0f, 0f);
                headRot = Quaternion.Euler(30f, Mathf.Sin(now * 0.9f) * 14f, 0f);
            }
            else if (pose == Down)
            {
                // deitado: braços abertos e cabeça virada de lado
                legL = Quaternion.Euler(10f, 0f, -12f);
                legR = Quaternion.Euler(-6f, 0f, 14f);
                armL = Quaternion.Euler(-160f, 0f, -40f);
                armR = Quaternion.Euler(-150f, 0f, 46f);
                torso = Quaternion.identity;
                headRot = Quaternion.Euler(-14f, 30f, 0f);
            }
            else
            {
                float amp = runPose ? 1f : 0f;
                legL = Quaternion.Euler(sp * legAmp * amp + (runPose ? -6f * fwd : 0f), 0f, -2f);
                legR = Quaternion.Euler(-sp * legAmp * amp + (runPose ? -6f * fwd : 0f), 0f, 2f);
                armL = Quaternion.Euler(-sp * armAmp * amp - 12f * fwd, 0f, -6f - 8f * fwd);
                armR = Quaternion.Euler(sp * armAmp * amp - 12f * fwd, 0f, 6f + 8f * fwd);

                // torso com yaw da passada, cabeça que vagueia quando parado
                float sway = -s * 10f * fwd * amp;
                torso = Quaternion.Euler(6f * fwd + breathe * (1f - fwd) + Mathf.Clamp(accLean, -4f, 8f) * 0.5f, sway, s * 3f * fwd * amp);
                float idleWander = Mathf.Sin(now * 0.5f) * 10f * (1f - fwd) + Mathf.Sin(now * 0.23f + 1f) * 6f * (1f - fwd);
                headRot = Quaternion.Euler(-3f - 3f * fwd + Mathf.Sin(now * 0.7f) * 2f, idleWander - sway * 0.8f, 0f);

                // carregando o cesto, os dois braços seguram a carga
                if (carryShown > 0)
                {
                    torso = Quaternion.Euler(14f + 5f * fwd, sway * 0.5f, 0f);
                    armL = Quaternion.Euler(-30f + sp * 8f * amp, 0f, -18f);
                    armR = Quaternion.Euler(-30f - sp * 8f * amp, 0f, 18f);
                }
                else if (weaponId >= 0)
                {
                    // com arma, o braço direito fica erguido à frente
                    armR = Quaternion.Euler(-35f + sp * 12f * amp, 0f, 10f);
                }

                if (stunT > 0f)
                {
                    headRot = Quaternion.Euler(18f, Mathf.Sin(now * 9f) * 25f, Mathf.Cos(now * 9f) * 12f);
                    armL = Quaternion.Euler(-20f, 0f, -35f);
                    armR = Quaternion.Euler(-20f, 0f, 35f);
                }
            }

            // golpe recebido: cabeça e torso jogados para trás, braços abrem
            if (hitT > 0f && pose != Down)
            {
                float k2 = Mathf.Sin(hitT * Mathf.PI);
                headRot = Quaternion.Euler(-22f * k2 * hitPow, 0f, 0f) * headRot;
                torso = Quaternion.Euler(-12f * k2 * hitPow, 0f, 0f) * torso;
                armL = Quaternion.Slerp(armL, Quaternion.Euler(-60f, 0f, -55f), k2 * 0.7f);
                armR = Quaternion.Slerp(armR, Quaternion.Euler(-60f, 0f, 55f), k2 * 0.7f);
            }

            // gestos por cima da pose, com o torso acompanhando o golpe
            if (swingT >= 0f && pose != Down)
            {
                float k = swingT;
                // A swing splits into phases: wind-up over 0–35%, strike over 35–65% and recovery
                // over 70–100%.
                float prep = Mathf.Clamp01(k / 0.35f);
                float strike = Mathf.Clamp01((k - 0.35f) / 0.3f);
                float recover = Mathf.Clamp01((k - 0.7f) / 0.3f);
                switch (swingStyle)
                {
                    // jab: um braço soca, o outro fica na guarda; alterna a cada golpe
                    case SwPunch:
                    {
                        Quaternion punch = Quaternion.Euler(Mathf.Lerp(-40f, -95f, strike) + recover * 40f, 0f, 0f);
                        Quaternion guard = Quaternion.Euler(-70f, 0f, punchSide == 0 ? 20f : -20f);
                        // punchSide 0 punches with the right arm. Swing flips punchSide before
                        // each punch, so the arms alternate.
                        if (punchSide == 0) { armR = punch; armL = guard; } else { armL = punch; armR = guard; }
                        torso = Quaternion.Euler(4f, (punchSide == 0 ? -1f : 1f) * 22f * strike * (1f - recover), 0f);
                        break;
                    }
                    // espada, corte descendente diagonal de cima para baixo
                    case SwSlash:
                    {
                        armR = Quaternion.Euler(Mathf.Lerp(-150f, -60f, strike) + recover * 20f,
                            Mathf.Lerp(-40f, 50f, strike), Mathf.Lerp(40f, -20f, strike));
                        armL = Quaternion.Euler(-40f, 0f, -20f);
                        torso = Quaternion.Euler(6f, Mathf.Lerp(30f, -35f, strike) * (1f - recover), 0f);
                        break;
                    }
                    // martelo, sobe alto com guard espelhado e cai como batida de tambor
                    case SwHeavy:
                    {
                        float raise = Mathf.Lerp(0f, -175f, prep);
                        // Until the strike starts, the arms hold the raised wind-up. After that
                        // they drop from -175 to -20 degrees.
                        float pound = strike > 0f ? Mathf.Lerp(-175f, -20f, strike) : raise;
                        armR = Quaternion.Euler(pound + recover * 10f, 0f, 8f);
                        armL = Quaternion.Euler(pound + recover * 10f, 0f, -8f);
                        torso = Quaternion.Euler(Mathf.Lerp(-12f, 22f, strike) * (1f - recover), 0f, 0f);
                        // The squash fires only in the first frame after swingT crosses 0.6,
                        // assuming a progress step under 0.05.
                        if (k > 0.6f && k - 0.05f < 0.6f) sq = Mathf.Max(sq, 0.8f);
                        break;
                    }
                    // tiro, braço estendido à frente com um recuo curto
                    case SwShoot:
                    {
                        armR = Quaternion.Euler(-92f + Mathf.Sin(strike * Mathf.PI) * 18f, 0f, 4f);
                        armL = Quaternion.Euler(-80f, 0f, -24f);
                        torso = Quaternion.Euler(-Mathf.Sin(strike * Mathf.PI) * 6f, 0f, 0f);
                        break;
                    }
                    // cajado, dois braços erguidos que descem para a frente
                    case SwCast:
                    {
                        armR = Quaternion.Euler(Mathf.Lerp(-120f, -88f, strike), 0f, 18f);
                        armL = Quaternion.Euler(Mathf.Lerp(-120f, -88f, strike), 0f, -18f);
                        torso = Quaternion.Euler(-8f * (1f - strike), 0f, 0f);
                        break;
                    }
                    // arremesso, o braço direito vem de cima para a frente
                    case SwThrow:
                    {
                        armR = Quaternion.Euler(Mathf.Lerp(-170f, -40f, strike), 0f, 6f);
                        armL = Quaternion.Euler(-50f, 0f, -14f);
                        torso = Quaternion.Euler(Mathf.Lerp(-10f, 14f, strike) * (1f - recover), 0f, 0f);
                        break;
                    }
                }
            }

            // a articulação entra na pose em várias frames e chega sem engessar a mola de squash
            float a = 1f - Mathf.Exp(-dt * (swingT >= 0f || hitT > 0f ? 30f : air ? 14f : 18f));
            if (m.legL != null) m.legL.localRotation = Quaternion.Slerp(m.legL.localRotation, legL, a);
            if (m.legR != null) m.legR.localRotation = Quaternion.Slerp(m.legR.localRotation, legR, a);
            if (m.armL != null) m.armL.localRotation = Quaternion.Slerp(m.armL.localRotation, armL, a);
            if (m.armR != null) m.armR.localRotation = Quaternion.Slerp(m.armR.localRotation, armR, a);
            if (m.torso != null) m.torso.localRotation = Quaternion.Slerp(m.torso.localRotation, torso, a);
            if (m.head != null) m.head.localRotation = Quaternion.Slerp(m.head.localRotation, headRot, a);
            if (m.scarf != null)
                m.scarf.localRotation = Quaternion.Euler(-20f + Mathf.Sin(now * 5f) * 10f, Mathf.Sin(now * 3f) * 20f, 0f);
        }

        /// Impacto ao tocar o chão, capturado como evento, sem depender do sinal do upV.
        public void Land() { sq = Mathf.Max(sq, 0.9f); sqV = 0f; Dust(5); }

        float stepDust;
        float prevHop;

        void Dust(int n)
        {
            if (root == null) return;
            Fx.Burst(root.position + Vector3.up * 0.08f, new Color(0.86f, 0.82f, 0.74f),
                n, 2.2f, 0.09f, 0.35f, 4f, 0.4f);
        }
    }
}
