/*
 * Round-trips the language tables that Language and LanguageFile share, reading each table from
 * the lang folder beside the Data folder that GAME_DATA_PATH names. The first test writes the
 * built-in table to disk, reads it back and switches to it. The second test compares every shipped
 * table with the built-in one. Both tests put the environment variable back afterwards, and the
 * first also restores the working directory and Controls.lang, because all of these are
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LanguageTests : TestBase
{
    // The table Language fills is written as rus.ln and read back through LanguageFile's parser.
    [Fact]
    public void WrittenTableReadsBackThroughLanguageFile()
    {
        string root = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "lang"));
        string cwd = Directory.GetCurrentDirectory();
        // SetLanguage changes this static, so it is saved here and restored in finally for the
        // tests that follow.
        var lang = Controls.lang;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(root, "Data"));
        try
        {
            // The phrase is read before any switch, so later reads can be compared with the
            // built-in text.
            string camera = Language.ReadSentence(10, false);
            Directory.SetCurrentDirectory(root);
            // SaveLanguage writes rus.ln into the current directory, which is why the test moves
            // there first and then moves the file into lang.
            Language.SaveLanguage();
            File.Move(Path.Combine(root, "rus.ln"), Path.Combine(root, "lang", "rus.ln"));
            // Only rus.ln exists in this lang folder, so loading English gives null.
            Assert.Null(LanguageFile.LoadLanguage(LanguageType.English));
            var table = LanguageFile.LoadLanguage(LanguageType.Russian);
            Assert.Equal(camera, table[10][0]);
            // Id 278 holds three phrases and id 240 holds a line break, so multi-phrase entries
            // and embedded newlines must both survive the round trip.
            Assert.Equal(3, table[278].Count);
            Assert.Contains("\n", table[240][0]);
            Language.SetLanguage(LanguageType.Russian);
            Assert.Equal(camera, Language.ReadSentence(10, false));
            // An id absent from the table reads as an empty string.
            Assert.Equal(string.Empty, Language.ReadSentence(-5));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            Controls.lang = lang;
            Directory.Delete(root, true);
        }
    }

    // Each table in lang/, read as the game reads it, holds every id of the built-in table with as
    // many phrases.
    [Fact]
    public void EachLanguageFileHoldsTheWholeTable()
    {
        // The private static words field is read through reflection because it is the built-in
        // table the shipped files are checked against.
        var builtIn = (Dictionary<int, List<string>>)typeof(Language).GetField("words", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Data"));
        try
        {
            foreach (var lang in Enum.GetValues<LanguageType>())
                Assert.Equal(builtIn.OrderBy(e => e.Key).Select(e => (e.Key, e.Value.Count)),
                    LanguageFile.LoadLanguage(lang).OrderBy(e => e.Key).Select(e => (e.Key, e.Value.Count)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        }
    }
}
