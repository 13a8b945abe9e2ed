using System.Collections.Generic; using UnityEngine;
namespace SelvaNex {
  /// <summary>
  /// Equipo mítico: Corvo del Cuervo (Raven Knight/Rogue) y la Trinidad Carmesí
  /// (Plague/Shogun/Ronin). Cada pieza lleva paleta y geometría propias: el tier se lee
  /// por forma. Torso y brazo se pintan por separado, lado ±sx en los brazos.
  /// </summary>
  public static partial class EquipVisuals {

    // ============ RAVEN KNIGHT / ROGUE ============

    /// <summary>[Corvo] Brazal Raven + pauldrón de pico, lado ±sx.</summary>
    static void ArmRavenKnight(Transform ag, MythicSets.Pal p, float aw, float sx) {
      Q(ag, V(sx*0.02f,0.04f,0), V(aw+0.16f,0.10f,aw+0.20f), p.plate, MK.Plate);          // placa de hombro
      Q(ag, V(sx*0.02f,-0.015f,0), V(aw+0.18f,0.022f,aw+0.22f), p.trim, MK.Trim);         // fleje del hombro
      Q(ag, V(sx*0.06f,-0.06f,0), V(aw+0.14f,0.08f,aw+0.22f), p.plateHi, MK.Plate,
        V(0,0,-sx*18f));                                                                  // viga lateral inclinada
      FeatherFan(ag,V(sx*0.1f,0.06f,-0.1f),0f,sx*22f,sx*74f,5,0.34f,0.10f,
        p.plate,p.accent,MK.Plate,0.045f);                                                // estola de pico
      Q(ag, V(0,-0.25f,0), V(aw+0.025f,0.52f,aw+0.045f), p.under, MK.Under);             // manga interior oscura
      Q(ag, V(0,-0.14f,0), V(aw+0.05f,0.14f,aw+0.07f), p.plate, MK.Plate);               // brazal superior
      Q(ag, V(0,-0.1f,0), V(aw+0.06f,0.014f,aw+0.08f), p.trimDk, MK.Trim);               // filo del brazal
      Q(ag, V(0,-0.28f,aw*0.5f+0.03f), V(aw*0.5f,0.08f,0.04f), p.plateHi, MK.Plate,
        V(0,0,45f));                                                                      // codal
      Q(ag, V(0,-0.42f,0), V(aw+0.06f,0.12f,aw+0.08f), p.plate, MK.Plate);               // antebrazo
      Q(ag, V(0,-0.485f,0), V(aw+0.08f,0.022f,aw+0.1f), p.trim, MK.Trim);                // fleje del antebrazo
      Feather(ag,V(sx*(aw*0.5f+0.03f),-0.36f,-0.02f),V(0,0,sx*150f),0.2f,0.07f,
        p.plateHi,p.accent,MK.Plate);                                                     // aleta de acero
      float ga=aw+0.06f;
      Q(ag, V(0,-0.6f,0.02f), V(ga+0.02f,0.2f,ga+0.06f), p.plate, MK.Plate);             // guantelete
      for(int b=0;b<3;b++) Q(ag,V((b-1)*ga*0.32f,-0.74f,ga*0.5f+0.02f),
        V(0.03f,0.1f,0.03f),p.claw,MK.Blade,V(35f,0,0));                                 // garras
    }

    /// <summary>[Corvo] Coraza Rogue: peto de placa con viga vertical, cinturones
    /// cruzados, bolsas de cadera, funda ladeada, manto de plumas y hombreras.</summary>
    static void TorsoRavenRogue(Transform g, Transform h, MythicSets.Pal p, float tw, float td) {
      float hx=tw*0.5f, hz=td*0.5f+0.005f, bk=-hz;
      Q(g, V(0,0.31f,0), V(tw+0.02f,0.6f,td+0.02f), p.plate, MK.Plate);                   // plataforma de peto
      UnityEngine.Color plateHi=UnityEngine.Color.Lerp(p.plate,p.plateHi,0.5f);
      foreach(float sx in Sd) {
        Q(g, V(sx*hx*0.47f,0.5f,hz+0.014f), V(hx*0.84f,0.2f,0.025f), p.plateHi, MK.Plate,
          V(0,0,sx*-4f));                                                                 // pectoral
        for(int j=0;j<5;j++) Q(g,V(sx*(0.03f+j*hx*0.17f),0.395f,hz+0.03f),
          V(0.022f,0.01f,0.006f),p.trimDk,MK.Trim);                                       // clavos de borde
        Q(g, V(sx*(hx-0.02f),0.30f,hz+0.012f), V(0.02f,0.5f,0.015f), p.plateDk, MK.Plate);// juntura lateral
      }
      Q(g, V(0,0.42f,hz+0.012f), V(0.03f,0.42f,0.02f), p.plateDk, MK.Plate);              // viga de pico (delantera)
      for(int j=0;j<6;j++) Q(g,V(0,0.6f-j*0.075f,hz+0.024f),V(0.06f,0.01f,0.006f),
        p.trimDk,MK.Trim,V(0,0,(j&1)==0?25f:-25f));                                       // zigzag del relieve
      for(int l=0;l<3;l++) Q(g,V(0,0.30f-l*0.07f,hz+0.012f),V(tw*0.86f-l*0.03f,0.055f,0.02f),
        (l&1)==0?plateHi:p.plate,MK.Plate);                                               // fleje de cintura
      foreach(float sx in Sd) {
        Q(g, V(0,0.36f,hz+0.032f), V(0.06f,0.66f,0.02f), p.under, MK.Under, V(0,0,sx*32f)); // cinturón diagonal frontal
        Q(g, V(sx*0.12f,0.5f,hz+0.046f), V(0.05f,0.05f,0.02f), p.trim, MK.Trim);          // abrazadera del cinturón
        Q(g, V(sx*0.12f,0.5f,hz+0.058f), V(0.026f,0.026f,0.01f), p.under, MK.Under);      // sello del eslabón
        Q(g, V(0,0.36f,bk-0.032f), V(0.06f,0.66f,0.02f), p.under, MK.Under, V(0,0,sx*32f));// cinturón diagonal trasero
        Q(h, V(sx*0.2f,-0.05f,td*0.5f+0.04f), V(0.1f,0.1f,0.06f), p.leather, MK.Under);   // bolsa de cadera ±
        Q(h, V(sx*0.2f,-0.02f,td*0.5f+0.072f), V(0.11f,0.05f,0.02f), p.plateHi, MK.Plate);// solapa de cada bolsa
        Q(h, V(sx*0.2f,-0.04f,td*0.5f+0.084f), V(0.02f,0.02f,0.01f), p.trim, MK.Trim);    // broche
      }
      Q(g, V(0,0.36f,hz+0.048f), V(0.07f,0.07f,0.02f), p.trim, MK.Trim, V(0,0,45f));      // broche frontal
      Q(g, V(0,0.36f,hz+0.06f), V(0.03f,0.03f,0.01f), p.glow, MK.Hot, V(0,0,45f));         // gema brillante del broche
      Q(g, V(-0.13f,0.28f,hz+0.06f), V(0.035f,0.14f,0.025f), p.under, MK.Under, V(0,0,32f));// funda ladeada
      Q(g, V(-0.18f,0.36f,hz+0.06f), V(0.08f,0.02f,0.02f), p.trim, MK.Trim, V(0,0,32f));  // guarda de la funda
      Q(g, V(-0.205f,0.41f,hz+0.06f), V(0.03f,0.07f,0.02f), p.leather, MK.Under, V(0,0,32f));// cuero de agarre de la empuñadura
      for(int layer=0;layer<2;layer++) for(int j=0;j<9;j++) {   // dos capas de plumas: se ve por detrás
        float a=(j-4)*20f, d=(0.26f+layer*0.05f);
        float x=Mathf.Sin(a*UnityEngine.Mathf.Deg2Rad)*d, z=Mathf.Cos(a*UnityEngine.Mathf.Deg2Rad)*(0.14f+layer*0.03f)-0.02f;
        Feather(g,V(x,0.72f-layer*0.05f,z),V(-14f-layer*8f,a*0.5f,-a*0.7f),0.22f+layer*0.06f,0.09f,
          ((j+layer)&1)==0?p.cloth:p.clothDk,p.accent,MK.Cloth);
      }
      for(int j=0;j<5;j++) Feather(g,V((j-2)*0.1f,0.72f,-0.18f),V(12f,0,(j-2)*10f),0.28f,0.1f,p.cloth,p.accent,MK.Cloth); // plumas detrás
      Q(g, V(0,0.075f,0), V(tw+0.05f,0.08f,td+0.05f), p.leather, MK.Under);               // cinturón
      Q(g, V(0,0.075f,hz+0.035f), V(0.09f,0.08f,0.02f), p.trim, MK.Trim);                 // hebilla
      Q(g, V(0,0.075f,hz+0.047f), V(0.05f,0.04f,0.01f), p.leather, MK.Under);             // aguja
      float ox=td*0.5f+0.02f;                                                             // faldones de cadera
      foreach(float sx in Sd) {
        Q(h, V(sx*0.15f,-0.14f,ox), V(0.22f,0.22f,0.03f), p.plateHi, MK.Plate, V(-6f,0f,sx*-5f)); // faldón cara ext.
        Q(h, V(sx*0.15f,-0.05f,ox+0.017f), V(0.2f,0.01f,0.006f), p.trimDk, MK.Trim, V(-6f,0f,sx*-5f)); // carena
        Q(h, V(sx*(hx+0.02f),-0.13f,0), V(0.03f,0.22f,0.24f), p.plate, MK.Plate, V(0f,0f,sx*6f));       // cara lateral continua
        Feather(h,V(sx*0.15f,-0.24f,ox+0.01f),V(-6f,0f,sx*6f),0.16f,0.07f,p.cloth,p.accent,MK.Cloth);   // plumilla cortada
      }
      Q(g, V(0,0.38f,bk-0.008f), V(tw*0.66f,0.32f,0.02f), p.plateHi, MK.Plate);           // placa de la espalda
      for(int j=0;j<4;j++) Q(g,V(-tw*0.3f+j*tw*0.2f,0.53f,bk-0.02f),V(0.02f,0.01f,0.006f),
        p.trimDk,MK.Trim);                                                                // punteado
    }

    /// <summary>[Corvo] Brazal Rogue + pauldrón liviano: plumaje sólo en el hombro
    /// izquierdo, brazo de arquero ajustado.</summary>
    static void ArmRavenRogue(Transform ag, MythicSets.Pal p, float aw, float sx) {
      if(sx<0) {
        Q(ag, V(sx*0.02f,0.03f,0), V(aw+0.12f,0.08f,aw+0.16f), p.plate, MK.Plate);        // hombrera escueta
        Q(ag, V(sx*0.04f,-0.02f,0), V(aw+0.12f,0.06f,aw+0.15f), p.plateHi, MK.Plate,
          V(0,0,-sx*14f));                                                                // fleje
        FeatherFan(ag,V(sx*0.08f,0.07f,-0.08f),0f,sx*20f,sx*70f,5,0.30f,0.09f,
          p.cloth,p.accent,MK.Cloth,0.04f);                                               // plumilla
      } else {
        Q(ag, V(0,0.02f,0), V(aw+0.08f,0.07f,aw+0.10f), p.plate, MK.Plate);               // hombro sin plumilla
        Q(ag, V(0,-0.025f,0), V(aw+0.09f,0.012f,aw+0.11f), p.trimDk, MK.Trim);           // flejecillo
      }
      Q(ag, V(0,-0.25f,0), V(aw+0.03f,0.52f,aw+0.05f), p.plate, MK.Plate);                // espadilla
      Q(ag, V(sx*(aw*0.5f+0.017f),-0.22f,0), V(0.008f,0.4f,0.012f), p.plateDk, MK.Plate); // juntura de espadilla LATERAL
      for(int j=0;j<4;j++) Q(ag,V(sx*(aw*0.5f+0.02f),-0.08f-j*0.09f,0),
        V(0.008f,0.012f,0.03f),p.trimDk,MK.Trim);                                         // nervios de la espadilla
      Q(ag, V(0,-0.27f,aw*0.5f+0.03f), V(aw*0.7f,0.06f,0.02f), p.plateHi, MK.Plate);      // vuelta de la espadilla
      Q(ag, V(0,-0.12f,0), V(aw+0.045f,0.03f,aw+0.065f), p.under, MK.Under);              // costilla NEGRA
      Q(ag, V(0,-0.43f,0), V(aw+0.05f,0.15f,aw+0.07f), p.plateHi, MK.Plate);              // brazal
      for(int j=0;j<3;j++) Q(ag,V(0,-0.38f-j*0.05f,0),V(aw+0.07f,0.012f,aw+0.09f),p.under,MK.Under); // cordel tensor a la vista
      for(int d=0;d<3;d++) Q(ag,V(sx*(aw*0.5f+0.04f),-0.38f-d*0.05f,0),
        V(0.012f,0.03f,0.04f),p.trimDk,MK.Trim,V((d&1)==0?30f:-30f,0,0));                 // tirantes de remache
      Feather(ag,V(sx*(aw*0.5f+0.045f),-0.36f,-0.03f),V(0,0,sx*160f),0.18f,0.06f,p.cloth,p.accent,MK.Cloth); // pata de cuervo
      Q(ag, V(0,-0.6f,0.02f), V(aw+0.06f,0.16f,aw+0.1f), p.leather, MK.Under);            // cuero de la muñeca
      Q(ag, V(0,-0.54f,aw*0.5f+0.075f), V(aw*0.6f,0.04f,0.02f), p.plateHi, MK.Plate);     // vuelta
      for(int d2=0;d2<3;d2++) Q(ag,V((d2-1)*aw*0.3f,-0.66f,aw*0.5f+0.075f),
        V(0.025f,0.02f,0.015f),p.trim,MK.Trim);                                          // hebillas
    }

    // ============ PLAGUE — CARMESÍ + PLATA + ORO ============

    /// <summary>[Plague] Brazo carmesí: plataforma + espadilla con surcos + fleje de oro
    /// + faldón de cuero, lado ±sx.</summary>
    static void ArmPlague(Transform ag, MythicSets.Pal p, float aw, float sx) {
      Q(ag, V(0,0.02f,0), V(aw+0.08f,0.08f,aw+0.10f), p.plate, MK.Plate);                 // plataforma carmesí
      Q(ag, V(0,-0.25f,0), V(aw+0.05f,0.52f,aw+0.07f), p.plate, MK.Plate);                 // espadilla carmesí
      Q(ag, V(0,-0.27f,aw*0.5f+0.04f), V(aw*0.8f,0.012f,0.012f), p.plateDk, MK.Plate);   // junta
      Q(ag, V(sx*(aw*0.5f+0.035f),-0.2f,0), V(0.008f,0.36f,0.012f), p.plateDk, MK.Plate);// surco lateral (sólo este lado)
      Q(ag, V(0,-0.47f,0), V(aw+0.1f,0.08f,aw+0.12f), p.plateHi, MK.Plate);              // placa fleje carmesí
      Q(ag, V(0,-0.5f,0), V(aw+0.11f,0.016f,aw+0.13f), p.trim, MK.Trim);                // fleje de oro
      Q(ag, V(0,-0.6f,0.02f), V(aw+0.06f,0.18f,aw+0.1f), p.leather, MK.Under);           // faldón de cuero
      Q(ag, V(sx*(aw*0.5f+0.04f),-0.6f,0.02f), V(0.02f,0.05f,0.05f), p.trim, MK.Trim);   // cierre de oro
    }

    /// <summary>[Plague] Coraza carmesí con collar alto, capa de plumas, criatura sobre
    /// el hombro, dragón de escamas brillantes y faldones.</summary>
    static void TorsoPlague(Transform g, Transform h, MythicSets.Pal p, float tw, float td) {
      float hx=tw*0.5f, hz=td*0.5f+0.005f, bk=-hz;
      Q(g, V(0,0.31f,0), V(tw+0.03f,0.6f,td+0.03f), p.plate, MK.Plate);                  // plataforma carmesí
      Q(g, V(0.04f,0.36f,hz+0.012f), V(0.03f,0.5f,0.02f), p.plateDk, MK.Plate);          // sello/costura
      foreach(float sx in Sd) for(int j=0;j<4;j++) Q(g, V(sx*0.1f+0.04f,0.56f-j*0.11f,hz+0.025f),
        V(0.035f,0.035f,0.02f), p.trim,MK.Trim,V(0,0,45f));                              // botones de oro
      // Collar alto carmesí
      Q(g, V(0,0.74f,-0.16f), V(0.48f,0.2f,0.05f), p.plateHi, MK.Plate, V(-10f,0f,0f));
      foreach(float sx in Sd) Q(g, V(sx*0.24f,0.72f,0.02f), V(0.05f,0.18f,0.32f), p.plateHi, MK.Plate,
        V(0,0,-sx*12f));                                                                  // alas del collar
      for(int layer=0;layer<2;layer++) for(int j=0;j<9;j++) {   // dos capas = silueta de espalda
        float a=(j-4)*21f, d=(0.26f+layer*0.06f);
        float x=Mathf.Sin(a*UnityEngine.Mathf.Deg2Rad)*d, z=Mathf.Cos(a*UnityEngine.Mathf.Deg2Rad)*(0.15f+layer*0.03f)-0.03f;
        Feather(g,V(x,0.7f-layer*0.06f,z),V(-12f-layer*6f,a*0.5f,-a*0.7f),0.24f+layer*0.06f,0.10f,
          ((j+layer)&1)==0?p.cloth:p.clothDk,p.accent,MK.Cloth);
      }
      // Criatura posada en el hombro.
      { var sierp=VoxelFactory.Pivot(g,V(-hx-0.05f,0.76f,-0.02f),"Corvo");
        sierp.localRotation=Quaternion.Euler(0,20,0);
        { var cc = UnityEngine.Color.Lerp(p.cloth, UnityEngine.Color.black, 0.3f); // cuerpo oscurecido
          Q(sierp,V(0,0.10f,0),V(0.16f,0.16f,0.26f),cc,MK.Cloth);             // cuerpo
          Q(sierp,V(0,0.22f,0.1f),V(0.12f,0.12f,0.12f),cc,MK.Cloth);          // cabeza
          Q(sierp,V(0,0.20f,0.2f),V(0.04f,0.04f,0.12f),
            UnityEngine.Color.Lerp(cc,UnityEngine.Color.white,0.10f),MK.Plate,V(15f,0,0)); // pico
          foreach(float sx in Sd) Q(sierp,V(sx*0.062f,0.24f,0.13f),              // ojos rojos
            V(0.01f,0.025f,0.025f),new UnityEngine.Color(1f,0.15f,0.2f),MK.Hot);
          foreach(float sx in Sd) Feather(sierp,V(sx*0.08f,0.16f,0.02f),          // alas
            V(30,0,sx*40),0.3f,0.12f,cc,p.accent,MK.Cloth);
          Feather(sierp,V(0,0.08f,-0.12f),V(-60,0,0),0.25f,0.1f,cc,p.accent,MK.Cloth); // cola
          foreach(float sx in Sd) Q(sierp,V(sx*0.04f,-0.01f,0.04f),              // patas de oro
            V(0.02f,0.05f,0.06f),p.trimDk,MK.Trim); }
        // Cadena de oro + correa diagonal + dragón de escamas brillantes.
        for(int j=0;j<6;j++) { float f=j/5f; Q(g,V(Mathf.Lerp(-0.2f,0.18f,f),0.33f-Mathf.Sin(f*Mathf.PI)*0.06f,hz+0.035f),V(0.03f,0.015f,0.01f),p.trim,MK.Trim); }
        Q(g,V(0,0.34f,hz+0.035f),V(0.07f,0.72f,0.02f),p.leather,MK.Under,V(0,0,-38f));
        var dragon=new UnityEngine.Color[]{p.glow,H2("c07aff"),p.glow,H2("")};
        for(int j=0;j<4;j++) { float f=(j+0.5f)/4f;
          var dp=V(Mathf.Lerp(-0.2f,0.2f,f)*-1,Mathf.Lerp(0.6f,0.12f,f),hz+0.06f);
          Q(g,dp,V(0.045f,0.08f,0.04f),dragon[j],MK.Hot);          // escama
          Q(g,dp+V(0,0.05f,0),V(0.035f,0.025f,0.035f),p.trim,MK.Trim); } // cresta
        Q(g,V(0,0.075f,0),V(tw+0.06f,0.08f,td+0.06f),p.leather,MK.Under);                 // cinturón
        Q(g,V(0,0.075f,hz+0.04f),V(0.1f,0.08f,0.02f),p.trim,MK.Trim); }                   // hebilla
      float ox=td*0.5f+0.025f;                                                           // faldones
      foreach(float sx in Sd) {
        Q(h, V(sx*0.16f,-0.26f,ox), V(0.22f,0.5f,0.03f), p.plate, MK.Plate, V(-4f,0f,sx*-4f));
        Q(h, V(sx*0.16f,-0.505f,ox+0.016f), V(0.22f,0.02f,0.02f), p.trimDk, MK.Trim, V(-4f,0f,sx*-4f));
        Q(h, V(sx*(hx+0.03f),-0.26f,-0.02f), V(0.03f,0.5f,td*0.9f), p.plate, MK.Plate, V(0,0,sx*5f)); // cara lateral lisa
      }
      Q(h, V(0,-0.29f,-ox), V(tw*0.95f,0.56f,0.03f), p.plate, MK.Plate, V(6f,0,0));       // faldón trasero
      Q(h, V(0,-0.29f,-ox-0.018f), V(0.02f,0.5f,0.01f), p.plateDk, MK.Plate, V(6f,0,0));  // juntura
      Q(g, V(0,0.38f,bk-0.01f), V(tw*0.5f,0.06f,0.02f), p.trimDk, MK.Trim);              // pasador trasero
    }

    // ============ SHOGUN — LAMAS APILADAS ============

    /// <summary>[Shogun] Coraza de lamas delante y detrás, cinturón con flecos, marco del
    /// pecho, emblema en rombo, obi y faldilla de lamas en cuatro paneles + trasero.</summary>
    static void TorsoShogun(Transform g, Transform h, MythicSets.Pal p, float tw, float td) {
      float hx=tw*0.5f;
      float hz=td*0.5f+0.005f;
      float bk=-hz;
      Q(g,V(0,0.31f,0),V(tw+0.01f,0.58f,td+0.01f),p.under,MK.Under);                    // base oscura
      for(int j=0;j<5;j++) { float y=0.16f+j*0.088f; var lc=(j&1)==0?p.plate:p.plateHi; // lamas del tronco
        Lame(g,V(0,y,hz+0.02f),V(tw+0.03f,0.08f,0.035f),Vector3.zero,lc,p.cloth,MK.Plate,9);
        Lame(g,V(0,y,bk-0.02f),V(tw+0.03f,0.08f,0.035f),V(0,180f,0),lc,p.cloth,MK.Plate,7);
        foreach(float sx in Sd) Q(g,V(sx*(hx+0.025f),y,0),V(0.035f,0.08f,td+0.05f),lc,MK.Plate);
      }
      Q(g,V(0,0.585f,hz+0.012f),V(tw*0.9f,0.08f,0.02f),p.clothDk,MK.Cloth);
      for(int j=0;j<7;j++) Q(g,V(-tw*0.36f+j*tw*0.12f,0.585f,hz+0.024f),V(0.012f,0.06f,0.006f)
,        p.cloth,MK.Cloth); // flecos del cinturón
      Framed(g,V(0,0.64f,hz+0.025f),Vector3.zero,V(tw*0.62f,0.09f,0.04f),p.plateHi,MK.Plate,p.trim,0.012f); // marco del pecho
      foreach(float sx in Sd) {                                                          // hombros del peto
        Q(g,V(sx*hx*0.55f,0.66f,0),V(0.14f,0.05f,td+0.08f),p.plate,MK.Plate);
        Q(g,V(sx*hx*0.55f,0.69f,0),V(0.1f,0.012f,td+0.06f),p.trimDk,MK.Trim);
        Q(g,V(sx*hx*0.55f,0.66f,hz+0.045f),V(0.04f,0.04f,0.02f),p.trim,MK.Trim,V(0,0,45f));
        Q(g,V(sx*hx*0.55f,0.66f,bk-0.045f),V(0.04f,0.04f,0.02f),p.trim,MK.Trim,V(0,0,45f));
      }
      Q(g,V(0,0.46f,hz+0.06f),V(0.15f,0.15f,0.025f),p.trim,MK.Trim,V(0,0,45f));          // emblema: estrella de oro
      Q(g,V(0,0.46f,hz+0.06f),V(0.15f,0.15f,0.025f),p.trim,MK.Trim);
      Q(g,V(0,0.46f,hz+0.075f),V(0.08f,0.08f,0.02f),p.accent,MK.Plate,V(0,0,45f));
      Q(g,V(0,0.46f,hz+0.087f),V(0.035f,0.035f,0.01f),p.glow,MK.Hot,V(0,0,45f));
      Q(g,V(0,0.48f,bk-0.05f),V(0.14f,0.07f,0.03f),p.cloth,MK.Cloth);                   // nudo trasero
      foreach(float sx in Sd) Q(g,V(sx*0.035f,0.38f,bk-0.05f),V(0.04f,0.18f,0.02f),p.clothDk,MK.Cloth,V(0,0,sx*12f)); // cabos del nudo
      Q(g,V(0,0.08f,0),V(tw+0.06f,0.07f,td+0.06f),p.cloth,MK.Cloth);                    // obi
      float ox=td*0.5f+0.03f;
      for(int s=0;s<4;s++) {                                                             // faldilla: dos paneles frontales + dos laterales
        Vector3 o; float ry, w;
        if(s<2) { o=V(s==0?-0.15f:0.15f,0,ox); ry=0f; w=0.27f; }
        else { float sx=s==2?-1f:1f; o=V(sx*(hx+0.035f),0,0); ry=sx*90f; w=td+0.06f; }
        for(int t=0;t<4;t++) Lame(h,o+Quaternion.Euler(0,ry,0)*V(0,-0.05f-t*0.075f,t*0.012f),
          V(w+t*0.015f,0.07f,0.03f),V(-6f-t*2f,ry,0),(t&1)==0?p.plate:p.plateHi,p.cloth,MK.Plate,5);
      }
      for(int t=0;t<4;t++) Lame(h,V(0,-0.05f-t*0.075f,-ox-t*0.012f),V(tw*0.9f+t*0.015f,0.07f,0.03f),
        V(6f+t*2f,180f,0),(t&1)==0?p.plate:p.plateHi,p.cloth,MK.Plate,7);               // panel trasero
    }

    /// <summary>[Shogun] Sode de cinco lamas sobre una cresta de oro, manga de tela con
    /// placas cosidas, brazal y guante con guarda lateral.</summary>
    static void ArmShogun(Transform ag, MythicSets.Pal p, float aw, float sx) {
      Q(ag,V(sx*0.05f,0.07f,0),V(0.08f,0.05f,aw+0.26f),p.trim,MK.Trim,V(0,0,-sx*14f));  // cresta del hombro
      for(int j=0;j<5;j++) Lame(ag,V(sx*(aw*0.5f+0.07f+j*0.012f),0.03f-j*0.075f,0),V(aw+0.26f,0.07f,0.035f),
        V(0,sx*90f,-sx*(14f+j*2f)),(j&1)==0?p.plate:p.plateHi,p.cloth,MK.Plate,6);     // sode
      Q(ag,V(0,-0.235f,0),V(aw+0.03f,0.55f,aw+0.05f),p.clothDk,MK.Cloth);                // manga
      for(int j=0;j<4;j++) Q(ag,V(sx*(aw*0.5f+0.02f),-0.1f-j*0.09f,0),V(0.02f,0.07f,aw*0.7f),p.plate,MK.Plate); // placas laterales
      for(int j=0;j<4;j++) Q(ag,V(0,-0.1f-j*0.09f,aw*0.5f+0.03f),V(aw*0.6f,0.06f,0.012f),p.plate,MK.Plate);   // placas frontales
      for(int j=0;j<5;j++) Q(ag,V(sx*(aw*0.5f+0.032f),-0.06f-j*0.085f,0),V(0.006f,0.02f,aw*0.4f),p.cloth,MK.Cloth); // cordones
      Q(ag,V(0,-0.27f,-aw*0.5f-0.03f),V(aw*0.5f,0.08f,0.012f),p.plateHi,MK.Plate);       // placa trasera del codo
      Q(ag,V(0,-0.45f,0),V(aw+0.06f,0.08f,aw+0.08f),p.plate,MK.Plate);                   // brazal
      Q(ag,V(0,-0.49f,0),V(aw+0.07f,0.015f,aw+0.09f),p.trim,MK.Trim);                    // fleje de oro
      Q(ag,V(0,-0.6f,0.02f),V(aw+0.06f,0.18f,aw+0.1f),p.under,MK.Under);                 // guante
      Q(ag,V(sx*(aw*0.5f+0.045f),-0.6f,0.02f),V(0.025f,0.14f,0.16f),p.plate,MK.Plate);   // guarda lateral
    }

    // ============ RONIN — KIMONO + LAMAS ============

    /// <summary>[Ronin] Kimono con solapas cruzadas, lamas delante y detrás, tirantes de
    /// cuero, obi anudado y dos faldones frontales.</summary>
    static void TorsoRonin(Transform g, Transform h, MythicSets.Pal p, float tw, float td) {
      float hx=tw*0.5f, hz=td*0.5f+0.005f, bk=-hz;
      Q(g, V(0,0.31f,0), V(tw+0.02f,0.6f,td+0.02f), p.cloth, MK.Cloth);                  // kimono
      foreach(float sx in Sd) Q(g, V(sx*0.07f,0.6f,hz+0.012f), V(0.09f,0.24f,0.02f), p.clothDk, MK.Cloth, V(0,0,-sx*24f)); // solapas cruzadas
      for(int j=0;j<4;j++) { float y=0.16f+j*0.085f; var lc=(j&1)==0?p.plate:p.plateHi; // lamas
        Lame(g, V(0,y,hz+0.02f), V(tw*0.92f,0.078f,0.035f), Vector3.zero, lc, p.accentDk, MK.Plate, 6);
        Lame(g, V(0,y,bk-0.02f), V(tw*0.92f,0.078f,0.035f), V(0,180f,0), lc, p.accentDk, MK.Plate, 5);
        foreach(float sx in Sd) Q(g, V(sx*(hx+0.02f),y,0), V(0.03f,0.078f,td+0.04f), p.plate, MK.Plate);
      }
      foreach(float sx in Sd) Q(g, V(sx*0.17f,0.52f,hz+0.012f), V(0.04f,0.2f,0.02f), p.leather, MK.Under); // tirantes
      Q(g, V(0,0.08f,0), V(tw+0.07f,0.11f,td+0.07f), p.accentDk, MK.Cloth);              // obi
      Q(g, V(0.1f,0.08f,hz+0.05f), V(0.1f,0.08f,0.04f), p.accentDk, MK.Cloth, V(0,0,25f)); // nudo del obi
      Q(g, V(0.12f,0,hz+0.05f), V(0.04f,0.14f,0.02f), p.accentDk, MK.Cloth, V(0,0,12f));  // cabo del nudo
      float ox=td*0.5f+0.02f;
      foreach(float sx in Sd) Q(h, V(sx*0.15f,-0.12f,ox), V(0.24f,0.2f,0.03f), p.plate, MK.Plate, V(-6f,0,0)); // faldones
    }

    /// <summary>[Ronin] Sode de tres lamas, manga ancha con costura, atadura del antebrazo,
    /// brazal y guante.</summary>
    static void ArmRonin(Transform ag, MythicSets.Pal p, float aw, float sx) {
      for(int j=0;j<3;j++) Lame(ag, V(sx*(aw*0.5f+0.05f+j*0.01f),0.02f-j*0.065f,0), V(aw+0.14f,0.06f,0.03f),
        V(0,sx*90f,-sx*(12f+j*3f)), (j&1)==0?p.plate:p.plateHi, p.accentDk, MK.Plate, 4); // sode
      Q(ag, V(0,-0.2f,0), V(aw+0.1f,0.42f,aw+0.12f), p.cloth, MK.Cloth);                 // manga ancha
      Q(ag, V(0,-0.2f,aw*0.5f+0.062f), V(0.012f,0.4f,0.008f), p.clothDk, MK.Cloth);      // costura
      Q(ag, V(0,-0.35f,0), V(aw+0.04f,0.1f,aw+0.06f), p.clothDk, MK.Cloth);              // atadura
      Q(ag, V(0,-0.39f,0), V(aw+0.11f,0.02f,aw+0.13f), p.clothDk, MK.Cloth);             // borde de la manga
      Q(ag, V(0,-0.47f,0), V(aw+0.04f,0.12f,aw+0.06f), p.plate, MK.Plate);               // brazal
      Q(ag, V(0,-0.45f,0), V(aw+0.06f,0.012f,aw+0.08f), p.leather, MK.Under);            // correa
      Q(ag, V(0,-0.6f,0.02f), V(aw+0.05f,0.16f,aw+0.09f), p.under, MK.Under);            // guante
    }
  }
}
