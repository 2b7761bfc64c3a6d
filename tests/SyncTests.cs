/*
 * The analysis on recordings made by FFmpeg, run through the progress dialog as the script runs it
 * with the installed ffmpeg.exe, and the rules that planning the moves rests on.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>
/// Makes test recordings with FFmpeg from seeded pink noise and runs SyncProgress as a dialog on
/// Stand's UI thread against the installed ffmpeg.exe. Afterwards it reads Results, Error and
/// Cancelled from the dialog; the first file is the reference and the rest are cameras. Also calls
/// the plain helpers directly with small numbers: SyncMath.Find, SyncEngine.MinimumOverlap,
/// SyncMath.TargetStart, SyncMath.SourceRangeFits, SyncGroupPolicy.Accepts and SyncBatch.Overlaps.
/// </summary>
public class SyncTests {
    /// <summary>
    /// 20 seconds of pink noise; the seed appended by each caller gives the same noise for the same
    /// seed and unrelated noise for another.
    /// </summary>
    const string Noise = "-f lavfi -i anoisesrc=d=20:c=pink:a=0.5:seed=";

    static SyncProgress Analyse(params string[] files) {
        Stand.EnsureFFmpeg();
        var cameras = files.Skip(1).Select(file => new SyncSource(file, 0, 18, 0)).ToList();
        var progress = new SyncProgress(new SyncSource(files[0], 0, 18, 0), cameras, cameras.Select(camera => camera.Path).ToList(), 60, 10, 30);
        // The dialog runs the analysis and closes when it ends; its results stay readable
        // afterwards.
        Stand.Ui(() => progress.ShowDialog());
        return progress;
    }

    [Fact]
    public void AnalysisFindsEachKnownDelayWithinAFrame() {
        string reference = Stand.Audio("reference", Noise + "7");
        // The late copy skips the first 1.3 s, so its sound comes 1.3 s early, giving lag -1.3;
        // the early copy is delayed 800 ms, giving +0.8. The tolerance of 1/30 s is one frame at
        // 30 fps.
        var results = Analyse(reference, Stand.Audio("late", "-ss 1.3 -i " + reference), Stand.Audio("early", "-i " + reference + " -af adelay=800")).Results;
        Assert.Equal(-1.3, results[0].Lag, 1.0 / 30);
        Assert.Equal(0.8, results[1].Lag, 1.0 / 30);
    }

    [Fact]
    public void CancelLeavesNoResult() {
        Stand.EnsureFFmpeg();
        string reference = Stand.Audio("reference", Noise + "7");
        var progress = new SyncProgress(new SyncSource(reference, 0, 18, 0), new[] { new SyncSource(reference, 0, 18, 0) }.ToList(), new[] { "cam" }.ToList(), 60, 10, 30);
        // Cancel is clicked as soon as the dialog shows, before the analysis can finish.
        progress.Shown += delegate { Stand.Find<System.Windows.Forms.Button>(progress, "취소").PerformClick(); };
        Stand.Ui(() => progress.ShowDialog());
        Assert.True(progress.Cancelled);
        Assert.Null(progress.Results);
        Assert.Null(progress.Error);
    }

    [Fact]
    public void SilentOrUnrelatedAudioIsRefused() {
        string reference = Stand.Audio("reference", Noise + "7");
        var silent = Analyse(reference, Stand.Audio("silent", "-f lavfi -i anullsrc=d=20"));
        Assert.Contains("분석 채널이 무음이거나", silent.Error.Message);
        Assert.Null(silent.Results);
        // Noise with a different seed shares nothing with the reference, so the match is refused.
        Assert.Contains("상관도가 낮거나 후보가 모호합니다.", Analyse(reference, Stand.Audio("unrelated", Noise + "8")).Error.Message);
    }

    [Fact]
    public void CorrelationFindsAShiftAndNeedsEnoughOverlap() {
        var random = new Random(1);
        double[] a = Enumerable.Range(0, 4000).Select(i => random.NextDouble() - .5).ToArray(), b = new double[4000];
        // b holds a shifted 250 samples later, with zeros in its first 250.
        Array.Copy(a, 0, b, 250, 3750);
        var found = SyncMath.Find(a, b, 1000, 1000, null);
        Assert.Equal(250, found.Lag);
        // The best match scores near 1 while Second stays under .2.
        Assert.True(found.Score > .99 && found.Second < .2);
        // Swapping the two arrays turns the lag negative.
        Assert.Equal(-250, SyncMath.Find(b, a, 1000, 1000, null).Lag);
        // A fourth argument of 4500, more than the 4000 samples, makes Find throw.
        Assert.Throws<InvalidOperationException>(() => SyncMath.Find(a, b, 1000, 4500, null));
        // Pinned values: a 10000 and 40000 pair gives 7000, a floor of 1000 holds even above both
        // lengths, and 90000 pairs give 30000.
        Assert.Equal(new[] { 7000, 1000, 30000 }, new[] { SyncEngine.MinimumOverlap(10000, 40000), SyncEngine.MinimumOverlap(100, 100), SyncEngine.MinimumOverlap(90000, 90000) });
    }

    [Fact]
    public void FrameRangeGroupAndOverlapRules() {
        // 0.51 s is 15.3 frames at 30 fps and the result moves 15 frames; 0.25 s is half a frame
        // at 2 fps and the result moves a whole frame, so a half frame is not dropped.
        Assert.Equal(-0.5, SyncMath.TargetStart(0, 0.51, 30), 9);
        Assert.Equal(-0.5, SyncMath.TargetStart(0, 0.25, 2), 9);
        Assert.True(SyncMath.SourceRangeFits(0, 10, 10.0005));
        // An end of 10 fits a length of 10.0005 but not 9.99; a negative start, a NaN end and zero
        // length are refused.
        Assert.False(SyncMath.SourceRangeFits(0, 10, 9.99) || SyncMath.SourceRangeFits(-1, 5, 10) || SyncMath.SourceRangeFits(0, double.NaN, 10) || SyncMath.SourceRangeFits(0, 0, 10));
        Assert.True(SyncGroupPolicy.Accepts(1, 0, 1) && SyncGroupPolicy.Accepts(1, 1, 2));
        Assert.False(SyncGroupPolicy.Accepts(2, 0, 2) || SyncGroupPolicy.Accepts(1, 1, 3) || SyncGroupPolicy.Accepts(1, 0, 2) || SyncGroupPolicy.Accepts(0, 1, 1));
        Assert.True(SyncBatch.Overlaps(0, 5, 4.9, 5));
        // Read as start and length pairs, ranges that only touch at 5 do not overlap.
        Assert.False(SyncBatch.Overlaps(0, 5, 5, 5) || SyncBatch.Overlaps(6, 1, 0, 5));
    }
}
