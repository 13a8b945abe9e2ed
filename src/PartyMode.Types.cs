using UnityEngine;

namespace SelvaNex
{
    // Tipos internos da Festa: estado, papel na rede, lugares, convidados e a geografia dos mapas.
    public partial class PartyMode
    {
        /// <summary>Estado da festa. Os valores até Final vão no evento 1 (o Apply limita a 0..10).</summary>
        public enum PSt : byte { Setup, Online, Joining, Lobby, Intro, Board, MgIntro, MgCount, MgPlay, MgResults, Final, Welcome, Wait }

        public enum NetRole : byte { Off, Host, Client }

        /// <summary>Um lugar na mesa: peão, moedas, corações, itens e o estado no minigame.</summary>
        public class PSeat
        {
            public string name = "?";
            public int ch;
            public bool bot;
            public ulong owner;
            public Color color = Color.white;
            public CharacterLook look;
            public PartyPawn pawn;
            // tabuleiro
            public int coins, hp = MaxHp, space, steps, moveLeft = -1;
            public int coinsEarned, mgWins;
            public bool shield;
            public readonly int[] items = { -1, -1, -1 };
            // minigame clássico
            public Vector3 mp, mv, kb, vis, netTarget, botTarget;
            public float myaw = 180f, dashCd, dashT, hitCd, fallV, hideT, respawnT, kingAcc, botT, botSkill = 0.75f, netT;
            public bool mout, falling;
            public byte mflags;
            public int mscore, mrank, mgCoins, outTick, botPick = -1, botRound = -1;

            /// <summary>Primeiro espaço livre de item, ou -1 com as mãos cheias.</summary>
            public int FreeSlot()
            {
                for (int i = 0; i < items.Length; i++) if (items[i] < 0) return i;
                return -1;
            }

            public int ItemCount()
            {
                int n = 0;
                for (int i = 0; i < items.Length; i++) if (items[i] >= 0) n++;
                return n;
            }
        }

        /// <summary>Quem está na sala online (o mesmo papel do Mate dos outros modos).</summary>
        class PMate { public ulong id; public string name = "?"; public int ch, joinOrder; public bool ready, joined; public float joinedAt; }

        /// <summary>Plano de um lugar para começar a partida.</summary>
        public class SeatDef { public string name; public int ch; public bool bot; public ulong owner; public CharacterLook look; }

        /// <summary>Elipse do mapa: centro, raios e altura.</summary>
        class MEll { public float x, z, rx, rz, h; }

        /// <summary>Geografia de um tabuleiro: ilha, lagos, rios, desvios, monstros e casas especiais.</summary>
        class MapDef
        {
            public Vector2[] loop = new Vector2[0];
            public MBranch[] br = new MBranch[0];
            public bool sky;
            public MEll island = new MEll { rx = 60f, rz = 44f };
            public MEll[] isles = new MEll[0], plats = new MEll[0], lakes = new MEll[0], pads = new MEll[0];
            public int lakeKind, riverKind;
            public MRiver[] rivers = new MRiver[0];
            public MFall[] falls = new MFall[0];
            public MMon[] mons = new MMon[0];
            public MSweep sweep;
            public Vector2[] currents = new Vector2[0], portals = new Vector2[0], chests = new Vector2[0], shops = new Vector2[0];
            public int currentPush;
            public float spacing = 4f;
        }

        /// <summary>Tipos de evento dos minigames clássicos (os mesmos números do ApplyMg).</summary>
        static class M
        {
            public const byte MgElim = 42, MgObjSpawn = 43, MgPick = 44, MgExt = 45, MgZone = 46, MgBomb = 47,
                              MgColor = 48, MgColorDrop = 49, MgPush = 50, MgRespawn = 51, MgRingOut = 55;
        }
    }
}
