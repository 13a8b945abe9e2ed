/*
 * Packs float voice samples into 4-bit IMA ADPCM and back. Encode predicts each 16-bit sample from
 * the previous reconstructed one and stores a quantized difference. Decode replays the same
 * predictor and step adaptation from the header. Both must update pred and index with identical
 * arithmetic, or the decoded signal drifts away from the encoded one.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>IMA ADPCM de 4 bits da voz: 4 bytes de cabeçalho (amostra inicial em 16 bits e o
    /// índice do passo) e depois duas amostras por byte, a primeira no nibble baixo.</summary>
    public static class Adpcm
    {
        /// <summary>
        /// Step-index change applied after each code; the sign bit does not affect it, so codes 3
        /// and 11 adapt the same way.
        /// </summary>
        static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };
        static readonly int[] StepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
            50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
            15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
        };

        static short Pcm(float x) => (short)Mathf.Clamp(Mathf.RoundToInt(x * 32767f), -32768, 32767);

        public static byte[] Encode(float[] samples)
        {
            int count = samples != null ? samples.Length : 0;
            // Empty input gives an all-zero header, which Decode turns into zero samples.
            if (count == 0) return new byte[4];
            int first = Pcm(samples[0]);
            // O índice inicial vem do tamanho do primeiro salto, para o começo não sair abafado.
            int index = 0;
            if (count > 1)
            {
                // The index grows until its step reaches a quarter of the jump; a jump of 1000
                // stops at the first step of at least 250, capped at 88.
                int d = System.Math.Abs(Pcm(samples[1]) - first);
                while (index < 88 && StepTable[index] < d / 4) index++;
            }
            // Header plus one byte per two samples, rounded up: 5 samples give 4 + 3 = 7 bytes.
            var outp = new byte[4 + (count + 1) / 2];
            outp[0] = (byte)(first & 0xFF); outp[1] = (byte)((first >> 8) & 0xFF); outp[2] = (byte)index; outp[3] = 0;
            int pred = first;
            for (int i = 0; i < count; i++)
            {
                int step = StepTable[index];
                int diff = Pcm(samples[i]) - pred;
                // Bit 8 is the sign; bits 4, 2 and 1 add step, step/2 and step/4 to a base of
                // step/8. With step 16 and diff 13: 13 < 16, then 13 ≥ 8 sets 2 leaving 5, and 5 ≥
                // 4 sets 1, so code 3 and delta 2 + 8 + 4 = 14.
                int code = 0;
                if (diff < 0) { code = 8; diff = -diff; }
                int delta = step >> 3;
                if (diff >= step) { code |= 4; diff -= step; delta += step; }
                if (diff >= step >> 1) { code |= 2; diff -= step >> 1; delta += step >> 1; }
                if (diff >= step >> 2) { code |= 1; delta += step >> 2; }
                // pred tracks the reconstructed value, not the input, so quantization error does
                // not accumulate.
                pred = (code & 8) != 0 ? pred - delta : pred + delta;
                pred = Mathf.Clamp(pred, -32768, 32767);
                index = Mathf.Clamp(index + IndexTable[code], 0, 88);
                // Even samples assign the byte (low nibble), which clears it; odd samples OR into
                // the high nibble.
                if ((i & 1) == 0) outp[4 + i / 2] = (byte)code;
                else outp[4 + i / 2] |= (byte)(code << 4);
            }
            return outp;
        }

        /// <summary>Decodifica em dst e devolve quantas amostras escreveu (no máximo dst.Length).</summary>
        public static int Decode(byte[] data, float[] dst)
        {
            if (data == null || dst == null || data.Length < 4) return 0;
            int pred = (short)(data[0] | (data[1] << 8));
            int index = Mathf.Clamp(data[2], 0, 88);
            // An odd sample count leaves a zero high nibble in the last byte, which also decodes
            // as one extra sample.
            int n = System.Math.Min((data.Length - 4) * 2, dst.Length);
            for (int i = 0; i < n; i++)
            {
                int b = data[4 + i / 2];
                int code = (i & 1) == 0 ? b & 0x0F : b >> 4;
                int step = StepTable[index];
                int delta = step >> 3;
                if ((code & 4) != 0) delta += step;
                if ((code & 2) != 0) delta += step >> 1;
                if ((code & 1) != 0) delta += step >> 2;
                pred = (code & 8) != 0 ? pred - delta : pred + delta;
                pred = Mathf.Clamp(pred, -32768, 32767);
                index = Mathf.Clamp(index + IndexTable[code], 0, 88);
                dst[i] = pred / 32768f;
            }
            return n;
        }
    }
}
