/*
 * Tests of LanguageManager's current and pending language, its friendly-name mapping and the
 * embedded resource texts. The first test changes the pending language and sets it back in a
 * finally block, so the restart flag ends cleared for later tests.
 */
using System.Globalization;
using MCLocalization;
using MCLocalization.Resources;
using Xunit;

namespace MCManager.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void StoredLanguageDefaultsToEnglishAndANewChoiceAsksForARestart()
        {
            string current = LanguageManager.GetCurrentLanguage();
            Assert.False(string.IsNullOrEmpty(current));
            Assert.False(LanguageManager.MustRestartApplication());
            // Picking a language other than the current one makes the choice count as a change,
            // which turns on the restart flag.
            string other = current == "fr" ? "de" : "fr";
            try
            {
                LanguageManager.SetNewLanguage(other);
                Assert.Equal(other, LanguageManager.GetNewLanguage());
                Assert.True(LanguageManager.MustRestartApplication());
                Assert.Equal(current, LanguageManager.GetCurrentLanguage());
            }
            finally
            {
                // Setting the pending language back to the current one clears the restart flag
                // again, even when an assertion above fails.
                LanguageManager.SetNewLanguage(current);
            }
            Assert.False(LanguageManager.MustRestartApplication());
        }

        [Fact]
        public void FriendlyNamesMapBothWays()
        {
            // The unknown code "xx" gets no name, so five codes give four names in the order
            // given.
            var names = LanguageManager.GetFriendlyLanguageNameList(new System.Collections.Generic.List<string> { "en", "fr", "de", "es", "xx" });
            Assert.Equal(new[] { "English", "Français", "Deutsch", "Español" }, names);
            Assert.Equal("es", LanguageManager.GetNonFriendlyLanguageName("Español"));
            // A name that matches no language maps back to "en".
            Assert.Equal("en", LanguageManager.GetNonFriendlyLanguageName("Klingon"));
        }

        [Fact]
        public void LocalizedTextsComeFromTheEmbeddedResources()
        {
            // The invariant culture makes the assertions read the neutral texts whatever the
            // machine's culture is.
            ResourceTexts.Culture = CultureInfo.InvariantCulture;
            Assert.Equal("Setup Tools v2", ResourceTexts.AboutWindowHeaderText);
            Assert.Equal("Estimate from Position", ResourceTexts.VelocityFeedbacksEstimateFromPosition);
            Assert.Equal("Step & Direction", ResourceTexts.CommandSourcesStepAndDirection);
        }
    }
}
