/*
 * Runs the game on a background thread and shares that one instance with every test in the "game"
 * collection, with test parallelization turned off for the assembly. Tests read and write the
 * game's private fields by reflection. They run code on the game's thread through HookedWeli.Do,
 * whose queue Update drains one action a frame before the base update. They send real mouse and
 * keyboard input by running xdotool as a child process. The navigation helpers build on one
 * another: ToStart, ToPlayers, Deal, Cut and ToTrump each click named areas and poll fields with
 * WaitFor until the next state shows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weli.Tests
{
    // The real game, with one hook: what a test hands to Do runs on the game's thread before an Update, one a frame.
    public class HookedWeli : Weli
    {
        /// <summary>
        /// Concurrent because test threads enqueue while the game's thread dequeues in Update.
        /// </summary>
        private readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

        /// <summary>
        /// Runs on the game's thread every frame, after any queued action and before the base
        /// Update; a test that sets it must set it back to null.
        /// </summary>
        public Action EachFrame;

        /// <summary>
        /// Blocks the caller for up to 30 seconds until the game's thread has run the action, then
        /// rethrows any exception the action threw, so a failing assertion inside still fails the
        /// test; calling it from the game's own thread would wait on a frame that cannot come.
        /// </summary>
        public void Do(Action action)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            actions.Enqueue(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(30000), "the game's thread did not answer");
            if (error != null)
                throw error;
        }

        protected override void Update(GameTime gameTime)
        {
            // Only one action is taken a frame, so successive Do calls from one test see at least
            // one base Update between them.
            if (actions.TryDequeue(out var action))
                action();
            EachFrame?.Invoke();
            base.Update(gameTime);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameDriver> { }

    // One game for all tests, run on a thread of its own as Program runs it; driven by real X input (xdotool).
    public sealed class GameDriver : IDisposable
    {
        public HookedWeli Game { get; private set; }

        /// <summary>
        /// The empty Do returns only once Update has run, so the game loop is live before xdotool
        /// looks for a visible window of this process with any name and focuses it.
        /// </summary>
        public GameDriver()
        {
            new Thread(() => { Game = new HookedWeli(); Game.Run(); }) { IsBackground = true }.Start();
            Assert.True(WaitFor(() => Game != null, 30000));
            Game.Do(() => { });
            X($"search --sync --onlyvisible --pid {Environment.ProcessId} --name . windowfocus --sync");
        }

        public void Dispose() => Game.Do(Game.Exit);

        /// <summary>
        /// Looks up private instance fields declared on Weli itself; an unknown name gives null,
        /// and Get or Set then throw.
        /// </summary>
        private static FieldInfo Field(string name) => typeof(Weli).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

        public T Get<T>(string name) => (T)Field(name).GetValue(Game);

        public void Set(string name, object value)
        {
            var field = Field(name);
            // A string for an enum field is parsed by member name, so Set("gamePhase",
            // "PlayCards") stores that enum value; any other value must already have the field's
            // type.
            field.SetValue(Game, value is string text && field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text) : value);
        }

        public string Status => Get<object>("gameStatus").ToString();

        public string Phase => Get<object>("gamePhase").ToString();

        internal Player[] Players => Get<Player[]>("players");

        /// <summary>
        /// Returns the game's own Card instance, so reference comparisons against hands and tricks
        /// hold; throws if no card matches.
        /// </summary>
        internal Card Find(Card.Types type, Card.Values value) => Get<Deck>("deck").FullDeck.First(c => c.Type == type && c.Value == value);

        public static string X(string args, string display = null)
        {
            // timeout ends xdotool after 30 seconds; display, when given, points it at another X
            // server.
            var info = new ProcessStartInfo("timeout", "30 xdotool " + args) { RedirectStandardOutput = true };
            if (display != null)
                info.Environment["DISPLAY"] = display;
            using var process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Checks once before any sleep and then every 20 ms, and returns false only after more
        /// than the given time; the default 8000 ms allows about 400 checks.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Index -1 reads a single Rectangle field; any other index picks from a Rectangle array
        /// field.
        /// </summary>
        public Rectangle Area(string name, int index = -1) => index < 0 ? Get<Rectangle>(name) : Get<Rectangle[]>(name)[index];

        // press until the game has seen the button down, release until it has seen it up: a click must not fall
        // into the sleep after another click, and SDL reads a release only on the next motion
        public void Click(string name, int index = -1)
        {
            Rectangle area = Area(name, index);
            Rectangle window = Game.Window.ClientBounds;
            // Areas are in client coordinates, so the window's screen position is added to reach
            // the area's centre on screen.
            X($"mousemove {window.X + area.Center.X} {window.Y + area.Center.Y} sleep 0.05 mousedown 1");
            bool seen = WaitFor(() => Get<ButtonState>("leftButtonNew") == ButtonState.Pressed, 3000);
            X("sleep 0.05 mouseup 1");
            Assert.True(seen && WaitFor(() =>
            {
                // Each check nudges the pointer one pixel and back, until the game reads the
                // button as released or WaitFor's 8 seconds run out.
                X("mousemove_relative 1 0 sleep 0.03 mousemove_relative -- -1 0 sleep 0.03");
                return Get<ButtonState>("leftButtonNew") == ButtonState.Released;
            }), "the game did not see the click");
        }

        // the same for a key on the players screen, whose last pressed keys the game keeps
        public void Key(string key)
        {
            X($"search --onlyvisible --pid {Environment.ProcessId} --name . windowfocus --sync keydown {key}");
            bool seen = WaitFor(() => Get<Keys[]>("lastPressedKeys").Length > 0, 3000);
            X($"keyup {key}");
            // The release wait also ends once the game has left the Players screen, as Return does
            // in Deal.
            Assert.True(seen && WaitFor(() => Status != "Players" || Get<Keys[]>("lastPressedKeys").Length == 0), "the game did not see the key");
        }

        public void ToStart()
        {
            if (Status != "Start")
                Click("click_quit");
            Assert.True(WaitFor(() => Status == "Start" && Phase == "Initialise" && Players != null && Players.All(p => p == null)));
        }

        public void ToPlayers()
        {
            ToStart();
            Click("click_startScreen_newGame");
            Assert.True(WaitFor(() => Status == "Players"));
        }

        public void Deal()
        {
            ToPlayers();
            Key("Return");
            Assert.True(WaitFor(() => Phase == "Cut" && !Get<bool>("shuffle")));
        }

        public void TurnStart()
        {
            if (!Get<bool>("activeTurn"))
                Click("click_turn_start");
            Assert.True(WaitFor(() => Get<bool>("activeTurn")));
        }

        public void Say(int button)
        {
            TurnStart();
            Click("click_tricks", button);
        }

        // the cutter looks at the bottom cards and ends his turn
        public void Cut()
        {
            TurnStart();
            Click("click_turn_end");
            Assert.True(WaitFor(() => Phase == "SayTricks"));
        }

        // deal, cut, the first player says 1 and the others pass: he chooses the trump
        internal int ToTrump(Card.Types trump)
        {
            Deal();
            Cut();
            int chooser = Get<int>("turn");
            Say(0);
            // Waiting for the turn to move keeps the next Say from clicking for the same player.
            Assert.True(WaitFor(() => Get<int>("turn") != chooser));
            Say(5);
            Assert.True(WaitFor(() => !Get<bool>("activeTurn")));
            Say(5);
            Assert.True(WaitFor(() => Phase == "SayTrump" && Get<int>("turn") == chooser));
            TurnStart();
            Click("click_trumps", (int)trump);
            Assert.True(WaitFor(() => Phase == "PlayCards"));
            return chooser;
        }
    }
}
