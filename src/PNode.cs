/*
 * Holds one node of a linked structure: position, kind, name, description, lists of stats and
 * float values, and integer ids of linked nodes; weapon, skill, buff and classSkill default to -1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public class PNode
    {
        public int id;
        public Vector2 pos;
        public PNodeKind kind;
        public string name;
        public readonly List<PStat> stats = new List<PStat>();
        public readonly List<float> vals = new List<float>();
        public readonly List<int> links = new List<int>();
        public int weapon = -1, skill = -1, buff = -1, classSkill = -1;
        public int group;
        public int reqWeaponLevel;
        public bool weaponRoot;
        public bool hidden;
        public string desc;
    }
}
