/*
 * Holds the interface state for chat and presence, GM tools, the in-game guide, the emote wheel
 * and shop, the PvP arena and the test panel. DGo is the immediate-mode button the test panel
 * draws with, and OnStoreSocial applies the server's replies for the shared guild or territory
 * store. The store handler either refreshes the open store's item list or credits a withdrawal
 * into the save and writes it to disk.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Social, GM e guia do jogo; estoque compartilhado; roda de emotes; arena PvP; painel de testes.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- conversa e presença ----
        string lastWhisperFrom;                 // quem sussurrou por último (/r)
        Vector2 onlineScroll;
        static readonly Color StatusCol = new Color(0.72f, 0.86f, 0.78f);
        float statusSyncT, whoTimer;
        string sentStatus;                      // último status enviado
        uint sentStatusId;                      // e para qual id nosso (troca ao reconectar)
        Vector2 titleScroll;
        const int ItemBunting = 65;             // sub social do status e aviso "digitando" (e item da ilha)

        // ---- GM ----
        string gmAnnText, gmAnnName;
        bool gmAnnAdm;
        bool gmOnlineToChat;
        int gmOnlineMax;
        float gmCheck;

        // ---- guia do jogo ----
        Vector2 guideScroll, guideListScroll;
        int guideTopic;
        /// <summary>
        /// Eleven topics, each with an icon key, a title and its paragraphs.
        /// </summary>
        static readonly GuideTopic[] Guide =
        {
            new GuideTopic { icon = "play", title = "Primeiros passos", text = new[]
            {
                "WASD anda, Espaço pula, Shift esquiva. O botão esquerdo ataca com a arma na mão.",
                "Q, E e R são as habilidades da arma; a barra do R enche batendo e apanhando.",
                "F fala com os NPCs e usa o que estiver perto (portas, baús, estações). H bebe o Elixir.",
                "A missão principal aparece no canto da tela e a seta no chão aponta o caminho.",
            } },
            new GuideTopic { icon = "swords", title = "Combate e armas", text = new[]
            {
                "Cada arma é uma classe, com o próprio jeito de lutar e as próprias habilidades.",
                "Fique de olho nos avisos no chão: vermelho é dano, roxo é a Corrupção.",
                "A maestria de cada arma sobe com o uso e libera a Ascensão no nível 30.",
            } },
            new GuideTopic { icon = "star", title = "Árvore de talentos", text = new[]
            {
                "K abre a Árvore de Talentos. Cada nível dá um ponto; os nós pedem o vizinho aceso.",
                "Você pode confirmar as escolhas ou resetar a árvore quando quiser.",
            } },
            new GuideTopic { icon = "hammer", title = "Forja e runas", text = new[]
            {
                "Nas bigornas você forja armas e armaduras com os materiais que coleta.",
                "Nas mesas rúnicas você grava runas no equipamento e funde as que sobram.",
            } },
            new GuideTopic { icon = "house", title = "Ilha do Lar", text = new[]
            {
                "A sua ilha fica pelo portal do lar: construa (G), plante, crie bichos e cozinhe.",
                "O Mestre de Obras vende blocos, sementes e ração e compra a colheita.",
                "Amigos, família e guilda podem visitar se você liberar nas permissões.",
            } },
            new GuideTopic { icon = "anchor", title = "Barcos e mar", text = new[]
            {
                "A Capitã Mara vende veleiro, caravela e galeão. W/S acelera, A/D vira, F desembarca.",
                "No mar aberto, F2 invoca o seu barco por um portal.",
            } },
            new GuideTopic { icon = "guild", title = "Guildas e território", text = new[]
            {
                "Funde ou entre numa guilda no Reino dos Céus. A guilda sobe de nível com o XP de todos.",
                "Finque o estandarte nos territórios das ilhas, vença a disputa e contrate NPCs no Quadro.",
                "O Arquiteto Imperial vende os projetos gigantes para o império da guilda.",
            } },
            new GuideTopic { icon = "skull", title = "Corrupção", text = new[]
            {
                "Os altares da Corrupção abrem fendas dimensionais com chefes e recompensas.",
                "Purificar os pontos de corrupção do mundo deixa a região limpa por algumas horas.",
            } },
            new GuideTopic { icon = "crown", title = "Raides", text = new[]
            {
                "As Catacumbas e a Tumba do Inverno são raides para grupo: leiam os avisos do chefe.",
                "Os santuários de retorno guardam o ponto de volta se alguém cair.",
            } },
            new GuideTopic { icon = "wings", title = "Voo", text = new[]
            {
                "O planador (U no ar) deixa descer devagar; os círculos de vento lançam você para cima.",
                "Mais tarde, asas e a Espada Voadora levam você pelo céu.",
            } },
            new GuideTopic { icon = "book", title = "A história de Draziland", text = new[]
            {
                "O Rei Fraturado rachou o Mundo Antigo; o que a Fratura toca vira Fraturado.",
                "Os últimos magos ergueram Drazyg, a Árvore Mãe, e o Manto que a protege.",
                "O prólogo conta tudo desde o começo, página por página.",
            } },
        };

        // ---- roda e loja de emotes ----
        bool wheelHold, wheelMouseSet;
        float emoteWheelOpenT;
        int emoteWheelFrame, emoteShopSel;
        Vector2 wheelMouse0, wheelPressPos, emoteListScroll, emoteShopScroll;
        /// <summary>
        /// Seven hues in spectral order, from red to violet.
        /// </summary>
        static readonly Color[] Rainbow =
        {
            new Color(1f, 0.35f, 0.35f), new Color(1f, 0.65f, 0.25f), new Color(1f, 0.92f, 0.3f), new Color(0.4f, 0.95f, 0.45f),
            new Color(0.35f, 0.75f, 1f), new Color(0.55f, 0.45f, 1f), new Color(0.95f, 0.45f, 0.95f),
        };

        // ---- arena PvP ----
        int arenaRankMode, arenaTab;
        Vector2 arenaRankScroll, arenaHistScroll;
        float arenaRingTick;
        static readonly string[] ArenaTabNames = { "Fila", "Ranking", "Histórico", "Temporada" };
        static readonly string[] ArenaTabIcons = { "swords", "crown", "book", "star" };
        static readonly string[] ArenaModeSubs = { "Duelo", "Dupla", "Esquadrão" };   // na ordem de ArenaPvp.ModeNames
        static readonly string[] ArenaBotNames = { "Bento", "Iara", "Caio", "Lina", "Tito", "Nara", "Davi", "Olga", "Rui", "Maya" };

        // ---- painel de testes: equipamentos ----
        int dbgEqStyle, dbgEqWeapon;
        float dbgEqScroll;
        static readonly string[] DbgStyles = { "Qualquer", "Arcano (leve)", "Pesada", "Couro" };   // classes de EquipVisuals.ArmorClass

        // botão do painel de testes (dentro do grupo: mouse já no referencial dele); um clique por evento
        bool DGo(Rect r, string label, bool on, Color col, ref Vector2 mouse, ref bool mouseIn, Event ev)
        {
            // A button counts as hovered only while mouseIn is still true and the mouse lies
            // inside r. When on, it gets a tinted fill at 32% alpha and a 2 px frame; when
            // hovered, a brighter white fill and a 1 px frame.
            bool hov = mouseIn && r.Contains(mouse);
            Gui.RoundRect(r, on ? new Color(col.r, col.g, col.b, 0.32f) : new Color(1f, 1f, 1f, hov ? 0.12f : 0.06f), 8f);
            if (on || hov) Gui.RoundFrame(r, new Color(col.r, col.g, col.b, on ? 0.95f : 0.5f), on ? 2f : 1f, 8f);
            Gui.TextFit(new Rect(r.x + 6f, r.y, r.width - 12f, r.height), label, 14, on ? Color.white : new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, on ? 1 : 0);
            // Only a left-button press on a hovered button fires, and it returns true exactly
            // once.
            if (!hov || ev.type != EventType.MouseDown || ev.button != 0) return false;
            // Consuming the event and clearing mouseIn stops any button drawn later in the same
            // pass from firing on the same click.
            ev.Use();
            mouseIn = false;
            Sfx.Play(Snd.Click, 0.4f, 1.2f);
            return true;
        }

        // ---- estoque compartilhado (guilda / território) ----
        // 139: a lista do estoque aberto; 142: o que foi retirado (ou um aviso, tipo 255)
        void OnStoreSocial(byte sub, BinaryReader r)
        {
            if (sub == (byte)WPk.AvStoreGet)
            {
                // Header: scope byte, store id, then the entry count. Each entry is a kind byte,
                // an index and an amount.
                int scope = r.ReadByte(), id = r.ReadInt32(), n = r.ReadInt16();
                // A reply counts only if the store panel is open on the same scope and id; for any
                // other store the entries are still read but nothing changes.
                bool mine = storeOpen && scope == storeScope && id == storeId;
                // Clearing before refilling makes items missing from the reply disappear from the
                // list.
                if (mine) storeItems.Clear();
                for (int i = 0; i < n; i++)
                {
                    int kind = r.ReadByte(), idx = r.ReadInt16(), amt = r.ReadInt32();
                    // The key packs kind and index into one number; kind 1, index 12 becomes
                    // 100012.
                    if (mine) storeItems[kind * 100000 + idx] = amt;
                }
                if (mine) storeReqT = 0f;
                return;
            }
            // Any other sub is a withdrawal: kind, index and quantity.
            int k = r.ReadByte(), ix = r.ReadInt16(), q = r.ReadInt32();
            if (k == 255)
            {
                // The notice text is read only if bytes remain, so a notice with no text shows no
                // toast.
                string text = r.BaseStream.Position < r.BaseStream.Length ? r.ReadString() : "";
                if (!string.IsNullOrEmpty(text)) Toast("Estoque", text, Gui.Accent);
                return;
            }
            // Zero or negative quantities are ignored.
            if (q <= 0) return;
            // Kind 0 credits harvest, kind 1 materials and any other kind blocks; an index outside
            // the target array adds nothing.
            switch (k)
            {
                case 0: if (ix >= 0 && ix < Save.harvest.Length) Save.harvest[ix] += q; break;
                case 1: if (ix >= 0 && ix < Save.mats.Length) Save.mats[ix] += q; break;
                default: if (ix >= 0 && ix < Save.blocks.Length) Save.blocks[ix] += q; break;
            }
            Sfx.Play(Snd.Coin, 0.6f, 1.1f);
            Toast("Retirado do estoque", StoreItemName(k, ix) + "  ×" + q, Gui.Accent);
            // The credit is written to disk right away.
            WorldSave.Save();
        }
    }
}
