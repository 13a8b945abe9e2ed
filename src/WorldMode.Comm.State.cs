/*
 * Keeps the state of the communities tab: the current view, the open community and topic, paging
 * for the list, topics and posts, and one scroll position for each scrolling area.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Comunidades (aba de O): lista, comunidade aberta, tópicos e posts ----
        const int CommDescMaxC = 200;
        static readonly Color CommCol = new Color(0.55f, 0.85f, 0.75f);
        static readonly string[] CommEmotes = { "♥", "★", "♪", ":)", ":D", "gg", "o/" };

        CommCurrent commCur;
        int commView;                        // 0 lista, 1 comunidade, 2 tópico, 3 tópico novo
        int commOpening, commTopicId;
        bool commPicker, commListMine, commListLoaded, commCreating, commOpeningTopic;
        bool commTopicPinned, commTopicCanDel, commScrollEnd;
        /// <summary>
        /// The list and the posts keep a total beside their page, while topics keep only a page.
        /// </summary>
        int commListPage, commListTotal, commTopicPage, commPostPage, commPostTotal;
        int commActiveId;
        string commActiveFor;
        float commRefreshAt, commMsgUntil;
        Vector2 commTopicScroll, commPostScroll, commPickScroll, commListScroll, commChatScroll;
        GUIStyle commAreaStyle, commPostStyle;
    }
}
