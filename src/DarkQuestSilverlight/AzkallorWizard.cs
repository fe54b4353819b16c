/*
 * Tracks a wizard character's intervention state, anger, skills and favoured monsters, and keeps
 * two speech texts. Speech sets the main text and records the wall-clock time, so IsSpeechOver can
 * report when five seconds have passed. ParallelSpeech only replaces the second text and starts no
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DarkQuestSilverlight
{
    public class AzkallorWizard
    {
        public AzkallorInterventionId InterventionId;
        public int Anger;
        public List<SpecialPowerComponent> Skills = new List<SpecialPowerComponent>();
        public List<MapObject> FavoriteMonsters = new List<MapObject>();
        public List<MapObject> InterventionHeroes = new List<MapObject>();
        public List<AzkallorInterventionId> IntervetionTable = new List<AzkallorInterventionId>();

        public int GoldChange;
        public int TurnChange;
        string mText;
        public string Text
        {
            get { return mText; }
        }

        public string CustomSkullRollText;
        public DateTime TimeSpeechStarted;
        public int LastTurnIntervened;
        string mParallelText;
        public string ParallelText
        {
            get
            {
                return mParallelText;
            }
        }

        /// <summary>
        /// Measured with DateTime.Now, so it follows wall-clock time rather than the game's frame
        /// timing. Before the first Speech call, TimeSpeechStarted is DateTime.MinValue, so this
        /// returns true.
        /// </summary>
        public bool IsSpeechOver()
        {
            if((DateTime.Now - TimeSpeechStarted).TotalSeconds >= 5)
            {
                return true;
            }
            return false;
        }

        public void SpeakToAzkallor(string text)
        {
            string azkallorSpeech = string.Empty;
            if (text.Contains("fuck you"))
            {
                if (AppHelpers.Random.Next(0, 4) == 0)
                    azkallorSpeech = "Fuck you too";
                else
                {
                    // intended typo
                    azkallorSpeech = "I heard that and i most displeased";
                }
            }
        }

        public void ParallelSpeech(string text)
        {
            mParallelText = text;
        }

        /// <summary>
        /// The time is recorded along with the text, so each new speech restarts the five-second
        /// window.
        /// </summary>
        public void Speech(string text)
        {
            TimeSpeechStarted = DateTime.Now;
            mText = text;
        }
    }
}
