using UnityEngine;

namespace SelvaNex
{
    // Feixe de luz sobre o loot no chão: mais alto e largo quanto maior o grau (raridade 0..5).
    public static class LootBeam
    {
        public static Transform Build(Transform parent, int grade, Color col, float scale)
        {
            int g = Mathf.Clamp(grade, 0, 5);
            float height = (1.5f + g * 1.3f) * scale;
            float width = (0.35f + g * 0.08f) * scale;
            Transform t = LightPillar.Create(parent, parent.position, height, width, col);
            t.name = "FeixeDeLoot";
            return t;
        }
    }
}
