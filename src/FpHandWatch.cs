using UnityEngine;

namespace SelvaNex
{
    // Disables the attached camera and hides its children each frame, except
    // within one frame of `shownFrame` being set to the current frame.
    public class FpHandWatch : MonoBehaviour
    {
        /// <summary>
        /// Written by other code, read every LateUpdate.
        /// </summary>
        public static int shownFrame = -10;
        Camera c;

        void LateUpdate()
        {
            // Skips both the current frame and the next one after shownFrame, e.g. shownFrame 100
            // skips frames 100 and 101. The default of -10 never skips.
            if (Time.frameCount - shownFrame <= 1) return;
            if (c == null) c = GetComponent<Camera>();
            if (c != null && c.enabled) c.enabled = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                var ch = transform.GetChild(i).gameObject;
                if (ch.activeSelf) ch.SetActive(false);
            }
        }
    }
}
