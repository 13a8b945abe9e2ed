using UnityEngine;

namespace SelvaNex
{
    /// <summary>Quem é o personagem na abertura (gênero e raça), as falas sobre a sua origem e o visual dos
    /// personagens da história.</summary>
    public partial class WorldMode
    {
        // =========================================================================================
        //  PERSONAGEM E ROTEIRO
        // =========================================================================================

        string OpKid => Save.look != null && Save.look.gender == 1 ? "garota" : "garoto";
        /// <summary>
        /// The race is clamped to 0..2 so that the line and look switches always hit a defined
        /// case. When there is no look, race 0 is used.
        /// </summary>
        int OpRace => Save.look != null ? Mathf.Clamp(Save.look.race, 0, 2) : 0;

        /// <summary>A fala de Thalor sobre a origem da raça do personagem.</summary>
        string ThalorRaceLine()
        {
            switch (OpRace)
            {
                // Race 1 gets this line; race 0 and any out-of-range value fall through to the
                // default.
                case 1: return "Lumenrael mandou uma expedição para fora do Manto, anos atrás, atrás de sobreviventes. Nunca voltou. Lumenrael ainda chora os seus perdidos… e você é um deles.";
                case 2: return "Os Primordiais lutaram contra a corrupção quando ergueram o Castelo do Firmamento, e muitos ficaram do lado de fora quando o Manto se fechou. Suas runas lembram disso, mesmo que você não lembre.";
                default: return "Quando os anciões ergueram Himmelstor, nem todos chegaram a tempo. Você é descendente dos que ficaram. Lá em cima, ninguém fala deles.";
            }
        }

        string LyraRaceLine()
        {
            switch (OpRace)
            {
                case 1: return "Vou mandar um mensageiro a Lumenrael. Eles vão querer saber que um dos seus voltou.";
                case 2: return "As runas brilham em você como nos murais de Aurivantus. Os Primordiais vão querer te conhecer.";
                default: return "Um Humano que voltou para casa, depois de tantas gerações… Himmelstor também é sua.";
            }
        }

        /// <summary>Monta o visual de um personagem a partir dos estilos e das cores em hexadecimal.</summary>
        static CharacterLook OpLook(int gender, int hair, int eye, int outfit,
            string hairC, string skinC, string eyeC, string outfitC, string accC, int race = 0, int beard = 0, int acc = 0)
        {
            // Every colour is given as a hex string and converted by OC. Beard and accessory
            // default to 0.
            return new CharacterLook
            {
                gender = gender, hairStyle = hair, eyeStyle = eye, outfitStyle = outfit, race = race,
                beard = beard, accessory = acc,
                hairO = OC(hairC), skinO = OC(skinC), eyeO = OC(eyeC), outfitO = OC(outfitC), accentO = OC(accC),
            };
        }

        /// <summary>Toren, o capitão da patrulha: cabelo grisalho, barba e roupa marrom.</summary>
        static CharacterLook TorenLook() =>
            OpLook(0, 5, 6, 4, "c8c8c4", "c89a74", "8ab0d0", "5a4632", "8a6a3a", 0, 7);

        /// <summary>Hask: cabelo castanho-avermelhado, barba e roupa marrom, sem acessório.</summary>
        static CharacterLook HaskLook() =>
            OpLook(0, 2, 2, 3, "6a3a1a", "c88f62", "c87a3a", "4a3a2a", "8a8a90", 0, 8);

        /// <summary>O visual do sobrevivente conforme a raça: 0 Humano, 1 Filho do Manto e 2 Primordial.</summary>
        static CharacterLook SurvLook(int k)
        {
            // The index matches OpRace. Any value outside 0 and 1 takes the race-2 look.
            switch (k)
            {
                case 0: return OpLook(1, 9, 3, 1, "8a5a3a", "f2d0b0", "5ab0ff", "6a5a4a", "a08060");
                case 1: return OpLook(0, 59, 2, 1, "dff3d8", "f6e2cf", "5fe0b0", "4a5a4a", "b0a070", 1);
                default: return OpLook(0, 65, 6, 3, "4a4a52", "8a8a90", "ffcf3f", "5a4a3a", "8a6a3a", 2);
            }
        }
    }
}
