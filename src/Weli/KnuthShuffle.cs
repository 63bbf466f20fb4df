/*
 * Shuffles an array or a list in place by the Fisher–Yates method: from the last index down, each
 * slot swaps with a random slot at or below it.
 */
using System;
using System.Collections.Generic;

namespace Weli
{
    class KnuthShuffle<T>
    {
        private Random random = new Random();

        public void Shuffle(T[] deck)
        {
            for (int i = deck.Length - 1; i > 0; i--)
            {
                // The upper bound is exclusive, so j can equal i and the element can stay put.
                int j = random.Next(0, i + 1);
                T temp = deck[i];
                deck[i] = deck[j];
                deck[j] = temp;
            }
        }

        public void Shuffle(List<T> deck)
        {
            for (int i = deck.Count - 1; i > 0; i--)
            {
                int j = random.Next(0, i + 1);
                T temp = deck[i];
                deck[i] = deck[j];
                deck[j] = temp;
            }
        }
    }
}
