using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Painel de depuração (GM): abas, relógio e clima forçados e os atalhos das ações.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- abas ----
        static readonly string[] DbgTabs = { "Personagem", "Mundo", "Cidades", "Masmorras", "Viagem", "Torre", "Tempo", "Servidor", "Equipamentos" };
        static readonly string[] DbgTabIcons = { "star", "eye", "shrine", "skull", "anchor", "crown", "flame", "party", "swords" };
        static readonly Color[] DbgTabCols = {
            new Color(1f, 0.82f, 0.4f), new Color(0.45f, 0.85f, 1f), new Color(0.55f, 0.9f, 0.5f),
            new Color(0.7f, 0.42f, 1f), new Color(0.39f, 0.69f, 1f), new Color(0.55f, 1f, 0.85f),
            new Color(1f, 0.6f, 0.3f), new Color(0.9f, 0.9f, 0.95f), new Color(1f, 0.45f, 0.6f)
        };
        static readonly string[] DbgTabSubs = {
            "nível, itens, armas, ascensão, guilda e passe",
            "Himmelstor, lugares, biomas e ilhas",
            "as cidades, a Cidade Élfica, os Alpes e as cachoeiras",
            "masmorras, raides, chefes e monstros",
            "barcos, portos, o trem e os reinos",
            "a Torre do Firmamento e os seus altares",
            "a hora do dia e o clima",
            "servidor e testes online",
            "qualquer arma ou armadura, no nível e grau escolhidos",
        };
        float debugScroll;

        static readonly CharacterType[] classes = (CharacterType[])Enum.GetValues(typeof(CharacterType));

        /// <summary>A arma inicial da classe (a primeira arma principal dela).</summary>
        public static Item ItemForClass(CharacterType c) => ItemGen.Starter(Jobs.MainWeapons((int)c + 1)[0]);

        // ---- clima forçado (-1 = automático; 0 limpo, 1 chuva, 2 tempestade, 3 neve) ----
        int globalWeather = -1;
        bool WeatherOverride => globalWeather >= 0;

        void SetDebugWeather(int w)
        {
            globalWeather = Mathf.Clamp(w, -1, 3);
            if (Background.I != null) Background.I.SetDebugWeather(globalWeather);
        }

        // ---- hora manual: deslocamento em horas sobre o relógio do jogo ----
        bool SimTimeManual;
        float SimTimeOffsetHours;

        /// <summary>Hora do dia agora (0..24).</summary>
        float TimeHours => Background.I != null ? Background.I.timeOfDay * 24f : Mathf.Repeat(Time.time / Background.DayLength * 24f + SimTimeOffsetHours, 24f);

        // fixa a hora do dia (0..24)
        void SetDebugTime(float hours)
        {
            hours = Mathf.Repeat(hours, 24f);
            SimTimeManual = true;
            SimTimeOffsetHours = ((hours - Time.time / Background.DayLength * 24f) % 24f + 24f) % 24f;
            if (Background.I != null) Background.I.SetDebugTime(hours / 24f);
        }

        // negativo: volta para a hora do servidor (ou do ciclo normal)
        void SetTimeOfDay(float hours)
        {
            if (hours >= 0f) { SetDebugTime(hours); return; }
            SimTimeManual = false; SimTimeOffsetHours = 0f;
            if (Background.I != null) Background.I.SetDebugTime(-1f);
        }

        void TogglePhase()
        {
            float h = TimeHours;
            SetDebugTime(h >= 6f && h < 18f ? 23f : 12f);
        }

        // ---- atalhos ----
        // ao pé da cachoeira, olhando a queda
        void goTo(WorldGen.FallSite s)
        {
            Vector2 at = s.top + s.dir.normalized * (6f + s.drop * 0.3f);
            DebugJump(() => new Vector3(at.x, gen.Ground(at.x, at.y) + 0.6f, at.y), false);
        }

        // na borda de cima da queda
        void goTopView(WorldGen.FallSite s)
        {
            Vector2 at = s.top - s.dir.normalized * 3f;
            DebugJump(() => new Vector3(at.x, Mathf.Max(s.lipY, gen.Ground(at.x, at.y)) + 0.6f, at.y), false);
        }

        void DebugDropEachGrade()
        {
            if (player == null) return;
            var r = new System.Random();
            Vector3 pos = player.transform.position + player.transform.forward * 2.5f;
            for (int k = 0; k <= 5; k++) DropItem(ItemGen.Equipment(r, Mathf.Max(1, Save.level), (Rarity)k, null, false, false), pos);
            Toast("Drop de teste", "Comum, Raro, Épico, Lendário, Celestial e Mítico no chão", Color.magenta);
        }

        void TestHouses()
        {
            Save.gold += 60000;
            for (int i = 0; i < Save.houseProjects.Length; i++) Save.houseProjects[i]++;
            Toast("Moradia de teste", "+60.000 Ygras e 1 projeto de cada casa", Color.magenta);
        }

        void SocialMarryTest()
        {
            Wed(string.IsNullOrEmpty(Save.spouse) ? "Par de Teste" : Save.spouse, new List<string> { "Filho de Teste" });
        }

        // sobe o Passe de Temporada em n níveis
        void StampSeasonXp(int levels)
        {
            int was = PassLevel;
            Save.passXp = Mathf.Min(50000, (PassLevel + levels) * 1000);
            WorldSave.Save();
            if (PassLevel > was) PassLevelFx.Play(PassLevel, PassLevel - was, PassLevelRewardText(was, PassLevel));
        }

        // leva a guilda até o nível pedido
        void StampGuildXp(int level)
        {
            int cur = myGuild != null ? myGuild.ext.level : 0;
            DebugGuildLevels(Mathf.Max(1, Mathf.Min(level, 50) - cur));
        }

        // ---- guilda (aba da guilda no painel social) ----
        bool showGuild => showSocial && socialTab == 2;
        int selectedMember = -1;
        List<GuildMember> guildMembers => myGuild != null ? myGuild.members : new List<GuildMember>();
        int localMemberIndex => guildMembers.FindIndex(m => m.name == Save.charName);

        void ToggleGuild()
        {
            if (showGuild) { showSocial = false; return; }
            showSocial = true; socialTab = 2;
        }

        // monstro de teste em p, virado para quem o chamou
        Fighter SpawnAt(MonsterDef def, Vector3 p, int level, Vector3 dir)
        {
            if (def == null || gen == null) return null;
            Fighter f = SpawnMonster(def, level, p, p);
            if (f != null && dir.sqrMagnitude > 0.001f) f.facing = Combat.Flat(-dir).normalized;
            return f;
        }

        // ---- utilidades do painel ----
        void Msg(string text) => AddChat("Sistema", text, Gui.Electric);

        // tempo legível: "2 h 05 min", "4 min 20 s" (words) ou "04:20"
        static string Timer(int seconds, bool words)
        {
            seconds = Mathf.Max(0, seconds);
            int h = seconds / 3600, m = seconds / 60 % 60, s = seconds % 60;
            if (!words) return h > 0 ? h + ":" + m.ToString("00") + ":" + s.ToString("00") : m.ToString("00") + ":" + s.ToString("00");
            if (h > 0) return h + " h " + m.ToString("00") + " min";
            return m > 0 ? m + " min " + s.ToString("00") + " s" : s + " s";
        }

        // reino do mundo carregado (as ações da ilha do lar levam o reino junto)
        int RM => gen != null ? gen.realm : Save.realm;

        // ação da Ilha do Lar (WorldNet.BuildHomeAction): coleta vira a operação de produção da ilha
        void Send(byte[] body)
        {
            if (body == null || body.Length == 0 || homeView == null) return;
            if ((HomeAction)body[0] == HomeAction.Collect && DoOp(homeView, new BuildOp(PHay, 0, 0, 0)))
            {
                FlushOps(homeView);
                Toast("Ilha do Lar", "produção dos animais pronta", HomeCol);
            }
        }

        void RunCommand(string cmd)
        {
            if (!SocialCommand(cmd)) AddChat("Sistema", "Comando desconhecido: " + cmd, Gui.Electric);
        }

        // troca de reino: a mesma cena do mundo recarrega no outro reino
        void SceneTo(string scene, Action done)
        {
            int other = gen != null && gen.realm == 0 ? 1 : 0;
            RequestRealm(other, false);
            done?.Invoke();
        }
    }
}
