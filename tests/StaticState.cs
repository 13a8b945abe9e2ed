// Ajudante dos testes: o jogo guarda muito estado em campos estáticos (telas abertas, singletons, listas de vivos).
// Num só processo de testes, isso passaria de um teste ao outro. Antes de qualquer teste, fotografa os estáticos do jogo e dos
// stand-ins; cada GameDriver novo os devolve a esse retrato: campos graváveis voltam ao valor inicial, e coleções que
// começaram vazias são esvaziadas (também as readonly).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SelvaNex.Tests
{
    static class StaticState
    {
        static readonly List<(FieldInfo f, object v, bool empty)> shot = new List<(FieldInfo, object, bool)>();

        [ModuleInitializer]
        internal static void Take()
        {
            foreach (var asm in new[] { typeof(GameRoot).Assembly, typeof(UnityEngine.PlayerLoop).Assembly })
                foreach (var t in asm.GetTypes())
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral || f.FieldType.IsPointer || f.FieldType.IsByRefLike) continue;
                        object v;
                        try { v = f.GetValue(null); } catch { continue; }
                        bool empty = v is ICollection c && c.Count == 0 && v.GetType().GetMethod("Clear", Type.EmptyTypes) != null;
                        if (f.IsInitOnly && !empty) continue;
                        shot.Add((f, v, empty));
                    }
                }
        }

        public static void Restore()
        {
            foreach (var (f, v, empty) in shot)
            {
                try
                {
                    if (!f.IsInitOnly) f.SetValue(null, v);
                    if (empty) (f.GetValue(null))?.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(f.GetValue(null), null);
                }
                catch { }
            }
        }
    }
}
