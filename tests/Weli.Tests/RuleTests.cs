/*
 * Checks the trick, play, scoring, shuffle and deck rules by writing a situation straight into the
 * running game's fields on its thread, then polling what the game's own Update makes of it. Table
 * is the central setup: it runs an optional extra setup, then puts the game into PlayCards with a
 * given trump, leader, trick on the table and three hands. LastTrick builds on Table to end a
 * round for the scoring tests. Other tests call code directly: UnderTheHound by reflection, a
 * fresh KnuthShuffle, and the deck's texture cells.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Weli.Card.Types;
using static Weli.Card.Values;

namespace Weli.Tests
{
    // The rules that the jobs rest on, each group on cards placed in the running game.
    [Collection("game")]
    public class RuleTests
    {
        private readonly GameDriver g;

        public RuleTests(GameDriver driver) => g = driver;

        /// <summary>
        /// Next(min, max) returns max - 1, the top of the range, so Next(0, 36) gives 35; only this
        /// overload is overridden.
        /// </summary>
        private class Last : Random
        {
            public override int Next(int minValue, int maxValue) => maxValue - 1;
        }

        private Card C(Card.Types type, Card.Values value) => g.Find(type, value);

        // a dealt game put into the play phase, with the given trick on the table; its leader is `turn`
        private void Table(Card.Types trump, int turn, bool activeTurn, Card[] played, List<Card>[] hands, Action setup = null)
        {
            // Everything is set inside one Do, so no Update sees a half-built table; setup runs
            // before the fields below are set.
            g.Game.Do(() =>
            {
                setup?.Invoke();
                g.Set("gamePhase", "PlayCards");
                g.Set("trumpColor", trump);
                g.Set("weli", C(Schelle, VI));
                g.Set("turn", turn);
                g.Set("activeTurn", activeTurn);
                // Starts false so a test can wait for the game to set it once the trick is taken.
                g.Set("trickAdded", false);
                g.Set("colorMandatory", false);
                g.Set("trickMandatory", true);
                // Reset to 0 for a later frame's Update to fill in; a test's next Do runs on such
                // a later frame.
                g.Set("playableCards", 0);
                g.Set("playedCards", played.ToList());
                for (int i = 0; i < 3; i++)
                    g.Players[i].Hand = hands[i];
            });
        }

        [Fact]
        public void TheTrickGoesToTheHighestCard()
        {
            g.Deal();
            // Card k of a trick is played by seat (leader + k) % 3: in the second case, led by 1,
            // the trump Herz VI comes from seat 2.
            var cases = new (Card[] Trick, int Leader, int Winner)[]
            {
                (new[] { C(Laub, VII), C(Laub, X), C(Eichel, Sau) }, 0, 1),      // higher card of the led suit
                (new[] { C(Laub, X), C(Herz, VI), C(Laub, Sau) }, 1, 2),         // trump over the led suit
                (new[] { C(Herz, X), C(Schelle, VI), C(Herz, King) }, 2, 0),     // the Weli over trump
                (new[] { C(Schelle, VI), C(Laub, Sau), C(Herz, Sau) }, 0, 2),    // the trump Sau over the Weli
            };
            foreach (var (trick, leader, winner) in cases)
            {
                // With activeTurn false and three cards down, the game takes the trick itself;
                // each hand still holds one card, unlike LastTrick's empty hands.
                Table(Herz, leader, false, trick, new[] { new List<Card> { C(Eichel, VI) }, new List<Card> { C(Eichel, VII) }, new List<Card> { C(Eichel, IX) } });
                Assert.True(GameDriver.WaitFor(() => g.Get<bool>("trickAdded")));
                Assert.Equal(winner, g.Get<int>("turn"));
                Assert.Equal(1, g.Players[winner].TricksMade);
                // TricksMade goes back to 0 so the next case again expects 1.
                g.Game.Do(() => g.Players[winner].TricksMade = 0);
            }
        }

        [Fact]
        public void OnlyTheCardsTheRulesAllowAreOffered()
        {
            g.Deal();
            var cases = new (Card[] Played, Card[] Hand, Card[] Offered)[]
            {
                (new[] { C(Laub, X) }, new[] { C(Laub, VII), C(Eichel, Sau), C(Herz, VII) }, new[] { C(Laub, VII) }),   // follow the suit
                (new[] { C(Laub, X) }, new[] { C(Laub, VII), C(Laub, Sau), C(Eichel, IX) }, new[] { C(Laub, Sau) }),    // and take the trick if one can
                (new[] { C(Laub, X) }, new[] { C(Eichel, Sau), C(Herz, VII), C(Schelle, IX) }, new[] { C(Herz, VII) }), // else trump
                (new[] { C(Laub, X), C(Herz, IX) }, new[] { C(Herz, VII), C(Herz, King), C(Eichel, VIII) }, new[] { C(Herz, King) }), // overtrump
                (new[] { C(Herz, X) }, new[] { C(Eichel, Sau), C(Schelle, VI) }, new[] { C(Schelle, VI) }),             // the Weli counts as trump
                (new[] { C(Laub, X) }, new[] { C(Eichel, Sau), C(Schelle, IX) }, new[] { C(Eichel, Sau), C(Schelle, IX) }), // free choice
            };
            foreach (var (played, hand, offered) in cases)
            {
                // Seat 0 is to play with a turn already active, so the game works out which of its
                // cards may be offered.
                Table(Herz, 0, true, played, new[] { hand.ToList(), new List<Card> { C(Eichel, VII) }, new List<Card> { C(Eichel, VI) } });
                List<Card> offers = null;
                // The offered cards are the first playableCards cards of the hand, read a frame
                // after Table; both sides are sorted by value, so only which cards are offered
                // counts.
                g.Game.Do(() => offers = g.Players[0].Hand.Take(g.Get<int>("playableCards")).ToList());
                Assert.Equal(offered.OrderBy(c => c.Value), offers.OrderBy(c => c.Value));
            }
        }

        [Fact]
        public void UnderTheHound_NothingAboveUnter_AtMostOneUnter()
        {
            g.ToStart();
            // Calls the private UnderTheHound directly on the test's thread, with the five cards
            // as a list.
            bool Hound(params Card[] hand) => (bool)typeof(Weli).GetMethod("UnderTheHound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(g.Game, new object[] { hand.ToList() });
            Assert.True(Hound(C(Herz, VI), C(Laub, VII), C(Eichel, X), C(Schelle, IX), C(Laub, Unter)));
            Assert.False(Hound(C(Herz, VI), C(Laub, VII), C(Eichel, Unter), C(Schelle, IX), C(Laub, Unter)));
            Assert.False(Hound(C(Herz, VI), C(Laub, VII), C(Eichel, X), C(Schelle, IX), C(Laub, Ober)));
        }

        // the last trick of a round, won by the first player, after the given setup
        private void LastTrick(Action setup) =>
            Table(Laub, 0, false, new[] { C(Laub, Sau), C(Laub, VI), C(Laub, VII) }, new[] { new List<Card>(), new List<Card>(), new List<Card>() }, setup);

        [Fact]
        public void ARoundIsScored()
        {
            g.Deal();
            // In the first case, seat 0 takes the last trick, so made goes 1 to 2, equal to said:
            // 21 - 2×2 = 17; seat 1 said 3 but made 1: 21 + 10×2 = 41; seat 2 said and made none:
            // 21 + 5×2 = 31. In the second case the same formula at 1 gives 20, 19 and 20. In the
            // third, seat 0 ends with 4 of 5 and rises to 71, while the others reach the floor of
            // 0 and the game reaches PlayerWins.
            var cases = new (int Multiplicator, bool Muli, int[] Said, int[] Made, int[] Points, string Phase)[]
            {
                (2, false, new[] { 2, 3, 0 }, new[] { 1, 1, 0 }, new[] { 17, 41, 31 }, "Cut"),   // made, failed, nothing said and none made
                (1, false, new[] { 0, 0, 0 }, new[] { 0, 2, 1 }, new[] { 20, 19, 20 }, "Cut"),   // nothing said and some made
                (1, true, new[] { 5, 0, 0 }, new[] { 3, 0, 0 }, new[] { 71, 0, 0 }, "PlayerWins"), // muli failed; never below 0
            };
            foreach (var (multiplicator, muli, said, made, points, phase) in cases)
            {
                // In LastTrick, Laub is trump and seat 0 leads the Sau over VI and VII, so seat 0
                // takes the trick and its made count rises by one before scoring.
                LastTrick(() =>
                {
                    g.Set("points_multiplicator", multiplicator);
                    g.Set("muli", muli);
                    for (int i = 0; i < 3; i++)
                    {
                        // Every case starts from 21 points.
                        g.Players[i].Points = 21;
                        g.Players[i].TricksSaid = said[i];
                        g.Players[i].TricksMade = made[i];
                    }
                });
                // Waiting for the shuffle to clear as well lets scoring and any redeal finish
                // before the points are read.
                Assert.True(GameDriver.WaitFor(() => g.Phase == phase && !g.Get<bool>("shuffle")));
                Assert.Equal(points, g.Players.Select(p => p.Points));
            }
        }

        [Fact]
        public void Job09_AWinner_AndANewGameWithTheSameNames()
        {
            g.ToPlayers();
            g.Click("click_players_input", 0);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("focusedPlayerInput") == 0));
            g.Key("q");
            Assert.True(GameDriver.WaitFor(() => g.Get<string[]>("playerNames")[0] == "Q"));
            g.Key("Return");
            Assert.True(GameDriver.WaitFor(() => g.Phase == "Cut" && !g.Get<bool>("shuffle")));
            int dealer = g.Get<int>("dealerPosition");
            // With muli on, seat 0 said 5 and made 4, then takes the last trick for 5: it drops to
            // 0 and the others rise to 71, so the game is won.
            LastTrick(() =>
            {
                g.Set("muli", true);
                g.Players[0].TricksSaid = 5;
                g.Players[0].TricksMade = 4;
            });
            Assert.True(GameDriver.WaitFor(() => g.Phase == "PlayerWins"));
            Assert.Equal(new[] { 0, 71, 71 }, g.Players.Select(p => p.Points));
            g.Click("click_win_newGame");
            Assert.True(GameDriver.WaitFor(() => g.Phase == "Cut" && !g.Get<bool>("shuffle")));
            Assert.Equal(new[] { "Q", "Spieler #2", "Spieler #3" }, g.Players.Select(p => p.Name));
            Assert.All(g.Players, p => Assert.Equal(21, p.Points));
            Assert.Equal((dealer + 1) % 3, g.Get<int>("dealerPosition"));
        }

        [Fact]
        public void AWeliAmongTheBottomCardsGoesToTheCutter()
        {
            g.ToPlayers();
            object shuffle = g.Get<object>("knuthShuffle");
            var shuffleRandom = shuffle.GetType().GetField("random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var random = g.Get<Random>("random");
            // Both randoms are saved here and restored in finally, so later tests shuffle and cut
            // normally.
            var oldShuffleRandom = shuffleRandom.GetValue(shuffle);
            g.Game.Do(() =>
            {
                // no swaps in the shuffle, the cut at the last card, the third player deals and the second cuts:
                // the deck's card 34 lies at the bottom and card 33 above it
                shuffleRandom.SetValue(shuffle, new Last());
                g.Set("random", new Last());
                Card[] cards = g.Get<Deck>("deck").FullDeck;
                // The tuple swaps put the Weli at index 34 and Laub VII at 33, wherever they were
                // before.
                int weli = Array.IndexOf(cards, C(Schelle, VI));
                (cards[weli], cards[34]) = (cards[34], cards[weli]);
                int seven = Array.IndexOf(cards, C(Laub, VII));
                (cards[seven], cards[33]) = (cards[33], cards[seven]);
            });
            try
            {
                g.Key("Return");
                Assert.True(GameDriver.WaitFor(() => g.Phase == "Cut" && !g.Get<bool>("shuffle")));
            }
            finally
            {
                g.Game.Do(() =>
                {
                    shuffleRandom.SetValue(shuffle, oldShuffleRandom);
                    g.Set("random", random);
                });
            }
            // Turn 1 is the second player, the cutter; the Weli, first of the bottom cards, ends
            // in that hand.
            Assert.Equal(1, g.Get<int>("turn"));
            Assert.Equal(new[] { C(Schelle, VI), C(Laub, VII) }, g.Get<List<Card>>("bottomCards"));
            Assert.Contains(C(Schelle, VI), g.Players[1].Hand);
        }

        [Fact]
        public void TheShuffleKeepsEveryCardOnce()
        {
            // Sorting each shuffled copy back must give 0 to 35 once each, so the array and list
            // overloads lose and repeat nothing.
            var shuffle = new KnuthShuffle<int>();
            int[] array = Enumerable.Range(0, 36).ToArray();
            var list = Enumerable.Range(0, 36).ToList();
            shuffle.Shuffle(array);
            shuffle.Shuffle(list);
            Assert.Equal(Enumerable.Range(0, 36), array.OrderBy(i => i));
            Assert.Equal(Enumerable.Range(0, 36), list.OrderBy(i => i));
        }

        [Fact]
        public void TheDeckMapsEachCardToItsCell()
        {
            var small = g.Get<Texture2D>("skins_small");
            var large = g.Get<Texture2D>("skins_large");
            var deck = g.Get<Deck>("deck");
            Card king = C(Laub, King);
            // The expected cells make the small sheet 9 columns by 10 rows and the large 9 by 5:
            // Laub King sits in column 7 at row 4 of the small sheet and row 2 of the large, and
            // the back sits in column 0, row 8. A 900x1000 small sheet gives the king (700, 400,
            // 100, 100).
            Assert.Equal(new Rectangle(small.Width * 7 / 9, small.Height * 2 / 5, small.Width / 9, small.Height / 10), king.FrontSmall);
            Assert.Equal(new Rectangle(large.Width * 7 / 9, large.Height * 2 / 5, large.Width / 9, large.Height / 5), king.FrontLarge);
            Assert.Equal(new Rectangle(0, small.Height * 4 / 5, small.Width / 9, small.Height / 10), deck.Back.FrontSmall);
            Assert.Equal(36, deck.FullDeck.Distinct().Count());
        }
    }
}
