/*
 * Draws two IMGUI screens of WorldMode and keeps the class system consistent with the save.
 * DrawItemDetails renders one item's panel with rune sockets and type-specific buttons that call
 * the equip, socket and salvage helpers, and returns at once after any such change. DrawJobTree
 * renders the skill tree: clicks add points to jobTreePend, which JobPend and JobPendTotal read,
 * and pending levels become learned only on Confirm, while Cancel and JobTreeClose throw them
 * away. Learned skills are dragged onto an eleven-cell Q/E/bar strip that JobAssign fills.
 * EnsureJob installs Jobs callbacks and repairs weapon and job state, JobStartWeapon supplies a
 * class weapon, and JobRefresh rebuilds the player afterwards.
 */
using System;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Bounds-checked read of a node's unconfirmed points, so any index outside jobTreePend
        /// counts as 0 instead of throwing.
        /// </summary>
        int JobPend(int i)
        {
            return i >= 0 && i < jobTreePend.Length ? jobTreePend[i] : 0;
        }
        /// <summary>
        /// Sum of all unconfirmed points; DrawJobTree subtracts it from the free points, so points
        /// added in the tree and not yet confirmed are already unavailable.
        /// </summary>
        int JobPendTotal()
        {
            var t = 0;
            for (var i = 0; i < jobTreePend.Length; i++) t += jobTreePend[i];
            return t;
        }
        /// <summary>
        /// Lays out the panel top to bottom, with y moving down as each section is drawn. Every
        /// click that changes the item or inventory ends the method with return, so the rest of
        /// this pass never draws from state that has just changed.
        /// </summary>
        void DrawItemDetails(Item it, Rect dr)
        {
            var icon = new Rect(dr.x + 20, dr.y + 20, 120, 120);
            ItemIcons.Slot(icon, it, false, false);
            var ds = new GUIStyle(descStyle) {fontSize = 22, wordWrap = true};
            ds.normal.textColor = it.RarityColor;
            Gui.L(new Rect(icon.xMax + 16, dr.y + 20, dr.width - 170, 76), it.name, ds);
            // Equipped items show a small tag under the name; which label is shown depends on
            // HiddenFromBag.
            var onChar = Save.IsEquipped(it);
            if (onChar)
                Gui.Text(new Rect(icon.xMax + 16, dr.y + 96, 200, 26), HiddenFromBag(it) ? "EQUIPADO" : "GUARDADA",
                    17, Gui.Accent, TextAnchor.UpperLeft, 2);
            Gui.L(new Rect(dr.x + 20, dr.y + 156, dr.width - 40, 260), it.Describe(Save), descStyle);
            var y = dr.y + 430;
            if (it.type == ItemType.Weapon && it.sockets > 0)
            {
                Gui.Text(new Rect(dr.x + 20, y, 300, 26), "ENGASTES DE RUNA", 18, Color.white,
                    TextAnchor.UpperLeft, 1);
                // The socket strip's area and the weapon's uid are recorded in fields on every
                // draw; the width is 90 per socket plus 2, so 3 sockets give 272.
                detailSocketsRect = new Rect(dr.x + 14, y + 26, it.sockets * 90 + 2, 92);
                detailSocketsUid = it.uid;
                // The rune currently held, if any, is read once and reused for the glow, the label
                // and its tint on every socket.
                var hy = RuneInHand;
                for (var s = 0; s < it.sockets; s++)
                {
                    var sr = new Rect(dr.x + 20 + s * 90, y + 32, 80, 80);
                    var runeS = s < it.runes.Count ? Save.FindItem(it.runes[s]) : null;
                    if (hy != null && runeS == null)
                    {
                        // "Slot atento": engaste vazio aceita a runa segurada; pulsa e acende
                        // quando o cursor está em cima, pra ficar evidente que é um alvo.
                        var ht = RuneTint(hy);
                        var hov = sr.Contains(Event.current.mousePosition);
                        // Pulse runs from 0 to 1 with a period of about one second; adding s puts
                        // each socket out of phase with its neighbour.
                        var pulse = .5f + .5f * Mathf.Sin(Time.unscaledTime * 6f + s);
                        Gui.SoftGlow(sr,
                            new Color(ht.r, ht.g, ht.b, hov ? .6f : .2f + .12f * pulse), hov ? 14f : 9f);
                    }
                    ItemIcons.Slot(sr, runeS, false, false);
                    DrawSocketFlash(sr, it, s);
                    if (runeS == null)
                        Gui.Text(sr, hy != null ? "soltar\naqui" : "vazio", 14,
                            hy != null ? RuneTint(hy) : new Color(1, 1, 1, .4f), TextAnchor.MiddleCenter, 2);
                    // While a rune is picked with the "Engastar" button, clicking an empty socket
                    // engraves that rune and resets socketTarget to -1 so picking mode ends.
                    if (runeS == null && socketTarget > 0 &&
                        GUI.Button(sr, GUIContent.none, GUIStyle.none))
                    {
                        SocketRune(it, Save.FindItem(socketTarget));
                        socketTarget = -1;
                        return;
                    }

                    // Any click this first button did not take reaches this one and calls
                    // UnsocketRune for index s.
                    if (GUI.Button(sr, GUIContent.none, GUIStyle.none))
                    {
                        UnsocketRune(it, s);
                        return;
                    }
                }

                Gui.Text(new Rect(dr.x + 20, y + 118, dr.width - 40, 24),
                    "Clique numa runa engastada para tirar  •  arraste uma runa até aqui para engastar",
                    14, new Color(1f, 1f, 1f, .5f), TextAnchor.UpperLeft, 2);
                y += 150;
            }

            var bw = dr.width - 40;
            if (it.type == ItemType.Rune)
            {
                // picking is true when this very rune is the one waiting for a target weapon; the
                // same button then switches the mode off again.
                var picking = socketTarget == it.uid;
                if (!onChar)
                {
                    if (Gui.Button(new Rect(dr.x + 20, y, bw, 50),
                            picking ? "Escolha a arma...  (clique aqui para cancelar)" : "Engastar numa arma",
                            Color.Lerp(Gui.PanelLight, RuneTint(it), picking ? .55f : .3f),
                            picking ? 17 : 20))
                    {
                        socketTarget = picking ? -1 : it.uid;
                        Sfx.Play(picking ? Snd.Splash : Snd.Gem, .4f, picking ? .9f : 1.4f);
                    }
                }

                // The space below the button is reserved even when the rune is equipped and the
                // button is hidden, so the sections below stay in place.
                y += 56;
                if (!onChar)
                {
                    Gui.TextFit(new Rect(dr.x + 20, y, bw, 22),
                        picking
                            ? "Clique numa arma (mochila, armas ativas ou engastes)  •  botão direito cancela"
                            : "Ou arraste a runa até uma arma ou engaste  •  botão direito na runa também ativa",
                        14, RuneTint(it), TextAnchor.UpperLeft, 1);
                    y += 28;
                }
            }
            else if (it.type == ItemType.Weapon)
            {
                // A weapon counts as active only if it is the item bound to its weapon type and
                // that type is also among the active weapons.
                var inActive = Save.weaponEquip[it.weaponType] == it.uid && Save.IsWeaponEquipped(it.weaponType);
                if (!inActive)
                {
                    if (Gui.Button(new Rect(dr.x + 20, y, bw, 50), "Colocar nas armas ativas",
                            Color.Lerp(Gui.PanelLight, Gui.Accent, .25f), 20))
                    {
                        // If the weapon's type already holds an active slot, the item goes
                        // straight into that slot; otherwise the swap picker decides which active
                        // slot it takes.
                        var replaced = Array.IndexOf(Save.equipped, it.weaponType);
                        if (replaced >= 0)
                            PutWeaponInSlot(it, replaced); // vaga igual: só troca, como as runas
                        else
                            OpenWeaponSwap(it);
                    }
                }
                else if (Save.weapon != it.weaponType &&
                         Gui.Button(new Rect(dr.x + 20, y, bw, 50), "Usar agora", Gui.PanelLight, 20))
                    SwitchToWeapon(it.weaponType);

                y += 60;
            }
            else
            {
                if (!onChar && Gui.Button(new Rect(dr.x + 20, y, bw, 50), "Equipar",
                        Color.Lerp(Gui.PanelLight, Gui.Accent, .25f), 20)) EquipItem(it);
                if (onChar && Gui.Button(new Rect(dr.x + 20, y, bw, 50), "Tirar", Gui.PanelLight, 20))
                    UnequipItem(it);

                y += 60;
            }

            // Desmontar: devolve pó de runa + ygras + o material principal do próprio item.
            // A arma em uso pede confirmação antes.
            if (CanSalvage(it))
            {
                // SalvageOre returns a material index and passes out a quantity; the material is
                // named in the label only when the index is valid and the quantity is positive.
                var miM = ItemGen.SalvageOre(it, out var miQ);
                // busy means this item is the one bound to its weapon type, and only then is a
                // second click needed.
                var busy = it.type == ItemType.Weapon && Save.weaponEquip[it.weaponType] == it.uid;
                var armed = busy && salvageConfirm == it.uid;
                // Example: salvageConfirm holds this uid after the first click, so the next draw
                // shows the dark red confirmation label and the next click salvages.
                var label = armed
                    ? "Confirmar: desmontar a arma em uso?"
                    : "Desmontar (+" + SalvageDustFor(it) + " Pó de Runa, +" + ItemGen.SalvageGold(it) + " Ygras" +
                      (miM >= 0 && miQ > 0 ? ", +" + miQ + " " + Materials.Names[miM] : "") + ")";
                if (Gui.Button(new Rect(dr.x + 20, y, bw, 50), label,
                        armed ? new Color(.55f, .12f, .12f, .95f) : new Color(.35f, .15f, .15f, .95f), 16))
                {
                    if (busy && !armed)
                    {
                        // Primeiro clique só arma (vermelho); destruir a arma na mão exige
                        // um segundo clique, pro inventário não sumir por engano.
                        salvageConfirm = it.uid;
                        return;
                    }

                    SalvageItem(it);
                    return;
                }
            }
        }
        // ---------- árvore de habilidades da classe ----------
        void DrawJobTree()
        {
            // The tree fades and grows in over 0.35 s. jobTreeOpenT is stamped on the first draw
            // after being set to -1, so every time the tree is opened the animation plays again.
            var ev = Event.current;
            var mp = ev.mousePosition;
            var now = Time.unscaledTime;
            if (jobTreeOpenT < 0f) jobTreeOpenT = now;
            var appear =
                Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((now - jobTreeOpenT) / .35f)); // abertura suave
            var tree = Jobs.Tree(Save.job);
            var female = Save.look != null && Save.look.gender == 1;
            var gold = new Color(1f, .82f, .4f);
            var blue = new Color(.55f, .78f, 1f); // azul do tema dos menus

            // Fundo: brasas piscando.
            for (var i = 0; i < 180; i++)
            {
                // Hashing the index with sin and taking the fraction gives each ember a fixed
                // pseudo-random spot, so embers flicker in place instead of jumping every frame.
                var u = Mathf.Repeat(Mathf.Sin(i * 12.9898f) * 43758.547f, 1f);
                var v = Mathf.Repeat(Mathf.Sin(i * 78.233f) * 12345.678f, 1f);
                var speed = 0.35f + 0.65f * Mathf.Abs(Mathf.Sin(now * (.6f + u * 1.8f) + i));
                // The first 130 embers are small and faint and the last 50 are larger and
                // brighter.
                var s = i < 130 ? 1.6f : 2.6f;
                Gui.Rect(new Rect(u * Gui.W, v * Gui.H, s, s),
                    new Color(.8f + v * .2f, .85f, 1f, (i < 130 ? .3f : .55f) * speed * appear));
            }

            // Free points already exclude pending ones, so canAdd below stops at zero even before
            // anything is confirmed.
            var free = JobFreePoints() - JobPendTotal();
            var maxLv = Jobs.MaxJobLevel(Save.job);
            Gui.Text(new Rect(0, 28, Gui.W, 40), "ÁRVORE DE HABILIDADES", 30, gold, TextAnchor.UpperCenter, 2);
            Gui.Text(new Rect(0, 70, Gui.W, 28),
                Jobs.Name(Save.job, female).ToUpperInvariant() + "  •  NÍVEL DE CLASSE " + Save.jobLevel +
                (Save.jobLevel >= maxLv ? " (máx.)" : ""), 18, Color.white, TextAnchor.UpperCenter, 1);
            // At the level cap the bar is shown full; otherwise XP over the next level's need,
            // with the need held at least 1 so it never divides by zero.
            Gui.Bar(new Rect(Gui.W / 2f - 220, 102, 440, 10),
                Save.jobLevel >= maxLv ? 1f : Mathf.Clamp01((float)Save.jobXp / Mathf.Max(1, JobXpNeed(Save.jobLevel))),
                blue);
            var pill = new Rect(Gui.W / 2f - 120, 122, 240, 38);
            var glow = free > 0 ? .5f + .5f * Mathf.Sin(now * 4f) : 0f; // respira quando há ponto
            Gui.RoundRect(pill, new Color(0f, 0f, 0f, .35f), 19f);
            Gui.RoundFrame(pill, new Color(gold.r, gold.g, gold.b, .35f + .5f * glow), 1.5f, 19f);
            Gui.Text(pill, free + (free == 1 ? " ponto livre" : " pontos livres"), 18,
                free > 0 ? gold : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
            // Closing returns at once so nothing else is drawn or handled after the pending points
            // are cleared.
            if (Gui.GlassClose(new Rect(Gui.W - 70, 26, 40, 40)))
            {
                JobTreeClose();
                return;
            }

            var center = new Vector2(Gui.W / 2f, Gui.H / 2f + 30);
            // Node positions are normalized offsets multiplied by R, which is the smaller of 34%
            // of the width and 36% of the height and grows from 85% to 100% while the tree
            // appears.
            var R = Mathf.Min(Gui.W * .34f, Gui.H * .36f) * Mathf.Lerp(.85f, 1f, appear);
            Vector2 P(int b) => center + tree[b].pos * R;

            // Halo do centro (pulsa).
            for (var h = 3; h >= 0; h--)
            {
                // Four rings with radii 34, 54, 74 and 94 pulse by about 4%; the largest is drawn
                // first so the brighter inner ring ends up on top.
                var rr = (34 + h * 20) * (1f + .04f * Mathf.Sin(now * 1.5f + h));
                Gui.RoundRect(new Rect(center.x - rr, center.y - rr, rr * 2, rr * 2),
                    new Color(gold.r, gold.g, gold.b, h == 0 ? .22f : .05f), rr);
            }

            Gui.Text(new Rect(center.x - 100, center.y - 14, 200, 28), Jobs.Name(Save.job, female), 18,
                Color.white, TextAnchor.MiddleCenter, 2);

            // Conexões entre nós: douradas quando abertas;
            // a aberta ganha um ponto viajando do pai pro filho.
            for (var i = 0; i < tree.Length; i++)
            {
                // A branch opens as soon as its node has any level, learned or pending; a node
                // with no requirement is drawn from the centre.
                var lv = JobSkillLv(Save.job, i) + JobPend(i);
                var from = tree[i].req >= 0 ? P(tree[i].req) : center;
                var open = lv > 0;
                DrawLine(from, P(i), open ? 3f : 1.5f,
                    open ? new Color(gold.r, gold.g, gold.b, .7f * appear) : new Color(.7f, .8f, 1f, .18f * appear));
                if (!open) continue;
                // The travelling dot takes 1/0.6, about 1.7 s, per trip, and each node is offset
                // by 0.17 so the dots do not move in step.
                var t = Mathf.Repeat(now * .6f + i * .17f, 1f);
                var dot = Vector2.Lerp(from, P(i), t);
                Gui.RoundRect(new Rect(dot.x - 3, dot.y - 3, 6, 6), new Color(1f, .95f, .75f, .9f * appear), 3f);
            }

            var hover = -1;
            for (var i = 0; i < tree.Length; i++)
            {
                var n = tree[i];
                var have = JobSkillLv(Save.job, i);
                var pend = JobPend(i);
                var show = have + pend;
                // A node is locked while its parent's learned plus pending level is below reqLv,
                // so pending points on a parent already unlock its children.
                var locked = n.req >= 0 && !(JobSkillLv(Save.job, n.req) + JobPend(n.req) >= n.reqLv);
                var canAdd = !locked && show < n.max && free > 0;
                var p = P(i);
                var size = n.skill >= 0 ? 64f : 50f;

                // The pop decays from 1 to 0 at 3 per second, about a third of a second, and
                // enlarges the node by up to 25%.
                jobNodePop[i] = Mathf.MoveTowards(jobNodePop[i], 0f, Time.unscaledDeltaTime * 3f);
                var scale = 1f + .25f * jobNodePop[i];
                var rc = new Rect(p.x - size * scale / 2f, p.y - size * scale / 2f, size * scale, size * scale);
                var over = rc.Contains(mp);
                if (over) hover = i;
                // Skill nodes are orange for buffs and blue otherwise, with the skill index held
                // inside the skills array; nodes without a skill are green.
                var col = n.skill >= 0
                    ? (Jobs.Skills(Save.job)[Mathf.Clamp(n.skill, 0, Jobs.Skills(Save.job).Length - 1)].buff
                        ? new Color(1f, .7f, .35f)
                        : blue)
                    : new Color(.6f, 1f, .7f);
                if (show > 0)
                    Gui.RoundRect(new Rect(rc.x - 10, rc.y - 10, rc.width + 20, rc.height + 20),
                        new Color(col.r, col.g, col.b, (.14f + .06f * Mathf.Sin(now * 2f + i)) * appear), rc.width);
                else if (canAdd)
                    Gui.RoundFrame(new Rect(rc.x - 6, rc.y - 6, rc.width + 12, rc.height + 12),
                        new Color(gold.r, gold.g, gold.b, (.3f + .3f * Mathf.Sin(now * 4f)) * appear), 2f,
                        rc.width);

                Gui.RoundRect(rc, new Color(.04f, .06f, .1f, .92f * appear), rc.width / 2f);
                Gui.RoundFrame(rc, show > 0 ? new Color(col.r, col.g, col.b, appear) : new Color(1, 1, 1, (locked ? .15f : .35f) * appear),
                    over ? 3f : 2f, rc.width / 2f);
                var prevc = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, (show > 0 ? 1f : locked ? .3f : .6f) * appear);
                GUI.DrawTexture(new Rect(rc.x + 10, rc.y + 10, rc.width - 20, rc.height - 20),
                    SkillIcons.Get(n.name, col), ScaleMode.ScaleToFit, true);
                GUI.color = prevc;
                for (var d = 0; d < n.max; d++) // pips do nível: cor do nó no aprendido, dourado no pendente
                {
                    // The pips are centred under the node: with max 3 they start at -19, -5 and 9
                    // from p.x, each 10 wide, so the row runs from -19 to +19.
                    var pip = new Rect(p.x - n.max * 7 + d * 14 + 2, rc.yMax + 6, 10, 10);
                    var c = d < have ? col : d < show ? gold : new Color(1, 1, 1, .18f);
                    Gui.RoundRect(pip, new Color(c.r, c.g, c.b, c.a * appear), 5f);
                }

                Gui.Text(new Rect(p.x - 110, rc.yMax + 20, 220, 22), n.name, 15,
                    show > 0 ? Color.white : Gui.GlassSub, TextAnchor.UpperCenter, 1);

                if (over && ev.type == EventType.MouseDown)
                {
                    if (ev.button == 0)
                    {
                        // A left click adds a point if one is allowed; otherwise a learned skill
                        // starts dragging, and a locked node only gives a low click sound.
                        if (canAdd)
                        {
                            jobTreePend[i]++;
                            jobNodePop[i] = 1f;
                            Sfx.Play(Snd.Click, .6f, 1.3f);
                        }
                        else if (n.skill >= 0 && have > 0)
                            jobTreeDrag = i;
                        else if (locked) Sfx.Play(Snd.Click, .4f, .6f);

                        ev.Use();
                    }
                    else if (ev.button == 1 && pend > 0)
                    {
                        // Removing a point can drop a parent below a child's reqLv, and clearing
                        // that child can in turn invalidate its own children. The loop repeats
                        // until a pass changes nothing; for a chain A→B→C, taking A's only pending
                        // point clears B on one pass and C on the next.
                        jobTreePend[i]--; // reverte o ponto não confirmado
                        // Nós cujo requisito deixou de valer perdem os pontos pendentes (em cascata).
                        for (var ch = true; ch;)
                        {
                            ch = false;
                            for (var j = 0; j < tree.Length; j++)
                                if (tree[j].req >= 0 && JobPend(j) > 0 &&
                                    JobSkillLv(Save.job, tree[j].req) + JobPend(tree[j].req) < tree[j].reqLv)
                                {
                                    jobTreePend[j] = 0;
                                    ch = true;
                                }
                        }
                        Sfx.Play(Snd.Click, .5f, .9f);
                        ev.Use();
                    }
                }

                // Arrastar continua depois que o cursor sai do nó (igual ao inventário).
                if (over && ev.type == EventType.MouseDrag && n.skill >= 0 && have > 0 && jobTreeDrag < 0)
                    jobTreeDrag = i;
            }

            // Barra de jobskills: Q e E + 9 da barra.
            var skills = Jobs.Skills(Save.job);
            var bw = 46f;
            var bg = 8f;
            var bc = 11;
            // Eleven cells of 46 with gaps of 8 take 11·46 + 10·8 = 586 px, and bx centres that
            // row.
            var bx = Gui.W / 2f - (bc * bw + (bc - 1) * bg) / 2f;
            var by = Gui.H - 150f;
            Gui.Text(new Rect(0, by - 30, Gui.W, 22), "Arraste uma habilidade aprendida até a barra", 14,
                Gui.GlassHint, TextAnchor.UpperCenter, 0);
            var dropCell = -1;
            for (var c = 0; c < bc; c++)
            {
                var cell = new Rect(bx + c * (bw + bg), by, bw, bw);
                // Cell 0 is Q, cell 1 is E, and cells 2 to 10 map to JobBar 0 to 8, labelled 1 to
                // 9 on the key caps.
                var s = c == 0
                    ? Save.jobQ
                    : c == 1
                        ? Save.jobE
                        : JobBar[c - 2];
                var has = s >= 0 && s < skills.Length;
                // Cells react to the cursor only while a skill is being dragged; dropCell keeps
                // the last cell under the cursor.
                var over = jobTreeDrag >= 0 && cell.Contains(mp);
                if (over) dropCell = c;

                HudGlass.Slot(cell, over, over ? gold : Color.white);
                if (has)
                {
                    var tl = skills[s].buff ? new Color(1f, .7f, .35f) : blue;
                    GUI.DrawTexture(new Rect(cell.x + 4, cell.y + 4, cell.width - 8, cell.height - 8),
                        SkillIcons.Get(skills[s].name, tl), ScaleMode.ScaleToFit, true);
                }

                var cap = new Rect(cell.x - 5, cell.y - 7, 18, 18);
                Gui.KeyCap(cap, c == 0 ? "Q" : c == 1 ? "E" : (c - 1).ToString());
                if (c == 1) // divide Q/E das habilidades da barra
                    Gui.Rect(new Rect(cell.xMax + bg / 2f - 1, cell.y + 6, 2, bw - 12),
                        new Color(1, 1, 1, .2f));
            }

            // Ícone da habilidade preso ao cursor (como o item do inventário).
            if (jobTreeDrag >= 0)
            {
                var dn = tree[jobTreeDrag];
                GUI.DrawTexture(new Rect(mp.x - 22, mp.y - 22, 44, 44), SkillIcons.Get(dn.name, blue),
                    ScaleMode.ScaleToFit, true);
                // rawType is checked so the release ends the drag even if the event was already
                // used; the drag is cleared whether or not it landed on a cell.
                if (ev.rawType == EventType.MouseUp)
                {
                    if (dropCell >= 0) JobAssign(dn.skill, dropCell);
                    jobTreeDrag = -1;
                }
            }

            // Confirmar / Redistribuir (gasto só depois de confirmar).
            var pendTotal = JobPendTotal();
            var y = Gui.H - 84;
            var confirmR = new Rect(Gui.W / 2f - 330, y, 210, 48);
            var cancelR = new Rect(Gui.W / 2f - 105, y, 210, 48);
            var resetR = new Rect(Gui.W / 2f + 120, y, 210, 48);
            if (pendTotal > 0 && Gui.Button(confirmR, "Confirmar (" + pendTotal + ")", new Color(.35f, .75f, .45f), 20))
            {
                // Confirm adds each node's pending points to its learned level, then clears the
                // pending array, reapplies stats and saves.
                for (var i = 0; i < tree.Length; i++)
                    if (jobTreePend[i] > 0)
                    {
                        JobSetSkillLv(Save.job, i, JobSkillLv(Save.job, i) + jobTreePend[i]);
                        jobNodePop[i] = 1f; // pop de confirmação no nó
                    }

                Array.Clear(jobTreePend, 0, jobTreePend.Length);
                ApplyStats(false);
                Sfx.Play(Snd.Victory, .6f, 1.3f);
                WorldSave.Save();
            }

            if (pendTotal > 0 && Gui.Button(cancelR, "Cancelar", new Color(.55f, .55f, .62f), 20))
            {
                Array.Clear(jobTreePend, 0, jobTreePend.Length);
                Sfx.Play(Snd.Click, .5f, .8f);
            }

            // Redistribute sets every node back to level 0 and throws away pending points, so all
            // points become free again.
            if (JobSpent() > 0 && Gui.Button(resetR, "Redistribuir", new Color(.75f, .45f, .35f), 20))
            {
                for (var i = 0; i < tree.Length; i++) JobSetSkillLv(Save.job, i, 0);
                Array.Clear(jobTreePend, 0, jobTreePend.Length);
                ApplyStats(false);
                Sfx.Play(Snd.Blink, .6f, .9f); // whoosh de respec
                WorldSave.Save();
            }

            // The tooltip is drawn last so it sits above the nodes, and it is hidden while a skill
            // is being dragged.
            if (hover >= 0 && jobTreeDrag < 0) JobNodeTip(tree[hover], hover, mp);
        }
        /// <summary>
        /// Resets every piece of tree state: the open time goes back to -1 so the next open replays
        /// the fade-in, and unconfirmed points are lost.
        /// </summary>
        void JobTreeClose()
        {
            showTree = false;
            jobTreeOpenT = -1f;
            jobTreeDrag = -1;
            Array.Clear(jobTreePend, 0, jobTreePend.Length);
        }
        /// <summary>
        /// Ignores skill indices outside the class's skill list. Cells 0 and 1 accept only non-buff
        /// skills and go through JobSetQE, where true selects Q.
        /// </summary>
        void JobAssign(int skill, int cell)
        {
            var sks = Jobs.Skills(Save.job);
            if (skill < 0 || skill >= sks.Length) return;
            if (cell < 2)
            {
                if (sks[skill].buff)
                {
                    JobMsg("Q e E: só habilidades de ataque");
                    return;
                }

                JobSetQE(cell == 0, skill);
                return;
            }

            var barIdx = cell - 2;
            // A skill sits in at most one bar slot: any copy is cleared before writing, so
            // dropping onto a new slot moves it.
            for (var i = 0; i < 9; i++)
                if (JobBar[i] == skill)
                    JobBar[i] = -1; // array fixo: troca direta
            JobBar[barIdx] = skill;
            Sfx.Play(Snd.Click, .6f, 1.2f);
            WorldSave.Save();
        }
        /// <summary>
        /// Builds a rich-text tooltip from learned plus pending levels, using the same requirement
        /// test as the lock in DrawJobTree, so the red or green text matches the node's state.
        /// </summary>
        void JobNodeTip(Jobs.Node n, int i, Vector2 mouse)
        {
            var have = JobSkillLv(Save.job, i);
            var pend = JobPend(i);
            var show = have + pend;
            var sb = new StringBuilder();
            sb.Append(n.desc);
            sb.Append("\n<color=#9aa4b8>Nível ").Append(show).Append(" / ").Append(n.max).Append("</color>");
            if (n.skill >= 0 && show < n.max)
                sb.Append("\n<color=#9aa4b8>Próximo nível: +12% de dano e -4% de recarga</color>");
            // The evolution line turns gold only once the node is at its maximum level.
            if (!string.IsNullOrEmpty(n.evo))
                sb.Append("\n").Append(show >= n.max ? "<color=#ffd166>" : "<color=#7c8496>").Append(n.evo)
                    .Append("</color>");
            if (n.req >= 0)
            {
                var parent = Jobs.Tree(Save.job)[n.req];
                var ok = JobSkillLv(Save.job, n.req) + JobPend(n.req) >= n.reqLv;
                sb.Append("\n").Append(ok ? "<color=#8be28b>" : "<color=#ff8a7a>")
                    .Append("Requer ").Append(parent.name).Append(" nível ").Append(n.reqLv).Append("</color>");
            }

            if (n.skill >= 0 && have > 0)
                sb.Append("\n<color=#9aa4b8>Arraste até a barra para usar</color>");
            sb.Append("\n<color=#9aa4b8>Clique: +1  •  Direito: tira o ponto não confirmado</color>");
            Tooltip(new Vector2(mouse.x, mouse.y - 16), n.name, sb.ToString(), new Color(1f, .82f, .4f), true);
        }

        // ------- §jobsystem: classe, arma inicial e off-hand -------
        bool JobMode => Jobs.Enabled && Save is { jobInit: true };

        /// <summary>
        /// Both Jobs callbacks are installed before the Enabled check, so they are in place whether
        /// or not jobs are on. SkillLevel maps a skill index to its node's level while the job mode
        /// is active and returns 1 otherwise; ShieldOf returns the item in weaponEquip slot 24 only
        /// for a local human fighter in job mode with a weapon that is not two-handed.
        /// </summary>
        void EnsureJob()
        {
            if (Save == null) return;
            Jobs.SkillLevel = i => JobMode ? JobSkillLv(Save.job, JobNodeOfSkill(Save.job, i)) : 1;
            Jobs.ShieldOf = f => f != null && f.isLocal && f.isHuman && JobMode && !Jobs.TwoHanded(f.weaponId)
                ? Save.FindItem(Save.weaponEquip[24])
                : null;
            if (!Jobs.Enabled)
            {
                Jobs.Dress(Save.look, -1);
                // Arma que não é mais jogável: volta pra primeira clássica que o jogador
                // tem e que não foi removida (ou pra arma 0).
                if (!WeaponRegistry.Playable(Save.weapon))
                {
                    // If the loop leaves the weapon unchanged, the fallback is weapon 0.
                    var old = Save.weapon;
                    foreach (var w in WeaponRegistry.ClassicAll)
                        if (Save.OwnsWeapon(w) && !WeaponRegistry.Removed(w))
                        {
                            Save.weapon = w;
                            break;
                        }

                    if (Save.weapon == old) Save.weapon = 0;
                    Save.FixEquipped();
                    return;
                }

                // Armas removidas entre as ativas: refaz as ativas.
                if (Array.Exists(Save.equipped,
                        e => e >= 0 && WeaponRegistry.Removed(e)))
                    Save.FixEquipped();
                return;
            }

            // The first time jobs are used, a backup is taken once, under a tag that is never
            // overwritten afterwards, and the save starts at job 0.
            if (!Save.jobInit)
            {
                if (!WorldSave.HasBackup(JobBackupTag)) WorldSave.Backup(JobBackupTag); // seguro pré-linhagem
                Save.jobInit = true;
                Save.job = 0;
            }

            // A weapon the class cannot use, an off-hand weapon or one that is not owned is
            // replaced by the class's starting weapon before the active weapons are repaired.
            if (!Jobs.CanUse(Save.job, Save.weapon) || Jobs.IsOffhand(Save.weapon) || !Save.OwnsWeapon(Save.weapon))
                Save.weapon = JobStartWeapon(Save.job);
            Save.FixEquipped();
            Jobs.Dress(Save.look, Save.job);
            WorldSave.Save();
        }

        /// <summary>
        /// Returns the first main weapon of the class that the save owns. If none is owned, it adds
        /// a starter item for the first main weapon and binds it to that weapon type, so the class
        /// expects at least one main weapon.
        /// </summary>
        int JobStartWeapon(int job)
        {
            foreach (var w in Jobs.MainWeapons(job))
                if (Save.OwnsWeapon(w))
                    return w;
            var start = Jobs.MainWeapons(job)[0];
            var it = Save.AddItem(ItemGen.Starter(start));
            Save.weaponEquip[start] = it.uid; // já armado
            return start;
        }

        // Reconstrói o personagem na arma/visual atuais e reaplica atributos e equipamento.
        void JobRefresh()
        {
            // Does nothing without a spawned player. The weapon index is kept within 0 to 41
            // before switching, and the save is written after stats and equipment are reapplied.
            if (player == null) return;
            Save.FixEquipped();
            player.SwitchWeapon(Mathf.Clamp(Save.weapon, 0, 41));
            player.RebuildModel(Save.look);
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
        }
    }
}
