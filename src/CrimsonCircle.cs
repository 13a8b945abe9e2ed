/*
 * Builds four spell effects. GrimoireFold opens and folds a book model each frame from its parent
 * Fighter's state. RuneMine and BlackHole are timed zones. Their Spawn creates a live instance
 * that deals damage and records a network event while NetSync.Recording. Their Create with
 * visualOnly true builds a copy that only animates and then destroys itself when its time runs
 * out. CrimsonCircle trails its owner, spins, sheds motes and shrinks away after Close.
 */
using UnityEngine;

namespace SelvaNex
{
	public class GrimoireFold : MonoBehaviour
	{
		public Transform halfL, halfR, circle, gem, script;
		Fighter f;
		/// <summary>
		/// Starts at 1 so the book begins fully open before any fighter state is read.
		/// </summary>
		float open = 1f;
		/// <summary>
		/// Makes the parent Fighter lookup happen only once. If none is found, f stays null and the
		/// book stays open.
		/// </summary>
		bool searched;
		Vector3 openPos;
		Quaternion openRot;
		static readonly Vector3 ClosedPos = new Vector3(0, 0.03f, 0.08f);
		/// <summary>
		/// Captures the authored local pose as the open target. LateUpdate blends between ClosedPos
		/// and this position.
		/// </summary>
		void Start() {
			openPos = transform.localPosition;
			openRot = transform.localRotation;
		}
		void LateUpdate() {
			if (!searched) { searched = true; f = GetComponentInParent<Fighter>(); }
			// The book stays open when there is no fighter, for monsters, for dead fighters, in
			// combat stance, or while the weapon is busy. It folds only when none of these hold.
			bool wantOpen = f == null || f.isMonster || !f.IsAlive || f.CombatStance
				|| (f.weapon != null && f.weapon.Busy);
			// Opening runs at 6 per second (about 0.17 s from shut) and closing at 2.2 per second
			// (about 0.45 s).
			open = Mathf.MoveTowards(open, wantOpen ? 1f : 0f, Time.deltaTime * (wantOpen ? 6f : 2.2f));
			// Eases the linear value. For example, open 0.25 gives k = 3·0.0625 − 2·0.015625 =
			// 0.15625.
			float k = Mathf.SmoothStep(0f, 1f, open);
			// The halves swing from ±90° when shut to ∓13° when open. At k 0.5 the left half sits
			// at −38.5°.
			if (halfL != null) halfL.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(-90f, 13f, k));
			if (halfR != null) halfR.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(90f, -13f, k));
			transform.localPosition = Vector3.Lerp(ClosedPos, openPos, k);
			// Rotation is pinned to the Start pose every frame; only the position is blended.
			transform.localRotation = openRot;
			if (gem != null) gem.localScale = Vector3.one * k;
			// The circle and script show only when the book is past 60% open. The activeSelf
			// checks skip redundant SetActive calls.
			bool content = k > 0.6f;
			if (circle != null && circle.gameObject.activeSelf != content) circle.gameObject.SetActive(content);
			if (script != null && script.gameObject.activeSelf != content) script.gameObject.SetActive(content);
		}
	}

	/// <summary>
	/// Mine that grows in, spins, and detonates once after Fuse seconds.
	/// </summary>
	public class RuneMine : MonoBehaviour
	{
		Fighter owner; Color color;
		float t;
		bool visualOnly;
		const float Fuse = 0.55f;
		/// <summary>
		/// Spawn builds the damaging instance and records its position and colour. Remote replay
		/// presumably uses Create with visualOnly.
		/// </summary>
		public static void Spawn(Fighter owner, Vector3 pos, Color c) { Create(owner, pos, c, false); if (NetSync.Recording) { var w = NetSync.Ev(EvOp.SpawnRune); w.W(pos); w.W(c); } }
		public static void Create(Fighter owner, Vector3 pos, Color c, bool visualOnly) {
			var go = new GameObject("RuneMine");
			go.transform.position = pos + Vector3.up * 0.1f;
			var r = go.AddComponent<RuneMine>();
			r.owner = owner; r.color = c; r.visualOnly = visualOnly;
			// Batch mode skips the circle mesh, but the particle system is still added.
			if (!Application.isBatchMode)
				MagicCircle.Create(go.transform.position, MagicFx.Lying(Vector3.forward), 1.35f, c, MagicFx.Accent(c), 0.75f, go.transform);
			var ps = go.AddComponent<ParticleSystem>();
			// Stops the freshly added system first, because Unity only accepts a duration change
			// while stopped.
			ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			var main = ps.main; main.loop = true; main.duration = 1f; main.maxParticles = 30;
			main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
			main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1.6f);
			main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
			main.startColor = new ParticleSystem.MinMaxGradient(Color.white, c);
			main.simulationSpace = ParticleSystemSimulationSpace.World;
			var em = ps.emission; em.rateOverTime = 40f;
			// The −90° X rotation lays the emission ring flat on the ground.
			var shape = ps.shape; shape.enabled = true; shape.shapeType = ParticleSystemShapeType.Circle; shape.radius = 1.1f; shape.radiusThickness = 0.3f; shape.rotation = new Vector3(-90f, 0, 0);
			var col = ps.colorOverLifetime; col.enabled = true;
			var g = new Gradient();
			g.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) }, new GradientAlphaKey[] { new GradientAlphaKey(0.9f, 0), new GradientAlphaKey(0f, 1) });
			col.color = new ParticleSystem.MinMaxGradient(g);
			var pr = go.GetComponent<ParticleSystemRenderer>(); var sh = Resources.Load<Shader>("RennemexAdditive");
			// Falls back to Sprites/Default when the additive shader is missing or unsupported.
			pr.sharedMaterial = new Material((sh != null && sh.isSupported) ? sh : Shader.Find("Sprites/Default")) { mainTexture = Texture2D.whiteTexture, renderQueue = 3010 };
			pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			ps.Play();
		}
		void Update() {
			t += Time.deltaTime;
			transform.Rotate(0, 120f * Time.deltaTime, 0);
			// Scale ramps from 0 to 1 over 0.15 s with a ±5% wobble. At t 0.075 the base scale is
			// 0.5.
			transform.localScale = Vector3.one * (Mathf.Clamp01(t / 0.15f) * (1f + Mathf.Sin(t * 20f) * 0.05f));
			if (t < Fuse) return;
			// Visual copies vanish at the fuse without any damage or burst.
			if (visualOnly) { Destroy(gameObject); return; }
			// Damage needs a living owner reference, but the ring, burst, shake and sound play
			// either way.
			if (owner != null) Combat.Radial(owner, transform.position, 2.6f,
				Combat.Hit(9f, 0.35f, color, 5f, true), 11f);
			Fx.Ring(transform.position, 0.2f, color, 24, 9f, 0.3f, 0.3f, 0.45f);
			Fx.Burst(transform.position + Vector3.up * 0.5f, color, 18, 9f, 0.14f, 0.5f, 14f, 0.6f);
			Fx.Shake(0.3f, 0.15f);
			Sfx.Play(Snd.Explosion, 0.8f, 1.2f, 0.06f);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Zone that lasts Duration seconds. It pulls enemies within PullRadius and damages them about
	/// every 0.25 s, then collapses in one large radial hit.
	/// </summary>
	public class BlackHole : MonoBehaviour
	{
		Fighter owner; Color color;
		float t, tick;
		bool visualOnly;
		const float Duration = 2.6f, PullRadius = 8.5f;

		// ---- cosmic presentation (local to the zone) ------------------------
		static Texture2D discTex, ringTex, diskTex, glowTex;
		/// <summary>
		/// Child layers built by BuildCosmic. They stay null in batch mode, which makes
		/// AnimateCosmic a no-op.
		/// </summary>
		Transform horizon, photon, diskA, diskB, lens;
		Mesh diskMeshA, diskMeshB;
		ParticleSystem stars;

		/// <summary>
		/// Fills an n×n texture with one colour. Alpha comes from f(r, a), where r is the distance
		/// from the centre (1 at the edge midpoints) and a is the angle. For n 64 and x 31, nx =
		/// 31.5/32 − 1 = −0.015625.
		/// </summary>
		static Texture2D T(int n, System.Func<float, float, float> f, Color col) {
			var tex = new Texture2D(n, n, TextureFormat.RGBA32, true);
			tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Trilinear;
			tex.hideFlags = HideFlags.HideAndDontSave;
			var px = new Color[n * n];
			for (int y = 0; y < n; y++) for (int x = 0; x < n; x++) {
				float nx = (x + 0.5f) / (n / 2f) - 1f, ny = (y + 0.5f) / (n / 2f) - 1f;
				float r = Mathf.Sqrt(nx * nx + ny * ny), a = Mathf.Atan2(ny, nx);
				Color c = col; c.a = Mathf.Clamp01(f(r, a));
				px[y * n + x] = c;
			}
			tex.SetPixels(px); tex.Apply(true); return tex;
		}
		static void EnsureTex() {
			// The textures are static and built once, then shared by every instance.
			if (discTex != null) return;
			// Opaque out to r 0.8, fading to clear at r 0.92.
			discTex = T(64, (r, a) => Mathf.Clamp01((0.92f - r) / 0.12f), Color.black);
			// A sharp band at r 0.62 plus a wide faint halo at a quarter strength.
			ringTex = T(128, (r, a) => Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(r - 0.62f) / 0.08f), 1.5f) + Mathf.Clamp01(1f - Mathf.Abs(r - 0.62f) / 0.3f) * 0.25f, Color.white);
			diskTex = T(256, (r, a) => {
				// The disk lives between r 0.28 and 1. The swirl follows a log spiral with three
				// arms.
				if (r < 0.28f || r > 1f) return 0f;
				float swirl = Mathf.Sin(a * 3f + Mathf.Log(r + 0.01f) * 9f) * 0.5f + 0.5f;
				return Mathf.Clamp01((r - 0.28f) / 0.08f) * Mathf.Pow(Mathf.Clamp01((1f - r) / 0.7f), 1.3f) * (0.45f + 0.55f * swirl);
			}, Color.white);
			glowTex = T(64, (r, a) => Mathf.Pow(Mathf.Clamp01(1f - r), 2f), Color.white);
		}
		// Double-sided textured quad on the zone center.
		Transform Layer(string name, Texture2D tex, Color c, bool additive, int queue, out Mesh m, bool center = true) {
			var go = new GameObject(name);
			go.transform.SetParent(transform, false);
			m = new Mesh(); m.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) };
			m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			// Each triangle appears with both windings, so the quad renders from either side
			// without a two-sided shader.
			m.triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 };
			m.colors = new[] { c, c, c, c };
			go.AddComponent<MeshFilter>().sharedMesh = m;
			var mr = go.AddComponent<MeshRenderer>();
			// Non-additive layers use Sprites/Default, so the black horizon darkens what is behind
			// it instead of adding light.
			var sh = additive ? Resources.Load<Shader>("RennemexAdditive") : null;
			if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
			mr.sharedMaterial = new Material(sh) { mainTexture = tex, renderQueue = queue };
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
			return go.transform;
		}
		void BuildCosmic() {
			if (Application.isBatchMode) return;
			EnsureTex();
			// Render queues 3060–3065 fix the draw order: lens, then back disk, then front disk,
			// then horizon, photon ring and stars.
			Color warm = Color.Lerp(color, new Color(1f, .75f, .9f), .5f);
			// Lensing aura — the emptiness bulges nearby light.
			lens = Layer("Lens", glowTex, new Color(color.r * .6f, color.g * .4f, color.b, .55f), true, 3060, out _);
			// Accretion disk: two tilted layers spinning in opposite directions.
			diskB = Layer("DiskB", diskTex, new Color(.35f, .5f, 1f, .55f), true, 3061, out diskMeshB);
			diskA = Layer("DiskA", diskTex, new Color(warm.r, warm.g, warm.b, .95f), true, 3062, out diskMeshA);
			horizon = Layer("Horizon", discTex, Color.black, false, 3063, out _);
			photon = Layer("Photon", ringTex, new Color(1f, .85f, .95f, .9f), true, 3064, out _);
			// Debris spiraling inward and vanishing at the event horizon.
			var so = new GameObject("Stars"); so.transform.SetParent(transform, false);
			stars = so.AddComponent<ParticleSystem>();
			stars.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			var main = stars.main; main.loop = true; main.duration = 3f; main.maxParticles = 260;
			main.simulationSpace = ParticleSystemSimulationSpace.Local;
			main.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1.3f);
			main.startSpeed = 0f;
			main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.16f);
			main.startColor = new ParticleSystem.MinMaxGradient(Color.white, Color.Lerp(color, new Color(.5f, .7f, 1f), .4f));
			var em = stars.emission; em.rateOverTime = 170f;
			var shape = stars.shape; shape.enabled = true;
			shape.shapeType = ParticleSystemShapeType.Circle;
			// The radius 6.375 is 0.75 × PullRadius.
			shape.radius = 6.375f; shape.radiusThickness = .5f; shape.rotation = new Vector3(-90f, 0, 0); // fight plane
			var vel = stars.velocityOverLifetime; vel.enabled = true;
			vel.space = ParticleSystemSimulationSpace.Local;
			vel.orbitalX = new ParticleSystem.MinMaxCurve(0f, 0f); vel.orbitalZ = new ParticleSystem.MinMaxCurve(0f, 0f); vel.orbitalY = new ParticleSystem.MinMaxCurve(2.4f, 3.4f);
			// Negative radial velocity drags particles inward, while orbitalY circles them around
			// the local up axis.
			vel.radial = new ParticleSystem.MinMaxCurve(-6f, -4f);
			vel.x = new ParticleSystem.MinMaxCurve(0f, 0f); vel.y = new ParticleSystem.MinMaxCurve(0f, 0f); vel.z = new ParticleSystem.MinMaxCurve(0f, 0f);
			var col = stars.colorOverLifetime; col.enabled = true;
			var g = new Gradient();
			g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
				new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, .25f), new GradientAlphaKey(1f, .8f), new GradientAlphaKey(0f, 1f) });
			col.color = new ParticleSystem.MinMaxGradient(g);
			var pr = so.GetComponent<ParticleSystemRenderer>();
			pr.renderMode = ParticleSystemRenderMode.Stretch; pr.velocityScale = .05f; pr.lengthScale = 2f;
			var sh2 = Resources.Load<Shader>("RennemexAdditive");
			pr.sharedMaterial = new Material((sh2 != null && sh2.isSupported) ? sh2 : Shader.Find("Sprites/Default")) { mainTexture = glowTex, renderQueue = 3065 };
			pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			stars.Play();
			// Applies a near-zero size at once so the first rendered frame does not show full-size
			// layers.
			AnimateCosmic(0.01f, 0f);
		}
		// grow: 0..1 birth scale; dt: frame time (for disk rotation).
		void AnimateCosmic(float grow, float dt) {
			if (horizon == null) return;
			var cam = Camera.main;
			// At full growth baseR is 1.5, giving sizes of horizon 3, photon 4.95, lens and back
			// disk 13.5, and front disk 9.75.
			float pulse = 1f + 0.04f * Mathf.Sin(t * 9f);
			float baseR = 1.5f * grow;
			if (cam != null) {
				// Orient the billboard layers to face the camera.
				Quaternion faceCam = Quaternion.LookRotation(transform.position - cam.transform.position);
				horizon.rotation = faceCam;  // disc in the camera plane → roundest silhouette
				photon.rotation = faceCam;
				lens.rotation = faceCam;
			}
			horizon.localScale = Vector3.one * (baseR * 2f) * pulse;
			photon.localScale = Vector3.one * (baseR * 3.3f) * (1f + 0.07f * Mathf.Sin(t * 14f));
			lens.localScale = Vector3.one * (baseR * 9f);
			// The accretion disk keeps a fixed local tilt and spins about its own axis.
			diskA.localRotation = Quaternion.Euler(78f, 0, 0) * Quaternion.Euler(0, 0, -t * 260f);
			diskB.localRotation = Quaternion.Euler(74f, 0, 18f) * Quaternion.Euler(0, 0, t * 140f);
			diskA.localScale = Vector3.one * (baseR * 6.5f);
			diskB.localScale = Vector3.one * (baseR * 9f);
		}
		/// <summary>
		/// Only the two disk meshes are kept in fields, and they are destroyed here with the zone.
		/// </summary>
		void OnDestroy() {
			if (diskMeshA != null) Destroy(diskMeshA);
			if (diskMeshB != null) Destroy(diskMeshB);
		}

		public static void Spawn(Fighter owner, Vector3 pos, Color c) { Create(owner, pos, c, false); if (NetSync.Recording) { var w = NetSync.Ev(EvOp.SpawnHole); w.W(pos); w.W(c); } Sfx.Play(Snd.Vortex, 1f, 1f, 0f); }
		public static void Create(Fighter owner, Vector3 pos, Color c, bool visualOnly) {
			// Sits 1.2 above the given point. The collapse rings and pillar are offset back down
			// toward the ground.
			var h = new GameObject("BlackHole"); h.transform.position = pos + Vector3.up * 1.2f;
			var b = h.AddComponent<BlackHole>(); b.owner = owner; b.color = c; b.visualOnly = visualOnly;
			b.BuildCosmic();
		}
		void Update() {
			float dt = Time.deltaTime;
			t += dt;
			float grow = Mathf.Clamp01(t / 0.35f);
			// Ease-out. At t 0.175 the linear value 0.5 becomes 0.75.
			grow = 1f - (1f - grow) * (1f - grow); // ease-out birth
			AnimateCosmic(grow, dt);
			if (t < Duration) {
				if (visualOnly) return;
				// tick starts at 0, so the first frame already deals damage.
				tick -= dt;
				foreach (var f in Combat.All) {
					// Allies and dead fighters are skipped. Everyone is skipped once the owner
					// reference is gone.
					if (f == null || !f.IsAlive || owner == null || f.team == owner.team) continue;
					Vector3 toC = Combat.Flat(transform.position - f.transform.position);
					float d = toC.magnitude;
					// Fighters closer than 0.3 are ignored, which avoids normalizing a near-zero
					// vector at the centre.
					if (d > PullRadius || d < 0.3f) continue;
					// Pull is 11 at the centre and 4 at the edge. At d 4.25 it is 7.5.
					float pull = Mathf.Lerp(11f, 4f, d / PullRadius);
					f.AddPull(toC.normalized * pull);
					if (tick <= 0f) f.TakeTrueDamage(2.5f, owner, color);
				}
				// The reset comes after the loop so every fighter in range is damaged on the same
				// frame.
				if (tick <= 0f) tick = 0.25f;
			} else {
				if (visualOnly) { Destroy(gameObject); return; }
				// Collapse: big implosion charge + void burst.
				if (owner != null) Combat.Radial(owner, transform.position, 5.5f,
					Combat.Hit(22f, 0.7f, color, 10f, true, true), 25f);
				// Four expanding rings alternate between the zone colour and white, starting at
				// radii 0.3, 0.7, 1.1 and 1.5.
				for (int i = 0; i < 4; i++) Fx.Ring(transform.position - Vector3.up * 1.1f, 0.3f + i * 0.4f, i % 2 == 0 ? color : Color.white, 48, 12f + i * 5f, 0.2f + i * 0.3f, 0.3f, 0.7f);
				Fx.Burst(transform.position, color, 50, 16f, 0.18f, 1f, 6f, 0.6f);
				Fx.Pillar(transform.position - Vector3.up * 1.2f, color, 10f, 3.5f, 0.6f);
				Fx.Flash(color, 0.7f);
				Fx.Shake(1.1f, 0.45f);
				Sfx.Play(Snd.UltBoom, 1f, 0.9f, 0f);
				Sfx.Play(Snd.Explosion, 1f, 0.8f, 0f);
				Destroy(gameObject);
			}
		}
	}
	//////////////////////////////////////////////////////////////////////////
	/// CrimsonCircle — spinning magic circle that trails above and behind its
	/// owner, shedding motes; Close() shrinks it away.
	//////////////////////////////////////////////////////////////////////////
	public class CrimsonCircle : MonoBehaviour
	{
		private Fighter owner;
		private Transform disc;
		private Transform inner;
		private float t;
		/// <summary>
		/// Negative means open. Once Close is called it counts seconds toward the 0.3 s shrink.
		/// </summary>
		private float closing = -1f;
		static readonly Color Red = new Color(1f, .16f, .2f);
		public static CrimsonCircle Spawn(Fighter owner)
		{
			var go = new GameObject("CirculoCarmesim");
			var c = go.AddComponent<CrimsonCircle>();
			c.owner = owner;
			c.Build();
			// Snap into place before the first frame.
			c.Follow(1f);
			return c;
		}
		private void Build()
		{
			disc = VoxelFactory.Pivot(transform, Vector3.zero, "Disco");
			inner = VoxelFactory.Pivot(transform, Vector3.zero, "Dentro");
			if (!Application.isBatchMode)
			{
				var crim = Color.Lerp(Red, Color.white, 0.2f);
				// Parented to disc, so the circle graphic spins with it.
				MagicCircle.Create(transform.position, transform.rotation, 1.95f, MagicFx.Purple, crim, 0f, disc);
			}
		}
		public Vector3 Muzzle(int i) {
			// Spaces indices by about 2.4 rad so consecutive indices spread around the ring, which
			// turns at 2 rad/s. With i 0 and t 0 the point is local (1.6, 0, −0.1).
			float a = i * 2.39996f + t * 2f;
			return transform.TransformPoint(new Vector3(Mathf.Cos(a) * 1.6f, Mathf.Sin(a) * 1.6f, -.1f));
		}
		/// <summary>
		/// Later calls do not restart the shrink.
		/// </summary>
		public void Close() { if (closing < 0f) closing = 0f; }
		void Follow(float k) {
			if (owner == null) return;
			// Falls back to world forward when facing is nearly zero.
			Vector3 fwd = owner.facing.sqrMagnitude > .01f ? owner.facing.normalized : Vector3.forward;
			// Target sits 2.2 above and 0.9 behind the owner, pitched up by 12°.
			var p = owner.transform.position + Vector3.up * 2.2f - fwd * 0.9f;
			transform.position = Vector3.Lerp(transform.position, p, k);
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(fwd) * Quaternion.Euler(-12, 0, 0), k);
		}
		void Update() {
			float dt = Time.deltaTime; t += dt;
			if (owner == null || !owner.IsAlive) { Destroy(gameObject); return; }
			// A frame-rate independent blend. At dt 1/60 it moves about 26% of the way per frame.
			Follow(1f - Mathf.Exp(-dt * 18f));
			disc.localRotation = Quaternion.Euler(0, 0, t * 25f);
			inner.localRotation = Quaternion.Euler(0, 0, -t * 140f);
			// Grows in over 0.35 s with a ±4% pulse.
			float s = Mathf.SmoothStep(0, 1, Mathf.Clamp01(t / .35f)) * (1f + .04f * Mathf.Sin(t * 12f));
			if (closing >= 0f) {
				closing += dt;
				s *= Mathf.Clamp01(1f - closing / .3f);
				if (closing > .3f) { Destroy(gameObject); return; }
			}
			// Clamped above zero so the transform never gets a zero scale.
			transform.localScale = Vector3.one * Mathf.Max(.001f, s);
			// About 30 motes per second, at most one per frame, each from a random muzzle index
			// between 0 and 98.
			if (UnityEngine.Random.value < dt * 30f) Fx.Mote(Muzzle(UnityEngine.Random.Range(0, 99)),
				UnityEngine.Random.insideUnitSphere * 0.6f, Color.white, Red, .08f, .4f, 0f);
		}
	}

}
