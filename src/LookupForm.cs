/*
 * A WinForms window looks up Japanese or Chinese text and shows the results as XHTML in an
 * embedded browser. Changes to the text box and the mode and language combo boxes all end in
 * relookup. It picks a lookup routine, writes markup through CreateXHTML, and hands the string to
 * setDocumentText. Links in the page call this form's public methods through window.external,
 * because the form is the browser's ObjectForScripting; most of those calls go through Lookup.
 * Lookup records history items, and the back and forward buttons replay them with recording
 * suppressed. The dictionaries load on a background thread when the form is shown, and controls
 * stay disabled and clipboard lookups are ignored until EnableForm clears the loading flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.IO;
using System.Net;

namespace JapaneseTool
{
  /// <summary>
  /// The public methods further down are the targets of the window.external calls written into
  /// every generated link.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]  // make class visible to COM: will crash without this
  public class LookupForm :Form
  {
	/// <summary>
	/// Compared as an unsigned number against the hexadecimal value that checkNewVersion downloads;
	/// the update form opens only when the downloaded value is strictly larger.
	/// </summary>
	private const uint version = 0x01020000;
    /// <summary>
    /// Kept in a field so the clipboard watcher stays referenced for as long as the form exists.
    /// </summary>
    private ClipboardViewerCallback cvw;

    /// <summary>
    /// Null until the background thread in LookupForm_Shown assigns it, so lookups that need it
    /// should not run before EnableForm.
    /// </summary>
    private JDictionary dict;
    /// <summary>
    /// May remain null after loading; every Chinese feature checks for null or is reachable only
    /// through the language combo, which stays disabled in that case.
    /// </summary>
    private CDictionary cdict;
    /// <summary>
    /// Built only when cdict loaded, so it is null whenever cdict is null.
    /// </summary>
    private EnglishToChineseLookup englishToChinese;
    
    /// <summary>
    /// Words whose key appears here are not searched at all in English-to-Japanese lookups.
    /// </summary>
    private Dictionary<String, bool> skipWords = EnglishToChineseLookup.CreateSkipWords();
    
    /// <summary>
    /// True until EnableForm finishes, which keeps the clipboard callback from looking anything up
    /// while dict may still be null.
    /// </summary>
    private bool loading=true;
    
    /// <summary>
    /// Items after historyPos are forward entries; addHistoryItem discards them when a new item is
    /// added.
    /// </summary>
    private List<LookupHistoryItem> history=new List<LookupHistoryItem>();
    /// <summary>
    /// Index of the item currently on screen; back and forward move it by one and replay that item.
    /// </summary>
    private int historyPos;

    private System.ComponentModel.IContainer components = null;
    private TextBox lookupTextBox;
    private WebBrowser webBrowser1;
    private ComboBox lookupModeMenu;
    private Button BackButton;
    private Button ForwardButton;
    private LinkLabel linkAbout;
    private LinkLabel linkMyVocabList;
    private LinkLabel linkCheckUpdates;
    private ComboBox lookupLanguage;
    
    private delegate void AnyFunction();

    /// <summary>
    /// Writes only the body content; CreateXHTMLNoExceptionHandling supplies the doctype and the
    /// html and body elements around it.
    /// </summary>
    private delegate void XHTMLCreationRoutine(XmlWriter w);

    /// <summary>
    /// go re-displays a recorded view, and shouldReplace lets a new item overwrite the most recent
    /// one instead of piling up next to it.
    /// </summary>
    private interface LookupHistoryItem
    {
      void go();
      bool shouldReplace(LookupHistoryItem item);
    }

    public LookupForm()
    {
      InitializeComponent();
      // The delegate copies clipboard text into the search box and renders a lookup for it.
      cvw = new ClipboardViewerCallback(this, 
        delegate()
          {
            if (!loading)
            {
              if (Clipboard.ContainsText())
              {
                string s = Clipboard.GetText(TextDataFormat.UnicodeText);
                // Longer clipboard text is cut to its first 16 characters before lookup.
                if (s.Length > 16)
                  s = s.Substring(0, 16);  // 16 characters should be enough
                // Assigning Text raises TextChanged, so lookupTextChanged also records a history
                // item for this text.
                lookupTextBox.Text=s;
                 relookup();
              }
            }
          }
     );
    }

    /// <summary>
    /// Setup happens in LookupForm_Shown, once the window is on screen, so the placeholder page can
    /// be displayed while loading.
    /// </summary>
    private void LookupForm_Load(object sender, EventArgs e)
    {
    }
    
    private delegate void InitCompleteCallback();

    /// <summary>
    /// Called through Invoke from the loading thread so the placeholder page is set on the UI
    /// thread.
    /// </summary>
    private void StartForm()
    {
      setDocumentText(delegate()
        {
          return CreateXHTML(delegate(XmlWriter w)
            {
              w.WriteString("Loading, please wait.");
            }
          );
        }
      );
    }
    
    /// <summary>
    /// Runs on the UI thread after loading, including when loading threw, so the form never stays
    /// locked.
    /// </summary>
    private void EnableForm()
    {
      lookupTextBox.Enabled=true;
      // The language selector is enabled only when the Chinese dictionary loaded.
      if (cdict != null)
        lookupLanguage.Enabled=true;
      lookupModeMenu.Enabled=true;
      setDocumentText(delegate()
        {
          return CreateXHTML(delegate(XmlWriter w)
            {
              w.WriteString("Welcome to Kanora Software's Japanese Tool. Please enter Japanese or English text to look up.");
            }
          );
        }
      );
      
      if (UserPreferences.ShouldAutocheck())
      {
        if (UserPreferences.ShouldUploadWhenChecking())
        {
          // The upload runs on its own thread so the UI thread is not blocked by it; the version
          // check below still runs on the UI thread and can block for up to its 10-second timeout.
          Thread syncthread = new Thread(new ThreadStart(delegate()
            {
              dict.sync();
            }
         ));
          syncthread.Start();
        }
        checkNewVersion(true);
      }
      // Cleared last, so clipboard lookups start only after dict has been assigned and the welcome
      // page is shown.
      loading=false;
    }

    private void LookupForm_Shown(object sender, EventArgs e)
    {
      // Controls are disabled until EnableForm, so the user cannot trigger lookups against
      // dictionaries that are still loading.
      lookupTextBox.Enabled=false;
      lookupLanguage.Enabled=false;
      lookupModeMenu.Enabled=false;
      // Assigning SelectedItem raises SelectedIndexChanged, so the language and mode handlers each
      // record a history item and call relookup here.
      lookupLanguage.SelectedItem="Japanese";
      lookupModeMenu.SelectedItem="Normal";
      BackButton.Enabled=false;
      ForwardButton.Enabled=false;
      // All control access from this thread goes through this.Invoke, because WinForms controls
      // must be touched on the thread that created them.
      Thread t = new Thread(new ThreadStart(delegate()
        {
          try
          {
            this.Invoke(new InitCompleteCallback(StartForm));

            // Set on the UI thread before any generated page can contain links, so window.external
            // calls have a target.
            this.Invoke(new InitCompleteCallback(delegate() { webBrowser1.ObjectForScripting = this; }));
            dict = JDictionary.Load();
            cdict = CDictionary.Load();
            // A null Chinese dictionary is not an error; the Chinese option just stays disabled
            // and englishToChinese stays null.
            if (cdict == null)
              this.Invoke(new InitCompleteCallback(delegate() { lookupLanguage.Enabled=false; }));
            else
              englishToChinese = new EnglishToChineseLookup(cdict);
            this.Invoke(new InitCompleteCallback(EnableForm));
          }
          catch (Exception)
          {
            this.Invoke(new InitCompleteCallback(EnableForm));
            // don't throw it, a crashed thread kills the program
          }
        }
      ));
      t.Start();
    }

    /// <summary>
    /// Fetches the latest version number, reads its first 8 characters, and parses them as
    /// hexadecimal. silentIfNone hides the "no updates" message for automatic checks, but failures
    /// are always reported in a message box.
    /// </summary>
    private void checkNewVersion(bool silentIfNone)
    {
      WebRequest req=WebRequest.Create("http://updates.example/japanesetool/latestversion.php?userid="+UserPreferences.GetUserID());
      // The value is in milliseconds, so GetResponse gives up after 10 seconds and the catch block
      // reports it.
      req.Timeout=10*1000; // 10 seconds timeout
      WebResponse response=null;
      try
      {
        response=req.GetResponse();
        System.IO.Stream responsestream=response.GetResponseStream();
        System.IO.StreamReader reader=new System.IO.StreamReader(responsestream);
        char[] buffer=new char[8];
        reader.Read(buffer, 0, 8);  // don't bother handling errors
        string s=new string(buffer);
        // For example, a response starting with "0000001A" parses to 26. Text that is not
        // hexadecimal makes Parse throw, and the catch block reports that too.
        uint avail=uint.Parse(s, System.Globalization.NumberStyles.HexNumber);
        if (avail > LookupForm.version)
        {
          UpdateAvailableForm form=new UpdateAvailableForm();
          form.Show();
        }
        else if (!silentIfNone)
        {
          MessageBox.Show("No updates are available at this time");
        }
      }
      catch (Exception we)
      {
        MessageBox.Show("Could not check for new versions at this time: "+we.Message);
      }
      finally
      {
        // response stays null when GetResponse itself threw, so only a response that was actually
        // obtained is closed.
        if (response != null)
          response.Close();
      }
    }

    /// <summary>
    /// Works like browser history: the forward entries are discarded, the last entry may be
    /// replaced, and the new item becomes current. For example, with [A,B,C] at position 0, adding
    /// D removes B and C, gives [A,D], and sets historyPos to 1.
    /// </summary>
    private void addHistoryItem(LookupHistoryItem item)
    {
      bool removeOldOne=false;
      if (historyPos < history.Count-1)
      {
        history.RemoveRange(historyPos+1, history.Count-historyPos-1);
      }
      if (history.Count > 0)
      {
        // The new item decides whether it replaces the previous last item; for example, typing a
        // longer prefix replaces the shorter text entry.
        removeOldOne=item.shouldReplace(history[history.Count-1]);
      }
      if (removeOldOne)
      {
        history.RemoveAt(history.Count-1);
      }
      history.Add(item);
      historyPos=history.Count-1;
      // Back becomes usable once there are two or more entries; Forward is always off after
      // adding, since nothing follows the new item.
      if (historyPos > 0)
      {
        BackButton.Enabled=true;
      }
      ForwardButton.Enabled=false;
    }
    
    /// <summary>
    /// Swaps in a throwaway list while func runs, so any addHistoryItem call it causes, such as one
    /// from a control's change event, lands in the scratch list. The real list and position are
    /// restored afterwards.
    /// </summary>
    private void withoutHistory(AnyFunction func)
    {
      List<LookupHistoryItem> oldhist=history;
      int oldHistoryPos=historyPos;
      history=new List<LookupHistoryItem>();
      func();
      history=oldhist;
      historyPos=oldHistoryPos;
    }
    
    /// <summary>
    /// Replays an entry without recording it. historyPos is assigned after withoutHistory, because
    /// withoutHistory restores the old position when it finishes.
    /// </summary>
    private void goWithoutHistory(int position)
    {
      LookupHistoryItem destination=history[position];
      withoutHistory(delegate()
        {
          destination.go();
        }
      );
      historyPos=position;
    }
    
    private void BackButton_Click(object sender, EventArgs e)
    {
		// The index is decremented before the call, so the previous item is replayed; the button
		// is only enabled when historyPos is above 0.
		goWithoutHistory(--historyPos);
		BackButton.Enabled=historyPos > 0;
		ForwardButton.Enabled=true;
    }

    private void ForwardButton_Click(object sender, EventArgs e)
    {
		// The index is incremented first, so the next item is replayed; Forward stays enabled only
		// while more items follow.
		goWithoutHistory(++historyPos);
		ForwardButton.Enabled=historyPos < history.Count-1;
		BackButton.Enabled=true;
    }

    /// <summary>
    /// A snapshot of the search text, mode and language taken at construction, replayed by writing
    /// them back into the controls.
    /// </summary>
    private class ModeOrTextChangeHistoryItem : LookupHistoryItem
    {
      LookupForm parent;
      private string newText;
      private object newMode;
      private object newLanguage;
      private bool modeChange;
      
      public ModeOrTextChangeHistoryItem(LookupForm parent, bool modeChange)
      {
        this.parent=parent;
        this.newText=parent.lookupTextBox.Text;
        this.newMode=parent.lookupModeMenu.SelectedItem;
        this.newLanguage=parent.lookupLanguage.SelectedItem;
        this.modeChange=modeChange;
      }
      
      /// <summary>
      /// Assigning the controls raises their change events, but go runs inside withoutHistory, so
      /// those events add nothing to the real history; relookup then renders the restored state.
      /// </summary>
      public void go()
          {
            parent.lookupTextBox.Text=newText;
            parent.lookupModeMenu.SelectedItem=newMode;
            parent.lookupLanguage.SelectedItem=newLanguage;
            parent.relookup();
          }
      
      /// <summary>
      /// Consecutive typing collapses into one entry. If the previous entry is "ta" with the same
      /// mode and language, a new "tab" replaces it because "tab" starts with "ta". Deleting back
      /// to "t" adds a new entry instead. Mode and language are compared by reference, which
      /// matches because SelectedItem returns objects from the combo's Items collection.
      /// </summary>
      public bool shouldReplace(LookupHistoryItem item)
      {
        if (item is ModeOrTextChangeHistoryItem)
        {
          ModeOrTextChangeHistoryItem o=(ModeOrTextChangeHistoryItem)item;
          if (o.newMode == newMode && o.newLanguage==newLanguage &&
            newText.StartsWith(o.newText))
            return true;
        }
        return false;
      }
    }
    
    
    /// <summary>
    /// Each keystroke records an entry, and shouldReplace keeps a typed word from leaving one entry
    /// per character.
    /// </summary>
    private void lookupTextChanged(object sender, EventArgs e)
    {
      addHistoryItem(new ModeOrTextChangeHistoryItem(this, false));
      relookup();
    }

    private void lookupModeChanged(object sender, EventArgs e)
    {
      addHistoryItem(new ModeOrTextChangeHistoryItem(this, true));
      relookup();
    }
    
    private void lookupLanguageChanged(object sender, EventArgs e)
    {
      addHistoryItem(new ModeOrTextChangeHistoryItem(this, true));
      relookup();
    }

    /// <summary>
    /// Records a link click by its method name and parameter; it never replaces an earlier entry,
    /// so every click can be stepped back to.
    /// </summary>
    private class ClickHistoryItem : LookupHistoryItem
    {
      LookupForm parent;
      private string lookupMethod;
      private string lookupParameter;
      
      public ClickHistoryItem(LookupForm parent, string method, string parameter)
      {
        this.parent=parent;
        this.lookupMethod=method;
        this.lookupParameter=parameter;
      }
      
      /// <summary>
      /// Lookup adds a history item itself, but go runs inside withoutHistory, so that addition
      /// goes to the scratch list.
      /// </summary>
      public void go()
          {
            parent.Lookup(lookupMethod, lookupParameter);
          }
      
      public bool shouldReplace(LookupHistoryItem item)
      {
        return false;
      }
    }
  
    /// <summary>
    /// Entry point for ByText, ByKanjiID, ByEntryID, ByNameEntryID, ByGlossID, VocabList and
    /// VocabListByKanji requests, from page links or the vocab link. It records a ClickHistoryItem
    /// first and then renders.
    /// </summary>
    public void Lookup(String method, string parameter)
    {
      addHistoryItem(new ClickHistoryItem(this, method, parameter));
      if (method.Equals("ByText"))
      {
        // When the box already holds this text in Normal mode, changing the controls would raise
        // no event, so the page is rendered directly.
        if (lookupTextBox.Text.Equals(parameter) && lookupModeMenu.SelectedItem.Equals("Normal"))
        {
          relookup();
        }
        else
        {
          // The controls are changed without history, so their change events render the page but
          // add no entries on top of the click just recorded.
          withoutHistory(delegate()
            {
              lookupTextBox.Text=parameter;
              lookupModeMenu.SelectedItem="Normal";
            }
          );
        }
      }
      else
      {
        setDocumentText(delegate()
          {
            return CreateXHTML(delegate(XmlWriter w)
              {
                if (method.Equals("ByKanjiID"))
                {
                  // Every ID-based method parses its parameter with int.Parse. Non-numeric input
                  // throws inside the routine, and CreateXHTML then shows the exception text.
                  CreateDetailedKanjiDefinition(w, int.Parse(parameter));
                }
                else if (method.Equals("ByEntryID"))
                {
                  CreateDetailedEntryDefinition(w, int.Parse(parameter));
                }
                else if (method.Equals("ByNameEntryID"))
                {
                  CreateDetailedNameDefinition(w, int.Parse(parameter));
                }
                else if (method.Equals("ByGlossID"))
                {
                  CreateGlossList(w, int.Parse(parameter));
                }
                else if (method.Equals("VocabList"))
                {
                  CreateVocabList(w);
                }
                else if (method.Equals("VocabListByKanji"))
                {
                  CreateVocabListKanji(w);
                }
              }
            );
          }
        );
      }
    }
    
    public void EditByEntryID(int entry_id)
    {
      EntryEditForm f=new EntryEditForm(dict, entry_id);
      f.Show();
    }
    
    public void AddTextToSense(int sense_id, string texttype)
    {
      // "info" and any unrecognised texttype both map to NOTE; only "ex" selects EXAMPLE.
      AddTextForm.TextType type=AddTextForm.TextType.NOTE;
      if (texttype.Equals("info"))
        type=AddTextForm.TextType.NOTE;
      else if (texttype.Equals("ex"))
        type=AddTextForm.TextType.EXAMPLE;
      AddTextForm f=new AddTextForm(dict, sense_id, type);
      f.Show();
    }

    public void CAddTextToWord(int word_id)
    {
      AddTextForm f=new AddTextForm(cdict, word_id);
      f.Show();
    }
    
    public void CAddWord()
    {
      // The new word form is seeded from the current search text, which is the text that found no
      // Chinese definition.
      AddTextForm f=new AddTextForm(cdict, lookupTextBox.Text);
      f.Show();
    }

    public void EditTextsOfSense(int sense_id, string texttype)
    {
    }
    
    public void AddXrefToSense(int sense_id)
    {
      AddXrefForm f=new AddXrefForm(dict, sense_id);
      f.Show();
    }
    
    public void EditXrefsOfSense(int sense_id)
    {
    }

    public void AddGlossToSense(int sense_id)
    {
    }

    public void EditGlossesOfSense(int sense_id)
    {
    }

    
    
    /// <summary>
    /// When the routine throws, the page shows the exception text inside a fresh document, so no
    /// half-written markup is displayed.
    /// </summary>
    private string CreateXHTML(XHTMLCreationRoutine r)
    {
      try
      {
        return CreateXHTMLNoExceptionHandling(r);
      }
      catch (Exception e)
      {
        // The fallback document is rebuilt from scratch, because the failed writer may have been
        // left partway through an element.
        return CreateXHTMLNoExceptionHandling(delegate(XmlWriter w)
          {
            w.WriteString(e.ToString());
          }
        );
      }
    }
    
    private string CreateXHTMLNoExceptionHandling(XHTMLCreationRoutine r)
    {
      StringBuilder builder=new StringBuilder();
      XmlWriter w=XmlWriter.Create(builder);
      // The doctype has to come before the root element, so the fixed wrapper is written before r
      // runs.
      w.WriteDocType("html", "-//W3C//DTD XHTML 1.0 Strict//EN", null, "http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd");
      w.WriteStartElement("html");
      w.WriteStartElement("body");
      r(w);
      w.WriteEndElement();
      w.WriteEndElement();
      // Closing flushes the writer, so the builder holds the complete document before ToString.
      w.Close();
      return builder.ToString();
    }
    
    private delegate string DocumentTextProducer();
    
    private void setDocumentText(DocumentTextProducer producer)
    {
      // producer runs synchronously on the caller's thread, and DocumentText must be set on the UI
      // thread.
      webBrowser1.DocumentText=producer();
    }
    
    /// <summary>
    /// Chooses a routine from the language, the mode and the characters in the text. For example,
    /// Japanese with "cat" (no Japanese characters) goes to English-to-Japanese, while Chinese with
    /// text that has no kanji goes to English-to-Chinese whatever the mode. If no language is
    /// selected, the body is empty.
    /// </summary>
    private void relookup()
    {
      setDocumentText(delegate()
      {
        return CreateXHTML(delegate(XmlWriter w)
        {
          string sentence = lookupTextBox.Text;
          // The casts make == a string value comparison against the exact item strings set in
          // InitializeComponent.
          if ((string)lookupLanguage.SelectedItem == "Chinese")
          {
            if ((string)lookupModeMenu.SelectedItem == "Sound")
            {
              w.WriteElementString("b", "Chinese lookup by sound is not supported in this version. Please upgrade when a new version becomes available.");
            }
            else
            {
              if (!CharacterSetHelper.ContainsKanji(sentence))
                lookupEnglishToChinese(w, sentence);
              else if ((string)lookupModeMenu.SelectedItem == "Sentence")
                lookupChineseToEnglish_Sentence(w, sentence);
              else
                lookupChineseToEnglish_Normal(w, sentence, false);
            }
          }
          else if ((string)lookupLanguage.SelectedItem == "Japanese")
          {
            if (CharacterSetHelper.ContainsJapanese(sentence) || CharacterSetHelper.ContainsKanji(sentence))
            {
              // Only text that contains kanji gets readings appended after its glosses in the
              // index.
              bool lookupKanji = CharacterSetHelper.ContainsKanji(sentence);
              if ((string)lookupModeMenu.SelectedItem == "Sentence")
                lookupJapaneseToEnglish_Sentence(w, sentence);
              else if ((string)lookupModeMenu.SelectedItem == "Sound")
                lookupJapaneseToEnglish_Sound(w, sentence);
              else
                lookupJapaneseToEnglish_Normal(w, sentence, lookupKanji);
            }
            else
            {
              lookupEnglishToJapanese(w, sentence);
            }
          }
        }
        );
      }
      );
    }

    private void lookupEnglishToChinese(XmlWriter w, string sentence)
    {
      // The lookup object has its own readiness check, so this page can come up while it is still
      // preparing.
      if (!englishToChinese.isReady())
      {
        w.WriteString("Still loading... Please try again in a few minutes");
        return;
      }
      List<int> entry_ids = englishToChinese.lookup(sentence);
      foreach (int entry_id in entry_ids)
      {
        // words[0] supplies the displayed writing and pronunciation for each matched entry.
        List<CDictionary.Words> words = cdict.readAllByID<CDictionary.Words>(entry_id);
        w.WriteElementString("p", null);
        w.WriteElementString("b", words[0].writing);
        w.WriteElementString("br", null);
        WriteVocabEntryAddRemove_Chinese(w, entry_id);
        w.WriteElementString("br", null);
        w.WriteElementString("i", words[0].pronunciation);
        cdict.withByID<CDictionary.WordMeaning>(entry_id, delegate(CDictionary.WordMeaning wm)
        {
          w.WriteElementString("br", null);
          w.WriteString(wm.meaning);
        }
          );
        w.WriteElementString("br", null);
      }
      
    }
    
    /// <summary>
    /// Returns the glosses that match every non-skipped word. For example, if "red" matches glosses
    /// {1,2,5} and "apple" matches {2,7}, only gloss 2 is shown. If every word is skipped, nothing
    /// is written.
    /// </summary>
    private void lookupEnglishToJapanese(XmlWriter w, string sentence)
    {
      string[] words = sentence.Split();
      
      List<int> glossids;
      List<String> glosstexts;
      List<int> glossids_for_next_pass;
      List<String> glosstexts_for_next_pass;
      
      glossids=new List<int>();
      glosstexts=new List<String>();
      glossids_for_next_pass=new List<int>();
      glosstexts_for_next_pass=new List<String>();
      bool firstpass=true;
      foreach (string s in words)
      {
        if (!skipWords.ContainsKey(s))
        {
          dict.WithGlossesLike(s, null, delegate(int glossid, string glosstext, bool isSingleWordGloss)
            {
              // The first searched word accepts every match; later words keep only the gloss ids
              // that are already in the surviving set.
              if (firstpass || glossids.Contains(glossid))
              {
                glossids_for_next_pass.Add(glossid);
                glosstexts_for_next_pass.Add(glosstext);
              }
            }
          );
          firstpass=false;
          // Double buffering: the set just built becomes the current set, and the old set is
          // cleared for the next word's results.
          List<int> swap1=glossids_for_next_pass;
          glossids_for_next_pass=glossids;
          glossids=swap1;
          
          List<String> swap2=glosstexts_for_next_pass;
          glosstexts_for_next_pass=glosstexts;
          glosstexts=swap2;
          glossids_for_next_pass.Clear();
          glosstexts_for_next_pass.Clear();
        }
      }
      for (int i=0; i<glossids.Count; i++)
      {
        WriteLookupByGlossID(w, glossids[i], glosstexts[i]);
        w.WriteElementString("br", "");
      }
    }

    /// <summary>
    /// Shows every entry that carries this gloss in full detail.
    /// </summary>
    private void CreateGlossList(XmlWriter w, int gloss_id)
    {
      dict.WithEntriesByGloss(gloss_id, null, delegate(int entry_id)
        {
          CreateDetailedEntryDefinition(w, entry_id);
        }
      );
    }
    
    /// <summary>
    /// firstTime stays true until a word matches, which both writes the bold heading once and
    /// detects a miss. ignoreNotAWord suppresses the miss message and the add link for sentence
    /// scanning, where most substrings are not words.
    /// </summary>
    private void lookupChineseToEnglish_Normal(XmlWriter w, string s, bool ignoreNotAWord)
    {
      if (cdict != null)
      {
        bool firstTime=true;
        cdict.WithWordByWriting(s, null, delegate(int word_id, string writing, string pronunciation)  {
          if (firstTime)
            w.WriteElementString("b", s);
          firstTime=false;
          w.WriteElementString("br", null);
          WriteVocabEntryAddRemove_Chinese(w, word_id);
          w.WriteElementString("br", null);
          w.WriteElementString("i", pronunciation);
          cdict.withByID<CDictionary.WordMeaning>(word_id, delegate(CDictionary.WordMeaning wm) {
            w.WriteElementString("br", null);
            w.WriteString(wm.meaning);
            }
          );
          w.WriteElementString("br", null);
          WriteAddTextLink_Chinese(w, word_id, "add");
          w.WriteElementString("br", null);
        }
          );
          if (!ignoreNotAWord)
          {
            // The offer to add a word appears only for non-empty text containing kanji that
            // matched nothing.
            if (firstTime && s.Length > 0 && CharacterSetHelper.ContainsKanji(s))
            {
              w.WriteString("Dictionary does not contain a definition for "+s);
              w.WriteElementString("p", null);
              WriteAddNewWordLink_Chinese(w, "Add "+s+" to dictionary");
            }
          }
      }
    }

    /// <summary>
    /// Combines exact and conjugated matches. Exactly one match in total gets the full definition;
    /// otherwise each entry gets a gloss index. If the same entry is in both sets, the count is 2,
    /// so it is shown once as an index. Name matches are always listed in detail afterwards.
    /// </summary>
    private void lookupJapaneseToEnglish_Normal(XmlWriter w, string sentence, bool lookupKanji)
    {
      string kanjiOrReading=sentence;
      // Name ids are shown after the entries as name definitions.
      // Dictionaries here serve as sets; only keys are used.
      Dictionary<int, int> setOfNameIDs=new Dictionary<int, int>();
      dict.LookupNameIDsByKanjiOrReading(setOfNameIDs, kanjiOrReading);
      Dictionary<int, int> normalSetOfEntryIDs=new Dictionary<int, int>();
      dict.LookupEntryIDsByKanjiOrReading(normalSetOfEntryIDs, kanjiOrReading);
      Dictionary<int, int> conjugatedSetOfEntryIDs=new Dictionary<int, int>();
      dict.LookupEntryIDsByConjugatedKanjiOrReading(kanjiOrReading, conjugatedSetOfEntryIDs);

      bool onlyOneEntry = (normalSetOfEntryIDs.Count + conjugatedSetOfEntryIDs.Count == 1);

      foreach (int entry_id in normalSetOfEntryIDs.Keys)
      {
        if (onlyOneEntry)
          CreateDetailedEntryDefinition(w, entry_id);
        else
          CreateGlossIndex(w, entry_id, lookupKanji);
      }
      foreach (int entry_id in conjugatedSetOfEntryIDs.Keys)
      {
        if (!normalSetOfEntryIDs.ContainsKey(entry_id))
        {
          if (onlyOneEntry)
            CreateDetailedEntryDefinition(w, entry_id);
          else
            CreateGlossIndex(w, entry_id, lookupKanji);
        }
      }
      foreach (int id in setOfNameIDs.Keys)
      {
        CreateDetailedNameDefinition(w, id);
      }
    }
    
    /// <summary>
    /// Walks sound-alike candidates from SoundsLike and groups the new entries found for each
    /// candidate under that candidate's text. Each entry appears only once, under the first
    /// candidate that produced it.
    /// </summary>
    private void lookupJapaneseToEnglish_Sound(XmlWriter w, string sentence)
    {
      SoundsLike lookupper=new SoundsLike();
			
      // don't show the same one twice
      Dictionary<int, int> setOfAlreadyShownEntries=new Dictionary<int, int>();
      
      int editdistancelimit=3;
      // groups to be shown, ordered from most similar to least similar
      List<EntryGroup> entries=new List<EntryGroup>();
      lookupper.Iterate(sentence, delegate(string s, int editdistance)
        {
          EntryGroup group=new EntryGroup(s);
          
          Dictionary<int, int> setOfEntryIDs=new Dictionary<int, int>();
          dict.LookupEntryIDsByKanjiOrReading(setOfEntryIDs, s);
          Dictionary<int, int> conjugatedSetOfEntryIDs=new Dictionary<int, int>();
          dict.LookupEntryIDsByConjugatedKanjiOrReading(s, conjugatedSetOfEntryIDs);
          
          // Entries already shown are removed before this candidate's ids are added to the seen
          // set, so a candidate never filters out its own results.
          removeAlreadySeenEntries(setOfAlreadyShownEntries, setOfEntryIDs);
          removeAlreadySeenEntries(setOfAlreadyShownEntries, conjugatedSetOfEntryIDs);
          
          if (setOfEntryIDs.Count > 0 || conjugatedSetOfEntryIDs.Count > 0)
          {
            foreach (int key in setOfEntryIDs.Keys)
              group.entryIds.Add(key);
            foreach (int key in conjugatedSetOfEntryIDs.Keys)
              if (!setOfEntryIDs.ContainsKey(key))
                group.entryIds.Add(key);
            entries.Add(group);
          }
          
          addAlreadySeenEntries(setOfAlreadyShownEntries, setOfEntryIDs);
          addAlreadySeenEntries(setOfAlreadyShownEntries, conjugatedSetOfEntryIDs);
          
          // The callback tells Iterate whether this candidate's edit distance is above the limit
          // of 3.
          return editdistance > editdistancelimit;
        }
      );
      
      // A single entry in total is shown as a full definition, just as in Normal mode.
      if (entries.Count == 1 && entries[0].entryIds.Count == 1)
      {
          CreateDetailedEntryDefinition(w, entries[0].entryIds[0]);
        return;
      }
      foreach (EntryGroup group in entries)
      {
        if (group.entryIds.Count > 0)
        {
          w.WriteElementString("b", group.name);
          w.WriteElementString("br", null);
        }
        foreach (int entryID in group.entryIds)
        {
          CreateGlossIndex(w, entryID, false);
        }
      }
    }
    
    private class EntryGroup
    {
      public EntryGroup(String name)
      {
        this.name=name;
        entryIds=new List<int>();
      }
      public String name;
      public List<int> entryIds;
    }
    
    /// <summary>
    /// Splits the text into runs of characters above code 255, with every Latin-1 character acting
    /// as a separator. For "私はcat猫" the runs are "私は", two empty strings, and "猫"; the empty runs
    /// write nothing.
    /// </summary>
    private void lookupJapaneseToEnglish_Sentence(XmlWriter w, string sentence)
    {
      int base_i=0;
      for (int i=0; i<sentence.Length; i++)
      {
        if (!isPartOfRun(sentence[i]))
        {
          ProcessRun(w, sentence.Substring(base_i, i-base_i));
          base_i=i+1;
        }
      }
      ProcessRun(w, sentence.Substring(base_i, sentence.Length-base_i));
    }

    /// <summary>
    /// Tries every substring, longest first from each start position and including single
    /// characters. A text of n characters makes n(n+1)/2 calls.
    /// </summary>
    private void lookupChineseToEnglish_Sentence(XmlWriter w, string sentence)
    {
      for (int i=0; i < sentence.Length; i++)
      {
        for (int j=sentence.Length; j > i; j--)
        {
          lookupChineseToEnglish_Normal(w, sentence.Substring(i, j-i), true);
        }
      }
    }
    
    
/// <summary>
/// The dictionaries are used as sets: the key is the entry id, and the value just repeats it.
/// </summary>
static private void addAlreadySeenEntries(Dictionary<int, int> setOfAlreadyShownEntries, Dictionary<int, int> entry_id_set)
      {
        foreach (int key in entry_id_set.Keys)
        {
          setOfAlreadyShownEntries[key]=key;
        }
      }

    /// <summary>
    /// Loops over the seen set rather than entry_id_set, because removing from a dictionary while
    /// enumerating it would throw.
    /// </summary>
    private void removeAlreadySeenEntries(Dictionary<int, int> setOfAlreadyShownEntries, Dictionary<int, int> entry_id_set)
      {
        foreach (int key in setOfAlreadyShownEntries.Keys)
        {
          if (entry_id_set.ContainsKey(key))
            entry_id_set.Remove(key);
        }
      }

    /// <summary>
    /// Kana, CJK and full-width characters are all above 255, so they join a run, while ASCII
    /// letters, digits and spaces break it.
    /// </summary>
    private bool isPartOfRun(char c)
    {
      return c > 255;
    }
    
    /// <summary>
    /// Lists every substring of two or more characters found as a name, word or conjugated form,
    /// each as a ByText link. For "ABC" it checks "ABC", "AB" and "BC".
    /// </summary>
    private void ProcessRun(XmlWriter w, string sentence)
    {
      for (int i=0; i < sentence.Length; i++)
      {
        for (int j=sentence.Length; j > i+1; j--)
        {
          string substring=sentence.Substring(i, j-i);
          bool found=dict.ExistsByNameKanjiOrReading(substring)
            || dict.ExistsByKanjiOrReading(substring) || dict.ExistsByConjugatedKanjiOrReading(substring);
          if (found)
          {
            WriteLookupByReadingReference(w, substring, substring);
            w.WriteElementString("br", null);
          }
        }
      }
    }

    /// <summary>
    /// Writes an entry's glosses as one link to its full definition. Senses are separated by line
    /// breaks and glosses within a sense by "; ". When the entry has no glosses, a "no definition"
    /// link is written instead.
    /// </summary>
    public void CreateGlossIndex(XmlWriter w, int entry_id, bool showHiragana)
    {
      int prior_sense_id=0;
      // The first delegate opens the link element; that element is closed only in the hadGloss
      // branch below.
      bool hadGloss=dict.WithGlossesOfEntry(entry_id, delegate {
            w.WriteStartElement("a");
            w.WriteAttributeString("href", "javascript:window.external.Lookup('ByEntryID',"+entry_id+")");
        }
        , delegate(int _entry_id, int sense_id, int gloss_id, string gloss) {
            // A gloss whose sense differs from the last one starts a new line, and one from the
            // same sense is joined with "; ".
            if (sense_id != prior_sense_id)
            {
              w.WriteElementString("br", null);
            }
            else
            {
              w.WriteString("; ");
            }
            w.WriteString(gloss);
            prior_sense_id=sense_id;
        });

      if (hadGloss)
      {
        if (showHiragana)
          dict.WithReadingsOf(entry_id, null, delegate(string reading, int readingID) {
            w.WriteString(" ("+reading+")");
              }
              );
          
        w.WriteEndElement();
      }
      else
      {
        // show readings instead, because there are no glosses
        WriteLookupByEntryID(w, entry_id, "no definition");
        
        if (showHiragana)
          dict.WithReadingsOf(entry_id, null, delegate(string reading, int readingID) {
            w.WriteString(" ("+reading+")");
              }
              );
        w.WriteElementString("br", null);
      }
      if (prior_sense_id != 0)
      {
        w.WriteElementString("br", null);
      }
      // Any vocab row for this entry marks it as saved.
      if (dict.readAllByID<JDictionary.VocabEntry>(entry_id).Count > 0)
      {
        w.WriteElementString("i", "(in vocab list)");
        w.WriteElementString("br", null);
      }
    }

    /// <summary>
    /// Shows the kanji, its Chinese pronunciations when that dictionary is loaded, every entry that
    /// uses it, and every name that uses it.
    /// </summary>
    public void CreateDetailedKanjiDefinition(XmlWriter w, int kanji_id)
    {
      w.WriteStartElement("p");
      string kanji = dict.LookupKanjiByKanjiID(kanji_id);
      w.WriteElementString("b", kanji);
      if (cdict != null)
      {
        w.WriteElementString("p", null);
        w.WriteElementString("i", "Chinese Pronunciations: ");
        // Only the first character of the looked-up string is used for the Chinese pronunciation
        // lookup.
        cdict.WithCharIDOfChar(kanji[0], null, delegate(int id, char c) {
          cdict.withByID<CDictionary.CharPronunciation>(id, delegate(CDictionary.CharPronunciation cp) {
            w.WriteString(cp.pronunciation);
            w.WriteString(" ");
          }
          );
        }
          );
        w.WriteElementString("p", null);
      }
      

      dict.WithEntriesOfKanji(kanji_id, null, delegate(int entry_id){
          // The filter makes the link text a writing that contains this kanji; readings are not
          // filtered.
          WriteIndexEntry(w, entry_id, delegate(string writing) {return writing.Contains(kanji);}, null);
          if (dict.readAllByID<JDictionary.VocabEntry>(entry_id).Count > 0)
          {
            w.WriteElementString("i", "(in vocab list)");
          }
          w.WriteElementString("br", null);
      }
        );

      w.WriteElementString("p", "");
      w.WriteElementString("b", "Names:");
      dict.WithNameEntriesOfKanji(kanji_id, null, delegate(int entry_id, string writing)
        {
          WriteLookupByNameEntryID(w, entry_id, writing);
          dict.withByID<JDictionary.NameEntryReading>(entry_id, delegate(JDictionary.NameEntryReading reading)
            {
              w.WriteString(" ");
              w.WriteString(reading.reading);
              return false;
            }
          );
          w.WriteElementString("br", null);
        }
      );
      w.WriteEndElement();
    }

    private delegate bool WritingFilter(String writing);
    private delegate bool ReadingFilter(String reading);
    
    private void WriteIndexEntry(XmlWriter w, int entry_id, WritingFilter wfilter, ReadingFilter rfilter)
    {
      string lastWriting=null;
      string lastReading=null;
      // Every writing that passes overwrites the previous one, so the last match is kept. If none
      // passes, the value stays null and the link has no text.
      dict.WithWritingsOf(entry_id, null, delegate(string writing, int w_id) {
        if (wfilter == null || wfilter(writing))
          lastWriting=writing;
        }
      );
      WriteLookupByEntryID(w, entry_id, lastWriting);
      // Readings follow the same rule as writings: the last one that passes rfilter is kept.
      dict.WithReadingsOf(entry_id, null, delegate(string reading, int r_id) {
        if (rfilter == null || rfilter(reading))
          lastReading=reading;
        }
      );
      w.WriteString(" ");
      w.WriteString(lastReading);
    }

    /// <summary>
    /// Writes the writings, with each known kanji linked to its own page, the readings as text
    /// lookups, and any Chinese words with the same writing. After that come the glosses, grouped
    /// by sense, each group followed by that sense's parts of speech, notes, cross-references and
    /// examples.
    /// </summary>
    public void CreateDetailedEntryDefinition(XmlWriter w, int entry_id)
    {
      w.WriteStartElement("p");
      w.WriteStartElement("b");
      w.WriteString(" ");
      List<string> wordsByWriting=new List<string>();
      dict.WithWritingsOf(entry_id, null, delegate(string kanji, int w_id) {
        wordsByWriting.Add(kanji);
        foreach (char c in kanji)
        {
          int? kid=dict.LookupKanjiIDByKanji(c);
          if (kid != null)
          {
            WriteLookupByKanjiID(w, (int)kid, ""+c);
          }
          else
          {
            w.WriteString(""+c);
          }
        }
        w.WriteString(", ");
      }
        );
      w.WriteEndElement();
      WriteVocabEntryAddRemove(w, entry_id);
      w.WriteStartElement("br");
      w.WriteEndElement();
      w.WriteStartElement("i");
      dict.withByID<JDictionary.EntryReading>(entry_id, delegate(JDictionary.EntryReading reading) {
          WriteLookupByReadingReference(w, reading.reading, reading.reading+" ");
      }
        );
      w.WriteEndElement();
      
      if (cdict != null)
      {
        foreach (string writing in wordsByWriting)
          cdict.WithWordByWriting(writing, null, delegate(int word_id, string _writing, string pronunciation) {
            w.WriteElementString("br", null);
            w.WriteElementString("i", "Chinese: "+_writing+" ("+pronunciation+")");
          });
      }
      
      // Parts of speech are collected first, so each sense footer can look up its own list while
      // the glosses stream in.
      Dictionary<int, List<string>> pos_by_sense=new Dictionary<int,List<string>>();
      dict.WithPOSOf(entry_id, null, delegate(int sense_id, string pos)
        {
          if (!pos_by_sense.ContainsKey(sense_id))
          {
            List<string> posses=new List<string>();
            pos_by_sense.Add(sense_id, posses);
          }
          pos_by_sense[sense_id].Add(pos);
        }
      );
      
      w.WriteElementString("br", "");
      int previous_sense=-1;
      int last_sense=-1;
      // Glosses are expected grouped by sense. For example, with sense 10 holding g1 and g2 and
      // sense 11 holding g3, the footer for 10 is written when g3 arrives, and the footer for 11
      // after the loop.
      dict.WithGlossesOfEntry(entry_id, null, delegate(int _entry_id, int sense_id, int gloss_id, string gloss){
        if (sense_id != previous_sense)
        {
          if (previous_sense != -1)
          {
            WriteSenseFooter(w, pos_by_sense, previous_sense);
          }
          previous_sense=sense_id;
          w.WriteElementString("br", "");
        }
        WriteLookupByGlossID(w, gloss_id, gloss);
        w.WriteString(" ; ");
        last_sense = sense_id;
        }
      );
      // last_sense stays -1 only when the entry has no glosses, so no footer is written for it.
      if (last_sense != -1)
      {
        WriteSenseFooter(w, pos_by_sense, previous_sense);
      }
      
      w.WriteEndElement();
    }
    
    private void WriteSenseFooter(XmlWriter w, Dictionary<int, List<string>> pos_by_sense, int previous_sense)
    {
      // A sense without parts of speech skips the list, but the notes, cross-references and
      // examples sections are always written.
      if (pos_by_sense.ContainsKey(previous_sense))
      {
        WritePOSes(w, pos_by_sense[previous_sense]);
      }
      WriteSenseNotesXrefsAndExamples(w, previous_sense);
          
    }
    
    public void WritePOSes(XmlWriter w, List<string> posses)
    {
      foreach (string s in posses)
      {
        w.WriteString(s);
        w.WriteStartElement("br");
        w.WriteEndElement();
      }
    }
    
    /// <summary>
    /// Writes three labelled sections, each listing the stored items followed by an "add" link for
    /// that sense.
    /// </summary>
    public void WriteSenseNotesXrefsAndExamples(XmlWriter w, int sense_id)
    {
      
      w.WriteElementString("br", "");
      w.WriteElementString("b", "see also:");
      w.WriteElementString("br", "");
      // Every writing and every reading of a cross-referenced entry becomes its own link to that
      // entry.
      dict.WithEntriesByXref(sense_id, null, delegate(int entry_id) {
        dict.WithWritingsOf(entry_id, null, delegate(string writing, int id) {
          WriteLookupByEntryID(w, entry_id, writing);
          w.WriteString(" ");
          }
        );
        dict.WithReadingsOf(entry_id, null, delegate(string reading, int id) {
          WriteLookupByEntryID(w, entry_id, reading);
          w.WriteString(" ");
          }
        );
      }
      );
      
      WriteAddXrefLink(w, sense_id, "add");
      w.WriteElementString("br", "");
      
      w.WriteElementString("b", "notes:");
      w.WriteElementString("br", "");
      dict.withByID<JDictionary.SenseInfo>(sense_id, delegate(JDictionary.SenseInfo info) {
        w.WriteString(info.info);
        w.WriteElementString("br", "");
      }
        );
      WriteAddTextLink(w, sense_id, "info", "add");
      w.WriteElementString("br", "");
      
      w.WriteElementString("b", "examples:");
      w.WriteElementString("br", "");
      dict.withByID<JDictionary.SenseExample>(sense_id, delegate(JDictionary.SenseExample example) {
        w.WriteString(example.ex);
        w.WriteElementString("br", "");
      }
        );
      WriteAddTextLink(w, sense_id, "ex", "add");
      w.WriteElementString("br", "");
    }
    
    
    /// <summary>
    /// Shows a name's writings, with kanji linked, its readings, then one line per translation.
    /// Each line is the translation's value and type, both looked up by translationid.
    /// </summary>
    public void CreateDetailedNameDefinition(XmlWriter w, int name_id)
    {
      w.WriteStartElement("p");
      w.WriteStartElement("b");
      dict.withByID<JDictionary.NameEntryWriting>(name_id, delegate(JDictionary.NameEntryWriting writing) {
        foreach (char c in writing.writing)
        {
          int? kid=dict.LookupKanjiIDByKanji(c);
          if (kid != null)
          {
            WriteLookupByKanjiID(w, (int)kid, ""+c);
          }
          else
          {
            w.WriteString(""+c);
          }
        }
        w.WriteString(", ");
    }
        );
      w.WriteEndElement();
      w.WriteStartElement("br");
      w.WriteEndElement();
      w.WriteStartElement("i");
      dict.withByID<JDictionary.NameEntryReading>(name_id, delegate(JDictionary.NameEntryReading reading) {
        WriteLookupByReadingReference(w, reading.reading, reading.reading+" ");
        }
      );
      w.WriteEndElement();
      w.WriteStartElement("br");
      w.WriteEndElement();

      dict.withByID<JDictionary.NameTranslation>(name_id, delegate(JDictionary.NameTranslation translation) {
        dict.withByID<JDictionary.NameTranslationValue>(translation.translationid, delegate(JDictionary.NameTranslationValue value) {
          w.WriteString(value.name+" ");
        }
          );
        dict.withByID<JDictionary.NameTranslationType>(translation.translationid, delegate(JDictionary.NameTranslationType nametype) {
          w.WriteString(nametype.nametype+" ");
        }
          );
        w.WriteStartElement("br");
        w.WriteEndElement();
      }
      );
      
      w.WriteEndElement();
    }
/* begin link writing functions */

    private void WriteLookupByReadingReference(XmlWriter w, string reading, string linktitle)
    {
      w.WriteStartElement("a");
      // The reading is embedded between single quotes in the script, and Lookup receives it as the
      // ByText parameter.
      w.WriteAttributeString("href", "javascript:window.external.Lookup('ByText','"+reading+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteAddGlossLink(XmlWriter w, int sense_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.AddGlossToSense('"+sense_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteEditGlossLink(XmlWriter w, int sense_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.EditGlossesOfSense('"+sense_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteAddXrefLink(XmlWriter w, int sense_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.AddXRefToSense('"+sense_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    private void WriteAddTextLink_Chinese(XmlWriter w, int word_id, string linktitle)
    {
      w.WriteStartElement("a");
      // The id is quoted, so the script passes a string, while the target method declares an int
      // parameter.
      w.WriteAttributeString("href", "javascript:window.external.CAddTextToWord('"+word_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteAddNewWordLink_Chinese(XmlWriter w, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.CAddWord()");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteAddTextLink(XmlWriter w, int sense_id, string texttype, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.AddTextToSense('"+sense_id+"','"+texttype+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteEditXrefLinks(XmlWriter w, int sense_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.EditXRefsOfSense('"+sense_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteEditTextLinks(XmlWriter w, int sense_id, string texttype, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.EditTextsOfSense('"+sense_id+"','"+texttype+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    private void WriteEditEntryLink(XmlWriter w, int entry_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.EditByEntryID('"+entry_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    
    
    private void WriteLookupByEntryID(XmlWriter w, int entry_id, string linktitle)
    {
      w.WriteStartElement("a");
      // Entry ids are passed as quoted strings, and Lookup later parses them with int.Parse.
      w.WriteAttributeString("href", "javascript:window.external.Lookup('ByEntryID','"+entry_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    private void WriteLookupByNameEntryID(XmlWriter w, int entry_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.Lookup('ByNameEntryID','"+entry_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    private void WriteLookupByKanjiID(XmlWriter w, int kanji_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.Lookup('ByKanjiID','"+kanji_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }
    
    
    private void WriteLookupByGlossID(XmlWriter w, int gloss_id, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.Lookup('ByGlossID','"+gloss_id+"')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

    private void WriteLookupVocabByKanjiLink(XmlWriter w, string linktitle)
    {
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.Lookup('VocabListByKanji','')");
      w.WriteString(linktitle);
      w.WriteEndElement();
    }

/* end link writing functions */


    private void CreateVocabListKanji(XmlWriter w)
    {
      w.WriteElementString("p", "My Vocabulary:");
      // Maps each character to every vocab writing that contains it, so a writing appears once
      // under each of its characters.
      Dictionary<char, List<string>> map=new Dictionary<char,List<string>>();
      dict.WithWritingsInVocabList(null, delegate(string writing, int wid) {
        foreach (char c in writing)
        {
          if (!map.ContainsKey(c))
            map.Add(c, new List<string>());
          map[c].Add(writing);
        }
      }
      );
      if (map.Keys.Count==0)
      {
        w.WriteElementString("p", "You have no vocab items. To add vocab items, lookup words and click the \"add to vocab\" link");
        return;
      }
      foreach (char c in map.Keys)
      {
        w.WriteElementString("br", null);
        
      }
    }

    private void CreateVocabList(XmlWriter w)
    {
      // The language combo decides which dictionary's vocab list is shown.
      if ((string)lookupLanguage.SelectedItem == "Chinese")
      {
        w.WriteElementString("p", "My Vocabulary:");
        List<CDictionary.VocabEntry> vocabEntries=cdict.readAll<CDictionary.VocabEntry>();
        if (vocabEntries.Count==0)
        {
          w.WriteElementString("p", "You have no vocab items. To add vocab items, lookup words and click the \"add to vocab\" link");
          return;
        }
        foreach (CDictionary.VocabEntry entry in vocabEntries)
        {
        // words[0] supplies the writing and pronunciation shown for each saved Chinese word.
        List<CDictionary.Words> words = cdict.readAllByID<CDictionary.Words>((int)entry.id);
        w.WriteElementString("p", null);
        w.WriteElementString("b", words[0].writing);
        w.WriteElementString("br", null);
        WriteVocabEntryAddRemove_Chinese(w, (int)entry.id);
        w.WriteElementString("br", null);
        w.WriteElementString("i", words[0].pronunciation);
        cdict.withByID<CDictionary.WordMeaning>((int)entry.id, delegate(CDictionary.WordMeaning wm)
        {
          w.WriteElementString("br", null);
          w.WriteString(wm.meaning);
        }
          );
        w.WriteElementString("br", null);
        }
      }
      else
      {
        w.WriteElementString("p", "My Vocabulary:");
        List<JDictionary.VocabEntry> vocabEntries=dict.readAll<JDictionary.VocabEntry>();
        if (vocabEntries.Count==0)
        {
          w.WriteElementString("p", "You have no vocab items. To add vocab items, lookup words and click the \"add to vocab\" link");
          return;
        }
        
        // Four entries or fewer get full definitions; from five entries on, each gets a one-line
        // index link.
        if (vocabEntries.Count < 5)
        {
          // show full details for small number of entries
          foreach (JDictionary.VocabEntry entry in vocabEntries)
          {
            CreateDetailedEntryDefinition(w, (int)entry.id);
          }
        }
        else
        {
          // show index's of larger number of entries
          foreach (JDictionary.VocabEntry entry in vocabEntries)
          {
            WriteIndexEntry(w, (int)entry.id, null, null);
            w.WriteElementString("br", null);
          }
        }
      }
    }
    
    private void WriteVocabEntryAddRemove_Chinese(XmlWriter w, int entry_id)
    {
      bool isInVocab=false;
      // The callback runs only when a vocab row exists for this id, so the flag shows membership
      // and picks the link text.
      cdict.withByID<CDictionary.VocabEntry>(entry_id, delegate(CDictionary.VocabEntry vocabentry) {
        isInVocab = true;
      }
      );
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.CVocabEntryAddRemove("+entry_id+")");
      if (isInVocab)
        w.WriteString("remove from vocab");
      else
        w.WriteString("add to vocab");
      w.WriteEndElement();
      
    }
    
    private void WriteVocabEntryAddRemove(XmlWriter w, int entry_id)
    {
      bool isInVocab=false;
      dict.withByID<JDictionary.VocabEntry>(entry_id, delegate(JDictionary.VocabEntry vocabentry) {
        isInVocab = true;
      }
      );
      w.WriteStartElement("a");
      w.WriteAttributeString("href", "javascript:window.external.VocabEntryAddRemove("+entry_id+")");
      if (isInVocab)
        w.WriteString("remove from vocab");
      else
        w.WriteString("add to vocab");
      w.WriteEndElement();
      
    }

    /// <summary>
    /// Toggles the word's vocab membership, then replays the current history item without recording
    /// it, so the link text updates in place.
    /// </summary>
    public void CVocabEntryAddRemove(int entry_id)
    {
      List<CDictionary.VocabEntry> vocabEntries=cdict.readAllByID<CDictionary.VocabEntry>(entry_id);
      // Only the first matching row is removed when the word is already saved.
      if (vocabEntries.Count > 0)
      {
        // already in vocab - remove vocab entry
        cdict.remove(vocabEntries[0], false, false);
      }
      else
      {
        CDictionary.VocabEntry vocabentry=new CDictionary.VocabEntry();
        vocabentry.id=entry_id;
        cdict.insert(vocabentry, false, false);
      }
      // refresh
      goWithoutHistory(historyPos);
    }

    /// <summary>
    /// The same toggle as the Chinese version, applied to the Japanese dictionary's vocab rows.
    /// </summary>
    public void VocabEntryAddRemove(int entry_id)
    {
      List<JDictionary.VocabEntry> vocabEntries=dict.readAllByID<JDictionary.VocabEntry>(entry_id);
      if (vocabEntries.Count > 0)
      {
        // already in vocab - remove vocab entry
        dict.remove(vocabEntries[0], false, false);
      }
      else
      {
        JDictionary.VocabEntry vocabentry=new JDictionary.VocabEntry();
        vocabentry.id=entry_id;
        dict.insert(vocabentry, false, false);
      }
      // refresh
      goWithoutHistory(historyPos);
    }
    
    // menu methods

    private void linkAbout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      setDocumentText(delegate {
        // The path is relative, so it resolves against the process's current directory.
        return System.IO.File.ReadAllText("AboutJapaneseTool.html");
        }
      );
    }

    private void linkMyVocabList_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Goes through Lookup, so the vocab page gets a history entry like a link click.
      Lookup("VocabList", "");
    }

    private void linkCheckUpdates_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      if (UserPreferences.ShouldUploadWhenChecking())
      {
        // Unlike at startup, this sync runs on the UI thread before the version check.
        dict.sync();
      }
      checkNewVersion(false);
    }

    protected override void Dispose(bool disposing)
    {
      // components holds designer-created resources; it is disposed only on explicit disposal.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The combo Items strings set here are the exact values relookup and Lookup compare against.
    /// The change events wired here drive history recording and lookups.
    /// </summary>
    private void InitializeComponent()
    {
      this.lookupTextBox = new System.Windows.Forms.TextBox();
      this.webBrowser1 = new System.Windows.Forms.WebBrowser();
      this.lookupModeMenu = new System.Windows.Forms.ComboBox();
      this.BackButton = new System.Windows.Forms.Button();
      this.ForwardButton = new System.Windows.Forms.Button();
      this.linkAbout = new System.Windows.Forms.LinkLabel();
      this.linkMyVocabList = new System.Windows.Forms.LinkLabel();
      this.linkCheckUpdates = new System.Windows.Forms.LinkLabel();
      this.lookupLanguage = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // lookupTextBox
      // 
      this.lookupTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lookupTextBox.Font = new System.Drawing.Font("Lucida Sans Unicode", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lookupTextBox.Location = new System.Drawing.Point(229, 12);
      this.lookupTextBox.Name = "lookupTextBox";
      this.lookupTextBox.Size = new System.Drawing.Size(171, 27);
      this.lookupTextBox.TabIndex = 2;
      this.lookupTextBox.TextChanged += new System.EventHandler(this.lookupTextChanged);
      // 
      // webBrowser1
      // 
      this.webBrowser1.AllowWebBrowserDrop = false;
      this.webBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
      this.webBrowser1.Location = new System.Drawing.Point(13, 60);
      this.webBrowser1.Name = "webBrowser1";
      this.webBrowser1.Size = new System.Drawing.Size(387, 342);
      this.webBrowser1.TabIndex = 7;
      // 
      // lookupModeMenu
      // 
      this.lookupModeMenu.FormattingEnabled = true;
      this.lookupModeMenu.Items.AddRange(new object[] {
            "Normal",
            "Sound",
            "Sentence"});
      this.lookupModeMenu.Location = new System.Drawing.Point(147, 12);
      this.lookupModeMenu.Name = "lookupModeMenu";
      this.lookupModeMenu.Size = new System.Drawing.Size(76, 21);
      this.lookupModeMenu.TabIndex = 4;
      this.lookupModeMenu.SelectedIndexChanged += new System.EventHandler(this.lookupModeChanged);
      // 
      // BackButton
      // 
      this.BackButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.BackButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.BackButton.Location = new System.Drawing.Point(15, 12);
      this.BackButton.Name = "BackButton";
      this.BackButton.Size = new System.Drawing.Size(23, 22);
      this.BackButton.TabIndex = 8;
      this.BackButton.Text = "<";
      this.BackButton.UseVisualStyleBackColor = true;
      this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
      // 
      // ForwardButton
      // 
      this.ForwardButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.ForwardButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ForwardButton.Location = new System.Drawing.Point(44, 12);
      this.ForwardButton.Name = "ForwardButton";
      this.ForwardButton.Size = new System.Drawing.Size(23, 22);
      this.ForwardButton.TabIndex = 9;
      this.ForwardButton.Text = ">";
      this.ForwardButton.UseVisualStyleBackColor = true;
      this.ForwardButton.Click += new System.EventHandler(this.ForwardButton_Click);
      // 
      // linkAbout
      // 
      this.linkAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.linkAbout.AutoSize = true;
      this.linkAbout.Location = new System.Drawing.Point(13, 409);
      this.linkAbout.Name = "linkAbout";
      this.linkAbout.Size = new System.Drawing.Size(211, 13);
      this.linkAbout.TabIndex = 10;
      this.linkAbout.TabStop = true;
      this.linkAbout.Text = "About Kanora Software's Japanese Tool";
      this.linkAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAbout_LinkClicked);
      // 
      // linkMyVocabList
      // 
      this.linkMyVocabList.AutoSize = true;
      this.linkMyVocabList.Location = new System.Drawing.Point(13, 41);
      this.linkMyVocabList.Name = "linkMyVocabList";
      this.linkMyVocabList.Size = new System.Drawing.Size(74, 13);
      this.linkMyVocabList.TabIndex = 11;
      this.linkMyVocabList.TabStop = true;
      this.linkMyVocabList.Text = "My Vocab List";
      this.linkMyVocabList.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkMyVocabList_LinkClicked);
      // 
      // linkCheckUpdates
      // 
      this.linkCheckUpdates.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.linkCheckUpdates.AutoSize = true;
      this.linkCheckUpdates.Location = new System.Drawing.Point(305, 41);
      this.linkCheckUpdates.Name = "linkCheckUpdates";
      this.linkCheckUpdates.Size = new System.Drawing.Size(96, 13);
      this.linkCheckUpdates.TabIndex = 12;
      this.linkCheckUpdates.TabStop = true;
      this.linkCheckUpdates.Text = "Check for Updates";
      this.linkCheckUpdates.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCheckUpdates_LinkClicked);
      // 
      // lookupLanguage
      // 
      this.lookupLanguage.FormattingEnabled = true;
      this.lookupLanguage.Items.AddRange(new object[] {
            "Japanese",
            "Chinese"});
      this.lookupLanguage.Location = new System.Drawing.Point(73, 12);
      this.lookupLanguage.Name = "lookupLanguage";
      this.lookupLanguage.Size = new System.Drawing.Size(68, 21);
      this.lookupLanguage.TabIndex = 13;
      this.lookupLanguage.SelectedIndexChanged += new System.EventHandler(this.lookupLanguageChanged);
      // 
      // LookupForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(413, 432);
      this.Controls.Add(this.lookupLanguage);
      this.Controls.Add(this.linkCheckUpdates);
      this.Controls.Add(this.linkMyVocabList);
      this.Controls.Add(this.linkAbout);
      this.Controls.Add(this.ForwardButton);
      this.Controls.Add(this.BackButton);
      this.Controls.Add(this.lookupModeMenu);
      this.Controls.Add(this.webBrowser1);
      this.Controls.Add(this.lookupTextBox);
      this.Name = "LookupForm";
      this.Text = "Japanese Lookup";
      this.Shown += new System.EventHandler(this.LookupForm_Shown);
      this.Load += new System.EventHandler(this.LookupForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
