using UnityEngine;

namespace SelvaNex
{
    // Estado do voo: montaria voadora, asas, Espada Voadora e o rasante; e o envio da posição do barco/montaria.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- montaria voadora ----
        bool mountAir;                      // a montaria está no ar
        float mountTakeoffAt;               // antes disso a montaria não decola (fôlego)
        Vector3 lastFacing;                 // para a inclinação nas curvas
        float flyBank, flyPitch;
        float boostCd, boostT;              // Q: impulso
        float evadeCd, evadeSpdT;           // E: manobra evasiva
        bool flyDiving;                     // rasante em curso
        bool wingsReady;                    // asas recolhidas: Espaço voa de novo

        static readonly Vector3 StablePos = new Vector3(140f, 170f, 96f);   // Estábulo dos Voos (ilhota nordeste)

        // ---- rede ----
        float boatNetT, rideNetT;
        bool boatWasShared;

        /// <summary>Topo do relevo em volta (o teto do voo se mede dele): o mais alto num raio de 48 u.</summary>
        float FlyTerrainTop(Vector3 pos, float ground)
        {
            float top = ground;
            if (gen == null) return top;
            for (int r = 1; r <= 3; r++)
                for (int i = 0; i < 8; i++)
                {
                    float a = i * Mathf.PI / 4f, d = r * 16f;
                    top = Mathf.Max(top, gen.Ground(pos.x + Mathf.Cos(a) * d, pos.z + Mathf.Sin(a) * d));
                }
            return top;
        }

        void ToggleWings()
        {
            if (player == null) return;
            if (wingsOn) { DismissWings(true); return; }
            if (!CanWings(out string why)) { Toast("Asas", why, new Color(1f, 0.6f, 0.5f)); return; }
            if (mySword != null) DismissSword(false);
            wingsOn = true; wingsReady = false;
            Hud.FlyMode = true;
            player.flying = true; player.vy = 9f;
            Vector3 p = player.transform.position;
            Sfx.Play(Snd.WingOpen, 0.85f, 0.9f); Sfx.Play(Snd.Wind, 0.5f, 1f);
            using (NetSync.Local()) Fx.Burst(p + Vector3.up * 1.5f, Color.white, 18, 5f, 0.1f, 0.6f, -1f, 0.5f);
        }

        void ToggleSword()
        {
            if (player == null) return;
            if (mySword != null) { DismissSword(true); return; }
            if (!CanSword(out string why)) { Toast("Espada Voadora", why, new Color(1f, 0.6f, 0.5f)); return; }
            wingsReady = false;
            SwordRig.AddMat = PoolMat(); SwordRig.Halo = HaloSprite();
            mySword = SwordRig.Attach(player, Save.swordModel, Save.swordColor, Save.swordGlowLv, Save.swordAuraLv);
            player.flying = true; player.vy = 6f;
            Hud.FlyMode = true;
            Vector3 p = player.transform.position;
            Sfx.Play(Snd.Wind, 0.6f, 1.3f);
            using (NetSync.Local()) Fx.Ring(p, 0.6f, SwordRig.Edge(Save.swordColor), 36, 10f, 0.2f, 0.25f, 0.5f);
        }

        /// <summary>Rastro de fogo do rasante de `from` até `to` (larguras w0 na saída e w1 no fim).</summary>
        void Prop(Vector3 from, Vector3 to, float w0, float w1, float life, Color? col, bool net)
        {
            Vector3 d = to - from;
            float len = d.magnitude;
            if (len < 0.05f) return;
            Color c = col ?? new Color(1f, 0.5f, 0.15f);
            if (net) Trail(); else using (NetSync.Local()) Trail();
            void Trail()
            {
                Fx.Shot(0, from, d / len, len, c, w0, life);
                Fx.Burst(to, Color.Lerp(c, Color.white, 0.3f), 3, 2f, w1 * 0.15f, life * 4f, 0f, 0.4f);
            }
        }
    }
}
