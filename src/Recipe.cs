using System;

namespace SelvaNex
{
    // Receita de um artesão (Crafting.Alchemy): custo em pares (material, quantidade) + Ygras.
    public class Recipe
    {
        public string name;
        public string desc;
        public int[] mats = new int[0];
        public int gold;
        public Action<WorldMode> craft;
    }
}
