/*
 * Represents one playing card by its value and suit, plus two rectangles that locate its face in
 * the small and large card textures. All four properties are set once, in the constructor.
 */
using Microsoft.Xna.Framework;
using System;

namespace Weli
{
    internal class Card
    {
        public Card(Values value, Types type, Rectangle frontSmall, Rectangle frontLarge)
        {
            Value = value;
            Type = type;
            FrontSmall = frontSmall;
            FrontLarge = frontLarge;
        }

        public enum Types
        {
            Herz,
            Schelle,
            Laub,
            Eichel
        }

        /// <summary>
        /// Deck uses each value's position as the texture column (VI is column 0, Sau is column 8),
        /// and each suit's position as the row, so the order of both enums matters.
        /// </summary>
        public enum Values
        {
            VI,
            VII,
            VIII,
            IX,
            X,
            Unter,
            Ober,
            King,
            Sau
        }

        public Values Value { get; private set; }

        public Types Type { get; private set; }

        public Rectangle FrontSmall { get; private set; }

        public Rectangle FrontLarge { get; private set; }
    }
}
