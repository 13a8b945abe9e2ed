using UnityEngine;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Collections;

namespace SelvaNex
{
    // Ajustes de câmera guardados no aparelho.
    public static class CameraPrefs
    {
        static bool loaded;
        static bool allow3D;
        static bool lockIso;
        static bool shake;
        static bool action;
        static int viewDist;

        static void Load()
        {
            if (loaded) return;
            loaded = true;
            // Prefs load once, on the first property access; every getter and setter calls Load
            // first so a setter never overwrites values that were not read yet.
            allow3D   = PlayerPrefs.GetInt("Obsanix.Allow3D", 0) == 1;
            lockIso   = PlayerPrefs.GetInt("Obsanix.LockIso", 0) == 1;
            shake     = PlayerPrefs.GetInt("Obsanix.ShakeOn", 0) == 1;
            action    = PlayerPrefs.GetInt("Obsanix.ActionCam", 1) == 1;
            // Clamped so a stored value out of range can never index past ViewRadii.
            viewDist  = Mathf.Clamp(PlayerPrefs.GetInt("Obsanix.ViewDist", 2), 0, ViewNames.Length - 1); // alcance da câmera
        }
        // 0=Curta .. 4=Extrema: quanto olha à frente e ao redor.
        public static readonly string[] ViewNames = { "Curta", "Média", "Longa", "Máxima", "Extrema" };
        /// <summary>
        /// Same length and order as ViewNames; ViewRadius indexes this with the clamped ViewDist.
        /// </summary>
        static readonly float[] ViewRadii = { 160f, 240f, 360f, 480f, 640f };

        // O jogo é sempre visto de cima.
        public static bool Allow3D   { get { Load(); return false; } set { Load(); allow3D   = value; PlayerPrefs.SetInt("Obsanix.Allow3D",   value ? 1 : 0); PlayerPrefs.Save(); } }
        /// <summary>
        /// The getter ignores the stored value and always returns false; the setter still persists
        /// it.
        /// </summary>
        public static bool LockIso   { get { Load(); return false; } set { Load(); lockIso   = value; PlayerPrefs.SetInt("Obsanix.LockIso",   value ? 1 : 0); PlayerPrefs.Save(); } }
        /// <summary>
        /// The getter always returns true whatever was stored.
        /// </summary>
        public static bool ActionCam { get { Load(); return true;  } set { Load(); action    = value; PlayerPrefs.SetInt("Obsanix.ActionCam", value ? 1 : 0); PlayerPrefs.Save(); } }
        public static int  ViewDist  { get { Load(); return viewDist; }
            set { Load(); viewDist = Mathf.Clamp(value, 0, ViewNames.Length - 1); PlayerPrefs.SetInt("Obsanix.ViewDist", viewDist); PlayerPrefs.Save(); } }
        /// <summary>
        /// Goes through the ViewDist getter, so loading and clamping apply; ViewDist 2 gives 360.
        /// </summary>
        public static float ViewRadius => ViewRadii[ViewDist];
        public static bool Shake     { get { Load(); return shake;     } set { Load(); shake     = value; PlayerPrefs.SetInt("Obsanix.ShakeOn",   value ? 1 : 0); PlayerPrefs.Save(); } }
    }

    // Câmera vista de cima, olhando para baixo em direção ao alvo (o jogador, os lutadores, o pôster).
    // Rotaciona em torno do prumo do alvo, então nunca gira de lado.
    public class CameraRig : MonoBehaviour
    {
        /// <summary>
        /// Last CameraRig to run Awake; other code reaches the camera through this.
        /// </summary>
        public static CameraRig I;
        public Camera cam;
        public float pitch = 60f;          // inclinação pra baixo (não cai pra reto-em-cima)
        public float yaw;
        public float minDist = 17f;
        public float maxDist = 40f;
        public float showcaseSway = 20f;   // varredura dos pôsteres
        public Vector3 showcaseOffset = new Vector3(-0.9f, 0.45f, 0f); // deslocamento do foco no pôster
        public float showcaseDist = 6.5f;
        public float showcasePitch = 12f;
        public bool showcase;
        public Vector3 showcasePoint;
        private float showcaseAngle;
        public float showcaseYaw;
        public float followDist = 18f; public float followPitch = 52f; public float followHeight = 1f; // modo Segue, bem por trás do boneco
        public Transform follow;
        public float followYaw;
        public Vector3 carry;            // empurrão do foco, aplicado uma vez e zerado
        public float followSide;         // desloca horizontalmente em Segue (ombro), para as caixinhas não taparem o boneco
        public float fovBoost;           // abertura extra do FOV acima do base
        public bool followSharp;         // segue o olhar sem folga
        private Vector3 focus;
        private float dist = 22f;
        private float baseFov = -1f;     // FOV do editor, para o torcido voltar exatamente
        private float savedNear = -1f;   // near clip original, enquanto a câmera está em 1ª pessoa
        private float focusDist = 6.5f;
        private Transform focusTarget;
        private float focusUntil;
        private float curPitch = 52f;    // suavização: a câmera "vai" em vez de cortar no input
        private float curYaw;
        public static float ExtraScale = 1f;   // 1ª pessoa: multiplica o fator do boneco
        private float colDist = -1f;           // braço de colisão atual (suavizado, para não serrilhar)
        private float groundLift;               // quanto a câmera já subiu para não atravessar o chão
        public static System.Func<float, float, float> GroundAt;   // topo do terreno na posição
        public static System.Func<Vector3, Vector3, Vector3> Collide;   // empurra a câmera para fora das paredes
        public static System.Func<float> CeilY;    // teto: a câmera não fura lá em cima
        public bool firstPerson;         // câmera em 1ª pessoa
        private Transform scaleOf;       // alvo de que o fator de acompanhamento foi tirado
        private Fighter scaleFighter;

        // Câmera de replay/espectador: quando ligada, posição, rotação e FOV vêm de fora.
        public static bool Override;
        public static Vector3 OvPos;
        public static Quaternion OvRot = Quaternion.identity;
        public static float OvFov = -1f;

        public Vector3 Focus => focus;

        void Awake()
        {
            I = this;
            cam = GetComponent<Camera>();
        }
        // Durante a gravação o foco vira evento, para o replay repetir o mesmo corte.
        public void FocusOn(Transform t, float seconds, float distance = 6.5f)
        {
            if (NetSync.Recording)
            {
                int fi = NetSync.FighterIndex(t);
                // Only fighters NetSync can index are recorded; the local focus below is applied
                // either way.
                if (fi >= 0) { var w = NetSync.Ev(EvOp.Focus); w.Write(fi); w.Write(seconds); w.Write(distance); }
            }
            // Unscaled time, so slow motion does not stretch the focus window.
            focusTarget = t; focusUntil = Time.unscaledTime + seconds; focusDist = distance;
        }
        public void SnapShowcase() { focus = showcasePoint + showcaseOffset; dist = showcaseDist; curPitch = showcasePitch; curYaw = showcaseYaw; }
        public void SnapTo(Vector3 point, float distance) { focus = point; dist = distance; }
        // FOV parado da câmera: a do editor, de quando ela está olhando para frente.
        public float BaseFov => baseFov > 1f ? baseFov : (cam != null ? cam.fieldOfView : 45f);
        public float FollowScaleNow => FollowScale();
        // Fator de tamanho do boneco seguido, com o Fighter em cache.
        float FollowScale()
        {
            if (follow != scaleOf)
            {
                scaleOf = follow;
                scaleFighter = follow != null ? follow.GetComponent<Fighter>() : null;
            }
            // Race scale is clamped to 1..2.2 before ExtraScale multiplies it; with no Fighter or
            // look only ExtraScale is used.
            return scaleFighter != null && scaleFighter.look != null
                ? Mathf.Clamp(VoxelFactory.RaceScale(scaleFighter.look), 1f, 2.2f) * ExtraScale
                : ExtraScale;
        }

        void LateUpdate()
        {
            // Destroyed targets compare equal to null in Unity; removing them first keeps the
            // bounds from reading dead transforms.
            targets.RemoveAll(t => t == null);
            // Frame time is capped at 0.05 s so a hitch cannot make the smoothing jump all the way
            // in one frame.
            float udt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // An imposed camera skips all follow, terrain and collision logic below.
            if (ApplyOverride(udt)) return;
            Vector3 goalFocus; float goalDist, pp = pitch, pyaw = yaw;
            if (showcase)
            {
                // The sway phase is 8 per second times 0.05, so one full sweep takes about 15.7 s.
                showcaseAngle += udt * 8f;
                goalFocus = showcasePoint + showcaseOffset; goalDist = showcaseDist; pp = showcasePitch;
                pyaw = showcaseYaw + Mathf.Sin(showcaseAngle * 0.05f) * showcaseSway;         // varredura leve
            }
            else if (focusTarget != null && Time.unscaledTime < focusUntil)  // golpe em câmera lenta: foca em quem acertou
            {
                goalFocus = focusTarget.position + Vector3.up * 1.1f; goalDist = focusDist; pp = 40f;   // mais baixo na lateral: lê o rosto
            }
            else if (follow != null)
            {
                // Escala pelo tamanho do boneco; ExtraScale (1ª pessoa) multiplica por cima.
                float k = FollowScale();
                goalFocus = follow.position + Vector3.up * (followHeight * k);
                if (followSide != 0f)
                    goalFocus += Quaternion.Euler(0f, followYaw, 0f) * Vector3.right * (followSide * k);
                // Close follow distances scale fully with the fighter, far ones do not: followDist
                // 18 gives weight 1, distance 18; followDist 6 gives 6·k.
                goalDist = followDist * Mathf.Lerp(k, 1f, Mathf.Clamp01((followDist - 6f) / 10f));
                pp = followPitch; pyaw = followYaw;
            }
            else if (targets.Count == 0) { goalFocus = Vector3.zero; goalDist = 24f; }
            else
            {
                Bounds b = new Bounds(targets[0].position, Vector3.zero);
                foreach (Transform t in targets) if (t) b.Encapsulate(t.position);
                goalFocus = b.center + Vector3.forward * 0.5f;   // empurra o enquadramento 0,5 para frente
                float span = Mathf.Max(b.size.x * 0.9f, b.size.z * 1.25f);
                // Two targets 10 apart on x give span 9, distance 14+8.55=22.55, kept inside
                // minDist..maxDist.
                goalDist = Mathf.Clamp(14f + span * 0.95f, minDist, maxDist);    // aproxima quando os lutadores se juntam
            }
            // carry is added before the blend, so the push is felt once and then eased back out.
            focus += carry; carry = Vector3.zero;
            // Exponential blend keeps the easing frame-rate independent: rate 9 in a focused hit,
            // 7 while following, 4 when framing the fight.
            float blend = 1f - Mathf.Exp(-udt * ((focusTarget != null && Time.unscaledTime < focusUntil) ? 9f : this.follow != null ? 7f : 4f));
            // The height before the lerp, so vertical smoothing below can override the lerped y.
            float prevY = focus.y;
            focus = Vector3.Lerp(focus, goalFocus, blend);
            if (firstPerson && this.follow != null)
            {
                // 1ª pessoa: o foco vai direto aos olhos; só a altura suaviza passos pequenos.
                focus = goalFocus;
                // Steps above 1.6 snap straight to the new height instead of easing.
                if (Mathf.Abs(goalFocus.y - prevY) < 1.6f)
                    focus.y = Mathf.Lerp(prevY, goalFocus.y, 1f - Mathf.Exp(-udt * 18f));
                dist = goalDist;
            }
            else
            {
                // Seguindo, a altura do foco entra suave; não no golpe focado nem em saltos grandes.
                if (this.follow != null && !(focusTarget != null && Time.unscaledTime < focusUntil))
                {
                    if (!showcase && Mathf.Abs(goalFocus.y - prevY) < 6f)
                        focus.y = Mathf.Lerp(prevY, goalFocus.y, 1f - Mathf.Exp(-udt * 4.5f));
                }
            }
            dist  = Mathf.Lerp(dist, goalDist, blend);
            // Com followSharp o olhar acompanha bem mais rápido.
            float tf = firstPerson && this.follow != null ? 1f
                     : (this.follow != null && followSharp && !showcase && !(focusTarget != null && Time.unscaledTime < focusUntil))
                       ? 1f - Mathf.Exp(-udt * 22f)
                       : blend;
            curPitch = Mathf.LerpAngle(curPitch, pp, tf);       // Mathf.Lerp no ângulo ia pelo caminho errado atravessando 0/360
            curYaw   = Mathf.LerpAngle(curYaw, pyaw, tf);
            Quaternion rot = Quaternion.Euler(curPitch, curYaw, 0f);
            // The camera sits dist behind the focus along the look direction.
            Vector3 pos = focus - rot * Vector3.forward * dist;
            if (this.follow != null && GroundAt != null && !firstPerson)
            {
                // A câmera sente o terreno em volta do ponto dela e sobe o suficiente para passar por cima:
                // sem isso a subida do chão a engolia, e a rampa simplesmente sumia da tela.
                float ground = GroundAt(pos.x, pos.z);
                // Samples 1.1 around the camera and takes the highest, so a slope beside the
                // camera also lifts it.
                ground = Mathf.Max(ground, Mathf.Max(Mathf.Max(GroundAt(pos.x + 1.1f, pos.z), GroundAt(pos.x - 1.1f, pos.z)),
                        Mathf.Max(GroundAt(pos.x, pos.z + 1.1f), GroundAt(pos.x, pos.z - 1.1f))));
                ground += 0.9f;
                float wantLift = Mathf.Max(0f, ground - pos.y);
                // Rises at rate 10 but settles back at 3.5, so the camera climbs fast and eases
                // down.
                groundLift = Mathf.Lerp(groundLift, wantLift, 1f - Mathf.Exp(-udt * (wantLift > groundLift ? 10f : 3.5f)));
                // The lift never lags more than 1.2 under what the terrain needs.
                if (wantLift > groundLift + 1.2f) groundLift = wantLift - 1.2f;   // limita o atraso da subida
                if (groundLift > 0.01f)
                {
                    pos.y += groundLift;
                    Vector3 fd = focus - pos;
                    // After lifting, the camera re-aims at the focus so the fighter stays centred.
                    if (fd.sqrMagnitude > 0.01f) rot = Quaternion.LookRotation(fd);
                }
            }
            else groundLift = 0f;
            if (this.follow != null && CeilY != null && !firstPerson)
            {
                float ceil = CeilY();
                if (pos.y > ceil)
                {
                    Vector3 lat = new Vector3(pos.x - focus.x, 0f, pos.z - focus.z);
                    float vy = ceil - focus.y;
                    // Keeps the arm length dist when pinned at the ceiling: horizontal reach is
                    // sqrt(dist² − vy²), at least sqrt(0.5) so it never hits zero.
                    float hor = Mathf.Sqrt(Mathf.Max(0.5f, dist * dist - vy * vy));
                    if (lat.sqrMagnitude > 0.001f) lat = lat.normalized * hor;
                    pos = new Vector3(focus.x + lat.x, ceil, focus.z + lat.z);
                    Vector3 fd = focus - pos;
                    if (fd.sqrMagnitude > 0.01f) rot = Quaternion.LookRotation(fd);
                }
            }
            if (this.follow != null && Collide != null && !showcase && !firstPerson)
            {
                // Runs after the terrain and ceiling moves, so it shortens the final arm.
                Vector3 clear = Collide(focus, pos);
                float wantBraço  = (pos - focus).magnitude;
                float wantCol    = (clear - focus).magnitude;
                // Aproxima a câmera rápido e abre devagar: nunca pisca dentro de uma parede.
                colDist = colDist <= 0f ? wantCol
                     : wantCol < colDist ? Mathf.Lerp(colDist, wantCol, 1f - Mathf.Exp(-udt * 25f))
                     : Mathf.Lerp(colDist, wantCol, 1f - Mathf.Exp(-udt * 4f));
                // The arm never grows past the unobstructed length.
                colDist = Mathf.Min(colDist, wantBraço);
                if (wantBraço > 0.01f) pos = focus + (pos - focus) * (colDist / wantBraço);
            }
            else colDist = -1f;
            if (Fx.I != null && Fx.I.shake > 0f && CameraPrefs.Shake)
            {
                float m = Fx.I.shake * 0.1f;
                // Posição e rotação.
                pos += new Vector3(Random.Range(-m, m), Random.Range(-m, m), Random.Range(-m, m)) * 0.5f;
                rot *= Quaternion.Euler(Random.Range(-m, m) * 1.5f, Random.Range(-m, m) * 1.5f, Random.Range(-m, m) * 2f);
            }
            transform.SetPositionAndRotation(pos, rot);
            if (cam != null)
            {
                // The editor FOV is captured on the first frame and fovBoost is added on top of
                // it.
                if (baseFov < 0f) baseFov = cam.fieldOfView;
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, baseFov + fovBoost, 1f - Mathf.Exp(-udt * 3f));
                if (firstPerson && follow != null)
                {
                    if (savedNear < 0f) savedNear = cam.nearClipPlane;
                    // Near clip 0.05 in first person so geometry right at the eyes is not cut; the
                    // original is restored when leaving.
                    if (cam.nearClipPlane != 0.05f) cam.nearClipPlane = 0.05f;
                }
                else if (savedNear > 0f)
                {
                    cam.nearClipPlane = savedNear; savedNear = -1f;
                }
            }
        }

        // Posição e olhar impostos de fora (replay/espectador); a sacudida obedece ao CameraPrefs.
        bool ApplyOverride(float udt)
        {
            if (!Override) return false;
            Vector3 p = OvPos; Quaternion r = OvRot;
            // Mesma sacudida do LateUpdate.
            if (Fx.I != null && Fx.I.shake > 0f && CameraPrefs.Shake)
            {
                float m = Fx.I.shake * 0.1f;
                p += new Vector3(Random.Range(-m, m), Random.Range(-m, m), Random.Range(-m, m)) * 0.5f;
                r *= Quaternion.Euler(Random.Range(-m, m) * 1.5f, Random.Range(-m, m) * 1.5f, Random.Range(-m, m) * 2f);
            }
            transform.SetPositionAndRotation(p, r);
            // Mantém foco, inclinação e giro coerentes com o olhar imposto.
            Vector3 e = OvRot.eulerAngles;
            curPitch = e.x; curYaw = e.y;
            // The focus is rebuilt from the imposed pose, so the normal camera resumes without a
            // jump when Override turns off.
            focus = OvPos + OvRot * Vector3.forward * dist;
            if (cam != null)
            {
                if (baseFov < 0f) baseFov = cam.fieldOfView;
                // OvFov at or below 1 means no imposed FOV and falls back to the base.
                float want = OvFov > 1f ? OvFov : baseFov;
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, want, 1f - Mathf.Exp(-udt * 6f));
            }
            return true;
        }
        public readonly List<Transform> targets = new List<Transform>();
        /// <summary>Liga ou desliga o olhar em 1ª pessoa.</summary>
        public void SetFpsLook(bool on) { firstPerson = on; }
    }
}
