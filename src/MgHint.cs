namespace SelvaNex
{
    /// <summary>
    /// Uma linha dos controles no guia do mini-jogo: o que faz, o botão do controle (IK) e as teclas.
    /// Or junta um segundo botão do controle que faz o mesmo.
    /// </summary>
    public class MgHint
    {
        public string label;
        public int kind;
        public int alt = -1;
        public string[] keys;

        public MgHint(string label, int kind, params string[] keys)
        {
            this.label = label; this.kind = kind; this.keys = keys ?? new string[0];
        }

        public MgHint Or(int otherKind) { alt = otherKind; return this; }
    }
}
