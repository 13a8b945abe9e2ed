using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Grimório (id 2, o Invocador): páginas que disparam magia à distância, a runa que explode no
    /// chão (RuneMine), o selo que afasta quem chega perto e o buraco negro (BlackHole) que puxa e
    /// esmaga. O livro abre e fecha sozinho na mão (GrimoireFold).
    /// </summary>
    public class Grimoire : Weapon
    {
        const float RuneR = 2.6f;      // raio da RuneMine
        const float HoleR = 8.5f;      // alcance do puxão do BlackHole

        public override string Name => "Grimório";
        public override string Description => "Invocador: páginas que disparam magia à distância, uma runa que explode no chão, um selo que afasta quem chega perto e um buraco negro que puxa e esmaga.";
        public override Color FxColor => new Color(0.7f, 0.42f, 1f);
        public override string[] AbilityNames => new[] { "Páginas Sombrias", "Runa Explosiva", "Selo de Repulsão", "Buraco Negro" };
        public override string UltDesc => "Buraco Negro: abre um buraco negro no ponto mirado que puxa os inimigos por 2,6 s, ferindo sem parar, e colapsa numa explosão.";
        protected override string OwnDesc(int i) => i == 0
            ? "Marca uma runa no chão que explode logo depois, ferindo e lançando quem estiver perto."
            : "Recua e ergue um selo que empurra para longe todos em volta.";
        public override float[] CooldownMax => new[] { 6f, 8f };
        protected override float OwnArea(int i) => i == 0 ? RuneR : 0f;
        public override float UltArea => HoleR;
        public override float UltAreaRange => 14f;
        public override float MoveSpeed => 6.7f;
        public override float MaxHp => 195f;
        public override float PreferredRange => 7f;

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            // ModelGrade picks cover and trim colours; golden overrides both.
            int g = ModelGrade;
            Color cover = golden ? Gold : g >= 3 ? VoxelFactory.Hex("4a1f6e") : VoxelFactory.Hex("3a1a5a");
            Color page = VoxelFactory.Hex("efe6cf");
            Color trim = golden ? VoxelFactory.Hex("fff1a8") : g >= 2 ? VoxelFactory.Hex("e8c46a") : VoxelFactory.Hex("8a8e98");
            Transform book = VoxelFactory.Pivot(socket, new Vector3(0f, -0.08f, 0.16f), "Grimorio");
            var fold = book.gameObject.AddComponent<GrimoireFold>();
            // As duas metades giram na lombada (x = 0).
            fold.halfL = VoxelFactory.Pivot(book, Vector3.zero, "MetadeE");
            fold.halfR = VoxelFactory.Pivot(book, Vector3.zero, "MetadeD");
            // s = −1 and +1 build the left and right halves as mirror images about the spine.
            for (int s = -1; s <= 1; s += 2)
            {
                Transform half = s < 0 ? fold.halfL : fold.halfR;
                VoxelFactory.Cube(half, new Vector3(s * 0.12f, 0f, 0f), new Vector3(0.24f, 0.025f, 0.32f), cover, false, false, true);
                VoxelFactory.Cube(half, new Vector3(s * 0.115f, 0.02f, 0f), new Vector3(0.22f, 0.02f, 0.3f), page, false, false, true);
                // The trim sits at the outer edge of each cover, which spans 0 to 0.24 from the
                // spine.
                VoxelFactory.Cube(half, new Vector3(s * 0.235f, 0f, 0f), new Vector3(0.012f, 0.03f, 0.33f), trim, false, false, true);
            }
            fold.gem = VoxelFactory.Pivot(book, new Vector3(0f, 0.03f, -0.17f), "Gema");
            // Turning 45° on two axes stands the cube on a corner as a diamond.
            VoxelFactory.Cube(fold.gem, Vector3.zero, new Vector3(0.05f, 0.05f, 0.05f), FxColor, true, false, false).transform.localRotation = Quaternion.Euler(45f, 0f, 45f);
            // Runa flutuando sobre as páginas e as linhas escritas (só com o livro aberto).
            fold.circle = VoxelFactory.Pivot(book, new Vector3(0f, 0.14f, 0f), "Circulo");
            for (int i = 0; i < 10; i++)
            {
                // Ten marks at radius 0.13. The −a + 90° yaw lays each mark's long x side along
                // the tangent of the circle.
                float a = i * Mathf.PI * 2f / 10f;
                VoxelFactory.Cube(fold.circle, new Vector3(Mathf.Cos(a) * 0.13f, 0f, Mathf.Sin(a) * 0.13f), new Vector3(0.03f, 0.008f, 0.012f), FxColor, true, false, false)
                    .transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }
            fold.script = VoxelFactory.Pivot(book, new Vector3(0f, 0.035f, 0f), "Escrita");
            for (int s = -1; s <= 1; s += 2)
                for (int l = 0; l < 4; l++)
                    VoxelFactory.Cube(fold.script, new Vector3(s * 0.11f, 0f, 0.09f - l * 0.06f), new Vector3(0.14f, 0.004f, 0.012f), VoxelFactory.Hex("5a3a7a"), true, false, false);
        }

        Vector3 Hand(Vector3 dir) => Pos + Vector3.up * 1.3f + dir * 0.7f;

        void Bolt(Vector3 from, Vector3 dir, float dmg, float size)
        {
            // NextStyle is static, so it is set right before each Spawn.
            Projectile.NextStyle = ProjStyle.Glyph;
            Projectile.Spawn(owner, from, dir * 20f, 0.4f, H(dmg, 0.12f), 3f, FxColor, size, 0.7f);
        }

        // Páginas Sombrias: duas páginas e, no terceiro golpe, um leque de três.
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAimAssist(12f, 25f);
            owner.actionMove = 0.55f;
            // Steps start at 0, so step 2 is the third hit and fires the fan.
            bool fin = step == 2;
            // Step 1 mirrors the arm and torso yaw, so the strikes alternate sides.
            owner.Pose(new Vector3(-95f, step == 1 ? -25f : 25f, 0f), new Vector3(-70f, 20f, 0f), new Vector3(-4f, step == 1 ? 15f : -15f, 0f), 45f);
            yield return W(fin ? 0.14f : 0.08f);
            Vector3 o = Hand(dir);
            if (fin)
            {
                // Bolts go out at −12°, 0° and +12°. At 5.5 each, the fan can deal 16.5 against 7
                // for a single page.
                for (int s = -1; s <= 1; s++) Bolt(o, Quaternion.Euler(0f, s * 12f, 0f) * dir, 5.5f, 0.4f);
                Sfx.Play(Snd.DarkMagic, 0.7f, 1.1f, 0.06f);
            }
            else
            {
                Bolt(o, dir, 7f, 0.32f);
                Sfx.Play(Snd.Zap, 0.6f, 1.3f, 0.06f);
            }
            Fx.Magic(0, CastFront(dir), dir, 0.5f, 0.25f, FxColor);
            yield return W(fin ? 0.3f : 0.18f);
        }

        // Runa Explosiva: a runa acende no ponto mirado e explode no fim do pavio.
        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            // When CastTarget returns true, the aim follows owner.facing instead of the locked
            // direction.
            if (CastTarget(12f, 12f, 7f, out Vector3 p)) dir = owner.facing;
            // The point is dropped onto the ground so the rune lies on the floor.
            p.y = SupGround(p);
            ShotCast(dir, p, RuneR, 0.8f, 0.8f);
            owner.Pose(StaffCastArmR, StaffCastArmL, StaffCastTorso, 40f);
            Sfx.Play(Snd.Rune, 0.7f, 1f);
            yield return W(0.2f);
            // The mine appears 0.2 s into the cast, after the pose and sound.
            RuneMine.Spawn(owner, p, FxColor);
            yield return W(0.2f);
        }

        // Selo de Repulsão: recua e empurra para longe quem estiver em volta.
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            // The backward dash lasts 0.18 s, the same as the wait below. The repulsion therefore
            // fires at the end of the retreat, centred on the new Pos.
            owner.Dash(-dir * 12f, 0.18f);
            owner.Pose(new Vector3(-150f, 20f, 0f), new Vector3(-150f, -20f, 0f), new Vector3(-10f, 0f, 0f), 50f);
            yield return W(0.18f);
            // The 3.6 radius matches the shockwave drawn below.
            Combat.Radial(owner, Pos, 3.6f, H(8f, 0.4f, 3f, true), 15f);
            Fx.Magic(0, Pos + Vector3.up * 0.1f, dir, 1.6f, 0.5f, FxColor);
            Fx.Shockwave(Pos, 3.6f, FxColor, 0.4f);
            Sfx.Play(Snd.Vortex, 0.6f, 1.3f);
            yield return W(0.22f);
        }

        // Buraco Negro: o livro se abre para o alto e o buraco nasce no ponto mirado.
        protected override IEnumerator Ultimate()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            if (CastTarget(14f, 14f, 8f, out Vector3 p)) dir = owner.facing;
            p.y = SupGround(p);
            ShotCast(dir, p, HoleR, 3f, 1.2f);
            owner.Pose(new Vector3(-170f, 10f, 0f), new Vector3(-170f, -10f, 0f), new Vector3(-20f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 0.8f, 0.9f);
            Fx.Pillar(Pos, FxColor, 6f, 0.8f, 0.5f);
            yield return W(0.4f);
            // The hole opens only after the 0.4 s wind-up. The caster stays rooted (actionMove 0)
            // through the whole cast.
            BlackHole.Spawn(owner, p, FxColor);
            yield return W(0.3f);
        }
    }
}
