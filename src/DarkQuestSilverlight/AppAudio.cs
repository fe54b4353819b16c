/*
 * Maps sound and music ids to resource file names, loads the matching clips once, and plays them
 * through three Unity audio sources. AppAudioShared holds the name tables, which its static
 * constructor fills. AppAudio.Initialize reads those tables, prefixes each name with a resource
 * folder and loads one clip per entry. Initialize must run before Update, PlayMusicTrack,
 * StopMusic or PlaySfx, since they all index the audio source array it creates. Music is driven by
 * polling: Update restarts the music source whenever it is idle, so PlayMusicTrack only stops
 * playback and records which track Update should start next.
 */
using UnityEngine;
using System.Collections.Generic;


namespace DarkQuestSilverlight {
    public static class AppAudioShared {

        /// <summary>
        /// Indexed by the integer value of SoundId; slots the static constructor never assigns stay
        /// null, and Initialize skips them when loading clips.
        /// </summary>
        static string[] soundTableNames = new string[32];
        public static string[] musicTableNames = new string[7];
        /// <summary>
        /// Keys are the names callers pass to PlaySfx(string) and values are resource file names;
        /// in the entries added here every key equals its value.
        /// </summary>
        public static Dictionary<string, string> soundTableDynamicNames = new Dictionary<string, string>();

        /// <summary>
        /// Runs once, before the class is first used; a duplicate key in the Add calls would throw
        /// here and make the class fail to initialize.
        /// </summary>
        static AppAudioShared() {
            musicTableNames[(int) AmbientMusicId.DungeonAmbient1] = "dungeonV0.1";
            musicTableNames[(int) AmbientMusicId.DungeonAmbient2] = "TownV0.1";
            musicTableNames[(int) AmbientMusicId.DungeonAmbient3] = "hell";
            musicTableNames[(int) AmbientMusicId.Theme] = "hqV0.6";
            musicTableNames[(int) AmbientMusicId.Town] = "Darktown";

            soundTableNames[(int) SoundId.ButtonUsed] = "Click";
            soundTableNames[(int) SoundId.ButtonInvalid] = "button2";
            soundTableNames[(int) SoundId.ButtonPressed] = "tile move 1";
            soundTableNames[(int) SoundId.ButtonReleased] = "communicationDing";
            soundTableNames[(int) SoundId.Skull] = "skull";
            soundTableNames[(int) SoundId.StoneMove] = "stonemove";
            soundTableNames[(int) SoundId.DoorOpenMetal] = "dooropen9";
            soundTableNames[(int) SoundId.LightningBoltSpell] = "Thunder-Strike";
            soundTableNames[(int) SoundId.ThunderRumble] = "Thunder-rumble2";
            soundTableNames[(int) SoundId.ThunderStrike] = "Thunder-strike2";
            soundTableNames[(int) SoundId.Search] = "search";
            soundTableNames[(int) SoundId.EnemyHurt] = "enemyhit1";
            soundTableNames[(int) SoundId.EnemyAttack] = "Monster-Attack2";
            soundTableNames[(int) SoundId.PlayerHit] = "ATTACK";
            soundTableNames[(int) SoundId.EnemyAttackBlocked] = "shieldblock2";
            soundTableNames[(int) SoundId.PlayerMissed]  = "MISS";
            soundTableNames[(int) SoundId.EnemyDied] = "ORC-DEATH2";
            soundTableNames[(int) SoundId.PickUpGold] = "GOLD2";
            soundTableNames[(int) SoundId.PickUpItem] = "backpack2";
            soundTableNames[(int) SoundId.TrapTriggered] = "Tick";
            soundTableNames[(int) SoundId.ChestOpened] = "barrel1";
            soundTableNames[(int) SoundId.LevelCompleted] = "fanfare";
            soundTableNames[(int) SoundId.EvilLaugh] = "evillaugh";
            soundTableNames[(int) SoundId.Chestopen] = "Chestopen";
            soundTableNames[(int) SoundId.StatusDebuffStone] = "magicspellresisted";
            soundTableNames[(int)SoundId.Victory] = "victoryV0.1";
            soundTableNames[(int)SoundId.Defeat] = "failV0.1";
            soundTableNames[(int) SoundId.TrapDetected] = "detect trap1";

            soundTableDynamicNames.Add("trapdamage1", "trapdamage1");
            soundTableDynamicNames.Add("Trapsuccess", "Trapsuccess");
            soundTableDynamicNames.Add("trapfail1", "trapfail1");
            soundTableDynamicNames.Add("LightningBoltSpell", "LightningBoltSpell");
            soundTableDynamicNames.Add("barrel1", "barrel1");
            soundTableDynamicNames.Add("dooropen9", "dooropen9");
            soundTableDynamicNames.Add("drink", "drink");
            soundTableDynamicNames.Add("doorjammed2", "doorjammed2");
            soundTableDynamicNames.Add("teleport", "teleport");
            soundTableDynamicNames.Add("ATTACK", "ATTACK");
            soundTableDynamicNames.Add("Monster-Attack2", "Monster-Attack2");
            soundTableDynamicNames.Add("triggerActivated", "triggerActivated");
            soundTableDynamicNames.Add("charm1", "charm1");
            soundTableDynamicNames.Add("blindness1", "blindness1");
            soundTableDynamicNames.Add("gotstar1", "gotstar1");
            soundTableDynamicNames.Add("barbariandeath", "barbariandeath");
            soundTableDynamicNames.Add("dwarfdie", "dwarfdie");
            soundTableDynamicNames.Add("dwarfhurt", "dwarfhurt");
            soundTableDynamicNames.Add("wizardattack", "wizardattack");
            soundTableDynamicNames.Add("wizardhurt", "wizardhurt");
            soundTableDynamicNames.Add("wizardie", "wizardie");
            soundTableDynamicNames.Add("dwarfattack", "dwarfattack");
            soundTableDynamicNames.Add("barbarian-hurt3", "barbarian-hurt3");
            soundTableDynamicNames.Add("powerup1", "powerup1");
            soundTableDynamicNames.Add("3stars1", "3stars1");
            soundTableDynamicNames.Add("ORC-DEATH2", "ORC-DEATH2");

        }

        public static int DynamicCount {
            get {
                return soundTableDynamicNames.Count;
            }
        }

        public static string GetNameForId(SoundId id) {
            return soundTableNames[(int) id];
        }

        /// <summary>
        /// Returns null for an unregistered name, because TryGetValue leaves result at its default
        /// when the key is missing.
        /// </summary>
        public static string GetNameForId(string id) {
            string result = null;
            soundTableDynamicNames.TryGetValue(id, out result);
            return result;
        }
   }


    public static class AppAudio {
        /// <summary>
        /// Parallel to the name tables: AudioClips[i] holds the clip for soundTableNames[i] and
        /// MusicClips[i] the clip for musicTableNames[i].
        /// </summary>
        static AudioClip[] AudioClips;
        static AudioClip[] MusicClips;
        static Dictionary<string, AudioClip> DynamicAudioClips = new Dictionary<string, AudioClip>();
        static UnityEngine.GameObject[] AudioSourceOwners;
        static AudioSource[] AudioSourceRefs;
        static float CooldownTimerForNextAmbientScream;
        static AmbientMusicId MusicTrackPlayId;
        /// <summary>
        /// Counts random dungeon picks; while it is still zero the random pick is replaced by
        /// DungeonAmbient1.
        /// </summary>
        static int MusicTimesPlayerd = 0;

        /// <summary>
        /// Call once: DynamicAudioClips is not recreated here, so a second call would add the same
        /// keys again and Dictionary.Add would throw.
        /// </summary>
        public static void Initialize() {

            AudioClips = new AudioClip[32];
            MusicClips = new AudioClip[7];

            // Each of the three sources gets its own new GameObject, and SoundSources values are
            // used as indexes into AudioSourceRefs.
            AudioSourceOwners = new UnityEngine.GameObject[3];
            AudioSourceRefs = new AudioSource[3];

            for(int i = 0;i < AudioSourceOwners.Length;i++) {
                AudioSourceOwners[i] = new UnityEngine.GameObject();
                AudioSourceRefs[i] = AudioSourceOwners[i].AddComponent<AudioSource>();
            }

            string audioBase = "Content/Audio/";
            // The low-res folder is used only if a probe clip named Click loads from it, so a
            // build without that folder falls back to the default path.
            if(AppConstants.UseLowResResources) {
                UnityEngine.Object lowResProbe = Resources.Load("Content/AudioLowRes/Click");
                if (lowResProbe != null) {
                    audioBase = "Content/AudioLowRes/";
                    Debug.Log( "Using low audio resources");
                } else {
                    Debug.Log("Using high audio resources");
                }
            }

            for(int i = 0;i < AppAudioShared.musicTableNames.Length;i++) {

                if(AppAudioShared.musicTableNames[i] == null) {
                    continue;
                }

                string filename = audioBase + AppAudioShared.musicTableNames[i];

                // Resources.Load returns null for a missing file, and the as cast yields null for
                // a non-audio asset, so a slot can stay null.
                MusicClips[i] =  Resources.Load(filename) as AudioClip;
            }

            // 32 matches the length of soundTableNames; a SoundId index with no assigned name is
            // skipped.
            for(int i = 0;i < 32;i++) {
                string filename = AppAudioShared.GetNameForId((SoundId) i);

                if(filename == null) {
                    continue;
                }

                filename = audioBase + filename;

                AudioClips[i] =  Resources.Load(filename) as AudioClip;
            }


            // Dynamic clips are keyed by the file name, which is the dictionary value, so
            // PlaySfx(string) finds them only because each key equals its value.
            string[] values = new string[AppAudioShared.soundTableDynamicNames.Count];
            AppAudioShared.soundTableDynamicNames.Values.CopyTo(values, 0);

            for(int i = 0;i < values.Length;i++) {
                string filename = audioBase + values[i];

                DynamicAudioClips.Add(values[i], Resources.Load(filename) as AudioClip); 
            }


            // Theme is the track Update starts first once music is enabled and the source is idle.
            MusicTrackPlayId = AmbientMusicId.Theme;

        }

        /// <summary>
        /// Stopping leaves the music source idle, so the next Update call starts the new track;
        /// while music is disabled nothing starts.
        /// </summary>
        public static void PlayMusicTrack(AmbientMusicId trackId) {
            AudioSourceRefs[(int)SoundSources.Music].Stop();
                MusicTrackPlayId = trackId;
                Debug.Log(trackId.ToString());
        }

        /// <summary>
        /// With music enabled, the next Update sees an idle source and starts the current track
        /// again, so this silences music only until then or until music is disabled.
        /// </summary>
        public static void StopMusic() {
            AudioSourceRefs[(int)SoundSources.Music].Stop();
        }

        /// <summary>
        /// Meant to be called repeatedly; it assigns and plays a clip only when the music source is
        /// idle, which makes a finished fixed track repeat and makes random mode draw a new track.
        /// </summary>
        public static void Update(float elapsedTime, float elapsedTimeStart) {

            if ( AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled) ) {
                if(AudioSourceRefs[(int)SoundSources.Music].isPlaying == false) {

                    switch(MusicTrackPlayId) {
                        case AmbientMusicId.Theme: AudioSourceRefs[(int)SoundSources.Music].clip = MusicClips[(int)AmbientMusicId.Theme]; AudioSourceRefs[(int)SoundSources.Music].Play(); break;
                        case AmbientMusicId.Town: AudioSourceRefs[(int)SoundSources.Music].clip = MusicClips[(int)AmbientMusicId.Town]; AudioSourceRefs[(int)SoundSources.Music].Play(); break;


                        // A new track is drawn each time the previous clip ends; DungeonAmbient1
                        // and DungeonAmbient2 are listed twice, so each is twice as likely as an
                        // entry listed once.
                        case AmbientMusicId.RandomDungeonAmbient:

                            List<AmbientMusicId> music = new List<AmbientMusicId>();
                        
                            music.Add(AmbientMusicId.DungeonAmbient1);
                            music.Add(AmbientMusicId.DungeonAmbient1);
                            music.Add(AmbientMusicId.DungeonAmbient2);
                            music.Add(AmbientMusicId.DungeonAmbient2);
                        
                            if(MusicTrackPlayId != AmbientMusicId.DungeonAmbient3) {
                                music.Add(AmbientMusicId.DungeonAmbient3);
                            }
                        
                            AmbientMusicId rndTrackId = music[AppHelpers.Random.Next(0,music.Count)];
                        
                            // Always play track 1 in the beginning
                            if(MusicTimesPlayerd == 0) {
                                rndTrackId = AmbientMusicId.DungeonAmbient1;
                            }

                            MusicTimesPlayerd++;

                            AudioSourceRefs[(int)SoundSources.Music].clip = MusicClips[(int)rndTrackId];AudioSourceRefs[(int)SoundSources.Music].Play();
                        break;

                        // A fixed dungeon track loops, because it is reassigned and replayed each
                        // time it ends.
                        case AmbientMusicId.DungeonAmbient1:
                        case AmbientMusicId.DungeonAmbient2:
                        case AmbientMusicId.DungeonAmbient3:

                            AudioSourceRefs[(int)SoundSources.Music].clip = MusicClips[(int)MusicTrackPlayId];AudioSourceRefs[(int)SoundSources.Music].Play();
                        break;
                    }

                } 
            }
        }

        /// <summary>
        /// PlayOneShot lets several effects overlap on the same Sfx2 source without cutting each
        /// other off; an id whose clip has no name or failed to load plays nothing.
        /// </summary>
        public static void PlaySfx(SoundId id) {

            if ( AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled) == false ) {
                return;
            }



            if(AudioClips[(int) id] != null) {
                AudioSourceRefs[(int)SoundSources.Sfx2].PlayOneShot(AudioClips[(int) id]);
            }
        }

        /// <summary>
        /// A name that is not in DynamicAudioClips plays nothing and raises no error.
        /// </summary>
        public static void PlaySfx(string name) {

            if ( AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled) == false ) {
                return;
            }

            AudioClip  value = null;
            if(DynamicAudioClips.TryGetValue(name, out value)) {
                AudioSourceRefs[(int)SoundSources.Sfx2].PlayOneShot(value);
            } 
        }
    }
}
