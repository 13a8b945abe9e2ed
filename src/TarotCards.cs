/*
 * Weapon for a card-throwing character. BuildModel builds a five-card fan with hold and glow
 * components, and four coroutines drive the basic attack and three abilities. Each coroutine poses
 * the owner, waits with W through a wind-up, then spawns projectiles or radial hits and effects.
 * The Wheel skill picks one of three outcomes at random, while the Tower and the ultimate snap
 * their target to the ground and strike after a short fall delay.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Cartas Arcanas (id 17, a Cartomante): cartas afiadas à distância, a Roda da Fortuna que
    /// sorteia uma carta, a Torre que cai no ponto mirado e os Arcanos Maiores, uma chuva de
    /// cartas gigantes. O leque fica de lado na mão (TarotHold) e respira (TarotFanFx).
    /// </summary>
    public class TarotCards : Weapon
    {
        /// <summary>
        /// Radius of the Tower strike, also reported as the second skill's area.
        /// </summary>
        const float TowerR = 3.2f;
        /// <summary>
        /// Radius of the ultimate's final blast; the seven falling cards land within 80% of it.
        /// </summary>
        const float ArcanaR = 6.5f;
        // Cartas de ArcanaCardFx: 1 A Força, 2 A Roda, 4 A Estrela, 5 A Torre, 6 O Mundo.
        const int Strength = 1, Wheel = 2, Star = 4, Tower = 5, World = 6;

        public override string Name => "Cartas Arcanas";
        public override string Description => "Cartomante: cartas afiadas à distância, a Roda da Fortuna que sorteia uma carta, a Torre que desaba no ponto mirado e os Arcanos Maiores que chovem cartas gigantes.";
        public override Color FxColor => new Color(0.87f, 0.66f, 1f);
        public override string[] AbilityNames => new[] { "Cartas Cortantes", "Roda da Fortuna", "A Torre", "Arcanos Maiores" };
        public override string UltDesc => "Arcanos Maiores: sete cartas gigantes caem em volta do ponto mirado, cada uma explodindo onde cai, e no fim O Mundo esmaga a área inteira.";
        /// <summary>
        /// Index 0 gets the Wheel of Fortune text; any other index gets the Tower text.
        /// </summary>
        protected override string OwnDesc(int i) => i == 0
            ? "Tira uma carta ao acaso: A Estrela cura, A Força dá +25% de dano por 6 s e A Torre explode em volta."
            : "A carta da Torre desaba no ponto mirado, ferindo e lançando quem estiver embaixo.";
        public override float[] CooldownMax => new[] { 7f, 9f };
        /// <summary>
        /// Only the Tower (index 1) reports an area.
        /// </summary>
        protected override float OwnArea(int i) => i == 1 ? TowerR : 0f;
        public override float UltArea => ArcanaR;
        public override float UltAreaRange => 14f;
        public override float MoveSpeed => 6.9f;
        public override float MaxHp => 200f;
        public override float PreferredRange => 6.5f;

        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            Transform fan = VoxelFactory.Pivot(socket, new Vector3(0f, -0.05f, 0.08f), "Leque");
            fan.gameObject.AddComponent<TarotHold>().side = 1f;
            var fx = fan.gameObject.AddComponent<TarotFanFx>();
            Color back = golden ? Gold : VoxelFactory.Hex("3a2a6a");
            Color face = VoxelFactory.Hex("f4ecd8");
            // The trim is pale gold on golden models, warmer gold from model grade 2, and lavender
            // otherwise.
            Color trim = golden ? VoxelFactory.Hex("fff1a8") : ModelGrade >= 2 ? VoxelFactory.Hex("e8c46a") : VoxelFactory.Hex("c8b8e8");
            for (int i = 0; i < 5; i++)
            {
                // Each card sits 0.004 further along -z, so the overlapping cards stack in a fixed
                // order.
                Transform card = VoxelFactory.Pivot(fan, new Vector3(0f, 0f, i * -0.004f), "Carta");
                // Cards fan out at -28, -14, 0, 14 and 28 degrees around the middle card.
                card.localRotation = Quaternion.Euler(0f, 0f, (i - 2) * 14f);
                VoxelFactory.Cube(card, new Vector3(0f, 0.11f, 0f), new Vector3(0.1f, 0.16f, 0.006f), back, false, false, true);
                // The face is a slightly smaller plate just in front of the back, leaving a
                // colored border.
                VoxelFactory.Cube(card, new Vector3(0f, 0.11f, -0.004f), new Vector3(0.084f, 0.144f, 0.003f), face, false, false, true);
                VoxelFactory.Cube(card, new Vector3(0f, 0.11f, -0.006f), new Vector3(0.03f, 0.03f, 0.002f), trim, true, false, false);
                fx.cards.Add(card);
                fx.glows.Add(VoxelFactory.Cube(card, new Vector3(0f, 0.2f, -0.007f), new Vector3(0.02f, 0.02f, 0.002f), FxColor, true, false, false).transform);
            }
            // Called after the loop so the fan effect receives all five cards and glows.
            fx.Setup(ModelGrade, FxColor, golden);
        }

        void Card(Vector3 from, Vector3 dir, float dmg)
        {
            Projectile.NextStyle = ProjStyle.Card;
            // Cards fly at 24 units per second along dir.
            Projectile.Spawn(owner, from, dir * 24f, 0.4f, H(dmg, 0.12f), 3f, FxColor, 0.3f, 0.6f);
        }

        // Cartas Cortantes: uma carta por golpe e um leque de três no fim.
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAimAssist(10f, 25f);
            owner.actionMove = 0.55f;
            // Step 2 is the combo finisher, with a slower wind-up and recovery and three cards.
            bool fin = step == 2;
            owner.Pose(new Vector3(-100f, step == 1 ? -40f : 30f, 0f), new Vector3(-30f, 10f, -10f), new Vector3(-4f, step == 1 ? 25f : -20f, 0f), 55f);
            yield return W(fin ? 0.12f : 0.07f);
            // Cards spawn 1.3 up and 0.6 ahead of the owner.
            Vector3 o = Pos + Vector3.up * 1.3f + dir * 0.6f;
            // Three cards at -10, 0 and +10 degrees deal 5 each, 15 in total, against 6.5 for a
            // single card.
            if (fin) for (int s = -1; s <= 1; s++) Card(o, Quaternion.Euler(0f, s * 10f, 0f) * dir, 5f);
            else Card(o, dir, 6.5f);
            Sfx.Play(Snd.Slash, 0.5f, fin ? 1.3f : 1.6f, 0.06f);
            yield return W(fin ? 0.28f : 0.16f);
        }

        // Roda da Fortuna: a carta sorteada decide o efeito.
        protected override IEnumerator Skill1()
        {
            owner.actionMove = 0.3f;
            owner.Pose(new Vector3(-160f, 10f, 0f), new Vector3(-40f, 0f, -20f), new Vector3(-8f, 0f, 0f), 40f);
            // The Wheel card shows for 0.45 s before the draw.
            Fx.ArcanaCard(Pos + Vector3.up * 2.6f, ArcanaCardFx.BigBase + Wheel, 0.5f);
            Sfx.Play(Snd.Rune, 0.6f, 1.2f);
            yield return W(0.45f);
            // Integer Random.Range excludes the upper bound, so 0, 1 and 2 each come up a third of
            // the time: Star heals, Strength buffs, Tower explodes.
            int roll = Random.Range(0, 3);
            int card = roll == 0 ? Star : roll == 1 ? Strength : Tower;
            Fx.ArcanaCard(Pos + Vector3.up * 2.6f, ArcanaCardFx.BigBase + card, 1.1f);
            Fx.Text(ArcanaCardFx.Names[card], Pos + Vector3.up * 3.4f, FxColor, 0.9f, 1.2f);
            // Heals 14% of maximum health, scaled by HealMul.
            if (roll == 0) owner.Heal(owner.maxHp * 0.14f * HealMul);
            else if (roll == 1) owner.Buff(Fighter.BuffStat.Damage, 0.25f, 6f, ArcanaCardFx.Names[card], FxColor);
            else
            {
                Combat.Radial(owner, Pos, 3.6f, H(13f, 0.4f, 3f, true), 10f);
                Fx.Shockwave(Pos, 3.6f, FxColor, 0.4f);
                Sfx.Play(Snd.Explosion, 0.7f, 1.1f);
            }
            yield return W(0.15f);
        }

        // A Torre: a carta desaba do alto no ponto mirado.
        protected override IEnumerator Skill2()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.2f;
            // When CastTarget returns true, the aim switches to the owner's facing; otherwise the
            // locked aim is kept.
            if (CastTarget(12f, 12f, 7f, out Vector3 p)) dir = owner.facing;
            // The target point is snapped to ground height before the strike.
            p.y = SupGround(p);
            ShotCast(dir, p, TowerR, 0.7f, 0.8f);
            owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-40f, 0f, -20f), new Vector3(-12f, 0f, 0f), 45f);
            Fx.ArcanaCard(p + Vector3.up * 3.5f, ArcanaCardFx.BigBase + Tower, 0.6f);
            // Damage lands 0.35 s after the card appears, as it falls.
            yield return W(0.35f);
            Combat.Radial(owner, p, TowerR, H(16f, 0.5f, 5f, true), 10f);
            Fx.Pillar(p, FxColor, 7f, 1.4f, 0.4f);
            Fx.Shockwave(p, TowerR, FxColor, 0.4f);
            Fx.Shake(0.3f, 0.15f);
            Sfx.Play(Snd.WallSlam, 0.8f, 1f);
            yield return W(0.15f);
        }

        // Arcanos Maiores: sete cartas caem em volta do ponto e O Mundo fecha no centro.
        protected override IEnumerator Ultimate()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            if (CastTarget(14f, 14f, 8f, out Vector3 p)) dir = owner.facing;
            p.y = SupGround(p);
            ShotCast(dir, p, ArcanaR, 2f, 1.2f);
            owner.Pose(new Vector3(-170f, 20f, 0f), new Vector3(-170f, -20f, 0f), new Vector3(-18f, 0f, 0f), 35f);
            Sfx.Play(Snd.UltCharge, 0.8f, 1.1f);
            yield return W(0.3f);
            for (int i = 0; i < 7; i++)
            {
                // Offsets are uniform in a disc of 0.8 × 6.5 = 5.2 m.
                Vector2 o = Random.insideUnitCircle * ArcanaR * 0.8f;
                Vector3 at = p + new Vector3(o.x, 0f, o.y);
                at.y = SupGround(at);
                // i % 8 with i from 0 to 6 uses card faces 0 to 6 in order, one per drop.
                Fx.ArcanaCard(at + Vector3.up * 2f, ArcanaCardFx.BigBase + i % 8, 0.5f);
                Combat.Radial(owner, at, 2.2f, H(12f, 0.3f, 2f, true), 7f);
                Fx.Shockwave(at, 2.2f, FxColor, 0.3f);
                // Pitch rises from 1.2 to 1.44 across the seven drops.
                Sfx.Play(Snd.Explosion, 0.5f, 1.2f + 0.04f * i, 0.06f);
                // Drops come 0.16 s apart, about 1.1 s for all seven.
                yield return W(0.16f);
            }
            Fx.ArcanaCard(p + Vector3.up * 3f, ArcanaCardFx.BigBase + World, 0.9f);
            yield return W(0.2f);
            // The final hit covers the whole ArcanaR circle around the target, 0.2 s after the
            // World card appears.
            Combat.Radial(owner, p, ArcanaR, H(24f, 0.6f, 5f, true), 14f);
            Fx.Flash(FxColor, 0.4f);
            Fx.Shake(0.8f, 0.35f);
            Sfx.Play(Snd.UltBoom, 1f, 1f);
            yield return W(0.3f);
        }
    }
}
