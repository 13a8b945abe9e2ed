using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// Bestas Duplas: virotes alternados / Rajada de Fogo / Tiro do Vendaval / Armadilha de Rede.
    /// Uma besta em cada mão; a ultimate termina numa flecha de fogo e trovão.
    public class Crossbow : Weapon
    {
        public override string Name => "Bestas Duplas";
        public override string Description => "Duas bestas, uma em cada mão: virotes alternados e, no terceiro tiro, as duas juntas soltam uma super flecha. Rajada de três tiros de fogo, um salto para trás com um super tiro de vento e uma barragem que termina numa flecha de fogo e trovão.";
        public override Color FxColor => new Color(0.55f, 0.95f, 0.45f);
        public override string[] AbilityNames => new[] { "Virote Perfurante", "Rajada de Fogo", "Tiro do Vendaval", "Barragem Pesada" };
        public override string UltDesc => "Barragem Pesada: quatro saraivadas de virotes retas na frente e, no fim, uma super flecha de fogo envolta num trovão gigante que segue reto e explode no primeiro inimigo que tocar, atordoando quem estiver em volta.";
        public override float[] CooldownMax => new[] { 5f, 6f };
        public override float MoveSpeed => 6.9f;     // Leve
        public override float MaxHp => 210f;
        // Flechas retas pedem distância.
        public override float PreferredRange => 9f;

        const float NetR = 4.2f;
        const float CannonLen = 24f;
        static readonly string[] pool = { "Rajada de Fogo", "Tiro do Vendaval", "Armadilha de Rede" };
        static readonly float[] poolCd = { 5f, 6f, 10f };
        static readonly Color FireC = new(1f, 0.5f, 0.15f);
        static readonly Color WindC = new(0.78f, 1f, 0.88f);
        static readonly Color StormC = new(0.6f, 0.85f, 1f);
        static readonly Color DivineC = new(1f, 0.92f, 0.62f);       // ouro claro
        static readonly Color DivineWind = new(0.55f, 1f, 0.88f);    // turquesa de flecha divina

        protected override int OwnCount => 3;
        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 2)];
        protected override string OwnDesc(int i)
        {
            switch (i)
            {
                case 1: return "Salta para trás e dispara um super tiro de vento que atravessa tudo em linha e empurra longe.";
                case 2: return "Dispara uma rede grande que voa em arco, puxa os inimigos para o meio, prende e deixa lentos.";
                default: return "Três tiros rápidos de fogo que explodem ao acertar e queimam.";
            }
        }
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 2)];
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 2) return Net();
            if (i == 1) return Skill2();
            return Skill1();
        }
        protected override float OwnArea(int i) => i == 2 ? NetR : 0f;          // círculo da rede (verde)
        protected override float OwnAreaRange(int i) => 13f;                    // ela voa até ~13

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            BuildBow(socket, golden);
        }

        public override void BuildOffhand(Transform socketL, bool golden)
        {
            if (socketL != null) BuildBow(socketL, golden);
        }

        void BuildBow(Transform socket, bool golden)
        {
            var wood = golden ? Gold : VoxelFactory.Hex("6b4a2f");
            var steel = golden ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("8a8e98");
            var steelDark = Color.Lerp(steel, Color.black, 0.3f);
            var glow = golden ? VoxelFactory.Hex("fff1a8") : (ModelGrade >= 3 ? VoxelFactory.Hex("e8c46a") : steelDark);
            var t = VoxelFactory.Pivot(socket, Vector3.zero, "Crossbow");
            // Segura vertical: cabo, arco na horizontal embaixo e o trilho ao lado do cabo.
            t.localScale = Vector3.one * 0.85f;
            VoxelFactory.Cube(t, new Vector3(0f, -0.2f, 0.08f), new Vector3(0.1f, 0.62f, 0.1f), wood, false, false, true);  // cabo
            VoxelFactory.Cube(t, new Vector3(0f, -0.46f, 0.08f), new Vector3(0.66f, 0.06f, 0.07f), steel, false, false, true); // arco reto
            VoxelFactory.Cube(t, new Vector3(0f, -0.46f, 0.08f), new Vector3(0.13f, 0.08f, 0.11f), VoxelFactory.Hex("3a2418"), false, false, true); // miolo escuro
            // Pontas do arco: cada perna tombada, com um acento na ponta.
            foreach (float s in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(t, new Vector3(s * 0.36f, -0.41f, 0.08f), new Vector3(0.08f, 0.1f, 0.06f), steel, false, false, true).transform.localRotation = Quaternion.Euler(0f, 0f, s * 25f); // perna tombada
                if (ModelGrade >= 1) VoxelFactory.Cube(t, new Vector3(s * 0.395f, -0.37f, 0.08f), new Vector3(0.04f, 0.04f, 0.075f), glow, false, false, true); // acento na ponta
                if (ModelGrade >= 4) VoxelFactory.Cube(t, new Vector3(s * 0.2f, -0.46f, 0.117f), new Vector3(0.16f, 0.012f, 0.004f), FxColor, true, false, true); // friso de luz
            }
            VoxelFactory.Cube(t, new Vector3(0f, -0.36f, 0.08f), new Vector3(0.7f, 0.012f, 0.012f), Color.white, false, false, true); // corda
            // Trilho: friso de luz nas qualidades altas, madeira com ponteira de aço nas baixas.
            if (ModelGrade >= 2) VoxelFactory.Cube(t, new Vector3(0f, -0.36f, 0.14f), new Vector3(0.03f, 0.42f, 0.03f), FxColor, true, false, true);
            else
            {
                VoxelFactory.Cube(t, new Vector3(0f, -0.34f, 0.14f), new Vector3(0.025f, 0.38f, 0.025f), VoxelFactory.Hex("c8a070"), false, false, true);
                VoxelFactory.Cube(t, new Vector3(0f, -0.545f, 0.14f), new Vector3(0.035f, 0.05f, 0.035f), steelDark, false, false, true);
            }
            VoxelFactory.Cube(t, new Vector3(0f, 0.08f, 0.03f), new Vector3(0.09f, 0.12f, 0.14f), wood, false, false, true); // coronha
            VoxelFactory.Cube(t, new Vector3(0f, -0.06f, 0f), new Vector3(0.03f, 0.06f, 0.04f), steel, false, false, true);
            if (ModelGrade >= 1) // argolas de ferro no cabo
                for (int j = 0; j < 2; j++)
                    VoxelFactory.Cube(t, new Vector3(0f, -0.05f - j * 0.26f, 0.08f), new Vector3(0.112f, 0.025f, 0.112f), steelDark, false, false, true);
            if (ModelGrade >= 3) // 2 montantes + tirante de luz
            {
                foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(t, new Vector3(s * 0.052f, -0.18f, 0.08f), new Vector3(0.006f, 0.42f, 0.025f), glow, false, false, true);
                VoxelFactory.Cube(t, new Vector3(0f, 0.145f, 0.03f), new Vector3(0.04f, 0.012f, 0.06f), FxColor, true, false, true);
            }
            if (ModelGrade >= 4) // acento no gatilho
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0.145f), new Vector3(0.02f, 0.03f, 0.03f), glow, false, false, true);
        }

        Vector3 Muzzle(Vector3 dir) => Pos + Vector3.up * 1.2f + dir * 0.8f;


        void Bolt(Vector3 dir, float dmg, float speed = 46f)
        {
            var o = Muzzle(dir);
            Projectile.NextStyle = ProjStyle.Arrow;               // seta verde
            Projectile.Spawn(owner, o, dir * speed, 0.3f, H(dmg, 0.2f, 0f, true), 8f, FxColor, 0.2f, 0.8f);
            Fx.Sparks(o, dir, Color.white, 5, 10f, 0.4f, 0.12f);  // faísca do disparo
        }

        // Ponta da besta de cada mão: deslocada para o lado da mão que atira.
        Vector3 HandMuzzle(bool left, Vector3 dir)
        {
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            return Pos + Vector3.up * 1.2f + dir * 0.8f + side * (left ? -0.33f : 0.33f);
        }

        protected override IEnumerator Basic(int step)
        {
            var dir = LockAim();
            // Base: segura com uma mão só, alternando as mãos
            owner.actionMove = 0.5f;
            if (step < 2)
            {
                bool left = step == 1;
                var sPrep = new Vector3(-90f, left ? 8 : -8, 0);
                var sRest = new Vector3(-45, 0, left ? 20 : -20);  // pra frente e pra cima: a ponta fica bem visível
                // Arma, solta o virote e dá o coice.
                owner.Pose(left ? sRest : sPrep, left ? sPrep : sRest, new Vector3(0, left ? -15 : 15, 0), 60f); // armar
                yield return W(0.06f);
                var o = HandMuzzle(left, dir);
                Projectile.NextStyle = ProjStyle.Arrow;             // seta
                Projectile.Spawn(owner, o, dir * 46f, 0.3f, H(7f, 0.2f, 0f, true), 8f, FxColor, 0.2f, 0.8f); // virote
                Fx.Sparks(o, dir, Color.white, 5, 10f, 0.4f, 0.12f); // faísca na ponta
                Sfx.Play(Snd.BowShot, left ? 0.8f : 0.9f, left ? 1.05f : 0.85f); // segunda corda um tom acima
                var sKick = new Vector3(-100 - 4, left ? 8 : -8, 0); // coice: sobe mais 4°
                owner.Pose(left ? sRest : sKick, left ? sKick : sRest, new Vector3(-6, left ? -15 : 15, 0), 70f); // solta e sobe de novo
                yield return W(0.16f);
            }
            else // 3º tiro: as duas bestas juntas soltam uma super flecha que atravessa tudo e segue
            {
                owner.actionMove = 0.25f;
                owner.superArmor = true;   // não desmonta no meio do disparo
                owner.Pose(new Vector3(-90f, -6, 0), new Vector3(-90f, 6, 0), new Vector3(6, 0, 0), 60f); // armar as duas
                // Carga: fagulhas de luz puxadas para a ponta das bestas.
                var core = Pos + Vector3.up * 1.2f + dir * 0.9f;
                for (int k = 0; k < 6; k++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        var r = Random.onUnitSphere * 1.1f;
                        Fx.Mote(core + r, -r * 5f, Color.white, FxColor, 0.12f, 0.2f, 0f);
                    }
                    yield return W(0.03f);
                }
                core = Pos + Vector3.up * 1.2f + dir * 0.9f;      // ponta das bestas na mira
                Combat.Line(owner, Pos, dir, 18f, 0.9f, H(15f, 0.4f, 2f, true), 12f, null);
                owner.StartCoroutine(SuperArrow(core, dir, 18f));
                Fx.Burst(core, FxColor, 16, 6f, 0.13f, 0.35f, 0f, 0.6f);
                Fx.Sparks(core, dir, Color.white, 10, 16f, 0.35f, 0.18f);
                Sfx.Play(Snd.BowShot, 1f, 0.7f);
                Fx.Shake(0.18f, 0.1f);
                owner.Pose(new Vector3(-100 - 12, -6, 0), new Vector3(-100 - 12, 6, 0), new Vector3(-10, 0, 0), 70f); // coice das duas juntas
                owner.superArmor = false;
                yield return W(0.3f);
            }
        }

        // Super flecha visual: voa reta girando, deixa rastro de luz e estoura no fim.
        IEnumerator SuperArrow(Vector3 from, Vector3 dir, float range)
        {
            var go = new GameObject("SuperArrow");
            Object.Destroy(go, 1.2f);
            var t = go.transform;
            t.position = from;
            t.rotation = Quaternion.LookRotation(dir);
            var wood = golden ? Gold : VoxelFactory.Hex("c8a070");
            VoxelFactory.Cube(t, new Vector3(0, 0, -0.35f), new Vector3(0.08f, 0.08f, 1.5f), wood, false, false, true); // miolo claro da haste
            VoxelFactory.Cube(t, new Vector3(0, 0, -0.35f), new Vector3(0.04f, 0.04f, 1.52f), FxColor, true, false, true); // friso atravessado, na cor da arma
            VoxelFactory.Cube(t, new Vector3(0, 0, 0.48f), new Vector3(0.26f, 0.08f, 0.22f), Color.white, true, false, true); // ponta branca
            VoxelFactory.Cube(t, new Vector3(0, 0, 0.62f), new Vector3(0.14f, 0.07f, 0.14f), Color.white, true, false, true);
            VoxelFactory.Cube(t, new Vector3(0, 0, 0.72f), new Vector3(0.06f, 0.06f, 0.08f), FxColor, true, false, true);
            foreach (float s in new[] { -1f, 1f })    // penas gigantes
            {
                VoxelFactory.Cube(t, new Vector3(s * 0.12f, 0, -1.0f), new Vector3(0.16f, 0.03f, 0.3f), FxColor, true, false, true);
                VoxelFactory.Cube(t, new Vector3(0, s * 0.12f, -1.0f), new Vector3(0.03f, 0.16f, 0.3f), FxColor, true, false, true);
            }
            float travelled = 0f, spin = 0f;
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            while (travelled < range)
            {
                float step = 62f * Time.deltaTime;
                travelled += step;
                spin += Time.deltaTime * 1400f;
                var pos = from + dir * travelled;
                t.position = pos;
                t.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0, 0, spin); // e gira
                float a = spin * Mathf.Deg2Rad * 0.6f;                                    // e traz luz girando
                var sw = (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * 0.35f;
                Fx.Mote(pos - dir * 0.8f, -dir * 2f, Color.white, FxColor, 0.16f, 0.25f, 0f);     // coluna branca + o veio da cor
                Fx.Mote(pos - dir * 0.4f + sw, -dir * 1f, FxColor, Color.white, 0.09f, 0.3f, 0f); // traz luz de um lado
                Fx.Mote(pos - dir * 0.4f - sw, -dir * 1f, FxColor, Color.white, 0.09f, 0.3f, 0f); // e do outro
                yield return null;
            }
            var end = from + dir * range;         // estouro no fim do alcance
            Fx.Burst(end, FxColor, 20, 8f, 0.15f, 0.45f, 0f, 0.6f);
            Fx.Ring(end, 1.4f, Color.white, 24, 8f, 0f, 0.3f, 0.45f);
            Object.Destroy(go);
        }

        protected override IEnumerator Skill1() // Rajada de Fogo: 3 tiros rápidos de fogo que explodem
        {
            var dir = LockAim();
            owner.actionMove = 0.35f;
            ShotCast(dir, null, 0f, 0f, 0.8f);
            const int n = 3;
            for (int s = 0; s < n; s++)
            {
                // Repuxada ágil, o virote de fogo chiando na corda e o coice pra lá
                owner.Pose(new Vector3(-90, 0, 0), new Vector3(-85, 30, 0), new Vector3(-5, 15, 0), 60f);
                var o = Muzzle(dir);
                // Spreads the three shots across a fan: s - 1 gives -1, 0 and +1, so the bolts
                // leave at -4°, 0° and +4° around the aim.
                var d = Quaternion.Euler(0, (s - 1) * 4f, 0) * dir;
                Projectile.NextStyle = ProjStyle.Fire;              // fogo
                var p = Projectile.Spawn(owner, o, d * 40f, 0.4f, H(7f, 0.15f, 0f, false), 5f, FireC, 0.45f, 0.6f);
                Fx.Burst(o, FireC, 12, 6f, 0.15f, 0.3f, -1f, 0.6f);
                Fx.Sparks(o, d, new Color(1f, 0.85f, 0.4f), 8, 14f, 0.5f, 0.15f); // faísca do disparo
                Sfx.Play(Snd.BowShot, 1f, 0.7f + s * 0.1f);
                Fx.Shake(0.12f, 0.06f);
                // The explosion follows the projectile itself, so it keeps working while the skill
                // loop goes on to the next shot.
                RunSide(FireBoom(p, o));
                yield return W(0.05f);
                owner.Pose(new Vector3(-75, 0, 0), new Vector3(-65, 30, 0), new Vector3(-12, 15, 0), 60f);
                yield return W(0.09f);
            }
            yield return W(0.12f);
        }

        IEnumerator FireBoom(Projectile p, Vector3 o)
        {
            float t = 0f; float trail = 0f;
            var last = o;
            // Stops when the projectile is gone or after 0.6 s, whichever comes first; "last"
            // keeps the last position seen, so the blast lands where the bolt vanished, or at the
            // muzzle if it never existed.
            while (t < 0.6f && p != null)
            {
                last = p.transform.position;
                t += Time.deltaTime;
                trail -= Time.deltaTime;
                if (trail <= 0f) { trail = 0.03f; Fx.Mote(last, Vector3.up * 0.6f, new Color(1f, 0.9f, 0.5f), FireC, 0.3f, 0.22f, -1f); } // brasa
                yield return null;
            }
            Fx.Burst(last, FireC, 26, 8f, 0.2f, 0.55f, -2f, 0.6f);
            Fx.Ring(last, 0.4f, new Color(1f, 0.8f, 0.3f), 26, 9f, 0.15f, 0.22f, 0.35f);
            Fx.Pillar(last, FireC, 3f, 1.2f, 0.3f);
            Sfx.Play(Snd.Explosion, 0.8f, 1.1f);
            Fx.Shake(0.2f, 0.1f);
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            // Radial fills "hit" with everyone it reached, so only those fighters start a burn.
            Combat.Radial(owner, last, 3f, H(8f, 0.3f, 3f, true), 9f, hit);
            foreach (var e in hit)
                if (e != null && e.IsAlive)
                    RunSide(Burn(e));
        }

        IEnumerator Burn(Fighter e)
        {
            // Five ticks 0.5 s apart, for 8 damage over about 2.5 s; the loop stops early if the
            // target dies or is destroyed.
            for (int k = 0; k < 5 && e != null && e.IsAlive; k++)
            {
                yield return W(0.5f);
                // Checked again after the wait, because the target can die or be destroyed during
                // those 0.5 s.
                if (e == null || !e.IsAlive) yield break;
                HitOne(e, H(1.6f, 0f, 0f, false), Vector3.zero);
                Fx.Mote(e.transform.position + Vector3.up * Random.Range(0.4f, 1.6f), Vector3.up * 1.4f, new Color(1f, 0.9f, 0.5f), FireC, 0.12f, 0.45f, -1f);
            }
        }

        protected override IEnumerator Skill2() // Tiro do Vendaval: super tiro atravessa + empurrão
        {
            var dir = LockAim();
            // The invulnerability lasts 0.4 s, longer than the 0.25 s backward dash, so the jump
            // cannot be interrupted by a hit.
            owner.invuln = 0.4f;
            owner.Dash(-dir * 20f, 0.25f);   // salta pra trás
            owner.Pose(new Vector3(-60, 0, 0), new Vector3(-60, 0, 0), new Vector3(40, 0, 0), 50f);
            Sfx.Play(Snd.Dash, 0.8f, 1.2f);
            Fx.Ring(Pos, 0.4f, WindC, 24, 8f, 0.2f, 0.2f, 0.35f);
            yield return W(0.2f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-90, 0, 0), new Vector3(-88, 30, 0), new Vector3(-8, 15, 0), 50f); // armar com calma
            ShotCast(dir, null, 0f, 0f, 0.95f);
            // Vento puxado para a ponta da besta antes do tiro.
            var o = Muzzle(dir);
            var upWind = Vector3.Cross(Vector3.up, dir).normalized;
            for (int k = 0; k < 14; k++)
            {
                var gp = (upWind * Random.Range(-1f, 1f) + Vector3.up * Random.Range(-0.8f, 0.8f) + dir * Random.Range(0.5f, 1.6f)).normalized * 1.6f;
                Fx.Mote(o + gp, -gp * 7f, Color.white, WindC, 0.09f, 0.2f, 0f);
            }
            yield return W(0.16f);
            // The muzzle is read again because the dash moved the owner during the charge, and the
            // shot has to leave from where the crossbow is now.
            o = Muzzle(dir);
            const float len = 24f;
            // The damage line starts at Pos and not at the muzzle, so enemies pressed against the
            // body are also inside the 24 m.
            Combat.Line(owner, Pos, dir, len, 1.5f, H(22f, 0.45f, 1.5f, true), 18f, null);
            Fx.Shot(0, o, dir, len, new Color(0.55f, 1f, 0.8f), 1.25f, 0.4f);
            Fx.Sparks(o, dir, Color.white, 10, 20f, 0.25f, 0.12f);
            Fx.Shake(0.45f, 0.18f);
            Sfx.Play(Snd.BowShot, 1f, 0.6f);
            Sfx.Play(Snd.Bolt, 0.6f, 1.3f);
            // Second backward recoil, smaller than the initial jump: 7 units over 0.1 s.
            owner.Dash(-dir * 7f, 0.1f);
            yield return W(0.25f);
        }

        IEnumerator Net() // Armadilha de Rede: arco grande da rede, verde no ar, puxa pro meio e prende
        {
            var dir = LockAim();
            Vector3 target;
            // Auto-mira do tiro: segue o inimigo na mira e joga na reta da frente
            if (CastTarget(13f, 0f, 8f, out target)) dir = owner.facing;

            // Lança a rede inclinada (faz um pequeno arco de alcance curto)
            owner.actionMove = 0.2f;
            owner.Pose(new Vector3(-100, 10, 0), new Vector3(-95, 35, 0), new Vector3(-8, 15, 0), 40f); // recua o corpo pra empurrar a ponta pra frente

            ShotCast(dir, target, NetR, 1f, 0.75f);
            yield return W(0.14f);
            owner.Pose(new Vector3(-90 + 12, 0, 0), new Vector3(-90 + 16, 30, 0), new Vector3(4, 10, 0), 70f);
            owner.Dash(-dir * 3f, 0.08f);
            Sfx.Play(Snd.BowShot, 0.9f, 0.8f);
            // Lança a rede: um arco de teia girando entre a besta e o alvo.
            var fromY = Muzzle(dir);
            const int webN = 8;
            for (int s = 1; s <= webN; s++)
            {
                float t = s / (float)webN;
                // Lerp from the muzzle to the target plus a sine hump: at t = 0.5 the net is 2.2
                // above the straight line, and back on it at t = 1.
                var c = Vector3.Lerp(fromY, target + Vector3.up * 0.5f, t) + Vector3.up * Mathf.Sin(t * Mathf.PI) * 2.2f;
                // The radius grows with t², so the net stays closed most of the way and opens at
                // the end: at t = 0.5 it is only 25% of the path between 0.25 and 2.52.
                float R = Mathf.Lerp(0.25f, NetR * 0.6f, t * t);
                for (int r = 0; r < 6; r++)
                    Fx.Mote(c + Quaternion.Euler(0, r * 60f + s * 15f, 0) * Vector3.forward * R, Vector3.zero, Color.white, FxColor, 0.09f, 0.12f, 0f); // teia verde
                yield return W(0.025f);
            }
            // A rede explode no chão: raios em roda, anéis expandindo e a neblina verde.
            var tg = target + Vector3.up * 0.08f;
            for (int r = 0; r < 10; r++)
            {
                float a = r / 10f * Mathf.PI * 2f;
                Fx.Lightning(tg, tg + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * NetR, Color.white, 0.05f, 2, 3.5f);
            }
            for (int i = 1; i <= 3; i++) Fx.Ring(target, NetR * i / 3f, i == 3 ? FxColor : Color.white, 14 + i * 8, 0, 0.08f, 0.07f, 3.5f);
            Fx.Burst(target + Vector3.up * 0.3f, Color.white, 16, 6f, 0.1f, 0.5f, 10f, 0.8f, FxColor);
            Fx.Magic(1, target, dir, NetR, 1.2f, FxColor);     // neblina verde cai e some
            Fx.Impact(target, Vector3.up, FxColor, 0.8f, 0);
            // NetSync.Local scopes this shockwave to the local effects context.
            using (NetSync.Local()) Fx.Shockwave(target, NetR, Color.white, 0.6f);
            // The pull runs on the side and starts before the damage and the slow, which are
            // applied right away over the same radius NetR.
            RunSide(NetPull(target));
            Combat.Radial(owner, target, NetR, H(7f, 1.4f, 0f, false), 0f, null);
            // -0.55 on movement for 4.5 s: a slow of 55%, not a full hold.
            DebuffEnemies(target, NetR, Fighter.BuffStat.Move, -0.55f, 4.5f); // prende/lenta
            Sfx.Play(Snd.BowShot, 0.9f, 0.85f);
            Sfx.Play(Snd.Splash, 0.6f, 1.3f);
            yield return W(0.22f);
        }

        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Only the kit skill with this exact name gets its own animation; returning null
            // leaves the rest to the default handling.
            if (k != null && k.name == "Dança das Flechas") return ArrowDance(k);
            return null;
        }
        IEnumerator ArrowDance(KitSkill k)
        {
            var c = k.color ?? FxColor;
            var dir = LockAim();
            var drift = Combat.Flat(owner.cmd.move);               // em movimento, a dança segue a direção do passo
            // 0.04 equals 0.2²: only a move input stronger than 0.2 replaces the aim direction.
            if (drift.sqrMagnitude > 0.04f) dir = drift.normalized;
            owner.facing = dir;
            owner.actionMove = 0f;
            owner.invuln = Mathf.Max(owner.invuln, 0.4f);          // i-frames curtos: não dá pra apanhar girando
            owner.vy = 6.5f;
            // k.size / 0.5 sets the dash strength; with size 0.5 the dash is 1 unit per the Dash
            // call, over the 0.5 s of the spin.
            owner.Dash(dir * (k.size / 0.5f), 0.5f);               // gira pulando
            Sfx.Play(Snd.Dash, 0.9f, 1.15f);
            Fx.Burst(Pos + Vector3.up * 0.1f, VoxelFactory.Hex("e8e2d0"), 10, 4f, 0.1f, 0.4f, 2f, 0.6f); // poeira de arranque
            Fx.Ring(Pos, 0.3f, c, 18, 5f, 0.1f, 0.14f, 0.3f);
            float dur = 0.5f, t = 0f, fx = 0f, spin = 0f;
            int op = 0;
            while (t < dur)
            {
                t += Time.deltaTime;
                var u = t / dur;                                   // 0→1: os tiros ficam mais rápidos ao longo do giro
                owner.Pose(new Vector3(-90, 70, 0), new Vector3(-90, -70, 0), new Vector3(360f * (t / 0.5f), 0, 0), 140f); // braços abertos, girando
                if (Random.value < 0.5f) Fx.Afterimage(owner.model, c, 0.15f, 0.5f, 0.7f); // rastro, de vez em quando
                if (t >= fx)
                {
                    // The interval between volleys falls from 0.07 s to 0.045 s along the spin,
                    // and the angle step rises from 35° to 58°, so the wheel speeds up.
                    fx += Mathf.Lerp(0.07f, 0.045f, u);
                    spin += Mathf.Lerp(35f, 58f, u);               // cada disparo avança o ângulo da roda
                    var wp = Pos + Vector3.up * 1f;
                    for (int j = 0; j < 2; j++)               // as duas bestas giram e atiram
                    {
                        // The two crossbows fire 180° apart, one on each side of the wheel.
                        var d = Quaternion.Euler(0, spin + j * 180f, 0) * dir;
                        Projectile.NextStyle = ProjStyle.Arrow;      // seta
                        Projectile.Spawn(owner, wp + d * 0.5f, d * k.speed, 0.28f, H(k.dmg, 0.12f, 0f, false), 3f, c, 0.28f, 0.5f);
                        using (NetSync.Local()) Fx.Mote(wp + d * 0.6f, d * 4f, Color.white, c, 0.08f, 0.15f, 0f); // lampejo a cada disparo
                    }
                    // op++ returns the value before incrementing, so the sound plays on volleys 0,
                    // 2, 4…; op % 4 varies the pitch a little between them.
                    if (op++ % 2 == 0) Sfx.Play(Snd.BowShot, 0.55f, 1.25f + op % 4 * 0.05f); // corda a cada dois disparos
                }
                yield return null;
            }
            owner.StopDash();
            owner.Pose(new Vector3(-90, 60, 0), new Vector3(-90, -60, 0), new Vector3(20, 0, 0), 90f);
            // Ponto final: roda cheia de flechas em volta do pouso
            var c0 = Pos;
            // 12 arrows base, plus 4 for each count above 2: count 4 gives 20. Counts of 2 or less
            // stay at 12.
            int n = 12 + Mathf.Max(0, k.count - 2) * 4;
            for (int i = 0; i < n; i++)
            {
                // Evenly spaced angles: with n = 12, one arrow every 30°.
                var d = Quaternion.Euler(0, i * 360f / n, 0) * dir;
                Projectile.NextStyle = ProjStyle.Arrow;         // flechas da roda
                Projectile.Spawn(owner, c0 + Vector3.up * 0.9f + d * 0.6f, d * (k.speed * 0.9f), 0.3f, H(k.dmg * 1.2f, 0.2f, 1f, false), 4f, c, 0.3f, 0.45f);
            }
            Fx.Ring(c0, 0.4f, c, 36, 10f, 0.15f, 0.2f, 0.35f);
            Fx.Ring(c0, 0.3f, Color.white, 24, 7f, 0.6f, 0.12f, 0.3f);
            using (NetSync.Local()) Fx.Shockwave(c0, 3.5f, c, 0.6f);
            Fx.Burst(c0, VoxelFactory.Hex("e8e2d0"), 8, 4f, 0.1f, 0.35f, 4f, 0.6f); // poeira do pouso
            Sfx.Play(Snd.BowShot, 0.9f, 0.9f);
            Sfx.Play(Snd.Bolt, 0.5f, 1.3f);
            Fx.Shake(0.2f, 0.1f);
            yield return W(0.18f);
        }

        // Puxão curto da rede pro centro (não puxa jogadores remotos nem chefes)
        IEnumerator NetPull(Vector3 c)
        {
            float t = 0f;
            while (t < 0.35f && owner != null)
            {
                t += Time.deltaTime;
                foreach (var e in Combat.Enemies(owner))
                {
                    // Remote players, bosses and dead or null fighters are never pulled.
                    if (e == null || !e.IsAlive || e.remotePlayer || e.isBoss) continue;
                    var v = Combat.Flat(c - e.transform.position);
                    float dd = v.magnitude;
                    // Pulls only inside the net radius plus the body and outside 0.6, so whoever
                    // is already in the middle does not shake. Strength is dd × 4, capped at 12:
                    // at 2 m away it is 8.
                    if (dd < NetR + e.bodyRadius && dd > 0.6f) e.AddPull(v / dd * Mathf.Min(12f, dd * 4f));
                }
                yield return null;
            }
        }

        // === Ultimate: rajada de flechas + super flecha elétrica ===
        protected override void UltIntroPose() // levanta as duas bestas pra frente e acende a aura nas mãos
        {
            owner.Pose(new Vector3(-82, 22, 0), new Vector3(-82, -22, 0), new Vector3(-6, 0, 0), 60f);
            // 3.6 s of aura, independent of the pose; BowAura also stops if the owner dies or
            // loses the model.
            RunSide(BowAura(3.6f));
        }
        // Aura nas mãos durante a abertura da ulti: luz suave subindo de cada besta. Cor neutra de propósito.
        IEnumerator BowAura(float secs)
        {
            float t = 0f, fx = 0f;
            Color soft = new Color(0.8f, 0.95f, 1f);
            Color w = Color.white;
            while (t < secs && owner != null && owner.IsAlive && owner.model != null)
            {
                // Unscaled time keeps the aura running even when the game's time scale is changed
                // during the ultimate.
                float dtU = Time.unscaledDeltaTime;   // tempo sem escala, como os outros efeitos da ulti
                t += dtU;
                fx -= dtU;
                // Emits only every 0.035 s; the other frames just wait, so the amount of particles
                // does not depend on the frame rate.
                if (fx > 0f) { yield return null; continue; }
                fx = 0.035f;
                for (int h = 0; h < 2; h++)
                {
                    var sk = h == 0 ? owner.model.weaponSocket : owner.model.weaponSocketL;
                    // Either socket may be missing, for example without a second weapon in the
                    // left hand; then only that hand is skipped.
                    if (sk == null) continue;
                    var c = sk.position + sk.forward * 0.25f;
                    using (NetSync.Local())
                    {
                        Fx.Mote(c + Random.insideUnitSphere * 0.32f, Vector3.up * Random.Range(0.6f, 1.6f) + Random.insideUnitSphere * 0.3f, w, soft, Random.Range(0.07f, 0.13f), 0.45f, -0.6f);
                        if (Random.value < 0.35f) Fx.Mote(c + Random.insideUnitSphere * 0.15f, Random.onUnitSphere * 1.4f, w, FxColor, 0.05f, 0.25f, 0f);
                    }
                    // E de vez em quando um brilho, pros braços estarem sempre visíveis de longe.
                    if (Random.value < 0.25f) Fx.GlowAt(c, soft, 3.5f, 1.4f, 0.3f);
                }
                yield return null;
            }
        }
        protected override IEnumerator Ultimate()
        {
            var dir = LockAimAssist(CannonLen, 30f);
            owner.actionMove = 0.1f;
            // Rajada: quatro saraivadas de virotes lado a lado, alternando o deslocamento
            var sideU = Vector3.Cross(Vector3.up, dir).normalized;
            for (int v = 0; v < 4; v++)
            {
                owner.Pose(new Vector3(-90, 0, 0), new Vector3(-85, 30, 0), new Vector3(-5, 15, 0), 60f); // ataque padrão
                for (int g = -3; g <= 3; g++)
                {
                    // Seven parallel lines 0.55 apart; odd volleys move 0.27 to the side to fill
                    // the gaps of the previous one.
                    var off = sideU * (g * 0.55f + (v % 2 == 0 ? 0f : 0.27f)); // saraivadas ímpares deslocadas meio passo
                    var o = Pos + off;
                    // The damage line starts at Pos + off and the beam at the muzzle + off: the
                    // hit does not depend on the drawn position.
                    Combat.Line(owner, o, dir, 22f, 0.7f, H(7f, 0.25f, 0f, true), 6f, null);
                    Weapon.Beam(Muzzle(dir) + off, dir, 22f, g % 2 == 0 ? FxColor : Color.white);
                }
                Sfx.Play(Snd.BowShot, 0.9f, v % 2 == 0 ? 0.85f : 1.05f);
                Fx.Shake(0.3f, 0.1f);
                yield return W(0.22f);
            }
            // Super flecha de fogo e trovão no fim.
            yield return SuperArrow(dir, Pos + dir * 26f);
        }

        IEnumerator SuperArrow(Vector3 dir, Vector3 blastPos)
        {
            // A flecha segue para o ponto do estouro quando ele está longe o bastante.
            var fromD = Combat.Flat(blastPos - Pos);
            // 0.25 equals 0.5²: closer than half a unit the direction would be unreliable, so the
            // original aim is kept.
            if (fromD.sqrMagnitude > 0.25f) dir = fromD.normalized;
            owner.Pose(new Vector3(-95, 0, 0), new Vector3(-95, 40, 0), new Vector3(-12, 20, 0), 60f); // arma os braços pra cima
            var from = Muzzle(dir);
            // Build-up: raios em volta da ponta e brasas
            Sfx.Play(Snd.UltCharge, 0.9f, 1.3f, 0f);
            // Eight iterations of 0.05 s: about 0.4 s of charge before the shot.
            for (float t = 0; t < 0.4f; t += 0.05f)
            {
                Fx.Lightning(from, from + Random.onUnitSphere * 1.3f, StormC, 0.07f, 4, 0.1f);
                Fx.Mote(from + Random.insideUnitSphere * 0.6f, Vector3.zero, new Color(1f, 0.9f, 0.5f), FireC, 0.25f, 0.15f, 0f);
                yield return W(0.05f);
            }
            Fx.Flash(FireC, 0.25f);
            Sfx.Play(Snd.BowShot, 1f, 0.5f);
            owner.Dash(-dir * 6f, 0.1f);
            // Voo reto: explode no primeiro inimigo que tocar ou na distância da mira (entre 4 e 26).
            var pos = from;
            const float TrueSpd = 40f, RangeCap = 26f;
            float travelled = 0f, spd = TrueSpd;
            // The flight distance is limited between 4 and 26; a blast point behind the owner
            // still gives at least 4 forward.
            float max = Mathf.Clamp(Combat.Flat(blastPos - from).magnitude, 4f, RangeCap);
            float fxT = 0f;
            Fighter struck = null;
            while (travelled < max)
            {
                // spd never changes inside the loop; at 40 u/s, the 26 maximum takes 0.65 s.
                float stp = spd * Time.deltaTime;
                pos += dir * stp;
                travelled += stp;
                fxT -= Time.deltaTime;
                if (fxT <= 0f)
                {
                    fxT = 0.03f;
                    Fx.Mote(pos, Vector3.zero, new Color(1f, 0.95f, 0.6f), FireC, 1.0f, 0.12f, 0f);   // núcleo
                    Fx.Mote(pos - dir * 0.8f, -dir * 3f, FireC, new Color(0.9f, 0.3f, 0.1f), 0.6f, 0.3f, -1f); // rastro
                    Fx.Lightning(pos + dir * 1.2f, pos - dir * 3.5f + Random.insideUnitSphere * 0.6f, StormC, 0.28f, 6, 0.12f); // raio paralelo da flecha
                    Fx.Lightning(pos + dir * 1.2f, pos - dir * 3f, Color.white, 0.08f, 4, 0.1f);       // branco por cima
                }
                // Estoura no primeiro corpo que cruzar o caminho.
                foreach (var e in Combat.Enemies(owner))
                    if (e != null && e.IsAlive && Combat.Flat(e.transform.position - pos).magnitude < 1.3f + e.bodyRadius) { struck = e; break; }
                if (struck != null) break;
                yield return null;
            }
            // Explosão + colunas + raios
            var b = pos;
            // Without GameBounds.GroundAt the explosion drops 1.2 from the arrow's height, its
            // height relative to Pos.
            b.y = GameBounds.GroundAt != null ? GameBounds.GroundAt(b.x, b.z) : b.y - 1.2f;
            Fx.Flash(Color.Lerp(FireC, Color.white, 0.3f), 0.6f);
            Fx.Shake(1.1f, 0.4f);
            Sfx.Play(Snd.UltBoom, 1f, 0.9f, 0f);
            Sfx.Play(Snd.Thunder, 1f, 0.8f, 0f);
            Fx.Pillar(b, FireC, 13f, 3f, 0.6f);                  // coluna de fogo
            Fx.Pillar(b, Color.white, 13f, 1.1f, 0.4f);            // núcleo de luz branca
            Fx.Ring(b, 0.5f, FireC, 70, 18f, 0.2f, 0.45f, 0.7f);
            Fx.Ring(b, 0.5f, StormC, 50, 12f, 0.6f, 0.3f, 0.5f);
            Fx.Burst(b + Vector3.up, FireC, 50, 13f, 0.22f, 0.8f, 6f, 1.1f, new Color(0.3f, 0.2f, 0.2f)); // flores de fogo
            Fx.Burst(b + Vector3.up, StormC, 24, 10f, 0.13f, 0.5f, 4f, 0.6f);
            for (int i = 0; i < 8; i++)                          // raios caindo em volta
            {
                var o = Random.insideUnitCircle * 5.5f;
                var p = b + new Vector3(o.x, 0, o.y);
                if (GameBounds.GroundAt != null) p.y = GameBounds.GroundAt(p.x, p.z);
                Fx.Lightning(p + Vector3.up * 20f, p, i % 2 == 0 ? StormC : Color.white, 0.3f, 9, 0.35f);
            }
            var hit = new System.Collections.Generic.HashSet<Fighter>();
            // The damage is applied at the ground point b, not where the arrow stopped in the air.
            Combat.Radial(owner, b, 6f, H(30f, 1.6f, 4f, true), 14f, hit);   // dano centrado no ponto do estouro
            foreach (var e in hit) if (e != null && e.IsAlive)    // aviso em cima de quem apanhou
                    Fx.Text("ATORDOADO!", e.transform.position + Vector3.up * 2.6f, new Color(1f, 0.9f, 0.4f), 0.6f, 1.0f);
            yield return W(0.35f);
        }



        public override string SupremeName => "Flechas Divinas";
        public override string SupremeDesc => "As bestas se enchem de luz e vento mágico por 10 s: cada ataque solta também uma flecha divina gigante que atravessa todos em linha. Quando o tempo acaba, as duas bestas juntam o vento numa última flecha enorme que explode num redemoinho de luz.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 10f;
        // Sinais da Suprema: estado ativo e fase do canhão.
        public override byte SupremeVis => SupremeActive ? (byte)9 : (byte)0;
        byte cnPhase;
        public override byte SupremeVisParam => cnPhase;

        protected override IEnumerator Supreme()
        {
            cnPhase = 0;
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 0.8f);
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-90, -6, 0), new Vector3(-90, 6, 0), new Vector3(4, 0, 0), 40f);
            Sfx.Play(Snd.UltCharge, 0.9f, 1.2f, 0f);
            Sfx.Play(Snd.Wind, 0.7f, 1.1f, 0f);
            var mo = Pos + Vector3.up * 1.2f + owner.facing * 0.9f;
            for (int k = 0; k < 20; k++)   // anel de luz puxado pras bestas
            {
                float a = k / 20f * Mathf.PI * 2f;
                var off = new Vector3(Mathf.Cos(a), Random.Range(-0.4f, 0.8f), Mathf.Sin(a)) * 2.4f;
                Fx.Mote(mo + off, -off * 3.5f + new Vector3(-off.z, 0, off.x) * 3f,
                    k % 2 == 0 ? Color.white : DivineWind, DivineC, 0.12f, 0.45f, 0f);
            }
            yield return W(0.3f);
            // The state is opened with 5 s of margin beyond the duration; CannonLife closes it
            // earlier with EndSupremeState after the finale.
            BeginSupremeState(SupremeDuration + 5f);
            Sfx.Play(Snd.BowShot, 1f, 0.6f, 0f);
            Sfx.Play(Snd.Rune, 0.7f, 1.2f, 0f);
            Fx.Ring(Pos, 0.4f, DivineWind, 56, 14f, 0.6f, 0.3f, 0.6f);
            Fx.Ring(Pos, 0.3f, DivineC, 36, 9f, 1.2f, 0.25f, 0.5f);
            Fx.Burst(mo, Color.white, 20, 7f, 0.12f, 0.5f, 0f, 1f, DivineC);
            Fx.GlowAt(mo, DivineC, 14f, 3f, 0.7f);
            Fx.Shake(0.3f, 0.2f);
            Fx.Banner("FLECHAS DIVINAS", "FLECHAS DE LUZ GIGANTES  •  10 s", DivineC, 1.8f);
            owner.ShowEffect("Flechas Divinas", "cada ataque solta uma flecha divina gigante que atravessa tudo  •  no fim: a flecha enorme", DivineC, SupremeDuration, false);
            // Runs on the side: the Supreme coroutine ends after 0.2 s, while the cannon keeps the
            // 10 s.
            RunSide(CannonLife());
            yield return W(0.2f);
            owner.superArmor = false;
        }

        // A vida do canhão: dura 10 s ou até o fim do estado. Morreu / saiu da arma → encerra sozinho.
        // Senão espera a ação atual terminar e solta a flecha final.
        IEnumerator CannonLife()
        {
            float end = Time.time + SupremeDuration;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive) yield return null;
            // Death, destroyed owner or weapon swap end everything with no final arrow.
            if (owner == null || !owner.IsAlive || !Held)
            {
                cnPhase = 0;
                EndSupremeState();
                yield break;
            }
            var held = owner.weapon;
            float wMax = 0.5f, w = 0f;   // dá uns 0.5 s pro virote antigo terminar
            // Waits at most 0.5 s for the current action of the held weapon; only after that does
            // it force a stop.
            while (held != null && held.Busy && w < wMax) { w += Time.deltaTime; yield return null; }
            if (held != null && held != this && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            RunSupremeAction(CannonFinale());
            while (SupremeActive && Busy) yield return null;
            if (SupremeActive) { cnPhase = 0; EndSupremeState(); }   // ação cancelada → encerra junto
        }

        // Cada ataque básico também solta uma flecha divina gigante (a do 3º tiro é maior).
        protected override void OnBasicStart(int step)
        {
            // cnPhase != 0 means the finale is running; the extra shots are then blocked so they
            // do not overlap it.
            if (!SupremeActive || cnPhase != 0 || owner == null) return;
            // step == 2 is the third basic shot, the double shot, which gets the larger arrow.
            RunSide(CannonShot(SupDir(), finale: step == 2));
        }

        // Flecha divina: núcleo dourado dentro de um feixe turquesa e um anel de luz que sai junto.
        void DivineArrow(Vector3 from, Vector3 dir, float len, float size)
        {
            Fx.Shot(0, from, dir, len, DivineWind, size * 1.5f, 0.5f);
            Fx.Shot(0, from, dir, len, DivineC, size, 0.5f);
            Fx.Burst(from, Color.white, Mathf.RoundToInt(8f + size * 4), 6f, 0.1f, 0.35f, 0f, 1f, DivineWind);
            Fx.Sparks(from, dir, DivineC, 8, 16f, 0.4f, 0.2f);
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            for (int k = 0; k < 10; k++)                            // anel de luz saindo junto
            {
                float a = k / 10f * Mathf.PI * 2f;
                var off = (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * 0.6f * size;
                Fx.Mote(from + off, dir * 9f + Vector3.Cross(dir, off).normalized * 4f + off * 2f,
                    Color.white, DivineWind, 0.1f * size, 0.35f, 0f);
            }
        }

        IEnumerator CannonShot(Vector3 dir, bool finale)
        {
            // 0.2 s on the third shot matches its 6 × 0.03 s charge; 0.07 s matches the 0.06 s of
            // arming on the simple shots.
            yield return W(finale ? 0.2f : 0.07f); // pequeno atraso: sai junto do disparo da besta (mais no 3º tiro)
            if (owner == null || !owner.IsAlive) yield break;
            float pw = SupPower;
            var o = Pos + Vector3.up * 1.2f + dir * 0.9f;
            DivineArrow(o, dir, CannonLen, finale ? 1.6f : 1.15f);
            Fx.GlowAt(o + dir * 6f, DivineC, 12f, finale ? 2.6f : 1.8f, 0.22f);
            Fx.Shake(finale ? 0.3f : 0.14f, 0.1f);
            Sfx.Play(Snd.BowShot, finale ? 1f : 0.8f, finale ? 0.7f : 0.85f, 0.06f);
            Sfx.Play(Snd.Wind, 0.5f, Random.Range(1.2f, 1.4f), 0.06f);
            // The damage scales with SupPower: 9 × pw on normal shots, 15 × pw on the third.
            Combat.Line(owner, Pos, dir, CannonLen, finale ? 2.6f : 1.9f,
                Combat.Hit((finale ? 15f : 9f) * pw, 0.25f, DivineC, 0f, finale, true),
                finale ? 9f : 5f, null);
        }

        IEnumerator CannonFinale()
        {
            if (owner == null) yield break;
            // Phase 1 blocks OnBasicStart and is published through SupremeVisParam.
            cnPhase = 1;
            var dir = LockAim();
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, 2f);
            owner.actionMove = 0f;
            float pw = SupPower;
            owner.Pose(new Vector3(-90, -4, 0), new Vector3(-90, 4, 0), new Vector3(8, 0, 0), 50f);
            Sfx.Play(Snd.UltCharge, 1f, 0.8f, 0f);
            Sfx.Play(Snd.Wind, 0.9f, 0.9f, 0f);
            Fx.SpeedLines(1.2f, DivineC);
            var mo = Pos + Vector3.up * 1.2f + dir * 1f;
            Fx.GlowAt(mo, DivineC, 16f, 4f, 1f);
            Fx.Shot(2, mo, dir, 0f, DivineWind, 1.6f, 0.85f);   // flecha em formação na ponta
            for (int s = 0; s < 6; s++)                                // pulso: luz se recolhendo
            {
                for (int j = 0; j < 8; j++)
                {
                    float a = (j / 8f + s * 0.07f) * Mathf.PI * 2f;
                    var off = new Vector3(Mathf.Cos(a), Random.Range(-0.5f, 0.9f), Mathf.Sin(a)) * 3f;
                    Fx.Mote(mo + off, -off * 3.2f + new Vector3(-off.z, 0, off.x) * 2.5f,
                        Color.white, j % 2 == 0 ? DivineWind : DivineC, 0.13f, 0.32f, 0f);
                }
                yield return W(0.13f);
            }
            // mira na hora do tiro
            dir = LockAim();
            mo = Pos + Vector3.up * 1.2f + dir * 1f;
            // A flecha para no primeiro inimigo à frente (faixa de 1.8 + corpo, até 30).
            float hitD = 30f;
            foreach (var e in Combat.Enemies(owner))
                if (e != null && e.IsAlive)
                {
                    var rel = Combat.Flat(e.transform.position - Pos);
                    float along = Vector3.Dot(rel, dir);
                    // Only those between 0.5 and 30 ahead count; those behind or right on top of
                    // the owner are ignored.
                    if (along < 0.5f || along > 30f) continue;
                    // Perpendicular distance from the aim line smaller than 1.8 plus the body; the
                    // smallest "along" wins, so the arrow stops at the nearest.
                    if ((rel - dir * along).magnitude < 1.8f + e.bodyRadius && along < hitD) hitD = along;
                }
            DivineArrow(mo, dir, hitD, 3.2f);       // bem maior que a dos ataques
            Fx.Shake(0.7f, 0.25f);
            Sfx.Play(Snd.BowShot, 1f, 0.45f, 0f);
            Sfx.Play(Snd.Thunder, 0.6f, 1.3f, 0f);
            owner.Dash(-dir * 8f, 0.15f);            // coice
            Combat.Line(owner, Pos, dir, hitD, 3.2f, Combat.Hit(28f * pw, 0.4f, DivineC, 2f, true, true), 10f, null);
            // The wait imitates a speed of 72 u/s: at the full 30 it is about 0.42 s; the 0.05
            // floor covers very close targets.
            yield return W(Mathf.Max(0.05f, hitD / 72f));   // tempo da flecha chegar na ponta
            // Uses the current Pos, which already moved with the 8-unit recoil dash, so the blast
            // point moves along with it.
            var blast = Pos + dir * hitD;
            blast.y = Weapon.SupGround(blast);
            Fx.HitStop(0.06f, 0.04f);
            Fx.Shake(1.3f, 0.5f);
            Sfx.Play(Snd.UltBoom, 1f, 1f, 0f);
            Sfx.Play(Snd.Explosion, 0.8f, 0.9f, 0f);
            Sfx.Play(Snd.Wind, 1f, 0.8f, 0f);
            Fx.Pillar(blast, DivineC, 18f, 4f, 0.7f);
            Fx.Shockwave(blast, 9.1f, DivineWind, 2f);
            Fx.Ring(blast, 0.5f, DivineWind, 70, 20f, 0.3f, 0.45f, 0.7f);
            Fx.Ring(blast, 0.3f, DivineC, 44, 12f, 1.4f, 0.35f, 0.6f);
            Fx.Burst(blast + Vector3.up, Color.white, 40, 14f, 0.16f, 0.8f, 2f, 1f, DivineC);
            Fx.GlowAt(blast + Vector3.up * 1.5f, DivineC, 22f, 4.5f, 0.9f);
            for (int po = 0; po < 48; po++)              // espiral de luz para o céu
            {
                // po % 12 divides the 48 points into 4 turns of 12, each turn rising 0.35 and
                // opening 0.45 per point.
                float a = po * 0.52f; float rr = 0.6f + (po % 12) * 0.45f;
                var p = blast + new Vector3(Mathf.Cos(a) * rr, 0.3f + (po % 12) * 0.35f, Mathf.Sin(a) * rr);
                var tangent = new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a));
                Fx.Mote(p, tangent * 9f + Vector3.up * Random.Range(5f, 9f), po % 3 == 0 ? Color.white : DivineWind, DivineC, 0.15f, 0.8f, 0f);
            }
            Combat.Radial(owner, blast, 6.5f, Combat.Hit(45f * pw, 0.7f, DivineC, 6f, true, true), 18f, null);
            yield return W(0.4f);
            cnPhase = 0;
            EndSupremeState();
            owner.superArmor = false;
            owner.Pose(new Vector3(-45, 0, -20), new Vector3(-45, 0, 20), new Vector3(0, 0, 0), 30f);
            yield return W(0.25f);
        }
    }
}
