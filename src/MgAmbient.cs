using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    // 모션 보드. 정적 보드를 살아있게 움직이는 이동·회전·떠다니는 입자를 한 곳에 모은 컴포넌트다.
    // 세계를 만든 스크립트가 각 도구를 '등록'해 두면, 여기 모든 것이 한 프레임에 한꺼번에 움직인다.
    //
    //   Spin / Bob / Sway / Flicker / Pulse / Fall / Drift
    //   + 테마별 떠다니는 입자(Motes)
    // 입자는 한 번만 만들어 한 씬에 두 종류의 입자가 겹쳐 보이지 않게 한다.
    //
    // 움직임은 모두 localPosition / localRotation / localScale 로 새로 계산하고 시작 자세에서
    // 합성하므로 누적 오차가 없고, Quaternion.AngleAxis 로 축을 돌려 오일러 축 덮어쓰기 문제를 피한다.
    public class MgAmbient : MonoBehaviour {
        // 움직임 종류 번호.
        public const int KSpin = 0, KBob = 1, KSway = 2, KFlicker = 3, KFall = 4, KDrift = 5, KPulse = 6;

        struct Item {
            // 이 움직임의 대상이다.
            public Transform t;
            // 움직임 종류 번호(위 K... 상수).
            public int kind;
            // Spin: 도는 축 / Drift: 흐르는 방향
            public Vector3 axis;
            // 움직이기 전 원래 자세 — 합성의 바닥이 된다.
            public Vector3 pos0, scale0;
            public Quaternion rot0;
            // 진폭·속도·길이. 종류마다 뜻이 달라진다(아래 등록 메서드 주석 참조).
            public float a, b;
            // 이 대상만의 위상. 같은 움직임이 대상마다 엇갈려 보이게 한다.
            public float ph;
        }
        readonly List<Item> items = new List<Item>(96);
        public int theme;
        // 만들어진 입자(null = 아직 안 만듦 — Motes 가 만든다).
        Transform[] motes;
        // 입자마다의 이동 벡터·위상. 종류별로 굴러가는 방식이 다르다.
        Vector3[] mVel;
        float[] mPh;
        // 입자가 도는 범위의 중심.
        Vector3 mCenter;
        // 도는 범위 — 넘으면 건너편으로 순환한다.
        float mHalf, mLow, mHigh;
        // Motes 에 넘어온 테마.
        int mKind;

        void Add(Transform t, int kind, Vector3 axis, float a, float b) {
            if (t == null) return;  // null 참조 가드
            // The starting pose is taken at registration. Any later outside change to the
            // transform is overwritten each frame by the pose rebuilt from it. The random phase in
            // 0..10 s keeps identical registrations from moving in step.
            items.Add(new Item { t = t, kind = kind, axis = axis, a = a, b = b, ph = Random.value * 10f,
                pos0 = t.localPosition, rot0 = t.localRotation, scale0 = t.localScale });
        }

        // 축(axis) 기준으로 각속도(deg/s) 만큼 계속 돈다.
        public void Spin(Transform t, Vector3 axis, float degPerSec) { Add(t, KSpin, axis, degPerSec, 0); }
        // 위아래로 amp 만큼 둥둥. freq=hz.
        public void Bob(Transform t, float amp, float freq) { Add(t, KBob, Vector3.up, amp, freq); }
        // 축 기준 좌우로 흔들림. deg=각폭, freq=hz(한 왕복 진동수).
        public void Sway(Transform t, Vector3 axis, float deg, float freq) { Add(t, KSway, axis, deg, freq); }
        // y 스케일을 떨게. 진폭=amp, 속도=freq.
        public void Flicker(Transform t, float amp, float freq) { Add(t, KFlicker, Vector3.up, amp, freq); }
        // 아래로 흘러내리며 주기 len 으로 재활용.
        public void Fall(Transform t, float speed, float len) { Add(t, KFall, Vector3.down, speed, len); }
        // dir 방향으로 원래 자리를 가운데 두고 길이 len 만큼 흘러간 뒤 처음으로 되돌아온다.
        public void Drift(Transform t, Vector3 dir, float speed, float len) { Add(t, KDrift, dir, speed, len); }
        // 스케일을 amp 만큼 맥박처럼 키웠다 줄인다.
        public void Pulse(Transform t, float amp, float freq) { Add(t, KPulse, Vector3.one, amp, freq); }

        // 떠다니는 입자. 테마에 맞는 색과 크기의 입자를 범위 안에 띄운다.
        public void Motes(int th, Vector3 center, float half, float low, float high, int count) {
            // The first call wins. Later calls, or a count of 0 or less, do nothing, so one scene
            // never gets two mote sets.
            if (motes != null || count <= 0) return;
            mKind = th; mCenter = center; mHalf = half; mLow = low; mHigh = high;
            Color a, b; float s;
            switch (th) {
                case 6:     a = VoxelFactory.Hex("e8ff8a"); b = VoxelFactory.Hex("a8ffb0"); s = 0.12f; break;
                case 7:     a = VoxelFactory.Hex("ffb23a"); b = VoxelFactory.Hex("ff5a2a"); s = 0.11f; break;
                case 8:     a = VoxelFactory.Hex("f4dcae"); b = VoxelFactory.Hex("e8c890"); s = 0.08f; break;
                case 2:
                case 9:     a = Color.white;  b = VoxelFactory.Hex("dff4ff"); s = 0.12f; break;
                case 1:     a = VoxelFactory.Hex("d080ff"); b = VoxelFactory.Hex("8a5ac8"); s = 0.10f; break;
                case 4:     a = VoxelFactory.Hex("8affc8"); b = VoxelFactory.Hex("c8fff0"); s = 0.10f; break;
                case 3:     a = VoxelFactory.Hex("ffd27a"); b = VoxelFactory.Hex("c8b8a8"); s = 0.07f; break;
                case 10:    a = VoxelFactory.Hex("ffe08a"); b = VoxelFactory.Hex("fff4d0"); s = 0.08f; break;
                case 5:     a = Color.white;  b = VoxelFactory.Hex("bfe8ff"); s = 0.09f; break;
                default:    a = VoxelFactory.Hex("fff2b0"); b = Color.white; s = 0.10f; break;
            }
            // 모두 이 컴포넌트의 자식 — 세계가 비우면 배경 입자도 함께 사라진다.
            var pivot = VoxelFactory.Pivot(transform, Vector3.zero, "ParticulasDoAr");
            // The three arrays share an index and always have the same length.
            motes = new Transform[count]; mVel = new Vector3[count]; mPh = new float[count];
            for (int i = 0; i < count; i++) {
                var pos = RandomIn();
                var g = VoxelFactory.Cube(pivot, pos, Vector3.one * s * Random.Range(0.7f, 1.3f),
                    (i % 3 == 0) ? b : a, true, false, false, "p");
                motes[i] = g.transform;
                mPh[i] = Random.value * 20f;
                mVel[i] = BaseVel();
            }
        }
        Vector3 RandomIn() { return mCenter + new Vector3(Random.Range(-mHalf, mHalf), Random.Range(mLow, mHigh), Random.Range(-mHalf, mHalf)); }
        Vector3 BaseVel() {
            switch (mKind) {
                case 7: return new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(1.2f, 2.6f), Random.Range(-0.3f, 0.3f));
                case 8: return new Vector3(Random.Range(3f, 5.5f), Random.Range(-0.2f, 0.3f), Random.Range(-0.6f, 0.6f));
                case 2:
                case 9: return new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(-1.6f, -0.9f), Random.Range(-0.3f, 0.3f));
                case 1:
                case 4: return new Vector3(0, Random.Range(0.3f, 0.8f), 0);
                case 10: return new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.2f, 0.6f), Random.Range(-0.4f, 0.4f));
                case 5: return new Vector3(Random.Range(0.8f, 1.6f), Random.Range(-0.1f, 0.2f), 0);
                case 6: return Vector3.zero;
                default: return new Vector3(Random.Range(0.3f, 0.9f), Random.Range(-0.4f, -0.1f), Random.Range(-0.2f, 0.2f));
            }
        }

        void Update() {
            float t = Time.time, dt = Time.deltaTime;
            // 도구들을 시작 자세(pos0·rot0·scale0)에서 다시 계산한다 — 매 프레임 새로 놓으므로
            // 누적 오차가 없고, 합성해도 움직이는 도구끼리 간섭하지 않는다.
            for (int i = 0; i < items.Count; i++) {
                var it = items[i];
                // A destroyed target is skipped but stays in the list.
                if (it.t == null) continue;
                float x = t + it.ph;
                switch (it.kind) {
                    // Spin uses t without the phase, so all spinners that share an axis and speed
                    // turn in step. The angle grows without bound, but AngleAxis wraps it.
                    case KSpin:    it.t.localRotation = it.rot0 * Quaternion.AngleAxis(t * it.a, it.axis); break;
                    case KBob:     it.t.localPosition = it.pos0 + Vector3.up * (Mathf.Sin(x * it.b * Mathf.PI * 2f) * it.a); break;
                    case KSway: {
                        // 두 주파수 혼합
                        float ang = (Mathf.Sin(x * it.b * Mathf.PI * 2f) * 0.75f + Mathf.Sin(x * it.b * 4.3f + 1.7f) * 0.25f) * it.a;
                        it.t.localRotation = it.rot0 * Quaternion.AngleAxis(ang, it.axis); break;
                    }
                    case KFlicker: {
                        // z stays within -1..1. y stretches by z*amp while x and z shrink by 0.3
                        // of that. With amp=0.5, y scale stays within 0.5..1.5.
                        float z = Mathf.Sin(x * it.b * 6.283f) * 0.6f + Mathf.Sin(x * it.b * 15.1f) * 0.4f;
                        it.t.localScale = new Vector3(it.scale0.x * (1f - z * it.a * 0.3f), it.scale0.y * (1f + z * it.a), it.scale0.z * (1f - z * it.a * 0.3f));
                        break;
                    }
                    case KFall: {
                        // The offset stays in 0..len, then snaps back to pos0. If len is 0 or
                        // less, Repeat gives no usable cycle.
                        float f = Mathf.Repeat(x * it.a, it.b);
                        it.t.localPosition = it.pos0 + Vector3.down * f;
                        break;
                    }
                    case KDrift: {
                        // Shifting by half of len centres the path on pos0. Example with len=4:
                        // the offset runs from -2 to +2, then snaps back to -2.
                        float f = Mathf.Repeat(x * it.a, it.b) - it.b * 0.5f;
                        it.t.localPosition = it.pos0 + it.axis * f;
                        break;
                    }
                    // If amp is 1 or more, the scale reaches zero or turns negative at the trough.
                    case KPulse: it.t.localScale = it.scale0 * (1f + Mathf.Sin(x * it.b * 6.283f) * it.a); break;
                }
            }
            // 입자를 움직이고, 범위를 넘으면 건너편으로 순환한다.
            if (motes == null) return;
            for (int i = 0; i < motes.Length; i++) {
                var tr = motes[i]; if (tr == null) continue;
                // Only the copy p is changed and then written back. mVel[i] is a struct value
                // copied into base_, so the per-frame sway added below never builds up in the
                // stored base velocity.
                Vector3 p = tr.localPosition; float ph = mPh[i] + t;
                Vector3 base_ = mVel[i];
                switch (mKind) {
                    case 6:    // 나풀나풀 흔들리며 크기가 깜빡인다
                        // Theme 6 ignores mVel (BaseVel gives zero for it) and builds its whole
                        // velocity from the phase. Its scale is also set every frame, which
                        // overrides the random size chosen at creation.
                        base_ = new Vector3(Mathf.Sin(ph * 0.7f), Mathf.Sin(ph * 1.1f) * 0.5f, Mathf.Cos(ph * 0.6f)) * 0.8f;
                        tr.localScale = Vector3.one * (0.06f + 0.08f * Mathf.Max(0f, Mathf.Sin(ph * 2.3f)));
                        break;
                    case 2: case 9:
                        base_.x += Mathf.Sin(ph * 1.3f) * 0.6f; break; // 좌우로 흔들림
                    case 7:  // 올라갈수록 작아짐
                        base_.x += Mathf.Sin(ph * 2f) * 0.4f;
                        // Scale goes from 0.14 at mLow to 0.03 at mHigh. InverseLerp clamps to
                        // 0..1, so positions outside the band keep the end sizes.
                        tr.localScale = Vector3.one * Mathf.Lerp(0.14f, 0.03f, Mathf.InverseLerp(mLow, mHigh, p.y));
                        break;
                    case 1: case 4:
                        base_.x += Mathf.Sin(ph * 0.9f) * 0.3f; base_.z += Mathf.Cos(ph * 0.8f) * 0.3f; break; // 수평으로 맴돎
                    default:
                        base_.y += Mathf.Sin(ph * 1.5f) * 0.15f; break; // 기본 둥둥 떠오름
                }
                p += base_ * dt;
                // The y wrap teleports to the opposite bound instead of subtracting the range, so
                // a particle leaving the top restarts exactly at mLow. x and z wrap by the full
                // width 2*mHalf and so keep the overshoot. Example with half=5 and center.x=0: a
                // particle at x=5.2 moves to x=-4.8.
                if (p.y > mHigh) p.y = mLow; else if (p.y < mLow) p.y = mHigh;
                if (p.x > mCenter.x + mHalf) p.x -= mHalf * 2f; else if (p.x < mCenter.x - mHalf) p.x += mHalf * 2f;
                if (p.z > mCenter.z + mHalf) p.z -= mHalf * 2f; else if (p.z < mCenter.z - mHalf) p.z += mHalf * 2f;
                tr.localPosition = p;
            }
        }
    }
}
