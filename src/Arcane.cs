/*
 * Implements a sword-and-tome weapon kit whose parts share state. A three-step basic combo ends in
 * rune discs and a randomly rolled fire, ice or thunder enchantment lasting 5 s. Four own skills,
 * a rune-vortex combo override, a four-phase ultimate and a two-phase supreme complete the kit.
 * Long effects run as side coroutines through RunSide and coordinate through shared fields:
 * enchant/enchantUntil/auraGen for the enchantment, specSwords/specRunning/specUntil for the
 * floating spectral swords, and bladesLeft/elemPhase/elemUntil/elemIdx for the supreme.
 * OnBasicStart ties them together: each basic attack can launch waiting spectral swords and, while
 * the supreme is active, spend a blade or trigger an elemental blast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // LÂMINA ARCANA — magia + lâmina. Cada combo completo encanta a lâmina com fogo, gelo
    // ou trovão por 5 segundos; o elemento se aplica a cada golpe enquanto durar.
    public class Arcane : Weapon
    {
        public override string Name => "Lâmina Arcana";
        public override string Description => "Espada mágica numa mão e livro de feitiços na outra. Cada combo completo encanta a lâmina com fogo, gelo ou trovão por 5 segundos.";
        public override Color FxColor => new Color(0.75f, 0.4f, 1f);
        public override string[] AbilityNames => new[] { "Cortes Encantados", "Lâmina Flamejante", "Selo Gélido", "Cataclismo Arcano" };
        public override string UltDesc =>
            "Cataclismo Arcano: tempestade de trovões gigantes, chuva de lâminas, uma nova de gelo com pilar de espinhos e, no fim, um meteoro enorme.";
        /// <summary>
        /// Two cooldown entries, separate from the per-skill values in poolCd that OwnCd returns.
        /// </summary>
        public override float[] CooldownMax => new[] { 5f, 7f };
        public override float MoveSpeed => 6.9f;
        public override float MaxHp => 225f;
        public override float PreferredRange => 2.2f;

        // ---------------- HABILIDADES PRÓPRIAS ----------------
        protected override int OwnCount => 4;
        /// <summary>
        /// Looks the name up in pool with the index clamped to 0..3, so 7 maps to the last entry
        /// and -2 to the first. The pool order (flame dash, ice seal, chain, spectral swords)
        /// matches the dispatch in OwnSkill.
        /// </summary>
        protected override string OwnName(int i) { return pool[Mathf.Clamp(i, 0, 3)]; }
        protected override string OwnDesc(int i)
        {
            // Any index outside 0..2, negatives included, gets the spectral-sword text. OwnName
            // instead clamps negatives to entry 0.
            switch (i)
            {
                case 0: return "Avança cortando e deixa um rastro de trovão no caminho; depois gira por 2 s com a lâmina em chamas, queimando tudo em volta.";
                case 1: return "Abre o livro: um selo de gelo gigante explode em volta e deixa os inimigos lentos.";
                case 2: return "Um trovão gigante cai do céu numa área grande e o raio sai dele pingando rápido de inimigo em inimigo, ricocheteando em cadeia (com galhos) por 4 segundos.";
                default: return "Invoca 10 espadas espectrais grandes que flutuam atrás de você; a cada ataque básico uma (duas no 3º golpe) dispara reto e atravessa todos na linha.";
            }
        }
        /// <summary>
        /// Clamped lookup into poolCd: indices 0 to 2 give 7 s, index 3 and above give 9 s.
        /// </summary>
        protected override float OwnCd(int i) { return poolCd[Mathf.Clamp(i, 0, 3)]; }
        /// <summary>
        /// Returns the enumerator without running it. 3 maps to Spectral, 2 to Chain, 1 to Skill2,
        /// and every other value, negatives included, to Skill1.
        /// </summary>
        protected override IEnumerator OwnSkill(int i)
        {
            if (i == 3) return Spectral();
            if (i == 2) return Chain();
            if (i == 1) return Skill2();
            return Skill1();
        }
        /// <summary>
        /// Only the chain skill reports an area radius. Its 5.5 equals the Radial radius and
        /// lightning-branch length used in Chain.
        /// </summary>
        protected override float OwnArea(int i) { return i == 2 ? 5.5f : 0f; }
        /// <summary>
        /// 15 for the chain skill equals the first CastTarget argument in Chain; the other skills
        /// report 12.
        /// </summary>
        protected override float OwnAreaRange(int i) { return i == 2 ? 15f : 12f; }
        /// <summary>
        /// 8 equals the ring radius drawn by Ultimate and the disc radius in which Cataclysm's
        /// first-phase strikes land.
        /// </summary>
        public override float UltArea => 8f;
        public override float UltAreaRange => 14f;

        // ---------------- ENCANTAMENTO (do combo completo, expira e some) -------------
        // 1 = lâmina de fogo, 2 = lâmina de gelo, 3 = lâmina de trovão.
        int enchant;
        /// <summary>
        /// Expiry time compared against Time.time. Only EnchantAura resets enchant to 0 once this
        /// time has passed, so enchant can briefly stay non-zero after expiry.
        /// </summary>
        float enchantUntil;
        /// <summary>
        /// Generation counter bumped by every StartEnchant. Each EnchantAura captures its value and
        /// stops once a newer enchantment has started.
        /// </summary>
        int auraGen;
        static readonly Color Storm = new Color(0.6f, 0.85f, 1f);
        static readonly Color Fire = new Color(1f, 0.5f, 0.2f);
        static readonly Color Ice = new Color(0.55f, 0.9f, 1f);
        /// <summary>
        /// Maps each burning fighter to the time its burn ends. An entry with a future time means a
        /// BurnTicks coroutine is already running for that fighter, so a new hit only moves the end
        /// time.
        /// </summary>
        readonly Dictionary<Fighter, float> burning = new Dictionary<Fighter, float>();

        /// <summary>
        /// Indexed by element 1 to 3; index 0 is unused padding that keeps the element number equal
        /// to the array index.
        /// </summary>
        static readonly string[] enchLabel = { "", "LÂMINA DE FOGO", "LÂMINA DE GELO", "LÂMINA DO TROVÃO" };
        static readonly string[] enchName = { "", "Lâmina de Fogo", "Lâmina de Gelo", "Lâmina do Trovão" };
        static readonly string[] enchDesc = {
            "",
            "Seus golpes queimam os inimigos (dano por segundo).",
            "Seus golpes deixam os inimigos lentos e podem congelar.",
            "Seus golpes soltam raios em corrente nos inimigos próximos."
        };
        /// <summary>
        /// Reads only enchant, not the expiry time, so after expiry it keeps the element colour
        /// until EnchantAura clears enchant. With no element it falls back to FxColor.
        /// </summary>
        Color EnchColor => enchant == 1 ? Fire : enchant == 2 ? Ice : enchant == 3 ? Storm : FxColor;
        /// <summary>
        /// Gate for every enchanted behaviour: it needs an element set and the 5 s window still
        /// open.
        /// </summary>
        bool Enchanted => enchant != 0 && Time.time < enchantUntil;

        /// <summary>
        /// Runs at the end of each full combo. It rolls the element, restarts the 5 s timer, plays
        /// the visual and sound cue, swaps the HUD effect entry and starts a fresh aura coroutine
        /// that replaces the previous one.
        /// </summary>
        void StartEnchant()
        {
            // sorteia o elemento (1 fogo / 2 gelo / 3 trovão) a cada combo completo; se cair
            // no MESMO que está ativo, passa para o próximo — nunca repete o elemento vigente.
            int newE = Random.Range(1, 4);
            // Rotates a repeated roll to the next element. An active 3 that rolls 3 becomes 3 % 3
            // + 1 = 1; 1 becomes 2 and 2 becomes 3. Once the old element has expired the same one
            // may be rolled again.
            if (Enchanted && newE == enchant) newE = newE % 3 + 1; // garante elemento diferente
            enchant = newE;
            // The window restarts at a full 5 s even when the previous enchantment still had time
            // left.
            enchantUntil = Time.time + 5f;

            Color c = EnchColor;
            Vector3 hv = Pos + Vector3.up * HeadY;
            Fx.Burst(Pos + Vector3.up * 1.3f, c, 16, 5f, 0.11f, 0.45f, newE == 1 ? -3f : 3f);
            Fx.Ring(Pos, 0.6f, c, 24, 6f, 0.2f, 0.2f, 0.35f);
            if (newE == 3)
            {
                Fx.Lightning(Pos + Vector3.up * 9f, Pos + Vector3.up * 1.3f, Color.white, 0.1f, 8, 0.2f);
                Fx.Lightning(Pos + Vector3.up * 9f, Pos + Vector3.up * 1.3f, Storm, 0.06f, 8, 0.22f);
            }
            // The badge text comes from enchLabel with the new element as index.
            Fx.Badge("skill:" + enchLabel[newE], hv + Vector3.up * 0.6f, c, 1, false, 1.3f);
            Sfx.Play(newE == 3 ? Snd.Zap : newE == 2 ? Snd.Ice : Snd.Woosh, 0.9f, 1.15f, 0.06f);

            // remove o efeito "Lâmina d.." antigo e mostra o do elemento atual (5 s)
            owner.activeBuffs.RemoveAll(b => b.name.StartsWith("Lâmina d"));
            owner.ShowEffect(enchName[newE], enchDesc[newE], c, 5f);

            // Incrementing before starting the new aura makes the old aura's gen == auraGen test
            // fail on its next tick, so only one aura keeps drawing.
            auraGen++; // só o encantamento vigente mantém a aura
            RunSide(EnchantAura(auraGen, newE));
        }

        // altura da cabeça (para a medalha e as runas aparecerem acima do boneco)
        float HeadY => owner.cc != null ? owner.cc.height + 0.75f : 2.6f;

        // aura do elemento: partículas na lâmina, anel de runas girando em volta da cabeça e
        // um extra por elemento (brasa de fogo, névoa fria, faísca de trovão). Acaba quando o
        // encantamento expira ou muda de elemento.
        IEnumerator EnchantAura(int gen, int kind)
        {
            float ph = 0;
            // Re-checked every 0.1 s. The aura stops on owner death, on a newer enchantment (gen
            // or kind change) or on expiry.
            while (owner != null && owner.IsAlive && gen == auraGen && enchant == kind && Time.time < enchantUntil)
            {
                Color c = EnchColor;
                // When the model or its right hand is missing, a point 1 unit above the body and
                // the body's forward direction stand in for the blade.
                Vector3 hand = owner.model != null && owner.model.handR != null ? owner.model.handR.position : Pos + Vector3.up;
                Vector3 along = owner.model != null && owner.model.handR != null ? owner.model.handR.forward : owner.transform.forward;

                // --- LÂMINA: partículas ao longo da lâmina ---
                Vector3 tip = hand + along * Random.Range(0.2f, 1f);
                Fx.Mote(tip, Vector3.up * (kind == 1 ? 1.4f : 0.3f), Color.white, c, 0.1f, 0.35f);
                // --- CABEÇA: anel de runas girando ---
                Vector3 head = Pos + Vector3.up * HeadY;
                Fx.Mote(head, Vector3.zero, Color.white, c, 0.17f, 0.13f, 0f);
                for (int i = 0; i < 3; i++)
                {
                    // Three runes 120° apart. ph grows by 0.1 per 0.1 s tick and is multiplied by
                    // 5, so the ring turns about 5 rad per second.
                    float a2 = ph * 5f + i * Mathf.PI * 2f / 3f;
                    Fx.Mote(head + new Vector3(Mathf.Cos(a2), 0, Mathf.Sin(a2)) * 0.38f,
                        Vector3.zero, Color.Lerp(c, Color.white, 0.4f), c, 0.1f, 0.13f);
                }
                // --- EXTRA por elemento ---
                if (kind == 1)       Fx.Mote(head + Random.insideUnitSphere * 0.2f, Vector3.up * 1.2f, new Color(1f, 0.9f, 0.5f), Fire, 0.08f, 0.4f, -1f);
                else if (kind == 2)  Fx.Mote(head + Random.insideUnitSphere * 0.3f, Vector3.down * 0.6f, Color.white, Ice, 0.07f, 0.5f);
                else if (Random.value < 0.45f) Fx.Lightning(head, head + Random.onUnitSphere * 0.55f, Color.white, 0.03f, 3, 0.1f);

                ph += 0.1f;
                yield return W(0.1f);
            }
            // Clears the element only when this aura is still the current one and the loop ended
            // by expiry. An aura ended by a newer enchantment or by owner death leaves enchant
            // alone.
            if (gen == auraGen && enchant == kind && Time.time >= enchantUntil) enchant = 0; // expirou
        }

        // aplica o elemento do encantamento em quem tomou golpe e ainda está vivo.
        void EnchantOn(IEnumerable<Fighter> hit)
        {
            if (!Enchanted) return;
            // Works on a copy of the incoming collection instead of enumerating the caller's set
            // while nested hits run.
            List<Fighter> alive = new List<Fighter>(hit);
            // Caps thunder at three chain starts per call, however many fighters the hit reached.
            int chained = 0;
            foreach (Fighter e in alive)
            {
                if (e == null || !e.IsAlive) continue;
                Vector3 hv = e.transform.position + Vector3.up * 1.1f;
                // Remote fighters skip the local move debuff and Freeze call; they get a
                // stun-style hit and the ice-block visual instead.
                bool ep = e.remotePlayer || e.remoteMob; // outro jogador ou bicho de outro player
                if (enchant == 1) // FOGO: cada golpe acende/atualiza a queimadura
                {
                    Fx.Burst(hv, Fire, 6, 3.5f, 0.1f, 0.35f, -3f);
                    // Example: a hit at t = 10 stores 13 and starts BurnTicks. A second hit at t =
                    // 12 only moves the end to 15. A hit after the burn ended stores a new time
                    // and starts a new coroutine.
                    if (burning.TryGetValue(e, out float old) && old > Time.time) burning[e] = Time.time + 3f;
                    else { burning[e] = Time.time + 3f; RunSide(BurnTicks(e)); }
                }
                else if (enchant == 2) // GELO: cada golpe deixa lento e pode congelar
                {
                    Fx.Burst(hv, Ice, 6, 3f, 0.09f, 0.4f, 4f);
                    // A 45% move penalty for 2.5 s, applied again on every enchanted hit.
                    if (!ep) e.Buff(Fighter.BuffStat.Move, -0.45f, 2.5f);
                    // o inimigo local congela (Freeze); os remotos levam o golpe de atordoamento
                    // e ganham o bloco de gelo visual.
                    if (Random.value < 0.22f)
                    {
                        if (ep)
                        {
                            HitOne(e, H(1f, 1.3f, 0f, false), Vector3.zero);
                            Fx.Shot(3, e.transform.position, Vector3.forward, 0.7f, Ice, 2f, 1.3f);
                        }
                        else e.Freeze(1.3f);
                        Fx.Text("CONGELADO!", hv + Vector3.up * 1.1f, Ice);
                        Fx.Burst(hv, Color.white, 10, 4f, 0.1f, 0.45f, 6f);
                        Sfx.Play(Snd.Shatter, 0.7f, 1.3f, 0.06f);
                    }
                }
                else if (enchant == 3) // TROVÃO: raio em CORRENTE no próximo (pula até 3 vezes)
                {
                    // Each of the first three valid fighters starts its own 3-jump chain. Later
                    // fighters in the same hit get no thunder effect.
                    if (chained < 3) { chained++; ChainFrom(e, 3); }
                }
            }
        }
        // queimadura: tick de fogo a cada 0,5 s enquanto durar.
        System.Collections.IEnumerator BurnTicks(Fighter e)
        {
            while (e != null && e.IsAlive && owner != null && burning.TryGetValue(e, out float until) && Time.time < until)
            {
                yield return W(0.5f);
                if (e == null || !e.IsAlive) break;
                HitOne(e, H(2.4f, 0f, 0f, false), Vector3.zero);
                Vector3 f = e.transform.position;
                for (int k = 0; k < 3; k++)
                    Fx.Mote(f + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.3f, 1.7f), Random.Range(-0.4f, 0.4f)),
                        Vector3.up * 1.6f, new Color(1f, 0.9f, 0.5f), Fire, 0.12f, 0.45f, -1f);
            }
            // Dropping the entry on exit lets the next hit on this fighter start a new BurnTicks.
            if (e != null) burning.Remove(e);
        }

        // raio em CORRENTE: pula para o próximo inimigo vivo mais perto (até 'jumps' vezes),
        // cada salto causa dano + faíscas.
        void ChainFrom(Fighter start, int jumps)
        {
            HashSet<Fighter> done = new HashSet<Fighter> { start };
            Fighter cur = start;
            Fx.Burst(start.transform.position + Vector3.up, Storm, 5, 3.5f, 0.08f, 0.25f, 14f);
            for (int i = 0; i < jumps; i++)
            {
                // 64 is 8 squared, so only enemies strictly closer than 8 m to the current link
                // qualify.
                Fighter next = null; float best = 8f * 8f;
                foreach (Fighter x in Combat.Enemies(owner))
                {
                    if (x == null || !x.IsAlive || done.Contains(x)) continue;
                    float d = (x.transform.position - cur.transform.position).sqrMagnitude;
                    if (d < best) { best = d; next = x; }
                }
                // The chain stops early when no candidate is left. The zap sound below still plays
                // once.
                if (next == null) break;
                Vector3 a = cur.transform.position + Vector3.up * 1.1f, b = next.transform.position + Vector3.up * 1.1f;
                Fx.Lightning(a, b, Storm, 0.08f, 8, 0.2f);
                Fx.Lightning(a, b, Color.white, 0.03f, 8, 0.14f);
                Fx.Burst(b, Storm, 4, 3f, 0.07f, 0.22f, 14f);
                // Knockback points along the flattened link from the previous fighter to this one.
                HitOne(next, H(5f, 0.15f, 0f, false), Combat.Flat(b - a).normalized * 3f);
                done.Add(next); cur = next;
            }
            Sfx.Play(Snd.Zap, 0.7f, 1.2f, 0.06f);
        }

        /// <summary>
        /// Builds the voxel sword under the weapon socket. ModelGrade adds parts: from 1 the bent
        /// guard tips and the spinning glyph, from 2 the emissive gem and blade channel, from 3 the
        /// pommel gem, and at 4 an emissive tip. golden replaces the steel colour and the brass
        /// highlight.
        /// </summary>
        public override void BuildModel(Transform socket, bool golden)
        {
            this.golden = golden;
            int g = ModelGrade;
            Color steel = golden ? Gold : VoxelFactory.Hex("d8d0f0");
            Color steelL = Color.Lerp(steel, Color.white, 0.55f);
            // golden is checked first, then grade thresholds 3, 2 and 1, with a fallback for grade
            // 0.
            Color brassL = golden ? VoxelFactory.Hex("fff1a8") : g >= 3 ? VoxelFactory.Hex("f0c860") : g >= 2 ? VoxelFactory.Hex("d9b75a") : g >= 1 ? VoxelFactory.Hex("a8864a") : VoxelFactory.Hex("6a6672");
            Color leather = VoxelFactory.Hex("4a3060");
            VoxelFactory.Cube(socket, new Vector3(0, 0, -0.08f), new Vector3(0.07f, 0.07f, 0.26f), VoxelFactory.Hex("2a1a4a"));
            for (int i = 0; i < 2; i++)
                VoxelFactory.Cube(socket, new Vector3(0, 0, -0.15f + i * 0.1f), new Vector3(0.076f, 0.076f, 0.025f), leather);
            VoxelFactory.Cube(socket, new Vector3(0, 0, -0.225f), new Vector3(0.08f, 0.08f, 0.04f), brassL);
            if (g >= 3) VoxelFactory.Cube(socket, new Vector3(0, 0, -0.25f), new Vector3(0.035f, 0.035f, 0.02f), FxColor, emissive: true);
            // GUARDA: vara larga + (lv1+) PONTAS dobradas
            VoxelFactory.Cube(socket, new Vector3(0, 0, 0.07f), new Vector3(0.26f, 0.06f, 0.06f), brassL);
            // The tips sit at x = ±0.135. The left tip (side -1) is yawed +30° and the right tip
            // -30°.
            if (g >= 1) foreach (float side in new[] { -1f, 1f })
                    VoxelFactory.Cube(socket, new Vector3(side * 0.135f, 0, 0.095f), new Vector3(0.035f, 0.05f, 0.06f), brassL)
                        .transform.localRotation = Quaternion.Euler(0, side * -30f, 0);
            if (g >= 2) VoxelFactory.Cube(socket, new Vector3(0, 0, 0.07f), new Vector3(0.07f, 0.07f, 0.08f), FxColor, emissive: true); // gema arcana
            else VoxelFactory.Cube(socket, new Vector3(0, 0, 0.07f), new Vector3(0.066f, 0.066f, 0.075f), Color.Lerp(brassL, Color.black, 0.25f));
            // LÂMINA larga com 2 canais
            VoxelFactory.Cube(socket, new Vector3(0, 0, 0.58f), new Vector3(0.045f, 0.1f, 0.92f), steel);
            foreach (float s in new[] { -1f, 1f })
                VoxelFactory.Cube(socket, new Vector3(0, s * 0.045f, 0.58f), new Vector3(0.047f, 0.014f, 0.88f), steelL);
            if (g >= 2) VoxelFactory.Cube(socket, new Vector3(0, 0, 0.58f), new Vector3(0.05f, 0.03f, 0.88f), FxColor, emissive: true);
            else VoxelFactory.Cube(socket, new Vector3(0, 0, 0.55f), new Vector3(0.049f, 0.022f, 0.76f), Color.Lerp(steel, Color.black, 0.35f));
            VoxelFactory.Cube(socket, new Vector3(0, 0, 1.08f), new Vector3(0.04f, 0.06f, 0.08f), steel);
            VoxelFactory.Cube(socket, new Vector3(0, 0, 1.13f), new Vector3(0.032f, 0.03f, 0.04f), g >= 4 ? Color.Lerp(FxColor, Color.white, 0.5f) : steelL, emissive: g >= 4);
            if (g >= 1) // brilho rúnico rotativo na lâmina
            {
                Transform glyph = VoxelFactory.Pivot(socket, new Vector3(0, 0.12f, 0.6f), "Glyph");
                VoxelFactory.Cube(glyph, Vector3.zero, Vector3.one * 0.05f, Color.white, emissive: true);
                // The glyph pivot sits above the blade and turns 240° per second about its local z
                // axis.
                glyph.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 0, 240);
            }
        }

        // livro de feitiços aberto com um selo flutuando
        public override void BuildOffhand(Transform socketL, bool golden)
        {
            if (socketL == null) return;
            int g = ModelGrade;
            Transform tome = VoxelFactory.Pivot(socketL, new Vector3(0, 0.05f, 0.12f), "Tome");
            tome.localRotation = Quaternion.Euler(-60f, 0, 0);
            Color cover = golden ? Gold : VoxelFactory.Hex("3a1a5a");
            // Trim colour: golden first, then grade 3 and above, then a default.
            Color pg = golden ? VoxelFactory.Hex("fff1a8") : g >= 3 ? VoxelFactory.Hex("e8c46a") : VoxelFactory.Hex("8a8e98");
            VoxelFactory.Cube(tome, Vector3.zero, new Vector3(0.32f, 0.11f, 0.4f), cover);
            VoxelFactory.Cube(tome, new Vector3(0.02f, 0, 0), new Vector3(0.28f, 0.08f, 0.36f), VoxelFactory.Hex("f3ead6"));
            // cantos do livro (lv2+)
            if (g >= 2) foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(tome, new Vector3(-0.13f, 0.058f, s * 0.17f), new Vector3(0.07f, 0.008f, 0.07f), pg);
            // fecho dourado (lv3+) + costura (lv4)
            if (g >= 3) VoxelFactory.Cube(tome, new Vector3(0.165f, 0, 0), new Vector3(0.02f, 0.12f, 0.08f), pg);
            if (g >= 4) foreach (float s in new[] { -1f, 1f })
                    VoxelFactory.Cube(tome, new Vector3(0, 0.058f, s * 0.12f), new Vector3(0.2f, 0.006f, 0.012f), pg);
            VoxelFactory.Cube(tome, new Vector3(0, 0.06f, 0), new Vector3(0.1f, 0.02f, 0.1f), FxColor, emissive: true);
            // selo mágico rotativo acima do livro
            Transform sigil = VoxelFactory.Pivot(socketL, new Vector3(0, 0.35f, 0.2f), "Sigil");
            VoxelFactory.Cube(sigil, Vector3.zero, new Vector3(0.18f, 0.02f, 0.18f), FxColor, emissive: true);
            // The sigil turns 160° per second about its y axis.
            sigil.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 160, 0);
        }

        // combo de 3 golpes; o 3º lança discos de runa e encanta a lâmina
        protected override IEnumerator Basic(int step)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.35f;
            // Steps 0 and 2 swing from one side (+1) and step 1 from the other (-1).
            float side = step == 1 ? -1f : 1f;
            // Enchanted swings use the element colour. Otherwise the colour follows the step:
            // arcane, ice, fire.
            Color arc = Enchanted ? EnchColor : (step == 0 ? FxColor : step == 1 ? Ice : Fire);
            owner.Pose(new Vector3(-40f, 70f * side, 0), new Vector3(-60f, 30f, 0), new Vector3(4f, 35f * side, 0), 34f);
            ArcGrip(-40f);
            // The third step winds up 0.14 s instead of 0.08 s.
            yield return W(step == 2 ? 0.14f : 0.08f);
            owner.Dash(dir * 6f, 0.08f);
            Sfx.Play(Snd.Slash, 0.85f, 1.05f, 0.06f);
            Fx.SlashArc(Pos, dir, 1.9f, 160f, arc, 1.05f, side < 0, 0.14f, 0.3f);
            if (Enchanted) Fx.SlashArc(Pos, dir, 2.3f, 150f, Color.Lerp(arc, Color.white, 0.5f), 1f, side < 0, 0.06f, 0.22f);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            // Enchantment extends the reach from 2.4 to 2.8. The same hit set is then read by
            // EnchantOn.
            Combat.Arc(owner, Pos, dir, Enchanted ? 2.8f : 2.4f, 80f, H(step == 2 ? 10f : 6.5f, 0.2f, step == 2 ? 2f : 0, false), 5f, hit, 0.5f);
            EnchantOn(hit);
            if (step == 2)
            {
                // 3º golpe: 3 discos de runa em leque na direção do golpe
                int col0 = Enchanted ? 3 : 0; // cor pelo encantamento
                for (int i = -1; i <= 1; i++)
                {
                    // Three discs fan out at -13°, 0° and +13° around the swing direction.
                    Vector3 dr = Quaternion.Euler(0, i * 13f, 0) * dir;
                    Vector3 start = Pos + Vector3.up * 1.15f + dr * 0.8f;
                    // The lifetime 13/22 ≈ 0.59 s is the time a disc needs to cover 13 m at 22
                    // m/s, matching the range and speed passed to RuneDiscRun. The centre disc is
                    // larger and hits with radius 1.2 instead of 1.
                    Fx.ArcanaCard(start, ArcanaCardFx.FlyId(970 + col0, dr, 22f, i == 0 ? 1.15f : 0.9f), 13f / 22f);
                    owner.StartCoroutine(RuneDiscRun(start, dr, 22f, 13f, i == 0 ? 1.2f : 1f, ArcanaCardFx.RuneDiscColors[col0]));
                }
                Fx.Magic(0, CastFront(dir), dir, 0.8f, 0.4f, ArcanaCardFx.RuneDiscColors[col0]);
                Sfx.Play(Snd.Rune, 0.8f, 1.4f, 0.06f);
                Sfx.Play(Snd.Slash, 0.6f, 1.6f, 0.06f);
                // cada combo completo encanta a lâmina com um novo elemento
                StartEnchant();
            }
            yield return ArcSweep(side, 0.1f / WaitScale);
            yield return W(step == 2 ? 0.22f : 0.08f);
            // k = 0 makes the Slerp return identity, which levels the wrist after the swing.
            ArcGrip(0f, 0f); // recua
        }

        /// <summary>
        /// Start and end arm angles for ArcSweep. The Y angles are multiplied by the swing side, so
        /// step 1 mirrors them.
        /// </summary>
        const float ArcWindX = -40f;
        const float ArcWindY = 70f;
        const float ArcEndX = -45f;
        const float ArcEndY = -75f;

        /// <summary>
        /// Cached WeaponStow. The lookup repeats on each access while the cache is null, so it
        /// resolves once the model and weapon socket exist.
        /// </summary>
        WeaponStow arcStow;
        WeaponStow ArcStow
        {
            get
            {
                if (arcStow == null && owner != null && owner.model != null && owner.model.weaponSocket != null)
                    arcStow = owner.model.weaponSocket.GetComponent<WeaponStow>();
                return arcStow;
            }
        }
        // lâmina na mão: a inclinação do pulso acompanha o ângulo do braço
        void ArcGrip(float armX, float k = 1f)
        {
            var s = ArcStow;
            if (s != null) s.wristGrip = Quaternion.Slerp(Quaternion.identity, HeavySweep.LevelGrip(armX, 4f), k);
        }

        // transição suave (ease-out) da pose de preparo até a de fim do corte
        IEnumerator ArcSweep(float side, float dur)
        {
            float t = 0f;
            while (true)
            {
                if (owner == null) yield break;
                // Flooring the duration at 0.045 avoids division by zero and still animates for
                // about 0.045 s when dur is 0.
                float u = Mathf.Clamp01(t / Mathf.Max(0.045f, dur));
                // Quadratic ease-out: fast at the start, slow at the end.
                float e = 1f - (1f - u) * (1f - u);
                float armXS = Mathf.Lerp(ArcWindX, ArcEndX, e);         // braço varre o corpo
                // arco na trajetória (meio-seno): a lâmina passa pelo meio com alcance extra
                armXS -= 14f * Mathf.Sin(e * Mathf.PI);
                owner.Pose(new Vector3(armXS, Mathf.Lerp(ArcWindY, ArcEndY, e) * side, 0),
                    new Vector3(-70, 30, 0), new Vector3(Mathf.Lerp(4f, 12f, e), Mathf.Lerp(35f, -35f, e) * side, 0), 80f);
                ArcGrip(armXS);                                          // a lâmina acompanha
                // Breaks only after posing at u = 1, so the exact end pose is applied before
                // exiting.
                if (u >= 1f) break;
                yield return null;
                t += Time.deltaTime;
            }
        }
        // disco de runa: voa reto e acerta cada inimigo no caminho uma vez.
        System.Collections.IEnumerator RuneDiscRun(Vector3 from, Vector3 d, float speed, float range, float r, Color c)
        {
            var hit = new HashSet<Fighter>();
            Vector3 p = from;
            float gone = 0;
            while (gone < range && owner != null)
            {
                float step = speed * Time.deltaTime;
                p += d * step;
                gone += step;
                foreach (var e in Combat.Enemies(owner))
                {
                    if (e == null || !e.IsAlive || hit.Contains(e)) continue;
                    // Zeroing y makes the test horizontal, so height differences don't stop a hit.
                    Vector3 to = e.transform.position - p; to.y = 0;
                    if (to.magnitude > r + e.bodyRadius) continue;
                    hit.Add(e);
                    HitOne(e, H(6f, 0.2f, 0, false), d * 3f);
                    Vector3 h = e.transform.position + Vector3.up * 1.1f;
                    // Horizontal perpendicular to the flight direction, used to draw the slash
                    // mark across the victim.
                    Vector3 side = Vector3.Cross(Vector3.up, d).normalized;
                    Fx.Lightning(h - side * 0.9f + Vector3.up * 0.4f, h + side * 0.9f - Vector3.up * 0.4f, Color.white, 0.05f, 1, 0.3f);
                    Fx.Sparks(h, d, c, 6, 8f, 0.3f, 0.12f);
                    Sfx.Play(Snd.Slash, 0.5f, 1.5f + Random.Range(0f, 0.2f), 0.06f);
                }
                yield return null;
            }
        }

        // Skill 1: investida flamejante que corta tudo no caminho e deixa um rastro de trovão;
        // depois gira por 2 s com a lâmina em chamas.
        protected override IEnumerator Skill1()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            owner.superArmor = true;
            owner.Pose(new Vector3(-150f, 80f, 0), new Vector3(-60f, 30f, 0), new Vector3(0f, 40f, 0), 40f);
            Fx.Burst(Pos + Vector3.up * 1.4f, Fire, 12, 4f, 0.12f, 0.4f, -2f);
            Fx.Lightning(Pos + Vector3.up * 1.4f, Pos + Vector3.up * 1.4f + dir * 1.5f, Storm, 0.06f, 4, 0.15f);
            yield return W(0.07f);

            Vector3 start = Pos;
            // The sweep loop below runs for the same 0.13 s as this dash.
            owner.Dash(dir * 42f, 0.13f); // investida BEM RÁPIDA
            Fx.SpeedLines(0.2f, Fire);
            Fx.Afterimage(owner.model, Fire, 0.3f, 0.8f, 0.7f);
            owner.Pose(new Vector3(-70f, -90f, 0), new Vector3(-80f, 30f, 0), new Vector3(20f, -40f, 0), 70f);
            Sfx.Play(Snd.Slash, 1f, 0.8f, 0.06f);
            Sfx.Play(Snd.Zap, 0.8f, 1.1f, 0.06f);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            float t = 0f;
            // Combat.Arc runs every frame with one shared hit set, so each enemy takes the dash
            // hit at most once.
            while (t < 0.13f) // varre ENQUANTO investe
            {
                t += Time.deltaTime;
                Fx.Afterimage(owner.model, Fire, 0.18f, 0.8f, 0.7f);
                Fx.Mote(Pos + Vector3.up * Random.Range(0.2f, 1.2f) + Random.insideUnitSphere * 0.3f,
                    Vector3.up * Random.Range(1.2f, 2.4f), new Color(1f, 0.92f, 0.6f), Fire, 0.16f, 0.45f, -1f);
                Combat.Arc(owner, Pos, dir, 2.4f, 130f, H(14f, 0.35f, 2f, true), 9f, hit, 0.8f);
                yield return null;
            }
            // corte de fim + rastro de relâmpago de onde começou até onde terminou
            Fx.SlashArc(Pos, dir, 2.4f, 220f, Fire, 1.1f, false, 0.2f, 0.5f);
            Vector3 end = Pos;
            // Start and end are sampled before and after the dash, so the trail spans exactly the
            // ground covered.
            RunSide(ThunderTrail(start, end));
            // gira por 2 s com a lâmina em chamas, queimando tudo em volta
            owner.actionMove = 0.35f;
            owner.lockFacing = true;
            Sfx.Play(Snd.Rune, 0.9f, 0.8f, 0.06f);
            Fx.Ring(Pos, 0.4f, Fire, 36, 9f, 0.15f, 0.22f, 0.45f);
            float spin = 0f, tick = 0f, fx = 0f;
            // Heading in degrees measured from +Z: dir (1, 0, 0) gives 90.
            float yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            while (spin < 2f && owner != null && owner.IsAlive)
            {
                float dt = Time.deltaTime;
                spin += dt;
                // 900° per second for 2 s is 1800°, five full turns.
                yaw += 900f * dt;
                Vector3 d = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
                owner.facing = d;
                owner.Pose(new Vector3(-90f, 90f, 0), new Vector3(-40f, -30f, 0),
                    new Vector3(0, 0, 0), 120f);
                fx -= dt;
                // Particle bursts are throttled to one every 0.07 s.
                if (fx <= 0)
                {
                    fx = 0.07f;
                    Fx.Mote(Pos + Vector3.up * 1.1f + d * 1.9f, Vector3.up * 1.5f + d * 1.5f,
                        new Color(1f, 0.9f, 0.55f), Fire, 0.24f, 0.4f, -1f);
                    Fx.Mote(Pos + new Vector3(Random.Range(-1f, 1f), 0.1f, Random.Range(-1f, 1f)).normalized * Random.Range(1f, 3.4f),
                        Vector3.up * Random.Range(1.5f, 3f), new Color(1f, 0.8f, 0.4f), Fire, 0.2f, 0.5f, -1f);
                }
                tick -= dt;
                // tick starts at 0, so the first pulse fires on the first frame and then every
                // 0.25 s, about eight pulses over the spin.
                if (tick <= 0)
                {
                    tick = 0.25f;
                    // Radial gets no hit set, so an enemy can be hit on every pulse.
                    Combat.Radial(owner, Pos, 3.4f, H(6f, 0.12f, 0.5f, false), 3f);
                    Fx.SlashArc(Pos, d, 2.72f, 300f, Fire, 1f, false, 0.15f, 0.3f);
                    Vector3 gp = Pos; gp.y = Ground(gp);
                    Fx.Ground(gp, 3.4f, Fire, 0.5f, 1);
                    Sfx.Play(Snd.Slash, 0.55f, 1.2f, 0.06f);
                }
                yield return null;
            }
            // These resets run whenever the loop exits, also when it ends early because the owner
            // died.
            owner.lockFacing = false;
            owner.superArmor = false;
            owner.actionMove = 0f;
            Fx.Burst(Pos + Vector3.up, Fire, 20, 7f, 0.13f, 0.45f, -2f);
            // Only fighters in the dash hit set get the element. The spin pulses don't feed this
            // set.
            EnchantOn(hit);
            yield return W(0.15f);
        }

        // rastro de RELÂMPAGO ao longo da trajetória da investida
        IEnumerator ThunderTrail(Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a; ab.y = 0;
            float len = ab.magnitude;
            if (len < 0.5f) yield break;
            // Unit direction reused by every Combat.Line pulse.
            Vector3 dirN = ab / len;
            float t = 0, tick = 0;
            for (int i = 0; i < 3; i++)
                Fx.Lightning(a + Vector3.up * (0.3f + i * 0.4f), b + Vector3.up * (0.3f + i * 0.4f),
                    i == 1 ? Color.white : Storm, 0.08f - i * 0.015f, 10, 0.35f);
            Vector3 gm = a; gm.y = Ground(gm);
            // The ground mark is centred at the midpoint and its radius is half the path length,
            // capped at 6.
            Fx.Ground(Vector3.Lerp(gm, b, 0.5f), Mathf.Min(len * 0.5f, 6f), Storm, 1.2f, 1);
            // t advances by a fixed 0.1 per pass, so the loop makes about 12 passes whatever the
            // real frame time.
            while (t < 1.2f && owner != null)
            {
                t += 0.1f; tick -= 0.1f;
                Vector3 p = Vector3.Lerp(a, b, Random.value);
                Fx.Lightning(p + Vector3.up * 1.6f, p + Vector3.up * 0.1f + Random.insideUnitSphere * 0.4f, Storm, 0.05f, 5, 0.12f);
                // The first pass damages at once; after that a new line hit comes every 0.4 of
                // counted time, roughly three in total.
                if (tick <= 0) { tick = 0.4f; Combat.Line(owner, a, dirN, len, 1.2f, H(5f, 0.2f, 0, false), 2f); }
                yield return W(0.1f);
            }
        }

        // Skill 2: selo de gelo que explode em volta e deixa os inimigos lentos.
        protected override IEnumerator Skill2()
        {
            owner.actionMove = 0f;
            owner.Pose(new Vector3(-40f, 0, 0), new Vector3(-150f, 0, 0), new Vector3(-10f, 0, 0), 40f);
            Fx.Magic(1, Pos, owner.facing, 5.2f, 0.55f, Ice);
            Fx.Magic(0, CastFront(owner.facing), owner.facing, 0.8f, 0.45f, Ice);
            // 24 motes at 15° steps on a 3.4 radius ring outline the area before the burst.
            for (int i = 0; i < 24; i++)
            {
                float a = i / 24f * Mathf.PI * 2f;
                Fx.Mote(Pos + new Vector3(Mathf.Cos(a), 0.1f, Mathf.Sin(a)) * 3.4f, Vector3.up * 0.4f, Color.white, Ice, 0.12f, 0.5f);
            }
            yield return W(0.32f);
            Fx.Ring(Pos, 0.3f, Ice, 60, 15f, 0.2f, 0.35f, 0.55f);
            Fx.Ring(Pos, 0.3f, Color.white, 36, 10f, 0.5f, 0.25f, 0.4f);
            Fx.Burst(Pos + Vector3.up, Ice, 24, 10f, 0.15f, 0.7f, 4f);
            Fx.Ground(Pos, 5f, Ice, 3f, 2); // chão nevado
            Vector3 cp = Pos; cp.y = Ground(cp);
            Fx.Shot(3, cp, Vector3.forward, 1.5f, Ice, 2.6f, 1.6f);
            // Eight spikes at 45° steps, 3.6 from the centre. Their heights cycle through three
            // sizes via i % 3.
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * Mathf.PI * 2f;
                Vector3 sp = Pos + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 3.6f; sp.y = Ground(sp);
                Fx.Shot(3, sp, Vector3.forward, 0.55f, Ice, 1.2f + i % 3 * 0.35f, 1.3f + i * 0.03f);
            }
            Fx.Shake(0.3f, 0.15f);
            Sfx.Play(Snd.Shatter, 1f, 1.1f, 0.06f);
            Combat.Radial(owner, Pos, 5.2f, H(13f, 0.6f, 2f, true), 7f);
            DebuffEnemies(Pos, 5.2f, Fighter.BuffStat.Move, -0.45f, 3.5f);
            yield return W(0.25f);
        }

        // Corrente Arcana: trovão gigante na área mirada; o raio então ricocheteia de inimigo
        // em inimigo por 4 s.
        IEnumerator Chain()
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            Vector3 center;
            bool cast = CastTarget(15f, 14f, 7f, out center);
            // With a chosen cast point the cast circles use the character's facing instead of the
            // locked aim.
            if (cast) dir = owner.facing;
            Fighter target = cast ? null : Combat.NearestEnemy(owner, 14f);
            center.y = Ground(center);
            owner.Pose(new Vector3(-62f, 0, 22f), new Vector3(-148f, -24f, -6f), new Vector3(-3f, 12f, 0), 45f);
            Fx.Magic(0, CastFront(dir), dir, 0.9f, 0.6f, Storm);
            Fx.Magic(1, center, dir, 5.5f, 0.9f, Storm);
            Sfx.Play(Snd.Cast, 0.55f, 1f, 0.06f);
            for (int i = 0; i < 4; i++)
                Fx.Lightning(Pos + Vector3.up * 1.4f, Pos + Vector3.up * 1.4f + Random.onUnitSphere * 1.6f, Storm, 0.05f, 4, 0.14f);
            Sfx.Play(Snd.UltCharge, 0.7f, 1.4f, 0f);
            yield return W(0.24f);
            // Re-centring after the wind-up makes the strike follow a target that moved during the
            // cast.
            if (target != null && target.IsAlive) { center = target.transform.position; center.y = Ground(center); }
            owner.Pose(new Vector3(-40f, 0, 0), new Vector3(-170f, 0, 0), new Vector3(-12f, 0, 0), 60f);
            Fx.Flash(Storm, 0.4f);
            Fx.Shake(0.7f, 0.3f);
            // The bolt starts 28 units above the impact point.
            Vector3 sky = center + Vector3.up * 28f;
            Fx.Lightning(sky, center, Color.white, 0.9f, 13, 0.4f);
            Fx.Lightning(sky, center, Storm, 0.5f, 13, 0.5f);
            Fx.Lightning(sky + Random.insideUnitSphere * 2f, center, FxColor, 0.25f, 11, 0.45f);
            // Seven extra bolts land at random points within 5.2 of the centre.
            for (int i = 0; i < 7; i++)
            {
                Vector2 rc = Random.insideUnitCircle * 5.2f;
                Vector3 s = center + new Vector3(rc.x, 0, rc.y); s.y = Ground(s);
                Fx.Lightning(s + Vector3.up * 20f, s, i % 2 == 0 ? Storm : FxColor, 0.28f, 9, 0.32f);
                Fx.Burst(s, Storm, 6, 6f, 0.12f, 0.35f, 6f);
            }
            // Runs SpecMax (10) times. The /10 spreads the branches about 36° apart, with up to
            // 0.3 rad of random jitter.
            for (int i = 0; i < SpecMax; i++) // galhos de raio no chão
            {
                float a = i / 10f * Mathf.PI * 2f + Random.value * 0.3f;
                Vector3 e = center + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 5.5f; e.y = Ground(e) + 0.3f;
                Fx.Lightning(center + Vector3.up * 0.3f, e, Storm, 0.12f, 7, 0.32f);
            }
            Fx.Pillar(center, Storm, 16f, 2.6f, 0.55f);
            Fx.Pillar(center, Color.white, 16f, 1f, 0.4f);
            Fx.Ring(center, 0.5f, Storm, 70, 17f, 0.2f, 0.4f, 0.6f);
            Fx.Ring(center, 0.5f, Color.white, 44, 11f, 0.5f, 0.28f, 0.45f);
            Fx.Burst(center + Vector3.up, Storm, 46, 13f, 0.17f, 0.65f, 4f);
            Sfx.Play(Snd.Thunder, 1f, 0.9f, 0f);
            Sfx.Play(Snd.Zap, 1f, 0.7f, 0.06f);
            // Same 5.5 radius as OwnArea for this skill.
            Combat.Radial(owner, center, 5.5f, H(24f, 0.5f, 3f, true), 9f);
            // a corrente começa no alvo mirado, senão no inimigo mais perto do impacto
            Fighter first = target != null && target.IsAlive ? target : null;
            if (first == null)
            {
                // 81 is 9 squared, compared against flattened squared distances.
                float best = 9f * 9f;
                foreach (Fighter x in Combat.Enemies(owner))
                {
                    float d = Combat.Flat(x.transform.position - center).sqrMagnitude;
                    if (d < best) { best = d; first = x; }
                }
            }
            if (first == null) first = Combat.NearestEnemy(owner, 14f);
            // The bolt starts from 1.2 above the impact point and runs for 4 s as a side
            // coroutine.
            if (first != null) RunSide(ChainLoop(first, 4f, center + Vector3.up * 1.2f));
            yield return W(0.22f);
        }

        // raio ricocheteando: a cada 0,17 s salta para o inimigo mais perto (sem voltar ao
        // anterior, salvo se for o único), com um galho extra a cada dois saltos.
        IEnumerator ChainLoop(Fighter cur, float time, Vector3 from)
        {
            float t = 0f;
            Fighter prev = null;
            int hops = 0;
            while (t < time && owner != null && owner.IsAlive && cur != null && cur.IsAlive)
            {
                Vector3 at = cur.transform.position + Vector3.up;
                // The bolt colour alternates with each hop.
                Fx.Lightning(from, at, hops % 2 == 0 ? Storm : FxColor, 0.22f, 11, 0.32f);
                Fx.Lightning(from, at, Color.white, 0.07f, 11, 0.2f);
                Fx.Burst(at, Storm, 10, 5f, 0.1f, 0.35f, 0f);
                Fx.Ring(cur.transform.position, 0.3f, Storm, 16, 6f, 0.2f, 0.15f, 0.25f);
                HitOne(cur, H(5.5f, 0.2f, 0f, false), Combat.Flat(at - from).normalized * 2f);
                // Splash of radius 2.4 around the current link, on top of the direct hit.
                Combat.Radial(owner, cur.transform.position, 2.4f, H(2.5f, 0.05f, 0f, false), 2f);
                Fx.Impact(at, (at - from).normalized, Storm, 0.5f, 0);
                Fx.Sparks(at, Vector3.up, Color.white, 8, 10f, 0.8f, 0.2f);

                // galho: raio extra no vizinho mais perto
                Fighter branch = null; float bestB = 8f * 8f;
                foreach (Fighter x in Combat.Enemies(owner))
                {
                    if (x == null || !x.IsAlive || x == cur || x == prev) continue;
                    float d = (x.transform.position - cur.transform.position).sqrMagnitude;
                    if (d < bestB) { bestB = d; branch = x; }
                }
                // hops is checked before its increment, so branches fire on the 2nd, 4th, 6th and
                // later even passes.
                if (branch != null && hops % 2 == 1)
                {
                    Vector3 bp = branch.transform.position + Vector3.up;
                    Fx.Lightning(at, bp, FxColor, 0.12f, 9, 0.22f);
                    Fx.Lightning(at, bp, Color.white, 0.04f, 9, 0.15f);
                    HitOne(branch, H(4f, 0.15f, 0f, false), Combat.Flat(bp - at).normalized * 1.5f);
                }
                Sfx.Play(Snd.Zap, 0.6f, 1f + hops % 5 * 0.08f, 0.06f);
                hops++;

                // próximo salto
                Fighter next = null; float bestN = 11f * 11f;
                foreach (Fighter x in Combat.Enemies(owner))
                {
                    if (x == null || !x.IsAlive || x == cur || x == prev) continue;
                    float d = (x.transform.position - cur.transform.position).sqrMagnitude;
                    if (d < bestN) { bestN = d; next = x; }
                }
                // Lets the bolt bounce back and forth between two enemies when no third one is in
                // reach.
                if (next == null && prev != null && prev.IsAlive
                    && (prev.transform.position - cur.transform.position).sqrMagnitude < 11f * 11f)
                    next = prev;
                prev = cur;
                from = at;
                // With no next fighter, cur stays unchanged while prev becomes cur, so the same
                // fighter is struck again next pass.
                if (next != null) cur = next;
                t += 0.17f;
                yield return new WaitForSeconds(0.17f);
            }
        }

        // ESPADAS ESPECTRAIS — 10 lâminas celestiais que flutuam ~2 m acima e atrás de você.
        // Cada ataque básico dispara uma (duas no 3º golpe) na direção da mira, perfurando
        // todos na linha.
        readonly List<SpecSword> specSwords = new List<SpecSword>();
        /// <summary>
        /// flying marks a sword as launched, which takes it out of the waiting fan in SpectralLoop
        /// and out of LaunchSpectral's picks.
        /// </summary>
        sealed class SpecSword { public Transform t; public bool flying; }
        /// <summary>
        /// Created once as a parentless object. Swords are placed in world space every frame, so
        /// the root's own position doesn't matter.
        /// </summary>
        Transform specRoot;
        /// <summary>
        /// Ensures only one SpectralLoop runs. A recast while the loop is running just adds swords
        /// and extends the timer.
        /// </summary>
        bool specRunning;
        /// <summary>
        /// Set 25 s after the most recent cast, so each recast restarts the full window.
        /// </summary>
        float specUntil;
        /// <summary>
        /// Besides capping waiting swords, it sets the supreme's blade count, bounds
        /// SupremeVisParam and sets the branch count in Chain.
        /// </summary>
        const int SpecMax = 10;
        static readonly Color Celestial = new Color(1f, 0.9f, 0.55f);
        static readonly string[] pool = { "Lâmina Flamejante", "Selo Gélido", "Corrente Arcana", "Espadas Espectrais" };
        static readonly float[] poolCd = { 7f, 7f, 7f, 9f };

        /// <summary>
        /// Summons or tops up the waiting swords and starts their follow loop if needed. actionMove
        /// 0.8 keeps most movement during the short cast.
        /// </summary>
        IEnumerator Spectral()
        {
            owner.actionMove = 0.8f;
            owner.Pose(new Vector3(-60f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-10f, 0f, 0f), 40f);
            // a invocação: círculos mágicos aos pés e acima das costas
            Fx.Magic(1, Pos, owner.facing, 3.2f, 0.8f, FxColor);
            Fx.Magic(0, Pos + Vector3.up * 2.4f - owner.facing * 0.8f, owner.facing, 1.6f, 0.8f, FxColor);
            Fx.Ring(Pos + Vector3.up, 0.3f, FxColor, 30, 8f, 0f, 0.14f, 0.35f);
            Sfx.Play(Snd.Rune, 0.9f, 1.1f, 0.06f);
            Sfx.Play(Snd.HeavySwing, 0.6f, 1.5f, 0.06f);
            // A recast restarts the 25 s window even when swords are already waiting.
            specUntil = Time.time + 25f;
            // completa as espadas até 10; criadas só localmente
            using (NetSync.Local())
            {
                if (specRoot == null) specRoot = new GameObject("EspadasEspectrais").transform;
                // Drops entries whose objects were destroyed before counting.
                specSwords.RemoveAll(x => x.t == null);
                int alive = 0;
                // Only waiting swords count toward the cap. Example: with 3 flying and 4 waiting,
                // 6 are added, giving 10 waiting and 13 listed.
                foreach (SpecSword sw in specSwords) if (!sw.flying) alive++;
                for (int i = alive; i < SpecMax; i++)
                {
                    Transform t = MakeSpectralSword(specRoot, i);
                    // New swords start at the caster's feet and glide to their fan slot through
                    // SpectralLoop's smoothing.
                    t.position = Pos + Vector3.up * 0.2f;
                    specSwords.Add(new SpecSword { t = t });
                }
            }
            if (!specRunning) RunSide(SpectralLoop());
            yield return W(0.22f);
            owner.ClearPose();
        }

        // espada espectral: lâmina longa fina de duas cores (dourado celestial / ciano),
        // guarda com pontas, empunhadura e um brilho em quad virado para a câmera.
        Transform MakeSpectralSword(Transform root, int i)
        {
            Transform p = VoxelFactory.Pivot(root, Vector3.zero, "Espada");
            Color gold = i % 2 == 0 ? Color.Lerp(FxColor, Color.white, 0.6f) : Color.Lerp(new Color(0.6f, 0.85f, 1f), Color.white, 0.5f);
            Color core = Color.white;
            VoxelFactory.Cube(p, new Vector3(0, 0, 0.75f), new Vector3(0.06f, 0.2f, 1.5f), gold, emissive: true); // lâmina
            VoxelFactory.Cube(p, new Vector3(0, 0.11f, 0.75f), new Vector3(0.04f, 0.03f, 1.45f), core, emissive: true); // gumes
            VoxelFactory.Cube(p, new Vector3(0, -0.11f, 0.75f), new Vector3(0.04f, 0.03f, 1.45f), core, emissive: true);
            VoxelFactory.Cube(p, new Vector3(0, 0, 1.58f), new Vector3(0.05f, 0.12f, 0.2f), core, emissive: true); // ponta
            VoxelFactory.Cube(p, new Vector3(0, 0, -0.03f), new Vector3(0.12f, 0.6f, 0.1f), FxColor, emissive: true); // guarda
            VoxelFactory.Cube(p, new Vector3(0, 0.3f, -0.03f), new Vector3(0.14f, 0.1f, 0.12f), new Color(0.6f, 0.85f, 1f), emissive: true); // pontas da guarda
            VoxelFactory.Cube(p, new Vector3(0, -0.3f, -0.03f), new Vector3(0.14f, 0.1f, 0.12f), new Color(0.6f, 0.85f, 1f), emissive: true);
            VoxelFactory.Cube(p, new Vector3(0, 0, -0.28f), new Vector3(0.07f, 0.08f, 0.42f), Color.Lerp(FxColor, Color.black, 0.45f), emissive: true); // empunhadura
            VoxelFactory.Cube(p, new Vector3(0, 0, -0.52f), new Vector3(0.1f, 0.1f, 0.1f), core, emissive: true); // pomo
            // brilho (quad barato virado para a câmera)
            Transform gl = RaidPortalFx.MakeQuad(p, "Brilho", RaidPortalFx.SoftTexture,
                new Color(FxColor.r, FxColor.g, FxColor.b, 0.4f), 2.2f, true, 3002);
            gl.gameObject.AddComponent<FaceCamera>();
            return p;
        }

        // as espadas em espera formam um leque de -80° a +80° atrás do corpo, ~2 m acima,
        // com a ponta apontando para fora do leque.
        System.Collections.IEnumerator SpectralLoop()
        {
            specRunning = true;
            float t = 0, fx = 0;
            while (owner != null && owner.IsAlive && Held && Time.time < specUntil)
            {
                float dt = Time.deltaTime; t += dt; fx -= dt;
                specSwords.RemoveAll(x => x.t == null);
                int n = 0; foreach (SpecSword sw in specSwords) if (!sw.flying) n++;
                // Ends only when the list is completely empty. With zero waiting but some flying,
                // the loop keeps running.
                if (n == 0 && specSwords.Count == 0) break;
                // frente do corpo no plano horizontal
                Vector3 f = Combat.Flat(owner.facing).sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : Vector3.forward;
                Vector3 rt = Vector3.Cross(Vector3.up, f);
                int idx = 0;
                foreach (SpecSword sw in specSwords)
                {
                    if (sw.flying || sw.t == null) continue;
                    // Spreads the waiting swords evenly from -80° to +80°. With 5 swords the
                    // angles are -80, -40, 0, 40 and 80. A single sword gets 0°.
                    float span = Mathf.Lerp(-80f, 80f, n > 1 ? (float)idx / (n - 1) : 0.5f);
                    float a = span * Mathf.Deg2Rad;
                    // The centre sword (0°) sits 1.7 behind. Outer swords (±80°) sit about 1.29
                    // behind and 1.87 to the side.
                    Vector3 spin = -f * (1.2f + Mathf.Cos(a) * 0.5f) + rt * (Mathf.Sin(a) * 1.9f);
                    // Height is 2 + 0.7·cos(a): 2.7 for the centre sword, about 2.12 at the edges.
                    // A sine bob of ±0.12 is phase-shifted per index.
                    Vector3 rest = Pos + spin + Vector3.up * (2f + Mathf.Cos(a) * 0.7f + Mathf.Sin((t * 2.5f + idx)) * 0.12f);
                    // 1 − exp(−10·dt) keeps the smoothing independent of frame rate. At dt 0.016
                    // each frame closes about 15% of the gap.
                    sw.t.position = Vector3.Lerp(sw.t.position, rest, 1f - Mathf.Exp(-dt * 10f));
                    // Pointing away from the chest makes each tip face outward from the fan.
                    Vector3 aim = (rest - (Pos + Vector3.up)).normalized;
                    sw.t.rotation = Quaternion.Slerp(sw.t.rotation, Quaternion.LookRotation(aim, f), 1f - Mathf.Exp(-dt * 10f));
                    idx++;
                }
                // A faint slash arc every 0.3 s, only while at least one sword is waiting.
                if (fx <= 0f && n > 0) { fx = 0.3f; Fx.SlashArc(Pos - f * 1.2f, -f, 1.9f, 160f, FxColor, 2.2f, false, 0.08f, 0.6f); }
                yield return null;
            }
            // Waiting swords are destroyed and dropped; flying ones stay listed so SpectralFly can
            // still clean them up.
            foreach (SpecSword sw in specSwords) if (sw.t != null && !sw.flying) Object.Destroy(sw.t.gameObject);
            specSwords.RemoveAll(x => !x.flying);
            specRunning = false;
        }

        // lança n espadas na direção da mira (sem mira ⇒ o facing), em leque de 7° e com
        // 0,06 s entre uma e outra. n=1 num ataque, n=2 no 3º golpe.
        void LaunchSpectral(int n)
        {
            for (int i = 0; i < n; i++)
            {
                SpecSword pick = null;
                foreach (SpecSword sw in specSwords) if (!sw.flying && sw.t != null) { pick = sw; break; }
                if (pick == null) break;
                // Set at once so SpectralLoop stops positioning this sword and the next iteration
                // picks a different one.
                pick.flying = true;
                // The flattened Aim is used when it is non-zero, otherwise the flattened facing.
                Vector3 baseAim = Combat.Flat(Aim).sqrMagnitude > 0.01f
                    ? Combat.Flat(Aim).normalized : Combat.Flat(owner.facing).normalized;
                Vector3 dir = Quaternion.Euler(0, (i - (n - 1) * 0.5f) * 7f, 0) * baseAim;
                RunSide(SpectralFly(pick, dir, i * 0.06f));
            }
        }

        // UMA espada: sai da frente do corpo e voa reto 17 m, perfurando tudo na linha.
        System.Collections.IEnumerator SpectralFly(SpecSword sw, Vector3 dir, float delay)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            // Cleanup for an owner or sword lost during the delay: destroy what still exists and
            // drop the list entry.
            if (owner == null || sw.t == null) { if (sw.t != null) Object.Destroy(sw.t.gameObject); specSwords.Remove(sw); yield break; }
            Vector3 start = sw.t.position;
            // The damage path starts 0.6 in front of the chest, not at the sword's floating
            // position.
            Vector3 from = new Vector3(Pos.x, Pos.y + 1.1f, Pos.z) + dir * 0.6f; // nasce na frente do corpo
            Fx.Shot(0, from, dir, 17f, FxColor, 0.9f, 0.35f);
            Sfx.Play(Snd.HeavySwing, 0.6f, 1.6f, 0.06f);
            Sfx.Play(Snd.Bolt, 0.5f, 1.4f, 0.06f);
            HashSet<Fighter> hit = new HashSet<Fighter>();
            float dist = 0;
            while (dist < 17f && owner != null)
            {
                float step = 46f * Time.deltaTime;
                Vector3 prev = from + dir * dist;            // ponto ANTES deste passo
                dist += step;
                Vector3 p = from + dir * Mathf.Min(dist, 17f);  // ponto DEPOIS deste passo
                // The visible sword moves from its fan slot onto the path over the first 3 m. At
                // dist 1.5 it is halfway between its start and the current path point.
                if (sw.t != null) { sw.t.position = Vector3.Lerp(start, p, Mathf.Clamp01(dist / 3f)); sw.t.rotation = Quaternion.LookRotation(dir, Vector3.up); }
                int before = hit.Count;
                // Each segment starts at the previous point and is 0.6 longer than the step, so
                // consecutive segments overlap and fast frames leave no gaps. The shared hit set
                // limits each enemy to one hit per sword.
                Combat.Line(owner, new Vector3(prev.x, Pos.y, prev.z), dir, step + 0.6f, 1.6f, H(10f, 0.22f, 0.3f, false), 2.5f, hit);
                // A growing hit count means this segment reached someone new, which triggers the
                // impact effects.
                if (hit.Count > before)
                {
                    Fx.Impact(p, dir, FxColor, 0.6f, 0);
                    Fx.Sparks(p, -dir, Color.white, 8, 10f, 0.6f, 0.2f);
                    Sfx.Play(Snd.BladeHit, 0.6f, 1.3f, 0.06f);
                }

                // trilha de luz (só local)
                using (NetSync.Local()) Fx.Mote(p - dir * 0.8f, -dir * 3f, Color.white, FxColor, 0.12f, 0.2f);
                yield return null;
            }
            if (sw.t != null)
            {
                Fx.Burst(sw.t.position, FxColor, 12, 5f, 0.08f, 0.35f, 0f, 0.5f, Color.white);
                Object.Destroy(sw.t.gameObject);
            }
            specSwords.Remove(sw);
        }

        /// <summary>
        /// Samples terrain height through GameBounds.GroundAt when it is set, otherwise keeps the
        /// point's own y.
        /// </summary>
        float Ground(Vector3 p) { return GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : p.y; }

        // COMBO OVERRIDE: a "Explosão Rúnica" vira um vórtice rúnico no ponto mirado
        // (ou à frente do corpo): orbes dos elementos, cortes, raios, queimadura e uma
        // erupção final com dano forte.
        protected override IEnumerator KitOverride(KitSkill k)
        {
            if (k == null || k.name != "Explosão Rúnica") return null;
            return RuneMaster(k);
        }

        /// <summary>
        /// Picks the vortex centre like Chain does, grounds it, and scales the radius by the
        /// caster's skill area. Example: size 4 with skillArea 1.25 gives R = 5. After a 0.28 s
        /// cast the storm runs as a side coroutine.
        /// </summary>
        IEnumerator RuneMaster(KitSkill k)
        {
            Vector3 dir = LockAim();
            owner.actionMove = 0.15f;
            Vector3 c;
            // A successful CastTarget fixes the centre, and the cast circles then follow the
            // current facing.
            if (CastTarget(16f, 14f, 7f, out c)) dir = owner.facing;
            c.y = Ground(c);
            float R = k.size * owner.skillArea;

            owner.Pose(new Vector3(-62f, 0, 22f), new Vector3(-150f, -24f, -6f), new Vector3(-3f, 12f, 0), 45f);
            Fx.Magic(0, CastFront(dir), dir, 1f, 0.7f, FxColor);
            Fx.Magic(1, c, dir, R, 2.6f, FxColor);     // vórtice
            Fx.Magic(1, c, -dir, R * 0.62f, 2.5f, Fire);
            Fx.Magic(7, c, dir, R * 0.35f, 2.4f, Storm);
            Fx.Magic(0, c + Vector3.up * 3.2f, dir, 2.2f, 2.3f, FxColor);
            Sfx.Play(Snd.Rune, 1f, 0.7f, 0.06f);
            Sfx.Play(Snd.UltCharge, 0.7f, 0.9f, 0.06f);

            yield return W(0.28f);
            owner.Pose(new Vector3(-40f, 0, 0), new Vector3(-175f, 0, 0), new Vector3(-12f, 0, 0), 60f);
            RunSide(RuneStorm(c, R, k));
            yield return W(0.2f);
        }

        /// <summary>
        /// Runs the vortex for 1.9 s on three timers: orbs every 0.03 s (local only), slashes every
        /// 0.11 s and damage every 0.25 s. Then comes a final eruption over 1.1·R. It stops without
        /// the eruption when the owner is gone.
        /// </summary>
        IEnumerator RuneStorm(Vector3 c, float R, KitSkill k)
        {
            Color[] els = { Fire, Ice, Storm };
            float t = 0, cut = 0, tick = 0, orb = 0;
            Sfx.Play(Snd.Vortex, 0.9f, 1.1f, 0.06f);

            while (t < 1.9f && owner != null)
            {
                float dt = Time.deltaTime; t += dt; cut -= dt; tick -= dt; orb -= dt;
                // Spin rate ramps from 260 to 900 degrees per second; at t = 0.95 it is 580.
                float speed = Mathf.Lerp(260f, 900f, t / 1.9f);       // giro cada vez mais rápido
                float spinAng = t * speed;
                // três orbes dos elementos girando sobre o vórtice (só local)
                if (orb <= 0f)
                {
                    orb = 0.03f;
                    using (NetSync.Local())
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            float ang = (spinAng + i * 120f) * Mathf.Deg2Rad;
                            // Orb orbit radius swings between 0.1·R and 0.8·R, each orb offset in
                            // phase by its index.
                            float rad = R * (0.45f + 0.35f * Mathf.Sin(t * 3f + i));
                            Vector3 orbC = c + new Vector3(Mathf.Cos(ang) * rad, 1.2f + Mathf.Sin(t * 5f + i) * 0.5f, Mathf.Sin(ang) * rad);
                            Fx.Mote(orbC, Vector3.up * 0.6f, Color.white, els[i], 0.22f, 0.3f);
                            Fx.Mote(orbC, Random.insideUnitSphere * 1.5f, Color.Lerp(els[i], Color.white, 0.5f), els[i], 0.1f, 0.35f);
                            Fx.GlowAt(orbC, els[i], 5f, 1.4f, 0.08f);
                        }
                    }
                }
                // cortes rúnicos
                if (cut <= 0f)
                {
                    cut = 0.11f;
                    // The slash colour cycles fire, ice, storm every 1/9 s. Example: t = 0.25
                    // gives floor(2.25) = 2, storm.
                    int col = Mathf.FloorToInt(t * 9f) % 3;
                    Vector3 d = Quaternion.Euler(0, spinAng, 0) * Vector3.forward;
                    Fx.SlashArc(c, d, R * Random.Range(0.55f, 0.95f), 140f, els[col], 0.6f + Random.value * 1.4f, col == 1, 0.18f, Random.Range(-0.8f, 0.8f));
                    if (Random.value < 0.4f) Fx.Lightning(c + Vector3.up * 0.4f, c + d * R + Vector3.up * 0.3f, Storm, 0.06f, 6, 0.12f);
                    Sfx.Play(Snd.Slash, 0.4f, 1.2f + Random.value * 0.4f, 0.06f);
                }
                if (tick <= 0f)
                {
                    tick = 0.25f;
                    // A pulse fires on the first frame and then every 0.25 s, about eight pulses,
                    // each scaled by 0.32·k.dmg.
                    Combat.Radial(owner, c, R, H(k.dmg * 0.32f, 0.15f, 0.6f, false), 2f);
                    // queimadura em quem está dentro do vórtice
                    foreach (Fighter e in Combat.Enemies(owner))
                    {
                        // Same reach test as the pulse: flat distance within R plus the fighter's
                        // body radius. The 2 s burn is applied again on every pulse while the
                        // fighter stays inside.
                        if (e != null && e.IsAlive && Combat.Flat(e.transform.position - c).magnitude < R + e.bodyRadius)
                            e.Burn(k.dmg * 0.12f, 2f, owner);
                    }
                }
                yield return null;
            }
            if (owner == null) yield break;
            // ERUPÇÃO FINAL: espinhos de gelo e raios em círculo + onda de choque + dano forte
            Fx.Spell(9, c, R * 1.25f, 1.6f, Fire);
            for (int i = 0; i < 8; i++)
            {
                float ani = i / 8f * Mathf.PI * 2f;
                Vector3 sp = c + new Vector3(Mathf.Cos(ani), 0, Mathf.Sin(ani)) * R * 0.75f;
                sp.y = Ground(sp);
                Fx.Shot(3, sp, Vector3.forward, 0.55f, Ice, 1.3f + i % 3 * 0.3f, 1.2f);
                Fx.Lightning(sp + Vector3.up * 16f, sp, i % 2 == 0 ? Storm : Color.white, 0.2f, 9, 0.3f);
            }
            Fx.Shockwave(c, R * 1.3f, FxColor, 1.4f);
            Fx.Ring(c, 0.5f, FxColor, 60, R * 3.5f, 0.2f, 0.35f, 0.5f);
            // The eruption hits 10% wider than the vortex, with a 1.6·k.dmg base.
            Combat.Radial(owner, c, R * 1.1f, H(k.dmg * 1.6f, 0.6f, 7f, true), 12f);
            DebuffEnemies(c, R * 1.1f, Fighter.BuffStat.Move, -0.35f, 2.5f);
            Fx.Shake(0.8f, 0.3f);
            Sfx.Play(Snd.Explosion, 1f, 0.75f, 0.06f);
            Sfx.Play(Snd.Thunder, 0.8f, 1f, 0.06f);
            Sfx.Play(Snd.Shatter, 0.8f, 1.1f, 0.06f);
        }

        // ============================== ULTIMATE ==============================
        protected override IEnumerator Ultimate()
        {
            Vector3 dir = LockAim();
            Vector3 center; CastTarget(14f, 0f, 5f, out center); center.y = Ground(center);
            Vector3 to = Combat.Flat(center - Pos);
            // 0.04 is 0.2 squared: a point closer than 0.2 m keeps the locked aim.
            if (to.sqrMagnitude > 0.04f) dir = to.normalized;
            ShotCast(dir, null, 0f, 0f, 1.1f);
            owner.Pose(new Vector3(-150f, 0, 0), new Vector3(-60f, 30f, 0), new Vector3(-10f, 0, 0), 40f);
            Sfx.Play(Snd.UltCharge, 1f, 1f, 0f);
            Fx.Ring(center, 8f, FxColor, 72, 0f, 0.1f, 0.6f, 0.45f);
            RunSide(Cataclysm(center));
            yield return W(0.22f);
        }

        // 4 fases: tempestade de trovões, chuva de lâminas, nova de gelo e meteoro final.
        IEnumerator Cataclysm(Vector3 center)
        {
            // === fase 1: tempestade de trovões (spam rápido) ===
            for (int k = 0; k < 14; k++)
            {
                // Strikes land uniformly within the 8 m disc reported by UltArea.
                Vector2 rc = Random.insideUnitCircle * 8f;
                Vector3 s = center + new Vector3(rc.x, 0, rc.y);
                s.y = Ground(s);
                Fx.Lightning(s + Vector3.up * 22f, s, k % 2 == 0 ? Storm : FxColor, 0.45f, 10, 0.3f);
                Fx.Lightning(s + Vector3.up * 22f, s, Color.white, 0.14f, 10, 0.22f);
                Fx.Ring(s, 0.3f, Storm, 18, 8f, 0.2f, 0.18f, 0.3f);
                Fx.Burst(s, Storm, 10, 7f, 0.13f, 0.4f, 6f);
                // Each strike has its own small Radial, so overlapping strikes can hit one enemy
                // several times.
                Combat.Radial(owner, s, 2.6f, H(5f, 0.25f, 0f, false), 3f);
                // Shake on every third strike, zap on every second, flash on every fourth.
                if (k % 3 == 0) Fx.Shake(0.35f, 0.12f);
                if (k % 2 == 0) Sfx.Play(Snd.Zap, 0.9f, 0.8f + Random.value * 0.4f, 0.06f);
                if (k % 4 == 0) Fx.Flash(Storm, 0.15f);
                yield return W(0.07f);
            }
            if (owner == null) yield break;
            // === fase 2: chuva de lâminas (pilares em pontos aleatórios) ===
            for (int k = 0; k < 16; k++)
            {
                Vector2 rc = Random.insideUnitCircle * 6f;
                Vector3 s = center + new Vector3(rc.x, 0, rc.y); s.y = Ground(s);
                Fx.Pillar(s, k % 2 == 0 ? FxColor : Color.white, 7f, 0.25f, 0.35f);
                Fx.Burst(s, FxColor, 6, 5f, 0.12f, 0.4f, 6f);
                Combat.Radial(owner, s, 1.8f, H(5f, 0.2f, 0f, false), 3f);
                if (k % 3 == 0) Sfx.Play(Snd.Slash, 0.7f, 1.2f + Random.value * 0.3f, 0.06f);
                yield return W(0.05f);
            }
            if (owner == null) yield break;
            // === fase 3: nova de gelo ===
            Sfx.Play(Snd.Shatter, 1f, 0.8f, 0f);
            Fx.Ring(center, 0.5f, Ice, 72, 18f, 0.2f, 0.45f, 0.7f);
            Fx.Ring(center, 0.5f, Color.white, 48, 12f, 0.6f, 0.3f, 0.5f);
            Fx.Burst(center + Vector3.up, Ice, 30, 10f, 0.18f, 0.7f, 4f);
            Fx.Ground(center, 7f, Ice, 3.5f, 2);
            Vector3 cc = center; cc.y = Ground(cc);
            Fx.Shot(3, cc, Vector3.forward, 2.2f, Ice, 4.2f, 1.8f);
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                Vector3 sp = center + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 4.4f; sp.y = Ground(sp);
                Fx.Shot(3, sp, Vector3.forward, 0.7f, Ice, 1.6f + i % 3 * 0.5f, 1.5f + i * 0.03f);
            }
            Combat.Radial(owner, center, 7f, H(12f, 0.7f, 2f, true), 8f);
            // The nova slows by 60% for 4 s over the same 7 m as its damage.
            DebuffEnemies(center, 7f, Fighter.BuffStat.Move, -0.6f, 4f);
            Fx.Shake(0.5f, 0.25f);
            yield return W(0.25f);
            // === fase 4: meteoro final ===
            if (owner == null) yield break;
            Sfx.Play(Snd.Wind, 1f, 0.6f, 0f);
            // The warning circle radius 7.5 equals the meteor's damage radius below.
            Fx.Spell(1, center, 7.5f, 0.9f, Fire);
            yield return W(0.9f);
            Fx.Flash(Fire, 0.7f);
            Fx.Shake(1.4f, 0.5f);
            Sfx.Play(Snd.UltBoom, 1f, 0.75f, 0f);
            Fx.Burst(center + Vector3.up, Fire, 40, 14f, 0.22f, 0.9f, 8f, 1.2f, new Color(0.3f, 0.2f, 0.2f));
            Combat.Radial(owner, center, 7.5f, H(30f, 0.9f, 8f, true), 18f);
            yield return W(0.4f);
        }

        // =====================================================================
        // SUPREMO — "Ascensão das Lâminas".
        // Você voa e um feixe celestial traz 10 lâminas. Cada ataque (10) dispara uma
        // lâmina em linha reta, perfurando tudo até o alvo. Ao zerar as 10 (ou após 12 s),
        // a espada fica encantada com todos os elementos por 10 s: cada ataque causa uma
        // devastação elemental. No fim, uma runa gigante explode embaixo de você.
        // =====================================================================
        static readonly Color Holy = new Color(1f, 0.97f, 0.8f);
        /// <summary>
        /// Seven element colours in the same order as ElemNames. The index chooses the case in
        /// ElementalBlast's switch. The first three entries equal Fire, Ice and Storm.
        /// </summary>
        static readonly Color[] ElemCols = {
            new Color(1f, 0.5f, 0.2f),     // fogo
            new Color(0.55f, 0.9f, 1f),    // gelo
            new Color(0.6f, 0.85f, 1f),    // trovão
            new Color(0.55f, 1f, 0.45f),   // veneno
            new Color(1f, 0.92f, 0.55f),   // luz
            new Color(0.62f, 0.35f, 1f),   // sombra
            new Color(0.6f, 1f, 0.9f)      // vento
        };
        static readonly string[] ElemNames = { "FOGO", "GELO", "TROVÃO", "VENENO", "LUZ", "SOMBRA", "VENTO" };

        public override string SupremeName => "Ascensão das Lâminas";
        public override string SupremeDesc => "Você voa e um feixe do céu crava 10 lâminas celestiais em volta do seu corpo. Cada ataque (10) dispara uma lâmina em linha reta até o alvo, perfurando tudo com um feixe de luz. Depois a espada é encantada com todos os elementos por 10 s e cada ataque causa uma devastação elemental. No fim você finca a espada no chão e uma runa gigante explode embaixo de você com dano devastador.";
        public override float SupremeCdMax => 100f;
        /// <summary>
        /// Longer than the 12 s blade cap plus the 10 s element window plus the finale's waits.
        /// </summary>
        public override float SupremeDuration => 26f;
        /// <summary>
        /// HUD state: 0 when inactive, 2 while blades remain, 3 during the element phase. It also
        /// falls back to 0 when active but in neither phase.
        /// </summary>
        public override byte SupremeVis => !SupremeActive ? (byte)0 : bladesLeft > 0 ? (byte)2 : elemPhase ? (byte)3 : (byte)0;
        /// <summary>
        /// Remaining blade count clamped to 0..10 so it fits the byte.
        /// </summary>
        public override byte SupremeVisParam => (byte)Mathf.Clamp(bladesLeft, 0, SpecMax);

        /// <summary>
        /// Supreme state shared by OnBasicStart, BladesLoop, StartElements and the HUD properties.
        /// </summary>
        int bladesLeft; bool elemPhase; float elemUntil; int elemIdx;

        /// <summary>
        /// Opening of the supreme. Launch upward, 0.4 s rise, a sky beam at the current position,
        /// then 10 blades loaded and BladesLoop started. The state resets at entry so nothing from
        /// an earlier supreme carries over.
        /// </summary>
        protected override IEnumerator Supreme()
        {
            owner.superArmor = true;
            // Max keeps a longer invulnerability already in place.
            owner.invuln = Mathf.Max(owner.invuln, 1.6f);
            owner.actionMove = 0f;
            bladesLeft = 0; elemPhase = false; elemIdx = 0;
            owner.vy = 13f;                                          // voa
            owner.Pose(new Vector3(-160f, 70f, 0), new Vector3(-160f, -70f, 0), new Vector3(-25f, 0f, 0f), 30f);
            Sfx.Play(Snd.UltCharge, 1f, 1.1f, 0f);
            Sfx.Play(Snd.WingOpen, 0.9f, 1f, 0f);
            for (int i = 0; i < 12; i++)
            {
                Vector2 r = Random.insideUnitCircle * 1.4f;
                Fx.Mote(Pos + new Vector3(r.x, 0.2f, r.y), Vector3.up * Random.Range(5f, 9f), Holy, Celestial, 0.14f, 0.6f, -1f);
            }
            yield return W(0.4f);

            // FEIXE DO CÉU: pilar branco-dourado + clarão + relâmpago de cima
            Vector3 c = Pos;
            Fx.Pillar(c - Vector3.up * 4f, Color.white, 46f, 2.2f, 1.2f);
            Fx.Pillar(c - Vector3.up * 4f, Celestial, 46f, 5f, 1.4f);
            Fx.Lightning(c + Vector3.up * 34f, c + Vector3.up * 1.2f, Color.white, 0.3f, 12, 0.35f);
            Fx.Ring(c, 0.3f, Celestial, 64, 16f, 0f, 0.4f, 0.8f);
            Fx.Burst(c + Vector3.up, Holy, 40, 12f, 0.18f, 0.9f, -2f, 1f, Celestial);
            Fx.Flash(Holy, 0.4f);
            Fx.Shake(0.8f, 0.4f);
            Sfx.Play(Snd.Thunder, 0.9f, 1.2f, 0f);
            Sfx.Play(Snd.SkyHammer, 1f, 1f, 0f);
            Fx.Banner("ASCENSÃO DAS LÂMINAS", "10 lâminas celestiais  •  cada ataque dispara uma", Celestial, 2f);

            bladesLeft = SpecMax;
            BeginSupremeState(SupremeDuration); // abre a contagem do HUD (espadas / elementos)
            owner.ShowEffect("Ascensão das Lâminas", "10 lâminas celestiais: cada ataque dispara uma em linha reta, perfurando tudo", Celestial, 12f);
            RunSide(BladesLoop());
            owner.Pose(new Vector3(-110f, 40f, 0), new Vector3(-60f, -30f, 0), new Vector3(-5f, 0f, 0f), 30f);
            yield return W(0.4f);
            owner.superArmor = false;
        }

        /// <summary>
        /// Called at the start of each basic attack. It launches waiting spectral swords (two on
        /// the third step). During the supreme it either spends one blade or, in the element
        /// window, triggers the next elemental blast.
        /// </summary>
        protected override void OnBasicStart(int step)
        {
            // espadas espectrais em espera: uma por ataque (duas no 3º golpe)
            if (owner != null && specSwords.Count > 0) LaunchSpectral(step == 2 ? 2 : 1);
            if (!SupremeActive || owner == null) return;
            if (bladesLeft > 0)
            {
                bladesLeft--;
                RunSide(FireBlade());
                // The tenth attack both fires the last blade and opens the 10 s element window.
                if (bladesLeft == 0) StartElements();
            }
            else if (elemPhase && Time.time < elemUntil)
            {
                // Post-increment: the first blast uses index 0 (fire), and the eighth wraps back
                // to fire through the modulo in ElementalBlast.
                RunSide(ElementalBlast(elemIdx++));
            }
        }

        // alvo mais perto no cone da frente (plano XZ); sem ninguém ⇒ frente do corpo.
        Vector3 SupremeAim(out Fighter target)
        {
            target = null;
            Vector3 f = owner.facing.sqrMagnitude > 0.01f ? Combat.Flat(owner.facing).normalized : Vector3.forward;
            if (owner.cmd.aim.sqrMagnitude > 0.01f) f = Combat.Flat(owner.cmd.aim).normalized; // mira REAL (não o facing travado)
            // 576 is 24 squared, the largest distance considered.
            float best = 24f * 24f;
            foreach (Fighter e in Combat.Enemies(owner))
            {
                if (e == null || !e.IsAlive) continue;
                Vector3 to = Combat.Flat(e.transform.position - Pos);
                float d = to.sqrMagnitude;
                // Skips enemies beyond the current best and anything almost on top of the caster,
                // where the direction would be unstable.
                if (d > best || d < 0.01f) continue;
                // A dot product of at least 0.35 means within about 69.5° of the base direction.
                if (Vector3.Dot(to.normalized, f) < 0.35f) continue; // cone largo na frente
                best = d;
                target = e;
            }
            if (target != null) f = Combat.Flat(target.transform.position - Pos).normalized; // mira no alvo
            return f;
        }

        /// <summary>
        /// One supreme blade: after 0.08 s it aims and hits along a 24 m line from the caster. The
        /// damage base 15 is scaled by 1 + supremeDmg, so supremeDmg 0.5 gives 22.5.
        /// </summary>
        IEnumerator FireBlade()
        {
            yield return W(0.08f);
            if (owner == null || !owner.IsAlive) yield break;
            Vector3 d = SupremeAim(out Fighter tgt);
            Vector3 orig = Pos + Vector3.up * 1.6f - d * 0.4f;
            float range = 24f;
            Fx.Shot(0, orig, d, range, Celestial, 1.1f, 0.45f);
            Fx.Shot(0, orig, d, range, Color.white, 0.4f, 0.35f);                // miolo branco do feixe
            Fx.Burst(orig, Holy, 8, 5f, 0.12f, 0.35f, 0f);
            Sfx.Play(Snd.Bolt, 0.8f, 1.35f, 0.06f);
            Sfx.Play(Snd.Slash, 0.6f, 1.5f, 0.06f);
            Combat.Line(owner, Pos, d, range, 1.8f, H(15f * (1f + supremeDmg), 0.3f, 0f, true), 6f);

            // runa no fim da trajetória, sempre no chão
            Vector3 runeAt = Pos + d * range; runeAt.y = Ground(runeAt);
            Fx.Pillar(runeAt, Celestial, 5f, 0.6f, 0.35f);
        }

        /// <summary>
        /// Opens the 10 s element window with a banner, a pose, and seven element pillars about
        /// 51.4° apart at 2.2 m. It is reached from the tenth blade in OnBasicStart or from
        /// BladesLoop's 12 s timeout.
        /// </summary>
        void StartElements()
        {
            elemPhase = true;
            elemUntil = Time.time + 10f;
            Fx.Banner("LÂMINA DOS ELEMENTOS", "10 s  •  cada ataque causa uma devastação elemental", Celestial, 2f);
            Sfx.Play(Snd.UltCharge, 0.9f, 1.3f, 0f);
            owner.Pose(new Vector3(-175f, 0f, 0f), new Vector3(-80f, -40f, 0f), new Vector3(-10f, 0f, 0f), 40f);
            for (int i = 0; i < ElemCols.Length; i++) // colunas de elemento ao redor do corpo
            {
                float a = i / (float)ElemCols.Length * Mathf.PI * 2f;
                Fx.Pillar(Pos + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 2.2f, ElemCols[i], 9f, 0.5f, 0.6f);
            }
            Fx.Ring(Pos, 0.4f, Holy, 48, 10f, 0.3f, 0.3f, 0.6f);
            owner.ShowEffect("Lâmina dos Elementos",
                "Cada ataque causa uma devastação elemental (fogo, gelo, trovão, veneno, luz, sombra e vento)", Celestial, 10f);
        }

        /// <summary>
        /// One elemental blast, 0.1 s after the attack. The index picks the element in a repeating
        /// 7-step order. Each element has its own visuals, and ice and poison also slow. All share
        /// one radius 4 Radial of 17·(1 + supremeDmg).
        /// </summary>
        IEnumerator ElementalBlast(int idx)
        {
            yield return W(0.1f);
            if (owner == null || !owner.IsAlive) yield break;
            int e = idx % ElemCols.Length;
            Color col = ElemCols[e];
            // o elemento cai sob o alvo mirado se estiver a menos de 9 m; senão 3,6 m à frente
            Vector3 d = SupremeAim(out Fighter tgtE);
            // The blast lands on the aimed target when it is within 9 m on the ground plane,
            // otherwise 3.6 in front along the aim.
            Vector3 c = (tgtE != null && Combat.Flat(tgtE.transform.position - Pos).magnitude < 9f)
                ? tgtE.transform.position : Pos + d * 3.6f;
            c.y = Ground(c);
            float big = 17f * (1f + supremeDmg);
            Fx.Ground(c, 3.6f, col, 1.4f, 1);
            Fx.Ring(c, 0.3f, col, 36, 9f, 0.15f, 0.25f, 0.5f);
            Fx.Badge("skill:" + ElemNames[e], c + Vector3.up * 3.2f, col, 1, false, 0.9f);
            switch (e)
            {
                case 0: // FOGO: erupção
                    Fx.Pillar(c, col, 10f, 2.2f, 0.6f);
                    Fx.Burst(c + Vector3.up, col, 26, 11f, 0.2f, 0.7f, 6f, 1f, new Color(0.3f, 0.08f, 0.02f));
                    Sfx.Play(Snd.Explosion, 0.8f, 1.1f, 0.06f);
                    break;
                case 1: // GELO: nova de espinhos + deixa os próximos lentos
                    Fx.Shot(3, c, Vector3.forward, 1.6f, col, 2.6f, 1.2f);
                    for (int i = 0; i < 6; i++)
                    {
                        // 1.047 is about π/3, so six spikes sit 60° apart at 2.2 from the centre.
                        float a = i * 1.047f;
                        Vector3 sp = c + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 2.2f; sp.y = Ground(sp);
                        Fx.Shot(3, sp, Vector3.forward, 0.6f, col, 1.3f, 1f);
                    }
                    // Ice slows by 50% for 3 s; poison below slows by 25% for the same time and
                    // radius.
                    DebuffEnemies(c, 4f, Fighter.BuffStat.Move, -0.5f, 3f);
                    Sfx.Play(Snd.Shatter, 0.9f, 1.1f, 0.06f);
                    break;
                case 2: // TROVÃO: 3 raios diretos + flash
                    for (int i = 0; i < 3; i++)
                    {
                        Vector2 rc = Random.insideUnitCircle * 1.8f;
                        Vector3 s = c + new Vector3(rc.x, 0, rc.y);
                        Fx.Lightning(s + Vector3.up * 18f, s, i == 0 ? Color.white : col, 0.3f, 10, 0.3f);
                    }
                    Fx.Flash(col, 0.12f);
                    Sfx.Play(Snd.Zap, 1f, 0.9f, 0.06f);
                    break;
                case 3: // VENENO: nuvem verde grossa (área)
                    Fx.Burst(c + Vector3.up * 0.5f, col, 30, 4f, 0.3f, 1.2f, -1f, 0.6f, new Color(0.2f, 0.4f, 0.1f));
                    DebuffEnemies(c, 4f, Fighter.BuffStat.Move, -0.25f, 3f);
                    Sfx.Play(Snd.Glug, 0.8f, 0.9f, 0.06f);
                    break;
                case 4: // LUZ: pilar solar
                    Fx.Pillar(c, Holy, 18f, 1.4f, 0.7f);
                    Fx.Burst(c + Vector3.up, Holy, 22, 9f, 0.16f, 0.6f, -2f);
                    Sfx.Play(Snd.SkyHammer, 0.8f, 1.2f, 0.06f);
                    break;
                case 5: // SOMBRA: vórtice negro + névoa
                    Fx.Ring(c, 4f, col, 40, -10f, 0.2f, 0.3f, 0.4f);
                    Fx.Burst(c + Vector3.up, new Color(0.15f, 0.05f, 0.25f), 26, 7f, 0.22f, 0.7f, 0f, 1f, col);
                    Sfx.Play(Snd.Vortex, 0.8f, 1.2f, 0.06f);
                    break;
                default: // VENTO: espiral de correntes de ar
                    for (int i = 0; i < 10; i++)
                    {
                        // 0.628 is about π/5: ten motes 36° apart climbing 0.48 each, launched
                        // tangentially to form a spiral.
                        float a = i * 0.628f;
                        Fx.Mote(c + new Vector3(Mathf.Cos(a), i * 0.4f, Mathf.Sin(a)) * 1.2f, new Vector3(-Mathf.Sin(a), 1.4f, Mathf.Cos(a)) * 5f, Color.white, col, 0.16f, 0.6f);
                    }
                    Sfx.Play(Snd.Wind, 0.9f, 1.2f, 0.06f);
                    break;
            }
            // Wind (index 6) alone passes larger values for the third H argument and the last
            // Radial argument.
            Combat.Radial(owner, c, 4f, H(big, 0.35f, e == 6 ? 5f : 2f, true), e == 6 ? 10f : 6f);
        }

        /// <summary>
        /// Controls the supreme's phases. After 12 s in the blade phase, unused blades are dropped
        /// and the element phase is forced. The loop exits when the element window ends or the
        /// owner dies, drops the weapon or leaves the supreme. The finale runs only if the owner is
        /// alive and still holding this weapon; the state is reset and the supreme closed in every
        /// case.
        /// </summary>
        IEnumerator BladesLoop()
        {
            float start = Time.time;
            float fx = 0f;
            while (owner != null && owner.IsAlive && Held && SupremeActive)
            {
                // Example: started at t = 100 with 6 blades left at t = 112, those 6 are discarded
                // and the elements begin.
                if (!elemPhase && Time.time - start > 12f) { bladesLeft = 0; StartElements(); }
                if (elemPhase)
                {
                    if (Time.time >= elemUntil) break;
                    // bruxuleio dos elementos ao redor da espada da mão
                    fx -= Time.deltaTime;
                    if (fx <= 0f)
                    {
                        fx = 0.04f;
                        float t = Time.time * 4f;
                        for (int i = 0; i < 2; i++)
                        {
                            // Two motes on opposite sides (offset by π) take their colour from a
                            // slowly advancing element index.
                            int k = ((int)(t * 0.5f + i * 3)) % ElemCols.Length;
                            float a = t + i * Mathf.PI;
                            Fx.Mote(Pos + Vector3.up * 1.3f + Combat.Flat(owner.facing).normalized * 0.5f
                                + new Vector3(Mathf.Cos(a), Mathf.Sin(t * 0.7f) * 0.6f, Mathf.Sin(a)) * 0.9f,
                                Vector3.up * 1.2f, Color.white, ElemCols[k], 0.12f, 0.45f);
                        }
                    }
                }
                yield return null;
            }
            // Yielding the nested coroutine makes the reset below wait until the finale has
            // finished.
            if (owner != null && owner.IsAlive && Held) yield return Finale();
            bladesLeft = 0;
            elemPhase = false;
            EndSupremeState();
        }

        /// <summary>
        /// Closing slam: super armor, a small hop, a 0.45 s raised pose, then a radius 10 ground
        /// hit of 60·(1 + supremeDmg) with seven element pillars 7 m out. Super armor ends 0.6 s
        /// later.
        /// </summary>
        IEnumerator Finale()
        {
            owner.superArmor = true;
            owner.actionMove = 0f;
            owner.vy = 8f;
            owner.Pose(new Vector3(-178f, 10f, 0), new Vector3(-178f, -10f, 0), new Vector3(-15f, 0, 0), 40f);
            Sfx.Play(Snd.UltCharge, 1f, 0.9f, 0f);
            yield return W(0.45f);
            owner.Pose(new Vector3(-10f, 10f, 0), new Vector3(-10f, -10f, 0), new Vector3(35f, 0f, 0f), 80f);
            Vector3 c = Pos; c.y = Ground(c);
            Sfx.Play(Snd.UltBoom, 1f, 0.9f, 0f);
            Sfx.Play(Snd.HeavyHit, 1f, 0.6f, 0.06f);
            Fx.Ground(c, 10f, Celestial, 3f, 2);
            Fx.Ring(c, 0.3f, Holy, 80, 26f, 0.1f, 0.5f, 1f);
            Fx.Ring(c, 9.5f, Celestial, 72, 0f, 0.1f, 0.6f, 1.2f);
            for (int i = 0; i < ElemCols.Length; i++) // 7 pilares dos elementos ao redor
            {
                float a = i / (float)ElemCols.Length * Mathf.PI * 2f;
                Fx.Pillar(c + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 7f, ElemCols[i], 16f, 1.4f, 0.9f);
            }
            Fx.Pillar(c, Color.white, 30f, 3f, 1f);           // RUNA gigante no centro
            Fx.Burst(c + Vector3.up, Holy, 60, 16f, 0.22f, 1f, 4f, 1.2f, Celestial);
            Fx.Flash(Holy, 0.6f);
            Fx.Shake(1.5f, 0.6f);
            Combat.Radial(owner, c, 10f, H(60f * (1f + supremeDmg), 1f, 8f, true), 20f);
            yield return W(0.6f);
            owner.superArmor = false;
        }
    }
}
