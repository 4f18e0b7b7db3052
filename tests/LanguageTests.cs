using System;
using System.IO;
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
        var lang = Controls.lang;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(root, "Data"));
        try
        {
            string camera = Language.ReadSentence(10, false);
            Directory.SetCurrentDirectory(root);
            Language.SaveLanguage();
            File.Move(Path.Combine(root, "rus.ln"), Path.Combine(root, "lang", "rus.ln"));
            Assert.Null(LanguageFile.LoadLanguage(LanguageType.English));
            var table = LanguageFile.LoadLanguage(LanguageType.Russian);
            Assert.Equal(camera, table[10][0]);
            Assert.Equal(3, table[278].Count);
            Assert.Contains("\n", table[240][0]);
            Language.SetLanguage(LanguageType.Russian);
            Assert.Equal(camera, Language.ReadSentence(10, false));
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
}
