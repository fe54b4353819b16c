using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// The state of the game being played: the map, the party, the turn and the in-game state
    /// machine run by AppFunctions.UpdateGameState.
    /// </summary>
    public class GameSession
    {
        /// <summary>
        /// Every MapObject takes the next value when it is created.
        /// </summary>
        public static uint UniqueMultiplayerUidCounter;

        public GameSessionData Data = new GameSessionData();
        public InGameStateId State;
        public Map Map;
        public List<MapObject> HeroRefs = new List<MapObject>();
        public MapObject HeroTurnRef;
        public MapObject LeaderHeroRef;
        public AzkallorWizard Azkallor = new AzkallorWizard();
        public Team[] Teams;
        public GameRuleset Ruleset = new GameRuleset();
        public Random Random = new Random();
        public int PartyGold;
        public int Score;
        public int TotalScore;
        public int LuckyStarsFound;
        public int Turn;
        public int MaxTurns;
        public bool IsMultiplayer;
        public bool IsPlayingCutscene;
        public int WrongHeroTryToActCounter;

        /// <summary>
        /// Rolls count dice of the given sides and returns how many show one of the first
        /// winSides faces.
        /// </summary>
        public int RollDice(int count, int winSides, int sides)
        {
            int wins = 0;
            for (int i = 0; i < count; i++)
            {
                if (Random.Next(1, sides + 1) <= winSides)
                    wins++;
            }
            return wins;
        }
    }
}
