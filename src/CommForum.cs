using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>O fórum de uma comunidade (communities/&lt;id&gt;.json).</summary>
    [System.Serializable]
    public class CommForum
    {
        public int nextTopic = 1;
        public List<CommTopic> topics = new List<CommTopic>();
    }
}
