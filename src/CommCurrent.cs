/*
 * Holds what the screen shows for one opened community, plus whether the viewing character owns it
 * or belongs to it.
 */
namespace SelvaNex
{
    // Comunidade aberta na tela.
    public class CommCurrent
    {
        public int id;
        public string name;
        public string desc;
        public int color;     // RGB empacotado
        public int emblem;
        public string owner;
        public bool isOwner;
        public bool isMember;
        public int members;
        public int online;
        public int topics;
        public long created;  // ticks UTC
    }
}
