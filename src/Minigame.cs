using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Base de um mini-jogo rodado pelo MgRunner (R). O runner cuida de jogadores, movimento, câmera,
    /// rede, guia, contagem e placar; o mini-jogo monta a arena (Build), decide as regras no anfitrião
    /// (Host*), aplica os seus eventos em todos (Apply, tipos 64+) e desenha o que é seu.
    /// Posições são relativas a R.origin.
    /// </summary>
    public abstract class Minigame
    {
        /// <summary>O runner desta rodada (posto antes do Build).</summary>
        public MgRunner R;

        /// <summary>Câmera fixa no centro da arena / seguindo o jogador local de cima.</summary>
        public const int CamFixed = 0, CamIso = 1;

        // ---------------- guia ----------------
        public abstract int Id { get; }
        public virtual string Title => "";
        public virtual string How => "";
        public virtual string Goal => "";
        public virtual string Controls => "";
        public virtual MgHint[] Hints => new[] { MgGuide.Move };
        public virtual MgTip[] Tips => new MgTip[0];
        public virtual Color Accent => Gui.Accent;
        public virtual string ScoreLabel => "pontos";

        // ---------------- rodada ----------------
        /// <summary>Segundos de jogo (o runner escala por MgSetup.durScale).</summary>
        public virtual float Duration => 60f;
        public virtual int Theme => MgArena.ThemeSky;
        public virtual Music Music => Music.Arena;
        /// <summary>Quem sai não volta: a colocação vem da ordem de saída.</summary>
        public virtual bool Elimination => false;
        public virtual bool ShowHp => false;
        public virtual bool ShowTeamScores => true;

        // ---------------- câmera ----------------
        public virtual int CameraMode => CamFixed;
        public virtual float CamDist => 26f;
        public virtual float CamPitch => 56f;
        public virtual Vector3 CamCenter => Vector3.zero;

        // ---------------- corpo ----------------
        public virtual bool MouseAim => false;
        public virtual bool AllowJump => false;
        public virtual bool AllowDash => true;
        public virtual float MoveSpeed => 6.5f;
        public virtual float Accel => 60f;
        public virtual float BodyRadius => 0.45f;
        public virtual float RespawnTime => 3f;
        public virtual float RespawnHp => 100f;
        /// <summary>Meia largura da arena: ninguém anda além dela em chão firme.</summary>
        public virtual float Bounds => 20f;
        /// <summary>Abaixo desta altura o jogador caiu (HostFell).</summary>
        public virtual float FallY => -5f;
        /// <summary>Altura do chão em (x, z); float.NegativeInfinity é buraco.</summary>
        public virtual float Ground(float x, float z) => 0f;
        /// <summary>Parede ou obstáculo em (x, z) para o jogador p (p pode ser null).</summary>
        public virtual bool Solid(float x, float z, MgPlayer p) => false;
        public virtual float SpeedMul(MgPlayer p) => 1f;
        /// <summary>Ajuste final do deslocamento pedido (plataformas, empurrões...).</summary>
        public virtual Vector3 Assist(MgPlayer p, Vector3 v) => v;
        public virtual Vector3 SpawnPos(MgPlayer p) => R.RingSpawn(p, Mathf.Min(6f, Bounds * 0.5f));

        // ---------------- ciclo ----------------
        public virtual void Build(MgArena a, System.Random r) { a.Disk(Mathf.Min(12f, Bounds), 0f, a.Floor, a.Floor2); }
        /// <summary>Em todos, no começo da contagem (jogadores já postos).</summary>
        public virtual void OnBegin() { }
        /// <summary>Só no anfitrião, quando o jogo vale.</summary>
        public virtual void HostStart() { }
        /// <summary>Em todos, a cada quadro enquanto vale.</summary>
        public virtual void Tick(float dt) { }
        public virtual void HostTick(float dt) { }
        /// <summary>O anfitrião encerra antes do tempo quando true.</summary>
        public virtual bool HostOver() => false;
        public virtual void Cleanup() { }

        // ---------------- entrada ----------------
        /// <summary>Controle dos bots (no anfitrião): preenche a entrada como um jogador faria.</summary>
        public virtual void Bot(MgPlayer p, float dt, ref MgInput inp) { inp.move = R.Steer(p, p.botGoal, 0.5f); }
        /// <summary>Entrada de quem é controlado aqui: o mini-jogo pede ações com R.Act.</summary>
        public virtual void LocalAct(MgPlayer p, ref MgInput i, float dt) { }
        /// <summary>Ação pedida por um jogador, executada no anfitrião.</summary>
        public virtual void HostAct(MgPlayer p, int kind, Vector3 aim, int extra) { }

        // ---------------- regras no anfitrião ----------------
        public virtual void HostDamage(MgPlayer a, MgPlayer v, float dmg, Vector3 kb, float launch, int src)
        {
            if (v == null || !v.Active || v.invulnT > 0f) return;
            float after = Mathf.Max(0f, v.hp - dmg);
            R.HostHit(a, v, after, kb, launch, 0.12f);
            if (after <= 0f) HostKill(a, v);
        }

        public virtual void HostKill(MgPlayer a, MgPlayer v)
        {
            if (v == null || !v.Active) return;
            if (a != null && a != v) R.HostScore(a, a.score + 1);
            if (Elimination) R.HostOut(v, 0); else R.HostDown(v, a, RespawnTime);
        }

        /// <summary>Caiu da arena.</summary>
        public virtual void HostFell(MgPlayer p)
        {
            if (Elimination) R.HostOut(p, 1); else R.HostDown(p, null, RespawnTime);
        }

        /// <summary>Encostou num prêmio do chão: true o consome.</summary>
        public virtual bool HostPickup(MgPlayer p, int kind) => false;
        public virtual Color PickupColor(int kind) => Gui.Accent;
        public virtual void HostProjHit(MgProj pr, MgPlayer v)
        {
            var w = pr.owner != null ? MgWeapons.Get(pr.owner.weapon) : null;
            if (w == null || !w.ranged || w.proj != pr.kind) w = MgWeapons.Hands;
            HostDamage(pr.owner, v, w.dmg, pr.dir * w.kb, 0f, w.id);
        }
        public virtual void HostProjEnd(MgProj pr, Vector3 at, MgPlayer hit) { }

        // ---------------- placar ----------------
        /// <summary>Ordem dos jogadores no fim (maior é melhor).</summary>
        public virtual int PlayerKey(MgPlayer p) => p.score;
        public virtual int TeamScore(int team)
        {
            int s = 0;
            foreach (var p in R.players) if (p.team == team) s += p.score;
            return s;
        }
        /// <summary>Ordem dos times no fim (maior é melhor).</summary>
        public virtual long TeamKey(int team) => TeamScore(team);

        // ---------------- eventos e rede ----------------
        /// <summary>Evento do mini-jogo (tipo 64+), aplicado igual em todos.</summary>
        public virtual void Apply(MgEv e) { }
        public virtual void WriteSnap(BinaryWriter w) { }
        public virtual void ReadSnap(BinaryReader r) { }

        // ---------------- tela ----------------
        public virtual void DrawHud() { }
        /// <summary>Etiqueta extra sobre a cabeça (x, y: o centro da etiqueta do nome na tela).</summary>
        public virtual void DrawTag(MgPlayer p, float x, float y) { }

        /// <summary>Escolha que todos fazem igual: da semente da rodada e de um sal próprio, em 0..n-1.</summary>
        protected int SeedPick(int salt, int n)
        {
            if (n <= 1) return 0;
            int seed = R != null && R.setup != null ? R.setup.seed : 0;
            return new System.Random(unchecked(seed * 7919 + salt * 104729)).Next(n);
        }
    }
}
