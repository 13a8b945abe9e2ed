namespace SelvaNex
{
    /// <summary>
    /// Evento da Festa, criado pelo anfitrião e aplicado igual em todos: tipo t, lugar p, detalhe q,
    /// números a, b e c e um texto opcional s (avisos e faixas).
    /// </summary>
    public struct PEv { public byte t, p, q; public short a, b; public int c; public string s; }
}
