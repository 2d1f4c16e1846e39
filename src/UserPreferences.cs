/*
 * Keeps network preferences and a generated user ID as values under one key in the current user's
 * registry. A stored update-check value of 0 means undecided, so ShouldAutocheck asks through a
 * dialog.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;

namespace JapaneseTool {
	class UserPreferences {
		private const string key = @"HKEY_CURRENT_USER\Software\Sample Publisher\Japanese Tool";
		private const string checkForUpdatesName = "checkForUpdates";
		private const string uploadContributionsName = "uploadContributions";
		private const string useridName = "uniqueid";
		
		public static bool ShouldAutocheck() {
			int defaultCheckForUpdatesVal = 0;
			int ans;
			try {
				// If the value is missing, GetValue returns null and unboxing it throws, so the
				// catch falls back to 0.
				ans = (int)Registry.GetValue(key, checkForUpdatesName, defaultCheckForUpdatesVal);
			} catch (Exception) {
				ans = defaultCheckForUpdatesVal;
			}
			if(ans==0) {
				NetPreferencesForm npf = new NetPreferencesForm();
				npf.ShowDialog();
				return npf.canCheckThisTime;
			} else {
				// 1 means check; any other nonzero value means don't.
				return (ans==1);
			}
		}
		
		public static bool ShouldUploadWhenChecking() {
			int defaultAnswer = 0;
			// The ?? covers a missing key, for which GetValue returns null.
			int ans = (int)(Registry.GetValue(key, uploadContributionsName, defaultAnswer) ?? defaultAnswer);
			return (ans!=0);
		}
		
		public static void SetNetworkPreferences(int checkForUpdates, int uploadContributions) {
			Registry.SetValue(key, checkForUpdatesName, checkForUpdates);
			Registry.SetValue(key, uploadContributionsName, uploadContributions);
		}
		
		public static string GetUserID() {
			string defaultValue = "none";
			string ans;
			try {
				ans = (string)Registry.GetValue(key, useridName, defaultValue);
			} catch(Exception) {
				ans = defaultValue;
			}
			// A missing ID or the placeholder "none" triggers a new one: two random non-negative
			// ints in hex, joined and saved.
			if(ans == null || ans.Equals(defaultValue)) {
				Random r = new Random();
				ans = r.Next().ToString("x");
				ans = ans + r.Next().ToString("x");
				Registry.SetValue(key, useridName, ans);
			}
			return ans;
		}
	}
}
