// Stand-in for the Windows speech synthesizer (System.Speech), which Mono does not have.
// It holds only what the kiosk calls. Instead of sounding, each prompt is written to standard
// output as one line with the selected voice, the rate at the time it was given, and the text.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        internal VoiceInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(string name)
        {
            VoiceInfo = new VoiceInfo(name);
        }

        public VoiceInfo VoiceInfo { get; private set; }
    }

    public class SpeechSynthesizer
    {
        // The voices the kiosk asks for: Czech and English.
        private static readonly string[] voices = { "violka", "Microsoft Hazel Desktop" };

        private string voice = voices[0];

        /// <summary>
        /// Speaking rate from -10 (slowest) to 10 (fastest).
        /// </summary>
        public int Rate { get; set; }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return new ReadOnlyCollection<InstalledVoice>(voices.Select(name => new InstalledVoice(name)).ToList());
        }

        public void SelectVoice(string name)
        {
            if (!voices.Contains(name))
            {
                throw new ArgumentException("No installed voice is named " + name + ".", "name");
            }
            voice = name;
        }

        public void Speak(string textToSpeak)
        {
            Console.WriteLine("speech [" + voice + ", rate " + Rate + "]: " + textToSpeak);
        }

        public void SpeakAsync(string textToSpeak)
        {
            Speak(textToSpeak);
        }

        public void SpeakAsyncCancelAll()
        {
            Console.WriteLine("speech: queue cut");
        }
    }
}
