/*
 * Calls the program's rule classes directly, without the window: undoing conjugation, listing
 * spellings that sound alike, and telling Japanese and kanji text apart. Deconjugate feeds a
 * string through ReverseConjugator and hands back every dictionary form it reaches.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace JapaneseTool.Tests
{
    [TestFixture]
    public class RulesTests
    {
        /// <summary>
        /// Fills a FormSet with s, runs conjugate over it and lists its results. CollectionAssert
        /// compares each result with a newly built Form, so a Form matches by equality and not by
        /// reference.
        /// </summary>
        static List<ReverseConjugator.Form> Deconjugate(string s)
        {
            ReverseConjugator.FormSet forms = new ReverseConjugator.FormSet(s);
            ReverseConjugator.conjugate(forms);
            return forms.GetResults().ToList();
        }

        [Test]
        public void DeconjugatesVerbsAndAdjectivesToTheirDictionaryForms()
        {
            CollectionAssert.Contains(Deconjugate("食べました"), new ReverseConjugator.Form(ReverseConjugator.POS.RUVERB, "食べる"));
            CollectionAssert.Contains(Deconjugate("飲みました"), new ReverseConjugator.Form(ReverseConjugator.POS.UMVERB, "飲む"));
            CollectionAssert.Contains(Deconjugate("飲まない"), new ReverseConjugator.Form(ReverseConjugator.POS.UMVERB, "飲む"));
            CollectionAssert.Contains(Deconjugate("冷たかった"), new ReverseConjugator.Form(ReverseConjugator.POS.IADJ, "冷たい"));
            // The whole input is the suffix of the rule.
            CollectionAssert.Contains(Deconjugate("した"), new ReverseConjugator.Form(ReverseConjugator.POS.UNSPECIFIED, "する"));
            // The part of speech comes with the form: 食べました is no Godan verb.
            CollectionAssert.DoesNotContain(Deconjugate("食べました"), new ReverseConjugator.Form(ReverseConjugator.POS.URVERB, "食べる"));
        }

        [Test]
        public void HonorificPrefixIsStripped()
        {
            // The お prefix goes before the rules run, so お帰りました reaches 帰る.
            CollectionAssert.Contains(Deconjugate("お帰りました"), new ReverseConjugator.Form(ReverseConjugator.POS.URVERB, "帰る"));
        }

        [Test]
        public void SoundsLikeYieldsAlikeSpellingsNearestFirst()
        {
            // Collects each spelling with its distance.
            List<KeyValuePair<string, int>> seen = new List<KeyValuePair<string, int>>();
            SoundsLike soundsLike = new SoundsLike();
            // The first run, whose callback answers true, goes before the collecting run on the
            // same object, so the checks below also cover a SoundsLike already used once.
            soundsLike.Iterate("かいる", (s, distance) => true);
            soundsLike.Iterate("かいる", delegate(string s, int distance)
            {
                seen.Add(new KeyValuePair<string, int>(s, distance));
                // The collector returns distance > 2 for each spelling it is given.
                return distance > 2;
            });
            // The input itself comes first at distance 0; かえる and がいる differ by one sound each,
            // and がえる by two.
            Assert.AreEqual(new KeyValuePair<string, int>("かいる", 0), seen[0]);
            CollectionAssert.Contains(seen, new KeyValuePair<string, int>("かえる", 1));
            CollectionAssert.Contains(seen, new KeyValuePair<string, int>("がいる", 1));
            CollectionAssert.Contains(seen, new KeyValuePair<string, int>("がえる", 2));
            CollectionAssert.IsOrdered(seen.Select(p => p.Value).ToList());
            Assert.AreEqual(seen.Count, seen.Select(p => p.Key).Distinct().Count(), "each spelling once");
        }

        [Test]
        public void CharacterSets()
        {
            Assert.IsTrue(CharacterSetHelper.ContainsKanji("食べる"));
            Assert.IsFalse(CharacterSetHelper.ContainsKanji("たべる tea"));
            Assert.IsTrue(CharacterSetHelper.ContainsJapanese("食べる"));
            Assert.IsTrue(CharacterSetHelper.ContainsJapanese("カタカナ"));
            // Kanji with Latin text does not count as Japanese, while katakana alone does.
            Assert.IsFalse(CharacterSetHelper.ContainsJapanese("水 water"));
        }
    }
}
