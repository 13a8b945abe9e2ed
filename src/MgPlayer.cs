using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Um jogador numa rodada de mini-jogo (o mesmo papel do Duelist/Soldier dos outros modos): quem é,
    /// onde está (pos, relativo a R.origin), vida, placar, arma e o estado que os bots usam.
    /// </summary>
    public class MgPlayer
    {
        // quem
        public int idx;
        public string name = "?";
        public CharacterLook look;
        public bool bot;
        public ulong owner;
        public int team;
        public Color color = Color.white;
        public float skill = 0.75f;
        /// <summary>Índice de quem pediu a rodada (o lugar na festa / na guerra).</summary>
        public int ext = -1;
        // corpo
        public MgAvatar av;
        public Vector3 pos, vis, kb;
        public float yaw, vy;
        public bool grounded = true;
        public int anim;
        // estado
        public float hp = 100f;
        public bool alive = true, down;
        public int lives;
        public float invulnT, stunT, slowT;
        public int score, kills, deaths;
        public int weapon = -1, ammo, spell, carry, ladder;
        public float actCd, skillCd, dashCd, hostActCd, hostSkillCd;
        // bots
        public int botState, botTarget = -1;
        public float botT, botT2, botT3;
        public Vector3 botGoal;

        /// <summary>Em jogo: vivo e de pé.</summary>
        public bool Active => alive && !down;

        /// <summary>Do mesmo time (nunca ele mesmo).</summary>
        public bool Mate(MgPlayer o) { return o != null && o != this && o.team == team; }
    }
}
