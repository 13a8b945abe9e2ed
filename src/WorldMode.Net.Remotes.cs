using UnityEngine;

namespace SelvaNex
{
    // Avatares dos outros jogadores no mundo online (estado de 0,1 s e aparência), o duelo
    // entre jogadores e a regra do PvP.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- envio do meu estado ----
        byte[] lastApp;
        float netStateTimer, netAppTimer;
        Vector3 netLastPos;
        byte supVisK, supVisP;          // visual da Suprema ativa (tipo e parâmetro)
        float remoteWarpQuiet;          // até aqui, remotos que (re)aparecem não fazem a nuvem
        uint lastShipHitBy;             // quem acertou meu barco por último

        // ---- duelo entre jogadores (convite 1, aceite 2, recusa 3, fim 4; aviso 1 aos próximos) ----
        GameObject duelMark;
        const byte DuelEndKind = 4, DuelFlagKind = 1;

        // Cria o avatar de um jogador remoto (boneco guiado pelo estado da rede).
        Fighter SpawnRemote(WorldNet.Remote rm)
        {
            Vector3 pos = player != null ? player.transform.position : Vector3.zero;
            if (rm.state != null && rm.state.Length >= 14)
                pos = new Vector3(System.BitConverter.ToSingle(rm.state, 2), System.BitConverter.ToSingle(rm.state, 6), System.BitConverter.ToSingle(rm.state, 10));
            GameObject go = new GameObject("Jogador_" + rm.name);
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            f.Init(rm.name, RemoteTeam(gen != null ? gen.realm : 0, rm.faction), RemoteColor(rm.faction),
                   rm.look ?? CharacterLook.Random(), Mathf.Clamp(rm.weapon, 0, 41), null, false, false);
            f.SetupPuppet();
            f.remotePlayer = true;
            f.netId = rm.id;
            f.level = rm.level;
            f.netPos = pos;
            fighters.Add(f);
            return f;
        }

        // Estado de BuildState: reino, área, posição (2), rumo (14), velocidade (18), bandeiras (30),
        // braços e tronco (31), vida (67), altura do assento (71), postura (75), inclinação do voo
        // (76, 80), mergulho (84) e o visual da Suprema (88, 89).
        void ApplyRemoteState(Fighter f, byte[] s)
        {
            if (f == null || s == null || s.Length < 31) return;
            float F4(int at) => System.BitConverter.ToSingle(s, at);
            Vector3 pos = new Vector3(F4(2), F4(6), F4(10));
            float yaw = F4(14);
            Vector3 vel = new Vector3(F4(18), F4(22), F4(26));
            byte fl = s[30];
            bool alive = (fl & 16) == 0;
            Vector3 ra = Vector3.zero, la = Vector3.zero, to = Vector3.zero;
            float hp = f.maxHp > 0f ? f.hp / f.maxHp : 1f;
            if (s.Length >= 71)
            {
                ra = new Vector3(F4(31), F4(35), F4(39));
                la = new Vector3(F4(43), F4(47), F4(51));
                to = new Vector3(F4(55), F4(59), F4(63));
                hp = Mathf.Clamp01(F4(67));
            }
            if (alive && !f.IsAlive) f.PuppetRevive();
            f.sitting = (fl & 4) != 0;
            f.swimming = (fl & 8) != 0;
            if (s.Length >= 75) f.sitHeight = F4(71);
            if (s.Length >= 88)
            {
                byte fl2 = s[75];
                f.diving = (fl2 & 1) != 0;
                f.flying = (fl2 & 2) != 0;
                f.gliding = (fl2 & 8) != 0;
                f.flyTilt = Quaternion.Euler(F4(76), 0f, F4(80));
                f.diveInput = F4(84);
            }
            f.ApplyNet(pos, yaw, new Vector3(vel.x, 0f, vel.z), vel.y, (fl & 1) != 0, (fl & 32) != 0, (fl & 2) != 0,
                       ra, la, to, hp * f.maxHp, f.ult, 0f, 0f, 0f, alive);
            if (s.Length >= 90)
            {
                SupremeLook sl = SupremeLook.For(f);
                if (sl != null) sl.Set(s[88], s[89]);
            }
        }

        // Peças visíveis do remoto: o conjunto de aparência escolhido em cada espaço, senão o
        // equipamento que ele mostra.
        void ApplyRemoteAppear(WorldNet.Remote rm)
        {
            Fighter f = rm.f;
            if (f == null || f.model == null) return;
            Item G(int slot)
            {
                int a = rm.appear != null && slot < rm.appear.Length ? rm.appear[slot] : -1;
                if (a >= 0 && a < StyleSets.All.Length) { Item p = StyleSets.Piece(StyleSets.All[a].id, slot); if (p != null) return p; }
                return rm.gear != null && slot < rm.gear.Length ? rm.gear[slot] : null;
            }
            EquipVisuals.Apply(f.model, G(0), G(1), G(2), G(3), true);
            f.idlePose = rm.idlePose;
        }

        // O remoto reaparece longe (teleporte): some numa nuvem e surge no ponto novo.
        void RemoteWarp(Fighter f, Vector3 to)
        {
            if (f == null) return;
            Color c = new Color(0.55f, 0.85f, 1f);
            using (NetSync.Local())
            {
                if ((f.transform.position - to).sqrMagnitude > 4f) Fx.Warp(f.transform.position, c, false);
                Fx.Warp(to, c, true);
            }
            f.transform.position = to;
            f.netPos = to;
            if (f.model != null)
            {
                var pop = f.model.root.GetComponent<WarpPop>();
                if (pop == null) pop = f.model.root.gameObject.AddComponent<WarpPop>();
                pop.Restart(0.5f);
            }
        }

        // Tira o avatar de um remoto do mundo (saiu, mudou de área ou parou de mandar estado).
        public void RemoveRemote(Fighter f)
        {
            if (f == null) return;
            fighters.Remove(f);
            CameraRig.I?.targets.Remove(f.transform);
            if (duelMark != null && duelMark.transform.IsChildOf(f.transform)) { Destroy(duelMark); duelMark = null; }
            Destroy(f.gameObject);
        }

        // PvP entre dois lutadores: só vale com o jogador local de um lado e outro jogador do
        // outro; na arena contra rivais, no duelo contra o oponente, senão pela regra do PK.
        public bool CanPvp(Fighter a, Fighter b)
        {
            if (a == null || b == null || player == null) return false;
            Fighter other = a == player ? b : (b == player ? a : null);
            if (other == null || !other.remotePlayer) return false;
            if (inArenaPvp) return ArenaTeamFor(other.netId) == 97;
            if (duelWith != 0 && other.netId == duelWith) return true;
            return PkWith(a, b);
        }

        // Desafio (1), aceite (2), recusa (3) e fim (4) vindos do outro jogador.
        void OnDuelRelay(uint from, byte kind)
        {
            string name = RemoteName(from);
            Color dc = new Color(1f, 0.5f, 0.45f);
            if (kind == 1)
            {
                if (duelWith != 0 || showTrade) { WorldNet.I.SendRelay(from, Pack(3)); return; }
                var d = new Dialog { title = "Desafio de duelo", color = dc, text = name + " desafiou você para um duelo. Quem cair primeiro perde." };
                d.Add("Aceitar", () => { dialog = null; WorldNet.I.SendRelay(from, Pack(2)); BeginDuel(from); });
                d.Add("Recusar", () => { dialog = null; WorldNet.I.SendRelay(from, Pack(3)); });
                dialog = d;
                Sfx.Play(Snd.Gong, 0.5f, 1.2f);
            }
            else if (kind == 2 && duelWith == 0 && Time.time < duelInviteUntil) { duelInviteUntil = 0f; BeginDuel(from); }
            else if (kind == 3) { duelInviteUntil = 0f; AddChat("Duelo", name + " recusou o duelo.", dc); }
            else if (kind == DuelEndKind && from == duelWith)
            {
                duelWith = 0;
                Fx.Banner("VITÓRIA NO DUELO", "você venceu " + name, Gui.Accent, 2.6f);
                AddChat("Duelo", "Você venceu o duelo contra " + name + "!", Gui.Accent);
                Sfx.Play(Snd.Victory, 0.6f, 1.1f);
            }
        }

        // O duelo começa: marca o oponente e avisa os próximos (aviso 1 com o centro).
        void BeginDuel(uint foe)
        {
            duelWith = foe;
            Vector3 c = player != null ? player.transform.position : Vector3.zero;
            uint me = WorldNet.I.MyId;
            WorldNet.I.SendBroadcast(Pack(DuelFlagKind, w => { w.Write(me); w.Write(foe); w.Write(c.x); w.Write(c.y); w.Write(c.z); w.Write(true); }));
            Fx.Banner("DUELO!", "contra " + RemoteName(foe) + "  •  quem cair primeiro perde", new Color(1f, 0.5f, 0.45f), 2.4f);
        }

        // Perdi o duelo (caí, saí do mundo ou desisti): aviso o oponente e os próximos.
        void LoseDuel()
        {
            uint foe = duelWith;
            if (foe == 0) return;
            duelWith = 0;
            duelLost = true;
            if (duelMark != null) { Destroy(duelMark); duelMark = null; }
            if (WorldNet.Online && WorldNet.I != null)
            {
                WorldNet.I.SendRelay(foe, Pack(DuelEndKind));
                uint me = WorldNet.I.MyId;
                WorldNet.I.SendBroadcast(Pack(DuelFlagKind, w => { w.Write(me); w.Write(foe); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(false); }));
            }
            Fx.Banner("DERROTA NO DUELO", "você perdeu para " + RemoteName(foe), new Color(1f, 0.5f, 0.4f), 2.6f);
            AddChat("Duelo", "Você perdeu o duelo contra " + RemoteName(foe) + ".", new Color(1f, 0.5f, 0.45f));
        }

        // A cada quadro do duelo: marca o oponente, vê se ele caiu (vitória), saiu ou foi longe.
        void UpdateDuel()
        {
            if (duelWith == 0 || player == null)
            {
                if (duelMark != null) { Destroy(duelMark); duelMark = null; }
                return;
            }
            WorldNet.Remote rm = null;
            if (!WorldNet.Online || WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(duelWith, out rm) || rm == null)
            {
                AddChat("Duelo", "O duelo terminou: o oponente saiu.", new Color(1f, 0.5f, 0.45f));
                duelWith = 0;
                return;
            }
            Fighter f = rm.f;
            if (f == null) return;                                   // fora de vista por um instante
            if (!f.IsAlive)
            {
                duelWith = 0;
                if (duelMark != null) { Destroy(duelMark); duelMark = null; }
                Fx.Banner("VITÓRIA NO DUELO", "você venceu " + rm.name, Gui.Accent, 2.6f);
                AddChat("Duelo", "Você venceu o duelo contra " + rm.name + "!", Gui.Accent);
                Sfx.Play(Snd.Victory, 0.6f, 1.1f);
                return;
            }
            if ((f.transform.position - player.transform.position).sqrMagnitude > 90f * 90f)
            {
                AddChat("Duelo", "O duelo terminou: vocês se afastaram demais.", new Color(1f, 0.5f, 0.45f));
                duelWith = 0;
                return;
            }
            if (duelMark == null || duelMark.transform.parent != f.transform)
            {
                if (duelMark != null) Destroy(duelMark);
                duelMark = VoxelFactory.Cube(f.transform, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f), new Color(1f, 0.35f, 0.3f), true, false, false, "MarcaDoDuelo");
            }
            float t = Time.time;
            duelMark.transform.localPosition = new Vector3(0f, 3.1f + Mathf.Sin(t * 3f) * 0.12f, 0f);
            duelMark.transform.localRotation = Quaternion.Euler(45f, t * 120f, 45f);
        }
    }
}
