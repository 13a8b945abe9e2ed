using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ==================================================================================
        // Guia explicativo da Árvore de Talentos: abre sozinho uma vez e segue passo a passo.
        // ==================================================================================

        // Suavização 0..1 (smoothstep).
        static float TgEase(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        // Mesma cor, com o alfa multiplicado.
        static Color TgA(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, c.a * a);
        }

        void TreeGuideAutoOpen()
        {
            if (TreeOverride != null) return;
            if (treeGuideOn || Save.seenTreeGuide) return;
            Save.seenTreeGuide = true;
            WorldSave.Save();
            OpenTreeGuide();
        }

        void OpenTreeGuide()
        {
            if (TreeOverride != null) return;
            treeGuideOn            = true;
            treeGuideStep          = 0;
            treeGuideDir           = 1;
            treeGuideOpenT         = treeGuideStepT = Time.unscaledTime;
            treeGuideCardInit      = false;
            treeTab                = 0;               // a Árvore abre na primeira aba
            treeDrag               = false;
            treeTargetPan          = Vector2.zero;
            treeTargetZoom         = 0.5f;
            TreeGuideCache();
            Sfx.PlayFixed(Snd.Rune, 2, 0.5f, 1.2f);
        }

        void TreeGuideClose(bool finished)
        {
            if (!treeGuideOn) return;
            treeGuideOn = false;
            if (finished) Sfx.Play(Snd.TreeConfirm, 0.6f, NormDmg, 0f);
            else          Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
        }

        void TreeGuideGo(int step)
        {
            step = Mathf.Clamp(step, 0, TreeGuideTitles.Length - 1);
            if (step == treeGuideStep) return;
            treeGuideDir   = step > treeGuideStep ? 1 : -1;   // vai para o lado em que a seta aponta
            treeGuideStep  = step;
            treeGuideStepT = Time.unscaledTime;
            if (step == 2)                                     // recentra a câmera
            { treeTargetPan = Vector2.zero; treeTargetZoom = 0.5f; }
            if (step == 5 && loadoutWeaponTab == -2)           // abre a página da arma equipada
                loadoutWeaponTab = Save.weapon;
            TreeGuideCache();
            Sfx.Play(Snd.TreeNode, 0.4f, 1f + step * 0.05f, 0f);
        }

        // Cachê do que seria caro a cada quadro: estilos, textos e alturas do passo atual, e os
        // ícones da arma equipada (tingidos com a cor dela).

        void TreeGuideCache()
        {
            if (treeGuideBodySt == null)
            {
                // Mesma fonte do menu do jogo (Gui.UiFont).
                treeGuideBodySt = new GUIStyle(GUI.skin.label)
                {
                    wordWrap = true, richText = true, fontSize = PStar,
                    alignment = TextAnchor.UpperLeft, clipping = TextClipping.Overflow
                };
                if (Gui.UiFont != null) treeGuideBodySt.font = Gui.UiFont;
                treeGuideBodySt.padding = new RectOffset(0, 0, 0, 0);
                treeGuideBodySt.normal.textColor = Color.white;
                treeGuideTitleSt = new GUIStyle(treeGuideBodySt)
                {
                    fontSize = 28, fontStyle = FontStyle.Bold
                };
            }
            int s = Mathf.Clamp(treeGuideStep, 0, TreeGuideTitles.Length - 1);
            treeGuideLang = Loc.Lang;
            treeGuideTitleC = new GUIContent(Loc.T(TreeGuideTitles[s]));
            treeGuideBodyC  = new GUIContent(Loc.T(TreeGuideTexts[s]));
            treeGuideTitleH = treeGuideTitleSt.CalcHeight(treeGuideTitleC, TreeGuideTextW);
            treeGuideBodyH  = treeGuideBodySt.CalcHeight(treeGuideBodyC,  TreeGuideTextW);
            // o cartão se adapta ao texto do passo, sem barra de rolagem.
            treeGuideCardH  = Mathf.Max(232f, 48f + treeGuideTitleH + 10f + treeGuideBodyH) + 122f;
            treeGuidePointsW = Gui.TextWidth(Loc.T(TreePointsRule), 16);

            Weapon ws = WeaponRegistry.Sample(Mathf.Clamp(Save.weapon, 0, 41));
            treeGuideWCol   = ws.FxColor;
            treeGuideIcoA   = SkillIcons.Get(ws.PoolName(0), treeGuideWCol);
            treeGuideIcoB   = SkillIcons.Get(ws.PoolName(Mathf.Clamp(1, 0, Mathf.Max(0, ws.PoolCount - 1))), treeGuideWCol);
            treeGuideIcoStar = SkillIcons.Get("celestial", AscGold);
            treeGuideIcoSword = SkillIcons.Get("espadas", Color.Lerp(treeGuideWCol, Color.white, 0.2f));
            treeGuideIcoBig   = SkillIcons.Get("espadas", PassiveTree.GroupColors[0]);
        }

        // Na fase de input, com o guia aberto, o guia trata os eventos e o jogo não recebe
        // clique nenhum.
        void TreeGuideInputPhase()
        {
            if (!treeGuideOn) return;
            Event e = Event.current;
            if (e.type == EventType.Layout || e.type == EventType.Repaint) return;
            DrawTreeGuide();
            if (e.type != EventType.Used && e.type != EventType.Layout && e.type != EventType.Repaint)
                e.Use();
        }
    }
}
