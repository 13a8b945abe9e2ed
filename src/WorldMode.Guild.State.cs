using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- guildas e comunidades: as 12 cores da paleta e os emblemas prontos (na ordem de EmblemKeys) ----
        static readonly Color[] GuildPalette =
        {
            new Color(0.86f, 0.24f, 0.24f), new Color(0.95f, 0.55f, 0.18f), new Color(0.98f, 0.84f, 0.28f),
            new Color(0.38f, 0.8f, 0.34f), new Color(0.2f, 0.72f, 0.62f), new Color(0.3f, 0.66f, 0.96f),
            new Color(0.3f, 0.36f, 0.86f), new Color(0.62f, 0.36f, 0.9f), new Color(0.92f, 0.42f, 0.72f),
            new Color(0.92f, 0.92f, 0.9f), new Color(0.45f, 0.3f, 0.2f), new Color(0.12f, 0.13f, 0.2f),
        };
        static readonly string[] EmblemNames =
        {
            "Estrela", "Espada", "Espadas", "Escudo", "Fogo", "Gelo", "Raio", "Cura", "Flecha", "Caveira",
            "Onda", "Folha", "Coroa", "Punho", "Nota", "Lua", "Olho", "Garra", "Gema",
        };

        int gEmblem;                        // emblema pronto escolhido na fundação
        Texture2D edTex;                    // a prévia do editor de brasão
        int guildXpPending;                 // XP da guilda juntada até o próximo envio
        float guildMsgUntil;                // aviso da guilda visível até (tempo sem escala)

        // ---- estandarte fincado ----
        GameObject guildBannerGo;
        Material guildBannerMat;
        float guildBannerT;
        int guildBannerSig;
    }
}
