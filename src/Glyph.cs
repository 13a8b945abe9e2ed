namespace SelvaNex
{
    // Glifo flutuante do mundo (WorldMode.glyphs guarda a lista; ainda sem campos em uso).
    public class Glyph
    {
    }
}
