// Stand-in for the Unity engine: the social platform (sign-in, achievements,
// leaderboards). Nobody is ever signed in; the other calls print a line.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            /// <summary>Answers "not signed in".</summary>
            public void Authenticate(Action<bool> callback)
            {
                Console.WriteLine("[social] sign-in: not signed in");
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser => user;

        /// <summary>
        /// Only prints: the callback never runs, whereas Unity's Social.LoadAchievements answers
        /// through it.
        /// </summary>
        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Console.WriteLine("[social] load achievements");
        }

        /// <summary>
        /// The callback is ignored here and in ReportScore, while Unity calls it with the outcome.
        /// </summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Console.WriteLine("[social] achievement " + achievementID + " " + progress);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Console.WriteLine("[social] score " + score + " on " + board);
        }

        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("[social] leaderboard");
        }
    }
}
