/*
 * Holds one player's name, hand and scores; a new player starts with an empty hand, 21 points, no
 * tricks said or made, and is not dealer.
 */
using System.Collections.Generic;

namespace Weli
{

    class Player
    {
        public Player(string name)
        {
            Name = name;
            Hand = new List<Card>();

            Points = 21;
            TricksMade = 0;
            TricksSaid = 0;
            IsDealer = false;
        }

        public string Name { get; private set; }

        public List<Card> Hand { get; set; }

        public int Points { get; set; }

        public int TricksSaid { get; set; }

        public int TricksMade { get; set; }

        public bool IsDealer { get; set; }
    }
}
