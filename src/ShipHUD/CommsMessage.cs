/*
 * Serializable record of one comms message: its text, source label, sprite and audio clip. It can
 * be filled in the Inspector through private serialized fields or built in code with the
 * constructor, and it is read through getter-only properties.
 */
using System;
using UnityEngine;

namespace LORVEVEX.ShipHUD
{
    [Serializable]
    public class CommsMessage
    {
        [SerializeField, TextArea]
        private string text;

        [SerializeField]
        private string source;

        [SerializeField]
        private Sprite sprite;

        [SerializeField]
        private AudioClip audioClip;

        public string Text => text;

        public string Source => source;

        public Sprite Sprite => sprite;

        public AudioClip AudioClip => audioClip;

        public CommsMessage(string text, string source, Sprite sprite, AudioClip audioClip)
        {
            this.text = text;
            this.source = source;
            this.sprite = sprite;
            this.audioClip = audioClip;
        }
    }
}
