using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
  /// <summary>
  /// Runas ganham VALOR VISUAL: uma forma geométrica (fixa pelo tipo) numa pedra
  /// com o símbolo da runa gravado por cima.
  /// - Comum: pedra com ruído, só a linha do símbolo, sem borda.
  /// - Incomum: borda clara.
  /// - Rara: faixas diagonais, aura no símbolo e gemas em cima/embaixo.
  /// - Épica: gemas nos quatro lados e uma faísca.
  /// - Mítica: cristal com brilho violeta/ciano e mais faíscas.
  /// - Acima disso: veios vermelhos.
  /// Desenhado numa textura 32x32 (ícones) e em voxels na peça 3D, com a MESMA
  /// matemática: cada forma é definida por uma função P(x,y) no quadrado -1..1.
  /// </summary>
  public static class RuneLook {
    public const int Kinds = 18;
    const int S = 32;

    /// <summary>Índice do símbolo em RuneCraft.Runes para cada tipo.</summary>
    static readonly int[] Glyph = { 5, 8, 2, 16, 10, 14, 4, 12, 9, 15, 11, 1, 13, 0, 3, 7, 6, 17 };
    public static readonly string[] ShapeNames = {
      "Chama","Hexágono","Losango","Gota","Sol","Lua","Vento","Coração","Escudo","Ampulheta",
      "Estrela","Flecha","Asa","Pentágono","Octógono","Morcego","Explosão","Cruz"
    };

    /// <summary>Índice visual 0..17: 0..6 elementos | 7..17 atributos.</summary>
    public static int KindOf(Item it) {
      if (it == null) return 0;
      // Stat runes map runeStat 1 to kind 7 and runeStat 11 or higher to kind 17; any runeStat
      // above zero wins over the element.
      if (it.runeStat > 0) return Mathf.Clamp(6 + it.runeStat, 7, 17); // 7..17, sem passo morto
      // Element values are shifted down by one, so an element whose value is 0 or 1 lands on kind
      // 0 together with any value outside range.
      return Mathf.Clamp((int)it.element - 1, 0, 6);
    }
    /// <summary>Cor do tipo: elemento ou atributo.</summary>
    static Color TypeColor(Item it) {
      // A rune with no element is coloured as Fire, which matches kind 0 that KindOf gives it.
      if (it.runeStat <= 0)
        return Elements.Color(it.element == Element.None ? Element.Fire : it.element);
      return RuneCraft.StatColor(it.runeStat);
    }

    /// <summary>Centro/escala do símbolo (cada forma tem um tamanho que cabe inteiro).</summary>
    static void GlyphPos(int k, out float gx, out float gy, out float gs) {
      gx = 0f; gy = 0f; gs = 0.46f; // centro por defeito
      switch (k) {
        case 5: gx = -0.32f; gy = -0.02f; gs = 0.36f; break; // Lua (minguante)
        case 9: gs = 0.32f; break;                            // Ampulheta
        case 1: gy = -0.02f; gs = 0.5f; break;                // Hexágono
        case 3: gy = -0.18f; gs = 0.44f; break;               // Gota
        case 0: gy = -0.2f; gs = 0.44f; break;                // Chama
        case 15: gy = 0.18f; gs = 0.4f; break;                // Morcego
        case 16: gs = 0.36f; break;                           // Explosão
        case 17: gs = 0.42f; break;                           // Cruz
        case 10: gs = 0.34f; break;                           // Estrela
        case 7: gy = 0.02f; gs = 0.42f; break;                // Coração
        case 11: gy = 0.02f; gs = 0.34f; break;               // Flecha
        case 12: gs = 0.42f; break;                           // Asa
        default: break;                                       // Sol, Losango
      }
    }

    static float Frac(float v) { return v - Mathf.Floor(v); }

    /// <summary>Silhueta da pedra por tipo, no quadrado -1..1 (Y pra cima).</summary>
    public static bool Inside(int k, float x, float y) {
      switch (k) {
        case 0: { // Chama: núcleo redondo embaixo, corpo afilado e duas línguas laterais
          Vector2 body = new Vector2(x, y + 0.3f);
          bool blob = body.x * body.x + body.y * body.y < 0.36f; // núcleo arredondado
          if (!blob && y > -0.3f && y < 0.98f)
            blob = Mathf.Abs(x) < 0.6f * Mathf.Pow((0.98f - y) / 1.28f, 0.85f);
          // LÍNGUAS: afastam-se do centro até ±0.45 e afinam até a ponta em 0.55
          bool tongue = false;
          if (!blob && y > -0.1f && y < 0.55f && Mathf.Abs(x) > 0.3f)
            for (int sgn = -1; sgn <= 1; sgn += 2) {
              float off = sgn * 0.45f * (1f - (y + 0.1f) / 0.65f);
              if (Mathf.Abs(x - off) < 0.13f * (0.55f - y) / 0.65f) tongue = true;
            }
          return blob || tongue;
        }
        case 1: { // Hexágono (alto, ponta pra cima)
          float yy = y * 0.86f;
          return Mathf.Abs(x) <= 0.8f && Mathf.Abs(x) * 0.5f + Mathf.Abs(yy) * 0.866f <= 0.8f;
        }
        case 2: // Losango
          return Mathf.Abs(x) / 0.6f + Mathf.Abs(y) / 0.98f <= 1f;
        case 3: { // Gota: cabeça redonda + cauda que afunila + pingo pequeno no alto à direita
          if (x * x + (y - 0.28f) * (y - 0.28f) < 0.36f) return true; // cabeça redonda
          if (y < 0.28f && y > -0.98f && Mathf.Abs(x) < 0.6f * Mathf.Pow((y + 0.98f) / 1.26f, 0.85f))
            return true;
          // pingo solto no alto à direita
          bool dot = (x - 0.62f) * (x - 0.62f) + (y - 0.78f) * (y - 0.78f) < 0.0361f;
          return dot;
        }
        case 4: { // Sol — disco com oito raios
          float r = Mathf.Sqrt(x * x + y * y);
          if (r < 0.66f) return true;
          // The angle is folded into one 45° sector, so ang is the distance from the nearest ray
          // in sector units (0 to 0.5).
          float ang = Mathf.Abs(Frac(Mathf.Atan2(y, x) / (Mathf.PI * 0.25f) + 0.5f) - 0.5f);
          return r < 0.97f && ang < 0.16f * (1f - (r - 0.6f) / 0.45f);
        }
        case 5: // Lua crescente: disco menos um disco deslocado pra cima/direita
          return x * x + y * y < 0.8464f && (x - 0.42f) * (x - 0.42f) + (y - 0.22f) * (y - 0.22f) > 0.49f;
        case 6: { // Vento — lente de dois círculos, girada 0.6 rad
          float c = Mathf.Cos(0.6f), s = Mathf.Sin(0.6f);
          float u = x * c - y * s, v = x * s + y * c;
          return (u - 0.5f) * (u - 0.5f) + v * v < 1.0404f && (u + 0.5f) * (u + 0.5f) + v * v < 1.0404f && Mathf.Abs(v) < 0.97f;
        }
        case 7: { // Coração — (x² + y² − 1)³ − x²y³ ≤ 0, escalado 1.18
          float xx = x * 1.18f;
          float yy = (y + 0.1f) * 1.18f;
          float a1 = xx * xx + yy * yy - 1f;
          return a1 * a1 * a1 - xx * xx * yy * yy * yy <= 0f;
        }
        case 8: { // Escudo — topo largo, ombros chanfrados, lateral reta, ponta embaixo
          if (y > 0.86f || Mathf.Abs(x) > 0.82f) return false;
          if (y >= 0.1f) // topo: chanfro acima de 0.62
            return y <= 0.62f || Mathf.Abs(x) <= 0.82f - (y - 0.62f) * 0.9f;
          return Mathf.Abs(x) <= 0.82f * (1f - Mathf.Pow((0.1f - y) / 1.06f, 1.7f));
        }
        case 9: { // Ampulheta — tampas retas em cima e embaixo, cintura fina no meio
          if (Mathf.Abs(y) > 0.94f) return false;
          if (Mathf.Abs(y) > 0.74f) return Mathf.Abs(x) <= 0.8f;
          float half = 0.16f + 0.56f * Mathf.Pow(Mathf.Abs(y) / 0.74f, 1.2f);
          return Mathf.Abs(x) <= half;
        }
        case 10: // Estrela — |x|^0.62+|y|^0.62 ≤ 0.98^0.62 mais um miolo redondo
          return Mathf.Pow(Mathf.Abs(x), 0.62f) + Mathf.Pow(Mathf.Abs(y), 0.62f) <= Mathf.Pow(0.98f, 0.62f)
              || x * x + y * y < 0.1296f;
        case 11: { // Flecha — triângulo ponta pra cima com entalhe na base
          if (y < -0.88f || y > 0.97f) return false;
          float half = 0.88f * (0.97f - y) / 1.85f;
          if (Mathf.Abs(x) > half) return false;
          float f = 0.5f * (-0.3f - y) / 0.58f; // entalhe na base
          return y >= -0.3f || Mathf.Abs(x) >= f;
        }
        case 12: { // Asa — faixa inclinada com penas recortadas embaixo à direita
          if (Mathf.Abs(y) > 0.88f) return false; // altura máxima
          float amax = x - 0.42f * y; // inclinação
          if (Mathf.Abs(amax) > 0.5f) return false; // largura da faixa
          return amax <= 0.2f || y >= 0.2f || Frac((y + 1f) * 4f) >= 0.35f;
        }
        case 13: { // Pentágono regular, ponta pra cima, apótema 0.82
          float r = Mathf.Sqrt(x * x + y * y);
          float step = 1.2566371f; // 2π/5
          float th = Mathf.Atan2(y, x) - Mathf.PI / 2f;
          // The angle is folded into the nearest of five sectors, so r·cos(th) is the distance
          // toward the nearest edge and is compared with the apothem.
          th = Mathf.Repeat(th + step / 2f, step) - step / 2f;
          return r * Mathf.Cos(th) <= 0.82f;
        }
        case 14: // Octógono — retângulo cortado nas diagonais (|x|+|y| ≤ 1.18)
          return Mathf.Abs(x) <= 0.8f && Mathf.Abs(y) <= 0.86f
              && Mathf.Abs(x) + Mathf.Abs(y) <= 1.18f;
        case 15: { // Morcego — corpo oval, asas recortadas em faixas, pernas
          if (y >= -0.1f) // topo: meio-oval com entalhe no alto do centro
            return x / 0.97f * (x / 0.97f) + (y + 0.1f) / 0.9f * ((y + 0.1f) / 0.9f) <= 1f
                && (y <= 0.55f || Mathf.Abs(x) >= 0.22f || y <= 0.55f + Mathf.Abs(x) * 1.2f);
          if (y >= -0.32f) // asas: até ±0.97, recortadas em faixas fora de ±0.6
            return Mathf.Abs(x) <= 0.97f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((-0.1f - y) / 0.5f, 2f)))
                && (Mathf.Abs(x) <= 0.6f || Frac(x * 6f) >= 0.5f);
          // pernas: duas colunas que afinam pra baixo
          return Mathf.Abs(Mathf.Abs(x) - 0.3f) <= 0.2f * ((y + 0.95f) / 0.63f)
              && y > -0.95f;
        }
        case 17: { // Cruz — braços retangulares com pontas arredondadas
          float ax = Mathf.Abs(x), ay = Mathf.Abs(y);
          if (ax <= 0.34f && ay <= 0.66f) return true;
          if (ay <= 0.34f && ax <= 0.66f) return true;
          if (x * x + (ay - 0.66f) * (ay - 0.66f) <= 0.1156f && ax <= 0.34f) return true;
          if (y * y + (ax - 0.66f) * (ax - 0.66f) <= 0.1156f && ay <= 0.34f) return true;
          return x * x + y * y < 0.25f; // centro redondo
        }
        case 16: { // Explosão — estrela de oito pontas: r ≤ 0.55 + 0.42·|cos 4θ|⁴
          float r = Mathf.Sqrt(x * x + y * y);
          float ang = Mathf.Atan2(y, x);
          float star = Mathf.Pow(Mathf.Abs(Mathf.Cos(4f * ang)), 4f); // só nas pontas
          return r <= 0.55f + 0.42f * star;
        }
        default: return x * x + y * y < 0.64f; // fallback: disco redondo
      }
    }

    // ----------------------------------------------------------- ícone 32x32
    static Color Hex(string h) { return VoxelFactory.Hex(h); }
    static Color Mul(Color c, float k) {
      return new Color(Mathf.Clamp01(c.r * k), Mathf.Clamp01(c.g * k), Mathf.Clamp01(c.b * k), 1f);
    }
    static Color L(Color a, Color b, float t) { var c = Color.Lerp(a, b, t); c.a = 1f; return c; }

    /// <summary>Cache dos ícones por tipo+raridade.</summary>
    static readonly Dictionary<int, Texture2D> cache = new Dictionary<int, Texture2D>();

    // ------------------------------------------------ ruído
    static float Hash(int x, int y, int s) {
      unchecked {
        uint h = (uint)(x * 374761393 + y * 668265263 + s * 1442695041);
        h = (h ^ (h >> 13)) * 1274126177u;
        return ((h ^ (h >> 16)) & 0xFFFF) / 65535f;
      }
    }

    // ---------------------------------------------- distância até o símbolo
    static float SegDist(float px, float py, Vector2 a, Vector2 b) {
      Vector2 e = b - a; float l2 = e.sqrMagnitude;
      // A segment of zero length is treated as a single point and measured from a.
      float t = l2 <= 0f ? 0f : Mathf.Clamp01(((px - a.x) * e.x + (py - a.y) * e.y) / l2);
      float dx = a.x + e.x * t - px, dy = a.y + e.y * t - py;
      return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>Segmentos do símbolo: o MESMO RuneCraft.Runes, escalado e posicionado por Glyph.</summary>
    static List<KeyValuePair<Vector2, Vector2>> GlyphSegs(int k) {
      float gx, gy, gs; GlyphPos(k, out gx, out gy, out gs);
      // símbolo encolhido 14% para dar uma borda de margem à pedra
      Vector2[][] g = RuneCraft.Runes[Glyph[k] % RuneCraft.Runes.Length];
      var segs = new List<KeyValuePair<Vector2, Vector2>>();
      // The glyph is shrunk by 0.86, the same factor used to enlarge the silhouette sampling, so
      // it keeps a margin inside the stone.
      float gr = gs * 0.86f;
      foreach (Vector2[] poly in g)
        for (int i = 1; i < poly.Length; ++i)
          segs.Add(new KeyValuePair<Vector2, Vector2>(
            new Vector2(gx + poly[i - 1].x * gr, gy + poly[i - 1].y * gr),
            new Vector2(gx + poly[i].x * gr, gy + poly[i].y * gr)));
      return segs;
    }

    static void Palette(int rar, Color tc, out Color stone, out Color rim, out Color gem, out bool hasRim) {
      Color[] baseCols = { Hex("5c5868"), Hex("4a5072"), Hex("3a3262"), Hex("3a2c46"), Hex("9ccbea"), Hex("26080e") };
      float[] strength = { 0.14f, 0.26f, 0.42f, 0.42f, 0.42f, 0.22f };
      Color[] edgeCols = { Color.white, Hex("c8d2e0"), Hex("d6b6ff"), Hex("ffcf5a"), Hex("fff4c8"), Hex("ff4f6a") };
      rar = Mathf.Clamp(rar, 0, 5);
      stone = L(baseCols[rar], tc, strength[rar]);
      rim = edgeCols[rar]; hasRim = rar >= 1;
      gem = (rar == 4) ? Hex("ffb8e8") : RarityInfo.Colors[rar];
    }

    public static Texture2D Icon(Item it) {
      if (it == null) return null;
      int k = KindOf(it);
      int rar = Mathf.Clamp((int)it.rarity, 0, 5);

      // The cache key packs kind and rarity as k*10+rar; it stays unique because rar is clamped to
      // 0..5 and k to 0..17, so kind 3 at rarity 2 gives 32.
      int key = k * 10 + rar;
      Texture2D cached;
      // A cached texture that Unity has destroyed compares equal to null, so it is rebuilt here
      // instead of being returned.
      if (cache.TryGetValue(key, out cached) && cached != null) return cached;
      cached = BuildIcon(k, rar, TypeColor(it));
      cache[key] = cached;
      return cached;
    }

    /// <summary>Desenha a pedra 32x32: silhueta via Inside, chanfro, borda, símbolo, gemas e faíscas.</summary>
    static Texture2D BuildIcon(int k, int rar, Color tc) {
      Color stone, rim, gem; bool hasRim;
      Palette(rar, tc, out stone, out rim, out gem, out hasRim);

      bool[,] mask = new bool[S, S];
      for (int yy = 0; yy < S; ++yy)
        for (int xx = 0; xx < S; ++xx) {
          // Dividing by 0.86 enlarges the sampled square, so the silhouette fills about 86% of the
          // icon and leaves a margin for the outline and sparkles.
          float X = (((xx + 0.5f) / S) * 2f - 1f) / 0.86f;
          float Y = (1f - ((yy + 0.5f) / S) * 2f) / 0.86f; // Y cresce pra CIMA
          mask[xx, yy] = Inside(k, X, Y);
        }
      // distância em passos (4-viz) até a borda da silhueta — chamfer
      int[,] dist = new int[S, S];
      for (int yy = 0; yy < S; ++yy)
        for (int xx = 0; xx < S; ++xx)
          dist[xx, yy] = mask[xx, yy] ? 99 : 0;
      // Two sweeps approximate a 4-neighbour distance: the forward pass carries values from the
      // top and left, the backward pass from the bottom and right. Cells outside the grid count as
      // distance 0, so shapes that touch the border get a bevel there too.
      for (int pass = 0; pass < 2; ++pass)
        for (int yy = 0; yy < S; ++yy)
          for (int xx = 0; xx < S; ++xx) {
            int px = pass == 0 ? xx : (S - 1 - xx);
            int py = pass == 0 ? yy : (S - 1 - yy);
            if (dist[px, py] == 0) continue;
            int d = dist[px, py];
            d = Mathf.Min(d, (px > 0 ? dist[px - 1, py] : 0) + 1);
            d = Mathf.Min(d, (px < S - 1 ? dist[px + 1, py] : 0) + 1);
            d = Mathf.Min(d, (py > 0 ? dist[px, py - 1] : 0) + 1);
            d = Mathf.Min(d, (py < S - 1 ? dist[px, py + 1] : 0) + 1);
            dist[px, py] = d;
          }

      List<KeyValuePair<Vector2, Vector2>> segs = GlyphSegs(k);

      Color[,] col = new Color[S, S];
      bool[,] has = new bool[S, S];
      bool M(int x, int y) { return x >= 0 && y >= 0 && x < S && y < S && mask[x, y]; }
      float GDist(int px, int py) {
        // GDist samples without the 0.86 scaling used for the mask; GlyphSegs shrinks the glyph by
        // the same 0.86 factor instead, so symbol and stone stay aligned.
        Vector2 p = new Vector2((px + 0.5f) / S * 2f - 1f, 1f - (py + 0.5f) / S * 2f);
        float bd = 9f;
        foreach (var s in segs) bd = Mathf.Min(bd, SegDist(p.x, p.y, s.Key, s.Value));
        // One unit of the -1..1 square is S/2 pixels, so a distance of 0.1 comes out as 1.6 pixels
        // on a 32-pixel icon.
        return bd / 2f * S; // converte de unidades -1..1 para pixels
      }

      // GEMAS: bloco 2x2 junto à ponta da silhueta na direção dada
      void PlaceGem(float ang) {
        float startX = S * 0.5f, startY = S * 0.5f;
        int endX = -1, endY = -1;
        for (int r = 1; r < S; ++r) {
          // Y is subtracted because row 0 of the pixel grid is at the top while the angle is
          // measured with Y pointing up.
          int a = (int)(startX + Mathf.Cos(ang) * r * 0.5f), b = (int)(startY - Mathf.Sin(ang) * r * 0.5f);
          // The march keeps the last pixel inside the mask and stops at the first gap after it, so
          // the gem goes on the outer tip in that direction and not on a separate island further
          // out.
          if (M(a, b)) { endX = a; endY = b; } else if (endX >= 0) break;
        }
        if (endX < 0) return;
        // Stepping back about 1.5 pixels toward the centre puts the 2x2 block on the stone rather
        // than on its last edge pixel.
        endX -= Mathf.RoundToInt(Mathf.Cos(ang) * 1.5f); endY += Mathf.RoundToInt(Mathf.Sin(ang) * 1.5f);
        for (int i = 0; i < 4; ++i) {
          int dx = i & 1, dy = i >> 1;
          if (M(endX + dx, endY + dy))
            col[endX + dx, endY + dy] = i == 0 ? L(gem, Color.white, 0.6f) : (i == 3 ? Mul(gem, 0.7f) : gem);
        }
      }

      // SPARKLE: cruzinha de 5 pixels fora da pedra
      void Spark(int cx, int cy) {
        for (int i = 0; i < 5; ++i) {
          int sx = i == 1 ? 1 : i == 2 ? -1 : 0, sy = i == 3 ? 1 : i == 4 ? -1 : 0;
          int x = cx + sx, y = cy + sy;
          // Sparkles are drawn only on empty pixels, so they never cover the stone.
          if (x < 0 || y < 0 || x >= S || y >= S || mask[x, y]) continue;
          col[x, y] = i == 0 ? Color.white : gem; has[x, y] = true;
        }
      }

      Color violet = Hex("ffb8e8"), cyan = Hex("8af0ff"), red = Hex("ff3050"); // brilho mítico e veios vermelhos
      for (int yy = 0; yy < S; ++yy)
        for (int xx = 0; xx < S; ++xx) {
          if (!mask[xx, yy]) continue;
          // Brightness drops from about 1.18 on the top row to 0.80 on the bottom row, which gives
          // the stone its lit-from-above shading.
          Color c = Mul(stone, 1.18f - 0.38f * yy / S);
          // The diagonal bands are 5 pixels wide and alternate between 1.07 and 0.95; from Rara
          // upward they replace the hash noise.
          if (rar >= 2) { int band = Mathf.FloorToInt((xx - yy) / 5f); c = Mul(c, ((band & 1) != 0) ? 1.07f : 0.95f); if (rar >= 4) c = L(c, L(violet, cyan, (yy + xx) / 64f), 0.18f); }
          else { float nz = Hash(xx, yy, k); c = Mul(c, 0.93f + 0.14f * nz); if (nz > 0.94f) c = Mul(c, 0.7f); }
          int d = dist[xx, yy];
          if (d <= 2) {
            // Light is taken as coming from the upper left: an edge that faces up-left gets
            // lighter and one that faces down-right gets darker, and a pixel that faces both stays
            // as it is.
            bool hiEdge = !M(xx - 1, yy - 1) || (d == 2 && !M(xx - 2, yy - 2));
            bool loEdge = !M(xx + 1, yy + 1) || (d == 2 && !M(xx + 2, yy + 2));
            if (hiEdge && !loEdge) c = L(c, Color.white, d == 1 ? 0.28f : 0.14f);
            else if (loEdge && !hiEdge) c = Mul(c, d == 1 ? 0.62f : 0.8f);
          }
          // The rim replaces the bevel colour on the outermost ring only, so the bevel is still
          // visible at distance 2.
          if (hasRim && d == 1) {
            bool hiE = !M(xx - 1, yy - 1), loE = !M(xx + 1, yy + 1);
            c = (hiE && !loE) ? L(rim, Color.white, 0.35f) : (loE && !hiE) ? Mul(rim, 0.62f) : rim;
          }
          // Veins are left off the outermost ring so that the rim stays whole.
          if (rar == 5 && d >= 2) { float fl = Mathf.Abs(Mathf.Sin(xx * 0.55f + Mathf.Sin(yy * 0.4f) * 2.2f));
            float marb = Mathf.Abs(Mathf.Sin(yy * 0.5f - xx * 0.2f + 1.3f)); if (fl < 0.12f || marb < 0.08f) c=L(c,red,0.75f); }
          col[xx, yy] = c; has[xx, yy] = true;
        }
      // SÍMBOLO: sempre por cima da pedra; aura a partir de Rara
      for (int yy = 0; yy < S; ++yy) for (int xx = 0; xx < S; ++xx) {
        // The symbol is kept off the two outer rings, so it never breaks the rim or the bevel.
        if (!mask[xx, yy] || dist[xx, yy] < 2) continue;
        float gd = GDist(xx, yy);
        if (gd <= 1.15f) {
          bool crest = gd < 0.55f;
          if (rar == 0) col[xx, yy] = L(Mul(stone, 0.45f), tc, 0.5f); // comum: chanfrado, SEM aura
          else if (rar == 4) col[xx, yy] = crest ? Color.white : Mul(tc, 0.95f); // mítica: cristal brilhante
          else col[xx, yy] = L(tc, Color.white, crest && rar >= 2 ? 0.55f : 0.15f);
        }
        else if (rar >= 2 && gd <= 2.4499998f) {
          col[xx, yy] = L(col[xx, yy], rar == 4 ? Mul(tc, 0.7f) : tc, rar == 4 ? 0.6f : (rar == 2 ? 0.4f : 0.55f));
        } else if (rar == 0 && gd <= 2.05f && GDist(xx - 1, yy - 1) <= 1.15f) col[xx, yy] = Mul(col[xx, yy], 1.25f);
      }

      // Gems are drawn after the symbol and overwrite it where they meet.
      if (rar >= 2) { PlaceGem(Mathf.PI / 2); PlaceGem(-Mathf.PI / 2); }
      if (rar >= 3) { PlaceGem(0f); PlaceGem(Mathf.PI); }
      if (rar >= 3) Spark(28, 3);                // faísca solta no canto
      if (rar >= 4) { Spark(3, 27); Spark(29, 24); Spark(4, 6); }

      // The outline only goes on empty pixels next to a drawn pixel, so sparkles get a dark border
      // as well.
      var pixels = new Color32[S * S]; Color32 outline = new Color32(20, 14, 28, 255); // bordinha escura
      for (int yy = 0; yy < S; ++yy) for (int xx = 0; xx < S; ++xx) {
        // Rows are flipped because the texture stores its first row at the bottom, while the mask
        // uses row 0 as the top.
        int i32 = (S - 1 - yy) * S + xx; // textura: linha 0 é a de baixo
        if (has[xx, yy]) { var cc = col[xx, yy]; cc.a = 1f; pixels[i32] = cc; }
        else if (xx > 0 && has[xx - 1, yy] || xx < S - 1 && has[xx + 1, yy] || yy > 0 && has[xx, yy - 1] || yy < S - 1 && has[xx, yy + 1]) pixels[i32] = outline;
      }
      var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
      // HideAndDontSave keeps the cached texture out of the scene and stops it from being unloaded
      // with it, so the static cache can keep it.
      tex.filterMode = FilterMode.Point; tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
      tex.SetPixels32(pixels); tex.Apply();
      return tex;
    }

    // ------------------------------------------------- runa na peça 3D (voxels)
    public static void Build(Transform pivot, Item it) {
      // The 3D stone uses a 20-cell grid, so Inside is sampled more coarsely here than in the icon
      // and small details can differ.
      const int N = 20; // grade de voxels da pedra
      int k = KindOf(it);
      int rar = Mathf.Clamp((int)it.rarity, 0, 5);

      Color tc = TypeColor(it);
      Color stone, rim, gem; bool hasRim;
      Palette(rar, tc, out stone, out rim, out gem, out hasRim);

      // m guarda a máscara da pedra usando a MESMA Inside do ícone 2D.
      bool[,] m = new bool[N, N];
      bool M(int x, int y) { return x >= 0 && y >= 0 && x < N && y < N && m[x, y]; }
      bool Edge(int x, int y) { return !M(x-1,y)||!M(x+1,y)||!M(x,y-1)||!M(x,y+1); }
      // gema nas duas faces, junto à ponta da silhueta na direção dada (coordenadas -0.5..0.5)
      void Gem(float ang) {
        Vector2 s = Vector2.zero; bool f = false;
        for (int r = 1; r < N*2; ++r) {
          // The march starts at cell 10, the centre of the 20-cell grid; Y is not flipped, because
          // the voxel rows already point up.
          float vx = 10+Mathf.Cos(ang)*r*0.5f, vy = 10+Mathf.Sin(ang)*r*0.5f;
          if (M((int)vx, (int)vy)) { s = new Vector2(vx,vy); f = true; } else if (f) break;
        }
        if (!f) return;
        // 0.05 is the width of one cell in the -0.5..0.5 space; the gem is pulled back 1.2 cells
        // toward the centre.
        var p = new Vector2((s.x/N*2-1)*0.5f, (s.y/N*2-1)*0.5f)-new Vector2(Mathf.Cos(ang),Mathf.Sin(ang))*0.05f*1.2f;
        foreach (float sx in new float[]{-1,1}) VoxelFactory.Cube(pivot, new Vector3(p.x,p.y,sx*0.13f), Vector3.one*0.075f, gem, true, false, false, "v");
      }
      for (int py = 0; py < N; ++py)
        for (int px = 0; px < N; ++px) {
          float X = (px+0.5f)/N*2-1, Y = (py+0.5f)/N*2-1;
          m[px,py] = Inside(k, X/0.86f, Y/0.86f);
        }
      // PEDRA: cada linha vira cubos largos, fundindo pixels vizinhos do mesmo tipo (borda ou miolo)
      for (int py = 0; py < N; ++py) {
        float Y = ((py+0.5f)/N*2-1)*0.5f;
        Color pc = Mul(stone, 0.82f + 0.36f*py/N); // cinzelada (cima clara +18%, baixo escura -18%)
        if (rar >= 2) pc = Mul(pc, py/3 % 2 != 0 ? 1.06f : 1f);
        if (rar >= 4) pc = L(pc, L(Hex("ffb8e8"), Hex("8af0ff"), py/(float)N), 0.18f);
        for (int px = 0; px < N;) { if (!m[px,py]) { ++px; continue; }
          // Each run merges neighbouring cells of one class only, so the rim cells (made thicker
          // in depth, 0.24) never merge with the core cells (0.2).
          bool ed = hasRim && Edge(px,py); int st=px; while(px<N&&m[px,py]&&(hasRim?Edge(px,py):false)==ed) ++px;
          int w=px-st; float cx = ((st+w*0.5f)/N*2-1)*0.5f;
          VoxelFactory.Cube(pivot, new Vector3(cx,Y,0), new Vector3(w*0.05f,0.05f,ed?0.24000001f:0.2f), ed?Mul(rim,0.8f+0.3f*py/N):pc, false, false, true, "v"); }
      }

      // SÍMBOLO: um cubo fino por segmento, nas duas faces
      List<KeyValuePair<Vector2,Vector2>> segs = GlyphSegs(k);
      Color glint = (rar == 4) ? Color.white : (rar == 0) ? L(Mul(stone, 0.45f), tc, 0.5f) : L(tc, Color.white, rar >= 2 ? 0.35f : 0.12f);
      Color shadow = L(stone, (rar == 4) ? Mul(tc,0.75f) : tc, 0.55f);
      // The symbol sits at z ±0.106, just in front of the 0.2-deep stone faces at ±0.1, so it does
      // not z-fight with them.
      foreach (float sx in new float[]{-1,1}) { float z=sx*0.106f;
        foreach (var seg in segs) { // meia escala: símbolo no quadrado -0.5..0.5
          Vector2 aa = seg.Key*0.5f, bb = seg.Value*0.5f; var c = (aa+bb)*0.5f; float L2=(bb-aa).magnitude, ang = Mathf.Atan2(bb.y-aa.y,bb.x-aa.x)*Mathf.Rad2Deg;
          VoxelFactory.Cube(pivot, new Vector3(c.x,c.y,z), new Vector3(L2+0.05f, 0.05f, 0.016f), glint, rar>=1, false, false, "v").transform.localRotation=Quaternion.Euler(0,0,ang);
          // The shadow sits 0.004 behind the symbol and is twice as thick, so it shows as a dark
          // halo around the line.
          if (rar>=2) VoxelFactory.Cube(pivot, new Vector3(c.x,c.y,z-sx*0.004f), new Vector3(L2+0.1f, 0.1f, 0.01f), shadow, false, false, false, "v").transform.localRotation = Quaternion.Euler(0,0,ang);
        }
      }

      if (rar >= 2) { Gem(Mathf.PI / 2); Gem(-Mathf.PI / 2); }
      if (rar >= 3) { Gem(0f); Gem(Mathf.PI); }

      // SPARKLE: cruzetinhas da cor da gem com miolo branco (mítica tem mais)
      if (rar >= 3) {
        var pts = rar >= 4 ? new Vector3[]{new Vector3(0.5f,0.52f,0),new Vector3(-0.52f,-0.46f,0),new Vector3(0.56f,-0.3f,0.05f),new Vector3(-0.46f,0.44f,-0.05f)} : new Vector3[]{new Vector3(0.5f,0.52f,0)};
        foreach (var p in pts) { VoxelFactory.Cube(pivot,p,new Vector3(0.1f,0.026f,0.026f),gem,true,false,false,"v");
          VoxelFactory.Cube(pivot,p,new Vector3(0.026f,0.1f,0.026f),gem,true,false,false,"v"); VoxelFactory.Cube(pivot,p,Vector3.one*0.036f,Color.white,true,false,false,"v"); }
      }

      if (rar == 5) { // veios vermelhos em 3D
        Color red = Hex("ff3050");
        for (int i = 0; i < 10; ++i) {
          // The hash is seeded with the kind, so every rune of one kind gets the same vein
          // positions; up to 10 veins, alternating front and back faces, and any that fall outside
          // the stone or on its edge are skipped.
          int gx = Mathf.FloorToInt(Hash(i,k,7)*N), gy = Mathf.FloorToInt(Hash(k,i,9)*N);
          if (M(gx,gy) && !Edge(gx,gy))
          { float SGN=(i&1)==0?1:-1; VoxelFactory.Cube(pivot, new Vector3((gx+0.5f)/N-0.5f,(gy+0.5f)/N-0.5f,SGN*0.104f), new Vector3(0.080000006f,0.025f,0.01f), red, true, false, false, "v"); }
        }
      }
    }
  }
}
