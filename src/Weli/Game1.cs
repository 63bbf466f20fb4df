/*
 * Runs a three-seat trick-taking card game in a Microsoft.Xna.Framework Game loop, with start,
 * credits, rules and name-entry screens around it. Each frame, Update samples the mouse and counts
 * a click only when the left button goes from released to pressed between the stored old and new
 * states. It then hands control to the handler for the current GameStatus and, during play, for
 * the current GamePhase. Draw renders the same status through matching per-screen methods. The
 * play handlers share all state through fields: the stack, hands, current trick, whose turn it is,
 * the bids, the trump colour, the weli card and the two mandatory flags that decide which cards
 * may be played.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Weli
{

    /// <summary>
    /// All game state lives in fields and is changed only from the Update handlers, while the Draw
    /// methods just read it. A rule change therefore goes into an update handler, and the same
    /// condition must also be changed in the draw code that shows a button as active or greyed out.
    /// </summary>
    public class Weli : Game
    {
        /// <summary>
        /// Top-level screen. Credits has no case in Update, so on that screen the only thing that
        /// reacts to clicks is the shared quit check at the end of Update.
        /// </summary>
        enum GameStatus
        {
            Start,
            Credits,
            Rule,
            Players,
            Game,
        }
        /// <summary>
        /// Page of the rules screen. Its integer value indexes the rules texture array, and that
        /// value plus one selects the column of the rules_numbers sheet, so a new page needs a
        /// matching texture. The last page is found with Max() over the enum values, which hides
        /// the next button.
        /// </summary>
        enum RuleScreen
        {
            One,
            Two,
            Three,
        }
        /// <summary>
        /// Steps of one deal, in play order. Declaration order matters because DrawGameScreen shows
        /// the trump symbol only when the phase compares greater than SayTrump, which means
        /// ChangeCards, PlayCards and PlayerWins.
        /// </summary>
        enum GamePhase
        {
            Initialise,
            Cut,
            SayTricks,
            SayTrump,
            ChangeCards,
            PlayCards,
            PlayerWins,
        }

        /// <summary>
        /// These count the members of Card.Types and Card.Values. They size click_trumps and cut
        /// the cards_buttons and trump_symbols sheets into equal cells: values columns by types
        /// rows for cards, types columns for trumps.
        /// </summary>
        private int types = Enum.GetNames(typeof(Card.Types)).Length;
        private int values = Enum.GetNames(typeof(Card.Values)).Length;

        private GameStatus gameStatus;
        private RuleScreen ruleScreen;
        private GamePhase gamePhase;
        private Deck deck;
        /// <summary>
        /// This is the card object treated as the weli in the trick rules. The cut sets it when the
        /// Schelle VI shows at the bottom, and UpdateGamePhaseSayTrump sets it again by scanning
        /// hands and stack for the Schelle VI. The follow and beat checks compare by this
        /// reference, so it must point at the same object that sits in a hand or in the trick.
        /// </summary>
        private Card weli;
        /// <summary>
        /// Running best card of the current trick. The trump-over-trump check in PlayCards reuses
        /// it, and so does the evaluation that runs once every seat has played.
        /// </summary>
        private Card highestCard;
        /// <summary>
        /// Cards left after the cut, in deal order. The dealt cards are removed from its front once
        /// bidding starts, and the table shows its count.
        /// </summary>
        private List<Card> stack;
        /// <summary>
        /// Cards of finished tricks, moved here from playedCards when the winner starts the next
        /// trick. The table only shows its count.
        /// </summary>
        private List<Card> tray;
        /// <summary>
        /// Cards uncovered from the bottom of the stack during the cut. They are drawn face up
        /// while the cutter's turn is active.
        /// </summary>
        private List<Card> bottomCards;
        /// <summary>
        /// Cards on the table in play order. Index 0 is always the led card, which the follow and
        /// trump rules compare against.
        /// </summary>
        private List<Card> playedCards;
        private KnuthShuffle<Card> knuthShuffle;
        private Player[] players;
        private Random random;
        private Card.Types trumpColor;

        /// <summary>
        /// Mouse button state of the previous and the current frame. A click is Released followed
        /// by Pressed, so holding the button fires once. The old value is stored only at the end of
        /// Update, so every handler in a frame sees the same pair.
        /// </summary>
        private ButtonState leftButtonOld;
        private ButtonState leftButtonNew;

        /// <summary>
        /// Set back to true every frame. It is set to false for the one frame in which the credits
        /// button is clicked, because that button's rectangle starts at position_quit. Without
        /// this, the same click would also hit the quit area and send the player straight back to
        /// Start.
        /// </summary>
        private bool quit;
        /// <summary>
        /// True when UpdateGamePhaseCut has to build a new stack and deal. It is cleared right
        /// after dealing, so the later frames of the cut only wait for input.
        /// </summary>
        private bool shuffle;
        /// <summary>
        /// False until the current seat presses the turn-start button. Until then hands stay face
        /// down and the phase buttons are hidden and ignored. Each completed action sets it back to
        /// false, so the next seat has to press start too.
        /// </summary>
        private bool activeTurn;
        /// <summary>
        /// Set when a seat calls muli during bidding. At the end of the deal it switches scoring to
        /// the all-or-nothing POINTS_MULI rule.
        /// </summary>
        private bool muli;
        /// <summary>
        /// Keeps the trick evaluation from running twice. The full trick stays on the table for
        /// many frames until the winner presses start, and this flag makes sure the winner's
        /// TricksMade grows by one only.
        /// </summary>
        private bool trickAdded;
        /// <summary>
        /// colorMandatory means the active seat holds a card that follows the led card, and only
        /// such cards are offered. It also picks the indicator texture and is cleared after every
        /// play.
        /// </summary>
        private bool colorMandatory;
        /// <summary>
        /// trickMandatory means the active seat has to beat or trump the trick, which narrows the
        /// offered cards further. It is set to true after each play and recomputed at the start of
        /// the next turn.
        /// </summary>
        private bool trickMandatory;

        private int dealerPosition;
        private int turn;
        /// <summary>
        /// Bid state per seat. -1 means not yet spoken this deal, 0 means passed, and 1 to
        /// MAX_TRICKS is the number of tricks said. The end-of-bidding check counts seats whose
        /// value is not 0, so -1 still counts as an active seat.
        /// </summary>
        private int[] current_tricks;
        /// <summary>
        /// Highest bid so far, 0 while nobody has bid. A new number bid must be larger than this.
        /// </summary>
        private int current_trick_maximum;
        /// <summary>
        /// Factor applied to every score change of a deal. It is reset to 1 per deal and doubled by
        /// an under-the-hound redeal and by Herz as trump, so a redeal followed by Herz scores at
        /// 4x.
        /// </summary>
        private int points_multiplicator;
        /// <summary>
        /// Number of cards at the front of the active hand that may be played. Card buttons are
        /// drawn and clickable only for indices below it, so the order of the hand is what encodes
        /// which cards are legal.
        /// </summary>
        private int playableCards;

        /// <summary>
        /// Milliseconds the update thread is blocked after each button sound. All input and drawing
        /// pause for that time.
        /// </summary>
        private const int SLEEP = 200;
        /// <summary>
        /// Cards dealt per seat in the first and second pass, five per seat in all. This matches
        /// MAX_TRICKS and the players.Length * MAX_TRICKS cards taken off the stack after dealing.
        /// </summary>
        private const int FIRST_HANDOUT = 3;
        private const int SECOND_HANDOUT = 2;
        private const int MAX_INPUT_LENGTH = 10;
        /// <summary>
        /// Score changes per deal, each multiplied by points_multiplicator. Seats count down
        /// towards zero, and a seat at zero wins.
        /// </summary>
        private const int POINTS_MULI = 50;
        private const int POINTS_TRICKS_FAILED = 10;
        private const int POINTS_NO_TRICKS = 5;
        private const int MAX_TRICKS = 5;
        /// <summary>
        /// A seat with this many points or fewer cannot bid a number, take the dealer's bid or call
        /// under the hound. It can still pass or call muli, and as dealer it can still bid one when
        /// everybody else passed.
        /// </summary>
        private const int POINT_LIMIT_SAY_TRICKS = 5;
        /// <summary>
        /// Number of bidding buttons: the five numbers, then pass, take, under the hound and muli.
        /// This matches the nine textures in tricks_active and tricks_inactive.
        /// </summary>
        private const int POSSIBLE_TRICKS = 9;
        /// <summary>
        /// Slots for playable card buttons, laid out as eight rows of two. Slot k stands for hand
        /// index k.
        /// </summary>
        private const int MAXIMUM_CARDS = 16;
        /// <summary>
        /// Column count of the rules_numbers sheet. It is also the threshold below which the stack
        /// and tray counts get a leading zero.
        /// </summary>
        private const int MAXIMUM_NUMBERS = 10;
        /// <summary>
        /// Keys that were down on the previous GetKeys call. Comparing against them makes a held
        /// key type only once.
        /// </summary>
        private Keys[] lastPressedKeys;
        /// <summary>
        /// Names typed per seat. Any name still empty when the game starts becomes "Spieler #n".
        /// </summary>
        private string[] playerNames;
        /// <summary>
        /// Index of the name field receiving keys, or -1 when no field has focus.
        /// </summary>
        private int focusedPlayerInput;

        GraphicsDeviceManager _graphics;
        SpriteBatch _spriteBatch;
        Song button_sound;
        Song shuffle_sound;
        SpriteFont font_players_input;
        SpriteFont font_game_stats;
        Texture2D background;
        Texture2D background_transparent;
        Texture2D frame;
        Texture2D logo;
        Texture2D button_quit;
        Texture2D button_startScreen_credits;
        Texture2D button_startScreen_newGame;
        Texture2D button_startScreen_rules;
        Texture2D button_startScreen_exit;
        Texture2D credits_header;
        Texture2D credits;
        Texture2D rules_header;
        Texture2D rules_numbers;
        Texture2D button_ruleScreen_next;
        Texture2D button_ruleScreen_back;
        Texture2D[] rules;
        Texture2D players_header;
        Texture2D[] players_tag;
        Texture2D players_input;
        Texture2D players_input_focus;
        Texture2D button_playersScreen_start;
        Texture2D skins_small;
        Texture2D skins_large;
        Texture2D dealer;
        Texture2D turn_start;
        Texture2D turn_end;
        Texture2D stack_texture;
        Texture2D tray_texture;
        Texture2D tricks_header;
        Texture2D[] tricks_active;
        Texture2D[] tricks_inactive;
        Texture2D trumps_header;
        Texture2D trump_symbols;
        Texture2D[] trumps;
        Texture2D[] cardsPlay_colorMandatory;
        Texture2D[] cardsPlay_trickMandatory;
        Texture2D cardsPlay_header;
        Texture2D cards_buttons;
        Texture2D win_newGame;

        /// <summary>
        /// Pixel margins and gaps for the layout. Most positions are computed in LoadContent from
        /// texture sizes, so these values only add spacing.
        /// </summary>
        private const int CORNER = 18;
        private const int START_SCREEN = 41;
        private const int PLAYERS_SCREEN = 50;
        private const int TRICKS_OFFSET = 24;
        private const int TRUMP_OFFSET = 30;
        private const int CARDS_OFFSET = 13;
        private const int TEXT_INPUT_WIDTH = 20;
        private const int TEXT_INPUT_HEIGHT = 55;
        private const int STAPLE_OFFSET_WIDTH = 7;
        private const int STAPLE_OFFSET_HEIGHT = 40;
        private const float STAPLE_OFFSET_TEXT_WIDTH = 17.5f;
        private const int STAPLE_OFFSET_TEXT_HEIGHT = 52;
        private const int DEALER_WIDTH = 220;
        private const int DEALER_HEIGHT = 70;
        private const int SKINS_LARGE_WIDTH = 340;
        private const int SKINS_LARGE_HEIGHT = 290;

        /// <summary>
        /// Hit areas are computed once in LoadContent. Update uses them for clicks and hover, and
        /// Draw uses their corners as draw positions, so each button is drawn exactly where it is
        /// clicked.
        /// </summary>
        private Point position_quit;
        private Point size_quit;
        private Rectangle click_quit;
        private Point position_startScreen_newGame;
        private Point position_startScreen_rules;
        private Point position_startScreen_exit;
        private Point size_startScreen_credits;
        private Point size_startScreen_button;
        private Rectangle click_startScreen_credits;
        private Rectangle click_startScreen_newGame;
        private Rectangle click_startScreen_rules;
        private Rectangle click_startScreen_exit;
        private Rectangle click_ruleScreen_next;
        private Rectangle click_ruleScreen_back;
        private Rectangle[] click_players_input;
        private Rectangle click_playersScreen_start;
        private Rectangle click_turn_start;
        private Rectangle click_turn_end;
        private Rectangle[] click_tricks;
        private Rectangle[] click_trumps;
        private Rectangle[] click_cards;
        private Rectangle click_win_newGame;

        public Weli()
        {
            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        /// <summary>
        /// Sets the window size and the starting screen state before LoadContent runs. Reading the
        /// mouse here seeds leftButtonOld, so a button already held at start-up is not taken as a
        /// click.
        /// </summary>
        protected override void Initialize()
        {
            _graphics.PreferredBackBufferWidth = 1500;
            _graphics.PreferredBackBufferHeight = 1000;
            _graphics.ApplyChanges();

            gameStatus = GameStatus.Start;
            ruleScreen = RuleScreen.One;
            gamePhase = GamePhase.Initialise;

            knuthShuffle = new KnuthShuffle<Card>();
            random = new Random();
            leftButtonOld = Mouse.GetState().LeftButton;
            quit = true;

            shuffle = true;
            activeTurn = false;
            muli = false;

            // An empty key list makes the first GetKeys call treat every key that is down as newly
            // pressed.
            lastPressedKeys = new Keys[0];

            base.Initialize();
        }

        /// <summary>
        /// Loads every asset by name, then builds all hit rectangles from the texture sizes.
        /// Replacing an image therefore moves its buttons. The array orders carry meaning: tricks
        /// textures 0 to 4 are the bids one to five, followed by next, toMe, underTheHound and
        /// muli. Trump index i is cast to Card.Types, so the trumps array must follow that enum's
        /// order.
        /// </summary>
        protected override void LoadContent()
        {
            button_sound = Content.Load<Song>("button_sound");
            shuffle_sound = Content.Load<Song>("shuffle_sound");
            font_players_input = Content.Load<SpriteFont>("font_players_input");
            font_game_stats = Content.Load<SpriteFont>("font_game_stats");
            background = Content.Load<Texture2D>("background");
            background_transparent = Content.Load<Texture2D>("background_transparent");
            frame = Content.Load<Texture2D>("frame");
            logo = Content.Load<Texture2D>("logo");
            button_quit = Content.Load<Texture2D>("button_quit");
            button_startScreen_credits = Content.Load<Texture2D>("button_startScreen_credits");
            button_startScreen_newGame = Content.Load<Texture2D>("button_startScreen_newGame");
            button_startScreen_rules = Content.Load<Texture2D>("button_startScreen_rules");
            button_startScreen_exit = Content.Load<Texture2D>("button_startScreen_exit");
            credits_header = Content.Load<Texture2D>("credits_header");
            credits = Content.Load<Texture2D>("credits");
            rules_header = Content.Load<Texture2D>("rules_header");
            rules_numbers = Content.Load<Texture2D>("rules_numbers");
            button_ruleScreen_next = Content.Load<Texture2D>("button_rulesScreen_next");
            button_ruleScreen_back = Content.Load<Texture2D>("button_rulesScreen_back");
            rules = new Texture2D[]
            {
                Content.Load<Texture2D>("rules_01"),
                Content.Load<Texture2D>("rules_02"),
                Content.Load<Texture2D>("rules_03"),
            };
            players_header = Content.Load<Texture2D>("players_header");
            players_tag = new Texture2D[]
            {
                Content.Load<Texture2D>("players_01"),
                Content.Load<Texture2D>("players_02"),
                Content.Load<Texture2D>("players_03"),
            };
            players_input = Content.Load<Texture2D>("players_input");
            players_input_focus = Content.Load<Texture2D>("players_input_focus");
            button_playersScreen_start = Content.Load<Texture2D>("button_playersScreen_start");
            skins_small = Content.Load<Texture2D>("skins_small");
            skins_large = Content.Load<Texture2D>("skins_large");
            dealer = Content.Load<Texture2D>("dealer");
            turn_start = Content.Load<Texture2D>("turn_start");
            turn_end = Content.Load<Texture2D>("turn_end");
            stack_texture = Content.Load<Texture2D>("stack");
            tray_texture = Content.Load<Texture2D>("tray");
            tricks_header = Content.Load<Texture2D>("tricks_header");
            tricks_active = new Texture2D[]
            {
                Content.Load<Texture2D>("tricks_active_1"),
                Content.Load<Texture2D>("tricks_active_2"),
                Content.Load<Texture2D>("tricks_active_3"),
                Content.Load<Texture2D>("tricks_active_4"),
                Content.Load<Texture2D>("tricks_active_5"),
                Content.Load<Texture2D>("tricks_active_next"),
                Content.Load<Texture2D>("tricks_active_toMe"),
                Content.Load<Texture2D>("tricks_active_underTheHound"),
                Content.Load<Texture2D>("tricks_active_muli"),
            };
            tricks_inactive = new Texture2D[]
            {
                Content.Load<Texture2D>("tricks_inactive_1"),
                Content.Load<Texture2D>("tricks_inactive_2"),
                Content.Load<Texture2D>("tricks_inactive_3"),
                Content.Load<Texture2D>("tricks_inactive_4"),
                Content.Load<Texture2D>("tricks_inactive_5"),
                Content.Load<Texture2D>("tricks_inactive_next"),
                Content.Load<Texture2D>("tricks_inactive_toMe"),
                Content.Load<Texture2D>("tricks_inactive_underTheHound"),
                Content.Load<Texture2D>("tricks_inactive_muli"),
            };
            trumps_header = Content.Load<Texture2D>("trump_header");
            trump_symbols = Content.Load<Texture2D>("trump_symbols");
            trumps = new Texture2D[]
            {
                Content.Load<Texture2D>("trump_herz"),
                Content.Load<Texture2D>("trump_schelle"),
                Content.Load<Texture2D>("trump_laub"),
                Content.Load<Texture2D>("trump_eichel"),
            };
            cardsPlay_colorMandatory = new Texture2D[]
            {
                Content.Load<Texture2D>("cardsPlay_colorMandatory_active"),
                Content.Load<Texture2D>("cardsPlay_colorMandatory_inactive"),
            };
            cardsPlay_trickMandatory = new Texture2D[]
            {
                Content.Load<Texture2D>("cardsPlay_trickMandatory_active"),
                Content.Load<Texture2D>("cardsPlay_trickMandatory_inactive"),
            };
            cardsPlay_header = Content.Load<Texture2D>("cardsPlay_header");
            cards_buttons = Content.Load<Texture2D>("cards_buttons");
            win_newGame = Content.Load<Texture2D>("win_newGame");



            // The quit button sits CORNER pixels in from the top-left. The credits button reuses
            // this origin.
            position_quit = new Point(CORNER, CORNER);
            size_quit = new Point(button_quit.Width, button_quit.Height);
            click_quit = new Rectangle(position_quit, size_quit);
            // The three start buttons are stacked around the vertical centre with a START_SCREEN
            // gap between them. For example, with a 1000-pixel background and 100-pixel buttons,
            // new game starts at 500 - 150 - 41 = 309 and rules at 450, which leaves 41 pixels
            // below new game's bottom edge at 409. Exit starts at 500 + 50 + 41 = 591.
            position_startScreen_newGame = new Point(
                background.Width / 2 - button_startScreen_newGame.Width / 2,
                background.Height / 2 - button_startScreen_newGame.Height * 3 / 2 - START_SCREEN);
            position_startScreen_rules = new Point(
                position_startScreen_newGame.X,
                background.Height / 2 - button_startScreen_rules.Height / 2);
            position_startScreen_exit = new Point(
                position_startScreen_newGame.X,
                background.Height / 2 + button_startScreen_exit.Height / 2 + START_SCREEN);
            size_startScreen_credits = new Point(button_startScreen_credits.Width, button_startScreen_credits.Height);
            size_startScreen_button = new Point(button_startScreen_newGame.Width, button_startScreen_newGame.Height);
            // The credits hit area starts at position_quit, the same origin as the quit button.
            // This overlap is why the quit field exists.
            click_startScreen_credits = new Rectangle(position_quit, size_startScreen_credits);
            click_startScreen_newGame = new Rectangle(position_startScreen_newGame, size_startScreen_button);
            click_startScreen_rules = new Rectangle(position_startScreen_rules, size_startScreen_button);
            click_startScreen_exit = new Rectangle(position_startScreen_exit, size_startScreen_button);

            // Next sits at the bottom-right and back at the bottom-left, each CORNER pixels from
            // the edges of the background.
            click_ruleScreen_next = new Rectangle(
                background.Width - button_ruleScreen_next.Width - CORNER,
                background.Height - button_ruleScreen_next.Height - CORNER,
                button_ruleScreen_next.Width, button_ruleScreen_next.Height);
            click_ruleScreen_back = new Rectangle(
                CORNER,
                background.Height - button_ruleScreen_back.Height - CORNER,
                button_ruleScreen_back.Width, button_ruleScreen_back.Height);
            // The start button takes the row position with index players_tag.Length, directly
            // below the last name field. For example, with 80-pixel fields each row is 80 +
            // PLAYERS_SCREEN = 130 pixels apart, so with three fields the button sits 390 pixels
            // below the first field.
            click_playersScreen_start = new Rectangle(
                background.Width / 2 - button_playersScreen_start.Width / 2,
                logo.Height + CORNER + START_SCREEN + (players_input.Height + PLAYERS_SCREEN) * players_tag.Length,
                button_playersScreen_start.Width, button_playersScreen_start.Height);
            click_players_input = new Rectangle[players_tag.Length];
            for (int i = 0; i < players_tag.Length; i++)
            {
                // Fields are pushed right of centre by two thirds of the free width plus a third
                // of the tag width. DrawPlayersScreen centres each tag in the space left of its
                // field.
                click_players_input[i] = new Rectangle(
                    (background.Width - players_input.Width) * 2 / 3 + players_tag[i].Width / 3,
                    logo.Height + CORNER + START_SCREEN + (players_input.Height + PLAYERS_SCREEN) * i,
                    players_input.Width, players_input.Height);
            }

            // Turn start and turn end sit side by side under the logo, in the right-hand column
            // that starts at the logo's left edge. Turn end is placed one CORNER gap after the
            // start button's width.
            click_turn_start = new Rectangle( 
                new Point(background.Width - logo.Width - CORNER, logo.Height + 36),
                new Point(turn_start.Width, turn_start.Height));
            click_turn_end = new Rectangle(
                new Point(background.Width - logo.Width - CORNER + turn_start.Width + CORNER, logo.Height + 36),
                new Point(turn_end.Width, turn_end.Height));
            // The array has POSSIBLE_TRICKS slots. This loop fills indices 0 to 4 as one row of
            // number buttons, each shifted by its width plus TRICKS_OFFSET.
            click_tricks = new Rectangle[POSSIBLE_TRICKS];
            for (int i = 0; i < MAX_TRICKS; i++)
            {
                click_tricks[i] = new Rectangle(new Point(
                    background.Width - logo.Width - CORNER + (tricks_active[i].Width + TRICKS_OFFSET) * i,
                            logo.Height + 72 + click_turn_start.Height + tricks_header.Height),
                    new Point(tricks_active[i].Width, tricks_active[i].Height));
            }
            // Fills indices 5 to 8 as a two-by-two grid below the number row. j picks the column
            // and i the row, so next and toMe share the first row and underTheHound and muli the
            // second.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    click_tricks[MAX_TRICKS + j + i * 2] = new Rectangle(new Point(
                        background.Width - logo.Width - CORNER + (tricks_active[MAX_TRICKS - 1 + j + i * 2].Width + TRICKS_OFFSET) * j,
                                logo.Height + 72 + TRUMP_OFFSET + click_turn_start.Height + tricks_header.Height + tricks_active[0].Height + (tricks_active[0].Height + TRUMP_OFFSET) * i),
                        new Point(tricks_active[MAX_TRICKS + j + i * 2].Width, tricks_active[MAX_TRICKS + j + i * 2].Height));
                }
            }
            // Trump buttons form a two-by-two grid at index j + i * 2, where i picks the column
            // and j the row. Indices 0 and 1 therefore stack in the left column and 2 and 3 in the
            // right, filling indices 0 to 3.
            click_trumps = new Rectangle[types];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    click_trumps[j + i * 2] = new Rectangle(new Point(
                        background.Width - logo.Width - CORNER + (trumps[j + i * 2].Width + TRICKS_OFFSET) * i,
                                logo.Height + 72 + click_turn_start.Height + tricks_header.Height + (trumps[j + i * 2].Height + TRUMP_OFFSET) * j),
                        new Point(trumps[j + i * 2].Width, trumps[j + i * 2].Height));
                }
            }
            // Each slot is the size of one cell of the cards_buttons sheet. Slot j + i * 2 is in
            // row i and column j, so hand indices 0 and 1 share the top row.
            click_cards = new Rectangle[MAXIMUM_CARDS];
            for (int i = 0; i < MAXIMUM_CARDS / 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    click_cards[j + i * 2] = new Rectangle(new Point(
                        background.Width - logo.Width - CORNER + (cards_buttons.Width / values + CARDS_OFFSET) * j,
                                logo.Height + 48 + click_turn_start.Height + cardsPlay_colorMandatory[0].Height + cardsPlay_trickMandatory[0].Height + (cards_buttons.Height / types + CARDS_OFFSET) * i),
                        new Point(cards_buttons.Width / values, cards_buttons.Height / types));
                }
            }
            // The new-game button after a win reuses the turn-start position, which is free during
            // PlayerWins.
            click_win_newGame = new Rectangle(new Point(click_turn_start.X, click_turn_start.Y), new Point(win_newGame.Width, win_newGame.Height));
            playerNames = new string[players_tag.Length];
            // The deck gets both skin sheets. Cards expose source rectangles into them
            // (FrontSmall, FrontLarge) that the draw code uses.
            deck = new Deck(skins_small, skins_large);
            // One bid slot per seat, sized by the tag count just like playerNames and players.
            current_tricks = new int[players_tag.Length];
            _spriteBatch = new SpriteBatch(GraphicsDevice);


        }

        /// <summary>
        /// Per-frame input handling. Escape or gamepad Back exits. The cursor is reset to an arrow
        /// each frame, and the screen handlers switch it to a hand over active buttons.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();

            var mousePoint = new Point(Mouse.GetState().X, Mouse.GetState().Y);
            leftButtonNew = Mouse.GetState().LeftButton;
            Mouse.SetCursor(MouseCursor.Arrow);

            switch (gameStatus)
            {
                case GameStatus.Start:
                    UpdateStartScreen(mousePoint);
                    break;
                case GameStatus.Rule:
                    UpdateRuleScreen(mousePoint);
                    break;
                case GameStatus.Players:
                    UpdatePlayersScreen(mousePoint);
                    break;
                case GameStatus.Game:
                    UpdateGameScreen(mousePoint);
                    break;
            }

            // Quit is checked after the screen handler and is skipped on the start screen, where
            // the credits button occupies the same corner.
            if (quit && gameStatus != GameStatus.Start && click_quit.Contains(mousePoint))
            {
                Mouse.SetCursor(MouseCursor.Hand);
                if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);
                    gameStatus = GameStatus.Start;
                }
            }

            // Re-arming quit and storing the button state last keeps the old/new pair consistent
            // for every handler in this frame.
            quit = true;
            leftButtonOld = leftButtonNew;

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws back to front: the background, a translucent overlay on every screen except Start,
        /// the screen content, the quit button, the logo, and finally the frame on top of
        /// everything.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            _spriteBatch.Begin();
            _spriteBatch.Draw(background, Vector2.Zero, Color.White);
            if (gameStatus != GameStatus.Start) _spriteBatch.Draw(background_transparent, Vector2.Zero, Color.White);
            switch (gameStatus)
            {
                case GameStatus.Start:
                    DrawStartScreen();
                    break;
                case GameStatus.Credits:
                    DrawCreditsScreen();
                    break;
                case GameStatus.Rule:
                    DrawRuleScreen(ruleScreen);
                    break;
                case GameStatus.Players:
                    DrawPlayersScreen();
                    break;
                case GameStatus.Game:
                    DrawGameScreen();
                    break;
            }
            if (gameStatus != GameStatus.Start) _spriteBatch.Draw(button_quit, new Vector2(click_quit.X, click_quit.Y), Color.White);
            _spriteBatch.Draw(logo, new Vector2(background.Width - logo.Width - CORNER, CORNER), Color.White);
            _spriteBatch.Draw(frame, Vector2.Zero, Color.White);
            _spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Besides handling the four buttons, every frame on this screen resets the game: the rule
        /// page, the names, an empty players array, phase Initialise, the shuffle flag and
        /// activeTurn. Coming back here through quit therefore throws away a running game.
        /// </summary>
        private void UpdateStartScreen(Point mousePoint)
        {
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
            {
                if (click_startScreen_credits.Contains(mousePoint) || click_startScreen_newGame.Contains(mousePoint)
                    || click_startScreen_rules.Contains(mousePoint) || click_startScreen_exit.Contains(mousePoint))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);

                    if (click_startScreen_credits.Contains(mousePoint))
                    {
                        gameStatus = GameStatus.Credits;
                        quit = false;
                    }
                    if (click_startScreen_newGame.Contains(mousePoint))
                    {
                        gameStatus = GameStatus.Players;
                    }
                    if (click_startScreen_rules.Contains(mousePoint))
                    {
                        gameStatus = GameStatus.Rule;
                    }
                    if (click_startScreen_exit.Contains(mousePoint))
                    {
                        Exit();
                    }
                }
            }
            if (click_startScreen_credits.Contains(mousePoint) || click_startScreen_newGame.Contains(mousePoint)
                    || click_startScreen_rules.Contains(mousePoint) || click_startScreen_exit.Contains(mousePoint))
            {
                Mouse.SetCursor(MouseCursor.Hand);
            }

            ruleScreen = RuleScreen.One;

            for (int i = 0; i < players_tag.Length; i++)
            {
                playerNames[i] = "";
            }
            focusedPlayerInput = -1;
            // The array entries stay null until UpdateGamePhaseInitialise creates the players.
            // Until then the players screen only reads players.Length.
            players = new Player[players_tag.Length];
            gamePhase = GamePhase.Initialise;
            shuffle = true;
            activeTurn = false;

        }

        /// <summary>
        /// Next works only before the last page and back only after the first. The same two
        /// conditions drive the hand cursor here and the visibility of the buttons in
        /// DrawRuleScreen, so all three places have to change together.
        /// </summary>
        private void UpdateRuleScreen(Point mousePoint)
        {
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
            {
                if (!ruleScreen.Equals(Enum.GetValues(typeof(RuleScreen)).Cast<RuleScreen>().Max()) && click_ruleScreen_next.Contains(mousePoint))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);
                    ruleScreen++;
                }
                else if (!ruleScreen.Equals(RuleScreen.One) && click_ruleScreen_back.Contains(mousePoint))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);
                    ruleScreen--;
                }
            }
            if (!ruleScreen.Equals(Enum.GetValues(typeof(RuleScreen)).Cast<RuleScreen>().Max()) && click_ruleScreen_next.Contains(mousePoint)
                || !ruleScreen.Equals(RuleScreen.One) && click_ruleScreen_back.Contains(mousePoint))
            {
                Mouse.SetCursor(MouseCursor.Hand);
            }
        }

        /// <summary>
        /// Every click first drops focus and then refocuses a field if the click hit one, so
        /// clicking elsewhere leaves no field focused. Start switches to Game, and the Initialise
        /// phase builds the players on the next frame.
        /// </summary>
        private void UpdatePlayersScreen(Point mousePoint)
        {
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
            {
                focusedPlayerInput = -1;
                if (click_playersScreen_start.Contains(mousePoint))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);
                    gameStatus = GameStatus.Game;
                }
                for (int i = 0; i < players_tag.Length; i++)
                {
                    if (click_players_input[i].Contains(mousePoint))
                    {
                        focusedPlayerInput = i;
                    }
                }
            }
            // Keys are read every frame on this screen. The seat count bounds Tab cycling.
            GetKeys(focusedPlayerInput, players.Length);

            // -1 tells UpdateGamePhaseInitialise to pick a random dealer for a game started from
            // this screen. A rematch from PlayerWins skips this screen and keeps the rotated
            // dealer.
            dealerPosition = -1;

            for (int i = 0; i < players_tag.Length; i++)
            {
                if (click_players_input[i].Contains(mousePoint) || click_playersScreen_start.Contains(mousePoint))
                {
                    Mouse.SetCursor(MouseCursor.Hand);
                }
            }
        }

        private void UpdateGameScreen(Point mousePoint)
        {
            switch (gamePhase)
            {
                case GamePhase.Initialise:
                    UpdateGamePhaseInitialise();
                    break;
                case GamePhase.Cut:
                    UpdateGamePhaseCut(mousePoint);
                    break;
                case GamePhase.SayTricks:
                    UpdateGamePhaseSayTricks(mousePoint);
                    break;
                case GamePhase.SayTrump:
                    UpdateGamePhaseSayTrump(mousePoint);
                    break;
                case GamePhase.ChangeCards:
                    UpdateGamePhaseChangeCards(mousePoint);
                    break;
                case GamePhase.PlayCards:
                    UpdateGamePhasePlayCards(mousePoint);
                    break;
                case GamePhase.PlayerWins:
                    UpdateGamePhasePlayerWins(mousePoint);
                    break;
            }

            // The turn-start button works in every phase except Initialise and PlayerWins.
            // Pressing it sets activeTurn, which reveals the current seat's hand and enables that
            // phase's buttons.
            if (!gamePhase.Equals(GamePhase.Initialise) && !gamePhase.Equals(GamePhase.PlayerWins))
            {
                if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed)
                    && !activeTurn && click_turn_start.Contains(mousePoint))
                {
                    MediaPlayer.Play(button_sound);
                    Thread.Sleep(SLEEP);
                    activeTurn = true;
                }
                if (!activeTurn && click_turn_start.Contains(mousePoint))
                {
                    Mouse.SetCursor(MouseCursor.Hand);
                }
            }
        }

        /// <summary>
        /// Builds fresh Player objects from the names, so scores start from whatever the Player
        /// constructor sets. The first seat to act is the one before the dealer: with three seats
        /// and dealer 0, turn = (0 + 3 - 1) % 3 = 2. It runs for a single frame and moves on to
        /// Cut.
        /// </summary>
        private void UpdateGamePhaseInitialise()
        {
            if (dealerPosition == -1)
            {
                dealerPosition = random.Next(0, players.Length);
            }
            for (int i = 0; i < players_tag.Length; i++)
            {
                if (playerNames[i] == "")
                {
                    playerNames[i] = string.Format("Spieler #{0}", i + 1);
                }
                players[i] = new Player(playerNames[i]);
            }
            players[dealerPosition].IsDealer = true;
            turn = (dealerPosition + players.Length - 1) % players.Length;
            points_multiplicator = 1;
            gamePhase = GamePhase.Cut;
        }

        /// <summary>
        /// On the frame after shuffle is set, this shuffles, cuts, optionally uncovers the bottom
        /// cards and deals five cards to each seat. After that it either moves straight on to
        /// bidding, or waits for the cutter to press start and then turn end. Either way the dealt
        /// cards leave the stack and bidding opens with the seat after the dealer.
        /// </summary>
        private void UpdateGamePhaseCut(Point mousePoint)
        {

            if (shuffle)
            {
                MediaPlayer.Play(shuffle_sound);
                Thread.Sleep(SLEEP);

                // Fresh lists each deal. The cards themselves are the same Deck objects,
                // reshuffled in place.
                stack = new List<Card>();
                tray = new List<Card>();
                bottomCards = new List<Card>();
                playedCards = new List<Card>();

                knuthShuffle.Shuffle(deck.FullDeck);
                // The cut rotates the shuffled deck: entries from cut to the end come first, then
                // 0 to cut - 1. For example, with eight cards and cut 3, the stack order is
                // 3,4,5,6,7,0,1,2.
                int cut = random.Next(0, deck.FullDeck.Length);
                for (int i = 0; i < players.Length; i++)
                {
                    players[i].Hand = new List<Card>();
                }
                // Bids and trick counts are cleared here so that a redeal after under the hound
                // also starts bidding from scratch.
                current_trick_maximum = 0;
                for (int i = 0; i < players.Length; i++)
                {
                    current_tricks[i] = -1;
                    players[i].TricksSaid = 0;
                    players[i].TricksMade = 0;
                }
                muli = false;
                for (int i = cut; i < deck.FullDeck.Length; i++)
                {
                    stack.Add(deck.FullDeck[i]);
                }
                for (int i = 0; i < cut; i++)
                {
                    stack.Add(deck.FullDeck[i]);
                }
                // Only a normal deal (multiplier 1) whose cutter has more than one point uncovers
                // bottom cards.
                if (points_multiplicator == 1 && players[turn].Points > 1)
                {
                    weli = null;
                    // Walks up from the last stack entry, adding each card to bottomCards, and
                    // keeps going only while the newest card is a Sau or the Schelle VI. Once a
                    // card has been added after a VI, that VI becomes weli. For example, bottom
                    // Sau, then the Schelle VI, then any card X: after X the VI is second-newest,
                    // so it is taken and moved. Without a Sau or VI at the bottom, the loop stops
                    // after one card.
                    for (int i = stack.Count - 1; true; i--)
                    {
                        bottomCards.Add(stack[i]);
                        if (bottomCards.Count > 1 && bottomCards[bottomCards.Count - 2].Value.Equals(Card.Values.VI))
                        {
                            weli = bottomCards[bottomCards.Count - 2];
                            stack.Remove(weli);
                            // Index players.Length * turn is where the card is placed. With three
                            // seats this equals turn * FIRST_HANDOUT, the first card of the
                            // cutter's first packet in the deal below.
                            stack.Insert(players.Length * turn, weli);
                            break;
                        }
                        else if (!bottomCards[bottomCards.Count - 1].Value.Equals(Card.Values.Sau) &&
                                (!bottomCards[bottomCards.Count - 1].Value.Equals(Card.Values.VI) ||
                                !bottomCards[bottomCards.Count - 1].Type.Equals(Card.Types.Schelle)))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // With a doubled multiplier or a cutter at one point there is no peek. A weli
                    // reference still held from an earlier deal is moved into the cutter's slot.
                    if (weli != null)
                    {
                        stack.Remove(weli);
                        stack.Insert(players.Length * turn, weli);
                    }
                }
                // Deals three cards per seat, then two per seat. With three seats, seat 0 gets
                // stack entries 0,1,2,9,10, seat 1 gets 3,4,5,11,12 and seat 2 gets 6,7,8,13,14.
                for (int i = 0; i < players.Length; i++)
                {
                    players[i].Hand.Add(stack[i * FIRST_HANDOUT + 0]);
                    players[i].Hand.Add(stack[i * FIRST_HANDOUT + 1]);
                    players[i].Hand.Add(stack[i * FIRST_HANDOUT + 2]);
                    players[i].Hand.Add(stack[players.Length * FIRST_HANDOUT + i * SECOND_HANDOUT + 0]);
                    players[i].Hand.Add(stack[players.Length * FIRST_HANDOUT + i * SECOND_HANDOUT + 1]);
                }
                shuffle = false;
            }

            // After an under-the-hound redeal (multiplier not 1), or when the cutter has exactly
            // one point, the waiting step is skipped: the dealt cards leave the stack and bidding
            // starts on this same frame.
            if (!points_multiplicator.Equals(1) || players[turn].Points == 1)
            {
                // Removes the players.Length * MAX_TRICKS dealt cards from the front of the stack,
                // 15 with three seats, leaving only the undealt rest.
                for (int i = 0; i < players.Length * MAX_TRICKS; ++i)
                {
                    stack.Remove(stack[0]);
                }
                activeTurn = false;
                turn = (dealerPosition + 1) % players.Length;
                gamePhase = GamePhase.SayTricks;
            }

            // Otherwise the cutter first presses start, which shows the uncovered bottom cards,
            // then turn end, which continues exactly like the skip branch above.
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed)
                && activeTurn && click_turn_end.Contains(mousePoint))
            {
                MediaPlayer.Play(button_sound);
                Thread.Sleep(SLEEP);

                for (int i = 0; i < players.Length * MAX_TRICKS; ++i)
                {
                    stack.Remove(stack[0]);
                }
                activeTurn = false;
                turn = (dealerPosition + 1) % players.Length;
                gamePhase = GamePhase.SayTricks;
            }

            if (activeTurn && click_turn_end.Contains(mousePoint))
            {
                Mouse.SetCursor(MouseCursor.Hand);
            }
        }

        /// <summary>
        /// Bidding runs round the table one seat at a time. Between turns the method skips passed
        /// seats and ends bidding when only one seat has not passed. During a turn, each button's
        /// condition is checked three times, for the click, for the hand cursor and in
        /// DrawGameScreen, and all copies must match.
        /// </summary>
        private void UpdateGamePhaseSayTricks(Point mousePoint)
        {
            if (!activeTurn)
            {
                // Counts seats that have not passed, with both -1 and real bids counting, and
                // remembers the last such seat.
                int activePlayers = 0;
                int inactivePlayer = -1;
                for (int i = 0; i < current_tricks.Length; ++i)
                {
                    if (!current_tricks[i].Equals(0))
                    {
                        activePlayers++;
                        inactivePlayer = i;
                    }
                }
                // Bidding ends when one seat is left and the current seat has already spoken. That
                // seat then chooses trump. Example with three seats: A bids 2, B passes, C passes;
                // on A's next turn the count is 1 and current_tricks[A] is 2, so A goes to
                // SayTrump.
                if (activePlayers == 1 && !current_tricks[turn].Equals(-1))
                {
                    gamePhase = GamePhase.SayTrump;
                    turn = inactivePlayer;
                }
                // Skips one passed seat per frame, so a run of passed seats is skipped over
                // successive frames.
                if (current_tricks[turn].Equals(0))
                {
                    turn = (turn + 1) % players.Length;
                }
            }
            if (activeTurn)
            {
                if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
                {
                    for (int i = 0; i < MAX_TRICKS; ++i)
                    {
                        if (click_tricks[i].Contains(mousePoint))
                        {
                            // A number is allowed when this seat has not passed, the number
                            // exceeds the current maximum and the seat has more than
                            // POINT_LIMIT_SAY_TRICKS points. For example, with the maximum at 2,
                            // only 3, 4 and 5 are offered. The second clause lets the dealer bid
                            // one when nobody has bid yet, whatever the dealer's points.
                            if (!current_tricks[turn].Equals(0) && i + 1 > current_trick_maximum && players[turn].Points > POINT_LIMIT_SAY_TRICKS ||
                                current_trick_maximum.Equals(0) && players[turn].IsDealer && i.Equals(0))
                            {
                                MediaPlayer.Play(button_sound);
                                Thread.Sleep(SLEEP);

                                current_tricks[turn] = i + 1;
                                players[turn].TricksSaid = i + 1;
                                current_trick_maximum = i + 1;
                                activeTurn = false;
                                turn = (turn + 1) % players.Length;
                            }
                        }
                    }
                    // Passing is allowed to any seat that has not passed, except the dealer while
                    // nobody has bid. That dealer must take the forced bid of one.
                    if (click_tricks[MAX_TRICKS].Contains(mousePoint))
                    {
                        if (!current_tricks[turn].Equals(0) && (!players[turn].IsDealer || !current_trick_maximum.Equals(0)))
                        {
                            MediaPlayer.Play(button_sound);
                            Thread.Sleep(SLEEP);

                            current_tricks[turn] = 0;
                            players[turn].TricksSaid = 0;
                            activeTurn = false;
                            turn = (turn + 1) % players.Length;
                        }
                    }
                    // The dealer can take the current highest bid without raising it.
                    // current_trick_maximum stays the same, so the earlier bidder may raise again
                    // on their next turn.
                    if (click_tricks[MAX_TRICKS + 1].Contains(mousePoint) && !current_tricks[turn].Equals(0) && players[turn].IsDealer
                        && current_trick_maximum > 0 && players[turn].Points > POINT_LIMIT_SAY_TRICKS)
                    {
                        MediaPlayer.Play(button_sound);
                        Thread.Sleep(SLEEP);

                        current_tricks[turn] = current_trick_maximum;
                        players[turn].TricksSaid = current_trick_maximum;
                        activeTurn = false;
                        turn = (turn + 1) % players.Length;
                    }
                    // Under the hound is open only before the seat has spoken, for a hand that
                    // qualifies and a seat above the point limit. It doubles the multiplier and
                    // redeals with the cut back at the seat before the dealer. The doubled
                    // multiplier makes the next cut skip the waiting step.
                    if (click_tricks[MAX_TRICKS + 2].Contains(mousePoint) && current_tricks[turn] == -1 && UnderTheHound(players[turn].Hand)
                        && players[turn].Points > POINT_LIMIT_SAY_TRICKS)
                    {
                        MediaPlayer.Play(button_sound);
                        Thread.Sleep(SLEEP);

                        turn = (dealerPosition + players.Length - 1) % players.Length;
                        points_multiplicator *= 2;
                        shuffle = true;
                        gamePhase = GamePhase.Cut;
                    }
                    // Muli is open only before the seat has spoken. It records five tricks said
                    // for this seat and zero for all others and goes straight to trump choice
                    // without advancing turn. Because activeTurn stays true, the trump buttons
                    // show at once.
                    if (click_tricks[MAX_TRICKS + 3].Contains(mousePoint) && current_tricks[turn] == -1)
                    {
                        MediaPlayer.Play(button_sound);
                        Thread.Sleep(SLEEP);

                        muli = true;

                        players[turn].TricksSaid = MAX_TRICKS;
                        for (int i = 0; i < players.Length; ++i)
                        {
                            if (!i.Equals(turn))
                            {
                                players[i].TricksSaid = 0;
                            }
                        }
                        gamePhase = GamePhase.SayTrump;
                    }
                }
                // Repeats the click conditions so the cursor turns into a hand only over buttons
                // that would react. The loop variable only matters for the number buttons; the
                // other clauses give the same result on every pass.
                for (int i = 0; i < MAX_TRICKS; ++i)
                {
                    if (click_turn_end.Contains(mousePoint) ||
                            click_tricks[i].Contains(mousePoint) && (!current_tricks[turn].Equals(0) && i + 1 > current_trick_maximum && players[turn].Points > POINT_LIMIT_SAY_TRICKS ||
                            current_trick_maximum.Equals(0) && players[turn].IsDealer && i.Equals(0)) ||
                            click_tricks[MAX_TRICKS].Contains(mousePoint) && !current_tricks[turn].Equals(0) && (!players[turn].IsDealer || !current_trick_maximum.Equals(0)) ||
                            click_tricks[MAX_TRICKS + 1].Contains(mousePoint) && !current_tricks[turn].Equals(0) && players[turn].IsDealer && current_trick_maximum > 0 && players[turn].Points > POINT_LIMIT_SAY_TRICKS ||
                            click_tricks[MAX_TRICKS + 2].Contains(mousePoint) && current_tricks[turn] == -1 && UnderTheHound(players[turn].Hand) && players[turn].Points > POINT_LIMIT_SAY_TRICKS ||
                            click_tricks[MAX_TRICKS + 3].Contains(mousePoint) && current_tricks[turn] == -1)
                    {
                        Mouse.SetCursor(MouseCursor.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Clicking trump button i casts i to Card.Types. Herz as trump doubles the multiplier. The
        /// flags are then set for an opening lead, and play passes through ChangeCards.
        /// </summary>
        private void UpdateGamePhaseSayTrump(Point mousePoint)
        {
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
            {
                for (int i = 0; i < types; ++i)
                {
                    if (click_trumps[i].Contains(mousePoint))
                    {
                        MediaPlayer.Play(button_sound);
                        Thread.Sleep(SLEEP);

                        trumpColor = (Card.Types)i;
                        if (trumpColor.Equals(Card.Types.Herz))
                        {
                            points_multiplicator *= 2;
                        }
                        colorMandatory = false;
                        // trickMandatory starts true and playableCards at zero. PlayCards
                        // recomputes both when the first seat starts its turn, since an empty
                        // table clears trickMandatory there.
                        trickMandatory = true;
                        playableCards = 0;
                        // Looks up the Schelle VI object in all hands and in the rest of the
                        // stack, so weli refers to that card for the follow and beat checks of
                        // this deal.
                        foreach (Player player in players)
                        {
                            foreach (Card card in player.Hand)
                            {
                                if (card.Type.Equals(Card.Types.Schelle))
                                {
                                    if (card.Value.Equals(Card.Values.VI))
                                    {
                                        weli = card;
                                    }
                                }
                            }
                        }
                        foreach (Card card in stack)
                        {
                            if (card.Type.Equals(Card.Types.Schelle))
                            {
                                if (card.Value.Equals(Card.Values.VI))
                                {
                                    weli = card;
                                }
                            }
                        }
                        gamePhase = GamePhase.ChangeCards;
                    }
                }
            }
            for (int i = 0; i < types; ++i)
            {
                if (click_trumps[i].Contains(mousePoint))
                {
                    Mouse.SetCursor(MouseCursor.Hand);
                }
            }
        }

        /// <summary>
        /// Moves on to PlayCards on the next frame; no cards are exchanged in this phase.
        /// </summary>
        private void UpdateGamePhaseChangeCards(Point mousePoint)
        {
            gamePhase = GamePhase.PlayCards;
        }

        /// <summary>
        /// At the start of a turn, this works out which cards are legal. Legal cards are moved to
        /// the front of the hand, and their count is stored in playableCards, which limits the card
        /// buttons. A click plays one of them. Once every seat has played, the winner of the trick
        /// is found, and after the last trick the deal is scored.
        /// </summary>
        private void UpdateGamePhasePlayCards(Point mousePoint)
        {
            if (activeTurn)
            {
                trickAdded = false;
                // A completed trick stays visible until the winner presses start. Only then is it
                // moved to the tray and the table cleared.
                if (playedCards.Count == players.Length)
                {
                    foreach (Card card in playedCards)
                    {
                        tray.Add(card);
                    }
                    playedCards = new List<Card>();
                }
                if (playedCards.Count == 0)
                {
                    trickMandatory = false;
                }
                if (playedCards.Count > 0 && playedCards.Count < players.Length)
                {
                    trickMandatory = true;
                    foreach (Card card in players[turn].Hand)
                    {
                        // A card follows when it has the led type and neither card is the weli, or
                        // when the weli was led and the card is trump, or when the card is the
                        // weli and trump was led. The weli thus counts as a trump for following.
                        if (card.Type.Equals(playedCards[0].Type) && !card.Equals(weli) && !playedCards[0].Equals(weli) ||
                            playedCards[0].Equals(weli) && card.Type.Equals(trumpColor) ||
                            card.Equals(weli) && playedCards[0].Type.Equals(trumpColor))
                        {
                            colorMandatory = true;
                        }
                    }
                    playableCards = 0;
                    List<Card> toFront = new List<Card>();
                    {
                        // Puts the following cards first in their current order and counts them.
                        // The rest of the hand is appended after them, so nothing is lost from the
                        // hand.
                        for (int i = 0; i < players[turn].Hand.Count; i++)
                        {
                            if (colorMandatory)
                            {
                                if (players[turn].Hand[i].Type.Equals(playedCards[0].Type) && !players[turn].Hand[i].Equals(weli) && !playedCards[0].Equals(weli) ||
                                    players[turn].Hand[i].Equals(weli) && playedCards[0].Type.Equals(trumpColor) ||
                                    players[turn].Hand[i].Type.Equals(trumpColor) && playedCards[0].Equals(weli))
                                {
                                    toFront.Add(players[turn].Hand[i]);
                                    playableCards++;
                                }
                            }
                        }
                        foreach (Card card in players[turn].Hand)
                        {
                            if (!toFront.Contains(card))
                            {
                                toFront.Add(card);
                            }
                        }
                        players[turn].Hand = toFront;

                        if (colorMandatory)
                        {
                            // If a plain colour was led and a trump or the weli is already in the
                            // trick, a seat that follows does not have to beat it, so every
                            // following card stays playable.
                            if (!playedCards[0].Type.Equals(trumpColor) && !playedCards[0].Equals(weli))
                            {
                                foreach (Card card in playedCards)
                                {
                                    if (card.Type.Equals(trumpColor) || card.Equals(weli))
                                    {
                                        trickMandatory = false;
                                    }
                                }
                            }
                            if (trickMandatory)
                            {
                                trickMandatory = false;
                                // Finds the best card among the other played cards, starting from
                                // the led card. Because of the two checks below, the weli beats
                                // every card except the trump Sau, the trump Sau beats the weli,
                                // and otherwise a strictly higher Value wins.
                                Card highest = playedCards[0];
                                foreach (Card card in playedCards)
                                {
                                    if (!card.Equals(playedCards[0]))
                                    {
                                        if (highest.Equals(weli) || card.Value <= highest.Value && (!card.Equals(weli) || highest.Type.Equals(trumpColor) && highest.Value.Equals(Card.Values.Sau)))
                                        {
                                            if (!highest.Equals(weli) || !card.Value.Equals(Card.Values.Sau) || !card.Type.Equals(trumpColor))
                                            {
                                                continue;
                                            }
                                        }
                                        highest = card;
                                    }
                                }
                                toFront = new List<Card>();
                                {
                                    // Keeps only the following cards that beat highest, using the
                                    // same ranking, and moves them to the front. The first beating
                                    // card resets the count. If none beats, trickMandatory stays
                                    // false and all following cards remain playable.
                                    int totalCount = playableCards;
                                    for (int i = 0; i < totalCount; i++)
                                    {
                                        if (highest.Equals(weli) || players[turn].Hand[i].Value <= highest.Value && (!players[turn].Hand[i].Equals(weli) || highest.Type.Equals(trumpColor) && highest.Value.Equals(Card.Values.Sau)))
                                        {
                                            if (!highest.Equals(weli) || !players[turn].Hand[i].Value.Equals(Card.Values.Sau) || !players[turn].Hand[i].Type.Equals(trumpColor))
                                            {
                                                continue;
                                            }
                                        }
                                        if (!trickMandatory)
                                        {
                                            playableCards = 0;
                                        }
                                        toFront.Add(players[turn].Hand[i]);
                                        playableCards++;
                                        trickMandatory = true;
                                    }
                                    foreach (Card card in players[turn].Hand)
                                    {
                                        if (!toFront.Contains(card))
                                        {
                                            toFront.Add(card);
                                        }
                                    }
                                    players[turn].Hand = toFront;
                                }
                            }
                        }
                        if (!colorMandatory)
                        {
                            trickMandatory = false;
                            if (!playedCards[0].Type.Equals(trumpColor) && !playedCards[0].Equals(weli))
                            {
                                foreach (Card card in players[turn].Hand)
                                {
                                    if (card.Type.Equals(trumpColor) || card.Equals(weli))
                                    {
                                        trickMandatory = true;
                                        break;
                                    }
                                }
                            }
                            if (trickMandatory)
                            {
                                trickMandatory = false;
                                playableCards = 0;
                                toFront = new List<Card>();
                                // Moves every trump and the weli to the front and counts them as
                                // the playable cards.
                                for (int i = 0; i < players[turn].Hand.Count; i++)
                                {
                                    if (players[turn].Hand[i].Type.Equals(trumpColor) || players[turn].Hand[i].Equals(weli))
                                    {
                                        toFront.Add(players[turn].Hand[i]);
                                        playableCards++;
                                        trickMandatory = true;
                                    }
                                }
                                foreach (Card card in players[turn].Hand)
                                {
                                    if (!toFront.Contains(card))
                                    {
                                        toFront.Add(card);
                                    }
                                }
                                players[turn].Hand = toFront;

                                // When an earlier player already trumped, the trump only needs to
                                // be beaten if possible. The first trump found becomes the
                                // starting point and trickMandatory is cleared until a beating
                                // card turns up.
                                if (playedCards.Count > 1)
                                {
                                    foreach (Card card in playedCards)
                                    {
                                        if (!card.Equals(playedCards[0]))
                                        {
                                            if (card.Type.Equals(trumpColor) || card.Equals(weli))
                                            {
                                                highestCard = card;
                                                trickMandatory = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (!trickMandatory)
                                    {
                                        foreach (Card card in playedCards)
                                        {
                                            if (!card.Equals(playedCards[0]))
                                            {
                                                // Ranks the non-led cards by Value, except that the
                                                // weli beats any card but the trump Sau and the
                                                // trump Sau beats the weli.
                                                if (!highestCard.Equals(weli) && !card.Equals(weli) && card.Value > highestCard.Value ||
                                                    (card.Equals(weli) && (highestCard.Value != Card.Values.Sau || highestCard.Type != trumpColor)) ||
                                                    (highestCard.Equals(weli) && card.Value.Equals(Card.Values.Sau) && card.Type.Equals(trumpColor)))
                                                {
                                                    highestCard = card;
                                                }
                                            }
                                        }
                                        toFront = new List<Card>();
                                        {
                                            int totalCount = playableCards;
                                            for (int i = 0; i < totalCount; i++)
                                            {
                                                if (highestCard.Equals(weli) || players[turn].Hand[i].Value <= highestCard.Value && (!players[turn].Hand[i].Equals(weli) || highestCard.Type.Equals(trumpColor) && highestCard.Value.Equals(Card.Values.Sau)))
                                                {
                                                    if (!highestCard.Equals(weli) || !players[turn].Hand[i].Value.Equals(Card.Values.Sau) || !players[turn].Hand[i].Type.Equals(trumpColor))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                if (!trickMandatory)
                                                {
                                                    playableCards = 0;
                                                }
                                                toFront.Add(players[turn].Hand[i]);
                                                playableCards++;
                                                trickMandatory = true;
                                            }
                                            foreach (Card card in players[turn].Hand)
                                            {
                                                if (!toFront.Contains(card))
                                                {
                                                    toFront.Add(card);
                                                }
                                            }
                                            players[turn].Hand = toFront;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When the seat neither has to follow nor has to trump or beat, every card in the
                // hand is playable.
                if (!colorMandatory && !trickMandatory)
                {
                    playableCards = players[turn].Hand.Count;
                }

                if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed))
                {
                    // Only the first playableCards buttons react. Slot i plays hand index i, which
                    // is why the legal cards had to be moved to the front.
                    for (int i = 0; i < playableCards; i++)
                    {
                        if (click_cards[i].Contains(mousePoint))
                        {
                            MediaPlayer.Play(button_sound);
                            Thread.Sleep(SLEEP);

                            playedCards.Add(players[turn].Hand[i]);
                            players[turn].Hand.Remove(players[turn].Hand[i]);
                            // Resets the flags to the state the next seat starts from. Advancing
                            // turn then moves play to the next seat.
                            colorMandatory = false;
                            trickMandatory = true;
                            playableCards = 0;
                            activeTurn = false;
                            turn = (turn + 1) % players.Length;
                        }
                    }
                }
                
                for (int i = 0; i < playableCards; ++i)
                {
                    if (click_cards[i].Contains(mousePoint))
                    {
                        Mouse.SetCursor(MouseCursor.Hand);
                    }
                }
            }

            // Runs once every seat has played and before the next turn starts. After
            // players.Length plays, turn has come round to the leader again.
            if (!activeTurn && playedCards.Count == players.Length)
            {
                if (!trickAdded)
                {
                    // Starts with the led card. The Schelle VI is identified by type and value
                    // here, not by the weli field. Once it is highest, only the trump Sau replaces
                    // it. A trump replaces a non-trump, a higher card of the same type replaces a
                    // lower one, nothing beats the trump Sau, and the Schelle VI beats anything
                    // else. Example: Laub led, an Eichel trump, then the Schelle VI: the trump
                    // replaces the Laub card, then the VI takes the trick.
                    highestCard = playedCards[0];
                    foreach (Card card in playedCards)
                    {
                        if (highestCard.Type.Equals(Card.Types.Schelle))
                        {
                            if (highestCard.Value.Equals(Card.Values.VI))
                            {
                                if (card.Type.Equals(trumpColor))
                                {
                                    if (card.Value.Equals(Card.Values.Sau))
                                    {
                                        highestCard = card;
                                    }
                                }
                                continue;
                            }
                        }
                        if (!highestCard.Type.Equals(trumpColor))
                        {
                            if (card.Type.Equals(trumpColor))
                            {
                                highestCard = card;
                            }
                        }
                        if (highestCard.Type.Equals(card.Type) && highestCard.Value < card.Value)
                        {
                            highestCard = card;
                        }
                        if (highestCard.Type.Equals(trumpColor))
                        {
                            if (highestCard.Value.Equals(Card.Values.Sau))
                            {
                                continue;
                            }
                        }
                        if (card.Type.Equals(Card.Types.Schelle))
                        {
                            if (card.Value.Equals(Card.Values.VI))
                            {
                                highestCard = card;
                            }
                        }
                    }
                    // Adds the winner's position in the trick to the leader's seat. For example,
                    // leader 1 with three seats: if the winning card is at index 2, the winner is
                    // (1 + 2) % 3 = 0. That seat leads the next trick.
                    turn = (turn + playedCards.FindIndex(card => card.Equals(highestCard))) % players.Length;
                    players[turn].TricksMade++;
                    trickAdded = true;
                }

                // Every seat plays one of its five cards per trick, so the winner's hand is empty
                // exactly when all hands are. That is the end of the deal.
                if (players[turn].Hand.Count == 0)
                {
                    int i = -1;
                    int tricksSaidPlayer = -1;
                    // Under muli only the caller has TricksSaid above zero, so this finds the
                    // caller's seat.
                    if (muli)
                    {
                        foreach (Player player in players)
                        {
                            i++;
                            if (player.TricksSaid > 0)
                            {
                                tricksSaidPlayer = i;
                            }
                        }
                    }
                    // Points count down. Under muli, a caller who misses any trick gains 50 times
                    // the multiplier while the others lose as much, and making all five works the
                    // other way round. Otherwise, a bidder who falls short gains 10 times the
                    // multiplier and one who makes it loses the tricks made. A non-bidder with no
                    // tricks gains 5, and one with tricks loses them. For example, at 2x, bid 2
                    // and made 3 gives -6.
                    foreach (Player player in players)
                    {
                        if (muli)
                        {
                            if (players[tricksSaidPlayer].TricksMade < players[tricksSaidPlayer].TricksSaid)
                            {
                                if (player.Equals(players[tricksSaidPlayer]))
                                {
                                    player.Points += POINTS_MULI * points_multiplicator;
                                }
                                else
                                {
                                    player.Points -= POINTS_MULI * points_multiplicator;
                                }
                            }
                            else
                            {
                                if (player.Equals(players[tricksSaidPlayer]))
                                {
                                    player.Points -= POINTS_MULI * points_multiplicator;
                                }
                                else
                                {
                                    player.Points += POINTS_MULI * points_multiplicator;
                                }
                            }
                        }
                        else if (!player.TricksSaid.Equals(0))
                        {
                            if (player.TricksMade < player.TricksSaid)
                            {
                                player.Points += POINTS_TRICKS_FAILED * points_multiplicator;
                            }
                            else
                            {
                                player.Points -= player.TricksMade * points_multiplicator;
                            }
                        }
                        else
                        {
                            if (player.TricksMade.Equals(0))
                            {
                                player.Points += POINTS_NO_TRICKS * points_multiplicator;
                            }
                            else
                            {
                                player.Points -= player.TricksMade * points_multiplicator;
                            }
                        }
                        
                        // Scores never go below zero. Reaching zero is what wins.
                        if (player.Points < 0)
                        {
                            player.Points = 0;
                        }                            

                    }
                    // Any seat at zero ends the game. More than one seat can reach zero in the
                    // same deal, and each of them is then shown as winner.
                    foreach (Player player in players)
                    {
                        if (player.Points.Equals(0))
                        {
                            gamePhase = GamePhase.PlayerWins;
                        }
                    }
                    // No winner: the next deal starts at 1x with the dealer moved one seat on.
                    // Turn becomes the old dealer, which is the seat before the new dealer and
                    // therefore cuts, matching the rule in UpdateGamePhaseInitialise.
                    if (gamePhase.Equals(GamePhase.PlayCards))
                    {
                        points_multiplicator = 1;
                        turn = dealerPosition;
                        shuffle = true;
                        gamePhase = GamePhase.Cut;
                        players[dealerPosition].IsDealer = false;
                        dealerPosition = (dealerPosition + 1) % players.Length;
                        players[dealerPosition].IsDealer = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a rematch with the dealer moved on. Initialise keeps that dealerPosition because
        /// it is not -1 and builds new Player objects from the same names.
        /// </summary>
        private void UpdateGamePhasePlayerWins(Point mousePoint)
        {
            if (leftButtonOld.Equals(ButtonState.Released) && leftButtonNew.Equals(ButtonState.Pressed)
                && click_win_newGame.Contains(mousePoint))
                {                    
                MediaPlayer.Play(button_sound);
                Thread.Sleep(SLEEP);

                dealerPosition = (dealerPosition + 1) % players.Length;
                shuffle = true;
                activeTurn = false;
                gamePhase = GamePhase.Initialise;
            }
            if (click_win_newGame.Contains(mousePoint))
            {
                Mouse.SetCursor(MouseCursor.Hand);
            }
        }

        private void DrawStartScreen()
        {
            _spriteBatch.Draw(button_startScreen_credits, new Vector2(CORNER, CORNER), Color.White);
            _spriteBatch.Draw(button_startScreen_newGame, new Vector2(click_startScreen_newGame.X, click_startScreen_newGame.Y), Color.White);
            _spriteBatch.Draw(button_startScreen_rules, new Vector2(click_startScreen_rules.X, click_startScreen_rules.Y), Color.White);
            _spriteBatch.Draw(button_startScreen_exit, new Vector2(click_startScreen_exit.X, click_startScreen_exit.Y), Color.White);
        }

        private void DrawCreditsScreen()
        {
            _spriteBatch.Draw(credits_header, new Vector2(background.Width / 2 - credits_header.Width / 2, logo.Height - credits_header.Height + CORNER), Color.White);
            _spriteBatch.Draw(credits, new Vector2(background.Width / 2 - credits.Width / 2, logo.Height + 30), Color.White);
        }

        /// <summary>
        /// Takes the page as a parameter and shows the page image, the page number and only the
        /// navigation buttons that UpdateRuleScreen would accept.
        /// </summary>
        private void DrawRuleScreen(RuleScreen ruleScreen)
        {
            _spriteBatch.Draw(rules_header, new Vector2(background.Width / 2 - rules_header.Width / 2, logo.Height - rules_header.Height + CORNER), Color.White);
            _spriteBatch.Draw(rules[(int)ruleScreen], new Vector2(background.Width / 2 - rules[(int)ruleScreen].Width / 2, logo.Height + 30), Color.White);
            // Cuts one of MAXIMUM_NUMBERS equal columns from the numbers sheet, using column
            // ruleScreen + 1, so page One shows column 1. Width / 20 is half a column, which
            // centres that column horizontally.
            _spriteBatch.Draw(rules_numbers, new Vector2(background.Width / 2 - rules_numbers.Width / 20, click_ruleScreen_next.Y), new Rectangle(new Point(rules_numbers.Width / MAXIMUM_NUMBERS * ((int)ruleScreen + 1), 0), new Point(rules_numbers.Width / MAXIMUM_NUMBERS, rules_numbers.Height)), Color.White);
            if (!ruleScreen.Equals(Enum.GetValues(typeof(RuleScreen)).Cast<RuleScreen>().Max()))
            {
                _spriteBatch.Draw(button_ruleScreen_next, new Vector2(click_ruleScreen_next.X, click_ruleScreen_next.Y), Color.White);
            }
            if (!ruleScreen.Equals(RuleScreen.One))
            {
                _spriteBatch.Draw(button_ruleScreen_back, new Vector2(click_ruleScreen_back.X, click_ruleScreen_back.Y), Color.White);
            }
        }

        /// <summary>
        /// Each tag is centred in the space left of its field. The focused field uses the focus
        /// texture with white text; the others show black text.
        /// </summary>
        private void DrawPlayersScreen()
        {
            _spriteBatch.Draw(players_header, new Vector2(background.Width / 2 - players_header.Width / 2, logo.Height - players_header.Height + CORNER), Color.White);
            for (int i = 0; i < players_tag.Length; i++)
            {
                _spriteBatch.Draw(players_tag[i], new Vector2((click_players_input[i].X - players_tag[i].Width) / 2, click_players_input[i].Y), Color.White);
                Color color;
                if (focusedPlayerInput == i)
                {
                    _spriteBatch.Draw(players_input_focus, new Vector2(click_players_input[i].X, click_players_input[i].Y), Color.White);
                    color = Color.White;
                }
                else
                {
                    _spriteBatch.Draw(players_input, new Vector2(click_players_input[i].X, click_players_input[i].Y), Color.White);
                    color = Color.Black;
                }
                _spriteBatch.DrawString(font_players_input, playerNames[i], new Vector2(click_players_input[i].X + TEXT_INPUT_WIDTH, click_players_input[i].Y + click_players_input[i].Height / 2 - TEXT_INPUT_HEIGHT), color);
            }
            _spriteBatch.Draw(button_playersScreen_start, new Vector2(click_playersScreen_start.X, click_playersScreen_start.Y), Color.White);
        }

        /// <summary>
        /// Nothing is drawn in Initialise because players and the lists do not exist until the
        /// first update of the game. Seat columns use one repeated position formula with seat index
        /// i, so every change to it has to be made in each copy.
        /// </summary>
        private void DrawGameScreen()
        {
            if (!gamePhase.Equals(GamePhase.Initialise))
            {
                // Pads counts below MAXIMUM_NUMBERS to two digits. For example, 7 shows as "07".
                string cardCount = "";
                if (tray.Count < MAXIMUM_NUMBERS)
                {
                    cardCount = "0";
                }
                _spriteBatch.Draw(tray_texture, new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / players.Length, logo.Height + STAPLE_OFFSET_HEIGHT), Color.White);
                _spriteBatch.DrawString(font_game_stats, string.Format("{0}{1}", cardCount, tray.Count), new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / players.Length + skins_small.Width / CORNER - STAPLE_OFFSET_TEXT_WIDTH, logo.Height + STAPLE_OFFSET_TEXT_HEIGHT), Color.White);
                
                cardCount = "";                
                if (stack.Count < MAXIMUM_NUMBERS)
                {
                    cardCount = "0";
                }
                _spriteBatch.Draw(stack_texture, new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / players.Length, logo.Height + 80 + tray_texture.Height), Color.White);
                _spriteBatch.DrawString(font_game_stats, string.Format("{0}{1}", cardCount, stack.Count), new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / players.Length + skins_small.Width / CORNER - STAPLE_OFFSET_TEXT_WIDTH, logo.Height + STAPLE_OFFSET_TEXT_HEIGHT + STAPLE_OFFSET_HEIGHT + tray_texture.Height), Color.White);

                for (int i = 0; i < players.Length; i++)
                {
                    Color playerColor = Color.White;
                    // The seat whose turn it is gets red text, except on the win screen.
                    if (i == turn && !gamePhase.Equals(GamePhase.PlayerWins))
                    {
                        playerColor = Color.Red;
                    }
                    _spriteBatch.DrawString(font_game_stats, string.Format("{0}: {1}", players[i].Name, players[i].Points), new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / (players.Length * 2) + ((background.Width - players.Length * skins_small.Width / 3) / players.Length + skins_small.Width / 3) * i, background.Height - STAPLE_OFFSET_WIDTH - skins_small.Height / (values + 1) - 165), playerColor);
                    _spriteBatch.DrawString(font_game_stats, string.Format("Stiche: {0} - {1}", players[i].TricksSaid, players[i].TricksMade), new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / (players.Length * 2) + ((background.Width - players.Length * skins_small.Width / 3) / players.Length + skins_small.Width / 3) * i, background.Height - STAPLE_OFFSET_WIDTH - skins_small.Height / (values + 1) - 82), playerColor);
                    if (players[i].IsDealer)
                    {
                        _spriteBatch.Draw(dealer, new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / (players.Length * 2) + ((background.Width - players.Length * skins_small.Width / 3) / players.Length + skins_small.Width / 3) * i + DEALER_WIDTH, background.Height - STAPLE_OFFSET_WIDTH - skins_small.Height / (values + 1) - DEALER_HEIGHT - dealer.Height / 2), Color.White);
                    }
                }
                if (!activeTurn)
                {
                    _spriteBatch.Draw(turn_start, new Vector2(click_turn_start.X, click_turn_start.Y), Color.White);
                }
                _spriteBatch.DrawString(font_game_stats, string.Format("{0}x", points_multiplicator), new Vector2(click_turn_end.X + click_turn_end.Width + TEXT_INPUT_WIDTH, click_turn_end.Y + TEXT_INPUT_WIDTH), Color.White);
                if (gamePhase > GamePhase.SayTrump)
                {
                    _spriteBatch.Draw(trump_symbols, new Vector2(click_turn_end.X + click_turn_end.Width, click_turn_end.Y + click_turn_end.Height), new Rectangle(new Point(trump_symbols.Width * (int)trumpColor / types, 0), new Point(trump_symbols.Width / types, trump_symbols.Height)), Color.White);
                }

                // Hands are hidden during the cut. Afterwards every card is drawn face down except
                // in the active seat's hand once that seat has pressed start.
                if (!gamePhase.Equals(GamePhase.Cut))
                {
                    for (int i = 0; i < players.Length; i++)
                    {
                        for (int j = 0; j < players[i].Hand.Count; j++)
                        {
                            Rectangle source = deck.Back.FrontSmall;
                            if (activeTurn && i == turn)
                            {
                                source = players[i].Hand[j].FrontSmall;
                            }
                            _spriteBatch.Draw(skins_small, new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / (players.Length * 2) + ((background.Width - players.Length * skins_small.Width / 3) / players.Length + skins_small.Width / 3) * i + skins_small.Width / CORNER * j, background.Height - STAPLE_OFFSET_WIDTH - skins_small.Height / (values + 1)), source, Color.White);
                        }
                    }
                }

                switch (gamePhase)
                {
                    case GamePhase.Cut:
                        // The uncovered bottom cards show only in a normal 1x cut after the cutter
                        // pressed start. The turn-end button appears then as well.
                        if (activeTurn && points_multiplicator.Equals(1))
                        {
                            _spriteBatch.Draw(turn_end, new Vector2(click_turn_end.X, click_turn_end.Y), Color.White);
                            for (int i = 0; i < bottomCards.Count; i++)
                            {
                                _spriteBatch.Draw(skins_large, new Vector2(SKINS_LARGE_WIDTH + i * skins_large.Width / CORNER, SKINS_LARGE_HEIGHT), bottomCards[i].FrontLarge, Color.White);
                            }
                        }
                        break;

                    case GamePhase.SayTricks:
                        if (activeTurn)
                        {
                            _spriteBatch.Draw(tricks_header, new Vector2(background.Width - logo.Width - CORNER, logo.Height + 55 + click_turn_start.Height), Color.White);
                            // Number, pass, take, under-the-hound and muli buttons are drawn
                            // active or inactive using the same conditions as the clicks in
                            // UpdateGamePhaseSayTricks.
                            for (int i = 0; i < MAX_TRICKS; i++)
                            {
                                if (!current_tricks[turn].Equals(0) && i + 1 > current_trick_maximum && players[turn].Points > POINT_LIMIT_SAY_TRICKS ||
                                    current_trick_maximum.Equals(0) && players[turn].IsDealer && i.Equals(0))
                                {
                                    _spriteBatch.Draw(tricks_active[i], new Vector2(click_tricks[i].X, click_tricks[i].Y), Color.White);
                                }
                                else
                                {
                                    _spriteBatch.Draw(tricks_inactive[i], new Vector2(click_tricks[i].X, click_tricks[i].Y), Color.White);
                                }
                            }
                            if (!current_tricks[turn].Equals(0) && (!players[turn].IsDealer || !current_trick_maximum.Equals(0)))
                            {
                                _spriteBatch.Draw(tricks_active[MAX_TRICKS], new Vector2(click_tricks[MAX_TRICKS].X, click_tricks[MAX_TRICKS].Y), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(tricks_inactive[MAX_TRICKS], new Vector2(click_tricks[MAX_TRICKS].X, click_tricks[MAX_TRICKS].Y), Color.White);
                            }
                            if (!current_tricks[turn].Equals(0) && players[turn].IsDealer && current_trick_maximum > 0 && players[turn].Points > POINT_LIMIT_SAY_TRICKS)
                            {
                                _spriteBatch.Draw(tricks_active[MAX_TRICKS + 1], new Vector2(click_tricks[MAX_TRICKS + 1].X, click_tricks[MAX_TRICKS + 1].Y), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(tricks_inactive[MAX_TRICKS + 1], new Vector2(click_tricks[MAX_TRICKS + 1].X, click_tricks[MAX_TRICKS + 1].Y), Color.White);
                            }
                            if (current_tricks[turn] == -1 && UnderTheHound(players[turn].Hand) && players[turn].Points > POINT_LIMIT_SAY_TRICKS)
                            {
                                _spriteBatch.Draw(tricks_active[MAX_TRICKS + 2], new Vector2(click_tricks[MAX_TRICKS + 2].X, click_tricks[MAX_TRICKS + 2].Y), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(tricks_inactive[MAX_TRICKS + 2], new Vector2(click_tricks[MAX_TRICKS + 2].X, click_tricks[MAX_TRICKS + 2].Y), Color.White);
                            }
                            if (current_tricks[turn] == -1)
                            {
                                _spriteBatch.Draw(tricks_active[MAX_TRICKS + 3], new Vector2(click_tricks[MAX_TRICKS + 3].X, click_tricks[MAX_TRICKS + 3].Y), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(tricks_inactive[MAX_TRICKS + 3], new Vector2(click_tricks[MAX_TRICKS + 3].X, click_tricks[MAX_TRICKS + 3].Y), Color.White);
                            }
                        }
                        break;

                    case GamePhase.SayTrump:
                        if (activeTurn)
                        {
                            _spriteBatch.Draw(trumps_header, new Vector2(background.Width - logo.Width - CORNER, logo.Height + 55 + click_turn_start.Height), Color.White);
                            for (int i = 0; i < types; i++)
                            {
                                _spriteBatch.Draw(trumps[i], new Vector2(click_trumps[i].X, click_trumps[i].Y), Color.White);
                            }
                        }
                        break;

                    case GamePhase.ChangeCards:
                        break;

                    case GamePhase.PlayCards:
                        if (!activeTurn)
                        {
                            _spriteBatch.Draw(turn_start, new Vector2(click_turn_start.X, click_turn_start.Y), Color.White);
                        }
                        if (activeTurn)
                        {
                            if (colorMandatory)
                            {
                                _spriteBatch.Draw(cardsPlay_colorMandatory[0], new Vector2(background.Width - logo.Width - CORNER, logo.Height + 24), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(cardsPlay_colorMandatory[1], new Vector2(background.Width - logo.Width - CORNER, logo.Height + 24), Color.White);
                            }
                            if (trickMandatory)
                            {
                                _spriteBatch.Draw(cardsPlay_trickMandatory[0], new Vector2(background.Width - logo.Width - CORNER, logo.Height + 24 + cardsPlay_colorMandatory[0].Height), Color.White);
                            }
                            else
                            {
                                _spriteBatch.Draw(cardsPlay_trickMandatory[1], new Vector2(background.Width - logo.Width - CORNER, logo.Height + 24 + cardsPlay_colorMandatory[0].Height), Color.White);
                            }
                            _spriteBatch.Draw(cardsPlay_header, new Vector2(background.Width - logo.Width - CORNER, logo.Height + 36 + cardsPlay_colorMandatory[0].Height + cardsPlay_trickMandatory[0].Height), Color.White);
                            // Draws a button for each playable front card. The source cell is
                            // picked from the cards_buttons sheet by the card's Value as column
                            // and its Type as row.
                            for (int i = 0; i < playableCards; i++)
                            {
                                _spriteBatch.Draw(cards_buttons, new Vector2(click_cards[i].X, click_cards[i].Y), new Rectangle(new Point((int)players[turn].Hand[i].Value * cards_buttons.Width / values, (int)players[turn].Hand[i].Type * cards_buttons.Height / types), new Point(cards_buttons.Width / values, cards_buttons.Height / types)), Color.White);
                            }
                        }
                        // The current trick is drawn large and overlapping, shifted by a fraction
                        // of the large sheet's width per card, in play order.
                        for (int i = 0; i < playedCards.Count; i++)
                        {
                            _spriteBatch.Draw(skins_large, new Vector2(SKINS_LARGE_WIDTH + i * skins_large.Width / CORNER, SKINS_LARGE_HEIGHT), playedCards[i].FrontLarge, Color.White);
                        }
                        break;

                    case GamePhase.PlayerWins:
                        // Shows "SIEGER" above every seat whose points reached zero. The last
                        // trick stays visible next to the rematch button.
                        foreach (Player player in players)
                        {
                            if (player.Points.Equals(0))
                            {
                                _spriteBatch.DrawString(font_game_stats, "SIEGER", new Vector2(STAPLE_OFFSET_WIDTH + (background.Width - players.Length * skins_small.Width / 3 - 14) / (players.Length * 2) + ((background.Width - players.Length * skins_small.Width / 3) / players.Length + skins_small.Width / 3) * Array.IndexOf(players, player), background.Height - STAPLE_OFFSET_WIDTH - skins_small.Height / (values + 1) - TEXT_INPUT_HEIGHT * types), Color.White);
                            }
                        }

                        for (int i = 0; i < playedCards.Count; i++)
                        {
                            _spriteBatch.Draw(skins_large, new Vector2(SKINS_LARGE_WIDTH + i * skins_large.Width / CORNER, SKINS_LARGE_HEIGHT), playedCards[i].FrontLarge, Color.White);
                        }

                        _spriteBatch.Draw(win_newGame, new Vector2(click_win_newGame.X, click_win_newGame.Y), Color.White);
                        break;
                }
            }
        }

        /// <summary>
        /// Calls OnKeyDown only for keys that were not already down on the previous call, so a held
        /// key fires once. This runs only from the players screen, so Tab and Enter only work
        /// there.
        /// </summary>
        private void GetKeys(int player, int playerCount)
        {
            var keyboardState = Keyboard.GetState();
            var pressedKeys = keyboardState.GetPressedKeys();
            foreach (var key in pressedKeys)
            {
                if (!lastPressedKeys.Contains(key))
                    OnKeyDown(key, player, playerCount);
            }

            lastPressedKeys = pressedKeys;
        }

        /// <summary>
        /// Tab moves focus, Enter starts the game with the button sound, and any other key edits
        /// the focused name. Backspace works at any length, while new characters stop at
        /// MAX_INPUT_LENGTH.
        /// </summary>
        private void OnKeyDown(Keys key, int player, int playerCount)
        {
            if (key.Equals(Keys.Tab))
            {
                // Advances focus cyclically. From -1 it goes to 0, and from the last field it
                // wraps to 0: with three seats the focus goes 0, 1, 2, 0.
                focusedPlayerInput = ++focusedPlayerInput % playerCount;
            }
            else if (key.Equals(Keys.Enter))
            {
                MediaPlayer.Play(button_sound);
                Thread.Sleep(SLEEP);
                gameStatus = GameStatus.Game;
            }
            else if (player > -1)
            {
                if (key.Equals(Keys.Back))
                {
                    if (playerNames[player].Length > 0)
                    {
                        playerNames[player] = playerNames[player].Remove(playerNames[player].Length - 1);
                    }
                }
                else if (playerNames[player].Length < MAX_INPUT_LENGTH)
                {
                    if (key >= Keys.D0 && key <= Keys.D9 || key >= Keys.A && key <= Keys.Z)
                    {
                        // In the Keys enum, D0 to D9 and A to Z have the character codes of '0' to
                        // '9' and 'A' to 'Z', so the cast appends that character. Letters are
                        // always uppercase, for example Keys.A becomes 'A'.
                        playerNames[player] += (char)(key);
                    }
                    else if (key.Equals(Keys.Space))
                    {
                        playerNames[player] += " ";
                    }
                    else if (key.Equals(Keys.OemMinus) || key.Equals(Keys.Subtract))
                    {
                        playerNames[player] += "-";
                    }
                }
            }
        }

        /// <summary>
        /// Returns false at the first card ranked above Unter in Card.Values order, or at a second
        /// Unter, and true otherwise. For example, a hand with one Unter and four lower cards
        /// qualifies, but two Unter do not. An empty hand returns true.
        /// </summary>
        private bool UnderTheHound(List<Card> Hand)
        {
            int unters = 0;
            foreach (Card card in Hand)
            {
                if (card.Value > Card.Values.Unter)
                    return false;
                if (card.Value.Equals(Card.Values.Unter))
                    unters++;
                if (unters > 1)
                    return false;
            }
            return true;
        }
    }
}
