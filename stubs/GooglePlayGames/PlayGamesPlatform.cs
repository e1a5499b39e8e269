// Stand-in of the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.Achievement): once activated it is UnityEngine.Social.Active; sign-in
// succeeds as the device's player, reported achievements are kept in
// <persistentDataPath>/playgames-achievements.json (as the service keeps them for the account) and
// loaded back, the achievements UI prints them to standard output, and sign-out signs out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class Achievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public bool completed { get { return percentCompleted >= 100; } }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        bool m_authenticated;

        public static PlayGamesPlatform Activate()
        {
            var platform = Social.Active as PlayGamesPlatform;
            if (platform == null)
                Social.Active = platform = new PlayGamesPlatform();
            return platform;
        }

        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return m_authenticated; } }
        /// <summary>
        /// This stub gives a fixed name once signed in, where the plugin returns the signed-in
        /// player's Play Games name.
        /// </summary>
        public string userName { get { return m_authenticated ? "Player" : ""; } }
        /// <summary>
        /// This stub builds the ID from the device identifier, where the plugin returns the
        /// account's Play Games player ID.
        /// </summary>
        public string id { get { return m_authenticated ? "g" + SystemInfo.deviceUniqueIdentifier : "0"; } }

        static string StoreFile { get { return Path.Combine(Application.persistentDataPath, "playgames-achievements.json"); } }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(this, callback);
        }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            m_authenticated = true;
            Engine.NextFrame(() => callback?.Invoke(true));
        }

        public void SignOut()
        {
            m_authenticated = false;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!m_authenticated || string.IsNullOrEmpty(achievementID))
            {
                Engine.NextFrame(() => callback?.Invoke(false));
                return;
            }
            List<Achievement> all = Load();
            Achievement a = all.Find(x => x.id == achievementID);
            if (a == null)
                all.Add(a = new Achievement { id = achievementID });
            a.percentCompleted = Math.Min(100, Math.Max(a.percentCompleted, progress));
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(all));
            Engine.NextFrame(() => callback?.Invoke(true));
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] all = m_authenticated ? Load().ToArray() : new IAchievement[0];
            Engine.NextFrame(() => callback?.Invoke(all));
        }

        public void ShowAchievementsUI()
        {
            List<Achievement> all = m_authenticated ? Load() : new List<Achievement>();
            Console.WriteLine("Achievements (" + all.Count(a => a.completed) + " unlocked):");
            foreach (Achievement a in all)
                Console.WriteLine("  " + a.id + (a.completed ? " unlocked" : " " + a.percentCompleted + "%"));
        }

        static List<Achievement> Load()
        {
            return File.Exists(StoreFile)
                ? JsonConvert.DeserializeObject<List<Achievement>>(File.ReadAllText(StoreFile))
                : new List<Achievement>();
        }
    }
}
