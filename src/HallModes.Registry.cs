/*
 * Holds the Hall's catalogue of game modes and the registry of which ones the running game
 * supports. Build creates one HallModeInfo per mode, with colours, player limits and the option
 * lists offered in rooms, and stores them in All. Three parallel arrays of the same length then
 * hold, per numeric HallModeId, the registered IHallMode, its released flag and an optional
 * cleanup callback. Register fills those arrays, and Available and AvailableCount combine them
 * with the GM check to decide which modes can be offered. Room settings travel as a
 * "key=value;..." string read back by Opt and OptInt, and FromCode turns a room's one-letter code
 * back into an id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Lista central dos modos do Salão.</summary>
    public static class HallModes
    {
        /// <summary>
        /// Must stay the first field: static initializers run in text order, and the arrays below
        /// take their length from All.Length, so moving it down would throw during type
        /// initialization.
        /// </summary>
        public static readonly HallModeInfo[] All = Build();
        private static readonly IHallMode[] modes = new IHallMode[All.Length];
        private static readonly bool[] released = NewReleased();
        private static readonly System.Action[] cleanups = new System.Action[All.Length];

        /// <summary>O espaço para novos modos. Substituir o anúncio pelo módulo completo só exige Register.</summary>
        public static void Register(IHallMode mode, bool available, string displayName = null, System.Action cleanup = null)
        {
            if (mode == null) return;
            // Ids past either end are clamped rather than rejected, so with seven entries a
            // numeric id of 9 lands on index 6 and overwrites that slot.
            int index = Mathf.Clamp((int)mode.Id, 0, modes.Length - 1);
            modes[index] = mode;
            // Replaced on every call, so registering again without a cleanup clears the earlier
            // callback.
            cleanups[index] = cleanup;
            // Trabalho em andamento segue exclusivo para GM; anúncios/lançamento programado continuam possíveis.
            released[index] = mode.Id == HallModeId.Arena || available;
            // A null or empty displayName keeps the name set by Build.
            if (!string.IsNullOrEmpty(displayName)) SetName(mode.Id, displayName);
        }

        /// <summary>
        /// Null until the mode has been registered.
        /// </summary>
        public static IHallMode Mode(HallModeId id) => modes[Mathf.Clamp((int)id, 0, modes.Length - 1)];
        public static void Cleanup(HallModeId id)
        {
            var cleanup = cleanups[Mathf.Clamp((int)id, 0, cleanups.Length - 1)];
            // Exceptions from the callback are logged and swallowed, so a failing cleanup does not
            // stop the caller.
            if (cleanup != null)
                try { cleanup(); } catch (System.Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>
        /// Needs both a live connection and GM status, so offline no player sees unreleased modes.
        /// </summary>
        public static bool GmUnlocked => WorldNet.Online && WorldNet.IsGM;

        /// <summary>Verdadeiro quando o jogo tem o módulo e o desenvolvedor já liberou.</summary>
        public static bool Available(HallModeId id)
        {
            int index = Mathf.Clamp((int)id, 0, modes.Length - 1);
            // The released flag alone is not enough: without a registered module the mode is
            // hidden even from a GM.
            return modes[index] != null && (released[index] || GmUnlocked);
        }

        public static int AvailableCount()
        {
            // Read once, so the whole count uses a single GM state.
            bool gm = GmUnlocked;
            int count = 0;
            for (int i = 0; i < modes.Length; i++)
                if (modes[i] != null && (released[i] || gm)) count++;
            return count;
        }

        private static HallModeInfo[] Build()
        {
            // Arena lists its random map ("-1") last, so the default index 0 picks the first
            // arcade map, while the other modes put the random entry first and default to it.
            var arena = new HallModeInfo { id=HallModeId.Arena, code='A', name="Arena", tab="Arena", tagline="Duelos PvP voxel: 1x1 e 2x2",
                color=new Color(1, 0.36f, 0.24f), color2=new Color(1, 0.62f, 0.2f), glow=new Color(1, 0.45f, 0.25f),
                minPlayers=2, maxPlayers=4, defMax=2, quickMax=2, sessionMax=4, autoBots=true, maxFromOption=0,
                options=new[]{
                    new HallOption{ key="team", label="Formato", values=new[]{"1","2"}, labels=new[]{"1x1","2x2"}, def=0, quickMatch=true },
                    new HallOption{ key="bot", label="Robôs", values=new[]{"0","1","2"}, labels=new[]{"Robôs fáceis","Robôs normais","Robôs difíceis"}, def=1, summary=false },
                    new HallOption{ key="map", label="Mapa", values=new[]{"0","1","2","3","-1"}, labels=new[]{ArenaMaps.ArcadeNames[0],ArenaMaps.ArcadeNames[1],ArenaMaps.ArcadeNames[2],ArenaMaps.ArcadeNames[3],"Aleatória"}, def=0 },
                } };

            // Prepends a random entry to the track list: with three track names, values become
            // "-1","0","1","2" and each label shifts one place to the right of its value.
            var rt = RaceMode.TrackNames;
            var trackValues = new string[rt.Length + 1]; var trackLabels = new string[rt.Length + 1];
            trackValues[0]="-1"; trackLabels[0]="Pista aleatória";
            for (int i=0;i<rt.Length;i++){ trackValues[i+1]=i.ToString(); trackLabels[i+1]=rt[i]; }
            var race = new HallModeInfo { id=HallModeId.Corrida, code='C', name="Corrida Relâmpago", tab="Corrida", tagline="Corrida com itens, de 2 a 8",
                color=new Color(0.20f,0.85f,0.95f), color2=new Color(0.15f,0.75f,0.62f), glow=new Color(0.30f,0.95f,1.00f),
                minPlayers=2, maxPlayers=8, defMax=8, quickMax=8, sessionMax=8,
                options=new[]{
                    new HallOption{ key="track", label="Pista", values=trackValues, labels=trackLabels, def=0, quickMatch=true, quickAny=0 },
                    new HallOption{ key="items", label="Itens", values=new[]{"on","off"}, labels=new[]{"Com itens","Sem itens"}, def=0 },
                    new HallOption{ key="level", label="Robôs", values=new[]{"0","1","2"}, labels=new[]{"Robôs fáceis","Robôs normais","Robôs difíceis"}, def=1, summary=false },
                    new HallOption{ key="mode", label="Tipo", values=new[]{"race"}, labels=new[]{"Corrida"}, def=0, summary=false },
                } };

            var party = new HallModeInfo { id=HallModeId.Festa, code='F', name="Festa do Tabuleiro", tab="Festa", tagline="Tabuleiro, dados e minigames",
                color=new Color(1, 0.78f, 0.25f), color2=new Color(0.62f, 0.38f, 1), glow=new Color(1, 0.82f, 0.40f),
                minPlayers=2, maxPlayers=8, defMax=4, quickMax=4, sessionMax=8,
                options=new[]{
                    new HallOption{ key="rounds", label="Rodadas", values=new[]{"10","15","20"}, labels=new[]{"10 rodadas","15 rodadas","20 rodadas"}, def=0, quickMatch=true },
                    new HallOption{ key="win", label="Vitória antecipada", values=new[]{"0","40","60","80"}, labels=new[]{"Sem vitória antecipada","Torre de 40","Torre de 60","Torre de 80"}, def=0, summary=false },
                    new HallOption{ key="map", label="Tabuleiro", values=new[]{"-1","0","1","2","3","4","5"}, labels=new[]{"Tabuleiro sorteado",PartyMode.ThemeNames[0],PartyMode.ThemeNames[1],PartyMode.ThemeNames[2],PartyMode.ThemeNames[3],PartyMode.ThemeNames[4],PartyMode.ThemeNames[5]}, def=0 },
                    new HallOption{ key="mg", label="Minigames", values=new[]{"all","classic","new"}, labels=new[]{"Todos os minigames","Minigames clássicos","Minigames novos"}, def=0, summary=false },
                } };

            // Fronte Arcano (FPS nativo).
            var mapValues = new string[6]; var mapLabels = new string[6];
            mapValues[0] = "-1"; mapLabels[0] = "Mapa aleatório";
            // Reads exactly five names, so FpsMode.MapNames needs at least five entries or Build
            // throws and the whole HallModes type fails to initialize.
            for (int i = 0; i < 5; i++) { mapValues[i + 1] = i.ToString(); mapLabels[i + 1] = FpsMode.MapNames[i]; }
            var fps = new HallModeInfo { id = HallModeId.Fps, code = 'T',
                name = "Fronte Arcano", tab = "FPS", tagline = "Tiro em primeira pessoa: equipes, todos contra todos e Corrida Armada",
                color = new Color(0.55f, 0.75f, 1f), color2 = new Color(1f, 0.45f, 0.35f), glow = new Color(0.60f, 0.85f, 1f),
                minPlayers = 2, maxPlayers = 8, defMax = 8, quickMax = 6, sessionMax = 8,
                options = new[] {
                    new HallOption{ key="game", label="Modo", values=new[]{"tdm","ffa","arms","dom"},
                        labels=new[]{"Mata-mata em equipe","Todos contra todos","Corrida Armada","Domínio do Cristal"}, def=0, quickMatch=true },
                    new HallOption{ key="map", label="Mapa", values=mapValues, labels=mapLabels, def=0, quickMatch=true, quickAny=0 },
                    new HallOption{ key="time", label="Tempo", values=new[]{"300","480","600"}, labels=new[]{"5 min","8 min","10 min"}, def=1, summary=false },
                    new HallOption{ key="bot", label="Robôs", values=new[]{"0","1","2"}, labels=new[]{"Robôs fáceis","Robôs normais","Robôs difíceis"}, def=1, summary=false },
                    new HallOption{ key="fill", label="Lotação", values=new[]{"0","6","8","10","12"},
                        labels=new[]{"Só a sala","Completar até 6","Completar até 8","Completar até 10","Completar até 12"}, def=2, summary=false },
                    new HallOption{ key="kpl", label="Abates por arma", values=new[]{"1","2"}, labels=new[]{"1 abate por arma","2 abates por arma"}, def=0, summary=false },
                } };

            // Turbo Arcano (Kart nativo).
            var kartMaps=new string[7]; var mapLabelsK=new string[7];
            // Same layout as the FPS maps, reading six entries from KartMode.TrackNames.
            kartMaps[0]="-1"; mapLabelsK[0]="Pista aleatória"; for(int i=0;i<6;i++){kartMaps[i+1]=i.ToString();mapLabelsK[i+1]=KartMode.TrackNames[i];}
            var kart=new HallModeInfo { id=HallModeId.Kart, code='K', name="Turbo Arcano",
                tab="Kart", tagline="Karts e motos mágicas, de 1 a 8", color=new Color(0.55f,0.4f,1f), color2=new Color(0.3f,0.85f,1f), glow=new Color(0.6f,0.5f,1f),
                minPlayers=2, maxPlayers=8, defMax=8, quickMax=8, sessionMax=8, options=new[]{
                new HallOption{key="mode",label="Tipo",values=new[]{"gp","race","battle"},labels=new[]{"Grande Prêmio","Corrida","Batalha"},def=0,quickMatch=true},
                new HallOption{key="cup",label="Copa",values=new[]{"0","1","2"},labels=KartMode.CupNames,def=0},
                new HallOption{key="track",label="Pista",values=kartMaps,labels=mapLabelsK,def=0,quickMatch=true,quickAny=0},
                new HallOption{key="cc",label="Velocidade",values=new[]{"0","1","2"},labels=new[]{"Brisa","Vendaval","Tempestade"},def=1},
                new HallOption{key="items",label="Itens",values=new[]{"on","off"},labels=new[]{"Com itens","Sem itens"},def=0},
                new HallOption{key="level",label="Robôs",values=new[]{"0","1","2"},labels=new[]{"Robôs fáceis","Robôs normais","Robôs difíceis"},def=1,summary=false},
            } };

            // Get, Register and Available index these entries by the numeric HallModeId, so this
            // order is what ties each info to its id; FromCode also takes the first entry whose
            // code matches.
            var result = new[] { arena, race, party, fps, kart, BannerWarMode.HallInfo(), DuelMode.HallInfo() };
            // nameAndTab receives the plain name here, the same value SetName writes later.
            foreach (var info in result) { info.upperName = info.name.ToUpperInvariant(); info.nameAndTab = info.name; }
            return result;
        }

        /// <summary>
        /// Returns the shared instance from All, so any change to it is seen by every caller.
        /// </summary>
        public static HallModeInfo Get(HallModeId id) => All[Mathf.Clamp((int)id, 0, All.Length - 1)];

        /// <summary>Atualiza o nome em tempo real; preserva as cores e opções do modo.</summary>
        public static void SetName(HallModeId id, string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            var info = Get(id);
            // Changes the object in place, so anything already holding this info shows the new
            // name.
            info.name = name;
            info.upperName = name.ToUpperInvariant();
            info.nameAndTab = name;
        }

        private static bool[] NewReleased()
        {
            var values = new bool[All.Length];
            // Index 0 starts released before any Register call, but it still needs a registered
            // module to count as available.
            values[0] = true;
            return values;
        }

        /// <summary>Resolve a letra da sala.</summary>
        public static bool FromCode(char c, out HallModeId id)
        {
            // A linear scan where the first match wins, so a duplicated code resolves to the
            // earlier entry.
            foreach (var info in All) if (info.code == c) { id = info.id; return true; }
            // An unknown code still yields Arena; callers must check the return value to tell it
            // apart from a real 'A'.
            id = HallModeId.Arena; return false;
        }

        /// <summary>Lê uma opção da string "chave=valor;..." (robustos a strings vazias/antigas).</summary>
        public static string Opt(string settings, string key, string def)
        {
            // A null or empty settings string returns the default.
            if (string.IsNullOrEmpty(settings)) return def;
            foreach (var part in settings.Split(';'))
            {
                // eq > 0 skips parts with no '=' or an empty key.
                int eq = part.IndexOf('=');
                // Keys are trimmed and compared ignoring case: for "team=2; Map = 3" and key "map"
                // the result is "3".
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), key, System.StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            // A missing key returns def, but a present key with nothing after '=' returns ""
            // instead.
            return def;
        }

        /// <summary>
        /// Passes "" as the fallback so a missing key fails the parse; "time=abc" and "time=" both
        /// give def.
        /// </summary>
        public static int OptInt(string settings, string key, int def)
            => int.TryParse(Opt(settings, key, ""), out var v) ? v : def;

        public static string RoomName(int slot)
        {
            // Builds each "Sala N" string once and reuses it on later calls; the cache gains one
            // entry for each distinct slot asked for.
            if (!roomNames.TryGetValue(slot, out string name))
                roomNames[slot] = name = "Sala " + slot;
            return name;
        }

        private static readonly Dictionary<int, string> roomNames = new();
    }
}
