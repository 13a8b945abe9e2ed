using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Galeão: alturas dos pavimentos, assentos, a personalização (skins, estilos, emblema e
    // decoração) e o estado do modo "estacionado" (o mundo guardado enquanto outra cena roda).
    public partial class WorldMode : MonoBehaviour
    {
        // ---- pavimentos (referencial do barco; o porão fica em GalHoldY) ----
        const float GalGunY = 6.8f;         // coberta dos canhões
        const float GalDeckY = 10.2f;       // convés principal
        const float GalFcY = 12.6f;         // castelo de proa
        const float GalPoopY = 13.2f;       // tombadilho (sobre a cabine)
        const float GalBowZ = 27.4f;        // ponta do castelo de proa
        const float GalSternZ = -26.6f;     // espelho da popa

        // assento 0 = o leme (eixo da roda); os outros pelo convés, tombadilho e proa
        static readonly Vector3[] GalSeats =
        {
            new Vector3(0f, GalPoopY + 1.5f, -20.3f),
            new Vector3(3f, GalDeckY, 8f), new Vector3(-3f, GalDeckY, 8f),
            new Vector3(3f, GalDeckY, 0f), new Vector3(-3f, GalDeckY, 0f),
            new Vector3(3f, GalDeckY, -8f), new Vector3(-3f, GalDeckY, -8f),
            new Vector3(2.5f, GalPoopY, -23.5f), new Vector3(-2.5f, GalPoopY, -23.5f),
            new Vector3(0f, GalFcY, 22f),
        };

        // ---- personalização ----
        static readonly string[] GalTabNames = { "Cores", "Estilo", "Skins", "Emblema", "Decoração" };
        static readonly string[] GalHullStyleNames = { "Padrão", "Listrado", "Blindado" };
        static readonly string[] GalSailStyleNames = { "Lisa", "Listrada", "Rasgada" };
        static readonly string[] EmblemKeys = { "estrela", "espada", "espadas", "escudo", "fogo", "gelo", "raio", "cura", "flecha", "caveira", "onda", "folha", "coroa", "punho", "nota", "lua", "olho", "garra", "gema" };

        // a skin 0 é "nenhuma": valem as cores da oficina
        static readonly GalSkin[] GalSkins =
        {
            null,
            new GalSkin { name = "Real", price = 15000, hull = C("3a2a5a"), stripe = C("d9b75a"), sail = C("f6f0e2"), flag = C("6a3ad8"), gold = C("f0c860"), plank = C("c49a68"), glass = C("ffe8b0"), light = C("ffd080") },
            new GalSkin { name = "Pirata", price = 12000, hull = C("2a2422"), stripe = C("8a1f1f"), sail = C("4a4440"), flag = C("141414"), gold = C("b8a070"), plank = C("6a5440"), glass = C("ff9a5a"), light = C("ff8a40"), tattered = true },
            new GalSkin { name = "Arcano", price = 20000, hull = C("1e2a4a"), stripe = C("5ae8ff"), sail = C("d8e8ff"), flag = C("5ae8ff"), gold = C("9fe8ff"), plank = C("5a6a8a"), glass = C("8affff"), light = C("7ad8ff"), glowTrim = true },
            new GalSkin { name = "Élfico", price = 18000, hull = C("3f6a3a"), stripe = C("e2c48a"), sail = C("f0f6e0"), flag = C("4fae5a"), gold = C("e2c48a"), plank = C("b8a070"), glass = C("eaffd0"), light = C("c8ff9a") },
            new GalSkin { name = "Imperial", price = 25000, hull = C("7a1e22"), stripe = C("f0c860"), sail = C("f8f2e4"), flag = C("a8322f"), gold = C("ffd86a"), plank = C("b07a46"), glass = C("fff0c0"), light = C("ffd080") },
        };
        static readonly string[] GalSkinDesc =
        {
            "O casco, as velas e a bandeira com as cores escolhidas na oficina.",
            "Casco violeta, velas claras e adornos de ouro na popa.",
            "Casco queimado, velas em farrapos e a bandeira negra.",
            "Casco da cor da noite, frisos que brilham e cristais flutuando no convés.",
            "Casco de folhagem, amuradas cobertas de folhas e o brasão da floresta.",
            "Casco carmesim, rebites de ouro e o brasão do império na popa.",
        };

        // ---- decoração: áreas, vagas e peças ----
        // as áreas seguem os grupos do barco: convés (proa e meio), tombadilho, castelo de proa, cabine e porão
        static readonly string[] GalAreaNames = { "Convés de proa", "Convés", "Tombadilho", "Castelo de proa", "Cabine", "Porão" };
        static readonly float[] GalAreaY = { GalDeckY, GalDeckY, GalPoopY, GalFcY, GalDeckY, GalHoldY };
        static readonly GalSlotDef[] GalSlots =
        {
            new GalSlotDef(0, 5.5f, 12f), new GalSlotDef(0, -5.5f, 12f),
            new GalSlotDef(1, 5.5f, 2f), new GalSlotDef(1, -5.5f, 2f), new GalSlotDef(1, 5.5f, -8f), new GalSlotDef(1, -5.5f, -8f),
            new GalSlotDef(2, 5.2f, -24f), new GalSlotDef(2, -5.2f, -24f),
            new GalSlotDef(3, 4.5f, 22f), new GalSlotDef(3, -4.5f, 22f),
            new GalSlotDef(4, 5.5f, -22f), new GalSlotDef(4, -5.5f, -22f),
            new GalSlotDef(5, 4.5f, 8f), new GalSlotDef(5, -4.5f, -8f),
        };
        static readonly string[] GalDecorNames = { "Vazio", "Barris", "Caixotes", "Lanterna", "Vaso de flores", "Mastro com flâmula", "Canhão coberto", "Mesa e bancos", "Cama", "Tapete", "Baú do tesouro" };
        static readonly int[] GalDecorPrice = { 0, 800, 800, 1200, 1000, 1500, 2500, 1800, 2000, 1200, 3000 };

        // ---- painel de personalização ----
        GalCustom galPend;                  // escolhas ainda não pagas
        int[] galPendLook;
        int galTab, galSlotSel;
        GalCustom buildGal;                 // galeão de outro jogador sendo montado (null = o meu)
        Interactable galCustomIt;           // mesa do capitão
        static Mesh galQuad;
        static readonly Dictionary<Texture2D, Material> galEmblemMats = new Dictionary<Texture2D, Material>();

        // ---- de que convés o herói está perto (cache da última consulta) ----
        bool deckHad;
        Transform deckLastShip;
        Matrix4x4 deckLast;

        // ---- mundo estacionado ----
        Fighter parkPlayer;
        WorldSave parkSave;
        int parkRealm;
        bool parkOnline;
        bool parkUnarmed;
        float parkShadow;
        Action<Fighter> parkRecalc;
        Action<Fighter, int, float, float> parkSupport;
        int[] parkAllowed;
        float parkFog, parkElfNight;
    }
}
