using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// NPC parado do mundo (mercadores, mestres, bardos...). Respira no lugar e vira o rosto
    /// para o jogador que chega perto, a menos que fixedFacing. custom substitui a pose padrão
    /// (sentado no trono, dançando...) e recebe a fase do relógio do NPC; bard = toca o alaúde.
    /// </summary>
    public class Npc : MonoBehaviour
    {
        public string npcName, role;
        public CharacterModel model;
        public bool fixedFacing;
        public bool bard;
        public System.Action<Npc, float> custom;

        float phase, lodAcc;

        void Start() { phase = Random.value * 10f; }

        void Update()
        {
            if (model == null) return;
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc, Time.deltaTime, out float dt)) return;
            phase += dt;
            if (custom != null) { custom(this, phase); return; }

            float s = Mathf.Sin(phase * 2f);
            model.hips.localPosition = new Vector3(0, model.hipsY + s * 0.012f, 0);
            model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.identity, 0.2f);
            model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.identity, 0.2f);
            if (bard)
            {
                // alaúde: a mão esquerda segura o braço do instrumento, a direita dedilha
                float strum = Mathf.Sin(phase * 9f);
                model.armL.localRotation = Quaternion.Euler(-70f, 0, -30f);
                model.armR.localRotation = Quaternion.Euler(-45f + strum * 10f, 0, 25f);
                model.torso.localRotation = Quaternion.Euler(4f, Mathf.Sin(phase * 1.5f) * 6f, 0);
                if (model.head != null) model.head.localRotation = Quaternion.Euler(Mathf.Sin(phase * 3f) * 5f, 0, Mathf.Sin(phase * 1.5f) * 4f);
            }
            else
            {
                model.armL.localRotation = Quaternion.Euler(-5f + s * 2f, 0, -8);
                model.armR.localRotation = Quaternion.Euler(-5f - s * 2f, 0, 8);
                model.torso.localRotation = Quaternion.Euler(s * 1.2f, 0, 0);
            }
            if (fixedFacing || model.root == null) return;
            // vira para o jogador que chega perto (até 6 m)
            var p = WorldMode.I != null ? WorldMode.I.player : null;
            if (p == null) return;
            Vector3 to = p.transform.position - transform.position; to.y = 0f;
            if (to.sqrMagnitude > 36f || to.sqrMagnitude < 0.01f) return;
            model.root.rotation = Quaternion.Slerp(model.root.rotation, Quaternion.LookRotation(to.normalized), dt * 5f);
        }
    }
}
