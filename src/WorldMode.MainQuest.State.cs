/*
 * Holds the constants and tables for the main quest, the chronicles that follow it, the craft
 * quests and the lore book. It also holds the logic that opens and reads chronicles. Chronicle
 * progress lives in the save as four lists kept side by side: chId, chStep, chProg and chState,
 * all read at the same index. UpdateChronicles appends a chronicle once the main quest's current
 * step is End and the hero's level reaches its first step, and it pads the other lists so every
 * index stays valid. ChCur and ChronInvolved then read those entries against the static ChLines
 * table, looked up by id through ChLineOf.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    // Missão principal (os NPCs da estrada, as migrações de save), as crônicas que a continuam
    // (ch:), as missões de ofício (cj:) e o livro de lore (prólogo e Memorial da Fratura).
    public partial class WorldMode : MonoBehaviour
    {
        // ---- NPCs da missão principal ----
        const string NpcLyra = "Mensageira Lyra";
        /// <summary>
        /// ChronInvolved finds an NPC by exact string match on a step's npc, so changing one of
        /// these texts can stop a chronicle from finding its NPC.
        /// </summary>
        const string NpcBram = "Patrulheira Bram";
        const string NpcKael = "Batedor Kael";
        const string NpcNilo = "Guarda Nilo";
        const string NpcAeris = "Sentinela Aeris";
        const string NpcSolenne = "Guardiã Solenne";
        const string NpcBrok = "Montanhês Brok";
        const string NpcIvo = "Capitão Ivo";

        // ---- cores dos cristais sobre os NPCs ----
        static readonly Color QuestGrey = new Color(0.6f, 0.62f, 0.68f);          // missão em andamento
        /// <summary>
        /// Same RGB as CraftOrange in the HUD colors, but public.
        /// </summary>
        public static readonly Color ServiceOrange = new Color(1f, 0.62f, 0.25f);  // serviço (loja, ofício...)

        // ---- números da jornada ----
        const float MqHuntR = 260f;              // raio da área de caça de uma etapa
        const int AscWeaponGold = 15000;
        const int CartPrice = 3000;              // Carrinho do Mercador

        static MqStep[] mqSteps;
        static Vector2[] mqHunts;
        float mqCheckT;
        bool mqHuntOk;
        Vector3 mqHuntPos;
        bool resumeSkip;

        // Migrações: etapa do save v1 → v2 e v2 → v3 (a v3 tirou as etapas de purificação, que viraram
        // missões de campo: quem estava nelas vai para a caça seguinte, do começo).
        static readonly int[] MqV2Map = { 0, 1, 2, 3, 5, 8, 10, 11, 13, 14, 15, 16 };
        /// <summary>
        /// Saves are migrated in a chain: a v1 step goes through MqV2Map and then through this
        /// table. For example, v1 step 4 becomes v2 step 5 and then v3 step 4. MqV2Map's largest
        /// value is 16, which is the last index this 17-entry table accepts.
        /// </summary>
        static readonly int[] MqV3Map = { 0, 1, 2, 3, 4, 4, 5, 6, 6, 7, 7, 8, 9, 10, 11, 12, 13 };
        /// <summary>
        /// Indexed by v2 step, with the same length as MqV3Map. The true entries are 4, 7 and 9,
        /// and each of them maps to the same v3 index as the step after it (4 and 5 → 4, 7 and 8 →
        /// 6, 9 and 10 → 7). This flag is the only thing that tells those two v2 steps apart.
        /// </summary>
        static readonly bool[] MqV3WasPurify = { false, false, false, false, true, false, false, true, false, true, false, false, false, false, false, false, false };

        // ---- missões de ofício ----
        static readonly string[] CjKey = { "cj:ferramentas", "cj:forja", "cj:runas" };
        /// <summary>
        /// Read in parallel with CjKey: index 0 pairs "cj:ferramentas" with its title, so both
        /// arrays must keep the same order and length.
        /// </summary>
        static readonly string[] CjTitle = { "Ferramentas do Ofício", "O Caminho da Bigorna", "O Caminho das Runas" };

        // ---- crônicas: as outras Missões Principais (o norte, o leste e as Ilhas Corrompidas) ----
        static ChLine[] chLines;
        /// <summary>
        /// Built on first access through ??= and then shared by every WorldMode as a static. Each
        /// line here ends with a ChKind.End step, so ChCur's clamp on a finished chronicle lands on
        /// End. UpdateChronicles reads steps[0] for the level gate and for the npc and goal in the
        /// announcement, so the first step of a line must carry those values.
        /// </summary>
        static ChLine[] ChLines => chLines ??= new[]
        {
            new ChLine { id = "norte", title = "As Ruínas do Norte", giver = NpcLyra, steps = new[]
            {
                CT(NpcLyra, "O Reino que Sangra", "Fale com a Mensageira Lyra, em Himmelstor", 26,
                   "As muralhas do Reino Antigo ainda estão de pé ao norte... e dizem que sangram luz roxa. Se o Rei profanou até os altares, precisamos saber o que ele procurava. Vá até a <b>Ruína Sangrante</b>."),
                CP("cp_ruina", "A Ruína Sangrante", "Derrote monstros em volta da Ruína Sangrante", 27,
                   "As pedras pararam de sangrar onde você passou. Mas o <b>Altar Profanado</b>, mais adiante, continua aceso."),
                CP("cp_altar", "O Altar Profanado", "Derrote monstros em volta do Altar Profanado", 29,
                   "O altar calou. Leve a notícia ao Ancião Thalor."),
                CT(NpcThalor, "O que o Altar Guardava", "Fale com o Ancião Thalor, na frente da Árvore Mãe", 29,
                   "Então o Rei procurava a Runa dos antigos... A coroa dele ainda pesa sobre estas terras. Você fez mais do que muitos, criança."),
                new ChStep { kind = ChKind.End, title = "As Ruínas do Norte" },
            }},
            new ChLine { id = "leste", title = "Além do Porto Leste", giver = NpcKael, steps = new[]
            {
                CT(NpcKael, "A Luz ao Lado da Estrada", "Fale com o Batedor Kael, na estrada da floresta", 9,
                   "Os mercadores do Porto Leste falam de uma luz roxa ao lado da estrada. Se for o que eu penso, a Fratura está cercando a Árvore pelos dois lados. Vá ver a <b>Fenda do Leste</b>."),
                CP("cp_leste", "A Fenda do Leste", "Derrote monstros em volta da Fenda do Leste", 10,
                   "A fenda perdeu força, mas o rastro segue para a <b>Selva Sombria</b>."),
                CP("cp_selva", "A Selva Sombria", "Derrote monstros em volta da Selva Sombria", 26,
                   "Os cipós roxos recuaram. O que sobrou do posto do Reino Antigo, as <b>Ruínas Partidas</b>, fica logo ao sul."),
                CP("cp_partidas", "As Ruínas Partidas do Leste", "Derrote monstros em volta das Ruínas Partidas do Leste", 28,
                   "O posto avançado está limpo. Volte ao Batedor Kael."),
                CT(NpcKael, "O Leste Respira", "Fale com o Batedor Kael, na estrada da floresta", 28,
                   "O leste respira de novo. Os mercadores vão voltar a passar, e vão saber quem abriu o caminho."),
                new ChStep { kind = ChKind.End, title = "Além do Porto Leste" },
            }},
            new ChLine { id = "ilhas", title = "As Ilhas Corrompidas", giver = NpcIvo, steps = new[]
            {
                CT(NpcIvo, "Velas Roxas no Horizonte", "Fale com o Capitão Ivo, no Porto Oeste", 30,
                   "As ilhas grandes estão mudando de cor, e os marinheiros juram que é a Fratura. Pegue o seu barco e purifique cada uma delas."),
                new ChStep { kind = ChKind.PurifySet, title = "As Cinco Ilhas", goal = "Purifique os pontos de corrupção das ilhas grandes", lv = 32,
                             cps = new[] { "cp_ilha0", "cp_ilha1", "cp_ilha2", "cp_ilha3", "cp_ilha4" }, xp = ChXp(32, 1f), gold = ChGold(32, 1f) },
                CT(NpcIvo, "O Mar Livre", "Fale com o Capitão Ivo, no Porto Oeste", 34,
                   "As velas voltaram a ser brancas. Os marinheiros vão contar essa história por muitos anos."),
                new ChStep { kind = ChKind.End, title = "As Ilhas Corrompidas" },
            }},
        };

        /// <summary>
        /// Linear search by id. An id in the save that matches no line gives null, and ChCur then
        /// reports no step for that entry.
        /// </summary>
        static ChLine ChLineOf(string id)
        {
            foreach (ChLine l in ChLines) if (l.id == id) return l;
            return null;
        }

        // índice da crônica no save pelo id (sem o "ch:"), ou -1
        int ChIdx(string id) => Save != null && Save.chId != null ? Save.chId.IndexOf(id) : -1;

        // etapa atual da crônica i (a última, se já acabou); null se não há
        ChStep ChCur(int i, out ChLine ln)
        {
            // Checks against both chId and chStep, because an older save may have a shorter chStep
            // list than chId.
            ln = null;
            if (Save == null || Save.chId == null || i < 0 || i >= Save.chId.Count || i >= Save.chStep.Count) return null;
            ln = ChLineOf(Save.chId[i]);
            // Sets ln back to null so a caller never gets a line without a step.
            if (ln == null || ln.steps == null || ln.steps.Length == 0) { ln = null; return null; }
            // The clamp turns an out-of-range step into the nearest valid one. For "norte", which
            // has 5 steps, a stored step of 7 reads index 4 (End), and a negative step reads index
            // 0.
            return ln.steps[Mathf.Clamp(Save.chStep[i], 0, ln.steps.Length - 1)];
        }

        // o NPC tem algo de uma crônica para o jogador agora
        bool ChronWants(string npcName) => ChWantIdx(npcName) >= 0;

        // o NPC está numa etapa em curso de uma crônica, mas ainda não é a vez dele
        bool ChronInvolved(string npcName)
        {
            // Returns false as soon as the NPC is wanted, so for a given NPC this and ChronWants
            // are never both true.
            if (Save == null || Save.chId == null || ChronWants(npcName)) return false;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                // Skips entries with no state yet, finished chronicles, and any entry for which
                // ChOff(i) holds.
                if (i >= Save.chState.Count || Save.chState[i] == ChDone || ChOff(i)) continue;
                ChStep s = ChCur(i, out _);
                // End steps are excluded, since an End step names no one to involve.
                if (s != null && s.kind != ChKind.End && s.npc == npcName) return true;
            }
            return false;
        }

        // As crônicas abrem quando a missão principal chega ao fim e o nível alcança a primeira etapa.
        void UpdateChronicles()
        {
            // Returns at once during the opening, with no save or chronicle list, or while the
            // main quest is not at its End step.
            if (Save == null || Save.chId == null || inOpening || MqCur.kind != MqKind.End) return;
            bool added = false;
            foreach (ChLine l in ChLines)
            {
                // Each line opens only once. The level gate uses the first step's lv: leste at 9,
                // norte at 26, ilhas at 30. At level 27, one call opens norte and leste, and ilhas
                // waits for level 30.
                if (Save.chId.Contains(l.id) || Save.level < l.steps[0].lv) continue;
                // The new id goes last, and the loops below pad chStep, chProg and chState up to
                // chId's length. New entries start at step 0 with progress 0 and active state, so
                // index i means the same chronicle in all four lists.
                Save.chId.Add(l.id);
                while (Save.chStep.Count < Save.chId.Count) Save.chStep.Add(0);
                while (Save.chProg.Count < Save.chId.Count) Save.chProg.Add(0);
                while (Save.chState.Count < Save.chId.Count) Save.chState.Add(ChActive);
                Fx.Banner("NOVA MISSÃO PRINCIPAL", l.title + "  •  fale com " + l.steps[0].npc, MainGold, 3f);
                AddChat("Missões", "Nova missão principal: " + l.title + " (" + l.steps[0].goal + ").", MainGold);
                added = true;
            }
            // guideFrame is reset and the save written only once per call, and only when at least
            // one chronicle was added.
            if (added) { guideFrame = -1; WorldSave.Save(); }
        }

        // ---- livro de lore ----
        LorePage[] loreBook;
        Action<int> loreOnPage;
        int prologuePage;
        float prologuePageT;

        /// <summary>
        /// Five pages, in order, from the Old World to the hero's arrival in front of the Mother
        /// Tree.
        /// </summary>
        static readonly LorePage[] Prologue =
        {
            new LorePage { title = "O Mundo Antigo", tint = new Color(0.95f, 0.78f, 0.45f),
                text = "Houve um tempo em que o Mundo Antigo era um só: reinos de pedra e ouro, pomares nos vales e runas que guardavam o equilíbrio de todas as raças. Os magos de Magborg liam nas runas a ordem das coisas, e os povos viviam em paz sob o céu azul." },
            new LorePage { title = "A Fratura", tint = new Color(0.7f, 0.4f, 1f),
                text = "Então veio o <b>Rei Fraturado</b>. O poder dele rachou a terra como um vidro, e a rachadura correu pelo mundo inteiro: a <b>Fratura</b>. O Mundo Antigo afundou, o céu ficou roxo por cem anos, e o que a Fratura toca vira <b>Fraturado</b>: maior, furioso, sem alma." },
            new LorePage { title = "Drazyg, a Árvore Mãe", tint = new Color(0.5f, 0.95f, 0.55f),
                text = "Os poucos que ainda sabiam as <b>magias de proteção ancestrais</b> fugiram para uma terra distante e ergueram <b>Drazyg</b>, a Árvore Mãe, e o <b>Manto</b> que a cerca. Sobre os galhos dela nasceu Himmelstor, a cidade do céu: a última esperança de todas as raças." },
            new LorePage { title = "A Noite Sem Lua", tint = new Color(1f, 0.5f, 0.3f),
                text = "Mas o poder do Rei nunca parou de vazar. Numa noite sem lua, os Fraturados desceram a estrada da sua vila. As casas queimaram uma a uma, e a sua família ficou para trás. Você fugiu com a caravana, coberto de cinzas, rumo à luz do Manto." },
            new LorePage { title = "Forasteiro", tint = new Color(0.55f, 0.85f, 1f),
                text = "Agora você chega a <b>Draziland</b> de mãos vazias e com o coração em pedaços, como quase todos que chegaram antes. Aqui, quem fica procura um novo caminho e ajuda quem ainda precisa. O seu começa na frente da Árvore Mãe." },
        };

        /// <summary>
        /// Eight chapters of the Memorial of the Fracture, read in order from Bresten's childhood
        /// to the survivors who raised the Mantle.
        /// </summary>
        static readonly LorePage[] MemorialChapters =
        {
            new LorePage { title = "O Menino de Magborg", tint = new Color(0.95f, 0.8f, 0.5f),
                text = "<b>Bresten</b> nasceu pobre em Magborg, um menino magro de roupa remendada que lia runas melhor do que todos os mestres. Os outros alunos riam dele. Os mestres tinham medo." },
            new LorePage { title = "O Mestre das Sombras", tint = new Color(0.6f, 0.5f, 0.9f),
                text = "Só um mestre não teve medo: um homem obcecado por mandar no Império pelas sombras. Pegou o menino como aprendiz e o empurrou para uma arte que dizia ser para o bem da humanidade. Era magia negra: a imortalidade e o poder absoluto. O menino nem sabia." },
            new LorePage { title = "O Exílio", tint = new Color(0.8f, 0.45f, 0.4f),
                text = "Quando descobriram os estudos do mestre, ele culpou o aluno pela arte proibida e fugiu. Aos dezesseis anos, Bresten foi expulso do Império... e o mundo inteiro pagaria por isso." },
            new LorePage { title = "As Escrituras", tint = new Color(0.45f, 0.75f, 1f),
                text = "Sozinho, ele cobriu o próprio corpo de <b>escrituras rúnicas</b>, para ter aquele poder nas mãos se precisasse. Preso numa terra em guerra, despertou o que tinha escrito: necromancia, invocação e o controle dos elementos." },
            new LorePage { title = "O Herói dos Sem-Terra", tint = new Color(0.55f, 0.95f, 0.6f),
                text = "Bresten destruiu a prisão para salvar os inocentes. Os sem-terra o seguiram, e ele os guiou e os protegeu. Por um tempo, o menino que o mundo recusou foi o herói de uma legião." },
            new LorePage { title = "A Noite na Tenda", tint = new Color(0.9f, 0.35f, 0.35f),
                text = "Doente, dormindo numa tenda cercado da legião que ele mesmo tinha salvado, Bresten foi morto à noite por um dos seus, que roubou tudo o que era dele e fugiu. E, antes do sol nascer, o morto se levantou." },
            new LorePage { title = "O Rei Fraturado", tint = new Color(0.7f, 0.35f, 1f),
                text = "As escrituras gravadas no corpo não o deixaram morrer, coisa que nem ele sabia, mas levaram a consciência junto. Só sobrou o ódio. O poder dele rachou a terra, o Mundo Antigo afundou e o céu ficou roxo por cem anos." },
            new LorePage { title = "Os que Ficaram", tint = new Color(0.95f, 0.85f, 0.55f),
                text = "Os sobreviventes ergueram Drazyg e o Manto. Os nomes dos que não voltaram estão no Muro, ao lado destas pedras. Entender de onde vem a dor é o primeiro passo para enfrentá-la... e para pôr um fim nela." },
        };
    }
}
