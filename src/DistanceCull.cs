using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>
    /// 거리 컬링 — 카메라에서 먼 캐릭터·이펙트를 그리지 않아 GPU 비용을 줄인다.
    ///
    /// 임계 거리는 성능 레벨(<see cref="PerfTier"/>)에 따라 줄어들고,
    /// 캐릭터를 완전히 숨기는 거리는 <see cref="CameraPrefs.ViewRadius"/> 를 넘지 않는다.
    /// </summary>
    public static class DistanceCull
    {
        /// <summary>카메라에서 이 거리보다 먼 오브젝트는 오프스테이지로 보고 항상 켠다.</summary>
        const float StageDist = 1500f;

        /// <summary>
        /// Any PerfTier.Level outside 0..2 is clamped, so the table lookups below never go out of
        /// range.
        /// </summary>
        static int L => Mathf.Clamp(PerfTier.Level, 0, 2);

        // 성능 레벨 0/1/2
        static readonly float[] charDetail = { 70f, 55f, 40f }; // 작은 장식까지 그리는 거리
        /// <summary>
        /// CharHide also caps this at CameraPrefs.ViewRadius + 40.
        /// </summary>
        static readonly float[] charHide   = { 220f, 160f, 120f }; // 그 밖은(보스 제외) 통째로 숨김
        static readonly float[] foliage    = { 180f, 120f, 80f };
        static readonly float[] realLight  = { 100f, 70f, 50f };
        static readonly float[] fx         = { 120f, 90f, 60f };  // 파티클 이펙트 거리

        /// <summary>작은 장식 렌더러까지 그리는 거리.</summary>
        public static float CharDetail => charDetail[L];

        /// <summary>완전히 숨기는 거리(보스 제외) — 카메라 시야 반경 + 40 을 넘지 않는다.</summary>
        public static float CharHide => Mathf.Min(charHide[L], CameraPrefs.ViewRadius + 40f);

        public static float Foliage => foliage[L];
        public static float RealLight => realLight[L];
        public static float Fx => fx[L];

        /// <summary>PerfLod 가 정한 카메라 위치.</summary>
        public static bool CamPos(out Vector3 p) => PerfLod.CamPos(out p);

        /// <summary>무대 수직 범위를 벗어난 위치.</summary>
        public static bool OffStage(Vector3 p) => p.y < -350f || p.y > 1000f;

        /// <summary>카메라와의 거리². 오프스테이지이거나 카메라가 없거나 너무 멀면 0(=항상 켬)으로 친다.</summary>
        public static float Dist2(Vector3 p)
        {
            // A return of 0 means always draw. Every caller treats d2 <= 0 as near.
            if (OffStage(p) || !CamPos(out var cp)) return 0f;
            float d = (p - cp).sqrMagnitude;
            // Beyond 1500 m the result also collapses to 0, so very distant objects stay visible
            // instead of being culled.
            return d > StageDist * StageDist ? 0f : d; // 너무 먼 오브젝트는 항상 켬
        }

        /// <summary>전환 완충(slack). 켜져 있으면 범위를 넓히고 꺼져 있으면 좁혀 경계에서 깜빡이지 않게 한다.</summary>
        public static bool Near(Vector3 p, float range, bool wasOn, float slack = 6f)
        {
            // The range grows by slack while the object is on and shrinks while it is off. With
            // range 60 and slack 10, it turns off past 70 and back on inside 50.
            float eff = wasOn ? range + slack : Mathf.Max(0f, range - slack);
            return Dist2(p) < eff * eff;
        }
    }

    /// <summary>
    /// 거리에 따라 캐릭터 비주얼을 접는다(이펙트는 <see cref="FxCull"/> 참고).
    ///
    /// ① 중거리: 작은 큐브 장식 렌더러를 숨긴다.
    /// ② 원거리: 모든 렌더러를 숨긴다(보스 제외).
    ///
    /// 하위 오브젝트 수가 바뀌면 다음 갱신 때 다시 스캔한다.
    /// </summary>
    public class CharLod : MonoBehaviour
    {
        /// <summary>스케일이 이보다 작은 큐브를 작은 장식으로 친다.</summary>
        const float TinySize = 0.13f;

        Renderer[] all = new Renderer[0];
        Renderer[] tiny = new Renderer[0]; // 작은 큐브 장식(중거리부터 숨김)
        int state;       // 0 전부 그림 / 1 작은 장식 숨김 / 2 원거리(전부 숨김)
        float timer;
        /// <summary>
        /// When owner is set, only monsters, remote players and puppets that are not bosses may
        /// reach state 2.
        /// </summary>
        Fighter owner;   // 몬스터·원격 플레이어·보스 판정용(있으면)
        bool needOwner;  // true 면 owner 가 있을 때만 2단계
        Renderer probe;  // 가시성 판정용(가장 큰 메쉬 렌더러)
        float lastD2;    // 마지막으로 잰 카메라 거리² (Visible 판정용)
        int scannedCount = -1;
        float sizeK = 1f; // 몸집 — 클수록 더 멀리까지 남긴다

        /// <summary>원거리라 전부 숨긴 상태.</summary>
        public bool Culled => state == 2;

        /// <summary>이번에 잰 카메라 거리²(오프스테이지면 0).</summary>
        public float LastDist2 => lastD2;

        /// <summary>숨기지 않았고, 대표 렌더러가 화면에 보이거나 판정할 수 없으면 참.</summary>
        public bool Visible => state != 2 && (probe == null || !probe.enabled || probe.isVisible || lastD2 <= 0f);

        /// <summary>CharacterModel.Build 직후에 호출.</summary>
        public static CharLod Attach(CharacterModel m, Fighter f = null)
        {
            if (m == null || m.root == null || Application.isBatchMode) return null;
            var go = m.root.gameObject;
            var lod = go.GetComponent<CharLod>();
            if (lod == null) lod = go.AddComponent<CharLod>();
            lod.owner = f;
            lod.needOwner = false;
            lod.Rescan();
            return lod;
        }

        /// <summary>CharacterModel 없이 렌더러를 root 하위에 직접 만드는 경우용.</summary>
        public static CharLod AttachRoot(GameObject go, Fighter owner)
        {
            if (go == null || Application.isBatchMode) return null;
            var lod = go.GetComponent<CharLod>();
            if (lod == null) lod = go.AddComponent<CharLod>();
            lod.owner = owner;
            lod.needOwner = true; // 몸을 숨겨도 되는 건 owner 가 있을 때뿐
            lod.Rescan();
            return lod;
        }

        /// <summary>(재)스캔. 렌더러 목록·작은 장식·대표 렌더러·몸집을 다시 잡는다.</summary>
        void Rescan()
        {
            int was = state;
            // Forces state 0 first so the renderer lists are swapped with nothing hidden.
            // SetState(was) below then reapplies the hiding to the new lists.
            SetState(0);
            scannedCount = transform.hierarchyCount;
            var box = VoxelFactory.CubeMesh;
            all = GetComponentsInChildren<Renderer>(true);
            var tinyList = new System.Collections.Generic.List<Renderer>();
            bool any = false;
            var bounds = new Bounds(transform.position, Vector3.zero);
            probe = null;
            float probeVol = -1f;
            foreach (var r in all)
            {
                if (r == null) continue;
                // Particle and trail renderers are left out of the bounds and the probe, since
                // their size doesn't track the body.
                if (r.enabled && r.gameObject.activeInHierarchy && !(r is ParticleSystemRenderer) && !(r is TrailRenderer))
                {
                    var b = r.bounds;
                    if (!any) { bounds = b; any = true; }
                    else bounds.Encapsulate(b);
                    float vol = b.size.x * b.size.y * b.size.z;
                    if (r is MeshRenderer && vol > probeVol) { probeVol = vol; probe = r; }
                }
                // Tiny-decoration candidates are only enabled MeshRenderers that receive shadows
                // and use the shared cube mesh.
                if (!r.enabled || !(r is MeshRenderer) || !r.receiveShadows) continue;
                var mf = r.GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh != box) continue; // 큐브 메쉬만
                var s = r.transform.lossyScale;
                // Any axis at or above 0.13 world units, even on a mirrored (negative) scale,
                // means the cube is not tiny.
                if (Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))) >= TinySize) continue;
                // 작은 큐브는 그림자를 떨구지 않게 한다.
                if (r.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                tinyList.Add(r);
            }
            tiny = tinyList.ToArray();
            // 몸집(가장 긴 변 / 2.2, 1~6).
            sizeK = any ? Mathf.Clamp(Mathf.Max(bounds.size.y, Mathf.Max(bounds.size.x, bounds.size.z)) / 2.2f, 1f, 6f) : 1f;
            SetState(was);
            // A random first delay spreads the 0.25 s checks of many characters across frames.
            timer = Random.Range(0f, 0.25f); // 스캔 박자 분산
        }

        void SetState(int s)
        {
            if (s == state) return;
            // 2단계는 전부 끄고, 1단계 이상이면 작은 장식을 끈다
            bool hideAll = s == 2;
            // Touches all renderers only when entering or leaving state 2. Moves between states 0
            // and 1 leave them alone.
            if (state == 2 != hideAll)
                foreach (var r in all) if (r != null) r.forceRenderingOff = hideAll;
            bool showTiny = s >= 1;
            // Skipped in state 2, so leaving state 2 for 0 or 1 still resets the tiny flags to
            // match the new state.
            if (!hideAll) foreach (var r in tiny) if (r != null) r.forceRenderingOff = showTiny;
            state = s;
        }

        void OnDisable() => SetState(0); // 꺼질 때 강제 끈 렌더러를 되돌린다

        void Update()
        {
            timer -= Time.unscaledDeltaTime;
            if (timer > 0f) return;
            timer = 0.25f;
            // Returns right after rescanning. The distance check waits for the next tick, which
            // Rescan has delayed by up to 0.25 s.
            if (transform.hierarchyCount != scannedCount) { Rescan(); return; } // 하위 구조가 바뀌면 다시 스캔
            float d2 = DistanceCull.Dist2(transform.position);
            lastD2 = d2;
            int want = 0;
            if (d2 > 0f) // 오프스테이지면 전부 켠다
            {
                // The band flips with the current state: 5 m farther to start hiding decorations,
                // 5 m closer to show them again.
                float shield = state >= 1 ? -5f : 5f; // 경계 왕복을 막는 완충
                float eDetail = DistanceCull.CharDetail * sizeK + shield;
                if (tiny.Length > 0 && d2 > eDetail * eDetail) want = 1;
                // 보스는 원거리에서도 몸을 숨기지 않는다.
                if ((owner == null ? !needOwner : (owner.isMonster || owner.remotePlayer || owner.puppet) && !owner.isBoss))
                {
                    // Uses an 8 m band, scaled like the detail distance. With CharHide 160 and
                    // sizeK 2, the body hides past 328 m and comes back inside 312 m.
                    float eHide = DistanceCull.CharHide * sizeK + (state == 2 ? -8f : 8f);
                    if (d2 > eHide * eHide) want = 2;
                }
            }
            SetState(want);
        }
    }

    /// <summary>
    /// 파티클 이펙트 루트에 붙이는 컬.
    /// 레벨별 거리 밖이면 렌더러를 끄고 재생을 멈추며, 다시 가까워지면 되살린다.
    /// </summary>
    public class FxCull : MonoBehaviour
    {
        ParticleSystem ps;
        ParticleSystemRenderer[] rs = new ParticleSystemRenderer[0];
        float extra;   // 이펙트 자체 범위(range)
        float scale = 1f;
        float timer;
        bool off;
        /// <summary>
        /// Play is resumed only for a pause this component set. A pause made somewhere else is left
        /// as it is.
        /// </summary>
        bool pausedByMe; // 이 컬이 세운 Pause 만 푼다

        /// <summary>FxCull 을 단다. radius=이펙트 영향 범위(m), scale=레벨 기준 거리의 배율.</summary>
        public static FxCull Attach(ParticleSystem ps, float radius = 0f, float scale = 1f)
        {
            if (ps == null || Application.isBatchMode) return null;
            var fx = ps.GetComponent<FxCull>();
            if (fx == null) fx = ps.gameObject.AddComponent<FxCull>();
            fx.ps = ps;
            fx.rs = ps.GetComponentsInChildren<ParticleSystemRenderer>(true);
            fx.extra = Mathf.Max(0f, radius);
            fx.scale = Mathf.Max(0.1f, scale);
            // A random first delay spreads the 0.5 s checks so many effects don't all test in the
            // same frame.
            fx.timer = Random.Range(0f, 0.5f);
            return fx;
        }

        void Update()
        {
            timer -= Time.unscaledDeltaTime;
            if (timer > 0f) return;
            timer = 0.5f;
            if (ps == null) return;
            // The slack is 10 m. extra is added to the distance after scaling, so an effect's own
            // range always widens its cutoff.
            bool near = DistanceCull.Near(transform.position, DistanceCull.Fx * scale + extra, !off, 10f);
            if (!near)
            {
                if (!off)
                {
                    foreach (var r in rs) if (r != null) r.forceRenderingOff = true;
                    off = true;
                }
                if (ps.isPlaying && !ps.isPaused) { ps.Pause(true); pausedByMe = true; }
            }
            else
            {
                if (off) ShowRenderers();
                // Resumes only if the system is still paused, so a Stop made somewhere else in the
                // meantime isn't turned back into Play.
                if (pausedByMe) { if (ps.isPaused) ps.Play(true); pausedByMe = false; }
            }
        }

        void ShowRenderers()
        {
            foreach (var r in rs) if (r != null) r.forceRenderingOff = false;
            off = false;
        }

        /// <summary>
        /// Renderers are restored on disable, but a pause set here stays. pausedByMe still lets a
        /// later Update resume it.
        /// </summary>
        void OnDisable() { if (off) ShowRenderers(); }
    }
}
