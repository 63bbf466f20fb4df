/*
 * Checks each job end to end through the shared game, using GameDriver to click, type and poll
 * private fields. Tests may leave the game mid-round, because every navigation helper begins with
 * ToStart, which quits back to the start screen. The two tests that close the program launch the
 * built binary on a private Xvfb display through RunProgram, so the shared game keeps running.
 * Job09 reads the scores through EachFrame at the first frame of the redeal. Job11 listens to
 * MediaPlayer state changes.
 */
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace Weli.Tests
{
    // One test a job of shared/jobs.md, through the game as Program starts it.
    [Collection("game")]
    public class JobTests
    {
        private readonly GameDriver g;

        public JobTests(GameDriver driver) => g = driver;

        // the built program on an X display of its own: its 1500x1000 window opens, and the input that
        // `input` gives for that window, sent again until the program ends, ends it with exit code 0
        private static void RunProgram(Func<string, string, string> input)
        {
            // -displayfd 1 makes Xvfb choose a free display and write its number to stdout, read
            // here as the first line; the 1920x1080 screen leaves room for the 1500x1000 window.
            using var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1920x1080x24") { RedirectStandardOutput = true });
            string display = ":" + xvfb.StandardOutput.ReadLine();
            var info = new ProcessStartInfo(System.IO.Path.Combine(AppContext.BaseDirectory, "Weli"));
            info.Environment["DISPLAY"] = display;
            using var weli = Process.Start(info);
            try
            {
                // The anchored pattern matches only a window titled exactly Weli, and --sync waits
                // for it to appear.
                string window = GameDriver.X("search --sync --onlyvisible --name ^Weli$", display).Trim();
                Assert.Contains("Geometry: 1500x1000", GameDriver.X($"getwindowgeometry {window}", display));
                // input is called once, then its xdotool command is resent about once a second,
                // each time followed by up to one second of waiting for the exit, until 15 seconds
                // have passed.
                string args = input(display, window);
                Assert.True(GameDriver.WaitFor(() =>
                {
                    GameDriver.X(args, display);
                    return weli.WaitForExit(1000);
                }, 15000), "the program did not end");
                Assert.Equal(0, weli.ExitCode);
            }
            finally
            {
                // The program and Xvfb are killed even when an assertion fails, so neither
                // outlives the test.
                if (!weli.HasExited)
                    weli.Kill();
                xvfb.Kill();
            }
        }

        [Fact]
        public void Job01_Start_OpensTheWindow_AndEscapeCloses()
        {
            RunProgram((display, window) => $"windowfocus --sync {window} keydown Escape sleep 0.15 keyup Escape");
        }

        [Fact]
        public void Job02_Credits_AndBack()
        {
            g.ToStart();
            g.Click("click_startScreen_credits");
            Assert.True(GameDriver.WaitFor(() => g.Status == "Credits"));
            g.Click("click_quit");
            Assert.True(GameDriver.WaitFor(() => g.Status == "Start"));
        }

        [Fact]
        public void Job03_Rules_NextAndBack_StopAtTheEnds()
        {
            g.ToStart();
            g.Click("click_startScreen_rules");
            Assert.True(GameDriver.WaitFor(() => g.Status == "Rule"));
            // Back on the first page must stay there, so the next click lands on Two and no
            // further.
            g.Click("click_ruleScreen_back");
            g.Click("click_ruleScreen_next");
            Assert.True(GameDriver.WaitFor(() => g.Get<object>("ruleScreen").ToString() == "Two"));
            g.Click("click_ruleScreen_next");
            Assert.True(GameDriver.WaitFor(() => g.Get<object>("ruleScreen").ToString() == "Three"));
            // Had next gone past Three, back would give Three; reading Two shows the last next
            // stopped at the end.
            g.Click("click_ruleScreen_next");
            g.Click("click_ruleScreen_back");
            Assert.True(GameDriver.WaitFor(() => g.Get<object>("ruleScreen").ToString() == "Two"));
        }

        [Fact]
        public void Job04_PlayerNames_TypedIntoTheFocusedField()
        {
            g.ToPlayers();
            g.Click("click_players_input", 1);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("focusedPlayerInput") == 1));
            // Keys are xdotool key names: "anna-7 x" is typed, the backspace removes the x, and
            // only bcd of the last six letters is expected, for ten characters in all in upper
            // case.
            foreach (string key in "a n n a minus 7 space x BackSpace b c d e f g".Split(' '))
                g.Key(key);
            Assert.True(GameDriver.WaitFor(() => g.Get<string[]>("playerNames")[1] == "ANNA-7 BCD"));
            g.Key("Tab");
            g.Key("z");
            Assert.True(GameDriver.WaitFor(() => g.Get<string[]>("playerNames")[2] == "Z"));
            g.Click("click_playersScreen_start");
            Assert.True(GameDriver.WaitFor(() => g.Phase == "Cut"));
            Assert.Equal("ANNA-7 BCD", g.Players[1].Name);
        }

        [Fact]
        public void Job05_StartAndDeal()
        {
            g.Deal();
            Assert.Equal(new[] { "Spieler #1", "Spieler #2", "Spieler #3" }, g.Players.Select(p => p.Name));
            Assert.All(g.Players, p => Assert.Equal(5, p.Hand.Count));
            // Fifteen distinct cards in three hands of five means no card was dealt twice.
            Assert.Equal(15, g.Players.SelectMany(p => p.Hand).Distinct().Count());
            int dealer = Array.FindIndex(g.Players, p => p.IsDealer);
            Assert.Equal(1, g.Players.Count(p => p.IsDealer));
            // The cutter sits two seats after the dealer: dealer 1 gives turn 0.
            Assert.Equal((dealer + 2) % 3, g.Get<int>("turn"));
            g.TurnStart();
            Assert.NotEmpty(g.Get<List<Card>>("bottomCards"));
            g.Cut();
            // After the cut, 21 of the 36 cards remain on the stack, and saying starts one seat
            // after the dealer.
            Assert.Equal(36 - 15, g.Get<List<Card>>("stack").Count);
            Assert.Equal((dealer + 1) % 3, g.Get<int>("turn"));
        }

        [Fact]
        public void Job06_SayTricks()
        {
            g.Deal();
            g.Cut();
            // Seats follow the first sayer: with first 2, second is 0 and the dealer 1.
            int first = g.Get<int>("turn"), second = (first + 1) % 3, dealer = (first + 2) % 3;
            g.Say(1);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("turn") == second));
            Assert.Equal(2, g.Players[first].TricksSaid);
            g.Say(0);
            g.Say(5);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("turn") == dealer));
            Assert.Equal(new[] { 2, 0, -1 }, new[] { first, second, dealer }.Select(i => g.Get<int[]>("current_tricks")[i]));
            // The dealer's button 6 records the same 2 the first player said, and the turn returns
            // to the first player, whose button 5 leaves the trump choice to the dealer.
            g.Say(6);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("turn") == first));
            Assert.Equal(2, g.Players[dealer].TricksSaid);
            g.Say(5);
            Assert.True(GameDriver.WaitFor(() => g.Phase == "SayTrump"));
            Assert.Equal(dealer, g.Get<int>("turn"));
        }

        [Fact]
        public void Job07_ChooseTrump_HerzDoubles()
        {
            g.ToTrump(Card.Types.Herz);
            Assert.Equal(Card.Types.Herz, g.Get<Card.Types>("trumpColor"));
            Assert.Equal(2, g.Get<int>("points_multiplicator"));
        }

        [Fact]
        public void Job08_PlayACard()
        {
            int chooser = g.ToTrump(Card.Types.Laub);
            // The trump chooser leads with a full hand, so all five cards are offered.
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("playableCards") == 5));
            Card card = g.Players[chooser].Hand[0];
            g.Click("click_cards", 0);
            Assert.True(GameDriver.WaitFor(() => g.Get<int>("turn") != chooser));
            Assert.Equal(new[] { card }, g.Get<List<Card>>("playedCards"));
            Assert.Equal(4, g.Players[chooser].Hand.Count);
            Assert.DoesNotContain(card, g.Players[chooser].Hand);
        }

        [Fact]
        public void Job09_PlayARound_ScoredAndDealtAgain()
        {
            g.ToTrump(Card.Types.Laub);
            int dealer = g.Get<int>("dealerPosition");
            (int Said, int Made, int Points)[] scored = null;
            // Runs on the game's thread, so it captures said, made and points at the first frame
            // of the redeal, before the new deal can change them; ??= keeps that first capture.
            g.Game.EachFrame = () =>
            {
                if (g.Phase == "Cut" && g.Get<bool>("shuffle"))
                    scored ??= g.Players.Select(p => (p.TricksSaid, p.TricksMade, p.Points)).ToArray();
            };
            try
            {
                for (int left = 15; left > 0; left--)
                {
                    g.TurnStart();
                    Assert.True(GameDriver.WaitFor(() => g.Get<int>("playableCards") > 0));
                    g.Click("click_cards", 0);
                    // The last card ends the round and the redeal refills the hands, so the hand
                    // count alone could miss the end; a set score also ends the wait.
                    Assert.True(GameDriver.WaitFor(() => scored != null || g.Players.Sum(p => p.Hand.Count) == left - 1));
                }
                Assert.True(GameDriver.WaitFor(() => scored != null && g.Phase == "Cut" && !g.Get<bool>("shuffle")));
            }
            finally
            {
                // Cleared even when the loop fails, so later tests are not watched.
                g.Game.EachFrame = null;
            }
            Assert.Equal(5, scored.Sum(s => s.Made));
            // Points start at 21: said 2 and made 3 gives 18, said 2 and made 1 gives 31, said 0
            // and made 0 gives 26, said 0 and made 2 gives 19, and Math.Max keeps the result at 0
            // or above.
            Assert.All(scored, s => Assert.Equal(Math.Max(0, 21 + (s.Said == 0 ? (s.Made == 0 ? 5 : -s.Made) : (s.Made < s.Said ? 10 : -s.Made))), s.Points));
            Assert.Equal((dealer + 1) % 3, g.Get<int>("dealerPosition"));
            Assert.True(g.Players[(dealer + 1) % 3].IsDealer);
            Assert.All(g.Players, p => Assert.Equal(5, p.Hand.Count));
        }

        [Fact]
        public void Job10_Quit_ReturnsToAFreshStart()
        {
            g.Deal();
            g.Click("click_quit");
            Assert.True(GameDriver.WaitFor(() => g.Status == "Start"));
            g.ToStart();
            Assert.All(g.Get<string[]>("playerNames"), name => Assert.Equal("", name));
        }

        [Fact]
        public void Job10_ExitButton_ClosesTheProgram()
        {
            // The exit area is read from the shared game in client coordinates and added to the
            // new window's position.
            var exit = g.Area("click_startScreen_exit");
            RunProgram((display, window) =>
            {
                // --shell prints lines such as X=210 and Y=40; with an exit centre of (750, 800)
                // the pointer goes to 960, 840.
                var position = GameDriver.X($"getwindowgeometry --shell {window}", display).Split('\n');
                int x = int.Parse(position.First(l => l.StartsWith("X=")).Substring(2));
                int y = int.Parse(position.First(l => l.StartsWith("Y=")).Substring(2));
                return $"mousemove {x + exit.Center.X} {y + exit.Center.Y} sleep 0.05 mousedown 1 sleep 0.15 mouseup 1";
            });
        }

        [Fact]
        public void Job11_Sounds_OnEachButtonAndDeal()
        {
            Song button = g.Get<Song>("button_sound"), shuffle = g.Get<Song>("shuffle_sound");
            var played = new ConcurrentQueue<Song>();
            EventHandler<EventArgs> playing = (sender, e) =>
            {
                if (MediaPlayer.State == MediaState.Playing)
                    played.Enqueue(MediaPlayer.Queue.ActiveSong);
            };
            g.ToStart();
            // Stopping first, on the game's thread and before subscribing, makes the button sound
            // start from Stopped, so it raises a change into Playing.
            g.Game.Do(MediaPlayer.Stop);
            MediaPlayer.MediaStateChanged += playing;
            try
            {
                g.Click("click_startScreen_newGame");
                Assert.True(GameDriver.WaitFor(() => played.Contains(button)));
            }
            finally
            {
                // Unsubscribed in finally so the handler does not outlive the test.
                MediaPlayer.MediaStateChanged -= playing;
            }
            g.Click("click_playersScreen_start");
            Assert.True(GameDriver.WaitFor(() => g.Phase == "Cut" && !g.Get<bool>("shuffle")));
            // After the deal, the active song is the same instance the game holds as its shuffle
            // sound.
            Assert.Same(shuffle, MediaPlayer.Queue.ActiveSong);
        }
    }
}
