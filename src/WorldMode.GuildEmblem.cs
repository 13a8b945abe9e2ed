/*
 * Turns guild emblems into cached textures and draws them, both as the small name plate shown in
 * the world and in interface panels, and lets the player draw an emblem on a 24 by 24 cell grid.
 * Every badge texture built here goes through Badge, which keeps one entry per key in guildBadges
 * and repaints only when the emblem, colours or version change. Drawn art is used only when a
 * non-zero version is given and the data decodes; otherwise the preset pattern is painted.
 * RemoteBadge takes that version from guildEmblemKnown, which RememberGuildEmblem fills, and asks
 * the server through AskGuildEmblem while the entry is missing or stale. The editor state
 * (edCells, edPal, edUndo and the tool fields) is set up by OpenEmblemEditor, changed through
 * EdApply and written out by SaveEmblemEditor; the file also builds the voxel guild board prop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // O brasão que VALE agora: o da guilda se houver, senão o em criação (fundação/rascunho).
        private GuildBadge MyGuildBadge()
        {
            // With no guild, the draft is keyed by DraftKey and its version is a hash of the draft
            // data, so each change of the draft art changes the signature and repaints the badge.
            if (myGuild == null)
                return Badge(DraftKey, gEmblem, ToRGB(GuildPalette[gColA]), ToRGB(GuildPalette[gColB]), gEmblemData, GuildProgress.Hash(gEmblemData));
            return Badge(myGuild.name, myGuild.emblem, myGuild.colA, myGuild.colB, myGuild.emblemData, myGuild.emblemVer);
        }

        private GuildBadge Badge(string key, int emblem, int colA, int colB, string data, int ver)
        {
            // The signature mixes the emblem, both colours and the version but not the data string
            // itself, so new art under an unchanged version is not repainted; remote callers must
            // change the version and the draft derives it from the data.
            int sig = emblem * 73856093 ^ colA * 19349663 ^ colB * 83492791 ^ ver;
            if (!guildBadges.TryGetValue(key, out GuildBadge b))
            {
                // Past 256 keys the whole cache is dropped, destroying every texture, rather than
                // evicting a single entry.
                if (guildBadges.Count > 256) ClearGuildBadges(); // sessão longa: evita crescer à toa
                // A new entry starts with the complement of the signature, so the equality check
                // below cannot match before its first paint.
                b = new GuildBadge { sig = ~sig };
                guildBadges[key] = b;
            }
            // Fast path: an existing texture whose signature matches is returned untouched, so
            // calling this every frame costs one hash and one dictionary lookup.
            if (b.tex != null && b.sig == sig) return b;
            b.sig = sig;
            if (b.tex == null) b.tex = GuildEmblem.NewTex();
            // A arte nova vale; se ainda não chegou (ou é inválida), o preset.
            if (ver == 0 || !GuildEmblem.Decode(data, badgeCells, badgePal))
                GuildEmblem.FromPattern(SkillIcons.Pattern(EmblemKeys[Mathf.Clamp(emblem, 0, EmblemKeys.Length - 1)]), RGB(colA), badgeCells, badgePal);
            // badgeCells, badgePal and badgeBuf are shared scratch buffers reused on every
            // repaint; colB is passed to Paint separately from the palette filled above.
            GuildEmblem.Paint(b.tex, badgeCells, badgePal, RGB(colB), badgeBuf);
            // The label is rebuilt only when it doesn't end in the current key followed by "›",
            // and labelW is set to -1 so DrawGuildPlate measures it again.
            if (b.label == null || !b.label.EndsWith(key + "›", StringComparison.Ordinal))
            {
                b.label = "‹" + key + "›";
                b.labelW = -1f;
            }
            // The text colour is colA adjusted to stay readable while keeping its hue: for
            // example, saturation 0.9 and value 0.4 become saturation 0.75 and value 0.85.
            Color.RGBToHSV(RGB(colA), out float h, out float s, out float v);
            b.col = Color.HSVToRGB(h, Mathf.Min(s, 0.75f), Mathf.Max(v, 0.85f));
            return b;
        }

        /// <summary>
        /// Every cached texture is destroyed before clearing, so a texture handed out earlier by
        /// GuildEmblemTexture, or held through a GuildBadge, can no longer be used afterwards.
        /// </summary>
        private void ClearGuildBadges()
        {
            foreach (var e in guildBadges)
                if (e.Value.tex != null) Destroy(e.Value.tex);
            guildBadges.Clear();
        }

        // Crachá no mundo: brasão + o nome da guilda entre chevrons, desenhado com OnGUI, pequeno.
        private void DrawGuildPlate(float cx, float y, GuildBadge b)
        {
            if (b == null || b.tex == null) return;
            if (b.labelW < 0f) b.labelW = Gui.TextWidth(b.label, 12); // medido uma vez, não a cada quadro
            // The 16 px emblem plus a 5 px gap gives the 21, so the label starts 21 px right of x
            // and the whole plate is centred on cx; a 60 px label gives w = 81 and x = cx - 40.5.
            float w = 21f + b.labelW;
            float x = cx - w / 2f;
            // The dark backing square extends 1.5 px beyond the 16 px emblem on each side.
            Gui.RoundRect(new Rect(x - 1.5f, y - 1.5f, 19f, 19f), new Color(0.02f, 0.02f, 0.05f, 0.75f), 3f);
            GUI.DrawTexture(new Rect(x, y, 16f, 16f), b.tex); // 1:1
            bool susp = Loc.Suspend; Loc.Suspend = true; // nome de guilda é nome próprio: não traduz
            Gui.Text(new Rect(x + 21f, y - 1f, b.labelW + 10f, 18f), b.label, 12, b.col, TextAnchor.UpperLeft, 1);
            // The previous Suspend value is restored rather than cleared, so a caller that had
            // already suspended translation keeps it suspended.
            Loc.Suspend = susp;
        }

        // Brasão desenhado quando houver; senão o ícone do preset.
        private void DrawGuildEmblemUI(Rect r, GuildBadge b, bool custom, int emblem, Color col, Color bg)
        {
            // Falls back to the preset icon when custom art is not wanted or the badge has no
            // texture.
            if (!custom || b == null || b.tex == null)
            {
                DrawEmblem(r, emblem, col, bg);
                return;
            }
            GUI.DrawTexture(r, b.tex);
            // Frame thickness scales with size: a 44 px rect gets a 2 px frame, and anything 22 px
            // wide or less gets 1 px.
            Gui.Frame(r, col, Mathf.Max(1f, r.width / 22f));
        }

        // ---- Pedir o brasão de uma guilda pelo nome (mural e crachá à distância) ----
        // Pedimos ao servidor sob demanda, com marca de tempo (sem martelar) e teto de crescimento.

        // Resposta/aviso de brasão do servidor: guarda (ou zera, se inválido).
        private void RememberGuildEmblem(string name, int ver, string data)
        {
            if (string.IsNullOrEmpty(name)) return;
            // Null data, or a non-empty string that fails Valid, is stored as empty with version
            // 0; an empty string keeps the version it came with.
            if (data == null || (data.Length > 0 && !GuildEmblem.Valid(data)))
            {
                data = ""; ver = 0; // inválido: cai pro preset
            }
            // Entries are created per name and never removed here; a later reply overwrites both
            // fields.
            if (!guildEmblemKnown.TryGetValue(name, out GuildEmblemKnown k))
            {
                k = new GuildEmblemKnown();
                guildEmblemKnown[name] = k;
            }
            k.ver = ver;
            k.data = data;
        }

        private void AskGuildEmblem(string name)
        {
            if (!WorldNet.Online || string.IsNullOrEmpty(name)) return;
            // Per-name cooldown: guildEmblemAsked holds the time before which the same name is not
            // asked again.
            if (guildEmblemAsked.TryGetValue(name, out float until) && Time.unscaledTime < until) return;
            if (Time.unscaledTime < guildEmblemAskGap) return; // no mural são dezenas num quadro: espalha
            // Together with the check above, this keeps any two requests at least 0.35 s apart
            // whatever the name, so at most about three go out per second; a name skipped here is
            // asked again on a later call.
            guildEmblemAskGap = Time.unscaledTime + 0.35f;
            // Once more than 512 names are tracked, the cooldown table is emptied outright, so
            // those names may be asked again at once, still subject to the gap.
            if (guildEmblemAsked.Count > 512) guildEmblemAsked.Clear();
            guildEmblemAsked[name] = Time.unscaledTime + 30f; // repete no máximo a cada 30 s
            // Request 50 carries only the guild name.
            WorldNet.I.SendSocial(50, w => w.Write(name));
        }

        /// <summary>
        /// The returned texture belongs to the badge cache and is destroyed when ClearGuildBadges
        /// runs.
        /// </summary>
        public Texture2D GuildEmblemTexture(string guildName, int emblem, int colA, int colB, int emblemVer)
            => RemoteBadge(guildName, emblem, colA, colB, emblemVer).tex;

        // Badge por nome da guilda usando o MESMO cache dos crachás de rua. Guilda cujo brasão o
        // servidor ainda não certificou cai no preset.
        private GuildBadge RemoteBadge(string gname, int emblem, int colA, int colB, int wantVer)
        {
            // These defaults mean the preset, since version 0 makes Badge skip Decode.
            string data = "";
            int ver = 0;
            // A wantVer of 0 means the caller has no drawn emblem for this guild, so nothing is
            // looked up or requested.
            if (wantVer != 0)
            {
                // Known data is used only when its version equals the one the caller expects; an
                // older or missing entry triggers a request and the preset is shown meanwhile.
                // Because the version then moves away from 0, the signature differs and the badge
                // repaints once matching data is stored.
                if (guildEmblemKnown.TryGetValue(gname, out GuildEmblemKnown k) && k.ver == wantVer)
                {
                    data = k.data;
                    ver = k.ver;
                }
                else AskGuildEmblem(gname);
            }
            return Badge(gname, emblem, colA, colB, data, ver);
        }

        // ---- Editor do brasão (grade ao vivo, desfazer, simetria, espelho) ----

        private void OpenEmblemEditor(bool forFounding)
        {
            edForFound = forFounding;
            string data; int preset;
            if (forFounding)
            {
                data = gEmblemData;
                preset = gEmblem;
                edColA = ToRGB(GuildPalette[gColA]);
                edColB = ToRGB(GuildPalette[gColB]);
            }
            else
            {
                if (myGuild == null) return;
                // Editing an existing guild's emblem needs GuildCan(16); without it the editor
                // stays closed and a message is shown.
                if (!GuildCan(16)) { GuildMsg("Seu cargo não pode mudar o brasão."); return; }
                data = myGuild.emblemData;
                preset = myGuild.emblem;
                edColA = myGuild.colA;
                edColB = myGuild.colB;
            }
            // The preset index is clamped into EmblemKeys so that an out-of-range stored value
            // still picks a pattern.
            edPreset = Mathf.Clamp(preset, 0, EmblemKeys.Length - 1);
            // If the stored art doesn't decode, the grid starts from the preset pattern painted in
            // colA.
            if (!GuildEmblem.Decode(data, edCells, edPal))
                GuildEmblem.FromPattern(SkillIcons.Pattern(EmblemKeys[edPreset]), RGB(edColA), edCells, edPal);
            // Opening resets the session: undo history cleared, tool 0, palette colour 1, mirror
            // and stroke off, and dirty set so the preview is rebuilt.
            edUndo.Clear();
            edTool = 0;
            edColor = 1;
            edMirror = false;
            edStroking = false;
            edDirty = true;
            emblemEdOpen = true;
            guildTreeOpen = false; // fecha a árvore da guilda pra não sobrepor
            // Solta o foco do teclado ao abrir o editor.
            GUIUtility.keyboardControl = 0;
        }

        private void EdPushUndo()
        {
            // Stores a full copy of the grid; the list keeps the 30 newest snapshots and drops the
            // oldest first.
            edUndo.Add((byte[])edCells.Clone());
            if (edUndo.Count > 30) edUndo.RemoveAt(0);
        }

        private void EdSet(int x, int y, byte v)
        {
            // Points outside the grid are ignored, so a stroke may run past the edge.
            if (x < 0 || y < 0 || x >= 24 || y >= 24) return;
            edCells[y * 24 + x] = v;
            // Mirroring copies across the vertical axis: column 5 pairs with 18, and column 0 with
            // 23.
            if (edMirror) edCells[y * 24 + (23 - x)] = v;
            edDirty = true;
        }

        private void EdFill(int x, int y, byte v)
        {
            // There is no bounds check here, so x and y must already lie inside the 24 by 24 grid.
            byte from = edCells[y * 24 + x];
            // Filling with the colour already present returns at once; without this the loop would
            // recolour cells to the same value and push their neighbours forever.
            if (from == v) return;
            var stack = new Stack<int>();
            stack.Push(y * 24 + x);
            // Iterative four-way flood fill with an explicit stack; a cell can be pushed several
            // times, and the check below skips it once it has been recoloured.
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                if (edCells[i] != from) continue;
                edCells[i] = v;
                int ix = i % 24, iy = i / 24;
                if (ix > 0) stack.Push(i - 1);
                if (ix < 23) stack.Push(i + 1);
                if (iy > 0) stack.Push(i - 24);
                if (iy < 23) stack.Push(i + 24);
            }
            // The mirrored start is filled from whatever colour is found there, which can differ
            // from the original; the recursive call mirrors back to x, whose cell already equals
            // v, so it stops after one level.
            if (edMirror)
            {
                int mx = 23 - x;
                if (edCells[y * 24 + mx] != v) EdFill(mx, y, v);
            }
            edDirty = true;
        }

        // Aplica o pincel num ponto da grade: desenha/apaga, balde ou conta-gotas.
        private void EdApply(int x, int y, bool erase)
        {
            // Erasing always uses tool 1 whatever tool is selected; the tools are 0 pen, 1 eraser,
            // 2 bucket and 3 eyedropper.
            int tool = erase ? 1 : edTool;
            if (tool == 3) // conta-gotas
            {
                byte under = edCells[y * 24 + x];
                // Picking an empty cell (0) changes nothing; picking a colour selects it and
                // switches back to the pen.
                if (under != 0) { edColor = under; edTool = 0; }
                return;
            }
            if (tool == 2) { EdFill(x, y, (byte)edColor); return; } // balde
            // No undo snapshot is taken here.
            EdSet(x, y, tool == 1 ? (byte)0 : (byte)edColor);
        }

        private void SaveEmblemEditor()
        {
            // An all-empty grid saves as an empty string, which leads Badge to the preset.
            string data = GuildEmblem.IsEmpty(edCells) ? "" : GuildEmblem.Encode(edCells, edPal);
            if (edForFound)
            {
                gEmblemData = data;
                gEmblem = edPreset;
                // For founding, colours are kept as palette indices, so each RGB value is searched
                // in GuildPalette; a colour not found leaves the old index in place.
                int ca = Array.FindIndex(GuildPalette, c => ToRGB(c) == edColA);
                int cb = Array.FindIndex(GuildPalette, c => ToRGB(c) == edColB);
                if (ca >= 0) gColA = ca;
                if (cb >= 0) gColB = cb;
            }
            else if (myGuild != null)
            {
                int emb = edPreset, ca = edColA, cb = edColB;
                // If myGuild.extServer is false, the method returns before the editor closes, so
                // nothing is sent, saved or announced.
                if (WorldNet.Online)
                {
                    // Servidor velho não aceita o campo novo.
                    if (!myGuild.extServer) { GuildMsg("O servidor ainda não aceita brasões desenhados."); return; }
                    // Request 49 writes the preset as one byte, then both colours and the art
                    // string, in that order.
                    WorldNet.I.SendSocial(49, w => { w.Write((byte)emb); w.Write(ca); w.Write(cb); w.Write(data); });
                }
                else
                {
                    // Offline, the fields go into the local save, which is written, and the guild
                    // is reloaded from it.
                    Save.guildEmblem = emb;
                    Save.guildColA = ca;
                    Save.guildColB = cb;
                    Save.guildEmblemData = data;
                    WorldSave.Save();
                    LoadOfflineGuild();
                }
                // The confirmation is added in both branches, without waiting for any server
                // reply.
                AddChat("Guilda", "Brasão da guilda atualizado.", GuildCol);
            }
            // Closing and the sound also run for a founding draft, which is only kept locally
            // here.
            emblemEdOpen = false;
            Sfx.Play(Snd.Coin, 0.5f, 1.3f, 0f);
        }

        private void BuildGuildBoardProp(Transform parent, Vector3 pos, Vector3 face)
        {
            // Builds a guild board at pos facing along face, and registers its transform in
            // guildBoardSpots.
            var root = new GameObject("QuadroDeGuildas");
            root.transform.SetParent(parent, true);
            root.transform.position = pos;
            root.transform.rotation = Quaternion.LookRotation(face);
            Transform g = root.transform;
            // Destroyed boards compare equal to null in Unity, so this pruning keeps dead
            // transforms from piling up in the list.
            guildBoardSpots.RemoveAll(t => t == null);
            guildBoardSpots.Add(g);
            // Floating marker 5.2 units above the base, with a gold outline, navy face and cyan
            // core, spun 60 degrees per second about Y while bobbing.
            Transform top = VoxelFactory.Pivot(g, new Vector3(0f, 5.2f, 0f), "Marcador");
            VoxelFactory.Cube(top, Vector3.zero, new Vector3(1.1f, 0.95f, 0.14f), VoxelFactory.Hex("d4ad3a"), true, false, false);
            VoxelFactory.Cube(top, new Vector3(0f, -0.62f, 0f), new Vector3(0.7f, 0.3f, 0.14f), VoxelFactory.Hex("d4ad3a"), true, false, false);
            VoxelFactory.Cube(top, new Vector3(0f, -0.86f, 0f), new Vector3(0.3f, 0.2f, 0.14f), VoxelFactory.Hex("d4ad3a"), true, false, false);
            VoxelFactory.Cube(top, new Vector3(0f, -0.1f, 0f), new Vector3(0.8f, 0.9f, 0.18f), VoxelFactory.Hex("2d3561"), true, false, false);
            VoxelFactory.Cube(top, new Vector3(0f, -0.1f, 0f), new Vector3(0.3f, 0.3f, 0.22f), VoxelFactory.Hex("63e6ff"), true, false, false);
            var spin = top.gameObject.AddComponent<Spinner>();
            spin.speed = new Vector3(0f, 60f, 0f);
            spin.bobAmount = 0.2f;
            spin.bobSpeed = 2f;
            ShrineBeam.Create(g, pos + Vector3.up * 3.6f, important: true, height: 22f, new Color32(138, 216, 255, 255), radius: 0.4f);

            var brasa = VoxelFactory.Hex("4a3124");
            var ch = VoxelFactory.Hex("8a6040");
            var cl = VoxelFactory.Hex("9c7048");
            var stone = VoxelFactory.Hex("6f7480");
            var gold = VoxelFactory.Hex("d4ad3a");
            var navy = VoxelFactory.Hex("2d3561");
            // Two posts at x = -1.78 and +1.78, each with a stone foot and a gold cap.
            for (int s = -1; s <= 1; s += 2)
            {
                VoxelFactory.Cube(g, new Vector3(s * 1.78f, 1.5f, 0f), new Vector3(0.26f, 3f, 0.26f), brasa, false, false, true);
                VoxelFactory.Cube(g, new Vector3(s * 1.78f, 0.14f, 0f), new Vector3(0.46f, 0.28f, 0.46f), stone, false, false, true);
                VoxelFactory.Cube(g, new Vector3(s * 1.78f, 3.02f, 0f), new Vector3(0.34f, 0.1f, 0.34f), gold, false, false, true);
            }
            // Four planks 0.45 tall centred from y 1.225 upward, alternating two colours; the
            // lines below fall on their joins at 1.45, 1.9 and 2.35.
            for (int i = 0; i < 4; i++)
            {
                VoxelFactory.Cube(g, new Vector3(0f, 1.225f + i * 0.45f, 0f), new Vector3(3.3f, 0.45f, 0.14f), (i & 1) == 0 ? ch : cl, false, false, true);
            }
            for (int ln = 1; ln < 4; ln++)
            {
                VoxelFactory.Cube(g, new Vector3(0f, 1f + ln * 0.45f, 0.07f), new Vector3(3.3f, 0.025f, 0.02f), brasa, false, false, false);
            }
            // Lower and upper frame rails, a two-layer navy roof, gold trim and a crystal on top.
            VoxelFactory.Cube(g, new Vector3(0f, 0.94f, 0.04f), new Vector3(3.5f, 0.14f, 0.24f), brasa, false, false, true);
            VoxelFactory.Cube(g, new Vector3(0f, 2.86f, 0.04f), new Vector3(3.5f, 0.14f, 0.24f), brasa, false, false, true);
            VoxelFactory.Cube(g, new Vector3(0f, 3.02f, 0f), new Vector3(4.1f, 0.16f, 0.72f), navy, false, false, true);
            VoxelFactory.Cube(g, new Vector3(0f, 3.13f, 0f), new Vector3(3.5f, 0.1f, 0.5f), navy, false, false, true);
            VoxelFactory.Cube(g, new Vector3(0f, 2.94f, 0.37f), new Vector3(4.12f, 0.05f, 0.03f), gold, false, false, false);
            VoxelFactory.Cube(g, new Vector3(0f, 3.48f, 0f), new Vector3(0.34f, 0.56f, 0.34f), VoxelFactory.Hex("63e6ff"), true, false, true);
            VoxelFactory.Cube(g, new Vector3(0f, 3.48f, 0f), new Vector3(0.48f, 0.16f, 0.48f), VoxelFactory.Hex("bff6ff"), true, false, true);
            // Small shield emblem on its own pivot near the top of the board.
            Transform pivot = VoxelFactory.Pivot(g, new Vector3(0f, 2.58f, 0.13f), "escudo");
            VoxelFactory.Cube(pivot, new Vector3(0f, 0.02f, 0f), new Vector3(0.46f, 0.36f, 0.05f), gold, false, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, -0.2f, 0f), new Vector3(0.3f, 0.1f, 0.05f), gold, false, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, -0.27f, 0f), new Vector3(0.14f, 0.06f, 0.05f), gold, false, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, 0.02f, 0.02f), new Vector3(0.38f, 0.28f, 0.03f), navy, true, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, -0.17f, 0.02f), new Vector3(0.22f, 0.1f, 0.03f), navy, true, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, -0.02f, 0.035f), new Vector3(0.05f, 0.28f, 0.02f), gold, true, false, false);
            VoxelFactory.Cube(pivot, new Vector3(0f, 0.04f, 0.035f), new Vector3(0.22f, 0.05f, 0.02f), gold, true, false, false);

            Color[] wall = { VoxelFactory.Hex("b8352f"), VoxelFactory.Hex("2f6fb8"), VoxelFactory.Hex("3f9a4a"), VoxelFactory.Hex("7b4ab8"), VoxelFactory.Hex("c98a1e"), VoxelFactory.Hex("2a8f8f") };
            Color[] door = { VoxelFactory.Hex("f3e9cf"), VoxelFactory.Hex("ead8ac"), VoxelFactory.Hex("efe2bd") };
            Color brass = VoxelFactory.Hex("5a4632");
            // Each Vector4 describes one notice: x and y are its centre on the board, z its width
            // and w its height; tilt gives each notice's roll in degrees and needs at least as
            // many entries as ex.
            Vector4[] ex = { new Vector4(-1.12f, 1.96f, 0.62f, 0.66f), new Vector4(-0.4f, 1.86f, 0.5f, 0.6f),
                new Vector4(0.56f, 1.92f, 0.62f, 0.56f), new Vector4(1.24f, 1.82f, 0.46f, 0.64f),
                new Vector4(-0.84f, 1.32f, 0.7f, 0.5f), new Vector4(0.06f, 1.3f, 0.56f, 0.52f),
                new Vector4(0.98f, 1.3f, 0.6f, 0.46f) };
            float[] tilt = { -5f, 3f, -2f, 6f, 2f, -6f, 4f };
            for (int li = 0; li < ex.Length; li++)
            {
                Vector4 e = ex[li];
                float wd = e.z, hd = e.w;
                // Each notice sits 0.004 further forward than the one before, so overlapping
                // notices lie at distinct depths.
                Transform bd = VoxelFactory.Pivot(g, new Vector3(e.x, e.y, 0.08f + li * 0.004f), "aviso");
                bd.localRotation = Quaternion.Euler(0f, 0f, tilt[li]);

                // Paper cycles through three shades and the band through six colours by index.
                Color board = door[li % door.Length];
                VoxelFactory.Cube(bd, Vector3.zero, new Vector3(wd, hd, 0.016f), board, true, false, false);
                VoxelFactory.Cube(bd, new Vector3(wd * 0.5f - 0.05f, -hd * 0.5f + 0.05f, 0.01f), new Vector3(0.1f, 0.1f, 0.006f), Color.Lerp(board, brass, 0.25f), true, false, false);
                Color band = wall[li % wall.Length];
                VoxelFactory.Cube(bd, new Vector3(0f, hd * 0.5f - 0.1f, 0.01f), new Vector3(wd * 0.78f, 0.08f, 0.006f), band, true, false, false);
                // Notices taller than 0.58 get four text lines, others three. The first notice
                // (0.62 by 0.66) gets lines of 0.72, 0.60 and 0.72 times wd and a last line of
                // 0.45 times wd, all starting at -0.36 wd.
                int spanks = hd > 0.58f ? 4 : 3;
                for (int r = 0; r < spanks; r++)
                {
                    float rw = wd * (r == spanks - 1 ? 0.45f : 0.72f - r % 2 * 0.12f);
                    VoxelFactory.Cube(bd, new Vector3(-wd * 0.36f + rw * 0.5f, hd * 0.5f - 0.22f - r * 0.085f, 0.01f), new Vector3(rw, 0.028f, 0.006f), brass, true, false, false);
                }
                // The pin is red on even indices and gold on odd ones.
                VoxelFactory.Cube(bd, new Vector3(0f, hd * 0.5f - 0.03f, 0.016f), new Vector3(0.05f, 0.05f, 0.03f), (li & 1) == 0 ? VoxelFactory.Hex("c0392b") : gold, true, false, false);
                // Every notice gets a seal except indices 1 and 4.
                if (li % 3 != 1)
                {
                    VoxelFactory.Cube(bd, new Vector3(wd * 0.26f, -hd * 0.5f + 0.12f, 0.012f), new Vector3(0.11f, 0.11f, 0.01f), Color.Lerp(band, Color.black, 0.2f), true, false, false);
                    VoxelFactory.Cube(bd, new Vector3(wd * 0.26f, -hd * 0.5f + 0.12f, 0.018f), new Vector3(0.05f, 0.05f, 0.006f), Color.Lerp(band, Color.white, 0.35f), true, false, false);
                }
            }
        }
    }
}
