/*
 * Runs two timed text effects. CharacterParallelTalkUpdater keeps a character's DialogueText set
 * for a fixed time, then clears it and unregisters itself. TextTyper reveals a string one
 * character per step and moves only finished words onto the visible line. After typing ends, it
 * waits a reading delay based on the text length before reporting that it is complete. Callers
 * call Start once and then Update every frame.
 */
namespace DarkQuestSilverlight
{
    // MapObject specific
    public class CharacterParallelTalkUpdater : IComponentUpdate
    {
        public MapObject Character;
        public string Text;        
        /// <summary>
        /// Seconds the text stays shown. With 0.016-second frames, the default of 1.0 lasts about
        /// 63 updates.
        /// </summary>
        public float Timer = 1.0f;
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            // DialogueText is written again on every update, so any other text set on the
            // character is replaced until the timer runs out.
            Timer -= elapsedTime;
            if (Timer <= 0)
            {
                AppFunctionsManager.RemoveComponentUpdate(this);
                Character.DialogueText = null;
            }
            else
                Character.DialogueText = Text;
        }
    }

    public class TextTyper
    {
        string TextTypedSoFar;
        string CurrentLine;
        string CurrentWord;
        
        public string TextTyped
        {
            get
            {
                // Only whole words move to CurrentLine, so a word that is still being typed shows
                // through CurrentWord until it is finished.
                return TextTypedSoFar + CurrentLine + CurrentWord;
            }
        }

        public string TextToType;
        public float LastTimeTyped;
        public int CharacterIndex;
        float mWaitToReadTimer;
        bool mWaitToReadStarted;
        public bool IsCompleted;
        public float Speed;
        public float Scale;
        /// <summary>
        /// Time stamp when dialogue, conversation was finished typing
        /// </summary>
        public float TimeFinished;
        /// <summary>
        /// Resets all typing state. With useDelay, the reading wait after typing is 1 second plus
        /// 0.02 seconds per character, so 100 characters give 3 seconds. Without useDelay,
        /// completion comes on the first update after typing ends. A null text throws here when
        /// useDelay is true.
        /// </summary>
        public void Start(string text, float speed, float scale, bool useDelay)
        {
            TextTypedSoFar = string.Empty;
            CurrentLine = string.Empty;
            CurrentWord = string.Empty;
            TextToType = text;
            CharacterIndex = 0;
            IsCompleted = false;
            LastTimeTyped = 0;
            Speed = speed;
            Scale = scale;
            mWaitToReadStarted = false;
            if( useDelay)
                mWaitToReadTimer = 1 + text.Length * 0.02f;// Length specific delay assuming 50wpm
            else
                mWaitToReadTimer = 0;
        }

        /// <summary>
        /// Speed is the minimum gap in seconds between characters. The shorter overloads set it to
        /// 0.025 and set the scale to 1.
        /// </summary>
        public void Start(string text, float speed)
        {
            Start(text, speed, 1, true);
        }

        public void Start(string text)
        {
            Start(text, 0.025f, 1, true);
        }

        public void Start(string text, bool useDelay)
        {
            Start(text, 0.025f, 1, useDelay);
        }

        /// <summary>
        /// Has two phases: typing while mWaitToReadStarted is false, then counting down the reading
        /// delay by elapsedTime. elapsedTimeStart is compared with LastTimeTyped, so it must be a
        /// running total. At most one character is added per call, so a low frame rate also slows
        /// the typing.
        /// </summary>
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            if (mWaitToReadStarted)
            {
                mWaitToReadTimer -= elapsedTime;
                if (mWaitToReadTimer <= 0)
                {
                    IsCompleted = true;
                }
            }
            else
            {
                if (IsCompleted == false && TextToType != null)
                {
                    float deltaTime = elapsedTimeStart - LastTimeTyped;

                    if (deltaTime >= Speed)
                    {
                        // This reads the character before any length check, so TextToType must not
                        // be empty.
                        CurrentWord += TextToType[CharacterIndex];
                        // A lone space or newline is dropped here because the separator after a
                        // word is appended as part of the line instead.
                        if (CurrentWord == " " || CurrentWord == "\n")//standalone spaces should be counted as words
                            CurrentWord = string.Empty;

                        CharacterIndex++;

                        bool endOfWord = false;

                        // A word ends when the next character is a space or newline, or when the
                        // text runs out, and running out also starts the reading delay. For
                        // example, with "Hi yo", "Hi" ends at its space and the line becomes "Hi
                        // ". The space is then dropped as a word on its own. "yo" ends at the end
                        // of the text, and the line becomes "Hi yo".
                        if (CharacterIndex < TextToType.Length)
                        {
                            if (TextToType[CharacterIndex] == ' ' || TextToType[CharacterIndex] == '\n')
                                endOfWord = true;
                        }
                        else
                        {
                            mWaitToReadStarted = true;
                            endOfWord = true;
                            TimeFinished = elapsedTimeStart;
                        }

                        if (endOfWord)
                        {
                            CurrentLine += CurrentWord;

                            CurrentWord = string.Empty; ;

                            // Adds the separator after the word so spaces and line breaks stay in
                            // the shown text.
                            if (CharacterIndex < TextToType.Length)
                                CurrentLine += TextToType[CharacterIndex];

                            string textLeft = string.Empty;
                            for (int i = CharacterIndex + 1; i < TextToType.Length; i++)
                            {
                                textLeft += TextToType[i];
                                if (TextToType[i] != ' ' && TextToType[i] == '\n')
                                {
                                }
                            }

                        }

                        LastTimeTyped = elapsedTimeStart;
                    }
                }
            }
        }
    }
}
