/*
 * Drives two separate parts of the world mode: a procedural serpent whose meshes are rebuilt on
 * each update, and the residents, arrival banners and port mist of settlements in realm 0, plus
 * the entry point to the guild's shared store. UpdateSerpent samples the serpent path, writes the
 * body mesh and poses the head and arms. It then calls BuildSerpentGlow, which reuses the arrays
 * just filled to build a line mesh and a dot mesh. Residents follow a set order: EnsureFolk fills
 * the list once and PlaceFolk picks a spot for each. UpdateSettlements then builds an NPC with
 * BuildFolk when the player comes near and removes it with DropFolk when the player is far away or
 * off the surface. OpenSharedStore checks online and guild state before RequestStore sends the
 * request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ===== Serpente celestial do rio =====

        private void UpdateSerpent(float fade)
        {
            // The whole rebuild is skipped when the body mesh or root is missing. Otherwise the
            // incoming fade is remapped first, so every later alpha uses the narrowed range.
            // Example: fade 0.4 gives InverseLerp 0.5 and a final fade of 0.65; anything at or
            // below 0.18 gives 0.35, and anything at or above 0.62 gives 0.95.
            if (serpBody == null || serpentRoot == null) return;
            // Fantasma bem mais discreto e recuado: fade em sessão vai de muito tênue a quase sólido
            // (o vivo fazia o fantasma chamar atenção demais).
            fade = Mathf.Lerp(0.35f, 0.95f, Mathf.InverseLerp(0.18f, 0.62f, fade));
            // All shader values below are written to the material returned for these fixed
            // arguments, so every body ring shares one set of fade, glow and aura values.
            var mat = SerpMat(-9001, 0.5f, 1f);
            mat.SetFloat("_Fade", fade);
            // Brilho sobe à noite e apaga de dia, com um pulso lento.
            float glow = Background.I != null
                ? Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.35f, 0.85f, Background.I.Night))
                : 0f;
            // Glow is zero without a Background. It rises smoothly once Night passes 0.35 and is
            // full from 0.85; for example, Night 0.6 gives 0.5. That value is then scaled by
            // RiftClose plus a slow sine of ±0.15.
            mat.SetFloat("_Glow", glow * (RiftClose + 0.15f * Mathf.Sin(Time.time * 0.8f)));
            mat.SetColor("_GlowCol", new Color(0.35f, 0.62f, 1f));
            mat.SetFloat("_AuraW", NormDmg);

            float t = Time.time;
            // The phase advances with time, so sampling the path at ph minus multiples of step
            // slides the whole body forward along it. Ring 0 sits at the furthest phase and is the
            // head end.
            float ph = t * 0.022f; // corrente movendo a serpente ao longo do rio
            // There are 96 rings of ring+1 vertices each. The body vertex and normal arrays must
            // hold at least 96 × 15 = 1440 entries, and the path, frame and radius arrays at least
            // 96.
            const int seg = 96, nSeg = seg - 1, ring = 14;
            float step = 0.008421053f;
            for (int i = 0; i < seg; i++) serpP[i] = SerpPath(ph - i * step);
            // Quadro orgânico: tangente suavizada + deriva ondulante em torno do eixo de fluxo.
            for (int i = 0; i < seg; i++)
            {
                // The tangent is a central difference between neighbouring rings, one-sided at the
                // two ends. It subtracts the later sample from the earlier one, so it always
                // points toward the head end.
                Vector3 t0 = i == 0 ? serpP[0] - serpP[1] : i == seg - 1 ? serpP[i - 1] - serpP[i] : serpP[i - 1] - serpP[i + 1];
                Vector3 T = t0.normalized;
                // Side is horizontal (up × tangent) and baseUp completes the frame, so each ring
                // starts level around the flow axis before the drift is applied.
                Vector3 baseSide = Vector3.Cross(Vector3.up, T).normalized;
                Vector3 baseUp = Vector3.Cross(T, baseSide);
                // This rolls the frame up to ±10 degrees around the tangent, with the angle
                // varying along the body and over time; the result is the organic twist.
                Quaternion drift = Quaternion.AngleAxis(Mathf.Sin((ph - i * step) * 6f) * 10f, T);
                serpT[i] = T; serpSide[i] = drift * baseSide; serpUp[i] = drift * baseUp;
                // w runs from 0 at the head to 1 at the tail and picks the profile radius; a
                // travelling sine adds ±3% breathing.
                float w = i / (float)nSeg;
                serpRad[i] = SerpRadius(w) * (1f + 0.03f * Mathf.Sin(t * 1.4f - i * 0.35f));
            }
            for (int i = 0; i < seg; i++)
            {
                // Each ring writes ring+1 vertices, and the index v = i × 15 + j below matches
                // that count.
                for (int j = 0; j <= ring; j++)
                {
                    float a = j / (float)TunnelCeil * Mathf.PI * 2f;
                    float cs = Mathf.Cos(a), sn = Mathf.Sin(a);
                    Vector3 dir = serpSide[i] * cs + serpUp[i] * sn;
                    // Ventre achatado: a metade de baixo do anel fica mais rente ao eixo.
                    float lam = sn < 0f ? 0.88f : 1f;
                    int v = i * (ring + 1) + j;
                    // Only the lower half (negative sine) is pulled in to 88% of the radius; the
                    // normal keeps the unscaled direction.
                    serpV[v] = serpP[i] + dir * (serpRad[i] * lam);
                    serpN[v] = dir;
                }
            }
            // Only positions and normals are replaced here. The mesh's existing triangles and UVs
            // stay as they are, so the vertex count written each frame has to stay the same.
            serpBody.vertices = serpV; serpBody.normals = serpN;

            // Pose da cabeça: à frente do primeiro anel, balançando de leve.
            serpHead.localPosition = serpP[0] + serpT[0] * 0.8f;
            // The head is placed 0.8 units ahead of ring 0. It looks along the first tangent with
            // the first ring's up vector, plus a pitch wobble of up to 6 degrees about its local x
            // axis.
            serpHead.localRotation = Quaternion.LookRotation(serpT[0], serpUp[0]) *
                                     Quaternion.Euler(Mathf.Sin(t * RollTime) * 6f, 0f, 0f);
            // Each arm sits on the ring given by serpArmAt at the same index. That list therefore
            // needs at least as many entries as serpArms, each a ring index below 96.
            for (int k = 0; k < serpArms.Count; k++)
            {
                int i = serpArmAt[k];
                serpArms[k].localPosition = serpP[i];
                serpArms[k].localRotation = Quaternion.LookRotation(serpT[i], serpUp[i]) *
                                            Quaternion.Euler(Mathf.Sin(t * NormDmg + k) * 8f, 0f, 0f);
            }
            // This runs after the body is built, so the glow reuses this frame's path, frame,
            // radius and head pose.
            BuildSerpentGlow(fade, ph, step, t);
        }

        private void BuildSerpentGlow(float fade, float headA, float step, float t)
        {
            // Espinha luminosa e bigodes na malha de linhas; olhos e pérolas de mão dos braços
            // na malha de pontos.
            gV.Clear(); gC.Clear(); gU.Clear(); gT.Clear();
            // spine holds the base index of the previous vertex pair. The value -1 means there is
            // no pair yet, so the first iteration adds vertices without triangles.
            int spine = -1;
            const int sp0 = 84;
            // Rings 1 to 83 each emit a base/tip pair, giving 83 pairs and 82 quads (164
            // triangles). The rear rings, up to 95, get no fringe.
            for (int i = 1; i < sp0; i++)
            {
                float w = i / 95f;
                // drip sets how far each strand's tip reaches. It shrinks toward the tail as w
                // grows, with RiftClose setting how fast.
                float drip = 3.2f * (1f - w * RiftClose) * (0.75f + AltarStepRise * Mathf.Sin(i * 0.9f + t * GainLife));
                Vector3 bw = serpP[i] + serpUp[i] * serpRad[i] * RiftClose;
                Vector3 tip = bw + serpUp[i] * drip - serpT[i] * drip * 0.55f +
                              serpSide[i] * Mathf.Sin(t * 2f + i * 0.5f) * drip * AltarStepRise;
                // Alpha fades in over the first rings through Clamp01(i / 3): ring 1 gets a third
                // and ring 3 onward the full value. The tip vertex has alpha 0, so each strand
                // fades out toward its end.
                float a = (0.55f - w * NarrOut) * fade * Mathf.Clamp01(i / 3f);
                int b = gV.Count;
                gV.Add(bw); gC.Add(new Color(SGlow.r, SGlow.g, SGlow.b, a)); gU.Add(new Vector2(0.5f, 0.5f));
                gV.Add(tip); gC.Add(new Color(1f, 0.95f, 0.8f, 0f)); gU.Add(new Vector2(0.5f, 0.5f));
                if (spine >= 0)
                {
                    // Two triangles join the previous pair (spine, spine+1) to the current pair
                    // (b, b+1), forming one quad of the strip.
                    gT.Add(spine); gT.Add(b); gT.Add(spine + 1);
                    gT.Add(spine + 1); gT.Add(b); gT.Add(b + 1);
                }
                spine = b;
            }
            // Bigodes: duas fitas saindo do focinho que acompanham o corpo e ondulam.
            foreach (float m in new[] { -1f, 1f })
            {
                // The snout offset is given in the head's local frame. The head's local rotation
                // and position carry it into the same space as the body arrays, and m picks the
                // left or right whisker.
                Vector3 snout = serpHead.localPosition + serpHead.localRotation * new Vector3(m * 1.6f, -0.6f, 8.6f);
                int prev = -1;
                for (int p = 0; p < 16; p++)
                {
                    float q = p / 15f;
                    // The 16 points map onto rings 0 to 14 by rounding q × 14, so each whisker
                    // follows only the front of the body; the Min with 95 never limits it here.
                    int i = Mathf.Min(95, Mathf.RoundToInt(q * 14f));
                    Vector3 along = serpP[i] + serpSide[i] * m * (serpRad[i] + 2f + q * 9f) - serpUp[i] * (q * 3f) +
                                    serpUp[i] * Mathf.Sin(t * 1.8f + q * 5f + m) * q * 2.2f;
                    // Each point starts at the snout and blends fully onto the body-following path
                    // once q × 1.6 reaches 1, which happens from point 10 of 0 to 15 onward.
                    Vector3 pt = Vector3.Lerp(snout, along, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(q * 1.6f)));
                    // Half width narrows from 0.45 to 0.06 along the whisker, and alpha falls from
                    // 0.8 to 0.1 of fade.
                    float hw = Mathf.Lerp(0.45f, 0.06f, q);
                    float a = (0.8f - q * 0.7f) * fade;
                    Color lineCol = new Color(1f, 0.93f, 0.72f, a);
                    int b = gV.Count;
                    // The ribbon is extruded along the fixed up axis of mesh space, not along the
                    // body frame.
                    gV.Add(pt - Vector3.up * hw); gC.Add(lineCol); gU.Add(new Vector2(0.5f, 0.5f));
                    gV.Add(pt + Vector3.up * hw); gC.Add(lineCol); gU.Add(new Vector2(0.5f, 0.5f));
                    if (prev >= 0)
                    {
                        gT.Add(prev); gT.Add(b); gT.Add(prev + 1);
                        gT.Add(prev + 1); gT.Add(b); gT.Add(b + 1);
                    }
                    prev = b;
                }
            }
            // Clear comes first so that triangles from the last build never index past a shorter
            // vertex list. The fixed 2000-unit box around the origin then replaces the computed
            // bounds.
            serpLines.Clear(); serpLines.SetVertices(gV); serpLines.SetColors(gC);
            serpLines.SetUVs(0, gU); serpLines.SetTriangles(gT, 0);
            serpLines.bounds = new Bounds(Vector3.zero, Vector3.one * 2000f);
            gV.Clear(); gC.Clear(); gU.Clear(); gT.Clear();
            {
                // Adds a quad with half-size size that faces the mesh-space origin. Forward is the
                // direction from c toward the origin, and right and up are derived from world up.
                // Corner UVs run from (0,0) to (1,1), and the two triangles share the first and
                // third corners.
                void Dot(Vector3 c, float size, Color col)
                {
                    Vector3 fwd = (-c).normalized;
                    Vector3 rgt = Vector3.Cross(Vector3.up, fwd).normalized * size;
                    Vector3 upv = Vector3.Cross(fwd, rgt).normalized * size;
                    int bs = gV.Count;
                    gV.Add(c - rgt - upv); gV.Add(c + rgt - upv); gV.Add(c + rgt + upv); gV.Add(c - rgt + upv);
                    gU.Add(new Vector2(0, 0)); gU.Add(new Vector2(1, 0)); gU.Add(new Vector2(1, 1)); gU.Add(new Vector2(0, 1));
                    for (int s = 0; s < 4; s++) gC.Add(col);
                    gT.Add(bs); gT.Add(bs + 1); gT.Add(bs + 2); gT.Add(bs); gT.Add(bs + 2); gT.Add(bs + 3);
                }
                // pulse scales every hand dot. It also appears inside hot, so RiftClose enters the
                // hand size twice.
                float pulse = RiftClose + 0.15f * Mathf.Sin(t * 2.4f);
                // Cabeça: os dois olhos.
                foreach (float eye in new[] { -1f, 1f })
                {
                    // The eyes use a fixed size of 2.2 and offsets in the head's local frame,
                    // mirrored by eye = -1 and +1.
                    Dot(serpHead.localPosition + serpHead.localRotation * new Vector3(eye * 2.7f, 1.15f, 4.1f),
                        2.2f, new Color(1f, 0.9f, 0.55f, 0.9f * fade));
                }
                // Braços: pérolas de mão nas pontas.
                for (int k = 0; k < serpArms.Count; k++)
                {
                    // Even-indexed arms put their hand to the left (-1) and odd ones to the right,
                    // so arms listed in pairs get mirrored hands.
                    float side = k % 2 == 0 ? -1f : 1f;
                    Vector3 hand = serpArms[k].localPosition + serpArms[k].localRotation * new Vector3(side * 3.6f, -4.9f, GalHoldY);
                    float hot = pulse * (RiftClose + 0.15f * Mathf.Sin(t * 3.1f + k));
                    // Each hand gets two dots: the pearl, sized by GalHoldY, and a wider halo,
                    // sized by 9. Both are scaled by hot, so they pulse together.
                    Dot(hand, GalHoldY * hot, new Color(1f, 0.92f, 0.62f, 0.95f * fade)); // pérola de mão
                    Dot(hand, 9f * hot, new Color(1f, 0.82f, 0.45f, 0.35f * fade)); // halo suave da joia
                }
            }
            // The dot count varies with serpArms.Count, which is another reason the mesh is
            // cleared before new vertices are set.
            serpDots.Clear(); serpDots.SetVertices(gV); serpDots.SetColors(gC);
            serpDots.SetUVs(0, gU); serpDots.SetTriangles(gT, 0);
            serpDots.bounds = new Bounds(Vector3.zero, Vector3.one * 2000f);
        }

        // === NPCs de cidade: moradores/donos com missões na entrada das cidades (realm 0) ===
        // Descrição curta de cada vila/porto; os demais caem no texto genérico pelo tipo.
        private static string SettleBlurb(WorldGen.Settlement s)
        {
            // The settlement key must match exactly. Any key not listed falls to the default,
            // where kind 1 gets the camp text and every other kind, including ports without their
            // own case, gets the generic village text.
            switch (s.key)
            {
                case "vila_lodobrejo": return "Vila de palafitas sobre as águas do pântano, ligada por passarelas. Barqueiros, ervas e histórias de luzes na névoa.";
                case "vila_miragem": return "Um oásis com casas de adobe, cúpulas coloridas e palmeiras em volta de uma lagoa. Parada obrigatória das caravanas do deserto.";
                case "vila_gelvale": return "Chalés de pedra e madeira com telhados cobertos de neve, no fundo de um vale dos Alpes. Lareiras acesas o ano inteiro.";
                case "vila_raizantiga": return "Cabanas de tronco com telhados de musgo, em volta de uma clareira antiga da floresta.";
                case "vila_pedravelha": return "Casas remendadas com lona dentro das paredes do reino antigo. No meio da praça, um obelisco com uma runa que nunca apagou.";
                case "porto_leste": return "Porto ensolarado e mercante: casas brancas de telhados coloridos, mercado de toldos listrados, armazéns e cais de madeira cheios de barcos. Capitã Mara (barcos) e a Oficina Naval do Mestre Bento ficam no cais do Porto do Sol.";
                case "porto_oeste": return "Porto nórdico e brumoso no fim da estrada: casas de pedra escura com telhados de ardósia, um farol alto, cais de pedra e o estaleiro onde um galeão está sendo montado. Capitão Ivo (barcos) e a Mestra Naval Sigrid (Oficina Naval).";
                default:
                    return s.kind == 1 ? "Acampamento: fogueira, tendas e um santuário. Lugar seguro para descansar no meio da região." :
                                         "Vila com santuário, moradores e missões.";
            }
        }

        // Lazy: monta a lista de moradores na primeira vez.
        private void EnsureFolk()
        {
            // The list is built only while folk is null; once it is set, later calls return at
            // once.
            if (folk != null) return;
            folk = new List<Folk>();
            // List order matters here. PlaceFolk assigns spots in this order, and SettleSpotTaken
            // tests each new spot against entries already marked ok, so earlier entries keep their
            // first choice and later ones rotate away.
            AddFolk("vila_lodobrejo", "Ancião Tobias", "História de Lodobrejo", 60, 9,
                "Quando o Rei Fraturado caiu, o pântano subiu e engoliu a estrada velha. Em vez de fugir, nossos avós cravaram estacas na lama e ergueram as casas por cima da água. Desde então Lodobrejo flutua aqui. Dizem que nas noites de névoa ainda dá para ver as lanternas da vila antiga lá embaixo, no fundo da água.");
            AddFolk("vila_lodobrejo", "Pescador Joca", "Morador", 170, 8,
                "Cuidado com as luzes verdes na névoa: luz boa é a das nossas lanternas. As outras são das fadas sombrias, que levam os barqueiros para o lodo.");
            AddFolk("vila_miragem", "Anciã Samira", "História do Oásis", 60, 9,
                "Contam que um viajante perdido seguiu uma miragem por sete dias. No oitavo, a miragem virou água de verdade. Ele cavou, plantou a primeira palmeira e ficou. Por isso a vila se chama Miragem: toda caravana que chega aqui achava que estava sonhando.");
            AddFolk("vila_miragem", "Tecelã Nadia", "Morador", 170, 8,
                "Os toldos coloridos não são só bonitos: cada cor é de uma família de mercadores. O vermelho é o meu!");
            AddFolk("vila_gelvale", "Ancião Olaf", "História de Gelvale", 60, 9,
                "Gelvale nasceu como abrigo dos construtores da estrada dos Alpes. A neve prendeu todo mundo aqui por um inverno inteiro e, quando derreteu, ninguém quis mais ir embora. Toda noite acendemos as lareiras para lembrar aquele inverno: enquanto houver fogo, Gelvale não congela.");
            AddFolk("vila_gelvale", "Ferreira Astrid", "Morador", 170, 8,
                "Aqui o ferro tem que ser bom: uma lâmina ruim quebra no frio. Se for subir os picos, leve roupa quente e uma arma afiada.");
            AddFolk("vila_raizantiga", "Anciã Morgana", "História de Raiz Antiga", 60, 9,
                "Antes da Árvore Mãe, existia nesta clareira outra árvore, enorme, que secou na guerra contra o Rei Fraturado. As raízes dela continuam vivas debaixo da vila. Os mais velhos dizem que ela ainda sonha, e que os sonhos dela é que mantêm os monstros longe das nossas casas.");
            AddFolk("vila_raizantiga", "Menino Tico", "Morador", 170, 8,
                "Eu já vi um lobo sombrio de pertinho! Ele tinha olhos vermelhos... mas a guarda-florestal espantou ele. Um dia vou ser guarda também!");
            AddFolk("vila_pedravelha", "Ancião Bartolomeu", "História de Pedravelha", 60, 9,
                "Estas paredes eram de uma cidade do reino antigo. Quando chegamos, só tinha ruína e silêncio. Cobrimos os buracos com tábuas e lona e chamamos de lar. A runa do obelisco brilha desde antes de nascermos. Ninguém sabe quem a acendeu, mas desde que ela brilha, nada de mal entrou na praça.");
            AddFolk("vila_pedravelha", "Canteiro Bertoldo", "Morador", 170, 8,
                "Cada pedra que a gente tira do chão tem um desenho diferente. Já achei uma com o desenho de um dragão. Será que é o Raijorn?");
            // Entries with null text pass a callback instead. TalkFolk runs that callback in place
            // of showing text, so all five builder vendors open the same vendor screen.
            AddFolk("vila_lodobrejo", "Mestre de Obras Caio", "Blocos, sementes e colheita", -120, 8, null,
                () => OpenBuildVendor());
            AddFolk("vila_miragem", "Mestra de Obras Yara", "Blocos, sementes e colheita", -120, 8, null,
                () => OpenBuildVendor());
            AddFolk("vila_gelvale", "Mestre de Obras Henrik", "Blocos, sementes e colheita", -120, 8, null,
                () => OpenBuildVendor());
            AddFolk("vila_raizantiga", "Mestra de Obras Laurel", "Blocos, sementes e colheita", -120, 8, null,
                () => OpenBuildVendor());
            AddFolk("vila_pedravelha", "Mestre de Obras Tito", "Blocos, sementes e colheita", -120, 8, null,
                () => OpenBuildVendor());
            AddFolk("acamp_lenhadores", "Cozinheira Berta", "História do acampamento", 60, 5,
                "Montamos este acampamento para tirar madeira para a estrada. A comida é simples, mas a fogueira é quente. Senta, descansa um pouco.");
            AddFolk("acamp_cacador", "Aprendiz Davi", "História do acampamento", 60, 5,
                "O mestre Rurik caça nesta mata há vinte anos. Diz que nunca voltou de mãos vazias... eu ainda estou aprendendo a ficar quieto.");
            AddFolk("acamp_batedores", "Mensageiro Lino", "História do acampamento", 60, 5,
                "Os batedores levam notícias da floresta para as cidades. Se vir fumaça estranha nas trilhas, avise a Yuna.");
            AddFolk("acamp_nevoa", "Curandeira Odete", "História do acampamento", 60, 5,
                "A névoa daqui não é natural. Começou quando a corrupção tocou o pântano. Fique perto da fogueira: a luz espanta o que vive nela.");
            AddFolk("acamp_herboristas", "Aprendiz Flora", "História do acampamento", 60, 5,
                "A Malva diz que metade das poções de Draziland nasce de ervas deste pântano. A outra metade, de muita paciência.");
            AddFolk("acamp_caravancara", "Camelreira Leila", "História do acampamento", 60, 5,
                "Caravançará é o descanso das caravanas: água, sombra e notícias. Quem chega conta uma história, quem sai leva outra.");
            AddFolk("acamp_escavadores", "Escavador Omar", "História do acampamento", 60, 5,
                "Debaixo desta areia tem uma cidade inteira do reino antigo. Já achamos um portão e duas estátuas. O resto... ainda está enterrado.");
            AddFolk("acamp_areiavermelha", "Batedor Karim", "História do acampamento", 60, 5,
                "Dizem que a areia ficou vermelha depois de uma batalha antiga. Eu acho que é só ferro. Mas à noite... os escorpiões brilham.");
            AddFolk("acamp_montanheses", "Montanhesa Sigrun", "História do acampamento", 60, 5,
                "Este refúgio já salvou muita gente da nevasca. Se a tempestade pegar você na montanha, siga a fumaça da nossa fogueira.");
            AddFolk("acamp_geleira", "Cartógrafo Erik", "História do acampamento", 60, 5,
                "Estou desenhando o mapa da geleira, mas ela muda a cada semana. Já é o meu terceiro mapa este mês.");
            AddFolk("acamp_arqueologos", "Estudante Clara", "História do acampamento", 60, 5,
                "O Professor Fabrício acha que estas ruínas eram uma biblioteca do reino antigo. Eu acho que era uma cozinha. Achei uma panela!");
            AddFolk("acamp_vigilia", "Soldado Rui", "História do acampamento", 60, 5,
                "Este posto existe por causa do Covil do Dragão. Toda vez que o Raijorn desce do céu, o chão treme até aqui.");
            AddFolk("porto_leste", "Pescadora Nina", "Moradora do porto", -120, 7.5f,
                "O Porto Leste é o coração do comércio de Draziland: tudo que chega das ilhas passa por este mercado. Os barcos você compra com a Capitã Mara, no cais do Porto do Sol, e o Mestre Bento deixa o seu navio com a sua cara.");
            AddFolk("porto_leste", "Guarda Tomás", "Guarda do porto", 150, 14,
                "Mercado cheio, bolso vigiado! E se for navegar, cuidado com o Navio Fantasma nas águas do sul.");
            AddFolk("porto_oeste", "Velha Hilde", "Moradora do porto", -120, 7,
                "A bruma de Porto Oeste nunca vai embora. Os antigos diziam que ela vem do mar além das Brumas do Norte. O farol foi erguido para os navegadores acharem o caminho de casa.");
            // PlaceFolk recognises this entry by its exact name and gives it a fixed spot beside
            // the galleon instead of the angle search. Renaming the entry here therefore changes
            // where it stands.
            AddFolk("porto_oeste", "Mestra Naval Sigrid", "Oficina Naval", 0, 0, null,
                () => OpenSigridDialog());
            // Both storage keepers pass their own name, colour and greeting into the same storage
            // call.
            AddFolk("porto_leste", "Guardiã Celina", "Armazém", 60, 8, null,
                () => OpenSvcStorage("Guardiã Celina", C("d9b75a"),
                    "Tudo que passa pelo porto fica bem guardado comigo. O armazém é o mesmo de Himmelstor: o que você guarda aqui, pega lá."));
            AddFolk("porto_oeste", "Guardião Halvor", "Armazém", 60, 8, null,
                () => OpenSvcStorage("Guardião Halvor", C("d9b75a"),
                    "Nem a bruma entra neste depósito. O armazém é o mesmo de Himmelstor: o que você guarda aqui, pega lá."));
        }
        // Posiciona os moradores dentro do raio de cada cidade presente no mapa.
        private void PlaceFolk()
        {
            // Every entry is reset first. It becomes ok, and so eligible for building, only when
            // gen exists, the realm is 0 and its settlement key is found on this map.
            EnsureFolk();
            foreach (Folk f in folk)
            {
                f.ok = false;
                f.npc = null;
                if (gen == null || gen.realm != 0) continue;
                WorldGen.Settlement s = gen.SettlementByKey(f.key);
                if (s == null) continue;
                if (f.name == "Mestra Naval Sigrid")
                {
                    // Costado do galeão, na beira do casco visível, de onde algum mestre trabalharia.
                    Vector2 side = new Vector2(-s.front.y, s.front.x);
                    // side is front turned 90 degrees. The spot sits 14 units inside the edge
                    // along front and 17 units against side. Example: centre (0,0), r 50 and front
                    // (0,1) give side (-1,0), spot (17,36) and face (18,36), so she looks toward
                    // +x.
                    f.spot = s.c + s.front * (s.r - 14f) - side * 17f;
                    f.face = f.spot - side;
                }
                else
                {
                    float ang = f.ang;
                    f.spot = SettlePoint(s, ang, f.r);
                    // Up to 12 retries each turn the angle by 25 degrees, covering up to 300
                    // degrees. If every try is taken, the last tried spot is kept anyway.
                    for (int attempt = 0; attempt < 12 && SettleSpotTaken(f, f.spot); attempt++)
                    {
                        ang += 25f;
                        f.spot = SettlePoint(s, ang, f.r);
                    }
                    // Everyone placed by the angle search faces the settlement centre.
                    f.face = s.c;
                }
                f.ok = true;
            }
        }
        /// <summary>
        /// A spot counts as taken when another resident or side giver marked ok stands within 2.5
        /// units (6.25 is 2.5 squared). The entry being placed and entries not marked ok are
        /// ignored.
        /// </summary>
        private bool SettleSpotTaken(Folk self, Vector2 p)
        {
            foreach (Folk o in folk)
            {
                if (o == self || !o.ok) continue;
                if ((o.spot - p).sqrMagnitude < 6.25f) return true;
            }
            // sideGivers may be null or contain null entries; both cases are skipped.
            if (sideGivers != null)
                foreach (SideGiver g in sideGivers)
                {
                    if (g == null || !g.ok) continue;
                    if ((g.spot - p).sqrMagnitude < 6.25f) return true;
                }
            return false;
        }

        // Ponto onde o NPC fica de pé: chão seguro, ajustado ao piso das casas.
        private Vector3 NpcStandSpot(Vector2 spot)
        {
            // Starts 0.1 above the ground sample and lets SafeSpot adjust the point. In the sky or
            // a dungeon, that adjusted result is final.
            Vector3 raw = new Vector3(spot.x, gen.Ground(spot.x, spot.y) + 0.1f, spot.y);
            Vector3 pos = SafeSpot(raw);
            if (gen == null || inSky || inDungeon) return pos;
            int x = Mathf.FloorToInt(pos.x), z = Mathf.FloorToInt(pos.z);
            float top = gen.Height(x, z);
            // The floor adjustment continues only when SafeSpot left the point 0.3 above the
            // heightmap cell top, within 0.05. Any other height means SafeSpot, a stair or a
            // manual platform already chose it, so it is kept.
            if (Mathf.Abs(pos.y - 0.3f - top) > 0.05f) return pos; // SafeSpot/escada/plataforma manual
            // O piso das casas pode ficar acima do heightmap: usa o topo do piso e, se houver um
            // degrau baixo logo acima, sobe para ele.
            top = gen.SettleFloorTop(pos.x, pos.z, top);
            // Casts down from 0.7 above the floor top over 1.2 units, excluding layer 2 (Ignore
            // Raycast) and triggers. A hit counts only if it lies above the top by less than 0.6
            // and belongs to no fighter or NPC. Example: top 10 with a step at 10.4 gives 10.4,
            // while a ledge at 10.65 is rejected.
            Vector3 from = new Vector3(pos.x, top + 0.7f, pos.z);
            if (Physics.Raycast(from, Vector3.down, out RaycastHit hit, 1.2f, ~(1 << 2), QueryTriggerInteraction.Ignore) &&
                hit.point.y > top && hit.point.y - top < 0.6f &&
                hit.collider.GetComponentInParent<Fighter>() == null &&
                hit.collider.GetComponentInParent<Npc>() == null)
                top = hit.point.y;
            // The final height is the floor or step top itself, without the 0.1 lift used for the
            // first sample.
            pos.y = top;
            return pos;
        }
        private void BuildFolk(Folk f)
        {
            Vector3 pos = NpcStandSpot(f.spot);
            // The seed comes from the name. Starting at 31, each character folds in as seed × 31 +
            // its code, wrapping on overflow. Example: "Ab" gives 31 × 31 + 65 = 1026, then 1026 ×
            // 31 + 98 = 31904, so the same name gets the same look on every build.
            int seed = 31; foreach (char ch in f.name) seed = seed * 31 + ch;
            CharacterLook look = CharacterLook.RandomAny(new System.Random(seed));
            Folk who = f;
            Npc n = MakeNpc(f.name, f.role, pos, look, () => TalkFolk(who));
            // If MakeNpc returns null, the entry keeps npc null, and UpdateSettlements tries to
            // build it again on its next call while the player is in range.
            if (n == null) return;
            // Vira pra casa/fogueira
            Vector3 dir = new Vector3(f.face.x - pos.x, 0, f.face.y - pos.z);
            // The model is turned only when it exists and the face point is more than 0.1 units
            // away on the horizontal plane.
            if (n.model != null && dir.sqrMagnitude > 0.01f) n.model.root.rotation = Quaternion.LookRotation(dir.normalized);
            f.npc = n;
        }
        private void DropFolk(Folk f)
        {
            Npc n = f.npc;
            f.npc = null;
            // The object cast tests for a real null reference. The later Unity comparison also
            // catches an NPC whose object was already destroyed; such an NPC is still removed from
            // npcs but not touched further.
            if ((object)n == null) return;
            npcs.Remove(n);
            if (n == null) return;
            Transform tr = n.transform;
            // The loop walks backwards so RemoveAt does not shift unchecked entries past the
            // index.
            for (int i = interactables.Count - 1; i >= 0; i--) if (interactables[i].npcT == tr) interactables.RemoveAt(i);
            Destroy(n.gameObject);
        }

        private void TalkFolk(Folk f)
        {
            // A callback replaces the text dialog entirely.
            if (f.talk != null) { f.talk(); return; }
            dialog = new Dialog { title = f.name + "  -  " + f.role, color = SettleCol, text = f.text };
            dialog.Add("Fechar", Close).F();
        }

        private void OpenSigridDialog()
        {
            dialog = new Dialog
            {
                title = "Mestra Naval Sigrid  -  Oficina Naval",
                color = C("d9b75a"),
                text = "Bem-vindo ao estaleiro de Porto Oeste! Aquele casco ali vai ser o galeão mais bonito do " +
                       "oeste. Enquanto isso, eu cuido do seu: casco, velas, faixas, bandeira, emblema bordado e " +
                       "figura de proa. Barcos novos você compra com o Capitão Ivo, no cais."
            };
            // This dialog is closed before the shipyard opens.
            dialog.Add("Personalizar meus navios", () => { Close(); OpenShipyard(); });
            dialog.Add("Fechar", Close);
        }

        // Chegada na cidade (anuncia) + carga/descarga dos moradores conforme a distância.
        private void UpdateSettlements(Vector3 pp)
        {
            // Does nothing outside realm 0 or on maps with no settlements. The first qualifying
            // call places the residents, because PlaceFolk creates the list through EnsureFolk.
            if (gen == null || gen.realm != 0 || gen.settlements.Count == 0) return;
            if (folk == null) PlaceFolk(); // lazy (1x por carregamento do mundo)
            Vector2 here = new Vector2(pp.x, pp.z);
            // Building needs the surface and no loading in progress. Dropping ignores loading and
            // checks only distance, dungeon and sky.
            bool surface = !inSky && !inDungeon && !loading;
            // Constrói o morador quando o jogador chega perto e solta quando fica longe ou sai da superfície.
            foreach (Folk f in folk)
            {
                if (!f.ok) continue;
                float d = (here - f.spot).magnitude;
                // A resident is built within SideBuildR but dropped only beyond 280 units. As long
                // as SideBuildR is below 280, the gap keeps a resident at the edge from being
                // rebuilt and removed on every small move.
                if (f.npc == null) { if (surface && d < SideBuildR) BuildFolk(f); }
                else if (d > 280f || inDungeon || inSky) DropFolk(f);
            }
            // The current settlement is cleared in the sky or a dungeon, so coming back down
            // counts as a new arrival.
            WorldGen.Settlement s = (!inSky && !inDungeon) ? gen.SettlementAt(pp.x, pp.z, 0f) : null;
            if (s != curSettle)
            {
                curSettle = s;
                // The banner shows only on entering a settlement and only while cutOn is false.
                // curSettle is updated either way, so an arrival while cutOn is set never shows a
                // banner later.
                if (s != null && !cutOn)
                {
                    // Kind 0 is labelled a village and kind 1 a camp; every other kind is labelled
                    // a port.
                    string kind = s.kind == 0 ? "vila" : s.kind == 1 ? "acampamento" : "porto";
                    Fx.Banner(s.name.ToUpperInvariant(), kind + "  •  zona segura  •  santuário", SettleCol, 2.6f);
                }
            }
        }

        /// <summary>
        /// The map icon uses the same kind split: 2 is an anchor, 1 a tent and anything else a
        /// house.
        /// </summary>
        private static string SettleGlyph(WorldGen.Settlement s) =>
            s.kind == 2 ? "anchor" : s.kind == 1 ? "tent" : "house";
        /// <summary>
        /// Blue for kind 2, orange for kind 1 and green for the rest, matching the glyph choice
        /// above.
        /// </summary>
        private static Color SettleIconCol(WorldGen.Settlement s) =>
            s.kind == 2 ? new Color(0.4f, 0.75f, 1f) : s.kind == 1 ? new Color(1f, 0.7f, 0.35f) : new Color(0.55f, 0.95f, 0.6f);

        // Névoa do Porto Oeste: partículas leves em volta do jogador quando ele está perto do porto.
        private void UpdatePortMist(Vector3 pp, float dt)
        {
            // Mist appears only on the surface near the porto_oeste settlement: within its radius
            // plus 90 units of its centre, measured on the horizontal plane.
            if (gen == null || gen.realm != 0 || inSky || inDungeon || player == null) return;
            WorldGen.Settlement s = gen.SettlementByKey("porto_oeste");
            if (s == null) return;
            if (Vector2.Distance(new Vector2(pp.x, pp.z), s.c) > s.r + 90f) return;
            // The timer counts down by frame time. Each time it runs out, it resets to 0.12
            // seconds and two motes spawn, about 17 per second.
            mistT -= dt;
            if (mistT > 0f) return;
            mistT = 0.12f; // ritmo de spawn: enche o ar sem virar poluição de partícula
            // Spawning happens inside a NetSync.Local scope, which is disposed when the block
            // ends.
            using (NetSync.Scope no = NetSync.Local())
            {
                for (int i = 0; i < 2; i++)
                {
                    // Each mote appears at a random point within 26 units of the player, 0.3 to
                    // 2.4 above the ground there. It drifts slowly sideways and fades from 0.22
                    // alpha to 0.
                    Vector2 off = Random.insideUnitCircle * 26f;
                    float wx = pp.x + off.x, wz = pp.z + off.y;
                    Vector3 pos = new Vector3(wx, gen.Ground(wx, wz) + Random.Range(0.3f, 2.4f), wz);
                    Color c = new Color(0.86f, 0.9f, 0.94f, 0.22f);
                    Fx.Mote(pos, new Vector3(Random.Range(-0.6f, 0.6f), 0.05f, Random.Range(-0.6f, 0.6f)), c,
                            new Color(c.r, c.g, c.b, 0f), Random.Range(1.4f, 2.6f), 4.5f, 0f);
                }
            }
        }

        // ===== Estoque compartilhado da guilda =====
        private static string StoreItemName(int kind, int idx)
        {
            switch (kind)
            {
                case 0: return HomeFarm.PName(idx);
                // Material indices are range-checked and fall back to "?", while the other kinds
                // pass the index straight through. Kind 0 names come from HomeFarm, and any kind
                // other than 0 or 1 is treated as a block.
                case 1: return idx >= 0 && idx < Materials.Count ? Materials.Names[idx] : "?";
                default: return BlockDefs.Name(idx);
            }
        }
        private void OpenSharedStore(int scope, int id = -1)
        {
            // Both checks return before any state changes, so a failed open leaves the previous
            // dialog and store state as they were.
            if (!WorldNet.Online || WorldNet.I == null) { Toast("Estoque", "só online", C("")); return; }
            // Só quem tem guilda: o estoque vive no servidor, por guilda.
            if (myGuild == null)
            {
                Toast("Estoque", "você precisa estar numa guilda", C(""));
                return;
            }
            // The open dialog is dropped and the item list emptied before the request, so old
            // items never show while the reply is pending.
            dialog = null;
            storeOpen = true; storeScope = scope; storeId = id;
            storeItems.Clear();
            RequestStore();
            Sfx.Play(Snd.Click, 0.6f, 1.1f);
        }
        private void RequestStore()
        {
            // storeReqT is reset on each send. Scope and id are copied into locals so the writer
            // lambda uses the values from the moment of sending.
            storeReqT = 0f;
            int sc = storeScope, id = storeId;
            // Message 138 carries the scope as one byte and the id as an int. The byte cast
            // truncates scopes outside 0 to 255, and the default id is -1.
            WorldNet.I.SendSocial(138, w => { w.Write((byte)sc); w.Write(id); });
        }
    }
}
