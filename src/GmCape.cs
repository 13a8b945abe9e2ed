/*
 * Builds a white vest-and-cape voxel outfit on a fighter's torso and makes it flutter; CapeSway
 * gives any transform a similar speed-driven sway. Ensure adds or removes the GmCape component.
 * Each LateUpdate rebuilds the outfit when the torso transform changes and hides it while mounted,
 * swimming, diving or dead. It also turns measured horizontal speed, plus a bonus while airborne,
 * into a smoothed lift angle for the cape, and its hem child wobbles with its own phase. Clear
 * destroys the outfit and resets the references, so the next LateUpdate builds it again.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>흰 망토·베스트를 GM/중재자에게 입힘 — 몸통에 덧붙여지고 이동·공중 상태에 펄럭임.
    /// 이동은 월드 순간속도, 공중 여부는 Fighter.Grounded로 판정한다.</summary>
    public class GmCape : MonoBehaviour
    {
        static readonly Color White = new Color(0.97f, 0.97f, 1f);
        static readonly Color Shade = new Color(0.86f, 0.88f, 0.94f);
        static readonly Color Gold = new Color(1f, 0.82f, 0.3f);
        static readonly Color GoldD = new Color(0.82f, 0.6f, 0.18f);

        Fighter f;
        Transform builtOn, cape, capeHem;
        Vector3 lastPos;
        float lift;

        /// <summary>
        /// Removal calls Clear before Destroy, so the outfit is removed along with the component;
        /// OnDestroy then finds cape null and doesn't clear twice.
        /// </summary>
        public static void Ensure(Fighter f, bool on)
        {
            if (f == null) return;
            GmCape existing = f.GetComponent<GmCape>();
            if (on && existing == null) f.gameObject.AddComponent<GmCape>();
            else if (!on && existing != null)
            {
                existing.Clear();
                Destroy(existing);
            }
        }

        void Awake()
        {
            f = GetComponent<Fighter>();
            lastPos = transform.position;
        }

        void Clear()
        {
            // 외투 루트("GmOutfit")가 있으면 통째로 제거
            if (cape != null) Destroy(cape.parent != null && cape.parent.name == "GmOutfit" ? cape.parent.gameObject : cape.gameObject);
            cape = null;
            capeHem = null;
            builtOn = null;
        }

        void Build(Transform torso)
        {
            Clear();
            builtOn = torso;
            // Every piece hangs under this one pivot, so Clear and the hide toggle act on a single
            // object.
            Transform p = VoxelFactory.Pivot(torso, Vector3.zero, "GmOutfit");

            // 베스트(가슴·허리)
            VoxelFactory.Cube(p, new Vector3(0, 0.6f, -0.02f), new Vector3(0.80f, 0.1f, 0.44f), White, false, false, true, "v");       // 허리띠
            VoxelFactory.Cube(p, new Vector3(0, 0.55f, -0.02f), new Vector3(0.84f, 0.03f, 0.46f), Gold, false, false, true, "v");       // 허리 금테
            VoxelFactory.Cube(p, new Vector3(0, 0.7f, -0.13f), new Vector3(0.56f, 0.16f, 0.10f), White, false, false, true, "v");       // 목 뒷깃
            VoxelFactory.Cube(p, new Vector3(0, 0.78f, -0.13f), new Vector3(0.58f, 0.03f, 0.11f), Gold, false, false, true, "v");       // 깃 금테
            foreach (float sx in new[] { -1f, 1f })
                VoxelFactory.Cube(p, new Vector3(sx * 0.26f, 0.7f, 0f), new Vector3(0.05f, 0.16f, 0.20f), White, false, false, true, "v"); // 어깨 패드
            foreach (float sx in new[] { -1f, 1f })
            {
                VoxelFactory.Cube(p, new Vector3(sx * 0.2f, 0.52f, 0.2f), new Vector3(0.10f, 0.10f, 0.03f), Gold, true, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(sx * 0.2f, 0.52f, 0.215f), new Vector3(0.04f, 0.04f, 0.02f), White, true, false, true, "v");
            }
            VoxelFactory.Cube(p, new Vector3(0, 0.5f, 0.205f), new Vector3(0.30f, 0.02f, 0.01f), GoldD, false, false, true, "v");       // 가슴 금 스트랩

            // 망토 — 옆 금테·다이아 문양
            cape = VoxelFactory.Pivot(p, new Vector3(0f, 0.58f, -0.22f), "GmCape");
            VoxelFactory.Cube(cape, new Vector3(0, -0.36f, 0), new Vector3(0.76f, 0.72f, 0.05f), White, false, false, true, "v");
            foreach (float sx in new[] { -1f, 1f })                                          // 옆 금테
                VoxelFactory.Cube(cape, new Vector3(sx * 0.39f, -0.36f, 0), new Vector3(0.035f, 0.72f, 0.06f), Gold, false, false, true, "v");
            VoxelFactory.Cube(cape, new Vector3(0f, -0.30f, -0.03f), new Vector3(0.20f, 0.20f, 0.01f), Gold, true, false, true, "v")   // 다이아
                .transform.localRotation = Quaternion.Euler(0, 0, 45);
            VoxelFactory.Cube(cape, new Vector3(0f, -0.30f, -0.04f), new Vector3(0.04f, 0.20f, 0.01f), White, true, false, true, "v"); // 세로 획
            VoxelFactory.Cube(cape, new Vector3(0f, -0.30f, -0.04f), new Vector3(0.20f, 0.04f, 0.01f), White, true, false, true, "v"); // 가로 획
            // 자락 끝(망토의 자식 — 한 템포 늦게 펄럭인다)
            capeHem = VoxelFactory.Pivot(cape, new Vector3(0f, -0.72f, 0f), "GmCapeHem");
            VoxelFactory.Cube(capeHem, new Vector3(0, -0.30f, 0), new Vector3(0.8f, 0.6f, 0.05f), Shade, false, false, true, "v");
            foreach (float sx in new[] { -1f, 1f })
                VoxelFactory.Cube(capeHem, new Vector3(sx * 0.41f, -0.30f, 0), new Vector3(0.035f, 0.6f, 0.06f), Gold, false, false, true, "v"); // 금 테
            VoxelFactory.Cube(capeHem, new Vector3(0f, -0.6f, 0f), new Vector3(0.84f, 0.05f, 0.06f), Gold, false, false, true, "v");        // 맨 아래 금테
        }

        void LateUpdate()
        {
            if (f == null || f.model == null || f.model.torso == null) return;
            // Rebuilds when the torso transform is replaced or the cape has been destroyed.
            if (builtOn != f.model.torso || cape == null) Build(f.model.torso);
            // 탈것·수영·잠수·사망 시 숨김
            bool hide = f.mounted || f.swimming || f.diving || !f.IsAlive;
            // cape.parent is the outfit root; SetActive is called only when its state must change.
            if (cape.parent.gameObject.activeSelf == hide) cape.parent.gameObject.SetActive(!hide);
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 pos = transform.position;
            float hSpeed = new Vector3(pos.x - lastPos.x, 0f, pos.z - lastPos.z).magnitude / dt;
            lastPos = pos;
            // Lift is 4.5° per unit/s of speed, capped at 38, plus 18 while airborne. At 5 units/s
            // grounded the target is 22.5, and the cape tilts about 6 + 15.75 = 21.75° before
            // sway.
            float target = Mathf.Clamp(hSpeed * 4.5f, 0f, 38f) + (f.Grounded ? 0f : 18f);
            // Frame-rate independent easing toward the target at rate 5.
            lift = Mathf.Lerp(lift, target, 1f - Mathf.Exp(-dt * 5f));
            float t = Time.time;
            // 부착점(z -0.22)에서 시작하는 긴 망토 — 들림·뒤로 젖혀짐·좌우 흔들림 + 자락 끝이 한 템포 늦는다
            cape.localRotation = Quaternion.Euler(6f + lift * 0.7f + Mathf.Sin(t * 1.7f) * 2f, 0f, Mathf.Sin(t * 1.1f) * 1.5f);
            if (capeHem != null)
                capeHem.localRotation = Quaternion.Euler(
                    lift * 0.45f + Mathf.Sin(t * 2.6f + 1f) * (2f + lift * 0.12f), 0f, 0f);
        }

        void OnDestroy()
        {
            if (cape != null) Clear();
        }
    }

    /// <summary>
    /// 붙은 몸(Fighter, 없으면 루트)의 수평 이동·낙하 속도에 따라 이 트랜스폼을 펄럭이게 한다.
    /// 상세도(PerfLod)에 따라 갱신을 건너뛴다.
    /// </summary>
    public class CapeSway : MonoBehaviour
    {
        Transform body;                 // 붙은 몸
        Vector3 lastPos;
        Quaternion baseRot;
        float lift;
        float seed;
        float lodAcc;                   // 상세도(PerfLod) 누산
        bool init;

        void LateUpdate()
        {
            // Setup happens on the first LateUpdate. The body is the nearest parent Fighter or
            // else the hierarchy root. The authored rotation is kept so the sway can be applied on
            // top of it.
            if (!init)
            {
                init = true;
                Fighter f = GetComponentInParent<Fighter>();
                body = f != null ? f.transform : transform.root;
                lastPos = body.position;
                baseRot = transform.localRotation;
                seed = Random.value * 10f;
            }
            float dt;
            // Frames PerfLod.Step rejects are skipped. lastPos only advances on processed frames,
            // so displacement covers the whole gap and is divided by the dt Step returns.
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc, Time.deltaTime, out dt)) return;
            float denom = Mathf.Max(dt, 0.0001f);
            Vector3 pos = body.position;
            float hSpeed = new Vector3(pos.x - lastPos.x, 0f, pos.z - lastPos.z).magnitude / denom;
            float vSpeed = (pos.y - lastPos.y) / denom;                 // 낙하 시 더 들림
            lastPos = pos;
            // Only falling adds lift (3 per unit/s downward, up to 20); rising adds nothing.
            // Horizontal speed is capped at 42.
            float target = Mathf.Clamp(hSpeed * 4.5f, 0f, 42f) + Mathf.Clamp(-vSpeed * 3f, 0f, 20f);
            lift = Mathf.Lerp(lift, target, 1f - Mathf.Exp(-denom * 5f));
            // The random seed offsets the phase so several swaying pieces don't move in unison.
            float t = Time.time + seed;
            transform.localRotation = baseRot * Quaternion.Euler(
                lift * 0.75f + Mathf.Sin(t * 1.6f) * 2f,
                0f,
                Mathf.Sin(t * 1.1f) * 1.5f);
        }
    }
}
