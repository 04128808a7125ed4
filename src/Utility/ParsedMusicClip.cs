/*
 * Wraps a MusicClip. Its optional start and end strings are parsed into seconds once, at
 * construction, and its other fields are passed through. Length uses the whole clip when either
 * bound is absent.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class ParsedMusicClip
    {
        private readonly MusicClip source;

        public float? StartTime { get; }
        public float? EndTime { get; }

        #region Lots of Passthrough
        public AudioClip AudioClip => source.audioClip;
        public MusicType[] Types => source.types;
        public bool IsLoop => source.isLoop;
        #endregion

        /// <summary>
        /// Calculated song size
        /// </summary>
        public float Length => (EndTime ?? AudioClip.length) - (StartTime ?? 0);

        public ParsedMusicClip(MusicClip source)
        {
            this.source = source;
            StartTime = ParseTime(source.startTime);
            EndTime = ParseTime(source.endTime);
        }

        private float? ParseTime(string timeString)
        {
            // A null or empty string means no bound on that side.
            if (string.IsNullOrEmpty(timeString))
            {
                return null;
            }
            // Minutes may have any number of digits. Seconds are one digit or 00 to 59, so "1:60"
            // and "1:5.5" make the constructor throw ArgumentException.
            const string timeStringRegex = @"^([0-9]+):([0-9]|[0-5][0-9])$";
            Match match = Regex.Match(timeString, timeStringRegex);
            if (!match.Success)
                throw new ArgumentException($"error parsing music clip: \"{timeString}\" is not a valid time string");
            int minutes = int.Parse(match.Groups[1].Value);
            int seconds = int.Parse(match.Groups[2].Value);
            // For example, "1:05" gives 65 and "2:7" gives 127.
            return minutes * 60 + seconds;
        }
    }
}
