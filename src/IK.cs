namespace SelvaNex
{
    /// <summary>
    /// Botões do controle mostrados nas dicas (MgHint.kind): 0..9 são botões, 100 e 101 os direcionais.
    /// Os nomes dizem para que o mini-jogo usa cada um.
    /// </summary>
    public static class IK
    {
        public const int Jump = 0, Dash = 1, Punch = 2, Attack = 3, Switch = 4, Skill = 5, Block = 6, Drive = 7, Use = 8, Alt = 9;
        public const int Move = 100, Aim = 101, Steer = Move;

        static readonly string[] Pad = { "A", "B", "X", "Y", "LB", "RB", "LT", "RT", "LS", "RS" };

        /// <summary>Nome do botão no controle.</summary>
        public static string PadName(int kind)
        {
            if (kind == Move) return "L";
            if (kind == Aim) return "R";
            return kind >= 0 && kind < Pad.Length ? Pad[kind] : "?";
        }
    }
}
