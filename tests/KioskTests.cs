using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Hi_Fi;
using Xunit;

namespace Hi_Fi.Tests
{
    /// <summary>
    /// Form1 with its dialog key handler opened to the tests.
    /// </summary>
    public class KioskForm : Form1
    {
        public bool DialogKey(Keys key)
        {
            return ProcessDialogKey(key);
        }
    }

    /// <summary>
    /// Drives the kiosk as the program does: a key goes to ProcessDialogKey and, where that does
    /// not take it, on to the list box's KeyDown. Arrow keys belong to the list box alone.
    /// </summary>
    public class KioskTests : IDisposable
    {
        private static readonly string exeFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug"));
        private readonly string startFolder = Environment.CurrentDirectory;
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter speech = new StringWriter();
        private readonly KioskForm form;
        private readonly ListBox list;

        public KioskTests()
        {
            Environment.CurrentDirectory = exeFolder;
            Console.SetOut(speech);
            form = new KioskForm();
            list = form.Controls.OfType<ListBox>().Single();
        }

        public void Dispose()
        {
            form.Dispose();
            Console.SetOut(console);
            Environment.CurrentDirectory = startFolder;
        }

        private void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                if (key == Keys.Up || key == Keys.Down || !form.DialogKey(key))
                {
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new KeyEventArgs(key) });
                }
            }
        }

        /// <summary>
        /// The spoken lines since the last call, each as "rate: text".
        /// </summary>
        private string[] Spoken()
        {
            string[] lines = speech.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            speech.GetStringBuilder().Clear();
            return lines;
        }

        [Fact]
        public void StartShowsTheCzechIntroAndReadsItAfterA()
        {
            Label[] labels = form.Controls.OfType<Label>().ToArray();
            Assert.Equal("Vítejte", labels[0].Text);
            Assert.Equal("Informační terminál pro nevidomé a slabozraké", labels[1].Text);
            Assert.Equal(new[] { "Identifikace", "Menu", "Jazyk / Language" }, list.Items.Cast<string>());
            Assert.Empty(Spoken());

            Press(Keys.A);
            Assert.Equal(new[]
            {
                "speech: queue cut",
                "speech [violka, rate -1]: Zvuk zapnutý.",
                "speech [violka, rate -10]: Vítejte v informačním terminálu.",
                "speech [violka, rate -10]: Informační terminál pro nevidomé a slabozraké",
                "speech [violka, rate -10]: Šipkami nahoru a dolů vyberte položku, klávesou Enter ji otevřete, klávesou Backspace se vrátíte.",
                "speech [violka, rate -10]: Následují 4 položky.",
                "speech [violka, rate -10]: Označená položka - ",
                "speech [violka, rate -10]: Opakovat nabídku",
            }, Spoken());
        }
    }
}
