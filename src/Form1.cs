/*
 * Runs a full-screen menu driven from the keyboard, with optional spoken read-out. Its screens are
 * XML files named after a screen and the current language, read from ..\..\data\. showScreen reads
 * a screen's mode, titles and list items and lays out the labels, picture and list for that mode.
 * playMessage then queues those texts for speech when audio is on. listBox1_KeyDown moves between
 * screens on Enter and Backspace, keeping a fixed-size history of screen names and selected
 * indices. ProcessDialogKey handles form-wide keys for emergency, audio, restart, identification
 * and quitting. Each screen change follows the same order: load doc, call showScreen, then
 * playMessage, with callFirstTime keeping the selection made during a rebuild from being spoken
 * ahead of the titles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Speech.Synthesis;
using System.Xml;

namespace Hi_Fi
{
    public partial class Form1 : Form
    {
        //Promenne - navigace menu
        public struct SelectionHistory
        {
            /// <summary>
            /// Index of the list item selected on this level, restored when Backspace returns to
            /// it.
            /// </summary>
            public int selectedItem;
            /// <summary>
            /// Screen name without language suffix or extension; the file read for it is this name
            /// + "_" + language + ".xml".
            /// </summary>
            public string selectedScreen;
        }

        /// <summary>
        /// The history holds at most ten levels. A forward step from the last level puts its screen
        /// on that level instead of a new one.
        /// </summary>
        const int maxDepth = 10;
        /// <summary>
        /// Entry 0 holds the screen initializeForm loaded, forward steps fill higher entries, and
        /// depth points at the current level.
        /// </summary>
        private SelectionHistory[] selectionHistory = new SelectionHistory[maxDepth];

        /// <summary>
        /// Current level in selectionHistory; initializeForm resets it to 0, and every change keeps
        /// it within 0 to maxDepth - 1.
        /// </summary>
        private int depth = 0;
        /// <summary>
        /// Set before a list rebuild so that the first SelectedIndexChanged afterwards, fired by
        /// SetSelected, is not spoken; the handler clears it each time it runs.
        /// </summary>
        private bool callFirstTime = true;
        /// <summary>
        /// True until the first playMessage that runs with audio on.
        /// </summary>
        private bool initialScreen = true;
        private bool userIdentified = false;
        /// <summary>
        /// True only while Enter on a Repeat item rereads the screen; on mode 1 screens playMessage
        /// then skips both titles.
        /// </summary>
        private bool repeated = false;

        /// <summary>
        /// Bounds of the screen holding the form, read once at start; all layout is computed from
        /// these two values.
        /// </summary>
        private int screenWidth;
        private int screenHeight;
        /// <summary>
        /// Margin unit, a thirtieth of the screen width, e.g. 1920 / 30 = 64 pixels.
        /// </summary>
        private int space;
        /// <summary>
        /// Count of consecutive H presses. Any other dialog key resets it, and the fifth H in a row
        /// closes the form.
        /// </summary>
        private int quitCounter;
        /// <summary>
        /// Either 0 or 1, toggled by E. While it is 1, Enter and Backspace only reread the current
        /// screen and H does not return to the intro.
        /// </summary>
        private int emergency;
        /// <summary>
        /// Layout number read from the current XML file; showScreen handles 1 to 7, and any other
        /// value lays nothing out and adds no list items.
        /// </summary>
        private int screenMode;

        //Doc
        private XmlDocument doc = new XmlDocument();
        /// <summary>
        /// File name of the screen now shown, e.g. menu_cs.xml; modes 6 and 7 derive their image
        /// name from it.
        /// </summary>
        private string docName;

        //Texty
        private Label label1 = new Label();
        /// <summary>
        /// label1 shows title1, label2 title2 and label3 the description; which of them are visible
        /// depends on the mode.
        /// </summary>
        private Label label2 = new Label();
        private Label label3 = new Label();
        /// <summary>
        /// Shows the info lines of mode 7 screens beside the picture.
        /// </summary>
        private Label label4 = new Label();

        /// <summary>
        /// Optional spoken forms of the three texts; an empty value means the shown text itself is
        /// spoken.
        /// </summary>
        private string t1Pronunciation;
        private string t2Pronunciation;
        private string desPronunciation;
        /// <summary>
        /// Spoken forms of the mode 7 info lines, one per line of label4, read out by the
        /// office_hours item.
        /// </summary>
        private List<string> infoPronunciation = new List<string>();

        /// <summary>
        /// Its KeyDown handler drives navigation between screens.
        /// </summary>
        private ListBox listBox1 = new ListBox();
        /// <summary>
        /// Runs parallel to listBox1.Items: entry i is the spoken form of item i, or empty to speak
        /// the item text.
        /// </summary>
        private List<string> listBox1Pronunciation = new List<string>();

        /// <summary>
        /// Shows the button image on mode 1 screens and a per-screen image on modes 6 and 7.
        /// </summary>
        PictureBox pictureBox1 = new PictureBox();

        //Nastaveni jazyka a zvuku
        private int audio = 0;
        /// <summary>
        /// Suffix of every loaded file and selector of the spoken phrases; only "cs" and "en" have
        /// voices and phrases here. audio, 0 for off and 1 for on and toggled by A, gates all
        /// speech.
        /// </summary>
        private string language = "cs";
        /// <summary>
        /// Decides whether identification leads to prepared_visits or to menu. Nothing in the kiosk
        /// changes it.
        /// </summary>
        private bool visitPrepared = true;

        //Cteni textu jazykem prirozenym
        SpeechSynthesizer reader = new SpeechSynthesizer();

        //Prvni spusteni formulare
        public Form1() 
        {
            // The controls must be added, their handlers attached and their sizes set before the
            // first screen can be laid out.
            InitializeComponent();

            addControls();
            addEvents();
            setProperties();

            // Audio starts off, so this first screen is shown without speech.
            initializeForm("intro");           
        }
        /// <summary>
        /// Adds the controls created in code to the form; without this they would exist but never
        /// appear.
        /// </summary>
        private void addControls()
        {
            Controls.Add(label1);
            Controls.Add(label2);
            Controls.Add(label3);
            Controls.Add(label4);
            Controls.Add(listBox1);
            Controls.Add(pictureBox1);
        }
        /// <summary>
        /// Hooks the list's key and selection events, which together with ProcessDialogKey carry
        /// all keyboard handling.
        /// </summary>
        private void addEvents()
        {
            listBox1.KeyDown += this.listBox1_KeyDown;
            listBox1.SelectedIndexChanged += this.listBox1_SelectedIndexChanged;
        }
        /// <summary>
        /// Makes the form a borderless maximized window and sets fixed widths, heights and fonts;
        /// the per-screen positions are set later by showScreen. On a 1920 x 1080 screen, space is
        /// 64, the labels span 1792 pixels and label1 is 135 pixels tall.
        /// </summary>
        private void setProperties()
        {
            screenWidth = Screen.FromControl(this).Bounds.Width;
            screenHeight = Screen.FromControl(this).Bounds.Height;
            space = screenWidth / 30;

            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;

            // Vlastnosti formulare
            this.BackColor = SystemColors.Control;

            // Vlastnosti label1
            label1.Top = 0;
            label1.Left = space;
            label1.Width = screenWidth - 2*label1.Left;
            label1.Height = screenHeight/8;
            label1.Font = new Font(label1.Font.FontFamily, 45);
            label1.TextAlign = ContentAlignment.BottomCenter;

            // Vlastnosti label2           
            label2.Left = space;
            label2.Width = screenWidth - 2 * label2.Left;
            label2.Font = new Font(label2.Font.FontFamily, 25);
            label2.TextAlign = ContentAlignment.TopCenter;
            
            // Vlastnosti label3
            label3.Left = space;
            label3.Width = screenWidth - 2 * label3.Left;
            label3.Font = new Font(label3.Font.FontFamily, 25);

            // Vlastnosti listBox1
            listBox1.Width = screenWidth - 2 * space;
            // Starting position at the bottom edge; showScreen moves the list under the other
            // controls for each mode.
            listBox1.Top = screenHeight - listBox1.Height;
            listBox1.Left = space;
            listBox1.Font = new Font(listBox1.Font.FontFamily, 40);
            listBox1.BackColor = Color.LightBlue;
            listBox1.BorderStyle = label1.BorderStyle;
            listBox1.SendToBack();
            
            // Vlastnosti pictureBox1
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;

            // Vlastnosti label4
            label4.Width = screenWidth / 4;
            label4.Height = screenHeight / 3;
            label4.Font = new Font(label4.Font.FontFamily, 20);
            label4.AutoSize = false;
        }
        /// <summary>
        /// Chooses the speech voice and its rate for cs or en, and leaves the voice unchanged for
        /// any other code. For en, a failed choice falls back to the first installed voice and
        /// shows its name. If no voice can be selected, a message is shown and the form is closed.
        /// </summary>
        private void setReader(string lang)
        {
            switch(lang)
            {
                case "cs":
                    try
                    {
                        reader.SelectVoice("violka");
                    }
                    catch{
                        MessageBox.Show("Selected voice is not available.");
                        Close();
                    }
                    // Czech speaks one step slower than the default and English one step faster;
                    // the first playMessage with audio on overrides this.
                    reader.Rate = -1;
                    break;
                case "en":
                    try
                    {
                        try
                        {
                            reader.SelectVoice("Microsoft Hazel Desktop");
                        }
                        catch
                        {
                            // Indexing an empty list of installed voices throws, which the outer
                            // catch turns into the close path.
                            VoiceInfo vi = reader.GetInstalledVoices()[0].VoiceInfo;
                            MessageBox.Show(vi.Name);
                            reader.SelectVoice(vi.Name);
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Selected voice is not available.");
                        Close();
                    }
                    reader.Rate = 1;
                    break;
            }
        } //Vybere vyslovovaci modul v selectovanem jazyce
        /// <summary>
        /// Restarts navigation at the given screen: the history is cut to a single level holding
        /// file with item 0, then the screen is loaded, shown and announced.
        /// </summary>
        private void initializeForm(String file)
        {
            depth = 0;
            selectionHistory[0].selectedItem = 0;
            // Only this method writes the screen name of level 0, so Backspace at depth 0 always
            // reloads the restart screen.
            selectionHistory[0].selectedScreen = file;

            //Cteni dokumentu
            docName = file + "_" + language + ".xml";
            try
            {
                // The path is relative to the process's current directory.
                doc.Load(@"..\..\data\" + docName);
            }
            catch 
            {
                MessageBox.Show("File " + docName + " is not available.");
                Close();
                // Close does not end this method, so the return keeps showScreen from running on a
                // document that failed to load.
                return;
            }
            showScreen(doc, docName, 0);
            playMessage(label1.Text, label2.Text, label3.Text, listBox1);
        }
        /// <summary>
        /// Queues the screen for speech when audio is on, and queues nothing when it is off. The
        /// order is title, subtitle and description, each replaced by its pronunciation when one is
        /// set, then a phrase giving the item count, then the selected item through the selection
        /// handler. The parameters hide the fields of the same names, so label1 here is the text,
        /// not the Label.
        /// </summary>
        private void playMessage(string label1, string  label2, string  label3, ListBox listBox1)
        {
            if (audio == 1)
            {
                if (initialScreen)
                {
                    reader.Rate = -10;
                }
                
                if (label1 != "")
                {
                    // A Repeat on a mode 1 screen sets repeated, so only the description and the
                    // list are read again.
                    if (!(screenMode == 1 && repeated))
                    {
                        if (t1Pronunciation == "")
                        {
                            reader.SpeakAsync(label1);
                        }
                        else
                        {
                            reader.SpeakAsync(t1Pronunciation);
                        }
                    }
                }

                if (label2 != "")
                {
                    if (!(screenMode == 1 && repeated))
                    {
                        if (t2Pronunciation == "")
                        {
                            reader.SpeakAsync(label2);
                        }
                        else
                        {
                            reader.SpeakAsync(t2Pronunciation);
                        }
                    }
                }

                if (label3 != "")
                {
                    if(desPronunciation == "")
                    {
                        reader.SpeakAsync(label3);
                    }
                    else
                    {
                        reader.SpeakAsync(desPronunciation);
                    }
                }

                // The Czech phrase changes with the count, with separate forms for one, two, three
                // or four, and five or more; zero items say nothing.
                switch (language)
                {
                    case "cs":
                        switch (listBox1.Items.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                reader.SpeakAsync("Následuje jedna položka.");
                                break;
                            case 2:
                                reader.SpeakAsync("Následují dvě položky.");
                            break;
                            case 3:
                            case 4:
                                reader.SpeakAsync("Následují " + listBox1.Items.Count + " položky.");
                                break;
                            default:
                                reader.SpeakAsync("Následuje " + listBox1.Items.Count + " položek.");
                                break;
                        }

                        if (listBox1.Items.Count != 0)
                        { 
                            reader.SpeakAsync("Označená položka - ");  
                        }
                        break;

                    case "en":

                        switch (listBox1.Items.Count)
                        {
                            case 0:
                                break;
                            case 1:
                                reader.SpeakAsync("One item follows.");
                                break;
                            default:
                                reader.SpeakAsync("List of " + listBox1.Items.Count.ToString() + " items follow.");
                                break;
                        }
                        if (listBox1.Items.Count != 0)
                        {
                            reader.SpeakAsync("Selected item - ");
                        }
                        break;
                }

                // Called directly so that the current item is spoken after the selected-item
                // phrase. If the rebuild selected nothing, callFirstTime is still set and this
                // call only clears it.
                listBox1_SelectedIndexChanged(this, new EventArgs());

                // The -10 rate covers only the first pass spoken with audio on; later passes use
                // -2 until setReader runs again.
                if (initialScreen)
                { 
                    initialScreen = false;
                    reader.Rate = -2;
                }
            }
        } //Precte texty
        /// <summary>
        /// Turns the loaded XML into the visible screen without speaking; callers follow it with
        /// playMessage. It reads the mode and the titles, positions and shows the controls for that
        /// mode, then refills listBox1 and listBox1Pronunciation from screen/list/item and restores
        /// selectedItem. The titles item must carry all six attributes that are read.
        /// </summary>
        private void showScreen(XmlDocument doc, string docName, int selectedItem)
        {
            callFirstTime = true;
            // Every mode starts from an empty list. Modes that leave it empty never call
            // SetSelected, so callFirstTime stays set until playMessage's direct call clears it.
            listBox1.Items.Clear();

            //Zjisteni screenMode
            // The first child of the root must hold the mode number as plain text; anything else
            // makes int.Parse throw.
            screenMode = int.Parse(doc.DocumentElement.FirstChild.InnerText);

            //Nazvy a popisky
            XmlNode node = doc.SelectSingleNode("screen/titles/item");
            label1.Text = node.Attributes["title1"].Value;
            label2.Text = node.Attributes["title2"].Value;
            label3.Text = node.Attributes["description"].Value;

            t1Pronunciation = node.Attributes["t1Pronunciation"].Value;
            t2Pronunciation = node.Attributes["t2Pronunciation"].Value;
            desPronunciation = node.Attributes["desPronunciation"].Value;

            //Seznam
            XmlNodeList list = doc.SelectNodes("screen/list/item");

            // Each control is placed at the bottom of the one above it. In mode 1 on a 1920 x 1080
            // screen, label2 starts at 0 + 135 + 32 = 167.
            switch (screenMode)
            {
                case 1: //screenMode: 1 - OBRAZOVKA S TLACITKY
                    label1.Show();
                    label2.Show();
                    label3.Hide();
                    label4.Hide();

                    label2.Top = label1.Top + label1.Height + space/2;
                    label2.Height = screenHeight / 8;
                    label3.Top = label2.Top + label2.Height;
                    label3.Height = 0;

                    // The picture is centred: 1920 / 2.25 gives 853 pixels of width and a left
                    // edge of 960 - 426 = 534.
                    pictureBox1.Width = (int)(screenWidth / 2.25);
                    pictureBox1.Height = screenHeight / 3;
                    pictureBox1.Top = label2.Bottom;
                    pictureBox1.Left = screenWidth / 2 - pictureBox1.Width / 2;
                    pictureBox1.Show();

                    listBox1.Show();
                    listBox1.BackColor = Color.LightBlue;
                    listBox1.Top = pictureBox1.Bottom;

                    pictureBox1.BackColor = Color.Pink;

                    break;

                case 2: //screenMode: 2 - OBRAZOVKA S TITULKEM, POPISKEM A SEZNAMEM POLOZEK
                case 3: //screenMode: 3 - OBRAZOVKA S TITULKEM, PODTITULKEM A SEZNAMEM POLOZEK
                    label1.Show();
                    label2.Hide();
                    label3.Show();
                    label4.Hide();

                    // label2 is hidden here but still sized, because label3 is placed below it.
                    label2.Top = label1.Top + label1.Height;
                    label2.Height = label1.Height/2;
                    label3.Top = label2.Top + label2.Height;
                    label3.Height = screenHeight / 4;

                    pictureBox1.Hide();

                    listBox1.Show();
                    listBox1.BackColor = Color.LightBlue;
                    listBox1.Top = label3.Bottom + space/2;

                    break;

                case 4: //screenMode: 4 - OBRAZOVKA SE SEZNAMEM POLOZEK
                case 5: //screenMode: 5 - OBRAZOVKA SE SEZNAMEM POLOZEK
                    label1.Show();
                    label2.Hide();
                    label3.Hide();
                    label4.Hide();

                    pictureBox1.Hide();

                    listBox1.Show();
                    listBox1.BackColor = Color.LightBlue;
                    listBox1.Top = label1.Bottom + space/2;
                break;

                case 6: //screenMode: 6 - OBRAZOVKA S TITULKEM, PODTITULKEM A SEZNAMEM POLOZEK V KOMPLEMENTARNIM PORADI
                case 7: //screenMode: 7 - OBRAZOVKA S TITULKEM, PODTITULKEM A SEZNAMEM POLOZEK V KOMPLEMENTARNIM PORADI s textem
                    label1.Show();
                    label2.Show();
                    label3.Show();
                    label4.Show();

                    label2.Top = label1.Top + label1.Height;
                    label2.Height = label1.Height/2;
                    label3.Top = label2.Top + label2.Height;
                    label3.Height = screenHeight / 6;
                    
                    // The picture sits at the left under label3, and label4 starts level with it,
                    // three margins to its right.
                    pictureBox1.Width = screenWidth / 3;
                    pictureBox1.Height = (int)(screenHeight / 2.5);
                    pictureBox1.Top = label3.Bottom;
                    pictureBox1.Left = space;                   
                    pictureBox1.Show();

                    listBox1.Show();
                    listBox1.Top = pictureBox1.Bottom;

                    label4.Top = pictureBox1.Top;
                    label4.Left = pictureBox1.Right + 3*space;
                break;    
                
                default:
                break;
            }

            // Fills the list and sets the images for the mode; every list item used needs title
            // and pronunciation attributes.
            switch (screenMode)
            {
                case 1:
                    // The old image is disposed only after the new one has loaded, so a file that
                    // fails to load leaves the old picture in place.
                    Image img = Image.FromFile("../../data/img/buttons_" + language + ".png");
                    pictureBox1.Image?.Dispose();
                    pictureBox1.Image = img;

                    listBox1Pronunciation.Clear();

                    //listBox bez tlaciteka nazpet
                    if(audio == 1)
                    {
                        // With audio on every XML item is listed. With audio off the first XML
                        // item is left out, so list index x is XML item x + 1.
                        for (int i = 0; i < list.Count; i++)
                        {
                            listBox1.Items.Add(list[i].Attributes["title"].Value);
                            listBox1Pronunciation.Add(list[i].Attributes["pronunciation"].Value);                       
                        }
                    }
                    //listBox s tlacitkem nazpet
                    else
                    {
                        for (int i = 1; i < list.Count; i++)
                        {
                            listBox1.Items.Add(list[i].Attributes["title"].Value);
                            listBox1Pronunciation.Add(list[i].Attributes["pronunciation"].Value);
                        }

                    }
                    // SetSelected fires SelectedIndexChanged, which is silenced only because
                    // callFirstTime was set at the top. An index past the rebuilt list, kept from
                    // before speech went off, falls back to its last item.
                    listBox1.SetSelected(Math.Min(selectedItem, listBox1.Items.Count - 1), true);
                    break;

                case 2: //population a distribution
                case 3:
                case 4: //type clubs
                case 5: //help
                    // The list is filled only when the first item has a non-empty name or a
                    // language attribute; Enter on mode 4 reads language, and the other modes read
                    // name.
                    if ((list[0].Attributes["name"] != null && list[0].Attributes["name"].Value != "") || list[0].Attributes["language"] != null)
                    {
                        listBox1Pronunciation.Clear();

                        for (int i = 0; i < list.Count; i++)
                        {
                            listBox1.Items.Add(list[i].Attributes["title"].Value);
                            listBox1Pronunciation.Add(list[i].Attributes["pronunciation"].Value);
                        }

                        // Unlike mode 1, this index is not clamped, so selectedItem must lie
                        // within the rebuilt list.
                        listBox1.SetSelected(selectedItem, true);
                    }
                    else
                    {
                        // The list is kept empty and blends into the form background; it keeps
                        // the keys, so Enter on this screen only rereads it.
                        listBox1.BackColor = BackColor;
                    }
                    break;

                case 6:
                    // docName without its 4-character .xml ending names the image, e.g.
                    // menu_cs.xml gives ../../data/img/menu_cs.png.
                    Image img2 = Image.FromFile("../../data/img/" + docName.Substring(0, docName.Length - 4) +".png");
                    pictureBox1.Image?.Dispose();
                    pictureBox1.Image = img2;
                    label4.Hide();

                    if (audio == 1)
                    {
                        listBox1.BackColor = Color.LightBlue;
                        listBox1Pronunciation.Clear();

                        // Starts at the last index, so only the last XML item is listed; with 4
                        // items the one entry is XML item 3.
                        for (int i = list.Count - 1; i < list.Count; i++)
                        {
                            listBox1.Items.Add(list[i].Attributes["title"].Value);
                            listBox1Pronunciation.Add(list[i].Attributes["pronunciation"].Value);
                        }

                        // -1 arrives from the A key when nothing was selected and is mapped to the
                        // first entry.
                        if (selectedItem == -1)
                        {
                            selectedItem = 0;
                        }
                        listBox1.SetSelected(selectedItem, true); 
                    }
                    else
                    {
                        listBox1.BackColor = BackColor;
                    }
                    break;

                case 7:
                    Image img3 = Image.FromFile("../../data/img/" + docName.Substring(0, docName.Length - 4) + ".png");
                    pictureBox1.Image?.Dispose();
                    pictureBox1.Image = img3;
                    label4.Text = "";
                    infoPronunciation.Clear();

                    // All items except the last two are info lines, one per line of label4. With 5
                    // items, items 0 to 2 become info and items 3 and 4 become the list.
                    for (int i = 0; i < list.Count - 2; i++)
                    { 
                        label4.Text += list[i].Attributes["info"].Value + "\n";
                    }

                    // Index i matches line i of label4, with the info text used when the
                    // pronunciation is empty.
                    for (int i = 0; i < list.Count - 2; i++)
                    {
                        string pronunciation = list[i].Attributes["pronunciation"].Value;

                        if (pronunciation == "")
                        {
                            infoPronunciation.Add(list[i].Attributes["info"].Value);
                        }
                        else
                        {
                            infoPronunciation.Add(pronunciation);
                        }
                    }

                    // Only with audio on are the last two items offered; with audio off the list
                    // stays empty and takes the form's colour.
                    if (audio == 1)
                    {
                        listBox1Pronunciation.Clear();
                        listBox1.BackColor = Color.LightBlue;

                        for (int i = list.Count - 2; i < list.Count; i++)
                        {
                            listBox1.Items.Add(list[i].Attributes["title"].Value);
                            listBox1Pronunciation.Add(list[i].Attributes["pronunciation"].Value);
                        }
                                                
                        if (selectedItem == -1)
                        {
                            selectedItem = 0;
                        }
                        listBox1.SetSelected(selectedItem, true); 
                    }
                    else
                    {
                        listBox1.BackColor = BackColor;
                    }
                    break;                 
                      
                default:
                    break;
            }

            //Resize listBox1
            listBox1.Height = listBox1.PreferredHeight;
            if (listBox1.Bottom < screenHeight - space)
            {
                if (docName == "intro" + "_" + language + ".xml")
                {
                    listBox1.Height = listBox1.Items.Count * 61;
                }
            }         
        } //Zobrazi obrazovku na zaklade jejiho nacteni z dokumentu
        
        /// <summary>
        /// Speaks the newly selected item, or its pronunciation if one is set, when audio is on,
        /// except for the first change after a rebuild. It indexes listBox1Pronunciation with
        /// SelectedIndex, so callers set callFirstTime before calling it on an empty list.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {   
            //Precte polozku, ke ktere se kurzover pohne
            if(callFirstTime == false)
            {
                if (audio == 1)
                {
                    if(listBox1Pronunciation[listBox1.SelectedIndex] == "")
                    {
                        reader.SpeakAsync(listBox1.SelectedItem.ToString());
                    }
                    else
                    {
                        reader.SpeakAsync(listBox1Pronunciation[listBox1.SelectedIndex]);
                    }
                }
            }
            callFirstTime = false;
        } //Precteni hlasu prirozenym jazykem
        /// <summary>
        /// Handles keys on the list: Enter opens the selected item's screen, Backspace goes back
        /// one history level, and Up and Down wrap around at the ends. While audio is on, pending
        /// speech is cut off on every key except R, I, E, H and A, so those keys leave the current
        /// reading running.
        /// </summary>
        private void listBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(e.KeyCode == Keys.R || e.KeyCode == Keys.I || e.KeyCode == Keys.E || e.KeyCode == Keys.H || e.KeyCode == Keys.A) || audio == 0)
            {
                reader.SpeakAsyncCancelAll();
            }

            //Reakce na vybrani polozky ListBoxu Enterem
            if (e.KeyCode == Keys.Return)
            {
                //Precteni a nacteni dalsi obrazovky
                if (emergency == 0 && listBox1.Items.Count != 0)
                {
                    //Zjisteni, jaky soubor se nacte

                    int x = listBox1.SelectedIndex;
                    // The items are read again from the loaded doc so that the list index can be
                    // mapped back to its XML item.
                    XmlNodeList list = doc.SelectNodes("screen/list/item");
                    // Every list shows the last XML items (mode 1 with audio off leaves out item
                    // 0, modes 6 and 7 show only the last one or two), so this is the shown item.
                    int xmlItem = list.Count - listBox1.Items.Count + x;
     
                    // The office_hours item lowers Rate by 4 while queuing all info lines, then
                    // restores it, and stays on the same screen.
                    if (screenMode == 7 && list[x + 6].Attributes["name"].Value == "office_hours")
                    {
                        reader.Rate -= 4;
                        for (int i = 0; i < infoPronunciation.Count; i++)
                        {
                            reader.SpeakAsync(infoPronunciation[i]);
                        }
                        reader.Rate += 4;
                        return;
                    }
                    // Repeat on modes 6 and 7 rereads the whole screen, titles included, because
                    // repeated stays false.
                    if (screenMode == 6 && list[1].Attributes["name"].Value == "repeat" || screenMode == 7 && list[x + 6].Attributes["name"].Value == "repeat")
                    {
                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                        return;
                    }
                    //Repeat v prvni obrazovce
                    // With audio off, Repeat rereads silently instead of opening a file.
                    if (screenMode != 4 && list[xmlItem].Attributes["name"].Value == "repeat")
                    {
                        repeated = true;
                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                        repeated = false;
                        return;
                    }

                    // History reloads the screen stored at the current depth with its first item
                    // selected, without changing depth.
                    if (screenMode != 4 && list[xmlItem].Attributes["name"].Value == "history")
                    {
                        docName = selectionHistory[depth].selectedScreen + "_" + language + ".xml";
                        doc.Load(@"..\..\data\" + docName);
                        showScreen(doc, docName, 0);
                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                        return;
                    }

                    // Every forward step follows the same order: store the selected index on the
                    // current level, raise depth up to the cap, record the new screen name, then
                    // load, show and speak it.
                    switch (screenMode)
                    {
                        case 1:
                            String file;

                            if (audio == 1)
                            {
                                // Mode 1 uses x rather than xmlItem; with audio off, x + 1 is the
                                // same XML item.
                                file = list[x].Attributes["name"].Value;
                            }
                            else
                            {
                                file = list[x + 1].Attributes["name"].Value;
                            }

                            // Once the user is identified, the identification item is still
                            // recorded in history but opens prepared_visits or menu directly.
                            if (userIdentified && file == "identification")
                            {
                                    if(visitPrepared)
                                    {
                                        selectionHistory[depth].selectedItem = x;
                                        depth = Math.Min(depth + 1, maxDepth - 1);
                                        selectionHistory[depth].selectedScreen = file;

                                        docName = "prepared_visits" + "_" + language + ".xml";
                                        doc.Load(@"..\..\data\" + docName);
                                        showScreen(doc, docName, 0);
                                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);    
                                    }
                                    else
                                    {
                                        selectionHistory[depth].selectedItem = x;
                                        depth = Math.Min(depth + 1, maxDepth - 1);
                                        selectionHistory[depth].selectedScreen = file;
                                        
                                        docName = "menu" + "_" + language + ".xml";
                                        doc.Load(@"..\..\data\" + docName);
                                        showScreen(doc, docName, 0);
                                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);    
                                    }               
                            }
                            else
                            {
                                selectionHistory[depth].selectedItem = x;
                                depth = Math.Min(depth + 1, maxDepth - 1);
                                selectionHistory[depth].selectedScreen = file;

                                docName = file + "_" + language + ".xml";
                                doc.Load(@"..\..\data\" + docName);
                                showScreen(doc, docName, 0);
                                playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                            }
                            break;

                        case 2: //population a distribution
                        case 3:
                        case 5: //help
                        case 6:
                        case 7:
                            String attribute_name = list[xmlItem].Attributes["name"].Value;

                            selectionHistory[depth].selectedItem = x;
                            depth = Math.Min(depth + 1, maxDepth - 1);
                            selectionHistory[depth].selectedScreen = attribute_name;

                            docName = attribute_name + "_" + language + ".xml";
                            doc.Load(@"..\..\data\" + docName);
                            showScreen(doc, docName, 0);
                            playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                            break;

                        case 4: //type clubs
                            // The item's language attribute becomes the suffix for all later
                            // files; the intro is then reloaded in that language, which also
                            // resets the history.
                            language = list[x].Attributes["language"].Value;
                            if (audio == 1)
                            {
                                setReader(language);
                            }
                            
                            callFirstTime = true;
                            initializeForm("intro");
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // callFirstTime is raised around playMessage so that its direct call to the
                    // selection handler does not index the empty pronunciation list.
                    if (listBox1.Items.Count == 0)
                    {callFirstTime = true;
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                    callFirstTime = false; } //Posun pri alet
                }
            }

            //Reakce na vybrani polozky ListBoxu backspacem
            if (e.KeyCode == Keys.Back)
            {
                //Precteni a nacteni dalsi obrazovky
                if (emergency == 0)
                {
                    // Backspace goes back one level, or stays at level 0. Once the user is
                    // identified, an identification level is also skipped, since that item only
                    // forwards to another screen.
                    if (depth != 0)
                    {
                        depth--;

                        if(depth != 0 && userIdentified)
                        {
                            if (selectionHistory[depth].selectedScreen == "identification")
                            {
                                depth--;
                            }
                        }
                    }

                    docName = selectionHistory[depth].selectedScreen + "_" + language + ".xml";
                    doc.Load(@"..\..\data\" + docName);
                    // The stored index restores the selection the user had on that screen.
                    showScreen(doc, docName, selectionHistory[depth].selectedItem);
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                }
                else
                {
                    // During an emergency Backspace only rereads the screen; the raised
                    // callFirstTime keeps the handler from reading an item, which also covers an
                    // empty list.
                    callFirstTime = true;
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                    callFirstTime = false;
                }      
            }

            //Reakce na pouziti nahoru
            if (e.KeyCode == Keys.Up)
            {
                if (listBox1.Items.Count != 0)
                {
                    // At the first item, Up jumps to the last one, with a beep when there is more
                    // than one item and audio is on; Handled stops the list from moving by itself
                    // as well.
                    if (listBox1.SelectedIndex == 0)
                    {
                        if (listBox1.Items.Count != 1 && audio == 1)
                        {                           
                            System.Console.Beep(500, 300);
                        }

                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        e.Handled = true;
                    }

                    // With a single item the index cannot change and no SelectedIndexChanged
                    // fires, so the handler is called directly to reread that item.
                    if (listBox1.Items.Count == 1)
                    {
                        listBox1_SelectedIndexChanged(this, e);
                    }
                }
            }

            //Reakce na pouziti dolu
            if (e.KeyCode == Keys.Down)
            {
                if(listBox1.Items.Count != 0)
                {
                    if (listBox1.SelectedIndex == listBox1.Items.Count - 1)
                    {                        
                        if (listBox1.Items.Count != 1 && audio == 1)
                        {
                            System.Console.Beep(500, 300);
                        }

                        listBox1.SelectedIndex = 0;
                        e.Handled = true;
                    }

                    if (listBox1.Items.Count == 1)
                    {
                        listBox1_SelectedIndexChanged(this, e);
                    }
                }
            }

            // Other keys are suppressed so that the list's type-to-search cannot move the
            // selection on letter keys.
            if (!(e.KeyCode == Keys.Return || e.KeyCode == Keys.Back || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                e.SuppressKeyPress = true;
            }
        } //Reakce na stisknuti klavesy v ListBoxu
        protected override bool ProcessDialogKey(Keys keyData)
        {
            //Prerusi se counter ukonceni programu prepsanim klavesou
            if(keyData != Keys.H)
            {
                quitCounter = 0;
            }

            //Zapnuti a vypnuti "Nouze"
            if (ModifierKeys == 0 && keyData == Keys.E)
            {
                reader.SpeakAsyncCancelAll();
                // 1 - emergency flips 0 to 1 and 1 to 0. Neither emergency screen is recorded in
                // the history, so Backspace afterwards works from the level that was current
                // before E.
                emergency =  1 - emergency;

                if (emergency == 1)
                {
                    docName = "emergency" + "_" + language + ".xml";
                    doc.Load(@"..\..\data\" + docName);
                    showScreen(doc, docName, 0);
                }
                else
                {
                    docName = "emergency_cancelled" + "_" + language + ".xml";
                    doc.Load(@"..\..\data\" + docName);
                    showScreen(doc, docName, 0);
                }

                // With audio off nothing is spoken, and callFirstTime is left as showScreen set
                // it.
                if (audio == 1)
                {
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                    callFirstTime = false;
                }
            }

            //Zapnuti a vypnuti "Asistence"
            if (ModifierKeys == 0 && keyData == Keys.A)
            {
                // setReader runs even when audio turns off. Speak blocks until the announcement
                // ends, and only then is the screen rebuilt and read.
                audio = 1 - audio;
                setReader(language);
                reader.SpeakAsyncCancelAll();
                //Oznameni zapnuti/vypnuti zvuku
                if (audio == 0)
                {
                    switch (language)
                    {
                        case "cs":
                            reader.Speak("Zvuk vypnutý.");
                            break;

                        case "en":
                            reader.Speak("Audio is not active.");
                            break;
                    }
                }
                else
                {
                    switch (language)
                    {
                        case "cs":
                            reader.Speak("Zvuk zapnutý.");
                            break;

                        case "en":
                            reader.Speak("Audio is active.");
                            break;
                    }                  
                }
                // Rebuilding applies the new audio state to the list; the previous index is kept
                // (on the intro, the last item where the shorter list lacks it), and it is -1 only
                // when nothing was selected.
                showScreen(doc, docName, listBox1.SelectedIndex);
                playMessage(label1.Text, label2.Text, label3.Text, listBox1);
            }

            //Ukonceni programu
            if (ModifierKeys == 0 && keyData == Keys.H)
            {
                // For H, H, X, H the count is back to 1 after X, because X reset it to 0 first.
                quitCounter++;
                if (quitCounter == 5)
                {
                    Close();
                    return true;
                }

                reader.SpeakAsyncCancelAll();

                // Outside an emergency H restarts at the intro; during one it only rereads a
                // screen whose list is empty.
                if (emergency == 0)
                {                    
                    callFirstTime = true;
                    initializeForm("intro");
                }
                else
                {
                    //Posun pri alt
                    if (listBox1.Items.Count == 0)
                    {callFirstTime = true;
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                    callFirstTime = false; }
                }
            }

             //Klavesa 'Identifikace'
            if (ModifierKeys == 0 && keyData == Keys.I)
            {
                if(emergency == 0)
                {
                    reader.SpeakAsyncCancelAll();

                    // Two screens are shown in a row, identification_successful and then
                    // prepared_visits or menu. With audio on both playMessage calls queue speech,
                    // so both are read in order while only the second stays visible.
                    callFirstTime = true;
                    userIdentified = true;

                    docName = "identification_successful" + "_" + language + ".xml";
                    doc.Load(@"..\..\data\" + docName);
                    showScreen(doc, docName, 0); 
                    playMessage(label1.Text, label2.Text, label3.Text, listBox1);                                             

                    if (visitPrepared)
                    {
                        // identification_successful is not recorded; the current level keeps item
                        // 0, and the next level gets the target screen.
                        selectionHistory[depth].selectedItem = 0;
                        depth = Math.Min(depth + 1, maxDepth - 1);
                        selectionHistory[depth].selectedScreen = "prepared_visits";

                        docName = "prepared_visits" + "_" + language + ".xml";
                        doc.Load(@"..\..\data\" + docName);
                        showScreen(doc, docName, 0);
                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);
                    }
                    else
                    {
                        selectionHistory[depth].selectedItem = 0;
                        depth = Math.Min(depth + 1, maxDepth - 1);
                        selectionHistory[depth].selectedScreen = "menu";
                                   
                        docName = "menu" + "_" + language + ".xml";
                        doc.Load(@"..\..\data\" + docName);
                        showScreen(doc, docName, 0);
                        playMessage(label1.Text, label2.Text, label3.Text, listBox1);                
                    }
                }
            }

            //Klavesa Q - zavreni programu bez ptani
            if (ModifierKeys == 0 && keyData == Keys.Q)
            {
                Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        } //Klavesova zkratka
        
        // Component desiner
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
