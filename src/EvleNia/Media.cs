using System;

namespace EvleNia
{
    public static class Media
    {
        /// <summary>
        /// The sounds, in the order they are loaded: a sound's sample id is its value plus one, so
        /// none, which has no file, comes last.
        /// </summary>
        public enum SoundType
        {
            notification,
            alarm,
            none,
        }

        /// <summary>The asset that holds the sound.</summary>
        public static string GetSoundFile(SoundType type) => type + ".wav";

        /// <summary>The sound of that name, none when there is no such sound.</summary>
        public static SoundType GetSoundType(string name)
            => Enum.TryParse(name, true, out SoundType type) && Enum.IsDefined(typeof(SoundType), type) ? type : SoundType.none;
    }
}
