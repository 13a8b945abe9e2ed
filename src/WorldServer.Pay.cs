/*
 * Handles the site's payment requests and confirms open orders with the payment providers.
 * PayRoute answers the API paths; for an order that is still open it sets a job.work delegate that
 * asks the bank. PollPay runs on the main thread: it drains the payMain queue, where every
 * confirmed payment becomes a MarkPaid call, and at most once a minute it cancels stale orders and
 * starts a background thread that checks the rest. PayOrderPaid picks the provider. The HTTP
 * helpers block for up to 20 seconds per call, so they are only called from that delegate or that
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;

namespace SelvaNex
{
    // =====================================================================
    //  Pagamentos do site: rotas da API, conferência dos pedidos abertos e
    //  as chamadas HTTP aos bancos (PagBank, Stripe, PayPal).
    // =====================================================================
    public partial class WorldServer
    {
        /// <summary>
        /// Set by the main thread before the checker thread starts and cleared by that thread when
        /// it finishes, so two sweeps never overlap; volatile lets the main thread see the clear.
        /// </summary>
        volatile bool payChecking;

        /// <summary>Rotas de pagamento da API do site; false se o caminho não é delas.</summary>
        bool PayRoute(ApiJob job, Func<string, string> Field)
        {
            // Every matched path returns true, even when it answers with an error, so the caller
            // stops looking for another route; only unknown paths fall through to false.
            switch (job.path)
            {
                case "/api/pay":
                    {
                        var a = SessionAcc(Field("token"));
                        if (a == null) { job.status = 401; job.body = Json(false, "Sua sessão expirou. Entre de novo."); return true; }
                        if (a.banned) { job.status = 403; job.body = Json(false, "Esta conta está bloqueada."); return true; }
                        // The method is normalised before PayCreate sees it, so " PayPal " arrives
                        // as "paypal".
                        PayCreate(job, a, Field("method").Trim().ToLowerInvariant());
                        return true;
                    }
                case "/api/pay/status":
                    {
                        var a = SessionAcc(Field("token"));
                        if (a == null) { job.status = 401; job.body = Json(false, "Sua sessão expirou. Entre de novo."); return true; }
                        EnsureShop();
                        string oid = Field("order").Trim();
                        // Both the id and the owner must match, with the user compared
                        // case-insensitively, so an order that belongs to another account gets the
                        // same 404 as a missing one.
                        OrderRec o = orders.list.Find(x => x.id == oid && string.Equals(x.user, a.user, StringComparison.OrdinalIgnoreCase));
                        if (o == null) { job.status = 404; job.body = Json(false, "Pedido não encontrado."); return true; }
                        // Any status other than "criado" is final ("pago", "cancelado") and is
                        // returned without asking the bank.
                        if (o.status != "criado") { job.body = Json(true, "", ",\"status\":\"" + Esc(o.status) + "\""); return true; }
                        // Ainda aberto: pergunta ao banco fora da thread principal.
                        PayCfg cfg = Pay;
                        job.work = delegate
                        {
                            bool paid = PayOrderPaid(cfg, o);
                            // The status is checked again on the main thread because the poll
                            // thread or the webhook may have queued the same order; the second
                            // action sees "pago" and does nothing.
                            if (paid) payMain.Enqueue(() => { if (o.status != "pago") MarkPaid(o); });
                            // The reply already says "pago" once the bank confirms, before the
                            // queued MarkPaid has run.
                            return Json(true, "", ",\"status\":\"" + (paid ? "pago" : "criado") + "\"");
                        };
                        return true;
                    }
                case "/pay/hook/pagbank":
                    {
                        // O aviso do banco só diz qual pedido olhar; quem confirma é a consulta ao banco.
                        EnsureShop();
                        object root = MiniJson.Parse(job.raw);
                        string oid = MiniJson.Str(root, "reference_id");
                        // Only pagbank orders match here; a missing reference_id leaves o null.
                        OrderRec o = string.IsNullOrEmpty(oid) ? null : orders.list.Find(x => x.id == oid && x.provider == "pagbank");
                        // Unknown or already closed orders still get a success body, so the sender
                        // gets no error back.
                        if (o == null || o.status != "criado") { job.body = Json(true, ""); return true; }
                        PayCfg cfg = Pay;
                        job.work = delegate
                        {
                            if (PayOrderPaid(cfg, o)) payMain.Enqueue(() => { if (o.status != "pago") MarkPaid(o); });
                            return Json(true, "");
                        };
                        return true;
                    }
            }
            return false;
        }

        /// <summary>Na thread principal: aplica o que a conferência achou e, de tempos em tempos,
        /// manda conferir os pedidos abertos numa thread à parte.</summary>
        void PollPay()
        {
            // At most 50 queued actions run per call, to bound the main-thread work; the rest wait
            // for the next call. A failing action is logged and does not stop the others.
            for (int n = 0; n < 50 && payMain.TryDequeue(out var a); n++)
            {
                try { a(); }
                catch (Exception e) { Log("pagamento: " + e.Message); }
            }
            // The next sweep is due 60 s from now, counted in real time since startup.
            if (orders == null || payChecking || Time.realtimeSinceStartup < payPollAt) return;
            payPollAt = Time.realtimeSinceStartup + 60f;
            PayCfg cfg = Pay;
            // This is compared with o.created, so created must also hold UTC ticks.
            long now = DateTime.UtcNow.Ticks;
            var open = new List<OrderRec>();
            bool changed = false;
            foreach (var o in orders.list)
            {
                // An order without a providerId never reached a bank, so it is neither expired nor
                // checked.
                if (o.status != "criado" || string.IsNullOrEmpty(o.providerId)) continue;
                // An order created 25 hours ago becomes "cancelado" and is saved without a bank
                // check; one created 23 hours ago is checked.
                if (now - o.created > TimeSpan.FromHours(24).Ticks) { o.status = "cancelado"; changed = true; }
                else open.Add(o);
            }
            if (changed) SaveOrders();
            if (open.Count == 0) return;
            // Set before the thread starts, so the next PollPay returns early even if the thread
            // has not begun yet.
            payChecking = true;
            new Thread(() =>
            {
                foreach (var o in open)
                {
                    try
                    {
                        // An exception for one order is logged and the loop goes on to the next
                        // order.
                        if (PayOrderPaid(cfg, o)) { var oo = o; payMain.Enqueue(() => { if (oo.status != "pago") MarkPaid(oo); }); }
                    }
                    catch (Exception e) { Log("pagamento " + o.id + ": " + e.Message); }
                }
                // Cleared only after every order has been tried; the next sweep still waits for
                // payPollAt.
                payChecking = false;
            }) { IsBackground = true, Name = "DrazilandPay" }.Start();
        }

        /// <summary>
        /// Returns false when there is no providerId, when the provider is unknown, or when that
        /// provider is switched off in the config.
        /// </summary>
        bool PayOrderPaid(PayCfg c, OrderRec o)
        {
            if (string.IsNullOrEmpty(o.providerId)) return false;
            switch (o.provider)
            {
                case "pagbank": return c.PagBank && PagBankCheckoutPaid(c, o);
                case "stripe": return c.Stripe && StripeSessionPaid(c, o.providerId, o);
                case "paypal": return c.PayPal && PayPalOrderPaid(c, o);
            }
            return false;
        }

        // ----- PayPal: Orders v2. O comprador aprova na página do PayPal; a captura é feita aqui.
        static string PayPalBase(PayCfg c) { return c.Real ? "https://api-m.paypal.com" : "https://api-m.sandbox.paypal.com"; }

        /// <summary>
        /// A cached token is reused until ppTokenUntil; otherwise a new one is requested with
        /// client-credentials Basic auth. The cache fields are only read and written under ppLock.
        /// </summary>
        string PayPalToken(PayCfg c, out string err)
        {
            err = null;
            lock (ppLock) if (ppToken != null && DateTime.UtcNow < ppTokenUntil) return ppToken;
            string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(c.paypal_client + ":" + c.paypal_secret));
            var form = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("grant_type", "client_credentials") };
            int s;
            string r = HttpForm("POST", PayPalBase(c) + "/v1/oauth2/token", form, "Basic " + basic, out s);
            if (s != 200 || r == null) { err = "PayPal " + s + " " + Short(r); return null; }
            object root = MiniJson.Parse(r);
            string tok = MiniJson.Str(root, "access_token");
            if (string.IsNullOrEmpty(tok)) { err = "PayPal sem token: " + Short(r); return null; }
            double secs = MiniJson.Num(root, "expires_in");
            // The expiry is cut by 60 s with a floor of 60 s: expires_in 32400 keeps the token for
            // 32340 s, and expires_in 30 keeps it for 60 s.
            lock (ppLock) { ppToken = tok; ppTokenUntil = DateTime.UtcNow.AddSeconds(Math.Max(60, secs - 60)); }
            return tok;
        }

        bool PayPalCreate(PayCfg c, string oid, int cents, out string pid, out string url, out string err)
        {
            pid = url = null;
            string tok = PayPalToken(c, out err);
            if (tok == null) return false;
            // Decimal division avoids float error, and the invariant culture forces a dot, so 1990
            // cents becomes "19.90".
            string value = (cents / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            // The order id goes into reference_id; PayPalOrderPaid later requires that field to
            // equal o.id.
            string body =
                "{\"intent\":\"CAPTURE\",\"purchase_units\":[{\"reference_id\":\"" + oid + "\",\"custom_id\":\"" + oid + "\"," +
                "\"description\":\"Pacote de Fundador · Draziland\",\"amount\":{\"currency_code\":\"USD\",\"value\":\"" + value + "\"}}]," +
                "\"application_context\":{\"user_action\":\"PAY_NOW\",\"return_url\":\"" + c.site + "/?pago=ok#perfil\"," +
                "\"cancel_url\":\"" + c.site + "/?pago=cancelado#perfil\"}}";
            int s;
            string r = HttpJson("POST", PayPalBase(c) + "/v2/checkout/orders", body, "Bearer " + tok, out s);
            if (s < 200 || s >= 300 || r == null) { err = "PayPal " + s + " " + Short(r); return false; }
            object root = MiniJson.Parse(r);
            pid = MiniJson.Str(root, "id");
            // The payment link is the href whose rel is "approve" or "payer-action"; if both
            // appear, the later one in the list wins.
            if (MiniJson.Get(root, "links") is List<object> links)
                foreach (object L in links)
                {
                    string rel = MiniJson.Str(L, "rel");
                    if (rel == "approve" || rel == "payer-action") url = MiniJson.Str(L, "href");
                }
            if (string.IsNullOrEmpty(pid) || string.IsNullOrEmpty(url)) { err = "PayPal sem link de pagamento: " + Short(r); return false; }
            return true;
        }

        /// <summary>Pago só quando o PayPal diz COMPLETED para este pedido e este valor; um pedido
        /// aprovado e ainda não capturado é capturado agora.</summary>
        bool PayPalOrderPaid(PayCfg c, OrderRec o)
        {
            // The token error text is dropped; every failure here returns false, so the order
            // stays open for the next poll.
            string tok = PayPalToken(c, out _);
            if (tok == null) return false;
            string url = PayPalBase(c) + "/v2/checkout/orders/" + Uri.EscapeDataString(o.providerId);
            int s;
            string r = HttpJson("GET", url, null, "Bearer " + tok, out s);
            if (s != 200 || r == null) return false;
            object root = MiniJson.Parse(r);
            // An approved order is captured now, and the capture response replaces root, so the
            // checks below read the captured state.
            if (MiniJson.Str(root, "status") == "APPROVED")
            {
                r = HttpJson("POST", url + "/capture", "{}", "Bearer " + tok, out s);
                if (s < 200 || s >= 300 || r == null) return false;
                root = MiniJson.Parse(r);
            }
            if (MiniJson.Str(root, "status") != "COMPLETED") return false;
            if (!(MiniJson.Get(root, "purchase_units") is List<object> units) || units.Count == 0) return false;
            object pu = units[0];
            if (MiniJson.Str(pu, "reference_id") != o.id) return false;
            // If the purchase unit has no positive amount, the amount of the first capture is used
            // instead.
            double paid = MiniJson.Num(pu, "amount.value");
            if (paid <= 0 && MiniJson.Get(pu, "payments.captures") is List<object> caps && caps.Count > 0)
                paid = MiniJson.Num(caps[0], "amount.value");
            // The amount is compared in whole cents: 19.9 rounds to 1990, which passes for a
            // 1990-cent order, and overpayment passes too.
            return Math.Round(paid * 100) >= o.cents;
        }

        // ----- HTTP com os bancos (síncrono: roda fora da thread principal)

        /// <summary>Chamada JSON; devolve o corpo da resposta (ou null se nem chegou) e o status HTTP.</summary>
        static string HttpJson(string method, string url, string body, string auth, out int status)
        {
            // A null body sends the request with no content, as the GET order lookup does.
            HttpContent content = body != null ? new StringContent(body, Encoding.UTF8, "application/json") : null;
            return HttpSend(method, url, content, auth, out status);
        }

        static string HttpForm(string method, string url, List<KeyValuePair<string, string>> form, string auth, out int status)
        {
            return HttpSend(method, url, new FormUrlEncodedContent(form), auth, out status);
        }

        static string HttpSend(string method, string url, HttpContent content, string auth, out int status)
        {
            // Stays 0 when the request throws, and callers treat that like any other non-success
            // status.
            status = 0;
            try
            {
                // The token cancels the request after 20 s; the cancellation surfaces as an
                // exception and is caught below.
                using (var req = new HttpRequestMessage(new HttpMethod(method), url))
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    req.Content = content;
                    if (!string.IsNullOrEmpty(auth)) req.Headers.TryAddWithoutValidation("Authorization", auth);
                    // The Stripe-Version header is added only for URLs on the Stripe API host.
                    if (url.StartsWith("https://api.stripe.com/", StringComparison.Ordinal))
                        req.Headers.TryAddWithoutValidation("Stripe-Version", StripeVersion);
                    // GetResult blocks the calling thread until the response arrives or the
                    // timeout fires.
                    using (var resp = payHttp.SendAsync(req, cts.Token).GetAwaiter().GetResult())
                    {
                        // The status is set before the body is read, so error bodies are still
                        // returned for logs and messages.
                        status = (int)resp.StatusCode;
                        return resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception e)
            {
                Log("HTTP " + method + " " + url + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Resposta encurtada para log e mensagem de erro.</summary>
        static string Short(string s)
        {
            if (string.IsNullOrEmpty(s)) return "(sem resposta)";
            s = s.Replace("\r", " ").Replace("\n", " ").Trim();
            // Line breaks are flattened so the text fits on one log line; a 350-character reply
            // becomes its first 200 characters plus an ellipsis.
            return s.Length <= 200 ? s : s.Substring(0, 200) + "…";
        }
    }
}
