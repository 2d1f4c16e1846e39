/*
 * Copies text into the X clipboard with xclip while the main window runs, then polls the lookup
 * box until the window has picked the text up. The first copy checks that the page shows the
 * dictionary gloss. The second checks that a longer copy is cut to its first 16 characters.
 */
using System.Diagnostics;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    /// <summary>
    /// Text copied in another program is looked up, through the clipboard viewer stand-in.
    /// </summary>
    [TestFixture]
    public class ClipboardTests
    {
        static void Copy(string text)
        {
            Process xclip = Process.Start(new ProcessStartInfo("xclip", "-selection clipboard") { UseShellExecute = false, RedirectStandardInput = true });
            xclip.StandardInput.Write(text);
            // Closing standard input marks the end of the text, so xclip stops reading and takes
            // the clipboard.
            xclip.StandardInput.Close();
            xclip.WaitForExit();
        }

        [Test]
        public void CopiedTextIsLookedUpCutToSixteenCharacters()
        {
            Home.Reset();
            UserPreferences.SetNetworkPreferences(-1, 0);
            App app = App.Start();
            try
            {
                Copy("食べました");
                Home.WaitFor(() => "食べました".Equals(app.Read("lookupTextBox", "Text")), "the copied text");
                StringAssert.Contains("to eat", app.Page);

                Copy("日本のお茶を飲みました。とても冷たい水です。");
                // The 16 characters are 日本のお茶を飲みました。 (12, counting the full stop) plus とても冷 (4).
                // The rest of the sentence is dropped.
                Home.WaitFor(() => "日本のお茶を飲みました。とても冷".Equals(app.Read("lookupTextBox", "Text")), "the first 16 characters");
            }
            finally
            {
                app.Stop();
            }
        }
    }
}
