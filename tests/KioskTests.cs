/*
 * Tests a kiosk form by pressing keys on it and checking its title, its list items and the speech
 * lines the synthesizer writes to the console. Each test gets a fresh instance: the constructor
 * switches the working directory, captures Console output, and shows the form. Dispose restores
 * the directory and the console. Press routes keys the way the program does. Spoken and Said read
 * the captured output and clear it, so a test calls Spoken() first to drop older output before the
 * keys it checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Hi_Fi;
using Xunit;

// The tests share Console output and the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hi_Fi.Tests
{
    /// <summary>
    /// Form1 with its dialog key handler opened to the tests.
    /// </summary>
    public class KioskForm : Form1
    {
        /// <summary>
        /// Returns true when the form handled the key itself; Press then keeps the key away from
        /// the list box.
        /// </summary>
        public bool DialogKey(Keys key)
        {
            return ProcessDialogKey(key);
        }
    }

    /// <summary>
    /// Drives the shown kiosk as the program does: a key goes to ProcessDialogKey and, where that
    /// does not take it, to the list box as a key-down message while the list box can hold the
    /// focus; this raises its KeyDown before the list box's own handling. Arrow keys belong to the
    /// list box alone. DoEvents stands in for the message loop between two keys.
    /// </summary>
    public class KioskTests : IDisposable
    {
        /// <summary>
        /// Four levels up from the test output folder, then into the program's Debug build folder,
        /// so relative paths opened during a test resolve there.
        /// </summary>
        private static readonly string exeFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug"));
        /// <summary>
        /// The Win32 key-down message; its wParam carries the virtual key code, which equals the
        /// Keys value for a key with no modifiers.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        /// <summary>
        /// Both values are taken before the constructor changes them, so Dispose can put them back.
        /// </summary>
        private readonly string startFolder = Environment.CurrentDirectory;
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// Receives every console line while the test runs; Spoken empties it after each read.
        /// </summary>
        private readonly StringWriter speech = new StringWriter();
        private readonly KioskForm form;
        private readonly ListBox list;
        /// <summary>
        /// These are kept in the form's Controls order: labels[0] is the title, labels[1] the
        /// subtitle, and labels[3] holds the office hours.
        /// </summary>
        private readonly Label[] labels;

        /// <summary>
        /// The directory must change before the form is created. The console is redirected before
        /// that too, so output printed while the form is built is captured. Show creates the
        /// handles that list.Handle and CanSelect need.
        /// </summary>
        public KioskTests()
        {
            Environment.CurrentDirectory = exeFolder;
            Console.SetOut(speech);
            form = new KioskForm();
            form.Show();
            list = form.Controls.OfType<ListBox>().Single();
            labels = form.Controls.OfType<Label>().ToArray();
        }

        /// <summary>
        /// Undoes the constructor in reverse order; disposing a form that the H or Q keys already
        /// closed does no harm.
        /// </summary>
        public void Dispose()
        {
            form.Dispose();
            Console.SetOut(console);
            Environment.CurrentDirectory = startFolder;
        }

        /// <summary>
        /// Up and Down skip DialogKey and always go to the list box. Any other key reaches the list
        /// box only when DialogKey returns false. For example, Return is passed on only if the form
        /// declined it. Once the form is gone, CanSelect is false and the key goes nowhere.
        /// </summary>
        private void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                if ((key == Keys.Up || key == Keys.Down || !form.DialogKey(key)) && list.CanSelect)
                {
                    Message keyDown = Message.Create(list.Handle, WM_KEYDOWN, (IntPtr)key, IntPtr.Zero);
                    // WndProc is protected, so it is called through reflection; the message raises
                    // the list box's KeyDown before its own selection handling.
                    typeof(ListBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { keyDown });
                }
                // Runs any messages the form queued while handling this key before the next key is
                // pressed.
                Application.DoEvents();
            }
        }

        private string Title
        {
            get { return labels[0].Text; }
        }

        /// <summary>
        /// What the speech stand-in printed since the last call, line by line.
        /// </summary>
        private string[] Spoken()
        {
            // RemoveEmptyEntries drops the empty piece after the final newline. A prompt with
            // empty text still keeps its "speech [...]: " prefix, so its line survives.
            string[] lines = speech.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Clearing here makes each read return only the lines printed since the previous read.
            speech.GetStringBuilder().Clear();
            return lines;
        }

        /// <summary>
        /// The texts spoken since the last call, without voice, rate and cut queues.
        /// </summary>
        private string[] Said()
        {
            // Queue-cut lines have no "]: " and are left out. IndexOf finds the first marker, and
            // +3 skips it, so "speech [v, rate -2]: Opakovat" becomes "Opakovat".
            return Spoken().Where(line => line.Contains("]: ")).Select(line => line.Substring(line.IndexOf("]: ") + 3)).ToArray();
        }

        /// <summary>
        /// Nothing is spoken before A. A is announced at rate -1, and the intro is then read at
        /// rate -10. The spoken count is 4 and includes the repeat item, while the shown list has
        /// only three entries.
        /// </summary>
        [Fact]
        public void StartShowsTheCzechIntroAndReadsItAfterA()
        {
            Assert.Equal("Vítejte", Title);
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

        /// <summary>
        /// The list box is refilled each time speech changes: the empty plan list gains a single
        /// item once speech is on, and the office hours list loses both items once it is off.
        /// </summary>
        [Fact]
        public void SpeechKeyAnnouncesItselfAndRebuildsTheLists()
        {
            Press(Keys.A, Keys.Down);
            Assert.Equal("speech [violka, rate -2]: Identifikace", Spoken().Last());

            Press(Keys.A);
            Assert.Equal(new[] { "speech: queue cut", "speech [violka, rate -1]: Zvuk vypnutý.", "speech: queue cut" }, Spoken());
            Assert.Equal(new[] { "Identifikace", "Menu", "Jazyk / Language" }, list.Items.Cast<string>());

            Press(Keys.Return, Keys.Down, Keys.Return);
            Assert.Equal("Plán budovy", Title);
            Assert.NotNull(form.Controls.OfType<PictureBox>().Single().Image);
            Assert.Empty(list.Items);
            Press(Keys.A);
            Assert.Equal(new[] { "Opakovat" }, list.Items.Cast<string>());

            Press(Keys.Back, Keys.Up, Keys.Return);
            Assert.Equal(new[] { "Úřední hodiny", "Opakovat" }, list.Items.Cast<string>());
            Press(Keys.A);
            Assert.Empty(list.Items);
        }

        /// <summary>
        /// With speech on, the intro list has four items starting at index 0. Two Downs reach 2;
        /// two more reach 3 and wrap to 0. Up from 0 wraps to 3. Each move reads only the newly
        /// selected item.
        /// </summary>
        [Fact]
        public void ArrowsReadTheNewItemAndWrapAtBothEnds()
        {
            Press(Keys.A);
            Spoken();
            Press(Keys.Down, Keys.Down);
            Assert.Equal(new[] { "Identifikace", "Hlavní nabídka" }, Said());

            Press(Keys.Down, Keys.Down);
            Assert.Equal(0, list.SelectedIndex);
            Assert.Equal(new[] { "Výběr jazyka", "Opakovat nabídku" }, Said());

            Press(Keys.Up);
            Assert.Equal(3, list.SelectedIndex);
            Assert.Equal(new[] { "Výběr jazyka" }, Said());
        }

        /// <summary>
        /// On a list with a single item, Up and Down leave the selection unchanged and read that
        /// item again.
        /// </summary>
        [Fact]
        public void AOneItemListRereadsItsItemOnUpAndDown()
        {
            Press(Keys.A, Keys.Down, Keys.Down, Keys.Return, Keys.Down, Keys.Return);
            Assert.Equal("Plán budovy", Title);
            Spoken();
            Press(Keys.Up, Keys.Down);
            Assert.Equal(new[] { "Opakovat", "Opakovat" }, Said());
        }

        /// <summary>
        /// With speech off, the first shown item maps to the file's second entry; with speech on,
        /// the indexes are equal.
        /// </summary>
        [Fact]
        public void EnterOpensTheItemShownInEitherSpeechState()
        {
            // Speech off: the intro's first shown item is the file's second one.
            Press(Keys.Return);
            Assert.Equal("Identifikace", Title);

            Press(Keys.A);
            Spoken();
            Press(Keys.Return);
            Assert.Equal(new[] { "Identifikace", "Přiložte svou kartu ke čtečce vpravo od klávesnice a stiskněte klávesu í." }, Said());

            // Speech on: the shown index is the file's index.
            Press(Keys.H, Keys.Down, Keys.Down, Keys.Return);
            Assert.Equal("Menu", Title);
            Press(Keys.Return);
            Assert.Equal("Kancelář", Title);
            Press(Keys.I, Keys.Down, Keys.Return);
            Assert.Equal("Plán budovy", Title);
        }

        /// <summary>
        /// Backspace restores the selection the user had on the screen they left. With speech on,
        /// going back to the intro reads it again from its greeting.
        /// </summary>
        [Fact]
        public void BackspaceReturnsToTheItemChosenOnThePreviousScreen()
        {
            Press(Keys.Down, Keys.Return, Keys.Down, Keys.Return, Keys.Back);
            Assert.Equal("Menu", Title);
            Assert.Equal("Plán budovy", list.SelectedItem);

            Press(Keys.Back);
            Assert.Equal("Vítejte", Title);
            Assert.Equal("Menu", list.SelectedItem);

            Press(Keys.A);
            Spoken();
            Press(Keys.Back);
            Assert.Equal("Vítejte v informačním terminálu.", Said().First());
        }

        /// <summary>
        /// The repeat item rereads the screen from its instruction or body text through the item
        /// count. With speech off, it leaves the menu in place.
        /// </summary>
        [Fact]
        public void RepeatRereadsTheScreen()
        {
            Press(Keys.A);
            Spoken();
            Press(Keys.Return);
            Assert.Equal(new[] { "Šipkami nahoru a dolů vyberte položku, klávesou Enter ji otevřete, klávesou Backspace se vrátíte.", "Následují 4 položky.", "Označená položka - ", "Opakovat nabídku" }, Said());

            Press(Keys.Down, Keys.Down, Keys.Return, Keys.Up);
            Spoken();
            Press(Keys.Return);
            Assert.Equal(new[] { "Hlavní nabídka", "Vyberte, co vás zajímá.", "Následuje 5 položek.", "Označená položka - ", "Opakovat" }, Said());

            Press(Keys.Up, Keys.Up, Keys.Up, Keys.Return);
            Spoken();
            Press(Keys.Return);
            Assert.Equal(new[] { "Plán budovy", "Přízemí", "Od vchodu jděte rovně podél vodicí linie, kancelář je druhé dveře vlevo.", "Následuje jedna položka.", "Označená položka - ", "Opakovat" }, Said());

            // Speech off: Repeat stays on the menu.
            Press(Keys.Back, Keys.A, Keys.Up, Keys.Up, Keys.Return);
            Assert.Equal("Menu", Title);
        }

        /// <summary>
        /// Choosing the menu again from inside the menu reloads it at index 0 without adding a
        /// history level, so one Backspace returns to the intro.
        /// </summary>
        [Fact]
        public void HistoryReloadsTheMenuAtTheSameDepth()
        {
            Press(Keys.Down, Keys.Return, Keys.Down, Keys.Down, Keys.Down, Keys.Return);
            Assert.Equal("Menu", Title);
            Assert.Equal(0, list.SelectedIndex);

            Press(Keys.Back);
            Assert.Equal("Vítejte", Title);
        }

        /// <summary>
        /// The shown text keeps the clock times, while speech reads each day as words at rate -6. A
        /// following arrow key is read at rate -2 again.
        /// </summary>
        [Fact]
        public void OfficeHoursAreShownAndReadSlower()
        {
            Press(Keys.Down, Keys.Return, Keys.Return);
            Assert.Equal("Pondělí: 8:00 – 17:00\nÚterý: 8:00 – 15:00\nStředa: 8:00 – 17:00\nČtvrtek: 8:00 – 15:00\nPátek: 8:00 – 13:00\nSobota: zavřeno\n", labels[3].Text);

            Press(Keys.A);
            Spoken();
            Press(Keys.Return);
            Assert.Equal(new[]
            {
                "speech: queue cut",
                "speech [violka, rate -6]: Pondělí od osmi do sedmnácti hodin",
                "speech [violka, rate -6]: Úterý od osmi do patnácti hodin",
                "speech [violka, rate -6]: Středa od osmi do sedmnácti hodin",
                "speech [violka, rate -6]: Čtvrtek od osmi do patnácti hodin",
                "speech [violka, rate -6]: Pátek od osmi do třinácti hodin",
                "speech [violka, rate -6]: Sobota: zavřeno",
            }, Spoken());

            Press(Keys.Down);
            Assert.Equal("speech [violka, rate -2]: Opakovat", Spoken().Last());
        }

        /// <summary>
        /// Choosing English switches voice and rate and opens the English intro. That intro is the
        /// start level, so Backspace stays there.
        /// </summary>
        [Fact]
        public void ChoosingEnglishRestartsAtTheEnglishIntro()
        {
            Press(Keys.A, Keys.Up, Keys.Return, Keys.Down);
            Spoken();
            Press(Keys.Return);
            Assert.Equal("Welcome", Title);
            Assert.Equal(new[]
            {
                "speech: queue cut",
                "speech [Microsoft Hazel Desktop, rate 1]: Welcome to the information terminal.",
                "speech [Microsoft Hazel Desktop, rate 1]: Information terminal for blind and partially sighted visitors",
                "speech [Microsoft Hazel Desktop, rate 1]: Choose an item with the Up and Down arrows, open it with Enter and go back with Backspace.",
                "speech [Microsoft Hazel Desktop, rate 1]: List of 4 items follow.",
                "speech [Microsoft Hazel Desktop, rate 1]: Selected item - ",
                "speech [Microsoft Hazel Desktop, rate 1]: Repeat the menu",
            }, Spoken());

            Press(Keys.Back);
            Assert.Equal("Welcome", Title);
            Assert.Equal(0, list.SelectedIndex);

            Press(Keys.A);
            Assert.Contains("speech [Microsoft Hazel Desktop, rate 1]: Audio is not active.", Spoken());
        }

        /// <summary>
        /// Return and Backspace both repeat the emergency screen without leaving it; only E cancels
        /// the call.
        /// </summary>
        [Fact]
        public void EmergencyHoldsTheScreenUntilCancelled()
        {
            Press(Keys.Down, Keys.Return, Keys.A, Keys.E, Keys.I);
            Assert.Equal("Nouzové volání", Title);
            Spoken();

            Press(Keys.Return, Keys.Back);
            string call = "Přivolali jsme obsluhu, zůstaňte prosím na místě. Volání zrušíte klávesou E.";
            Assert.Equal(new[] { "Nouzové volání", call, "Nouzové volání", call }, Said());

            Press(Keys.E);
            Assert.Equal("Nouzové volání zrušeno", Title);
            Press(Keys.Back);
            Assert.Equal("Vítejte", Title);
        }

        [Fact]
        public void IdentificationOpensThePreparedVisits()
        {
            Press(Keys.A);
            Spoken();
            Press(Keys.I);
            Assert.Equal(new[] { "Identifikace proběhla úspěšně", "Vítejte zpět. Připravili jsme pro vás vaše návštěvy.", "Vaše návštěvy" }, Said().Take(3));
            Assert.Equal("Vaše návštěvy", Title);

            Press(Keys.H, Keys.Down, Keys.Return);
            Assert.Equal("Vaše návštěvy", Title);

            // Back from a screen opened from these visits steps over the identification level.
            Press(Keys.Return, Keys.Back);
            Assert.Equal("Vítejte", Title);

            // Each I opens the visits a level deeper, past the ten levels of the history.
            Press(Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I, Keys.I);
            Press(Keys.Back);
            Assert.Equal("Vaše návštěvy", Title);
        }

        /// <summary>
        /// Five H presses in a row, with no other key between them, close the form; the A press
        /// resets the count. Q closes a form even if it was never shown.
        /// </summary>
        [Fact]
        public void HGoesHomeAndTheFifthInARowQuits()
        {
            Press(Keys.Down, Keys.Return, Keys.H);
            Assert.Equal("Vítejte", Title);

            Press(Keys.H, Keys.H, Keys.H, Keys.A, Keys.H);
            Assert.False(form.IsDisposed);
            Press(Keys.H, Keys.H, Keys.H, Keys.H);
            Assert.True(form.IsDisposed);

            using (KioskForm other = new KioskForm())
            {
                other.DialogKey(Keys.Q);
                Assert.True(other.IsDisposed);
            }
        }

        /// <summary>
        /// Turning speech off while the last intro item is selected keeps that item selected rather
        /// than an index past the shorter list.
        /// </summary>
        [Fact]
        public void SpeechOffOnTheLastIntroItemKeepsTheKioskRunning()
        {
            Press(Keys.A, Keys.Down, Keys.Down, Keys.Down, Keys.A);
            Assert.Equal("Jazyk / Language", list.SelectedItem);

            // The same index comes back through Backspace after speech went off on a deeper screen.
            Press(Keys.A, Keys.Down, Keys.Return, Keys.A, Keys.Back);
            Assert.Equal("Vítejte", Title);
            Assert.Equal("Jazyk / Language", list.SelectedItem);
        }

        /// <summary>
        /// The Czech count phrasing differs for 1, for 2 to 4, and for 5 and more; the key path
        /// visits lists of each length.
        /// </summary>
        [Fact]
        public void CzechItemCountsTakeTheirPluralForms()
        {
            Press(Keys.A, Keys.Down, Keys.Down, Keys.Return, Keys.Down, Keys.Return, Keys.Back, Keys.Down, Keys.Return, Keys.Down, Keys.Return);
            string[] said = Said();
            Assert.Contains("Následuje jedna položka.", said);
            Assert.Contains("Následují dvě položky.", said);
            Assert.Contains("Následují 3 položky.", said);
            Assert.Contains("Následují 4 položky.", said);
            Assert.Contains("Následuje 5 položek.", said);
        }
    }
}
