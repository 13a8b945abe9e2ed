using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Um peão voxel da Sala: caminha de casa em casa de um só passo (alto, para cima/
    /// baixo/a frente), gira ao andar, anima as pernas/braços andando e faz as outras poses.
    /// Puro visual.</summary>
    public class PartyPawn
    {
        /// <summary>poses do sorteio: parado, comemorando e triste.</summary>
        public const int Idle = 0, Cheer = 1, Sad = 2;
        public Transform root;
        /// <summary>corpo dentro do peão (gira, pula, achata); o anel fica no root.</summary>
        private Transform holder;
        public CharacterModel model;
        /// <summary>para onde olha (graus no y) — a direção do último passo.</summary>
        public float yaw;
        /// <summary>rapidez do caminhar, 0 a ~6 — controla as pernas/braços.</summary>
        public float moveSpeed;
        public int pose;
        /// <summary>atordoado: girando.</summary>
        public float stunT;
        private readonly Queue<Vector3> hops = new Queue<Vector3>();
        private float hopT = -1f;
        private Vector3 hopFrom, hopTo;
        private float hopDurNow = 0.3f;
        public float hopDur = 0.3f;
        public float hopHeight = 0.85f;
        private float walk, t0, squash, spin, cheerHop;

        /// <summary>há trabalho na fila/passo?</summary>
        public bool Busy => hopT >= 0f || hops.Count > 0;

        /// <summary>false = este peão não existe ou está escondido.</summary>
        public bool Visible => root != null && root.gameObject.activeSelf;

        /// <summary>Onde fica o topo da cabeça.</summary>
        public Vector3 Head => root == null ? Vector3.zero : root.position + Vector3.up * (2.35f + cheerHop);

        public void Build(Transform parent, CharacterLook look, Color ring, string label)
        {
            root = new GameObject("Peao_" + label).transform;
            root.SetParent(parent, false);
            holder = VoxelFactory.Pivot(root, Vector3.zero, "Holder");
            float r = VoxelFactory.RaceScale(look);
            // The body is scaled down by 70% of the race scale, never up. For example r=2 gives
            // 1/1.7 ≈ 0.59, and r≤1 gives 1.
            baseScale = 1f / Mathf.Lerp(1f, Mathf.Max(1f, r), 0.7f);
            holder.localScale = Vector3.one * baseScale;
            model = VoxelFactory.BuildCharacter(holder, look, ring);
            // Anel no chão com a cor do jogador.
            Transform tag = VoxelFactory.Pivot(root, new Vector3(0f, 0.05f, 0f), "Anel");
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                var t = VoxelFactory.Cube(tag, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.55f,
                    new Vector3(0.2f, 0.03f, 0.09f), ring, true, false, false, "v");
                t.transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }
            // A random time offset keeps several pawns from bobbing in sync.
            t0 = Random.value * 10f;
        }

        public void Destroy()
        {
            if (root != null) Object.Destroy(root.gameObject);
            // Fields are cleared after destroying, so Visible and Tick see the pawn as gone.
            root = null; holder = null; model = null;
            hops.Clear();
        }

        public void SetVisible(bool on) { if (root != null && root.gameObject.activeSelf != on) root.gameObject.SetActive(on); }

        /// <summary>Posiciona na hora, sem passo.</summary>
        public void Place(Vector3 p)
        {
            hops.Clear(); hopT = -1f;
            if (root != null) root.position = p;
        }

        /// <summary>Dá um passo (na fila) pro ponto, olhando pra ele.</summary>
        public void HopTo(Vector3 p)
        {
            // With more than 12 steps already queued, the pawn jumps to the point and the queue is
            // cleared, so it never lags far behind the game state.
            if (hops.Count > 12) { Place(p); return; } // atrasado: corta a fila
            hops.Enqueue(p);
        }

        public void FaceTowards(Vector3 dir)
        {
            dir.y = 0f;
            // A horizontal direction shorter than 0.02 keeps the old yaw, so a vertical or zero
            // step does not snap the facing.
            if (dir.sqrMagnitude > 0.0004f) yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        }

        // baseScale: tamanho do corpo (1/escala da raça) — só no holder, o anel fica com 1.
        private float baseScale = 1f;
        /// <summary>O show do peão — corpo e membros suavizados pra nunca engatarem.</summary>
        public void Tick(float dt)
        {
            // Hidden pawns do not animate, so their hop queue stays paused until they are shown
            // again.
            if (root == null || holder == null || !root.gameObject.activeSelf) return;
            float t = Time.time + t0;
            // 1) Próximo passo da fila.
            if (hopT < 0f && hops.Count > 0)
            {
                hopFrom = root.position;
                hopTo = hops.Dequeue();
                hopT = 0f;
                // Fila com mais passos esperando: corre (passos mais curtos).
                hopDurNow = hops.Count > 1 ? hopDur * 0.6f : hopDur;
                FaceTowards(hopTo - hopFrom);
            }
            bool airborne = false;
            if (hopT >= 0f)
            {
                // hopDurNow is floored at 0.05 s, which keeps the division safe when it is zero or
                // very small.
                hopT += dt / Mathf.Max(0.05f, hopDurNow);
                float q = Mathf.Clamp01(hopT);
                float e = q * q * (3f - 2f * q);                       // suavizado
                // A mix of smoothstep and linear so the body doesn't pause in the middle of the
                // jump. At q=0.5 both give 0.5.
                float e2 = e * 0.55f + q * 0.45f;                      // um pouco mais reto no meio
                var pos = Vector3.Lerp(hopFrom, hopTo, e2);
                // Pulinho PROPORCIONAL à distância: perto é um pulinho, morro acima é alto.
                float horiz = new Vector2(hopTo.x - hopFrom.x, hopTo.z - hopFrom.z).magnitude;
                // Height grows with horizontal distance, scaled by a factor of 0.75 to 1.5, plus
                // 0.6 of any climb. With hopHeight 0.85, a distance of 3.4 and 1 unit of climb,
                // the arc is 0.85 + 0.6 = 1.45.
                float arc = hopHeight * Mathf.Clamp(horiz / 3.4f, 0.75f, 1.5f) + Mathf.Max(0f, hopTo.y - hopFrom.y) * 0.6f;
                pos.y = Mathf.Lerp(hopFrom.y, hopTo.y, e2) + Mathf.Sin(q * Mathf.PI) * arc;
                root.position = pos;
                airborne = true;
                if (hopT >= 1f)
                {
                    hopT = -1f;
                    // Snaps to the exact target, since hopT can pass 1 in the last frame.
                    root.position = hopTo;
                    squash = 1f;                                       // amasso ao pousar
                    airborne = false;
                    // no fim da fila, um anelzinho de poeira
                    if (hops.Count == 0)
                        Fx.Ring(hopTo + Vector3.up * 0.05f, 0.35f, new Color(0.92f, 0.9f, 0.84f), 12, 2.5f, 0.05f, 0.14f, 0.35f);
                }
            }
            // While stunned the body spins at 900°/s. When the timer runs out the spin is reset so
            // the body faces yaw again.
            if (stunT > 0f) { stunT -= dt; spin += dt * 900f; if (stunT <= 0f) spin = 0f; }
            squash = Mathf.MoveTowards(squash, 0f, dt * 5f);
            // 2) Corpo: vira pra onde olha, pula e achata — suave.
            Quaternion spinQ = Quaternion.Euler(0f, yaw + spin, 0f);
            // While stunned the rotation is applied directly, because smoothing would never catch
            // up with 900°/s.
            holder.localRotation = stunT > 0f ? spinQ
                : Quaternion.Slerp(holder.localRotation, spinQ, 1f - Mathf.Exp(-dt * 14f));
            cheerHop = pose == Cheer ? Mathf.Abs(Mathf.Sin(t * 6f)) * 0.3f
                : Mathf.MoveTowards(cheerHop, 0f, dt * 3f);
            holder.localPosition = new Vector3(0f, cheerHop, 0f);
            float ss = squash * squash;
            holder.localScale = new Vector3(baseScale * (1f + 0.16f * ss), baseScale * (1f - 0.22f * ss),
                baseScale * (1f + 0.16f * ss));

            // 3) Membros: andam conforme a velocidade; no ar dobram e recuam.
            var m = model;
            if (m == null || m.hips == null) return;
            // Speed is mapped to 0..1 by dividing by 6. Below 0.05 the walk phase stops, freezing
            // the limb swing.
            float speed01 = Mathf.Clamp01(moveSpeed / 6f);
            if (speed01 > 0.05f) walk += dt * (7f + 9f * speed01);
            float swing = Mathf.Sin(walk) * 42f * speed01;
            float bob = Mathf.Sin(t * 2.2f);
            m.hips.localPosition = new Vector3(0f, m.hipsY + bob * 0.015f + Mathf.Abs(Mathf.Sin(walk)) * 0.06f * speed01, 0f);
            Quaternion lk, rk, la, ra, tq, hq;
            if (airborne)
            {
                lk = Quaternion.Euler(-40f, 0f, -4f); rk = Quaternion.Euler(-20f, 0f, 4f);
                la = Quaternion.Euler(-140f, 0f, -25f); ra = Quaternion.Euler(-140f, 0f, 25f);
                tq = Quaternion.Euler(-6f, 0f, 0f); hq = Quaternion.Euler(-8f, 0f, 0f);
            }
            else if (pose == Cheer)
            {
                float wob = Mathf.Sin(t * 11f) * 16f;
                lk = Quaternion.Euler(0f, 0f, -3f); rk = Quaternion.Euler(0f, 0f, 3f);
                la = Quaternion.Euler(-165f + wob, 0f, -14f); ra = Quaternion.Euler(-165f - wob, 0f, 14f);
                tq = Quaternion.Euler(-4f, 0f, 0f); hq = Quaternion.Euler(-10f, Mathf.Sin(t * 3f) * 12f, 0f);
            }
            else if (pose == Sad)
            {
                lk = Quaternion.Euler(0f, 0f, -2f); rk = Quaternion.Euler(0f, 0f, 2f);
                la = Quaternion.Euler(6f, 0f, -3f); ra = Quaternion.Euler(6f, 0f, 3f);
                tq = Quaternion.Euler(12f + bob, 0f, 0f); hq = Quaternion.Euler(26f, 0f, 0f);
            }
            else
            {
                lk = Quaternion.Euler(swing, 0f, -2f); rk = Quaternion.Euler(-swing, 0f, 2f);
                la = Quaternion.Euler(-swing * 0.85f, 0f, -6f); ra = Quaternion.Euler(swing * 0.85f, 0f, 6f);
                tq = Quaternion.Euler(5f * speed01 + bob, 0f, 0f);
                hq = Quaternion.Euler(-3f + Mathf.Sin(t * 0.7f) * 2f, Mathf.Sin(t * 0.5f) * 9f * (1f - speed01), 0f);
            }
            // The same smoothing for the limbs, about 0.23 at 60 fps. The scarf is driven directly
            // and is not smoothed.
            float k = 1f - Mathf.Exp(-dt * 16f);
            if (m.legL != null) m.legL.localRotation = Quaternion.Slerp(m.legL.localRotation, lk, k);
            if (m.legR != null) m.legR.localRotation = Quaternion.Slerp(m.legR.localRotation, rk, k);
            if (m.armL != null) m.armL.localRotation = Quaternion.Slerp(m.armL.localRotation, la, k);
            if (m.armR != null) m.armR.localRotation = Quaternion.Slerp(m.armR.localRotation, ra, k);
            if (m.torso != null) m.torso.localRotation = Quaternion.Slerp(m.torso.localRotation, tq, k);
            if (m.head != null) m.head.localRotation = Quaternion.Slerp(m.head.localRotation, hq, k);
            if (m.scarf != null) m.scarf.localRotation = Quaternion.Euler(-20f + Mathf.Sin(t * 5f) * 10f,
                Mathf.Sin(t * 3f) * 20f, 0f);
        }
    }

    /// <summary>Salas numeradas (slots) achadas por NOME nas Sessões — o slot, a trava, o estado
    /// (jogando/esperando) e os campos livres vão no nome da sala.</summary>
    public static class PartyRoomSlots
    {
        /// <summary>Nº de salas (slots).</summary>
        public const int Count = 30;

        /// <summary>Monta o nome: slot, P/W (jogando/esperando) e os campos livres.</summary>
        public static string Name(string tag, bool locked, int slot, bool playing, params string[] fields)
        {
            var a = new string[2 + (fields != null ? fields.Length : 0)];
            // The slot is clamped to 1..Count so the name always passes Query's range check.
            a[0] = Mathf.Clamp(slot, 1, Count).ToString();
            a[1] = playing ? "P" : "W";
            if (fields != null) for (int i = 0; i < fields.Length; i++) a[2 + i] = fields[i];
            return RoomService.BuildName(tag, locked, a);
        }

        /// <summary>Uma sala lida do nome.</summary>
        public class Slot
        {
            public string id;         // id da sessão
            public int slot;          // 1..Count
            public bool locked, playing;
            public int players, max;
            public long created;      // Created (ticks): desempate do slot dividido
            public string[] fields;   // campos LIVRES do nome: [0]=primeiro campo depois do estado
            /// <summary>Campo LIVRE do nome por índice (fora do slot/trava/estado).</summary>
            public string Field(int i) => fields != null && i >= 0 && i < fields.Length ? fields[i] : "";
        }

        /// <summary>Lê todas as salas com este prefixo de nome — em qualquer ordem; lista VAZIA
        /// (não null) se não houver.</summary>
        public static async System.Threading.Tasks.Task<System.Collections.Generic.List<Slot>> Query(string tag)
        {
            await RoomService.EnsureServices();
            var list = new System.Collections.Generic.List<Slot>();
            var opt = new Unity.Services.Multiplayer.QuerySessionsOptions();
            // Only applied when the property exists and is an int, because TrySet checks the exact
            // type. A sessions page can hold rooms from other games, and the tag filter below
            // removes them.
            TrySet(opt, "Count", 100); // todas do serviço (as desse jogo filtram por nome ali embaixo)
            var res = await Unity.Services.Multiplayer.MultiplayerService.Instance.QuerySessionsAsync(opt);
            if (res == null || res.Sessions == null) return list;
            foreach (var raw in res.Sessions)
            {
                string nm = raw.Name;
                // The trailing "|" keeps a tag that is a prefix of another tag (for example "ab"
                // and "abc") from matching the longer one's rooms.
                if (string.IsNullOrEmpty(nm) || !nm.StartsWith(tag + "|")) continue;
                string[] f = nm.Split('|');
                if (f.Length < 4) continue;
                // Name layout is tag|lock|slot|state|free fields..., so at least four parts are
                // required and free fields start at index 4. A slot outside 1..Count drops the
                // room from the list entirely.
                if (!int.TryParse(f[2], out int s) || s < 1 || s > Count) continue; // fora da regra: não conta
                var extra = new string[f.Length - 4];
                System.Array.Copy(f, 4, extra, 0, extra.Length);
                list.Add(new Slot
                {
                    id = raw.Id, slot = s,
                    locked = f[1] == "1", playing = f[3] == "P", fields = extra,
                    max = raw.MaxPlayers, players = Mathf.Clamp(raw.MaxPlayers - raw.AvailableSlots, 0, raw.MaxPlayers),
                    created = ReadTicks(raw, "Created")
                });
            }
            return list;
        }

        /// <summary>A sala de um slot: a mais antiga (created) se o slot tiver mais de uma.</summary>
        public static Slot At(System.Collections.Generic.List<Slot> list, int slot)
        {
            Slot best = null;
            if (list == null) return null;
            foreach (var s in list)
                if (s.slot == slot && (best == null || Older(s, best))) best = s;
            return best;
        }

        public static int FirstFree(System.Collections.Generic.List<Slot> list, int from, string ignoreId = null, int skip = -1)
        {
            for (int k = 0; k < Count; k++)
            {
                // Walks the slots cyclically starting at from. For example, from=29 with Count=30
                // tries 29, 30, 1, 2, ... and ends at 28. Returns -1 when all 30 slots are taken.
                int s = ((from - 1 + k) % Count) + 1;
                if (s == skip) continue;
                bool taken = false;
                // A room with ignoreId does not count as occupying a slot, so my own room can look
                // its current slot up as free.
                if (list != null) foreach (var x in list) if (x.slot == s && x.id != ignoreId) { taken = true; break; }
                if (!taken) return s;
            }
            return -1;
        }

        /// <summary>a é mais antiga que b? — por created; sem ele ou empatado, pelo id.</summary>
        private static bool Older(Slot a, Slot b)
        {
            // Created is only compared when both rooms have it and the values differ; otherwise
            // the ordinal id order breaks the tie, so the result never depends on list order.
            if (a.created != 0 && b.created != 0 && a.created != b.created) return a.created < b.created;
            return string.CompareOrdinal(a.id ?? "", b.id ?? "") < 0;
        }
        /// <summary>Eu desço? — se outra sala ocupar meu slot E for mais velha que a minha.</summary>
        public static bool ShouldMove(System.Collections.Generic.List<Slot> list, int slot, string myId, string ignoreId = null)
        {
            if (list == null) return false;
            Slot me = null;
            foreach (var x in list) if (x.id == myId) { me = x; break; }
            foreach (var x in list) if (x.slot == slot && x.id != myId && (ignoreId == null || x.id != ignoreId) && (me == null || Older(x, me))) return true;
            return false;
        }

        /// <summary>Troca o NOME da minha sala (só o anfitrião). Tolerante: se o SDK não expuser o
        /// setter, devolve false.</summary>
        public static async System.Threading.Tasks.Task<bool> SetName(Unity.Services.Multiplayer.ISession session, string name)
        {
            var host = session as Unity.Services.Multiplayer.IHostSession;
            if (host == null) return false;
            try
            {
                // The setter is looked up first on the interface and then on the concrete type.
                // Without a writable Name the call gives false and nothing is saved.
                var p = typeof(Unity.Services.Multiplayer.IHostSession).GetProperty("Name");
                if (p == null || !p.CanWrite) p = ((object)host).GetType().GetProperty("Name",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (p == null || !p.CanWrite) return false;
                p.SetValue(host, name);
                var mi = typeof(Unity.Services.Multiplayer.IHostSession).GetMethod("SavePropertiesAsync", System.Type.EmptyTypes)
                        ?? ((object)host).GetType().GetMethod("SavePropertiesAsync", System.Type.EmptyTypes);
                if (mi == null) return false;
                // SavePropertiesAsync is awaited so that true means the new name was saved, not
                // just that it was set locally.
                var r = mi.Invoke(host, null) as System.Threading.Tasks.Task;
                if (r != null) await r;
                return true;
            }
            catch (System.Exception e) { UnityEngine.Debug.LogWarning("[Salas] trocar o nome da sala: " + e.Message); return false; }
        }

        private static void TrySet(object o, string prop, object value)
        {
            try
            {
                var p = o.GetType().GetProperty(prop, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (p != null && p.CanWrite && p.PropertyType == value.GetType()) p.SetValue(o, value);
            }
            catch { }
        }
        /// <summary>Ticks (UTC) de uma propriedade de data do SDK (Created/LastUpdated) — 0 se não houver.</summary>
        private static long ReadTicks(object o, string prop)
        {
            try
            {
                var p = o.GetType().GetProperty(prop, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (p == null) return 0;
                object v = p.GetValue(o);
                if (v is System.DateTime d) return d.Ticks;
                // DateTimeOffset uses UtcTicks, so rooms created in different offsets compare
                // correctly. Any other type or failure gives 0, which Older treats as having no
                // date.
                if (v is System.DateTimeOffset o2) return o2.UtcTicks;
            }
            catch { }
            return 0;
        }
    }
}
