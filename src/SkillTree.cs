namespace SelvaNex
{
    /// <summary>
    /// A árvore de talentos antiga, por pontos (Save.ranks guarda o posto de cada nó). Três
    /// ramos: 0 Força, 1 Agilidade, 2 Arcano. Hoje as passivas ficam em PassiveTree; os postos
    /// continuam no save e são devolvidos como pontos ao resetar.
    /// </summary>
    public static class SkillTree
    {
        public class Node
        {
            public string name;
            public int branch;
            public int max;          // posto máximo
        }

        static Node N(string name, int branch, int max) => new Node { name = name, branch = branch, max = max };

        public static readonly Node[] Nodes =
        {
            N("Golpe Pesado", 0, 5), N("Pele Grossa", 0, 5), N("Fúria", 0, 3), N("Impacto", 0, 3), N("Vontade de Ferro", 0, 1),
            N("Passo Leve", 1, 5), N("Olho Afiado", 1, 5), N("Esquiva", 1, 3), N("Golpe Certeiro", 1, 3), N("Vento nos Pés", 1, 1),
            N("Mente Clara", 2, 5), N("Fluxo Arcano", 2, 5), N("Recarga Rápida", 2, 3), N("Eco Mágico", 2, 3), N("Despertar", 2, 1),
        };

        public static int Count => Nodes.Length;
    }
}
