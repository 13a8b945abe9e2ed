/*
 * Routes relayed player packets by their first byte: proximity broadcasts go to one table and
 * direct messages to another, and the same number can mean different messages in each. The same
 * file settles instance difficulty within a party. A member asks the leader with sub-type 3, the
 * leader answers with sub-type 2 carrying its stored choice, and the member caches it and resumes
 * its pending prompt. It also applies incoming PvP hits under local limits and rewards
 * server-confirmed kills.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ----------------------------------------------------------------------
        //  Pacotes entre jogadores repassados pelo servidor: o primeiro byte é o
        //  tipo (Pack). near = veio do aviso aos jogadores próximos (op 22/23);
        //  senão é endereçado só a mim (op 20/21). Os dois têm numeração própria.
        // ----------------------------------------------------------------------
        public void OnSocial(uint from, byte[] blob, bool near)
        {
            // An empty packet has no kind byte and is dropped.
            if (blob == null || blob.Length == 0) return;
            byte kind = blob[0];
            using (var r = new BinaryReader(new MemoryStream(blob)))
            {
                // The kind byte is consumed here, so handlers read the payload from byte 1. The
                // direct path also receives the raw blob for handlers that parse it whole.
                r.ReadByte();
                if (near) OnNearSocial(from, kind, r);
                else OnRelaySocial(from, kind, blob, r);
            }
        }

        // avisos aos jogadores por perto
        void OnNearSocial(uint from, byte kind, BinaryReader r)
        {
            // This check runs before the switch, so it wins even if ItemBunting shares a value
            // with a case below.
            if (kind == (byte)ItemBunting) { OnChatStateBroadcast(from, r); return; }
            switch (kind)
            {
                // Any near kind not listed is dropped silently.
                case 2: case 3: OnMobBroadcast(from, kind, r); break;
                case 4: OnVeinMinedByOther(r.ReadInt32()); break;
                case 5: OnTreeChoppedByOther(r); break;
                case 34: case 35: OnTelegraphBroadcast(from, kind, r); break;
                case 36: case 37: OnCrewBroadcast(from, kind, r); break;
                case 38: OnSongBroadcast(from, r); break;
                case 61: OnStatusBroadcast(from, r); break;
                case 62: OnFxBroadcast(from, r); break;
                case 63: OnTombBroadcast(from, r); break;
                case 64: OnLootBroadcast(from, r); break;
                case 66: OnKaraokeBroadcast(from, r); break;
                case 67: OnEmoteBroadcast(from, r); break;
                case 68: OnCartBroadcast(from, r); break;
                case 69: OnTalkBroadcast(from, r); break;
            }
        }

        // mensagens endereçadas a mim
        void OnRelaySocial(uint from, byte kind, byte[] blob, BinaryReader r)
        {
            // Hall invites and PartyDiff are tested before the switch and take precedence over its
            // numbers.
            if (HallInvite.IsHallKind(kind)) { OnHallInviteRelay(from, blob); return; }
            if (kind == (byte)MsgType.PartyDiff) { OnPartyDiff(from, r); return; }
            switch (kind)
            {
                case 1: case 2: case 3: case 4: OnDuelRelay(from, kind); break;
                case 10: case 11: case 12: case 13: case 14: case 15: OnTradeRelay(from, kind, r); break;
                case 30: case 31: case 32: OnMobRelay(from, kind, r); break;
                case 70: case 90: case 91: OnInspectRelay(from, kind, r); break;
                case 72: OnReviveRelay(from); break;
                case 73: OnDungeonCall(from, r); break;
                case 74: case 75: case 76: case 77: OnShopRelay(from, kind, r); break;
                case 78: OnPartyPos(from, r); break;
                case 80: case 81: case 82: case 83: case 84: OnTalkRelay(from, kind, r); break;
                case 86: OnCorruptCall(from, r); break;
                case 92: OnShipHitRelay(from, r); break;
                case 93: OnShipSunkRelay(from, r); break;
                // Any kind not listed falls through to party, friendship and family handling.
                default: OnPartySocial(from, kind, r); break;   // amizade, grupo e família
            }
        }

        // dificuldade da instância combinada no grupo: 2 = escolha anunciada, 3 = pedido ao líder
        void OnPartyDiff(uint from, BinaryReader r)
        {
            // Payload is sub-type byte, int instance key, then difficulty byte.
            byte sub = r.ReadByte();
            int key = r.ReadInt32();
            // Clamped to 0..1, so any byte above 1 counts as heroic.
            int diff = Mathf.Clamp(r.ReadByte(), 0, 1);
            if (sub == 2)
            {
                // The answer is cached per key even when nothing is waiting. A later reply for the
                // same key overwrites it.
                diffFromLeader[key] = new System.Collections.Generic.KeyValuePair<uint, int>(from, diff);
                // The pending callback fires only if it waits for this key and the sender is the
                // current leader.
                if (diffAskKey == key && from == partyLeader && diffAskGo != null)
                {
                    // The pending state is cleared before invoking, so a repeated reply cannot run
                    // the callback twice.
                    var go = diffAskGo;
                    diffAskKey = -1; diffAskGo = null;
                    Fx.Banner(diff == 1 ? "HEROICO" : "NORMAL", "dificuldade escolhida pelo líder do grupo", diff == 1 ? HeroCol : NormCol, 1.8f);
                    go(diff);
                }
            }
            else if (sub == 3)
            {
                // só o líder responde, e só se já escolheu para esta instância
                if (WorldNet.I == null || partyLeader != WorldNet.I.MyId || !diffChosen.TryGetValue(key, out int mine)) return;
                // The reply goes to the asker alone, as sub-type 2 with the leader's stored
                // choice.
                WorldNet.I.SendRelay(from, Pack((byte)MsgType.PartyDiff, w => { w.Write((byte)2); w.Write(key); w.Write((byte)mine); }));
            }
        }

        // golpe PvP de outro jogador (o atacante calculou o dano; aqui vale a regra do PvP)
        public void ReceivePvpHit(Fighter attacker, float dmg, Vector3 kb, float launch, float stun, bool heavy, bool ult, Color c)
        {
            if (player == null || !player.IsAlive || dead || attacker == null) return;
            if (!CanPvp(attacker, player)) return;
            if (PkWith(attacker, player)) pkHurtT = Time.time;   // dano de PK trava o PK por 1 minuto
            // The attacker's damage is clamped to 0..2000 and stun is capped at 2.2 s.
            player.TakeHit(new HitInfo { attacker = attacker, damage = Mathf.Clamp(dmg, 0f, 2000f),
                knockback = kb, launch = launch, stun = Mathf.Min(stun, 2.2f), heavy = heavy, ultimate = ult, fxColor = c });
        }

        // o servidor confirma que derrubei outro jogador
        public void PvpKillCredit(string victim)
        {
            if (player == null || inArenaPvp || duelWith != 0) return;   // arena e duelo contam à parte
            // A missing name falls back to a generic label.
            string who = string.IsNullOrEmpty(victim) ? "um jogador" : victim;
            int honra = 25;
            // Each confirmed kill gives 25 honour, one kill count, 3 war score and 120 XP, then
            // saves.
            Save.honor += honra; Save.pvpKills++;
            AddWarScore(3);
            GainXp(120);
            Color pk = new Color(1f, 0.45f, 0.35f);
            Fx.Banner("ABATE!", "você derrotou " + who + "  •  +" + honra + " honra", pk, 2.4f);
            AddChat("PvP", "Você derrotou " + who + "!", pk);
            Sfx.Play(Snd.Victory, 0.6f, 1.2f);
            WorldSave.Save();
        }
    }
}
