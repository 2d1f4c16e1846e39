/*
 * Runs the network preferences dialog, the update check and contribution uploads, each test from
 * Home.Reset. Server answers on a local port and records what it is sent in Lines, one entry per
 * request. Ask runs the program's question on its own thread while the test answers the dialog.
 * MessageBoxText reads and closes each message, so the next check can show its own.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    /// <summary>
    /// Update preferences, the update check and uploads, against the server stand-in.
    /// </summary>
    [TestFixture]
    public class UpdateTests
    {
        /// <summary>
        /// Asks as the program asks at start, and answers the dialog with choose.
        /// </summary>
        static bool Ask(Action<NetPreferencesForm> choose)
        {
            // ShouldAutocheck shows a modal dialog and blocks its caller, so it runs on an STA
            // thread, as WinForms needs. The test thread waits for the form, answers it through
            // Home.On and joins. Only after Join is result read.
            bool result = false;
            Thread thread = new Thread(() => result = UserPreferences.ShouldAutocheck());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            NetPreferencesForm form = Home.WaitForForm<NetPreferencesForm>();
            Home.On(form, () => choose(form));
            thread.Join();
            return result;
        }

        static void Set(Form form, string box, bool value)
        {
            Control c = Home.Find(form, box);
            // Sets Checked by reflection, so the same call serves any control with that property.
            c.GetType().GetProperty("Checked").SetValue(c, value, null);
        }

        static string MessageBoxText()
        {
            // Reads the text from the box's field, then closes the box so it does not stay open
            // for the next message.
            Form box = Home.WaitForForm("MessageBoxForm");
            string text = (string)Home.Field(box, "msgbox_text");
            Home.On(box, box.Close);
            return text;
        }

        [Test]
        public void PreferenceChoicesAreStored()
        {
            Home.Reset();
            // Check once returns true and stores 0 for update checks and 1 for uploads.
            Assert.IsTrue(Ask(f => { Set(f, "agreeBox", false); Home.Press(f, "checkOnceButton"); }));
            Assert.AreEqual(0, Home.Preference("checkForUpdates"));
            Assert.AreEqual(1, Home.Preference("uploadContributions"));
            Assert.IsFalse(Ask(f => { Set(f, "agreeBox", false); Home.Press(f, "skipOnceButton"); }));
            // With both turned off and OK pressed, the stored values are -1 and 0.
            Assert.IsFalse(Ask(f => { Set(f, "agreeBox", false); Set(f, "autocheckOffBox", true); Set(f, "uploadOffBox", true); Home.Press(f, "okButton"); }));
            Assert.AreEqual(-1, Home.Preference("checkForUpdates"));
            Assert.AreEqual(0, Home.Preference("uploadContributions"));
            // The stored choice now answers at once; were the dialog shown, nobody would answer it
            // and the call would block.
            Assert.IsFalse(UserPreferences.ShouldAutocheck(), "asked no more");
        }

        [Test]
        public void FirstStartAsksThenFindsANewerVersion()
        {
            Home.Reset();
            using (new Server("01030000"))
            {
                App app = App.Start(false);
                // App.Start(false) is used here, where the start itself shows the preferences
                // dialog.
                NetPreferencesForm form = Home.WaitForForm<NetPreferencesForm>();
                string agreement = null;
                // Reads the agreement text before OK closes the form.
                Home.On(form, delegate { agreement = Home.Find(form, "textBox1").Text; Home.Press(form, "okButton"); });
                StringAssert.Contains("anonymous id", agreement);
                // OK stores 1 and 1, and the check that follows brings up the update form.
                Home.WaitForForm<UpdateAvailableForm>();
                Assert.AreEqual(1, Home.Preference("checkForUpdates"));
                Assert.AreEqual(1, Home.Preference("uploadContributions"));
                app.Stop();

                app = App.Start();
                // The second start, with preferences stored, does not ask again.
                Assert.IsFalse(Application.OpenForms.Cast<Form>().Any(f => f is NetPreferencesForm));
                app.Stop();
            }
        }

        [Test]
        public void CheckForUpdatesLinkSaysWhenThereIsNothingNewOrNoServer()
        {
            Home.Reset();
            UserPreferences.SetNetworkPreferences(1, 0);
            using (Server server = new Server("01020000"))
            {
                App app = App.Start();
                // With updates on and uploads off, only the main window is open after the start.
                Assert.AreEqual(1, Application.OpenForms.Count, "nothing said at start");
                app.Press("linkCheckUpdates_LinkClicked", false);
                Assert.AreEqual("No updates are available at this time", MessageBoxText());
                // A server answering with this string turns the check into the could-not-check
                // message.
                using (new Server("nothex"))
                {
                    app.Press("linkCheckUpdates_LinkClicked", false);
                    StringAssert.StartsWith("Could not check for new versions at this time: ", MessageBoxText());
                }
                // With the proxy set to a port 100 above the server's, the check again ends in the
                // could-not-check message.
                Server.UseAsProxy(server.Port + 100);
                app.Press("linkCheckUpdates_LinkClicked", false);
                StringAssert.StartsWith("Could not check for new versions at this time: ", MessageBoxText());
                app.Stop();
            }
        }

        [Test]
        public void ContributionsMarkedForUploadAreSentOnce()
        {
            Home.Reset();
            UserPreferences.SetNetworkPreferences(1, 1);
            using (Server server = new Server("01020000"))
            {
                // An example marked for upload, stored before the start, is sent at the start as
                // the first line.
                JDictionary.Load().AddExample(4, "sent at start", true);
                App app = App.Start();
                Home.WaitFor(() => server.Lines.Length == 1, "the upload at start");
                StringAssert.Contains("table=example", server.Lines[0]);
                StringAssert.Contains("add_text=sent at start", server.Lines[0]);

                app.Follow("javascript:window.external.AddTextToSense('5','info')");
                AddTextForm form = Home.WaitForForm<AddTextForm>();
                Home.On(form, delegate { Home.Find(form, "textBox").Text = "sent by the link"; Home.Press(form, "okButton"); });
                // This note is added with false, so it stays local and is never sent.
                app.Do(() => ((JDictionary)Home.Field(app.Form, "dict")).AddNote(5, "kept here", false));
                app.Follow("javascript:window.external.AddXRefToSense('5')");
                AddXrefForm xref = Home.WaitForForm<AddXrefForm>();
                Home.On(xref, delegate
                {
                    Home.Find(xref, "wordBox").Text = "みず";
                    Home.Press(xref, "findButton");
                    ((ListBox)Home.Find(xref, "senseList")).SelectedIndex = 0;
                    Home.Press(xref, "okButton");
                });

                app.Press("linkCheckUpdates_LinkClicked", false);
                MessageBoxText();
                // Four lines: the example sent at the start, the linked note and two xref lines.
                // The local note is not among them.
                Assert.AreEqual(4, server.Lines.Length);
                Assert.AreEqual(1, server.Lines.Count(l => l.Contains("table=info") && l.Contains("add_text=sent by the link")));
                Assert.AreEqual(2, server.Lines.Count(l => l.Contains("table=xref")));
                string file = System.IO.Path.Combine(Home.UserFolder, "JapaneseDictionary.mdb");
                // Exactly one note row is marked synced, and none is synced without being marked
                // for upload.
                Assert.AreEqual(1, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_info WHERE synced"));
                Assert.AreEqual(0, Home.Scalar(file, "SELECT COUNT(*) FROM changelog_sense_info WHERE NOT sync AND synced"));

                app.Press("linkCheckUpdates_LinkClicked", false);
                MessageBoxText();
                // A second check finds nothing left to send.
                Assert.AreEqual(4, server.Lines.Length, "nothing sent twice");
                app.Stop();
            }
        }
    }
}
