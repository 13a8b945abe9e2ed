namespace SelvaNex {
    // Жилец хабовой сессии (игрок или бот).
    public class HallPlayer {
        public ulong clientId;
        public string name;
        public CharacterLook look;
        /// <summary>
        /// Bots and players share this record.
        /// </summary>
        public bool bot;
        public bool ready;
        public int seat;
    }
}
