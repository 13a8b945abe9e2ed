using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Balanceo inercial cosmetico SUAVE: torso, cabeza, brazos, apendices (faldon/capa) y
    /// cabello (con su cadena HairSeg1/HairSeg2 cuando existe).
    ///
    ///   - Muelles suaves (Hooke + amortiguacion) que siguen la velocidad, la aceleracion y el
    ///     giro del cuerpo, mas un ritmo de caminata (amp/ph) segun la velocidad.
    ///   - La rotacion destino se calcula en LateUpdate y se deshace en Update, antes de que
    ///     la animacion escriba la pose del cuadro.
    ///   - El cabello se mantiene fuera de la silueta del cuerpo (giro de pitch por hueso y
    ///     desplazamiento hacia atras).
    ///   - LOD por distancia a la camara: muy lejos no se simula; a media distancia se
    ///     reaplica la ultima orientacion en cuadros alternos.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class BodyPhysics : MonoBehaviour
    {
        struct Spring
        {
            public float x, v;
            public void Step(float target, float k, float damp, float dt)
            {
                // Explicit Euler Hooke spring: acceleration is k·(target - x) - damp·v. Step sizes
                // are limited by the 0.05 s sdt cap.
                v += ((target - x) * k - v * damp) * dt;
                x += v * dt;
            }
        }

        CharacterModel m;
        Transform skirt, cape, hair, hairSeg1, hairSeg2;
        Spring tPitch, tRoll, hPitch, hRoll, hYaw, aPitch, aRoll, sPitch, sRoll, cPitch;
        Spring hrPitch, hrRoll, g1Pitch, g1Roll, g2Pitch, g2Roll; // cabello + sus Seg1/Seg2
        Quaternion offTorso = Quaternion.identity, offHead = Quaternion.identity, offArmL = Quaternion.identity,
            offArmR = Quaternion.identity, offSkirt = Quaternion.identity, offCape = Quaternion.identity,
            offHair = Quaternion.identity, offSeg1 = Quaternion.identity, offSeg2 = Quaternion.identity,
            qSeg1 = Quaternion.identity, qSeg2 = Quaternion.identity;
        // Rotacion destino por cuadro: se calcula en LateUpdate y ReapplyLast la aplica
        // (tambien en los cuadros que el LOD salta).
        Quaternion qTorso = Quaternion.identity, qHead = Quaternion.identity, qArmL = Quaternion.identity,
            qArmR = Quaternion.identity, qSkirt = Quaternion.identity, qCape = Quaternion.identity,
            qHair = Quaternion.identity;
        Vector3 lastPos, vel, acc;
        float lastYaw, yawRate, lastVy;
        float walkPh, walkAmp;
        bool init;
        float lodAcc;
        int lodN;
        bool hasLast;   // ya hay una orientacion aplicada que reaplicar este cuadro
        public Transform frame; // marco de referencia para posicion y yaw
        Transform lastFrame;

        public void Init(CharacterModel model)
        {
            m = model;
            skirt = Find(m.hips, "Skirt");
            cape = Find(m.torso, "PaladinCape");
            hair = Find(m.head, "HairSway");
            hairSeg1 = hair ? Find(hair, "HairSeg1") : null;
            hairSeg2 = hairSeg1 ? Find(hairSeg1, "HairSeg2") : null;
            // The chain is only used with both segments present; without Seg2, Seg1 is dropped
            // too.
            if (hairSeg2 == null) hairSeg1 = null;
            BuildHairPoints();
        }

        // Puntos de control para mantener el cabello FUERA del torso y espalda: las 8 esquinas
        // de los bounds de cada malla del cabello, guardadas en el espacio de su padre para que
        // sigan los giros de HairSeg1/HairSeg2.
        void BuildHairPoints()
        {
            hairPtT = null;
            hairPtL = null;
            hairNow = null;
            if (hair == null || m.head == null) return;
            var tl = new List<Transform>();
            var pl = new List<Vector3>();
            foreach (var mf in hair.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null || mf.GetComponent<MergedPart>()) continue;
                Bounds bb = mf.sharedMesh.bounds;
                for (int i = 0; i < 8; i++) // las 8 esquinas del AABB local
                {
                    Vector3 pl0 = new Vector3(
                        (i & 1) == 0 ? bb.min.x : bb.max.x,
                        (i & 2) == 0 ? bb.min.y : bb.max.y,
                        (i & 4) == 0 ? bb.min.z : bb.max.z);
                    Vector3 world = mf.transform.TransformPoint(pl0);
                    // Corners in front of the head (z > 0.05 in head space) are skipped, so hair
                    // hanging over the face is not pushed out.
                    if (m.head.InverseTransformPoint(world).z > 0.05f) continue; // trenza de cara: cuelga libre
                    // Los puntos cercanos a la raiz del cabello no cuentan.
                    if (hair.InverseTransformPoint(world).magnitude < 0.32f) continue;
                    // Points are stored in the mesh's parent space, which is a hair bone, so they
                    // follow later rotations of HairSeg1 and HairSeg2.
                    Transform P = mf.transform.parent != null ? mf.transform.parent : hair;
                    tl.Add(P);
                    pl.Add(P.InverseTransformPoint(world));
                }
            }
            if (tl.Count == 0) return;
            // Coste acotado: se submuestrea a ~96 puntos para la busqueda binaria de HairSolve.
            int stride = Mathf.Max(1, Mathf.CeilToInt(tl.Count / 96f));
            var tf = new List<Transform>();
            var pf = new List<Vector3>();
            for (int i = 0; i < tl.Count; i += stride) { tf.Add(tl[i]); pf.Add(pl[i]); }
            hairPtT = tf.ToArray();
            hairPtL = pf.ToArray();
            hairNow = new Vector3[hairPtT.Length];
        }

        // Piezas que no forman parte de la silueta del torso: cabeza, brazos, piernas, capa,
        // cabello, faldon y las decoraciones reconocidas por nombre.
        static bool SkipForProfile(Transform t, CharacterModel m, Transform cape, Transform hair, Transform skirt)
        {
            for (Transform c = t; c != null && c != m.hips; c = c.parent)
            {
                if (c == m.head || c == m.armL || c == m.armR || c == m.legL || c == m.legR ||
                    c == cape || c == hair || c == skirt) return true;
                string nm = c.name;
                // Alas, halos, auras, capas, armas y correas stow no engordan el torso.
                if (nm.Contains("Wing") || nm.Contains("Asa") || nm.Contains("Halo") ||
                    nm.Contains("Aura") || nm.Contains("Cape") || nm.Contains("Capa") ||
                    nm.Contains("Weapon") || nm.Contains("Stow")) return true;
            }
            return false;
        }

        // La pieza cuelga de un transform marcado BackGearMark (equipo a la espalda).
        bool UnderBack(Transform t)
        {
            for (Transform c = t; c != null && c != m.hips; c = c.parent)
                if (c.GetComponent<BackGearMark>() != null) return true;
            return false;
        }

        // Silueta real del cuerpo: el AABB de cada malla en espacio del torso marca en backZ la
        // z mas atrasada por tajada de altura (Y) y ancho (X).
        void BuildProfile()
        {
            profOk = false;
            profBack = false;
            if (m.torso == null) return;
            for (int i = 0; i < backZ.Length; i++) backZ[i] = float.MaxValue;
            float y0 = float.MaxValue, y1 = float.MinValue, x0 = float.MaxValue, x1 = float.MinValue;
            var mrs = (m.hips != null ? m.hips : m.torso).GetComponentsInChildren<MeshRenderer>(false);
            // Un perfil POR MALLA, no una sola caja de bounds de todas: el perfil solo marca los
            // voxeles que ESA malla ocupa realmente.
            var tmp = new List<ProfBox>(mrs.Length);
            void AddBox(Transform bt, Bounds b)
            {
                var pb = new ProfBox { y0 = float.MaxValue, y1 = float.MinValue, z0 = float.MaxValue, x0 = float.MaxValue, x1 = float.MinValue };
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    Vector3 v = m.torso.InverseTransformPoint(bt.TransformPoint(corner));
                    pb.y0 = Mathf.Min(pb.y0, v.y); pb.y1 = Mathf.Max(pb.y1, v.y);
                    pb.z0 = Mathf.Min(pb.z0, v.z);
                    pb.x0 = Mathf.Min(pb.x0, v.x); pb.x1 = Mathf.Max(pb.x1, v.x);
                }
                x0 = Mathf.Min(x0, pb.x0); x1 = Mathf.Max(x1, pb.x1);
                y0 = Mathf.Min(y0, pb.y0); y1 = Mathf.Max(y1, pb.y1);
                tmp.Add(pb);
            }
            foreach (var mr in mrs)
            {
                if (mr == null || !mr.enabled) continue;
                if (SkipForProfile(mr.transform, m, cape, hair, skirt)) continue;
                MergedPart mp = mr.GetComponent<MergedPart>();
                if (mp != null)
                {
                    // Malla fusionada: los bounds por parte se leen de sus fuentes, transformando
                    // cada esquina por la pose del transform fuente.
                    if (mp.sources == null) continue;
                    foreach (var src in mp.sources)
                    {
                        if (src == null) continue;
                        if (SkipForProfile(src.transform, m, cape, hair, skirt)) continue;
                        if (UnderBack(src.transform)) profBack = true;
                        MeshFilter smf = src.GetComponent<MeshFilter>();
                        if (smf == null || smf.sharedMesh == null) continue;
                        AddBox(src.transform, smf.sharedMesh.bounds);
                    }
                    continue;
                }
                MeshFilter mf = mr.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount < 8) continue;
                // Fuera las mallas con textura (halos/alas/estelas): su AABB simularia cuerpo
                // donde no hay nada.
                Material mat = mr.sharedMaterial;
                // Textured meshes are left out of the profile; they still count for nothing else
                // here.
                if (mat != null && mat.HasProperty("_MainTex") && mat.mainTexture != null) continue;
                if (UnderBack(mr.transform)) profBack = true;
                AddBox(mr.transform, mf.sharedMesh.bounds);
            }
            // A degenerate silhouette (under 5 cm tall or wide) leaves profOk false, and hair
            // handling is skipped.
            if (tmp.Count == 0 || y1 - y0 < 0.05f || x1 - x0 < 0.05f) return;
            profY0 = y0; profY1 = y1; profX0 = x0; profX1 = x1;
            // Cell size per band; for example a height of 1.0 splits into 10 bands of 0.1.
            float sy = (y1 - y0) / ProfBands, sx = (x1 - x0) / ProfXB;
            foreach (var b in tmp)
            {
                int b0 = Mathf.Clamp(Mathf.FloorToInt((b.y0 - y0) / sy), 0, ProfBands - 1);
                int b1 = Mathf.Clamp(Mathf.FloorToInt((b.y1 - y0) / sy), 0, ProfBands - 1);
                int x0b = Mathf.Clamp(Mathf.FloorToInt((b.x0 - x0) / sx), 0, ProfXB - 1);
                int x1b = Mathf.Clamp(Mathf.FloorToInt((b.x1 - x0) / sx), 0, ProfXB - 1);
                // z0 is clamped to no further back than -0.36, so deep pieces do not make the
                // silhouette too thick.
                float top = Mathf.Max(b.z0, -0.36f); // profundidad limitada por detras
                for (int y = b0; y <= b1; y++)
                    for (int xb = x0b; xb <= x1b; xb++)
                        backZ[y * ProfXB + xb] = Mathf.Min(backZ[y * ProfXB + xb], top);
            }
            profOk = true;
        }

        // Nivel del cabello en el arbol: 0 raiz HairSway, 1 HairSeg1, 2 HairSeg2.
        int HairLevel(Transform t)
        {
            for (Transform c = t; c != null && c != hair; c = c.parent)
            {
                if (hairSeg2 != null && c == hairSeg2) return 2;
                if (hairSeg1 != null && c == hairSeg1) return 1;
            }
            return 0;
        }

        // Penetracion maxima del cabello (niveles >= minLv) en la silueta del cuerpo, en
        // espacio del torso; negativa si no hay contacto.
        float HairPen(int minLv)
        {
            float pen = -1f;
            float syb = (profY1 - profY0) / ProfBands, sxb = (profX1 - profX0) / ProfXB;
            for (int i = 0; i < hairPtT.Length; i++)
            {
                // hairPtLv must already be filled in (see KeepHairOut) before this is called.
                if (hairPtLv[i] < minLv) continue;
                Transform P = hairPtT[i];
                if (P == null) continue;
                Vector3 pl = m.torso.InverseTransformPoint(P.TransformPoint(hairPtL[i]));
                if (pl.y < profY0 || pl.y > profY1 || pl.x < profX0 || pl.x > profX1) continue;
                int yb = Mathf.Clamp(Mathf.FloorToInt((pl.y - profY0) / syb), 0, ProfBands - 1);
                int xb = Mathf.Clamp(Mathf.FloorToInt((pl.x - profX0) / sxb), 0, ProfXB - 1);
                float front = backZ[yb * ProfXB + xb];
                // MaxValue means no mesh covered that cell, so there is nothing to collide with
                // there.
                if (front == float.MaxValue) continue;
                // A positive d means the point sits closer to the front than the back of the
                // silhouette minus 1.5 cm, so it is inside the body.
                float d = pl.z - (front - 0.015f); // contacto + 1.5 cm de colchon
                if (d > pen) pen = d;
            }
            return pen;
        }

        // Giro pitch minimo en [0, max] que saca del cuerpo el cabello de ese nivel (max si ni
        // asi sale). Busqueda binaria de 6 pasos sobre el hueso; su rotacion se restaura.
        float HairSolve(Transform t, int lv, float max)
        {
            if (t == null || HairPen(lv) <= 0f) return 0f;
            Quaternion b = t.localRotation;
            // The test rotation is temporary; the bone's rotation is put back at the end, so the
            // caller applies the result through HairPushApply.
            t.localRotation = b * Quaternion.Euler(max, 0f, 0f);
            bool free = HairPen(lv) > 0f;
            float r = max;
            if (!free)
            {
                float lo = 0f, hi = max;
                for (int i = 0; i < 6; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    t.localRotation = b * Quaternion.Euler(mid, 0f, 0f);
                    if (HairPen(lv) > 0f) lo = mid; else hi = mid;
                }
                r = hi;
            }
            t.localRotation = b;
            return r;
        }

        /// <summary>
        /// Ramps up fast (600°/s) and back down slowly (240°/s). The rotation goes onto off as
        /// well, so Update removes it together with the sway.
        /// </summary>
        void HairPushApply(Transform t, ref Quaternion off, ref float cur, float need, float dt)
        {
            cur = Mathf.MoveTowards(cur, need, dt * (need > cur ? 600f : 240f));
            if (t == null || cur <= 0.01f) return;
            Quaternion q = Quaternion.Euler(cur, 0f, 0f);
            t.localRotation = t.localRotation * q;
            off = off * q;
        }

        // Mantiene el cabello fuera de la silueta del cuerpo: giro de pitch por hueso (raiz y
        // segmentos) y, si aun penetra, un desplazamiento suavizado hacia atras del torso.
        void KeepHairOut()
        {
            if (hair == null || hairPtT == null || hairPtT.Length == 0 || m.torso == null ||
                !hair.gameObject.activeInHierarchy)
            {
                hairPush = 0f;
                hairSlide = 0f;
                push0 = push1 = push2 = 0f;
                return;
            }
            // The profile is rebuilt every 0.75 s, or every frame while building keeps failing,
            // since building walks every renderer.
            profT -= Time.deltaTime;
            if (profT <= 0f || !profOk)
            {
                profT = 0.75f;
                BuildProfile();
            }
            if (!profOk) return;
            // Cachear el nivel de cada punto.
            if (hairPtLv == null || hairPtLv.Length != hairPtT.Length)
            {
                hairPtLv = new int[hairPtT.Length];
                for (int i = 0; i < hairPtT.Length; i++) hairPtLv[i] = HairLevel(hairPtT[i]);
            }
            float dt = Time.deltaTime;
            bool cut = hairSeg1 != null && hairSeg2 != null;
            // Giro de pitch por hueso, de arriba abajo: cada nivel contra la silueta con su
            // propio minLv. Con equipo a la espalda se permite mas giro en la raiz.
            float wantHead = profBack ? 18f : cut ? 4f : 12f;
            float dHead = HairSolve(hair, 0, wantHead);
            HairPushApply(hair, ref offHair, ref push0, dHead, dt);
            if (cut)
            {
                // Giro maximo de los segmentos: menor con equipo a la espalda.
                float rst = profBack ? 14f : 24f;
                float dn = HairSolve(hairSeg1, 1, rst);
                HairPushApply(hairSeg1, ref offSeg1, ref push1, dn, dt);
                float dr = HairSolve(hairSeg2, 2, rst);
                HairPushApply(hairSeg2, ref offSeg2, ref push2, dr, dt);
            }
            hairPush = push0;

            float pen = HairPen(0);
            // The backward slide is capped at 8 cm with back gear and 3 cm without, plus 4 mm of
            // margin.
            float need = pen > 0f ? Mathf.Min(pen + 0.004f, profBack ? 0.08f : 0.03f) : 0f;
            hairSlide = Mathf.MoveTowards(hairSlide, need, dt * (need > hairSlide ? 1.2f : 0.5f));
            if (hairSlide > 0.0005f && hair.parent != null)
            {
                // "Hacia atras" en espacio del torso (+Z del torso = frente).
                Vector3 d = hair.parent.InverseTransformVector(m.torso.TransformVector(new Vector3(0f, 0f, -hairSlide)));
                hair.localPosition += d;
                offHairPos += d;
            }
        }

        static Transform Find(Transform t, string name)
        {
            if (t == null) return null;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).name == name) return t.GetChild(i);
            return null;
        }

        /// <summary>
        /// Removes exactly the rotation that was right-multiplied last frame and resets off; it
        /// relies on nothing else having changed that bone's localRotation in between.
        /// </summary>
        static void Undo(Transform t, ref Quaternion off)
        {
            if (t != null && off != Quaternion.identity) t.localRotation = t.localRotation * Quaternion.Inverse(off);
            off = Quaternion.identity;
        }

        /// <summary>
        /// off has to record q so that Undo can remove it in the next Update. Apply on the same
        /// bone twice without an Undo would lose the first offset.
        /// </summary>
        static void Apply(Transform t, ref Quaternion off, Quaternion q)
        {
            if (t == null) return;
            off = q;
            t.localRotation = t.localRotation * q;
        }

        /// <summary>
        /// This runs before the animation writes the pose (execution order -200). Every offset
        /// applied in the previous LateUpdate is removed here, so the sway never builds up when a
        /// bone is not animated.
        /// </summary>
        void Update()
        {
            if (m == null) return;
            Undo(m.torso, ref offTorso);
            Undo(m.head, ref offHead);
            Undo(m.armL, ref offArmL);
            Undo(m.armR, ref offArmR);
            Undo(skirt, ref offSkirt);
            Undo(cape, ref offCape);
            Undo(hair, ref offHair);
            Undo(hairSeg1, ref offSeg1);
            Undo(hairSeg2, ref offSeg2);
            // Y la desviacion del recorte de posicion, otra vez antes de la animacion.
            if (hair != null && offHairPos != Vector3.zero) hair.localPosition -= offHairPos;
            offHairPos = Vector3.zero;
        }

        void LateUpdate()
        {
            if (m == null || m.root == null) return;
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            Transform root = m.root;
            Vector3 worldPos = root.position;
            Vector3 pos = frame != null ? frame.InverseTransformPoint(worldPos) : worldPos;
            // Yaw is taken relative to the frame so that turning the frame itself does not count
            // as the character turning.
            float yaw = root.eulerAngles.y - (frame != null ? frame.eulerAngles.y : 0f);
            // On the first frame, or when the reference frame changes, only baselines are stored;
            // otherwise the position delta between two frames would read as a large velocity.
            if (!init || frame != lastFrame)
            {
                init = true;
                lastFrame = frame;
                lastPos = pos;
                lastYaw = yaw;
                lodAcc = 0f;
                lodN = 0;
                return;
            }

            // LOD por distancia a la camara: a mas de 60 m no se simula.
            float camDist2 = PerfLod.CamPos(out Vector3 camPos) ? (camPos - worldPos).sqrMagnitude : 0f;
            // 3600 is 60 m squared. Past it, position and yaw keep being tracked so nothing jumps
            // on return, and hasLast is cleared so nothing is reapplied.
            if (camDist2 > 3600f)
            {
                lastPos = pos;
                lastYaw = yaw;
                lodAcc = 0f;
                lodN = 0;
                hasLast = false;
                return;
            }
            lodAcc += dt;
            lodN++;
            // A mas de 25 m se simula en cuadros alternos (desfasados por entidad).
            if (camDist2 > 625f && hasLast && lodN < 2 &&
                ((Time.frameCount + (GetEntityId().GetHashCode() & 1023)) & 1) != 0)
            {
                ReapplyLast();
                return;
            }

            // step is the time since the last simulated frame, capped at 0.05 s per accumulated
            // frame; sdt caps the spring step at 0.05 s so a long gap cannot make the explicit
            // springs blow up. Example: two frames of 0.02 s give step 0.04 and sdt 0.04.
            float step = Mathf.Min(lodAcc, 0.05f * lodN);
            float sdt = Mathf.Min(step, 0.05f);
            lodAcc = 0f;
            lodN = 0;

            Vector3 delta = pos - lastPos;
            if (frame != null) delta = frame.TransformVector(delta);
            Vector3 newVel = delta / step;
            // A speed above 40 m/s (1600 squared) is treated as a teleport: velocity keeps its
            // previous value, so acceleration gets no spike from the jump.
            if (newVel.sqrMagnitude > 1600f) newVel = vel; // salto brusco: se ignora
            lastPos = pos;
            // Exponential smoothing that does not depend on frame rate: the blend factor 1 -
            // e^(-10·sdt) is about 0.18 at 0.02 s.
            acc = Vector3.Lerp(acc, (newVel - vel) / step, 1f - Mathf.Exp(-sdt * 10f));
            vel = newVel;
            float dYaw = Mathf.DeltaAngle(lastYaw, yaw);
            lastYaw = yaw;
            yawRate = Mathf.Lerp(yawRate, dYaw / step, 1f - Mathf.Exp(-sdt * 12f));

            Vector3 localVel = root.InverseTransformDirection(new Vector3(vel.x, 0f, vel.z));
            Vector3 localAcc = root.InverseTransformDirection(new Vector3(acc.x, 0f, acc.z));
            float speed = localVel.magnitude;
            float vy = vel.y;
            float ay = (vy - lastVy) / step;
            lastVy = vy;
            float time = Time.time;
            // Landing is a sharp upward acceleration above 60 m/s² while vertical speed is
            // already close to zero.
            bool landed = ay > 60f && Mathf.Abs(vy) < 1f; // frenazo vertical al tocar suelo

            tPitch.Step(Mathf.Clamp(-localAcc.z * 0.35f, -5f, 5f), 140f, 14f, sdt);
            tRoll.Step(Mathf.Clamp(-yawRate * 0.012f - localAcc.x * 0.3f, -5f, 5f), 140f, 14f, sdt);
            hPitch.Step(Mathf.Clamp(-tPitch.x * 0.6f, -6f, 6f), 90f, 9f, sdt);
            hRoll.Step(Mathf.Clamp(yawRate * 0.01f, -5f, 5f), 90f, 9f, sdt);
            hYaw.Step(Mathf.Clamp(-yawRate * 0.025f, -8f, 8f), 90f, 10f, sdt);
            // On landing, velocity is added straight to the spring instead of moving the target,
            // which makes a damped nod.
            if (landed) hPitch.v += Mathf.Clamp(ay * 0.08f, 0f, 30f);
            aPitch.Step(Mathf.Clamp(localAcc.z * 0.5f, -7f, 7f), 110f, 11f, sdt);
            aRoll.Step(Mathf.Clamp(Mathf.Abs(yawRate) * 0.012f, 0f, 6f), 110f, 11f, sdt);
            float flutter = Mathf.Sin(time * 11f) * Mathf.Clamp01(speed / 6f) * 2.5f;
            sPitch.Step(Mathf.Clamp(speed * 2.2f - vy * 2f, -6f, 22f) + flutter, 70f, 7f, sdt);
            sRoll.Step(Mathf.Clamp(-yawRate * 0.02f, -8f, 8f), 70f, 7f, sdt);
            cPitch.Step(Mathf.Clamp(speed * 3.5f - vy * 3f, 0f, 35f) + flutter * 1.5f, 60f, 6f, sdt);

            // Ritmo de caminata: solo con el cuerpo casi sin velocidad vertical.
            bool grounded = Mathf.Abs(vy) < 1.2f;
            walkAmp = Mathf.MoveTowards(walkAmp, grounded ? Mathf.Clamp01(speed / 4.5f) : 0f, sdt * 3f);
            walkPh += sdt * (5.5f + Mathf.Min(speed, 12f) * 0.95f);
            // The phase wraps to keep float precision; 1000 is not a multiple of 2π, so a small
            // phase jump happens once when it wraps.
            if (walkPh > 1000f) walkPh -= 1000f;
            float bobPitch = Mathf.Sin(walkPh * 2f) * 1.8f * walkAmp;
            float bobRoll = Mathf.Sin(walkPh) * 2.4f * walkAmp;
            hrPitch.Step(Mathf.Clamp(speed * 0.7f - vy * 1f - localAcc.z * 0.15f, -3f, 7f) + bobPitch, 55f, 6.5f, sdt);
            hrRoll.Step(Mathf.Clamp(-yawRate * 0.012f, -5f, 5f) + bobRoll, 55f, 6.5f, sdt);
            if (landed)
            {
                sPitch.v -= 40f;
                hrPitch.v -= 18f;
                cPitch.v -= 40f;
            }
            if (hairSeg1 != null)
            {
                g1Pitch.Step(hrPitch.x, 40f, 5.8f, sdt);
                g1Roll.Step(hrRoll.x, 40f, 5.8f, sdt);
                g2Pitch.Step(g1Pitch.x, 34f, 5.2f, sdt);
                g2Roll.Step(g1Roll.x, 34f, 5.2f, sdt);
            }

            qTorso = Quaternion.Euler(tPitch.x, 0f, tRoll.x);
            // The head takes the inverse of the torso rotation so it stays level while the torso
            // leans.
            qHead = Quaternion.Inverse(qTorso);
            qArmL = Quaternion.Euler(aPitch.x, 0f, -aRoll.x);
            qArmR = Quaternion.Euler(aPitch.x, 0f, aRoll.x);
            // The skirt and cape only swing backward; negative pitch is cut to 0.
            qSkirt = Quaternion.Euler(Mathf.Max(0f, sPitch.x), 0f, sRoll.x);
            qCape = Quaternion.Euler(Mathf.Max(0f, cPitch.x), 0f, 0f);
            bool chain = hairSeg1 != null && hairSeg2 != null;
            qHair = chain
                ? Quaternion.Euler(hrPitch.x * 0.25f, 0f, hrRoll.x * 0.1f)
                : Quaternion.Euler(hrPitch.x * 0.5f + Mathf.Sin(walkPh * 2f - 0.6f) * 0.8f * walkAmp, 0f, hrRoll.x * 0.25f);
            if (chain)
            {
                // Each segment adds how far its lagging spring trails the one above it, which
                // makes the follow-through along the chain.
                qSeg1 = Quaternion.Euler(
                    Mathf.Clamp(hrPitch.x * 0.5f + (g1Pitch.x - hrPitch.x) * 1f + Mathf.Sin(walkPh * 2f - 1.4f) * 1.5f * walkAmp, -9f, 10f),
                    0f,
                    Mathf.Clamp(hrRoll.x * 0.6f + (g1Roll.x - hrRoll.x) * 1f + Mathf.Sin(walkPh - 1.4f) * 1.4f * walkAmp, -7f, 7f));
                qSeg2 = Quaternion.Euler(
                    Mathf.Clamp((g2Pitch.x - g1Pitch.x) * 1f + Mathf.Sin(walkPh * 2f - 2.2f) * 2f * walkAmp, -10f, 10f),
                    0f,
                    Mathf.Clamp((g2Roll.x - g1Roll.x) * 1f + Mathf.Sin(walkPh - 2.2f) * 1.8f * walkAmp, -8f, 8f));
            }
            hasLast = true;
            ReapplyLast();
        }

        void ReapplyLast()
        {
            Apply(m.torso, ref offTorso, qTorso);
            Apply(m.head, ref offHead, qHead);
            Apply(m.armL, ref offArmL, qArmL);
            Apply(m.armR, ref offArmR, qArmR);
            Apply(skirt, ref offSkirt, qSkirt);
            Apply(cape, ref offCape, qCape);
            Apply(hair, ref offHair, qHair);
            if (hairSeg1 != null && hairSeg2 != null)
            {
                Apply(hairSeg1, ref offSeg1, qSeg1);
                Apply(hairSeg2, ref offSeg2, qSeg2);
            }
            // Hair correction runs after the sway is applied, so it sees the final pose, including
            // on LOD-skipped frames.
            KeepHairOut();
        }

        // Desplazamiento aplicado a la posicion local del cabello; se deshace en Update.
        Vector3 offHairPos;

        bool profBack; // alguna pieza de la silueta cuelga de un BackGearMark (equipo a la espalda)
        // Silueta REAL del cuerpo: z mas atrasada por (altura, ancho) en espacio del torso.
        // Se reconstruye cada 0.75 s.
        readonly float[] backZ = new float[ProfBands * ProfXB];
        const int ProfBands = 10, ProfXB = 6;
        float profY0, profY1, profX0, profX1, profT;
        bool profOk;
        float hairPush;
        float hairSlide;
        int[] hairPtLv;   // nivel del cabello (0 raiz, 1 Seg1, 2 Seg2) de cada punto
        struct ProfBox { public float y0, y1, z0, x0, x1; }
        Transform[] hairPtT;   // transform padre de cada punto de control
        Vector3[] hairPtL;     // posicion local de cada punto en el espacio de su transform
        Vector3[] hairNow;
        float push0, push1, push2;   // magnitud de giro actual por hueso (rampa suavizada)
    }
}
