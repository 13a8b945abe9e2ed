/*
 * Handles the items lying on the ground and the first-person view. SpawnDrop adds a new stack to
 * the shared drops list or merges it into a nearby matching stack. UpdateDrops runs each frame: it
 * makes drops fall, bounce, land and hover, pulls them to the player and hands them over through
 * AddItem and PickupAnim. First person turns on and off through fpMode. When fpMode is on,
 * LateUpdate turns off the camera rig, moves the main camera to the eye and hides the player's own
 * body. A second camera then draws the hand model on HandLayer, and ExitFirstPerson and
 * ClearFirstPerson undo all of this.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using System;
using Random = UnityEngine.Random;

namespace SelvaNex
{
	public partial class BravanixMode : MonoBehaviour
	{

		// Itens soltos no chão: o item é lançado, cai, fica flutuando e magnetiza pro inventário ao andar por cima.
		void SpawnDrop(Vector3 at, byte b, int n)
		{
			// A zero block id or a count of zero or less spawns nothing.
			if (b == 0 || n <= 0)
			{
				return;
			}
			foreach (Drop d in drops)
			{
				// A new drop merges into a drop of the same id that is not being pulled, is within
				// about 1.1 units (squared distance 1.2) and holds fewer than 64. Only the
				// existing count is checked, so 60 plus 10 gives one stack of 70.
				if (d.b == b && !d.magnet && d.t != null && (d.t.position - at).sqrMagnitude < 1.2f && d.n < 64)
				{
					d.n += n;
					return;
				}
			}
			Transform t = new GameObject("Item_" + b.ToString()).transform;
			t.SetParent(root, false);
			t.position = at;
			Color glow = ArivItems.ItemColor(b);
			// Items get their own model, tilted and shrunk inside a child. Blocks get a 0.3 cube
			// in the side colour with a thin slab at 0.152 on top, just above the cube's 0.15
			// half-height, so the top colour shows.
			if (ArivItems.IsItem(b))
			{
				Transform m = new GameObject("m").transform;
				m.SetParent(t, false);
				m.localRotation = Quaternion.Euler(-60f, 0f, 0f);
				m.localScale = Vector3.one * 0.55f;
				m.localPosition = new Vector3(0f, -0.15f, 0f);
				ArivItems.BuildModel(m, b);
			}
			else
			{
				Color top = VoxelBlocks.FaceColor(b, 0, 0, 0, 0);
				Color side = VoxelBlocks.FaceColor(b, 1, 0, 0, 0);
				VoxelFactory.Cube(t, Vector3.zero, Vector3.one * 0.3f, side, false, false, true, "v");
				VoxelFactory.Cube(t, new Vector3(0f, 0.152f, 0f), new Vector3(0.3f, 0.005f, 0.3f), top, false, false, true, "v");
				if (VoxelBlocks.Glow[b])
				{
					// Blocks flagged in VoxelBlocks.Glow add a smaller inner cube in the item glow
					// colour.
					VoxelFactory.Cube(t, Vector3.zero, Vector3.one * 0.18f, glow, true, false, false, "v");
				}
			}
			Vector2 r = Random.insideUnitCircle;
			Drop d2 = new Drop();
			d2.t = t;
			d2.b = b;
			d2.n = n;
			// Launch velocity points in a random horizontal direction at up to 1.6, with 3.2 to
			// 4.6 upward.
			d2.vel = new Vector3(r.x * 1.6f, 3.2f + Random.value * 1.4f, r.y * 1.6f);
			// A random phase of 0 to 6, about one sine period, keeps resting drops from bobbing
			// and spinning in step.
			d2.phase = Random.value * 6f;
			drops.Add(d2);
		}

		void ClearDrops()
		{
			foreach (Drop d in drops)
			{
				if (d.t != null)
				{
					Destroy(d.t.gameObject);
				}
			}
			// The list is emptied after the objects are destroyed, so no entry is left pointing at
			// a removed object.
			drops.Clear();
		}

		void UpdateDrops(float dt, Vector3 pp)
		{
			// The pull target sits one unit above pp, the position passed in by the caller.
			Vector3 attract = pp + Vector3.up * 1f;
			float now = Time.time;
			// The loop runs backwards so RemoveAt does not skip the next entry.
			for (int i = drops.Count - 1; i >= 0; i--)
			{
				Drop d = drops[i];
				if (d.t == null)
				{
					drops.RemoveAt(i);
					continue;
				}
				d.age += dt;
				Vector3 p = d.t.position;
				// A drop is removed after 300 seconds, or once it is more than 90 units from pp
				// (90 squared is 8100).
				if (d.age > 300f || (p - pp).sqrMagnitude > 8100f)
				{
					Destroy(d.t.gameObject);
					drops.RemoveAt(i);
					continue;
				}
				bool alive = player != null && player.IsAlive && st == St.Play;
				float dist = (attract - p).magnitude;
				// The 0.45 second delay stops a drop from being pulled while it is still flying
				// out; after that the pull starts inside 2.4 units.
				if (alive && d.age > 0.45f && dist < 2.4f)
				{
					d.magnet = true;
				}
				if (d.magnet)
				{
					// If the player dies or play stops, the pull is cancelled and the fall or
					// hover branches take over on the next frame.
					if (!alive)
					{
						d.magnet = false;
					}
					else
					{
						// Pull speed rises from 6 to WFade over the first second after the delay.
						// At age 0.95 it is halfway between them.
						float spd = Mathf.Lerp(6f, WFade, Mathf.Clamp01(d.age - 0.45f));
						p = Vector3.MoveTowards(p, attract + player.facing * 0.3f, spd * dt);
						d.t.position = p;
						// The drop shrinks as it nears the player: full size at 1.6 units or more,
						// and 0.35 from about 0.56 units in.
						d.t.localScale = Vector3.one * Mathf.Clamp(dist / 1.6f, 0.35f, 1f);
						d.t.Rotate(0f, 720f * dt, 0f);
						if ((attract - p).magnitude < 0.35f)
						{
							AddItem(d.b, d.n);
							PickupAnim();
							Destroy(d.t.gameObject);
							drops.RemoveAt(i);
						}
					}
				}
				else if (!d.landed)
				{
					// Gravity is 18 units per second squared.
					d.vel.y -= 18f * dt;
					Vector3 np = p + d.vel * dt;
					// The wall test uses the new x and z at the old height. A solid block there
					// cancels all sideways motion instead of sliding along it.
					if (VoxelBlocks.IsSolid(world.Get(Mathf.FloorToInt(np.x), Mathf.FloorToInt(p.y), Mathf.FloorToInt(np.z))))
					{
						d.vel.x = d.vel.z = 0f;
						np.x = p.x;
						np.z = p.z;
					}
					float gy = GroundUnder(np);
					// Inside block id 8, velocity is damped by 3 per second and the fall speed is
					// capped at 1.2.
					if (world.Get(Mathf.FloorToInt(np.x), Mathf.FloorToInt(np.y), Mathf.FloorToInt(np.z)) == 8)
					{
						d.vel *= 1f - 3f * dt;
						if (d.vel.y < -1.2f)
						{
							d.vel.y = -1.2f;
						}
					}
					// 0.15 is half the drop's size, so the drop rests on the surface that
					// GroundUnder returns.
					if (np.y - 0.15f <= gy)
					{
						np.y = gy + 0.15f;
						// A fall faster than 3 bounces back at 30 percent, so -5 becomes 1.5, and
						// sideways speed is halved. Slower falls settle.
						if (d.vel.y < -3f)
						{
							d.vel.y *= -0.3f;
							d.vel.x *= 0.5f;
							d.vel.z *= 0.5f;
						}
						else
						{
							d.landed = true;
							d.vel = Vector3.zero;
						}
					}
					d.t.position = np;
					d.t.Rotate(d.vel.z * 60f * dt, 180f * dt, -d.vel.x * 60f * dt);
				}
				else
				{
					float gy = GroundUnder(p);
					// This triggers only when the drop is more than 0.45 above the ground. The
					// hover peaks at 0.39, so only lost support, such as a broken block, restarts
					// the fall.
					if (p.y - 0.4f > gy + 0.05f)
					{
						d.landed = false;
					}
					else
					{
						// The drop hovers 0.32 above the ground, bobbing by ±0.07 while it spins
						// at 70 degrees per second.
						d.t.position = new Vector3(p.x, gy + 0.32f + Mathf.Sin(now * 2.4f + d.phase) * 0.07f, p.z);
						d.t.rotation = Quaternion.Euler(0f, now * 70f + d.phase * 50f, 0f);
					}
				}
			}
			if (grabT > 0f)
			{
				grabT -= dt;
				// The grab pose is cleared only once grabT runs out and no action or swing owns
				// the pose.
				if (grabT <= 0f && player != null && player.hasPose && !player.Busy && swingT <= 0f)
				{
					player.ClearPose();
				}
			}
		}

		/// <summary>
		/// Scans downward from min(127, floor of y) to y = 1 and returns the top face of the first
		/// solid block. For y = 10.4 with a solid block at 8, it returns 9. Layer 0 is never
		/// tested, so 0 means no ground was found.
		/// </summary>
		float GroundUnder(Vector3 p)
		{
			int bx = Mathf.FloorToInt(p.x);
			int bz = Mathf.FloorToInt(p.z);
			for (int y = Mathf.Min(127, Mathf.FloorToInt(p.y)); y > 0; y--)
			{
				if (VoxelBlocks.IsSolid(world.Get(bx, y, bz)))
				{
					return (float)y + 1f;
				}
			}
			return 0f;
		}

		// Ao magnetizar, uma pegada baixa o braço pro lugar do item; o braço volta à guarda depois.
		void PickupAnim()
		{
			if (player == null)
			{
				return;
			}
			// The sound plays at most once every 0.06 seconds, so a pile collected at once does
			// not stack clicks.
			if (Time.time - pickSndT > 0.06f)
			{
				pickSndT = Time.time;
				Sfx.Play(Snd.Pluck, 0.35f, 1.4f + Random.value * 0.3f, 0f);
			}
			// The sound still plays, but the pose is skipped while another animation owns the arm.
			if (player.Busy || swingT > 0f)
			{
				return;
			}
			player.Pose(new Vector3(-62f, -10f, 18f), new Vector3(-20f, 10f, -12f), new Vector3(30f, 0f, 0f), 30f);
			// LateUpdate divides by this same 0.32 to shape the grab curve.
			grabT = 0.32f;
		}

		void ToggleFirstPerson()
		{
			fpMode = !fpMode;
			CameraRig rig = CameraRig.I;
			if (fpMode)
			{
				// Entering first person takes the yaw from the rig and clamps the pitch to ±80.
				fpYaw = rig != null ? rig.followYaw : 0f;
				fpPitch = Mathf.Clamp(actionPitch, -80f, 80f);
				vmLastYaw = fpYaw;
				vmLastPitch = fpPitch;
				vmSway = Vector2.zero;
				if (player != null)
				{
					// Setting the eye now keeps LateUpdate's height smoothing from starting at an
					// old position.
					fpEye = player.transform.position + Vector3.up * EyeH;
				}
				Fx.Text("Primeira pessoa  •  V volta", player.transform.position + Vector3.up * 2.6f, new Color(0.75f, 0.9f, 1f), 0.8f, 1.2f);
			}
			else
			{
				ExitFirstPerson();
				if (rig != null)
				{
					rig.followYaw = fpYaw;
					// Third person brings back the rig's narrower pitch range of -35 to 72.
					actionPitch = Mathf.Clamp(fpPitch, -35f, 72f);
					if (player != null)
					{
						rig.SnapTo(player.transform.position + Vector3.up * 2.05f, actionDist);
					}
				}
				Fx.Text("Terceira pessoa  •  V primeira pessoa", player.transform.position + Vector3.up * 2.6f, new Color(0.75f, 0.9f, 1f), 0.8f, 1.2f);
			}
			Sfx.Play(Snd.Click, 0.5f, 1.3f, 0f);
		}

		float EyeH
		{
			get
			{
				// The eye sits lower while diving.
				return player != null && player.diving ? 1.2f : 1.62f;
			}
		}

		void ExitFirstPerson()
		{
			CameraRig rig = CameraRig.I;
			if (rig != null)
			{
				rig.enabled = true;
			}
			if (cam != null)
			{
				if (savedFov > 0f)
				{
					cam.fieldOfView = savedFov;
				}
				if (savedNear > 0f)
				{
					cam.nearClipPlane = savedNear;
				}
				// Puts the hand layer back in the main camera's mask, which LateUpdate took out.
				cam.cullingMask = cam.cullingMask | (1 << HandLayer);
			}
			// -1 means nothing is saved, so LateUpdate captures fresh values on the next entry.
			savedFov = (savedNear = -1f);
			ShowBody(fpHiddenOn, true, false);
			RestoreExtras();
			fpHiddenOn = null;
			// -1 matches no weapon id, so the body is hidden again on the next entry.
			fpWeaponShown = -1;
			if (handCam != null)
			{
				handCam.enabled = false;
			}
			if (vmRoot != null)
			{
				vmRoot.gameObject.SetActive(false);
			}
		}

		void ClearFirstPerson()
		{
			if (fpMode)
			{
				ExitFirstPerson();
			}
			fpMode = false;
			if (handCam != null)
			{
				Destroy(handCam.gameObject);
			}
			if (vmRoot != null)
			{
				Destroy(vmRoot.gameObject);
			}
			handCam = null;
			vmRoot = null;
			// -999 matches no value of want, so the hand is rebuilt the next time it is shown.
			vmShown = -999;
			vmLitR.Clear();
			vmLitC.Clear();
		}

		/// <summary>
		/// The body is not turned off. Each renderer is switched to ShadowsOnly, so the player
		/// still casts a shadow. With arms set, the arms and weapon sockets stay fully rendered.
		/// </summary>
		static void ShowBody(Fighter f, bool show, bool arms = false)
		{
			if (f == null || f.model == null || f.model.root == null)
			{
				return;
			}
			CharacterModel m = f.model;
			Renderer[] rs = m.root.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < rs.Length; i++)
			{
				Renderer r = rs[i];
				if (r == null)
				{
					continue;
				}
				Transform rt = r.transform;
				bool isArm = arms && ((m.armR != null && rt.IsChildOf(m.armR)) || (m.armL != null && rt.IsChildOf(m.armL)) || (m.weaponSocket != null && rt.IsChildOf(m.weaponSocket)) || (m.weaponSocketL != null && rt.IsChildOf(m.weaponSocketL)));
				r.shadowCastingMode = ((show || isArm) ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly);
			}
		}

		void HideOwn(Fighter f)
		{
			if (f == null)
			{
				return;
			}
			ShowBody(f, false, false);
			Transform body = f.model != null ? f.model.root : null;
			// Renderers on the fighter outside the model root are forced off and recorded. Ones
			// that are already off are skipped, so RestoreExtras does not turn on something hidden
			// elsewhere.
			Renderer[] rs = f.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < rs.Length; i++)
			{
				Renderer r = rs[i];
				if (r == null || r.forceRenderingOff)
				{
					continue;
				}
				bool isBody = body != null && r.transform.IsChildOf(body);
				if (!isBody)
				{
					r.forceRenderingOff = true;
					fpExtraHidden.Add(r);
				}
			}
		}

		void RestoreExtras()
		{
			foreach (Renderer r in fpExtraHidden)
			{
				if (r != null)
				{
					r.forceRenderingOff = false;
				}
			}
			fpExtraHidden.Clear();
		}

		void FirstPersonLook()
		{
			// Mouse look applies only while the cursor is locked.
			if (!lockedCam)
			{
				return;
			}
			Vector2 d = InputUtil.MouseDelta();
			// Yaw uses 0.11 degrees per unit of mouse movement and pitch uses 0.085, with pitch
			// kept within ±85.
			fpYaw += d.x * 0.11f;
			fpPitch = Mathf.Clamp(fpPitch - d.y * 0.085f, -85f, 85f);
		}

		// A mão na frente da câmera é uma segunda câmera (após o mundo): limpa só a profundidade e usa
		// outro layer — assim o braço continua visível ao lado de paredes.
		void EnsureHandCam()
		{
			if (cam == null)
			{
				return;
			}
			if (handCam == null)
			{
				GameObject go = new GameObject("CameraDaMao");
				handCam = go.AddComponent<Camera>();
				handCam.clearFlags = CameraClearFlags.Depth;
				handCam.cullingMask = 1 << HandLayer;
				handCam.nearClipPlane = 0.02f;
				// A far plane of 6 is enough for the hand, which sits within half a unit of the
				// eye.
				handCam.farClipPlane = 6f;
				handCam.allowMSAA = true;
				handCam.useOcclusionCulling = false;
			}
			handCam.allowHDR = cam.allowHDR;
			// One depth step higher draws the hand after the world. The FOV stays at 70, apart
			// from the main camera's 74.
			handCam.depth = cam.depth + 1;
			handCam.fieldOfView = 70f;
			handCam.transform.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);
			if (vmRoot == null)
			{
				vmRoot = new GameObject("MaoPrimeiraPessoa").transform;
				// A new root has no children, so -999 forces BuildViewModel on the next frame.
				vmShown = -999;
			}
		}

		Transform MakeVmArm(string name, CharacterLook look, out Transform socket)
		{
			// The pivot acts as the shoulder, down and to the right. The socket sits 0.22 forward,
			// the same offset PlaceVmArm uses to put the socket on the hand target.
			Transform pv = VoxelFactory.Pivot(vmRoot, new Vector3(0.34f, -0.36f, 0.42f), name);
			VoxelFactory.Cube(pv, new Vector3(0f, 0f, -0.18f), new Vector3(0.17f, 0.17f, 0.36f), look.Outfit, false, false, false, "v");
			VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.06f), new Vector3(0.135f, 0.135f, 0.2f), look.Skin, false, false, false, "v");
			VoxelFactory.Cube(pv, new Vector3(0f, -0.01f, 0.2f), new Vector3(0.15f, 0.15f, 0.12f), look.Skin * 0.95f, false, false, false, "v");
			socket = VoxelFactory.Pivot(pv, new Vector3(0f, 0.02f, 0.22f), "Item");
			return pv;
		}

		/// <summary>
		/// Groups weapon stances into hand-animation kinds. Any stance not listed becomes Generic.
		/// </summary>
		static Vm VmKindOf(int wid)
		{
			switch (Jobs.StanceId(wid))
			{
			case 0:
			case 10:
				return Vm.Blade;
			case 1:
			case 8:
				return Vm.Heavy;
			case 5:
			case 14:
				return Vm.Staff;
			case 12:
			case 13:
				return Vm.Mace;
			case 11:
				return Vm.Dual;
			case 6:
			case 7:
			case 16:
				return Vm.Fist;
			case 4:
			case 9:
				return Vm.Guns;
			case 3:
				return Vm.Bow;
			case 2:
			case 17:
			case 18:
				return Vm.Caster;
			default:
				return Vm.Generic;
			}
		}

		static float VmScale(int wid)
		{
			switch (Jobs.StanceId(wid))
			{
			case 8:
				return 0.36f;
			case 1:
				return 0.44f;
			case 0:
			case 10:
				return 0.5f;
			case 5:
			case 14:
				return 0.42f;
			case 12:
			case 13:
				return 0.6f;
			case 11:
				return 0.85f;
			case 7:
				return 0.72f;
			case 6:
				return 0.8f;
			case 16:
				return 0.6f;
			case 4:
				return 0.75f;
			case 9:
				return 0.6f;
			case 3:
				return 0.42f;
			case 2:
				return 0.55f;
			case 17:
				return 0.6f;
			case 18:
				return 0.5f;
			default:
				return 0.45f;
			}
		}

		// Constrói a mão + o que ela segura. what>=0 item, -1 vazia, -1000-wid arma do jeito da estância.
		void BuildViewModel(int what)
		{
			// Children are detached before Destroy because Destroy waits until the end of the
			// frame. Without this, FindDeep and GetComponentsInChildren below would still find the
			// old model.
			for (int i = vmRoot.childCount - 1; i >= 0; i--)
			{
				Transform c = vmRoot.GetChild(i);
				c.SetParent(null, false);
				Destroy(c.gameObject);
			}
			vmArmL = null;
			vmSocketL = null;
			vmNock = null;
			vmSwinging = false;
			vmAtkT = 0f;
			vmCast = 0f;
			CharacterLook look = LoadLook();
			vmArm = MakeVmArm("Braco", look, out vmSocket);
			if (what >= 0)
			{
				byte b = (byte)what;
				// Tools get a steeper tilt and a smaller scale. Other items, except id 200, also
				// sit higher in the hand.
				vmSocket.localRotation = ArivItems.IsTool(b) ? Quaternion.Euler(-62f, 8f, 0f) : Quaternion.Euler(-20f, 25f, 0f);
				vmSocket.localScale = Vector3.one * (ArivItems.IsTool(b) ? 0.75f : 0.8f);
				if (!ArivItems.IsTool(b) && b != 200)
				{
					vmSocket.localPosition = new Vector3(0f, 0.08f, 0.24f);
				}
				ArivItems.BuildModel(vmSocket, b);
			}
			else if (what <= -1000)
			{
				// LateUpdate encodes a weapon as -1000 - wid, so -1007 gives wid 7, clamped to
				// 0..41.
				int wid = Mathf.Clamp(-1000 - what, 0, 41);
				vmKind = VmKindOf(wid);
				float ws = VmScale(wid);
				// These kinds use both hands, so a left arm with the same weapon scale is added.
				if (vmKind == Vm.Heavy || vmKind == Vm.Mace || vmKind == Vm.Dual || vmKind == Vm.Fist || vmKind == Vm.Guns || vmKind == Vm.Bow)
				{
					vmArmL = MakeVmArm("BracoE", look, out vmSocketL);
					vmSocketL.localScale = Vector3.one * ws;
				}
				vmSocket.localScale = Vector3.one * ws;
				Weapon w = WeaponRegistry.Create(wid);
				try
				{
					// A bow is held in the left hand. Heavy weapons use two arms but have no
					// offhand model.
					if (vmKind == Vm.Bow)
					{
						w.BuildModel(vmSocketL, false);
					}
					else
					{
						w.BuildModel(vmSocket, false);
						if (vmSocketL != null && vmKind != Vm.Heavy)
						{
							w.BuildOffhand(vmSocketL, false);
						}
					}
				}
				catch
				{
				}
				// The part named Nock starts hidden.
				vmNock = FindDeep(vmRoot, "Nock");
				if (vmNock != null)
				{
					vmNock.gameObject.SetActive(false);
				}
			}
			Renderer[] rs = vmRoot.GetComponentsInChildren<Renderer>(true);
			for (int j = 0; j < rs.Length; j++)
			{
				// The hand casts and receives no shadows, moves to the hand layer and loses its
				// colliders, so it takes part only in drawing.
				rs[j].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				rs[j].receiveShadows = false;
			}
			SetLayer(vmRoot, HandLayer);
			Collider[] cols = vmRoot.GetComponentsInChildren<Collider>(true);
			foreach (Collider c2 in cols)
			{
				Destroy(c2);
			}
			CollectVmLit();
		}

		/// <summary>
		/// Depth-first search that returns the first transform with a matching name, starting with
		/// t itself.
		/// </summary>
		static Transform FindDeep(Transform t, string n)
		{
			if (t.name == n)
			{
				return t;
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Transform f = FindDeep(t.GetChild(i), n);
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		void LateUpdate()
		{
			if (!running || player == null || world == null)
			{
				return;
			}
			// First person drives the camera only in Play or Dead; in other states the hand camera
			// is just switched off.
			if (!fpMode || (st != St.Play && st != St.Dead))
			{
				if (handCam != null && handCam.enabled)
				{
					handCam.enabled = false;
				}
				return;
			}
			if (cam == null)
			{
				cam = Camera.main;
			}
			if (cam == null)
			{
				return;
			}
			CameraRig rig = CameraRig.I;
			if (rig != null && rig.enabled)
			{
				rig.enabled = false;
			}
			// FOV and near plane are saved once per entry and restored by ExitFirstPerson.
			if (savedFov < 0f)
			{
				savedFov = cam.fieldOfView;
				savedNear = cam.nearClipPlane;
			}
			// Frame-rate independent easing toward 74 degrees at rate 8, using unscaled time so it
			// keeps going when time is scaled.
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 74f, 1f - Mathf.Exp(-Time.unscaledDeltaTime * 8f));
			cam.nearClipPlane = 0.06f;
			cam.cullingMask = cam.cullingMask & (~(1 << HandLayer));
			// The body is hidden again when the player object or weapon changes, since a new
			// weapon brings new renderers.
			if (fpHiddenOn != player || fpWeaponShown != player.weaponId)
			{
				if (fpHiddenOn != player)
				{
					ShowBody(fpHiddenOn, true, false);
					RestoreExtras();
				}
				HideOwn(player);
				fpHiddenOn = player;
				fpWeaponShown = player.weaponId;
				vmShown = -999;
				fpHideT = 0.4f;
			}
			// Hiding is also repeated every 0.4 seconds to catch renderers added later.
			fpHideT -= Time.unscaledDeltaTime;
			if (fpHideT <= 0f)
			{
				fpHideT = 0.4f;
				HideOwn(player);
			}
			float dt = Time.deltaTime;
			Vector3 rawEye = player.transform.position + Vector3.up * EyeH;
			fpEye.x = rawEye.x;
			fpEye.z = rawEye.z;
			// Height is smoothed to soften steps, but jumps larger than 1.6, such as a teleport,
			// snap at once.
			fpEye.y = ((Mathf.Abs(rawEye.y - fpEye.y) > 1.6f) ? rawEye.y : Mathf.Lerp(fpEye.y, rawEye.y, 1f - Mathf.Exp(-dt * 18f)));
			Quaternion aim = Quaternion.Euler(fpPitch, fpYaw, 0f);
			cam.transform.SetPositionAndRotation(fpEye, aim);
			// When dead, the camera still follows the eye but no hand is drawn.
			if (st == St.Dead)
			{
				if (handCam != null)
				{
					handCam.enabled = false;
				}
				return;
			}
			EnsureHandCam();
			handCam.enabled = true;
			vmRoot.gameObject.SetActive(true);
			// want is -1000 - weaponId when armed, the held item id when the player has some, or
			// -1 for an empty hand.
			int want = (!Armed) ? ((HeldItem != 0 && Count(HeldItem) > 0) ? HeldItem : (-1)) : (-1000 - player.weaponId);
			if (want != vmShown)
			{
				vmShown = want;
				vmSwapT = 0f;
				BuildViewModel(want);
			}
			// A swap plays over 0.2 seconds. At its start, drop is 1, so the arm sits 0.35 lower
			// and tilts 30 degrees.
			vmSwapT = Mathf.Min(1f, vmSwapT + dt * 5f);
			Vector3 hv = Combat.Flat(player.transform.position - vmLastPos);
			vmLastPos = player.transform.position;
			float spd = ((dt > 0f) ? (hv.magnitude / dt) : 0f);
			// Bob strength reaches full at 5 units per second of horizontal speed and falls to 30
			// percent in the air.
			float onden = Mathf.Clamp01(spd / 5f) * ((player.cc != null && player.cc.isGrounded) ? 1f : 0.3f);
			vmBob += dt * (4f + spd * 1.6f);
			Vector3 bob = new Vector3(Mathf.Sin(vmBob) * 0.022f, (0f - Mathf.Abs(Mathf.Cos(vmBob))) * 0.02f, 0f) * onden;
			float drop = 1f - Mathf.SmoothStep(0f, 1f, vmSwapT);
			vmRoot.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);
			if (want <= -1000)
			{
				AnimateWeaponVm(dt, bob, drop);
			}
			else
			{
				float att = 0f;
				if (swingT > 0f)
				{
					float atkT = ((HeldTool != 0) ? 0.3f : 0.36f);
					// The attack makes one sine hump per period: 0.3 seconds with a tool, 0.36
					// otherwise.
					att = Mathf.Sin(Mathf.Repeat(swingT, atkT) / atkT * 3.1415927f);
				}
				// The grab hump peaks halfway through, at grabT 0.16.
				float grab = ((grabT > 0f) ? Mathf.Sin(Mathf.Clamp01(grabT / 0.32f) * 3.1415927f) : 0f);
				vmArm.localPosition = new Vector3(0.34f, -0.36f - drop * 0.35f - grab * 0.08f, 0.42f + att * 0.12f) + bob;
				vmArm.localRotation = Quaternion.Euler((0f - att) * 55f + grab * 25f + drop * 30f, -8f - att * 10f, att * 8f);
			}
			UpdateVmLight(dt);
		}

		// === ANIMAÇÃO DA MÃO NA PRIMEIRA PESSOA ===
		// Cada braço é apontado ao seu alvo de mão (comprimento de antebraço fixo).
		static float Ease(float x)
		{
			x = Mathf.Clamp01(x);
			return x * x * (3f - 2f * x);
		}

		/// <summary>
		/// Points the arm from the shoulder to the hand and sets it back 0.22 along that line, so
		/// the socket lands on the hand. A near-zero offset falls back to forward.
		/// </summary>
		static void PlaceVmArm(Transform arm, Vector3 hand, Vector3 shoulder)
		{
			if (arm == null)
			{
				return;
			}
			Vector3 o = hand - shoulder;
			if (o.sqrMagnitude < 0.0001f)
			{
				o = Vector3.forward;
			}
			o.Normalize();
			arm.localRotation = Quaternion.LookRotation(o, Vector3.up);
			arm.localPosition = hand - o * 0.22f;
		}

		/// <summary>
		/// The result has its up axis opposite dir and its forward axis along world up projected
		/// off dir, then rolled about dir. If dir is vertical, back is used instead.
		/// </summary>
		static Quaternion AimFrame(Vector3 dir, float roll)
		{
			dir = ((dir.sqrMagnitude > 0.000001f) ? dir.normalized : Vector3.forward);
			Vector3 u0 = Vector3.ProjectOnPlane(Vector3.up, dir);
			if (u0.sqrMagnitude < 0.0001f)
			{
				u0 = Vector3.back;
			}
			return Quaternion.AngleAxis(roll, dir) * Quaternion.LookRotation(u0.normalized, -dir);
		}

		// Lâmina voltada pra deslocamentos na ponta (pro reto de estocada/sobe-corta entrar limpo).
		static Quaternion BladeFrame(Vector3 z, Vector3 side)
		{
			return Quaternion.LookRotation(z.normalized, side.normalized);
		}

		/// <summary>
		/// Duration of one hand swing for each kind; Generic and the other unlisted kinds use 0.38.
		/// </summary>
		float VmSwingTime(Vm k)
		{
			switch (k)
			{
			case Vm.Heavy:
				return 0.5f;
			case Vm.Mace:
				return 0.42f;
			case Vm.Blade:
				return 0.34f;
			case Vm.Dual:
			case Vm.Fist:
				return 0.26f;
			case Vm.Guns:
				return 0.24f;
			case Vm.Bow:
				return 0.6f;
			default:
				return 0.38f;
			}
		}
	}
}
