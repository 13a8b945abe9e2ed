/*
 * Supplies the karaoke song list and a note chart for each song and difficulty. The list is built
 * on the first read of SongNames or SongFiles: first the fixed titles and ids, then the other
 * chart assets in Resources/KaraokeCharts, so a song's index matches in both arrays. Get tries the
 * chart file, then onset analysis of the audio, then a seeded pattern, and caches the result.
 * Stars rates a song from its hard chart. All caches are static and never cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SelvaNex {
// Acervo de músicas do karaokê. O mapa vem de Resources/KaraokeCharts; sem
// mapa, o ritmo é DETECTADO no áudio (energia rápida vs média, pico de
// onset, tempo por autocorrelação); sem áudio, cai num padrão de reserva.
public static class KaraokeChart {
    /// <summary>
    /// Paired by index with BaseFiles, so the two arrays must keep the same length and order.
    /// </summary>
    static readonly string[] BaseNames = {
        "Out of Breath", "Horizon of Hope", "March of a New Dawn", "Fields of Valor",
        "Voyage of the Flute", "Boss Battle", "Dungeon Echoes", "Frozen Battlefield",
        "Roaring Thunder", "Âmbar Desert", "Forest Field", "Swamp of Peril",
        "The Bard's Toast", "Blue Pulse (Koerai)", "Frenetic Cascade", "Hold On, Let Him Cook",
        "Higher Grounds", "La Espada de Acero", "La Virtud", "Windsweep Lullaby", "Himmelstor's Chorus",
        "Lumenrael's Ancient Trees",
        "Ancient Kingdom", "What Was Left of the Past", "Reckless Temptation",
        "This is My Battle to Fight", "Expeditioners of Hope", "Expedition of Hope",
        "Dungeon Struggle", "Colossus Awakens", "Through Dust and Honor",
        "Alps Island", "The Primordial Call", "Purified by the Wind",
    };
    static readonly string[] BaseFiles = {
        "OutOfBreath", "HorizonOfHope", "MarchOfANewDawn", "FieldsOfValor",
        "VoyageOfTheFlute", "BossBattle", "DungeonEchoes", "FrozenBattlefield",
        "RoaringThunder", "AmbarDesert", "ForestField", "SwampOfPeril",
        "TavernToast", "koerai_blue_pulse", "Frenetic_Cascade", "HoldOnLetHimCook",
        "HigherGrounds", "LaEspadaDeAcero", "LaVirtud", "windsweep_lullaby", "HimmelstorsChorus",
        "TheSunbornGrace",
        "AncientKingdom", "WhatWasLeftOfThePast", "RecklessTemptation",
        "ThisIsMyBattle", "ExpeditionersOfHope", "ExpeditionOfHope",
        "DungeonStruggle", "ColossusAwakens", "ThroughDustAndHonor",
        "AlpsIsland", "ThePrimordialCall", "PurifiedByTheWind",
    };
    /// <summary>
    /// The index equals the diff value written as the first field of each chart line.
    /// </summary>
    public static readonly string[] DiffNames = { "Fácil", "Normal", "Difícil" };

    /// <summary>
    /// Keyed as song_diff, with _d appended for drums. Get hands the stored list itself to callers.
    /// </summary>
    static readonly Dictionary<string, List<KNote>> cache = new Dictionary<string, List<KNote>>();
    static readonly Dictionary<int, AudioClip> clips = new Dictionary<int, AudioClip>();

    // Retorna o número de estrelinhas (1–5) da música, derivado da densidade de
    // notas + BPM (número de notas / duração). Calculado uma vez e guardado.
    static readonly Dictionary<int,int> stars = new Dictionary<int,int>();
    /// <summary>
    /// Rates the hard chart (diff 2). With no chart or 20 notes or fewer, r stays 5.8, which gives
    /// 2 stars. The result is cached under the unclamped song index.
    /// </summary>
    public static int Stars(int song){
        int s; if(stars.TryGetValue(song,out s)) return s;
        float r=5.8f; var base2=FromFile(song,2,false);
        if(base2!=null && base2.Count>20){
            // Collects distinct note times: a note within 1 ms of the last kept time, such as a
            // chord note, counts once. FromFile has already sorted the notes.
            List<float> t=new List<float>(); foreach(var n in base2) if(t.Count==0||n.t-t[t.Count-1]>1e-3f) t.Add(n.t);
            float dur=Mathf.Max(30f,t[t.Count-1]-t[0]);
            int bursts=0; for(int i=1;i<t.Count;i++) if(t[i]-t[i-1]<0.1f) bursts++;
            float bpmHint=120f;
            var bar=Resources.Load<TextAsset>("KaraokeCharts/"+SongFiles[Mathf.Clamp(song,0,SongFiles.Length-1)]);
            // The bpm value is read up to the next space or line break. If there is none, e is -1, the
            // length clamps to 0, the parse fails and the hint becomes 0, which then clamps to 60.
            if(bar!=null){int p=bar.text.IndexOf("bpm=");
                if(p>=0){int e=bar.text.IndexOfAny(new[]{' ','\t','\r','\n'},p);
                    float.TryParse(bar.text.Substring(p+4,Mathf.Max(0,e-p-4)),
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,out bpmHint);}}
            // Notes per second, plus five times the share of gaps under 0.1 s, plus a tempo term.
            // Example: 1200 times over 200 s gives 6, 300 bursts in 1199 gaps gives 1.25, and bpm
            // 150 gives 1. So r is 8.25 and stars = round(3.61) + 1 = 5.
            r=t.Count/dur + 5f*bursts/Mathf.Max(1,t.Count-1) + (Mathf.Clamp(bpmHint,60f,200f)-120f)/30f;
        }
        s=Mathf.Clamp(Mathf.RoundToInt((r-5f)/0.9f)+1,1,5);
        stars[song]=s; return s;
    }
    public static string[] SongNames { get { Build(); return names; } }
    public static string[] SongFiles { get { Build(); return files; } }
    // Fica fora do menu: a música não some do projeto, só não aparece na lista.
    public static bool Hidden(int i){ var f=SongFiles; return i>=0 && i<f.Length && f[i]=="HoldOnLetHimCook"; }
    /// <summary>
    /// Each call re-runs Hidden over the whole list.
    /// </summary>
    public static int VisibleCount { get { int n=0; for(int i=0;i<SongFiles.Length;i++) if(!Hidden(i)) n++; return n; } }
    static string[] names, files;

    // Acha, sozinho, todo mapa que a pasta Resources/KaraokeCharts tem e
    // ainda não está na lista, e o acrescenta.
    static void Build() {
        // names doubles as the built flag, so the folder scan runs only once.
        if (names != null) return;
        var n = new List<string>(BaseNames);
        var f = new List<string>(BaseFiles);
        // Títulos vêm do CABEÇALHO dos próprios charts (title=); sem ele,
        // o nome sai do próprio id.
        var extra = new List<KeyValuePair<string, string>>(); // (id, nome)
        foreach (var ta in Resources.LoadAll<TextAsset>("KaraokeCharts")) {
            if (ta == null) continue;
            string id = ta.name;
            // Skips drum companions, ids already listed and the id aura_farming.
            if (id.EndsWith("_drums") || f.Contains(id)) continue;
            if (id == "aura_farming") continue;
            bool seen = false;
            // An id met twice is kept once.
            foreach (var k in extra) if (k.Key == id) { seen = true; break; }
            if (seen) continue;
            string title = null;
            // Only the first 300 characters are searched. The title runs to the end of its line,
            // and Trim drops a trailing carriage return.
            string head = ta.text.Length > 300 ? ta.text.Substring(0, 300) : ta.text;
            int ti = head.IndexOf("title=");
            if (ti >= 0) { int e = head.IndexOf('\n', ti); title = head.Substring(ti + 6,
                (e < 0 ? head.Length : e) - ti - 6).Trim(); }
            extra.Add(new KeyValuePair<string,string>(
                id, string.IsNullOrEmpty(title) ? Pretty(id) : title));
        }
        // Extras are sorted by id and appended after the base list. So base indices never shift,
        // and extra indices don't depend on load order.
        extra.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
        foreach (var e in extra) { f.Add(e.Key); n.Add(e.Value); }
        names = n.ToArray(); files = f.ToArray();
    }

    // "aura_farming" -> "Aura Farming", "ForestField" ->
    // "Forest Field", pro título ficar bonito mesmo desconhecido.
    static string Pretty(string id) {
        // Underscores and hyphens become spaces and runs of spaces collapse. A capital after a
        // lower-case letter gets a space before it, and each word's first letter is upper-cased,
        // so "swamp-of_peril" becomes "Swamp Of Peril".
        var o = new System.Text.StringBuilder();
        char prev = ' ';
        foreach (char ch in id) {
            char c = ch == '_' || ch == '-' ? ' ' : ch;
            if (c != ' ' && char.IsUpper(c) && char.IsLower(prev)) o.Append(' ');
            if (c != ' ' || prev != ' ') o.Append(prev == ' ' ? char.ToUpperInvariant(c) : c);
            prev = c;
        }
        return o.ToString().Trim();
    }

    /// <summary>
    /// Loads by clamped index and caches the clip. A missing clip is stored as null and loaded
    /// again on the next call.
    /// </summary>
    public static AudioClip Clip(int song) {
        song = Mathf.Clamp(song, 0, SongFiles.Length - 1);
        if (clips.TryGetValue(song, out var c) && c != null) return c;
        c = Resources.Load<AudioClip>("Music/" + SongFiles[song]);
        clips[song] = c;
        return c;
    }

    /// <summary>
    /// If the chart gives under 20 notes, analysis runs only on DecompressOnLoad clips. If that
    /// also gives under 20, the seeded pattern is used, with 120 s when there is no clip. Whatever
    /// comes out is cached, so each key is built once.
    /// </summary>
    public static List<KNote> Get(int song, int diff, bool drums = false) {
        string key = song + "_" + diff + (drums ? "_d" : "");
        if (cache.TryGetValue(key, out var c)) return c;
        c = FromFile(song, diff, drums);
        var clip = Clip(song);
        if (c == null || c.Count < 20) {
            if (clip != null && clip.loadType == AudioClipLoadType.DecompressOnLoad)
                c = Analyze(clip, diff, song);
        }
        if (c == null || c.Count < 20)
            c = Fallback(clip != null ? clip.length : 120f, diff, song);
        cache[key] = c;
        return c;
    }

    /// <summary>
    /// Each line reads "diff time lane", separated by single spaces. Lines under five characters or
    /// starting with # are skipped, and lanes are clamped to 0..3. A file with no matching lines
    /// gives an empty list, not null.
    /// </summary>
    static List<KNote> FromFile(int song, int diff, bool drums) {
        var ta = Resources.Load<TextAsset>("KaraokeCharts/" + SongFiles[Mathf.Clamp(song, 0, SongFiles.Length - 1)] + (drums ? "_drums" : ""));
        if (ta == null) return null;
        var outp = new List<KNote>();
        var inv = CultureInfo.InvariantCulture;
        foreach (var line in ta.text.Split('\n')) {
            if (line.Length < 5 || line[0] == '#') continue;
            var parts = line.Trim().Split(' ');
            if (parts.Length < 3 || parts[0] != diff.ToString()) continue;
            if (float.TryParse(parts[1], NumberStyles.Float, inv, out float t)
                && int.TryParse(parts[2], out int l))
                outp.Add(new KNote { t = t, lane = Mathf.Clamp(l, 0, 3) });
        }
        outp.Sort((a, b) => a.t.CompareTo(b.t));
        return outp;
    }

    /// <summary>
    /// Mixes channels to mono and splits the samples into hops of 1024. eF is each hop's mean
    /// square level, and eS is the mean square of the sample-to-sample difference, which rises on
    /// sharp attacks. Blocks of 65536 are read into one reused buffer, and a final block shorter
    /// than one hop is dropped. Any exception is logged and gives null.
    /// </summary>
    static List<KNote> Analyze(AudioClip clip, int diff, int song) {
        try {
            if (clip.loadState != AudioDataLoadState.Loaded) clip.LoadAudioData();
            int ch = Mathf.Max(1, clip.channels), rate = clip.frequency, n = clip.samples;
            if (n <= 0 || rate <= 0) return null;
            int hop = 1024, count = n / hop;
            var eF = new float[count]; // energia rápida (janela curta)
            var eS = new float[count]; // energia da derivada (janela média)
            const int chunk = 65536;
            var data = new float[chunk * ch];
            float prev = 0f;
            int fi = 0;
            for (int pos = 0; pos < n && fi < count; pos += chunk) {
                int got = Mathf.Min(chunk, n - pos);
                if (got < hop) break;
                var part = got == chunk ? data : new float[got * ch];
                if (!clip.GetData(part, pos)) return null;
                for (int i = 0; i + hop <= got && fi < count; i += hop, fi++) {
                    float s0 = 0f, s1 = 0f;
                    for (int j = 0; j < hop; j++) {
                        float m=0f; for(int c=0;c<ch;c++) m+=part[(i+j)*ch+c]; m/=ch;
                        s0 += m * m;
                        // prev carries across hops and blocks, so the difference stays continuous.
                        float dd = m - prev; s1 += dd * dd; prev = m;
                    }
                    eF[fi] = s0 / hop; eS[fi] = s1 / hop;
                }
            }
            count = fi;
            // Below 200 hops (about 4.6 s at 44.1 kHz) analysis returns null.
            if (count < 200) return null;
            float hopsPerSec = rate / (float)hop;
            var flux = new float[count];
            float mx = 0f, sum = 0f;
            // Flux is how far eS + 0.3 eF rises above its mean over the previous eight hops,
            // floored at 0.
            for (int i = 1; i < count; i++) {
                float lo = 0f; int cnt = 0;
                for (int k = Mathf.Max(0, i - 8); k < i; k++) { lo += eS[k] + eF[k] * 0.3f; cnt++; }
                lo /= Mathf.Max(1, cnt);
                flux[i] = Mathf.Max(0f, eS[i] + eF[i] * 0.3f - lo);
                mx = Mathf.Max(mx, flux[i]); sum += flux[i];
            }
            // A silent or flat clip has no peaks, so analysis gives up.
            if (mx <= 1e-7f) return null;

            // tempo: autocorrelação do fluxo no primeiro minuto
            int lag0 = Mathf.RoundToInt(hopsPerSec * 0.33f);
            int lag1 = Mathf.RoundToInt(hopsPerSec * 1.0f);
            float best = -1f; int bestLag = Mathf.RoundToInt(hopsPerSec * 0.5f);
            int lim = Mathf.Min(count, Mathf.RoundToInt(hopsPerSec * 60f));
            for (int L = lag0; L <= lag1; L++) {
                float s = 0f;
                for (int i = L; i < lim; i++) s += flux[i] * flux[i - L];
                if (s > best) { best = s; bestLag = L; }
            }
            // The beat is folded into 0.36 to 0.75 s by halving or doubling. For example, 0.93 s
            // becomes 0.465 s and 0.3 s becomes 0.6 s.
            float beat = bestLag / hopsPerSec;
            while (beat > 0.75f) beat *= 0.5f;
            while (beat < 0.36f) beat *= 2f;
            // passo da grade por dificuldade: fácil = batida, normal = 1/2, difícil = 1/4
            float step = diff == 0 ? beat : diff == 1 ? beat * 0.5f : beat * 0.25f;

            // gate is the minimum time between kept notes. mult scales the local mean flux that a
            // peak must beat.
            float gate = diff == 0 ? 0.42f : diff == 1 ? 0.26f : 0.16f;
            float mult = diff == 0 ? 2.2f : diff == 1 ? 1.5f : 1.05f;
            // fase do grid: máximo de fluxo sincronizado
            float bestPh = 0f, bestPs = -1f;
            // Tries eight phase offsets across one beat and keeps the one whose grid collects the
            // most flux in the first 60 s.
            for (int pi = 0; pi < 8; pi++) {
                float phi = pi * beat / 8f, s2 = 0f;
                for (float tb = phi; tb < Mathf.Min(count / hopsPerSec, 60f); tb += beat) {
                    int ii = Mathf.RoundToInt(tb * hopsPerSec);
                    if (ii > 0 && ii < count) s2 += flux[ii];
                }
                if (s2 > bestPs) { bestPs = s2; bestPh = phi; }
            }
            var outp = new List<KNote>();
            float last = -9f; int prevLane = -1, streak = 0;
            // Seeded by song and difficulty, so the same clip always yields the same chart.
            var rng = new System.Random(song * 131 + diff);
            // A candidate must come after 1.6 s, be a local flux maximum, and exceed mult times
            // the mean of the surrounding 40 hops plus 2% of the peak flux.
            for (int i = 2; i < count - 2; i++) {
                float t = i / hopsPerSec;
                if (t < 1.6f) continue; // intro silenciosa
                if (flux[i] < flux[i - 1] || flux[i] < flux[i + 1]) continue;
                float sum5 = 0f; int n5 = 0;
                for (int k = Mathf.Max(0, i - 20); k < Mathf.Min(count, i + 20); k++) { sum5 += flux[k]; n5++; }
                sum5 /= Mathf.Max(1, n5);
                if (flux[i] < sum5 * mult + mx * 0.02f) continue;
                // Snaps to the grid only within 25 ms. Example: step 0.25, phase 0.1 and t = 2.37
                // give 2.27 / 0.25 = 9.08, rounded to 9, so tn = 2.35.
                float tn = bestPh + Mathf.Round((t - bestPh) / step) * step;
                if (Mathf.Abs(tn - t) > 0.025f) tn = t;
                if (tn - last < gate - 1e-3f) continue;
                // raia pelo brilho do ataque (energia da derivada vs total);
                // 3 repetidas seguidas forçam troca de raia
                int ln = Mathf.Clamp(Mathf.FloorToInt(Mathf.Pow(Mathf.Clamp01(
                    eS[i] / Mathf.Max(1e-7f, eF[i] + eS[i]) * 3.2f), 0.7f) * 4f), 0, 3);
                // streak counts repeats after a lane's first note, so the fourth note in a row
                // moves 1 to 3 lanes away and never lands on the same lane.
                if (ln == prevLane) { if (++streak >= 3) { ln = (ln + 1 + rng.Next(3)) % 4; streak = 0; } }
                else streak = 0;
                outp.Add(new KNote { t = tn, lane = ln });
                // acorde nos picos fortes (difícil)
                if (diff == 2 && flux[i] > mx * 0.55f && rng.NextDouble() < 0.5)
                    outp.Add(new KNote { t = tn, lane = (ln + 2) % 4 });
                // The chord note shares tn, and last and prevLane only track the main note.
                last = tn; prevLane = ln;
            }
            return outp;
        }
        catch (Exception e) { Debug.LogWarning("[Quarovia] ritmo do karaokê: " + e.Message); return null; }
    }

    // reserva: padrões de 4 notas, sorteados a cada 16 passos
    static List<KNote> Fallback(float length, int diff, int song) {
        // With a fixed 0.5 s beat, this steps from 2 s to one second before the end and draws a
        // new pattern every 16 steps. Every fourth step always gets a note, and other steps get
        // one with probability gate. On easy, a 120 s clip walks about 234 steps.
        var rng = new System.Random(song * 977 + diff * 31);
        var n = new List<KNote>();
        float beat = 0.5f;
        float step = diff == 0 ? beat : diff == 1 ? beat * 0.5f : beat * 0.25f;
        var pat = new[] { new[] { 0, 1, 2, 1 }, new[] { 0, 2, 1, 3 }, new[] { 3, 2, 1, 0 }, new[] { 0, 0, 2, 2 }, new[] { 1, 3, 1, 2 } };
        int i = 0; var cur = pat[0];
        for (float t = 2f; t < length - 1f; t += step, i++) {
            if (i % 16 == 0) cur = pat[rng.Next(pat.Length)];
            double gate = diff == 0 ? 0.55 : diff == 1 ? 0.6 : 0.62;
            int l = cur[i % cur.Length];
            if (i % 4 == 0 || rng.NextDouble() < gate) n.Add(new KNote { t = t, lane = l });
        }
        return n;
    }
}
}
