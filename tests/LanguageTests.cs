/*
 * The Korean-to-English table against the project's own texts, and the language switch in the
 * script's options dialog.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalvoLor;
using ScriptPortal.Vegas;
using Xunit;

/// <summary>
/// Checks that, once English is chosen, every text the two source folders pass to L.T has an
/// English translation, and drives the sync options dialog through a language switch. The dialog
/// test checks that the dialog refuses to continue without a chosen reference. It also checks that
/// the reference choice, a channel edit and the row labels survive the switch to English. Both
/// tests start from Stand.Reset, so no earlier language file or recorded message carries in.
/// </summary>
public class LanguageTests {
    [Fact]
    public void EveryTextHasAnEnglishTranslation() => HasEnglishForEveryText();

    /// <summary>
    /// CallerFilePath fills here with this file's path at compile time, so root, two folders up, is
    /// the folder holding the Manager and DalvoLor source trees; callers must pass no argument.
    /// </summary>
    static void HasEnglishForEveryText([CallerFilePath] string here = "") {
        Stand.Reset();
        // L.Reload then reads the choice just written, so L.T answers in English.
        File.WriteAllText(Path.Combine(Online.DataDir, "language.txt"), "en");
        L.Reload();
        string root = Path.GetDirectoryName(Path.GetDirectoryName(here));
        // Matches only L.T calls whose one argument is a string literal, allowing escaped
        // characters inside, and Regex.Unescape turns those escapes back into real characters so
        // the texts equal the keys L.T receives at run time.
        var texts = new[] { "Manager", "DalvoLor" }.SelectMany(part => Directory.GetFiles(Path.Combine(root, part, "src"), "*.cs", SearchOption.AllDirectories))
            .SelectMany(file => Regex.Matches(File.ReadAllText(file), "L\\.T\\(\"((?:[^\"\\\\]|\\\\.)*)\"\\)").Cast<Match>()).Select(m => Regex.Unescape(m.Groups[1].Value)).Distinct().ToList();
        // Guards against a wrong root or a broken pattern, which would find few texts and let the
        // next check pass with nothing to test.
        Assert.True(texts.Count > 120);
        // A text that L.T returns unchanged counts as untranslated.
        Assert.DoesNotContain(texts, text => L.T(text) == text);
        // Clears the English choice again so it doesn't reach later tests.
        Stand.Reset();
    }

    [Fact]
    public void OptionsNeedAReferenceAndKeepItThroughALanguageSwitch() => Stand.Ui(() => {
        var events = new List<AudioEvent>();
        // Three rows on tracks 0 to 2 starting at 0, 1 and 2 seconds; the third has no take, so
        // its label ends in "no take".
        for (int i = 0; i < 3; i++) events.Add(new AudioEvent { Track = new Track { Index = i, Name = "cam" + i }, Start = Timecode.FromSeconds(i), ActiveTake = i == 2 ? null : new Take { Name = "take" + i } });
        var options = new SyncOptions(events);
        var grid = Stand.All(options).OfType<DataGridView>().Single();
        // The steps run in Shown because ShowDialog blocks until the dialog closes; the last click
        // closes it with OK.
        options.Shown += delegate {
            var ok = Stand.Find<Button>(options, "싱크 맞추기");
            ok.PerformClick();
            Stand.Until(() => Stand.Messages.Count == 1);
            Assert.Equal("맨 위에서 고정할 기준 오디오를 선택하세요.", Stand.Messages[0]);
            // The combo box without "English" is the reference picker; index 1 marks the second
            // row as the fixed reference.
            Stand.All(options).OfType<ComboBox>().First(box => !box.Items.Contains("English")).SelectedIndex = 1;
            Assert.Equal("★ 기준 (고정)", grid.Rows[1].Cells[0].Value);
            // The third row's channel cell gets "2", read back below as Channel(2) == 1.
            grid.Rows[2].Cells[2].Value = "2";
            Stand.All(options).OfType<ComboBox>().First(box => box.Items.Contains("English")).SelectedItem = "English";
            Assert.True(Stand.Shows(options, "Usually keep channel 1."));
            Assert.Equal("Role", grid.Columns[0].HeaderText);
            Assert.Equal("★ Reference (fixed)", grid.Rows[1].Cells[0].Value);
            // The label counts tracks from 1 (Index 2 shows as Track 3) and gives the start to the
            // millisecond.
            Assert.Equal("Track 3 (cam2) | start 00:00:02.000 | no take", grid.Rows[2].Cells[1].Value);
            ok.PerformClick();
        };
        Assert.Equal(DialogResult.OK, options.ShowDialog());
        Assert.Equal(1, options.ReferenceIndex);
        Assert.Equal("Track 1 (cam0) | start 00:00:00.000 | take0", options.EventLabel(0));
        Assert.Equal(new[] { 0, 0, 1 }, new[] { options.Channel(0), options.Channel(1), options.Channel(2) });
    });
}
