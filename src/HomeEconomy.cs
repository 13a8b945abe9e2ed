namespace SelvaNex
{
    // Economia da Ilha do Lar sobre os currais do plot (BuildPlot.pens).
    public static class HomeEconomy
    {
        /// <summary>Definição do objeto do plot: AnimalHomeDef para os currais, null para o resto.</summary>
        public static object Def(int kind)
        {
            if (!BuildCore.IsPen(kind)) return null;
            int pen = kind - BuildCore.PenKind0;
            return new AnimalHomeDef { pen = pen, produceSeconds = BuildCore.PenSecs[pen] };
        }

        /// <summary>Animais trabalhando no curral: o rebanho todo se ele foi alimentado, senão nenhum.</summary>
        public static int ActiveDwellers(BuildObj o, BuildPlot plot, long now)
        {
            if (o == null || plot == null || !BuildCore.IsPen(o.kind) || plot.PenHungry(o.id)) return 0;
            int pen = o.kind - BuildCore.PenKind0;
            return HomeAnimals.Herd[pen] + plot.Extra(o.id);
        }
    }
}
