/*
 * Runs two server features: paid checkout for a single "founder" item, and the extended guild
 * system (ranks, permissions, XP, blessings, emblem, banner and join requests). On the payment
 * side, the Pay config is reloaded when its file changes; PayCreate records an order and then
 * defers the provider call (PagBank, Stripe or PayPal) into the job's work delegate; the *Paid
 * helpers later confirm payment by querying the provider again. On the guild side, HandleGuildExt
 * dispatches client sub-messages. XP gains set dirty flags and a progress set, which PollGuildExt
 * turns into broadcasts and throttled saves on its own timers. WriteGuildExt serializes the
 * extended guild state that PushGuild-style updates carry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldServer : MonoBehaviour
    {
        private string PayCfgPath { get { return System.IO.Path.Combine(dataDir, "pagamentos.json"); } }

        /// <summary>
        /// Reads the file at most once every 15 realtime seconds and re-parses only when its
        /// last-write time changes; a null cache always forces a check, even inside the window.
        /// </summary>
        private PayCfg Pay
        {
            get
            {
                if (Time.realtimeSinceStartup < payCfgCheckAt && payCfg != null) return payCfg;
                // The next check time is set before any file access, so a read that throws is also
                // not retried for another 15 seconds.
                payCfgCheckAt = Time.realtimeSinceStartup + 15f;
                try
                {
                    if (!System.IO.File.Exists(PayCfgPath))
                    {
                        // This also replaces a config that was loaded earlier, so deleting the
                        // file switches every provider off within one check window.
                        payCfg = new PayCfg();       // sem arquivo = tudo desligado
                        return payCfg;
                    }
                    System.DateTime t = System.IO.File.GetLastWriteTimeUtc(PayCfgPath);
                    if (payCfg == null || t != payCfgTime)
                    {
                        // FromJson can yield null, for example on empty text; falling back to
                        // defaults keeps the getter from ever returning null.
                        payCfg = JsonUtility.FromJson<PayCfg>(System.IO.File.ReadAllText(PayCfgPath)) ?? new PayCfg();
                        payCfgTime = t;
                        Log("Pagamentos: modo " + payCfg.modo
                            + "  •  PagBank " + (payCfg.PagBank ? "ok" : "-")
                            + "  •  Stripe " + (payCfg.Stripe ? "ok" : "-")
                            + "  •  PayPal " + (payCfg.PayPal ? "ok" : "-"));
                    }
                }
                catch (System.Exception e)
                {
                    Log("pagamentos.json ilegível: " + e.Message);
                    // On a parse or I/O error the last good config stays in force; defaults are
                    // used only if nothing was ever loaded.
                    if (payCfg == null) payCfg = new PayCfg();
                }
                return payCfg;
            }
        }

        // Quem pode abrir a janela do pagamento: Gms sempre testam; a loja real
        // só abre se o servidor liberou e a integração estiver pronta.
        private bool PayAllowed(Acc a)
        {
            // The live shop needs both the Real flag and loja_aberta; a GM passes even in test
            // mode or with the shop closed.
            PayCfg p = Pay;
            return (p.Real && p.loja_aberta) || IsGmUser(a);
        }

        /// <summary>
        /// Returns a JSON fragment with a leading comma, meant to be spliced into a larger object.
        /// Each provider flag is true only when the user may pay and that provider is ready. "test"
        /// reflects !Real whatever the user's access. Prices are stored in cents: preco_brl 1990
        /// becomes "19,90" (the dot is replaced by a comma) and preco_usd 499 becomes "4.99".
        /// Invariant culture keeps the server locale from changing the separator first.
        /// </summary>
        private string PayOptionsJson(Acc a)
        {
            PayCfg p = Pay;
            bool open = PayAllowed(a);
            return ",\"pay\":{\"pagbank\":" + B(open && p.PagBank)
                + ",\"stripe\":" + B(open && p.Stripe)
                + ",\"paypal\":" + B(open && p.PayPal)
                + ",\"test\":" + B(!p.Real)
                + ",\"brl\":\"" + (p.preco_brl / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',') + "\""
                + ",\"usd\":\"" + (p.preco_usd / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "\"}";
        }
        /// <summary>
        /// Emits lowercase JSON literals, unlike bool.ToString, which gives "True"/"False".
        /// </summary>
        private static string B(bool b) { return b ? "true" : "false"; }

        // Cria o pedido na Job e depois chama o banco.
        private void PayCreate(ApiJob job, Acc acc, string method)
        {
            EnsureShop();
            PayCfg p = Pay;
            string item = "founder";
            if (!PayAllowed(acc)) { job.status = 403; job.body = Json(false, "A loja abre em breve."); return; }
            if (OwnedOf(acc.user).Contains(item)) { job.status = 400; job.body = Json(false, "Esta conta já é Fundadora."); return; }
            if (ApiLimited(acc.user, "pay", 6, 600)) { job.status = 429; job.body = Json(false, "Muitas tentativas de pagamento. Espere alguns minutos."); return; }
            bool enabled = method == "pagbank" ? p.PagBank : method == "stripe" ? p.Stripe : method == "paypal" ? p.PayPal : false;
            if (!enabled) { job.status = 400; job.body = Json(false, "Esta forma de pagamento ainda não está disponível."); return; }

            // PagBank charges in BRL; Stripe and PayPal use the USD price.
            string currency = method == "pagbank" ? "BRL" : "USD";
            int cents = currency == "BRL" ? p.preco_brl : p.preco_usd;
            // The id is "DZ" followed by the first 14 hex digits of a GUID in upper case, 16
            // characters in all.
            OrderRec o = new OrderRec
            {
                id = "DZ" + System.Guid.NewGuid().ToString("N").Substring(0, 14).ToUpperInvariant(),
                user = acc.user, item = item, cents = cents, currency = currency,
                created = System.DateTime.UtcNow.Ticks, provider = method,
                mode = p.Real ? "real" : "teste"
            };
            // The order is stored with no status before the provider is contacted, so a failed
            // call still leaves a record that the delegate marks "erro".
            orders.list.Add(o);
            SaveOrders();
            Log("[pagamento] pedido " + o.id + "  " + acc.user + "  " + method + "  "
                + currency + " " + (cents / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                + (p.Real ? "" : "  (TESTE)"));

            // The delegate captures this config object and the id string rather than re-reading
            // Pay or holding the order, so the provider call uses the settings that were current
            // when the order was made.
            PayCfg cfgSnap = p;
            string oid = o.id;
            string desc = "Pacote de Fundador · Draziland";
            job.work = delegate
            {
                string pid, url, err;
                // Only the three enabled methods reach this point, so the final branch is only
                // ever PayPal.
                bool made = method == "pagbank"
                    ? PagBankCreate(cfgSnap, oid, desc, cents, out pid, out url, out err)
                    : method == "stripe"
                        ? StripeCreate(cfgSnap, oid, desc, cents, out pid, out url, out err)
                        : PayPalCreate(cfgSnap, oid, cents, out pid, out url, out err);
                // The order is looked up again by id; if it is no longer in the list, the status
                // update and save are skipped but the client still gets the result.
                OrderRec toSave = orders.list.Find(delegate (OrderRec x) { return x.id == oid; });
                if (!made)
                {
                    if (toSave != null)
                    {
                        toSave.status = "erro";
                        toSave.error = err;
                        SaveOrders();
                    }
                    // The provider error text built by the create helper is appended to the
                    // player-facing message.
                    return Json(false, "Não consegui criar o pagamento agora. Tente de novo em instantes. (" + err + ")");
                }
                if (toSave != null)
                {
                    toSave.status = "criado";
                    toSave.providerId = pid;
                    toSave.checkoutUrl = url;
                    SaveOrders();
                }
                // Only the URL is escaped; method is one of three fixed names and oid holds only
                // letters and hex digits.
                return "{\"ok\":true,\"provider\":\"" + method + "\",\"order\":\"" + oid + "\",\"url\":\"" + Esc(url) + "\"}";
            };
        }

        // ----- PagBank (PagSeguro): API de checkout, que devolve um pedido com pix + cartão + boleto.
        //       A página de pagamento é do banco: nós só mandamos o cliente para lá (aceite é deles via PIX/Pagbank).
        private static string PagBankBase(PayCfg c) { return c.Real ? "https://api.pagseguro.com" : "https://sandbox.api.pagseguro.com"; }

        /// <summary>
        /// Builds the checkout JSON by string concatenation (the description is escaped, the order
        /// id goes in raw) and posts it with the bearer token. Any 2xx status counts as success.
        /// pid takes the checkout "id", and url takes the href of the link whose rel is "PAY"; if
        /// several match, the last one wins. The redirect and notification URLs are built from the
        /// configured site and api bases.
        /// </summary>
        private bool PagBankCreate(PayCfg c, string oid, string desc, int cents, out string pid, out string url, out string err)
        {
            pid = url = err = null;
            string body =
                "{\"reference_id\":\"" + oid + "\"," +
                "\"items\":[{\"reference_id\":\"founder\",\"name\":\"" + Esc(desc) + "\",\"quantity\":1,\"unit_amount\":" + cents + "}]," +
                "\"payment_methods\":[{\"type\":\"PIX\"},{\"type\":\"CREDIT_CARD\"},{\"type\":\"DEBIT_CARD\"}]," +
                "\"redirect_url\":\"" + c.site + "/?pago=ok#perfil\"," +
                "\"notification_urls\":[\"" + c.api + "/pay/hook/pagbank\"]," +
                "\"payment_notification_urls\":[\"" + c.api + "/pay/hook/pagbank\"]}";
            int s;
            string r = HttpJson("POST", PagBankBase(c) + "/checkouts", body, "Bearer " + c.pagbank_token, out s);
            // Short(r) trims the response for the error text; a null body with a 2xx status is
            // still a failure.
            if (s < 200 || s >= 300 || r == null) { err = "PagBank " + s + " " + Short(r); return false; }
            object root = MiniJson.Parse(r);
            pid = MiniJson.Str(root, "id");
            object links = MiniJson.Get(root, "links");
            System.Collections.Generic.List<object> arr = links as System.Collections.Generic.List<object>;
            if (arr != null)
                foreach (object L in arr)
                    if (MiniJson.Str(L, "rel") == "PAY") url = MiniJson.Str(L, "href");
            // A successful HTTP reply without a PAY link is treated as a failed creation, so no
            // order is marked "criado" without a URL.
            if (string.IsNullOrEmpty(url)) { err = "PagBank sem link de pagamento: " + Short(r); return false; }
            return true;
        }

        /// <summary>
        /// Confirms one provider order. It needs exactly status 200 and a reference_id equal to our
        /// order id, so a paid order that belongs to a different reference never counts. Any charge
        /// with status PAID and amount.value at least o.cents is enough: with o.cents 1990, a PAID
        /// charge of 1990 returns true and one of 1500 returns false.
        /// </summary>
        private bool PagBankOrderPaid(PayCfg c, string pagOrderId, OrderRec o)
        {
            int s;
            string r = HttpJson("GET", PagBankBase(c) + "/orders/" + System.Uri.EscapeDataString(pagOrderId), null, "Bearer " + c.pagbank_token, out s);
            if (s != 200 || r == null) return false;
            object root = MiniJson.Parse(r);
            if (MiniJson.Str(root, "reference_id") != o.id) return false;
            System.Collections.Generic.List<object> charges = MiniJson.Get(root, "charges") as System.Collections.Generic.List<object>;
            if (charges != null)
                foreach (object ch in charges)
                    if (MiniJson.Str(ch, "status") == "PAID" && MiniJson.Num(ch, "amount.value") >= o.cents) return true;
            return false;
        }

        // re-consulta pelo ID do checkout
        private bool PagBankCheckoutPaid(PayCfg c, OrderRec o)
        {
            // Orders that never got a checkout id fail here without any network call.
            if (string.IsNullOrEmpty(o.providerId)) return false;
            int s;
            string r = HttpJson("GET", PagBankBase(c) + "/checkouts/" + System.Uri.EscapeDataString(o.providerId), null, "Bearer " + c.pagbank_token, out s);
            if (s != 200 || r == null) return false;
            object root = MiniJson.Parse(r);
            // A checkout can list several provider orders; each one is confirmed through
            // PagBankOrderPaid, and the first paid one ends the search.
            System.Collections.Generic.List<object> orders = MiniJson.Get(root, "orders") as System.Collections.Generic.List<object>;
            if (orders != null)
                foreach (object od in orders)
                {
                    string pid = MiniJson.Str(od, "id");
                    if (!string.IsNullOrEmpty(pid) && PagBankOrderPaid(c, pid, o)) return true;
                }
            return false;
        }

        /// <summary>
        /// Creates a one-item Checkout Session as a form post. The currency is fixed to "usd",
        /// which matches PayCreate passing preco_usd for Stripe. The order id goes into both
        /// client_reference_id and metadata[order]; StripeSessionPaid later checks the first. The
        /// session expires 60 minutes from now, given in Unix seconds. Unlike PagBankCreate, only
        /// status 200 counts as success.
        /// </summary>
        private bool StripeCreate(PayCfg c, string oid, string desc, int cents, out string pid, out string url, out string err)
        {
            pid = url = err = null;
            var form = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("mode", "payment"),
                new System.Collections.Generic.KeyValuePair<string, string>("line_items[0][quantity]", "1"),
                new System.Collections.Generic.KeyValuePair<string, string>("line_items[0][price_data][currency]", "usd"),
                new System.Collections.Generic.KeyValuePair<string, string>("line_items[0][price_data][unit_amount]", cents.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new System.Collections.Generic.KeyValuePair<string, string>("line_items[0][price_data][product_data][name]", desc),
                new System.Collections.Generic.KeyValuePair<string, string>("client_reference_id", oid),
                new System.Collections.Generic.KeyValuePair<string, string>("metadata[order]", oid),
                new System.Collections.Generic.KeyValuePair<string, string>("integration_identifier", StripeIntegrationId),
                new System.Collections.Generic.KeyValuePair<string, string>("expires_at", System.DateTimeOffset.UtcNow.AddMinutes(60).ToUnixTimeSeconds().ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new System.Collections.Generic.KeyValuePair<string, string>("success_url", c.site + "/?pago=ok#perfil"),
                new System.Collections.Generic.KeyValuePair<string, string>("cancel_url", c.site + "/?pago=cancelado#perfil")
            };
            int s;
            string r = HttpForm("POST", "https://api.stripe.com/v1/checkout/sessions", form, "Bearer " + c.stripe_secret, out s);
            if (s != 200 || r == null) { err = "Stripe " + s + " " + Short(r); return false; }
            object root = MiniJson.Parse(r);
            pid = MiniJson.Str(root, "id");
            url = MiniJson.Str(root, "url");
            if (string.IsNullOrEmpty(url)) { err = "Stripe sem url: " + Short(r); return false; }
            return true;
        }

        /// <summary>
        /// All four conditions must hold: payment_status "paid", the same order id, matching
        /// currency and amount_total at least o.cents. A missing currency becomes "" and fails, and
        /// the comparison upper-cases Stripe's value to match "USD" in the order.
        /// </summary>
        private bool StripeSessionPaid(PayCfg c, string sessionId, OrderRec o)
        {
            int s;
            string r = HttpJson("GET", "https://api.stripe.com/v1/checkout/sessions/" + System.Uri.EscapeDataString(sessionId), null, "Bearer " + c.stripe_secret, out s);
            if (s != 200 || r == null) return false;
            object root = MiniJson.Parse(r);
            return MiniJson.Str(root, "payment_status") == "paid"
                && MiniJson.Str(root, "client_reference_id") == o.id
                && (MiniJson.Str(root, "currency") ?? "").ToUpperInvariant() == o.currency
                && MiniJson.Num(root, "amount_total") >= o.cents;
        }

        // ------------------------------------------------------------------ hexa guilda

        // pedidos antigos saem sozinhos, pra não encher o saco da guilda
        private static void PruneRequests(GuildRec g, long now)
        {
            // Seven days in ticks; requests older than that are dropped, as are null entries and
            // entries without a key.
            long limit = now - 7L * System.TimeSpan.TicksPerDay;
            g.requests.RemoveAll(delegate(GuildReqRec q) { return q == null || q.at < limit || string.IsNullOrEmpty(q.key); });
        }
        /// <summary>
        /// The leader check comes first, so a leader who also appears in commanders or vices still
        /// ranks 3. Membership is not checked here; Can adds that.
        /// </summary>
        private static int RankOf(GuildRec g, string key)
        {
            if (key == g.leader) return 3;
            if (g.commanders != null && g.commanders.Contains(key)) return 2;
            if (g.vices != null && g.vices.Contains(key)) return 1;
            return 0;
        }
        private static bool Can(GuildRec g, string key, int perm)
        {
            // Non-members are always refused; for members, GuildProgress.Has decides from the
            // perms table, the rank and the permission bit.
            return g.members.Contains(key) && GuildProgress.Has(g.perms, RankOf(g, key), perm);
        }
        private static void SetRank(GuildRec g, string key, int rank)
        {
            // Clearing both lists first keeps a key from ever being in two rank lists; rank 0
            // simply leaves the key in neither. The officers list is not touched.
            g.commanders.Remove(key);
            g.vices.Remove(key);
            if (rank == 2) g.commanders.Add(key);
            else if (rank == 1) g.vices.Add(key);
        }
        private static void RemoveFromRanks(GuildRec g, string key)
        {
            // Unlike SetRank, this also clears the officers list.
            g.commanders.Remove(key);
            g.vices.Remove(key);
            g.officers.Remove(key);
        }
        private static string Successor(GuildRec g)
        {
            // Candidates are taken in list order: the first commander, then the first vice, then
            // the first member. An empty guild gives null.
            if (g.commanders.Count > 0) return g.commanders[0];
            if (g.vices.Count > 0) return g.vices[0];
            if (g.members.Count > 0) return g.members[0];
            return null;
        }
        private static bool GuildFull(GuildRec g) { return g.members.Count >= GuildProgress.Capacity(g.ext.level); }

        /// <summary>
        /// Layout: version byte 2, the ext block, the emblem string and version, one rank byte per
        /// member in member-list order, three permission values, then a short count of requests
        /// with name, message and seconds left for each. Requests are written only for a viewer
        /// holding permission bit 2, and at most CRankMaxTier of them; everyone else gets a count
        /// of 0. A guild without ext gets a fresh one as a side effect.
        /// </summary>
        private void WriteGuildExt(System.IO.BinaryWriter w, GuildRec g, string viewer)
        {
            long now = System.DateTime.UtcNow.Ticks;
            w.Write((byte)2); // versão
            if (g.ext == null) g.ext = new GuildExtState();
            g.ext.WriteWire(w, now);
            w.Write(g.emblemData ?? "");
            w.Write(g.emblemVer);
            foreach (string m in g.members) w.Write((byte)RankOf(g, m));
            // Permission indexes missing from perms are written as 0, so the reader always finds
            // three values.
            for (int i = 0; i < 3; i++) w.Write(g.perms != null && i < g.perms.Length ? g.perms[i] : 0); // permissões
            int nreq = viewer != null && Can(g, viewer, 2) ? System.Math.Min(g.requests.Count, CRankMaxTier) : 0;
            w.Write((short)nreq);
            for (int i = 0; i < nreq; i++)
            {
                GuildReqRec q = g.requests[i];
                w.Write(q.name ?? "");
                w.Write(q.msg ?? "");
                w.Write(GuildExtState.SecsLeft(now, q.at));
            }
        }

        /// <summary>
        /// Creates the limiter for a key on first use. PollGuildExt clears the whole map once it
        /// holds more than 5000 entries, which resets every bucket and cooldown.
        /// </summary>
        private GuildXpLimit XpLim(string key)
        {
            GuildXpLimit l;
            if (!guildXpLim.TryGetValue(key, out l)) { l = new GuildXpLimit(); guildXpLim[key] = l; }
            return l;
        }

        /// <summary>
        /// AddXp's result above zero means the guild levelled up. Ordinary gains only mark the
        /// guild for the next batched save and progress broadcast. On a level-up the guild is saved
        /// and pushed at once, so the dirty flag and its progress entry are cleared to avoid
        /// sending the same values again.
        /// </summary>
        private void GuildGainXp(GuildRec g, int amount)
        {
            if (amount <= 0) return;
            int lvl = g.ext.AddXp(amount);
            guildExtDirty = true;
            guildProgDirty.Add(g);
            if (lvl > 0)
            {
                Log("Guilda [" + g.tag + "] " + g.name + " subiu para o nível " + g.ext.level);
                SaveGuilds();
                guildExtDirty = false;
                PushGuild(g);    // já vai no pacote do grant — não dispara outro agendado
                guildProgDirty.Remove(g);
            }
        }

        private bool GuildmateNear(GuildRec g, Client c)
        {
            // Both players need at least 14 state bytes before StatePos is used; a caller without
            // them never counts as near anyone.
            if (c.state == null || c.state.Length < 14) return false;
            string me = Key(c);
            Vector3 p = StatePos(c.state);
            foreach (string m in g.members)
            {
                if (m == me) continue;
                Client o = OnlineByKey(m);
                // A guildmate counts only if online and with the same first two state bytes as the
                // caller.
                if (o == null || o.state == null || o.state.Length < 14 || o.state[0] != c.state[0] || o.state[1] != c.state[1]) continue;
                // A squared distance below 22500 means the two are less than 150 units apart.
                if ((StatePos(o.state) - p).sqrMagnitude < 22500f) return true;
            }
            return false;
        }

        // persiste o que não é hora-real (escrita da roda, expirado) e faxina pedidos
        private void PollGuildExt()
        {
            if (guilds == null) return;
            double now = SecNow;
            if (now >= guildProgAt)
            {
                guildProgAt = now + CRankGap;
                if (guildProgDirty.Count > 0)
                {
                    foreach (GuildRec g in guildProgDirty)
                    {
                        // Guilds queued for progress but since removed from the list get no
                        // broadcast.
                        if (!guilds.list.Contains(g)) continue; // dissolvida no meio do caminho
                        // Level and XP are copied into locals so each member's delegate writes the
                        // values read in this pass.
                        int lvl = g.ext.level, xp = g.ext.xp;
                        foreach (string m in g.members)
                        {
                            Client o = OnlineByKey(m);
                            if (o != null)
                                SendSocial(o, 53, delegate(System.IO.BinaryWriter wx) { wx.Write((short)lvl); wx.Write(xp); });
                        }
                    }
                    guildProgDirty.Clear();
                }
            }
            if (now >= guildPruneAt)
            {
                guildPruneAt = now + 600; // 10 min
                long tk = System.DateTime.UtcNow.Ticks;
                foreach (GuildRec g in guilds.list)
                {
                    int n = g.requests.Count;
                    PruneRequests(g, tk);
                    // Only a prune that actually removed requests schedules a save.
                    if (g.requests.Count != n) guildExtDirty = true;
                }
            }
            if (guildExtDirty && now >= guildSaveAt)
            {
                // After a quiet spell the first dirty flag saves at once, because guildSaveAt has
                // already passed; later flags within 60 seconds wait for the next slot.
                guildSaveAt = now + 60; // grants de aporte podem ser em rajada (mobs na entrada)
                guildExtDirty = false;
                SaveGuilds();           // escrita da roda / expiração de pedido
            }
            if (guildXpLim.Count > 5000) guildXpLim.Clear();
        }
        /// <summary>
        /// Saves pending changes immediately, without the 60-second throttle used by PollGuildExt.
        /// </summary>
        private void FlushGuildExt() { if (guilds != null && guildExtDirty) { guildExtDirty = false; SaveGuilds(); } }

        // avisa só quem está online
        private void GuildTell(GuildRec g, string who, string text)
        {
            // Offline members are skipped; nothing is stored for them to read later.
            foreach (string m in g.members)
            {
                Client o = OnlineByKey(m);
                if (o != null) SendSocial(o, 18, delegate(System.IO.BinaryWriter wx) { wx.Write(who); wx.Write(text); });
            }
        }
        private void GuildNotice(Client c, string title, string text)
        {
            // Null-safe, so callers may pass an OnlineByKey result for a player who is offline.
            if (c == null) return;
            SendSocial(c, 60, delegate(System.IO.BinaryWriter wx) { wx.Write(title ?? ""); wx.Write(text ?? ""); });
        }
        /// <summary>
        /// Counts one key's requests across every guild; case 58 uses it to cap a player at 3
        /// pending requests.
        /// </summary>
        private int PendingRequestsOf(string key)
        {
            int n = 0;
            foreach (GuildRec g in guilds.list)
                foreach (GuildReqRec q in g.requests)
                    if (q.key == key) n++;
            return n;
        }
        // o pedido pode morrer de dois lados: quem aceita, ou o próprio, que entra ou é aceito em outra guilda
        private void DropRequestsOf(string key)
        {
            // Removes the key's requests from every guild without saving; the caller saves
            // afterwards.
            foreach (GuildRec g in guilds.list) g.requests.RemoveAll(delegate(GuildReqRec q) { return q.key == key; });
        }

        /// <summary>
        /// Dispatches one guild sub-message from the client. Unknown sub codes are ignored. Most
        /// cases read their whole payload before validating, and failures either return silently or
        /// report through GuildError.
        /// </summary>
        private void HandleGuildExt(Client c, byte sub, System.IO.BinaryReader r)
        {
            string key = Key(c);
            long now = System.DateTime.UtcNow.Ticks;
            switch (sub)
            {
                case 46: // aporte de XP manual
                {
                    int n = r.ReadInt32();
                    GuildRec g = GuildOf(key);
                    if (g == null || n <= 0) return;
                    // After the 200000 cap per message, the token bucket decides how much is
                    // actually granted.
                    n = System.Math.Min(n, 200000); // teto de um pacote só
                    GuildXpLimit lim = XpLim(key);
                    double tn = SecNow;
                    // On first use the clock starts now, so the first refill adds nothing.
                    if (lim.last < 0) lim.last = tn;
                    // The bucket refills at 15 per second up to 20000. Example: 100 tokens and 4
                    // seconds elapsed give 160.
                    lim.tokens = System.Math.Min(20000, lim.tokens + (tn - lim.last) * 15.0); // ~15 uso/seg de bucket
                    lim.last = tn;
                    // Partial grants are allowed: in that example a request for 500 grants 160 and
                    // leaves 0 tokens.
                    int slots = (int)System.Math.Min((double)n, System.Math.Floor(lim.tokens));
                    if (slots <= 0) return; // balde vazio: recusa sem narrar nada
                    lim.tokens -= slots;
                    GuildGainXp(g, slots);
                    return;
                }
                case 47: // aporte em AÇÃO — só vale com aliado da mesma guilda por perto
                {
                    int kind = r.ReadByte();
                    // kind indexes the three-entry ActCooldown and ActXp tables, so only 0 to 2
                    // are accepted.
                    if (kind < 0 || kind > 2) return;
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    GuildXpLimit lim = XpLim(key);
                    double tn = SecNow;
                    if (tn < lim.actNext[kind]) return; // corta o spam antes de procurar aliado
                    // The cooldown starts only after a nearby guildmate is found, so a failed
                    // attempt does not use it up.
                    if (!GuildmateNear(g, c)) return;
                    lim.actNext[kind] = tn + GuildProgress.ActCooldown[kind];
                    GuildGainXp(g, GuildProgress.ActXp[kind]);
                    return;
                }
                case 48: // ativa bênção — gastando o aporte acumulado da roda
                {
                    int sk = r.ReadByte();
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    // CanBuff gets whether the player holds permission bit 8 and returns null when
                    // the blessing may start, otherwise the error text to show.
                    string why = g.ext.CanBuff(sk, Can(g, key, 8), now);
                    if (why != null) { GuildError(c, why); return; }
                    g.ext.ApplyBuff(sk, now);
                    SaveGuilds();
                    Log("[guilda] " + c.name + " ativou a bênção " + sk + " em " + g.name);
                    GuildTell(g, c.name, "ativou " + GuildProgress.SkillNames[GuildProgress.BuffSkill(sk)] + " (24 h)!");
                    PushGuild(g);
                    return;
                }
                case 49: // desenho do brasão (só quem consegue mexer na guilda)
                {
                    int em = r.ReadByte();
                    // Colors are masked to 24 bits, discarding any high byte the client sent.
                    int colA = r.ReadInt32() & 0xFFFFFF;
                    int colB = r.ReadInt32() & 0xFFFFFF;
                    string data = r.ReadString() ?? "";
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    if (!Can(g, key, 16)) { GuildError(c, "Seu cargo não pode mudar o brasão."); return; }
                    // Empty data skips validation and is stored as is; emblemVer is then
                    // recomputed from the stored data.
                    if (data.Length > 0 && !GuildEmblem.Valid(data)) { GuildError(c, "Brasão inválido."); return; }
                    g.emblem = em; g.colA = colA; g.colB = colB; g.emblemData = data;
                    g.emblemVer = GuildProgress.Hash(data);
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }
                case 50: // busca de guildas por nome/tag (ninguém entra sem pedir)
                {
                    string q = Clean(r.ReadString(), 20);
                    // Only an exact GuildNamed match gets a reply; a miss sends nothing back.
                    GuildRec g = GuildNamed(q);
                    if (g == null) return;
                    SendSocial(c, 51, delegate(System.IO.BinaryWriter wx) { GuildSummaryTo(wx, g, key); });
                    return;
                }
                case 52: // estandarte no mundo (quem tem o cargo; a guilda precisa do nível)
                {
                    int op = r.ReadByte(); // 0 pega, 1 finca
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    if (!Can(g, key, 32)) { GuildError(c, "Seu cargo não pode fincar nem pegar o estandarte."); return; }
                    // The required guild level comes from GuildProgress.SkillLevel[0].
                    int minLvl = GuildProgress.SkillLevel[0];
                    if (g.ext.level < minLvl) { GuildError(c, "A guilda precisa do nível " + minLvl + "."); return; }
                    bool atPlace = c.state != null && c.state.Length >= 14; // seguro: onde o player está DE VERDADE
                    if (op == 1)
                    {
                        byte rl = r.ReadByte(); float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle();
                        // Non-finite coordinates are rejected silently before anything is stored.
                        if (float.IsNaN(x) || float.IsNaN(y) || float.IsNaN(z) || float.IsInfinity(x) || float.IsInfinity(y) || float.IsInfinity(z)) return;
                        Vector3 at = new Vector3(x, y, z);
                        // With position state available, the claimed spot must be in the player's
                        // current realm byte and within 25 units (squared 625).
                        if (atPlace) { if (c.state[0] != rl || (StatePos(c.state) - at).sqrMagnitude > 625f) { GuildError(c, "Posição inválida para o estandarte."); return; } }
                        // Planting is refused when the second state byte is 2 or higher.
                        if (atPlace && c.state[1] >= 2) { GuildError(c, "Não dá para fincar o estandarte aqui."); return; }
                        g.ext.bannerUp = true; g.ext.bannerRealm = rl; g.ext.bx = x; g.ext.by = y; g.ext.bz = z;
                        g.ext.bannerBy = c.name ?? "";
                        GuildTell(g, c.name, "fincou o estandarte da guilda.");
                    }
                    else
                    {
                        // Taking a banner that is not planted is a silent no-op.
                        if (!g.ext.bannerUp) return;
                        Vector3 at = new Vector3(g.ext.bx, g.ext.by, g.ext.bz);
                        if (atPlace) { if (c.state[0] != g.ext.bannerRealm || (StatePos(c.state) - at).sqrMagnitude > 625f) { GuildError(c, "Chegue perto do estandarte para pegá-lo."); return; } }
                        g.ext.bannerUp = false;
                        GuildTell(g, c.name, "pegou o estandarte da guilda.");
                    }
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }
                case 54: // mudar cargo (só o mestre)
                {
                    string nick = Clean(r.ReadString(), 20);
                    int newRank = r.ReadByte();
                    GuildRec g = GuildOf(key);
                    // Only the leader passes; ranks 0 to 2 are accepted, so leadership itself
                    // cannot be handed over here.
                    if (g == null || g.leader != key) { GuildError(c, "Só o Mestre da Guilda pode mudar cargos."); return; }
                    if (newRank < 0 || newRank > 2) return; // 0 Membro 1 Vice 2 Comandante 3 Mestre
                    string target = null;
                    // The nickname is matched case-insensitively against each member's name; if
                    // several match, the last one wins.
                    foreach (string m in g.members) if (string.Equals(NameOfKey(m), nick, System.StringComparison.OrdinalIgnoreCase)) target = m;
                    if (target == null || target == key) return; // mestre não muda o próprio cargo
                    SetRank(g, target, newRank);
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }
                case 55: // permissões dos cargos abaixo do mestre (só o mestre manda em casa)
                {
                    int rk = r.ReadByte();
                    // Only six permission bits are kept; the bits checked in this file (2, 8, 16,
                    // 32) all fall inside them.
                    int bits = r.ReadInt32() & 63;
                    GuildRec g = GuildOf(key);
                    if (g == null || g.leader != key) { GuildError(c, "Só o Mestre da Guilda pode mudar as permissões."); return; }
                    // rk selects the permissions of one of the three ranks below the leader;
                    // permsInit marks the table as set by the leader.
                    if (rk < 0 || rk > 2) return;
                    g.perms[rk] = bits;
                    g.permsInit = true;
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }
                case 56: // lista de guildas com brasão
                {
                    // An empty query lists every guild; otherwise a case-insensitive substring of
                    // the name or tag must match.
                    string q = Clean(r.ReadString(), 20).ToLowerInvariant();
                    List<GuildRec> list = new List<GuildRec>();
                    foreach (GuildRec g in guilds.list)
                    {
                        if (q.Length > 0 && !(g.name ?? "").ToLowerInvariant().Contains(q) && !(g.tag ?? "").ToLowerInvariant().Contains(q)) continue;
                        list.Add(g);
                    }
                    // Sorted by level, highest first, then by member count; at most 60 summaries
                    // are sent.
                    list.Sort(delegate(GuildRec a, GuildRec b) { return a.ext.level == b.ext.level ? b.members.Count.CompareTo(a.members.Count) : b.ext.level.CompareTo(a.ext.level); });
                    int gn = System.Math.Min(60, list.Count);
                    SendSocial(c, 57, delegate(System.IO.BinaryWriter w)
                    {
                        w.Write((short)gn);
                        for (int gi = 0; gi < gn; gi++) GuildSummaryTo(w, list[gi], key);
                    });
                    return;
                }
                case 58: // entrar numa guilda (pedido, não invite)
                {
                    string gName = Clean(r.ReadString(), 20);
                    string msg = Clean(r.ReadString(), CommTitleMax);
                    if (string.IsNullOrEmpty(c.name)) return;
                    if (GuildOf(key) != null) { GuildError(c, "Você já está numa guilda."); return; }
                    GuildRec g = GuildNamed(gName);
                    if (g == null) { GuildError(c, "Guilda não encontrada."); return; }
                    // Pruning first lets expired requests stop counting toward the duplicate check
                    // and both caps.
                    PruneRequests(g, now);
                    foreach (GuildReqRec q in g.requests) if (q.key == key) { GuildError(c, "Você já pediu para entrar nesta guilda."); return; }
                    if (PendingRequestsOf(key) >= 3) { GuildError(c, "Você já tem " + 3 + " pedidos pendentes."); return; }
                    if (GuildFull(g)) { GuildError(c, "A guilda está lotada."); return; }
                    // This per-guild cap equals the most requests WriteGuildExt sends, so every
                    // stored request reaches recruiters.
                    if (g.requests.Count >= CRankMaxTier) { GuildError(c, "Essa guilda tem pedidos demais agora."); return; }
                    g.requests.Add(new GuildReqRec { key = key, name = c.name, msg = msg, at = now });
                    SaveGuilds();
                    GuildNotice(c, "Pedido enviado", "[" + g.tag + "] " + g.name);
                    foreach (string m in g.members)
                    {
                        Client o = OnlineByKey(m);
                        // Only online members with permission bit 2, the same bit that lets them
                        // answer requests, are alerted.
                        if (o != null && Can(g, m, 2)) { GuildNotice(o, "Novo pedido de entrada", c.name); Conv(o); }
                    }
                    return;
                }
                case 59: // resposta ao pedido (quem recruta)
                {
                    string nick = Clean(r.ReadString(), 20);
                    bool accept = r.ReadBoolean();
                    GuildRec g = GuildOf(key);
                    if (g == null) return;
                    if (!Can(g, key, 2))
                    {
                        GuildError(c, "Seu cargo não pode responder pedidos de entrada.");
                        return;
                    }
                    // The request is found by applicant name, case-insensitively, and removed
                    // before the outcome is decided.
                    GuildReqRec q = g.requests.Find(delegate(GuildReqRec x) { return string.Equals(x.name, nick, System.StringComparison.OrdinalIgnoreCase); });
                    if (q == null) return;
                    g.requests.Remove(q);
                    Client o = OnlineByKey(q.key);
                    if (accept)
                    {
                        // An applicant who joined elsewhere loses this request; the removal is
                        // saved and pushed.
                        if (GuildOf(q.key) != null) { GuildError(c, q.name + " já entrou em outra guilda."); SaveGuilds(); PushGuild(g); return; }
                        // When full, the request goes back to the end of the list and nothing is
                        // saved, so the stored state is unchanged.
                        if (GuildFull(g)) { g.requests.Add(q); GuildError(c, "A guilda está lotada."); return; }
                        // The new member gets no rank entry, which RankOf reads as rank 0.
                        g.members.Add(q.key);
                        // Joining also clears this applicant's requests in every other guild,
                        // freeing their pending slots.
                        DropRequestsOf(q.key); // entrou: os outros pedidos somem
                        Log("[guilda] " + c.name + " aceitou " + q.name + " em " + g.name);
                        GuildTell(g, c.name, "aceitou " + q.name + " na guilda.");
                    }
                    else GuildNotice(o, "Pedido recusado", "[" + g.tag + "] " + g.name);
                    SaveGuilds();
                    PushGuild(g);
                    return;
                }
            }
        }
    }
}
