using System;
using UnityEngine;

namespace SelvaNex {
// Animais da fazenda — dados de economia dos pastos. Os 8 pastos produzem bens do
// Lar (ovo, leite, lã, trufa, mel, leite de cabra, pena, pelo de coelho).
public static class HomeAnimals {
    // Bens do Lar, um por pasto.
    public static readonly string[] GoodNames = {"Ovo", "Leite", "Lã", "Trufa", "Mel", "Leite de Cabra", "Pena", "Pelo de Coelho"};
    public static readonly Color[] GoodColors = {VoxelFactory.Hex("fff4dc"), VoxelFactory.Hex("f4f8ff"), VoxelFactory.Hex("f0ece0"), VoxelFactory.Hex("6a4a3a"), VoxelFactory.Hex("ffb020"),
                                                 VoxelFactory.Hex("fffaf0"), VoxelFactory.Hex("e8f0ff"), VoxelFactory.Hex("e8dcd0")};
    public static readonly int[] GoodSell = {12, 20, 26, 60, 40, 28, 22, 34};

    // Pastos — cada um produz um bem do Lar e tem sua espécie.
    public static readonly string[] PenNames = {"Galinheiro", "Estábulo", "Aprisco", "Chiqueiro", "Colmeia",
                                                "Curral das Cabras", "Lago dos Patos", "Coelheira"};
    public const int Goods = 8;
    public static readonly string[] HerdNames = {"galinhas", "vacas", "ovelhas", "porcos", "abelhas", "cabras", "patos", "coelhos"};
    public static readonly string[] OneName = {"Galinha", "Vaca", "Ovelha", "Porco", "Enxame de abelhas", "Cabra", "Pato", "Coelho"};
    public static readonly int[] PenPrice = {1500, 3200, 2600, 2200, 1800, 2800, 2000, 1600};
    public static readonly int[] AnimalPrice = {300, 900, 700, 650, 400, 750, 380, 320};
    public static readonly int[] Herd = {3, 2, 3, 2, 6, 2, 3, 3};                          // animais por pasto
    /// <summary>
    /// Per pen two numbers, apparently an index and a count of feed; indices are not checked
    /// against any table here.
    /// </summary>
    public static readonly int[][] Feed = {new[]{0,2}, new[]{0,3}, new[]{1,2}, new[]{2,2}, new[]{5,1}, new[]{4,1}, new[]{0,2}, new[]{1,2}};
    public const int FeedBagPrice = 15;
    public static readonly float[] Roam = {4.2f, 6.5f, 5.5f, 4.8f, 2.6f, 5.5f, 3.6f, 3.8f};
    /// <summary>
    /// Per-pen yield bounds, inclusive; YieldMax gets +1 because Random.Next's upper bound is
    /// exclusive.
    /// </summary>
    private static readonly int[] YieldMin = {3, 2, 2, 1, 2, 2, 2, 2}, YieldMax = {5, 3, 4, 2, 3, 3, 4, 3};

    public static int Yield(int pen, System.Random r) { return r.Next(YieldMin[pen], YieldMax[pen] + 1); }
    /// <summary>Porções: ceil((Herd + extra) ÷ Herd), mín. 1.</summary>
    public static int Portions(int pen, int extra) { return Mathf.Max(1, Mathf.CeilToInt((float)(Herd[pen] + extra) / Herd[pen])); }
    /// <summary>
    /// Scales a roll by (Herd + extra) / Herd; a cow pen (Herd 2) rolling 3 with 1 extra gives
    /// round(4.5) = 4 (banker's rounding), minimum 1.
    /// </summary>
    public static int YieldFor(int pen, int extra, System.Random r) { return Mathf.Max(1, Mathf.RoundToInt((float)(Yield(pen, r) * (Herd[pen] + extra)) / Herd[pen])); }

    /// <summary>Pets de companhia: índices abaixo de CompanionPets vêm de Companions;
    /// daí pra cima é o cavalo.</summary>
    public static string PetName(int i) { return i >= CompanionPets ? "Cavalo" : Companions.Pet(i).name; }
    public static Color PetColor(int i) { return i >= CompanionPets ? VoxelFactory.Hex("8a5a34") : Companions.Pet(i).body; }
    public const int CompanionPets = 10;
    /// <summary>
    /// Eleven prices: indices 0-9 for companion pets and index 10 (3500) for the horse.
    /// </summary>
    public static readonly int[] PetPrice = {900, 1100, 1300, 1000, 1200, 1200, 1500, 1300, 1300, 2200, 3500};

    public static string Left(long secs) {
        if (secs <= 0) return "pronto";
        // Under one hour it shows whole minutes, never below 1; e.g. 3725 s gives "1 h 2 min".
        return secs >= 3600 ? (secs / 3600) + " h " + ((secs % 3600) / 60) + " min" : Math.Max(1L, secs / 60) + " min";
    }
}

// Criatura viva simples: só transforms procedurais (sem Animator/física).
// Hélice (mode=0), balanço de cabeça (1), nado (2), pulso de escala (3), boiar (demais).
public class HomeAnim : MonoBehaviour {
    public int mode;
    public Vector3 axis = Vector3.forward;
    public float speed = 1f, amp = 1f, phase;
    Vector3 basePos;
    Vector3 baseScale;
    Quaternion baseRot;
    /// <summary>
    /// Random phase offset so identical creatures spawned together do not move in step.
    /// </summary>
    void Start() { basePos = transform.localPosition; baseRot = transform.localRotation; baseScale = transform.localScale; phase += UnityEngine.Random.value * 6f; }
    void Update() {
        float t = Time.time * speed + phase;
        switch (mode) {
            case 0: transform.localRotation = baseRot * Quaternion.AngleAxis(Time.time * speed * 60f + phase * 30f, axis); break; // hélice
            case 1: transform.localRotation = baseRot * Quaternion.AngleAxis(Mathf.Sin(t) * amp, axis); break;                    // cabeça
            case 2: // nado em elipse
                transform.localPosition = basePos + new Vector3(Mathf.Cos(t) * amp, Mathf.Sin(t * 2.3f) * 0.03f, Mathf.Sin(t) * amp * 0.7f);
                transform.localRotation = Quaternion.Euler(0f, -t * Mathf.Rad2Deg + 90f, 0f);
                break;
            case 3: { // pulso de escala que preserva o volume
                float b = 1f + Mathf.Sin(t * 7f) * 0.12f * amp + Mathf.Sin(t * 11.3f) * 0.06f * amp;
                // Stretches y by b while squashing x and z by (2 - b), which only roughly
                // preserves volume for small amplitudes.
                transform.localScale = new Vector3(baseScale.x * (2f - b), baseScale.y * b, baseScale.z * (2f - b));
                break;
            }
            default: // boiar
                transform.localPosition = basePos + Vector3.up * Mathf.Sin(t) * amp;
                transform.localRotation = baseRot * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 0.7f) * 4f);
                break;
        }
    }
}
}
