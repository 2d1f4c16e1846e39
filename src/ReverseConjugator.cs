/*
 * Works backwards from an inflected Japanese word to candidate dictionary forms, each tagged with
 * a part of speech. A FormSet starts from the input as an UNSPECIFIED form. conjugate first adds
 * copies without a leading honorific prefix. It then runs every newly found form through a shared
 * ConjugationTable, round after round, until a round finds nothing new. The table keeps one
 * reversed-suffix trie per source part of speech, so a lookup walks the word from its last
 * character and fires every rule whose suffix matches. Every candidate produced, including the
 * input, ends up in FormSet.Results.
 */
using System.Collections.Generic;

namespace JapaneseTool {
	public class ReverseConjugator {
		/// <summary>
		/// Built once when the class is first used and shared by all calls; conjugation only reads
		/// it.
		/// </summary>
		static ConjugationTable ctable = buildConjugationTable();
		
		public static void conjugate(FormSet s) {
			// Must run before _conjugate, because the stripped forms join the input in the first
			// round's queue and are de-conjugated the same way.
			AddNonHonorificEquivalents(s);
			_conjugate(s);
		}
		
		private static void AddNonHonorificEquivalents(FormSet s) {
			List<Form> additions = new List<Form>();
			// Matches are gathered in a separate list first, since adding to the set while
			// enumerating Results would change the dictionary being iterated.
			foreach(Form r in s.Results) {
				if(r.s.StartsWith("お") || r.s.StartsWith("ご") || r.s.StartsWith("御")) {
					// Drops only the first character and keeps the part of speech, e.g. "お読み"
					// becomes "読み" as UNSPECIFIED.
					additions.Add(new Form(r.pos, r.s.Substring(1, r.s.Length-1)));
				}
			}
			foreach(Form f in additions) {
				// FormSet.Add uses Dictionary.Add, so it throws ArgumentException if the stripped
				// form is already in the set.
				s.Add(f);
			}
		}
		
		private static void _conjugate(FormSet s) {
			// Each pass expands only the forms found in the previous pass; Receive skips anything
			// already seen, so the loop stops once a pass yields no unseen form.
			while(s.nextIteration()) {
				foreach(Form f in s.CurrentForms) {
					ctable.applyRules(f.s, f.pos, s.Receive);
				}
			}
		}
		
		/// <summary>
		/// Each rule reads as: a form of this POS ending in this suffix becomes the same stem plus
		/// the replacement, with the target POS. Later, more specific entries and earlier ones can
		/// both match the same word; every match is emitted.
		/// </summary>
		public static ConjugationTable buildConjugationTable() {
			var ctable = new ConjugationTable();
			ctable.addRule(POS.UNSPECIFIED, "な", "", POS.NANOMINAL);
			
			ctable.addRule(POS.UNSPECIFIED, "かろう", "い", POS.IADJ);
			ctable.addRule(POS.UNSPECIFIED, "ければ", "い", POS.IADJ);
			ctable.addRule(POS.UNSPECIFIED, "かったら", "い", POS.IADJ);
			ctable.addRule(POS.UNSPECIFIED, "かった", "い", POS.IADJ);
			ctable.addRule(POS.UNSPECIFIED, "くて", "い", POS.IADJ);
			ctable.addRule(POS.UNSPECIFIED, "く", "い", POS.IADJ);
			
			ctable.addRule(POS.UNSPECIFIED, new string[] {"ます", "ました", "ましたら", "まして", "ません", "ましょう"}, "る", POS.RUVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"きます", "きました", "きましたら", "きまして", "きません", "きましょう"}, "く", POS.UKVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"ぎます", "ぎました", "ぎましたら", "ぎまして", "ぎません", "ぎましょう"}, "ぐ", POS.UGVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"びます", "びました", "びましたら", "びまして", "びません", "びましょう"}, "ぶ", POS.UBVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"みます", "みました", "みましたら", "みまして", "みません", "みましょう"}, "む", POS.UMVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"にます", "にました", "にましたら", "にまして", "にません", "にましょう"}, "ぬ", POS.UNVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"します", "しました", "しましたら", "しまして", "しません", "しましょう"}, "す", POS.USVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"します", "しました", "しましたら", "しまして", "しません", "しましょう", "した", "したら", "したり", "すれば", "させる", "される", "させられる"}, "する", POS.UNSPECIFIED);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"ります", "りました", "りましたら", "りまして", "りません", "りましょう"}, "る", POS.URVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"ちます", "ちました", "ちましたら", "ちまして", "ちません", "ちましょう"}, "つ", POS.UTVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"います", "いました", "いましたら", "いまして", "いません", "いましょう"}, "う", POS.UVERB);
			
			// The empty suffix is stored at the trie root, so every UNSPECIFIED form also yields
			// itself plus "る" as a RUVERB.
			ctable.addRule(POS.UNSPECIFIED, new string[] {"て", "た", "たら", "たり", "れば", "よう", "ろ", "ず", ""}, "る", POS.RUVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"いて", "いた", "いたら", "いたり", "けば", "こう", "け", "かず", "き"}, "く", POS.UKVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {"いで", "いだ", "いだら", "いだり", "げば", "ごう", "げ", "がず", "ぎ"}, "ぐ", POS.UGVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "んで", "んだ", "んだら", "んだり", "べば", "ぼう", "べ", "ばず", "び"}, "ぶ", POS.UBVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "んで", "んだ", "んだら", "んだり", "めば", "もう", "め", "まず", "み"}, "む", POS.UMVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "んで", "んだ", "んだら", "んだり", "ねば", "のう", "ね", "なず", "に"}, "ぬ", POS.UNVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "して", "した", "したら", "したり", "せば", "そう", "せ", "さず", "し"}, "す", POS.USVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "って", "った", "ったら", "ったり", "れば", "ろう", "れ", "らず", "り"}, "る", POS.URVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "って", "った", "ったら", "ったり", "てば", "とう", "て", "たず", "ち"}, "つ", POS.UTVERB);
			ctable.addRule(POS.UNSPECIFIED, new string[] {  "って", "った", "ったら", "ったり", "えば", "おう", "え", "わず", "い"}, "う", POS.UVERB);
			
			ctable.addRule(POS.UNSPECIFIED, "いて", "く", POS.UKVERB);
			ctable.addRule(POS.UNSPECIFIED, "いで", "ぐ", POS.UGVERB);
			ctable.addRule(POS.UNSPECIFIED, "んで", "ぶ", POS.UBVERB);
			ctable.addRule(POS.UNSPECIFIED, "んで", "む", POS.UMVERB);
			ctable.addRule(POS.UNSPECIFIED, "んで", "ぬ", POS.UNVERB);
			ctable.addRule(POS.UNSPECIFIED, "して", "す", POS.USVERB);
			ctable.addRule(POS.UNSPECIFIED, "って", "る", POS.URVERB);
			ctable.addRule(POS.UNSPECIFIED, "って", "つ", POS.UTVERB);
			ctable.addRule(POS.UNSPECIFIED, "って", "う", POS.UVERB);
			
			// Negative ない and desiderative たい endings are stepped back to the verb, e.g. "食べたい"
			// matches "たい" and gives "食べる" as RUVERB.
			ctable.addRule(POS.IADJ, "ない", "る", POS.RUVERB);
			ctable.addRule(POS.IADJ, "いたい", "う", POS.UVERB);
			ctable.addRule(POS.IADJ, "ちたい", "つ", POS.UTVERB);
			ctable.addRule(POS.IADJ, "りたい", "る", POS.URVERB);
			ctable.addRule(POS.IADJ, "したい", "す", POS.USVERB);
			ctable.addRule(POS.IADJ, "にたい", "ぬ", POS.UNVERB);
			ctable.addRule(POS.IADJ, "みたい", "む", POS.UMVERB);
			ctable.addRule(POS.IADJ, "びたい", "ぶ", POS.UBVERB);
			ctable.addRule(POS.IADJ, "ぎたい", "ぐ", POS.UGVERB);
			ctable.addRule(POS.IADJ, "きたい", "く", POS.UKVERB);
			ctable.addRule(POS.IADJ, "たい", "る", POS.RUVERB);
			
			// Each pre-suffix is joined with "ない" and paired by index with a replacement and POS,
			// e.g. "か"+"ない" turns "書かない" into "書く" as UKVERB.
			ctable.addRule(POS.IADJ, new string[] {"く", "わ", "た", "ら", "さ", "な", "ま", "ば", "が", "か" }, "ない", new string[] {"い", "う", "つ", "る", "す", "ぬ", "む", "ぶ", "ぐ", "く" }, new POS[] {POS.IADJ, POS.UVERB, POS.UTVERB, POS.URVERB, POS.USVERB, POS.UNVERB, POS.UMVERB, POS.UBVERB, POS.UGVERB, POS.UKVERB});
			ctable.addRule(POS.IADJ, "しない", "する", POS.UNSPECIFIED);
			ctable.addRule(POS.UVERB, "ちゃう", "て", POS.UNSPECIFIED);
			ctable.addRule(POS.UVERB, "じゃう", "で", POS.UNSPECIFIED);
			ctable.addRule(POS.URVERB, "ある", "", POS.UNSPECIFIED);
			
			ctable.addRule(POS.RUVERB, "いる", "", POS.UNSPECIFIED);
			ctable.addRule(POS.RUVERB, new string[] {"られる", "させる", "られる", "させられる" }, "る", POS.RUVERB);
			ctable.addRule(POS.RUVERB, new string[] {"ける", "かせる", "かれる", "かせられる" }, "く", POS.UKVERB);
			ctable.addRule(POS.RUVERB, new string[] {"げる", "がせる", "がれる", "がせられる" }, "ぐ", POS.UGVERB);
			ctable.addRule(POS.RUVERB, new string[] {"べる", "ばせる", "ばれる", "ばせられる" }, "ぶ", POS.UBVERB);
			ctable.addRule(POS.RUVERB, new string[] {"める", "ませる", "まれる", "ませられる" }, "む", POS.UMVERB);
			ctable.addRule(POS.RUVERB, new string[] {"ねる", "なせる", "なれる", "なせられる" }, "ぬ", POS.UNVERB);
			ctable.addRule(POS.RUVERB, new string[] {"せる", "させる", "される", "させられる" }, "す", POS.USVERB);
			ctable.addRule(POS.RUVERB, new string[] {"れる", "らせる", "られる", "らせられる" }, "る", POS.URVERB);
			ctable.addRule(POS.RUVERB, new string[] {"てる", "たせる", "たれる", "たせられる" }, "つ", POS.UTVERB);
			ctable.addRule(POS.RUVERB, new string[] {"える", "わせる", "われる", "わせられる" }, "う", POS.UVERB);
			
			return ctable;
		}
		
		/// <summary>
		/// UNSPECIFIED marks the raw input and forms whose type is not fixed; its rule trie holds
		/// every rule in the table.
		/// </summary>
		public enum POS {
			NANOMINAL, IADJ, UVERB, UTVERB, URVERB, USVERB, UNVERB, UMVERB, UBVERB, UGVERB, UKVERB, RUVERB, UNSPECIFIED
		}
		
		/// <summary>
		/// Equality uses both pos and s, so FormSet dictionaries treat the same text with the same
		/// POS as one entry, while the same text with a different POS stays distinct.
		/// </summary>
		public class Form {
			public POS pos;
			public string s;
			
			public Form(POS pos, string s) {
				this.pos = pos;
				this.s = s;
			}
			
			public override bool Equals(System.Object o) {
				if(this == o)
					return true;
				Form f2 = (Form)o;
				if(!pos.Equals(f2.pos))
					return false;
				if(!s.Equals(f2.s))
					return false;
				return true;
			}
			
			public override int GetHashCode() {
				int hash = pos.GetHashCode();
				// Mixes both fields so that forms differing only in POS usually hash apart; a null
				// s contributes 0.
				hash = 29 * hash + (s!=null ? s.GetHashCode() : 0);
				return hash;
			}

			public override string ToString() {
				return s + " (" + pos + ")";
			}
		}
		
		/// <summary>
		/// Callback through which rules hand back each produced form; conjugation passes
		/// FormSet.Receive here.
		/// </summary>
		public delegate void FormSink(Form form);
		
		public class FormSet {
			/// <summary>
			/// Each dictionary maps a form to itself and serves as a set. activeForms holds the
			/// forms being expanded this round, newForms collects forms found during the round, and
			/// results holds every form seen.
			/// </summary>
			IDictionary<Form, Form> activeForms = new Dictionary<Form, Form>();
			IDictionary<Form, Form> newForms = new Dictionary<Form, Form>();
			IDictionary<Form, Form> results = new Dictionary<Form, Form>();
			
			public ICollection<Form> CurrentForms {
				get { return activeForms.Keys; }
			}
			
			public ICollection<Form> Results {
				get { return results.Keys; }
			}
			
			public FormSet(string original) {
				Form originalForm = new Form(POS.UNSPECIFIED, original);
				results.Add(originalForm, originalForm);
				// Seeding newForms rather than activeForms lets the first nextIteration promote
				// the input into the active round.
				newForms.Add(originalForm, originalForm);
			}
			
			public void Add(Form form) {
				results.Add(form, form);
				newForms.Add(form, form);
			}
			
			public void Receive(Form resultForm) {
				// Already-seen forms are dropped, so several rules producing the same form add it
				// only once and no form is expanded twice.
				if(!results.ContainsKey(resultForm)) {
					results.Add(resultForm, resultForm);
					newForms.Add(resultForm, resultForm);
				}
			}
			
			internal bool nextIteration() {
				// A fresh dictionary is swapped in rather than the old one cleared, so forms
				// received during a round never touch the collection being enumerated through
				// CurrentForms.
				activeForms = newForms;
				newForms = new Dictionary<Form, Form>();
				return activeForms.Count > 0;
			}
			
			public ICollection<Form> GetResults() {
				return results.Keys;
			}
		}
		
		public class ConjugationRule {
			POS srcPOS;
			string srcSuffix;
			POS dstPOS;
			string dstSuffix;
			
			public ConjugationRule(POS srcPOS, string srcSuffix, POS dstPOS, string dstSuffix) {
				this.srcPOS = srcPOS;
				this.srcSuffix = srcSuffix;
				this.dstPOS = dstPOS;
				this.dstSuffix = dstSuffix;
			}
			
			public string Key {
				get { return srcSuffix; }
			}
			
			/// <summary>
			/// Assumes s ends with srcSuffix without checking; applyRules only reaches this rule
			/// after matching those characters. For "読んで" and the rule "んで"→"む", two characters are
			/// cut and "む" appended, giving "読む".
			/// </summary>
			public void apply(string s, FormSink sink) {
				sink(new Form(dstPOS, s.Substring(0, s.Length-srcSuffix.Length) + dstSuffix));
			}
		}
		
		// This 'trie' stores conjugations that can be applied to some string ending, indexed in reverse by the suffix characters.
		public class ConjugationRuleSet {
			/// <summary>
			/// Number of trailing key characters already matched on the path from the root to this
			/// node.
			/// </summary>
			int level;
			IList<ConjugationRule> rules = new List<ConjugationRule>();
			IDictionary<char, ConjugationRuleSet> subsets = new Dictionary<char, ConjugationRuleSet>();
			
			public ConjugationRuleSet() {
				level = 0;
			}
			
			public ConjugationRuleSet(int level) {
				this.level = level;
			}
			
			public void Add(ConjugationRule r) {
				if(r.Key.Length > level) {
					// Takes the key character at distance level from the end. Key "んで" goes from
					// the root via 'で' to level 1, then via 'ん' to level 2, where its length no
					// longer exceeds level, so it is stored there.
					char index = r.Key[r.Key.Length-level-1];
					if(!subsets.ContainsKey(index)) {
						subsets.Add(index, new ConjugationRuleSet(level+1));
					}
					ConjugationRuleSet set = subsets[index];
					set.Add(r);
				} else {
					// A node's own rules therefore all have keys of exactly its level, equal to
					// the characters on its path read back to front.
					rules.Add(r);
				}
			}
			
			public ConjugationRuleSet subset(char c) {
				if(subsets.ContainsKey(c)) {
					return subsets[c];
				} else {
					// null tells applyRules that no key continues with this character, which ends
					// its walk.
					return null;
				}
			}
						
			public void apply(string s, FormSink sink) {
				foreach(ConjugationRule r in rules) {
					r.apply(s, sink);
				}
			}
		}

		public class ConjugationTable {
			/// <summary>
			/// One trie per source POS; a POS with no rules has no entry.
			/// </summary>
			public Dictionary<POS, ConjugationRuleSet> conjugations = new Dictionary<POS, ConjugationRuleSet>();
			
			public void addRule(POS srcPOS, string srcSuffix, string dstSuffix, POS dstPOS) {
				addOneRule(srcPOS, srcSuffix, dstSuffix, dstPOS);
				// Mirroring typed rules under UNSPECIFIED lets the raw input match every rule,
				// while a typed intermediate form only matches rules for its own POS.
				if(srcPOS!=POS.UNSPECIFIED) {
					addOneRule(POS.UNSPECIFIED, srcSuffix, dstSuffix, dstPOS);
				}
			}
			
			private void addOneRule(POS srcPOS, string srcSuffix, string dstSuffix, POS dstPOS) {
				ConjugationRule r = new ConjugationRule(srcPOS, srcSuffix, dstPOS, dstSuffix);
				if(!conjugations.ContainsKey(srcPOS)) {
					conjugations.Add(srcPOS, new ConjugationRuleSet());
				}
				ConjugationRuleSet set = conjugations[srcPOS];
				set.Add(r);
			}
			
			public void addRule(POS srcPOS, string[] srcSuffices, string dstSuffix, POS dstPOS) {
				foreach(string suffix in srcSuffices) {
					addRule(srcPOS, suffix, dstSuffix, dstPOS);
				}
			}
			
			/// <summary>
			/// The three arrays are paired by index; replacementSuffixes and outputPOS need at
			/// least as many entries as originalPresuffixes, or indexing throws.
			/// </summary>
			public void addRule(POS inputPOS, string[] originalPresuffixes, string originalSuffix, string[] replacementSuffixes, POS[] outputPOS) {
				for(int i=0; i<originalPresuffixes.Length; i++) {
					addRule(inputPOS, originalPresuffixes[i]+originalSuffix, replacementSuffixes[i], outputPOS[i]);
				}
			}
			
			/// <summary>
			/// Fires every rule whose suffix ends s, shortest first. For UNSPECIFIED "読んだ", the
			/// root's empty-suffix rule gives "読んだる". Next, 'だ' leads to a node with no rules of
			/// its own. Then 'ん' reaches the "んだ" rules, giving "読ぶ", "読む" and "読ぬ". '読' has no
			/// child, so the walk returns.
			/// </summary>
			public void applyRules(string s, POS pos, FormSink sink) {
				// Find everything which applies to the input POS
				if(!conjugations.ContainsKey(pos)) {
					// A POS with no registered rules yields nothing for that form.
					return;
				}
				ConjugationRuleSet rules = conjugations[pos];
				// go over the input one character at a time, backwards
				for(var i=s.Length-1; i>=0; i--) {
					// exhaust all possible conjugations
					rules.apply(s, sink);
					// see if there are rules for this character
					// if there are, check those rules
					rules = rules.subset(s[i]);
					// if there are not, break
					if(rules == null) {
						// No longer suffix can match.
						return;
					}
				}
				// Rules whose suffix is the whole input.
				rules.apply(s, sink);
			}
		}
	}
}
