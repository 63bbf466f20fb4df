/*
 * Builds all 36 cards and a back card by cutting two sprite sheets into a grid of 9 value columns
 * by 5 rows: one row per suit, and a fifth row for the back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Weli
{
    class Deck
    {
        /// <summary>
        /// Member counts of the two enums, 4 and 9, which fix the grid size and the length of
        /// FullDeck.
        /// </summary>
        private int types = Enum.GetNames(typeof(Card.Types)).Length;
        private int values = Enum.GetNames(typeof(Card.Values)).Length;

        public Deck(Texture2D skins_small, Texture2D skins_large)
        {
            Point FrontLargeDimension = RectanglePoint(skins_large);
            // Small cells are half a row tall, but they are still positioned at full-row steps.
            Point FrontSmallDimension = RectanglePoint(skins_small, height: 0.5);

            FullDeck = new Card[types * values];

            for (Card.Types type = Card.Types.Herz; type < (Card.Types)types; type++)
            {
                for (Card.Values value = Card.Values.VI; value < (Card.Values)values; value++)
                {
                    // The index is value plus suit times 9; for example, Sau (8) of Eichel (3)
                    // lands at 35, the last slot.
                    FullDeck[(int)value + ((int)type * values)] = new Card(value,
                                                                           type,
                                                                           new Rectangle(RectanglePoint(texture: skins_small, width: (int)value, height: (int)type), FrontSmallDimension),
                                                                           new Rectangle(RectanglePoint(texture: skins_large, width: (int)value, height: (int)type), FrontLargeDimension));
                }
            }
            // The back comes from column 0 of row 4, the row below the suits; its Value and Type
            // are set to VI and Herz.
            Back = new Card(Card.Values.VI, Card.Types.Herz, new Rectangle(RectanglePoint(texture: skins_small, width: 0, height: types), FrontSmallDimension), new Rectangle(RectanglePoint(texture: skins_large, width: 0, height: types), FrontLargeDimension));
        }

        public Card[] FullDeck { get; private set; }

        public Card Back { get; private set; }

        /// <summary>
        /// Divides the texture size into 9 columns and 5 rows, then scales by the arguments; with a
        /// 900x500 texture and the defaults this gives one 100x100 cell, and width 8 with height 3
        /// gives the corner (800, 300).
        /// </summary>
        private Point RectanglePoint(Texture2D texture, double width = 1, double height = 1) => new Point((int)(texture.Width * width / values), (int)(texture.Height * height / (types + 1)));
    }
}
