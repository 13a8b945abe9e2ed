using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Peças de interface das cinemáticas. CutSceneHud é o que a tela da cinemática
    /// desenha por cima de tudo (recebe a área da tela); null = nada.</summary>
    public static class Ui
    {
        public static Action<Rect> CutSceneHud;

        /// <summary>
        /// Caixa de fala na parte de baixo da área: quem fala (na cor dele), o texto e um botão que
        /// segue a conversa (Enter, Espaço ou clique também seguem).
        /// </summary>
        public static void Dialog(Rect area, string text, string button, Action next, string who, Color whoCol, float size)
        {
            float w = Mathf.Min(area.width - 80f, 1100f), h = Mathf.Max(150f, size * 6.5f);
            var box = new Rect(area.center.x - w / 2f, area.yMax - h - 40f, w, h);
            Gui.RoundRect(new Rect(box.x, box.y + 4f, box.width, box.height), new Color(0f, 0f, 0f, 0.35f), 16f);
            Gui.RoundRect(box, new Color(0.06f, 0.07f, 0.1f, 0.9f), 16f);
            float y = box.y + 16f;
            if (!string.IsNullOrEmpty(who))
            {
                Gui.Text(new Rect(box.x + 28f, y, box.width - 56f, size + 6f), who, Mathf.RoundToInt(size * 0.8f), whoCol, TextAnchor.UpperLeft, 2);
                y += size + 8f;
            }
            Gui.Para(new Rect(box.x + 28f, y, box.width - 56f, box.yMax - y - 60f), text ?? "", size, Color.white);
            var btn = new Rect(box.xMax - 230f, box.yMax - 56f, 206f, 42f);
            bool go = Gui.Button(btn, button ?? "Continuar", Gui.PanelLight, Mathf.RoundToInt(size * 0.75f));
            var e = Event.current;
            if (!go && e != null && e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.Space || e.keyCode == KeyCode.KeypadEnter))
            {
                go = true;
                e.Use();
            }
            if (go) next?.Invoke();
        }
    }
}
