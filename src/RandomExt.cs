namespace SelvaNex
{
    // Sorteio num intervalo com um System.Random semeado, como o Random.Range da Unity para float.
    public static class RandomExt
    {
        public static float Range(this System.Random r, float a, float b) => a + (float)r.NextDouble() * (b - a);
    }
}
