using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Foto de alta resolución al estilo captura de Steam: cualquier ángulo, cualquier
    /// tamaño EXACTO a los de Steam (920x430 cápsula destacada, 600x900 biblioteca vertical...),
    /// con opción de fondo transparente para que el recorte salga hecho en origen.
    ///
    /// Toma el control de la cámara principal (desactiva su CameraRig mientras está activo),
    /// la hace orbitar alrededor del jugador y añade una luz de recorte opcional.
    ///
    /// SALIDA: Builds/ArteSteam/<tamaño>.png en la carpeta del proyecto (fuera de Assets,
    /// para que Unity no intente importarlos y ralentice la carga).
    /// </summary>
    public class PhotoShot : MonoBehaviour
    {
        public static PhotoShot I;
        public static bool Active => I != null && I.on;
        public static string OutDir =>
            Path.GetFullPath(Path.Combine(Application.dataPath, "..", "Builds", "ArteSteam"));

        // Órbita
        public float yaw = 200f, pitch = 12f, distance = 7f, height = 1.4f, fov = 40f;
        public float side = 0f; // offset lateral (hombro)

        // Luz (rim): refuerza los bordes del personaje para aislarlo del fondo
        public bool rimLight = true;
        public float rimIntensity = 1.6f;
        public Color rimColor = new Color(0.75f, 0.85f, 1f);

        public bool lookAtTarget = true; // la cámara enfoca al jugador
        public float roll;               // inclinación de la cámara en grados (0 = recta)
        // Detiene el tiempo mientras el modo foto está activo.
        public bool freeze = false;
        public struct Size { public string name; public int w, h;
            public Size(string n, int w, int h) { name = n; this.w = w; this.h = h; } }
        // Los formatos oficiales de Steam (medidas en píxeles en la web de Packaging).
        public static readonly Size[] SteamSizes = {
            new Size("header_capsule", 920, 430),       // cápsula destacada (tienda)
            new Size("small_capsule", 462, 174),        // cápsula pequeña del grid
            new Size("main_capsule", 1232, 706),        // cápsula principal
            new Size("vertical_capsule", 748, 896),     // vertical de la tienda
            new Size("library_capsule", 600, 900),      // biblioteca
            new Size("library_hero", 3840, 1240),       // héroe de la biblioteca
            new Size("page_background", 1438, 810),     // fondo de página de tienda
            new Size("screenshot_4k", 3840, 2160),      // captura 16:9 4K
        };

        bool on;
        Camera cam;
        CameraRig rig;
        float savedFov, savedScale = 1f;

        Light rim;

        // Capa libre usada para aislar al sujeto en las fotos con fondo transparente.
        const int SubjectLayer = 26;

        public static PhotoShot Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("PhotoShot");
            UnityEngine.Object.DontDestroyOnLoad(go);
            I = go.AddComponent<PhotoShot>();
            return I;
        }

        public Transform Target
        {
            get
            {
                // In world mode the player is the target. Otherwise the rig's follow target is
                // used, and the result is null if neither exists.
                return WorldMode.Active && WorldMode.I.player != null
                    ? WorldMode.I.player.transform
                    : (CameraRig.I != null && CameraRig.I.follow != null ? CameraRig.I.follow : null);
            }
        }

        Vector3 Center
        {
            get
            {
                Transform t = Target;
                // With no target, the rig focus and then the origin are used, always raised by
                // height.
                return (t != null ? t.position : (CameraRig.I != null ? CameraRig.I.Focus : Vector3.zero))
                       + Vector3.up * height;
            }
        }

        public void SetOn(bool v)
        {
            // Repeated calls with the same state are ignored. Without this, a second "on" would
            // overwrite savedFov with the photo fov.
            if (v == on) return;
            cam = Camera.main;
            // Without a main camera the state is left unchanged, so Active stays false.
            if (cam == null) return;
            rig = cam.GetComponent<CameraRig>();
            on = v;

            if (on)
            {
                // These values are captured before anything changes so that turning off can put
                // them back. The rig is disabled only after the new orbit is read from the live
                // camera.
                savedFov = cam.fieldOfView;
                savedScale = Time.timeScale;
                // Tomar el encuadre ACTUAL como punto de partida: la foto no salta.
                Vector3 c = Center;
                Vector3 d = cam.transform.position - c;
                // The clamp keeps the orbit between 2 and 80 units, so a camera sitting on the
                // subject never starts at distance 0.
                distance = Mathf.Clamp(d.magnitude, 2f, 80f);
                // Atan2(x, z) measures yaw from +z toward +x. Place adds 180 degrees, so these
                // angles reproduce the current camera position instead of mirroring it.
                yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
                // The magnitude is floored at 0.01 and the ratio is clamped to [-1, 1], so Asin
                // never gets NaN from a zero vector or rounding just past 1.
                pitch = Mathf.Asin(Mathf.Clamp(d.y / Mathf.Max(0.01f, d.magnitude), -1f, 1f)) * Mathf.Rad2Deg;
                fov = cam.fieldOfView;
                if (rig != null) rig.enabled = false;
            }
            else
            {
                if (rig != null) rig.enabled = true;
                cam.fieldOfView = savedFov;
                if (freeze) { freeze = false; Time.timeScale = 1f; }
                if (rim != null) rim.enabled = false;
            }
        }

        void LateUpdate()
        {
            if (!on || cam == null) return;
            // This is set every frame because the comment says the game keeps writing timeScale.
            // Turning off always restores 1, not savedScale.
            if (freeze) Time.timeScale = 0f;   // se reafirma: el juego siempre va pisándolo
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Place(cam);
            UpdateRim();
        }

        public void Place(Camera c)
        {
            Vector3 p = Center;
            // Yaw is offset by 180 so that the yaw read back in SetOn lands the camera where it
            // was. A camera at d = (0,0,-5) gives yaw 180, so r faces +z and pos = p - (0,0,5),
            // the same spot.
            Quaternion r = Quaternion.Euler(pitch, yaw + 180f, 0f);
            Vector3 back = r * Vector3.forward;
            Vector3 right = r * Vector3.right;
            Vector3 pos = p - back * distance + right * side;
            c.transform.position = pos;
            c.transform.rotation = lookAtTarget
                ? Quaternion.LookRotation(p + right * side - pos, Vector3.up)
                : r;
            // la inclinación se da DESPUÉS de apuntar: gira en torno al eje de mira, así que el
            // punto al que se mira no se mueve y el personaje sigue perfectamente encuadrado.
            if (Mathf.Abs(roll) > 0.01f)
                c.transform.rotation *= Quaternion.Euler(0f, 0f, roll);
            c.fieldOfView = fov;
        }

        void UpdateRim()
        {
            if (!rimLight)
            {
                if (rim != null) rim.enabled = false;
                return;
            }
            if (rim == null)
            {
                var go = new GameObject("LuzDeRecorte");
                go.transform.SetParent(transform, false);
                rim = go.AddComponent<Light>();
                rim.type = LightType.Point;
                rim.shadows = LightShadows.None;
            }
            rim.enabled = true;
            // color y potencia por si se ajustan en caliente desde depuración
            rim.color = rimColor;
            rim.intensity = rimIntensity;
            // The range grows with distance, for example 9 + 7 * 0.4 = 11.8 at the default orbit,
            // so the light still reaches the subject when the camera pulls back.
            rim.range = 9f + distance * 0.4f;
            // por DETRÁS del sujeto, viniendo desde la dirección de la cámara: así lo bordea.
            Vector3 c = Center;
            Vector3 toCam = c - cam.transform.position;
            toCam.y = 0f;
            // When the camera is almost straight above the centre, the flat vector is near zero,
            // and +z is used instead of normalizing it.
            toCam = toCam.sqrMagnitude > 0.01f ? toCam.normalized : Vector3.forward;
            // The rim light goes 2.2 units past the subject on the side away from the camera and
            // 1.6 up, so it lights the edges. The y is flattened first so a high or low camera
            // does not push the light under the floor.
            rim.transform.position = c + toCam * 2.2f + Vector3.up * 1.6f;
        }

        /// <summary>
        /// Renderiza el encuadre a la resolución pedida con supermuestreo y lo reduce
        /// al tamaño final, lo que da el acabado fino con líneas limpias de una captura
        /// real de Steam. transparent = true renderiza solo al sujeto sobre un fondo
        /// con alfa puro para recorte directo.
        /// </summary>
        public Texture2D Render(int w, int h, int ss = 2, bool transparent = false)
        {
            if (cam == null) cam = Camera.main;
            if (cam == null) return null;
            ss = Mathf.Clamp(ss, 1, 4);
            // un render texture de 16K revienta la memoria: el supermuestreo se acota.
            while (ss > 1 && (w * ss > 16000 || h * ss > 16000)) ss--;
            int rw = w * ss, rh = h * ss;

            var rt = RenderTexture.GetTemporary(rw, rh, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 1;
            var prevTarget = cam.targetTexture;
            float prevAspect = cam.aspect;
            int prevMask = cam.cullingMask;
            CameraClearFlags prevClear = cam.clearFlags;
            Color prevBg = cam.backgroundColor;
            var grade = cam.GetComponent<ColorGrade>();
            bool prevGrade = grade != null && grade.enabled;
            var subject = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<GameObject, int>>();
            try
            {
                cam.targetTexture = rt;
                cam.aspect = (float)w / h;
                // The orbit is re-applied after the aspect change, so the still uses the current
                // photo-mode framing.
                if (on) Place(cam);

                if (transparent)
                {
                    // El sujeto va a una capa propia y la cámara pasa a renderizar SOLO
                    // esa capa, con fondo transparente y sin grading.
                    // Así el recorte (alfa) viene hecho en origen.
                    Transform sub = Target;
                    if (sub != null)
                        foreach (var rend in sub.GetComponentsInChildren<Renderer>(true))
                        {
                            // The original layer of each renderer is recorded before it is
                            // changed, so finally can restore it. This includes inactive children,
                            // because of the true argument.
                            subject.Add(new System.Collections.Generic.KeyValuePair<GameObject, int>(rend.gameObject, rend.gameObject.layer));
                            rend.gameObject.layer = SubjectLayer;
                        }
                    // Only the subject layer is drawn, on a clear colour with zero alpha. That
                    // makes alpha 0 wherever the subject is absent. Colour grading is turned off
                    // for this render.
                    cam.cullingMask = 1 << SubjectLayer;
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = new Color(0, 0, 0, 0);
                    if (grade != null) grade.enabled = false;
                }

                cam.Render();

                // 1) reducción al tamaño final
                var big = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(rt, big);
                // At ss 3 or 4 one blit would skip source pixels, so a 2x intermediate halves the
                // jump before the final size. Note that big was already filled by the direct blit
                // and is then overwritten.
                if (ss >= 3)
                {
                    var mid = RenderTexture.GetTemporary(w * 2, h * 2, 0, RenderTextureFormat.ARGB32);
                    Graphics.Blit(rt, mid);
                    Graphics.Blit(mid, big);
                    RenderTexture.ReleaseTemporary(mid);
                }

                // 2) lectura
                var prevActive = RenderTexture.active;
                RenderTexture.active = big;
                // Only transparent shots read alpha. Png still writes RGBA, and GetPixels32 yields
                // opaque alpha for RGB24.
                var tex = new Texture2D(w, h, transparent ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                tex.Apply();
                // The previous active target is put back before releasing big, so other readers
                // don't see a released texture.
                RenderTexture.active = prevActive;
                RenderTexture.ReleaseTemporary(big);
                return tex;
            }
            finally
            {
                // el sujeto vuelve a sus capas exactamente como estaban, pase lo que pase.
                foreach (var kv in subject)
                    if (kv.Key != null) kv.Key.layer = kv.Value;
                cam.cullingMask = prevMask;
                cam.clearFlags = prevClear;
                cam.backgroundColor = prevBg;
                if (grade != null) grade.enabled = prevGrade;
                cam.targetTexture = prevTarget;
                cam.aspect = prevAspect;
                // ResetAspect runs after the assignment above it, so the camera goes back to
                // following its target's own aspect.
                cam.ResetAspect();
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        /// <summary>Renderiza y guarda en Builds/ArteSteam/.</summary>
        public string Save(string name, int w, int h, int ss = 2, bool transparent = false)
        {
            Texture2D tex = Render(w, h, ss, transparent);
            if (tex == null) return null;
            Directory.CreateDirectory(OutDir);
            string path = Path.Combine(OutDir, name + "_" + w + "x" + h + "_"
                                        + DateTime.Now.ToString("HHmmss") + ".png");
            File.WriteAllBytes(path, Png(tex));
            // Save owns the texture from Render and destroys it once the bytes are written.
            // Callers of Render must destroy theirs themselves.
            UnityEngine.Object.Destroy(tex);
            return path;
        }

        /// <summary>
        /// Codifica la textura como PNG RGBA de 8 bits escrito a mano: Deflate sin
        /// compresión, cabecera zlib con su suma Adler-32 y CRC por bloque.
        /// </summary>
        public static byte[] Png(Texture2D tex)
        {
            int pw = tex.width, ph = tex.height;
            var px = tex.GetPixels32();
            // (ancho*4 + filtro) * alto == longitud del flujo descomprimido
            byte[] data = new byte[(pw * 4 + 1) * ph];
            int k = 0;
            // Rows are written from the top of the image down. GetPixels32 starts at the bottom
            // row, so y runs backwards.
            for (int y = ph - 1; y >= 0; y--)
            {
                data[k++] = 0; // byte de filtro por línea, filtro «None»
                int row = y * pw;
                for (int x = 0; x < pw; x++)
                {
                    Color32 c = px[row + x];
                    data[k++] = c.r; data[k++] = c.g; data[k++] = c.b; data[k++] = c.a;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so the stream can still be read after the deflater is
                // disposed. Disposing it first is what flushes the final block.
                using (var ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionLevel.NoCompression, true))
                    ds.Write(data, 0, data.Length);
                compressed = ms.ToArray();
            }
            uint a = 1, b = 0;
            // The checksum covers the uncompressed data, not the deflate output. For empty data it
            // would stay a = 1, b = 0, giving 1.
            foreach (byte v in data) { a = (a + v) % 65521u; b = (b + a) % 65521u; }
            uint adler = (b << 16) | a;

            using (var ms = new MemoryStream())
            {
                ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] ihdr = new byte[13];
                BE(ihdr, 0, (uint)pw); BE(ihdr, 4, (uint)ph);
                ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
                Chunk(ms, "IHDR", ihdr);
                // The 6 extra bytes are 2 header bytes in front and the 4-byte checksum at the
                // end, both big-endian.
                byte[] idat = new byte[compressed.Length + 6];
                idat[0] = 0x78; idat[1] = 0x01;
                Buffer.BlockCopy(compressed, 0, idat, 2, compressed.Length);
                BE(idat, idat.Length - 4, adler);
                Chunk(ms, "IDAT", idat);
                Chunk(ms, "IEND", new byte[0]);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// This writes a value big-endian into 4 bytes starting at `at`. The caller must leave room
        /// for them.
        /// </summary>
        static void BE(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] data)
        {
            // The CRC table is built lazily on first use and shared by all chunks. It is a static
            // field with no lock.
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint cc = n;
                    for (int k = 0; k < 8; k++)
                        cc = (cc & 1u) != 0 ? 0xEDB88320u ^ (cc >> 1) : cc >> 1;
                    crcTable[n] = cc;
                }
            }
            var len = new byte[4]; BE(len, 0, (uint)data.Length); s.Write(len, 0, 4);
            var t = System.Text.Encoding.ASCII.GetBytes(type); s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            // The CRC covers the chunk type and data but not the length field, starting from all
            // ones and inverted at the end.
            uint crc = 0xFFFFFFFFu;
            foreach (byte v in t) crc = crcTable[(crc ^ v) & 0xFF] ^ (crc >> 8);
            foreach (byte v in data) crc = crcTable[(crc ^ v) & 0xFF] ^ (crc >> 8);
            crc ^= 0xFFFFFFFFu;
            var cb = new byte[4]; BE(cb, 0, crc); s.Write(cb, 0, 4);
        }

        /// <summary>Renderiza y guarda TODOS los tamaños de capsule/héroe en una pasada.</summary>
        public int SaveAllSteam(int ss = 2)
        {
            int n = 0;
            foreach (var sz in SteamSizes)
                if (Save(sz.name, sz.w, sz.h, ss) != null) n++;
            return n;
        }
    }
}
