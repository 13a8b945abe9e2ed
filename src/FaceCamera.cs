using UnityEngine;

namespace SelvaNex
{
    // Faz o objeto olhar pra câmera (rings de impacto) — efeito de "flash".
    public class FaceCamera : MonoBehaviour
    {
        // Velocidade de rotação contínua extra (°/seg) em torno do eixo de
        // visão, para girar o anel enquanto ele encara a câmera.
        public float spin;

        private float angle;

        private void LateUpdate()
        {
            Camera c = Camera.main;
            // Without a main camera the ring keeps its last rotation and the spin angle does not
            // advance.
            if (c == null)
            {
                return;
            }
            angle += spin * Time.deltaTime;
            // The ring is aimed along the line from camera to object, using the camera's up
            // vector, then rolled by the accumulated spin angle about that line.
            transform.rotation = Quaternion.LookRotation(
                transform.position - c.transform.position, c.transform.up
            ) * Quaternion.Euler(0f, 0f, angle);
        }
    }
}
