/*
 * The Manager window's jobs, clicked as a user clicks them, against the stand-in servers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalvoLor;
using Xunit;

/// <summary>
/// Drives ManagerForm on Stand's UI thread by clicking buttons found by their shown text and
/// pumping messages until an expected status text is visible. Every licence action reaches the
/// local server, which refuses it, so the refusal text is the visible result. Covers the opening
/// hint, activation and recovery, release falling back to recovery, the trial's order rule, pasting
/// a purchase link, and installing ffmpeg.exe from the local download server with failure, cancel
/// and an existing file. It also covers the language switch and closing while a request runs.
/// </summary>
public class ManagerTests {
    /// <summary>
    /// One DoEvents after Show lets work queued while opening run before the test reads the form.
    /// </summary>
    static ManagerForm Open() { var form = new ManagerForm(); form.Show(); Application.DoEvents(); return form; }
    /// <summary>
    /// Buttons are named by their Korean text and passed through L.T, so clicks still find them
    /// after a switch to English.
    /// </summary>
    static void Click(Form form, string text) => Stand.Find<Button>(form, L.T(text)).PerformClick();
    /// <summary>
    /// Fails through Stand.Until after 30 seconds without the text.
    /// </summary>
    static void Wait(Form form, string text) => Stand.Until(() => Stand.Shows(form, text));

    [Fact]
    public void OpeningShowsAHintOrRunsTheSilentCheck() => Stand.Ui(() => {
        Assert.True(Stand.Shows(Open(), "24시간 무료 체험을 시작하거나 구매 링크로 정식 인증하세요."));
        Online.Import("https://license-server.example/purchase?order=A1B2-C3D4");
        // Once an order is stored, a newly opened window shows the prompt to press the automatic
        // button instead of the trial hint.
        Wait(Open(), "인증을 확인하려면 자동 인증 버튼을 누르세요.");
    });

    [Fact]
    public void ActivateAndRecoverShowTheServersAnswer() => Stand.Ui(() => {
        var form = Open();
        Click(form, "자동 인증 / 상태 확인");
        Wait(form, "'activate' refused");
        Click(form, "해제 후 링크 다시 찾기");
        Wait(form, "'recover' refused");
        // A refused recovery leaves the copy button for the transfer link disabled.
        Assert.False(Stand.Find<Button>(form, "이전용 링크 복사").Enabled);
    });

    [Fact]
    public void FailedReleaseFallsBackToRecover() => Stand.Ui(() => {
        var form = Open();
        Click(form, "이 PC 인증 해제");
        // The release confirmation is answered Yes by Stand's timer; after the refusal the form
        // says the release may have gone through and tries recovery.
        Wait(form, "해제가 처리됐을 수 있습니다.");
        Assert.True(Stand.Shows(form, "'recover' refused"));
        Assert.StartsWith("이 PC의 사용을 해제할까요?", Assert.Single(Stand.Messages));
    });

    [Fact]
    public void TrialStartsOnlyWithoutAnOrder() => Stand.Ui(() => {
        var form = Open();
        // Without an order the confirmation is answered Yes and the request reaches the server,
        // which refuses it.
        Click(form, "24시간 체험 시작 / Start Trial");
        Wait(form, "'trial-start' refused");
        Online.Import("https://license-server.example/purchase?order=A1B2-C3D4");
        Click(form, "24시간 체험 시작 / Start Trial");
        // With an order the second click only shows the notice to use automatic activation, with
        // no second confirmation and no request.
        Assert.Equal(new[] { "지금부터 24시간 무료 체험을 시작할까요?\n프로그램을 닫아도 시간이 흐릅니다. PC당 한 번만 가능합니다.", "구매 정보가 있습니다. 자동 인증을 사용하세요." }, Stand.Messages);
    });

    [Fact]
    public void PurchaseLinkIsImportedOrRefusedKeepingTheText() => Stand.Ui(() => {
        var form = Open();
        // The last text box on the form is the purchase link field.
        var field = Stand.All(form).OfType<TextBox>().Last();
        field.Text = "not a link";
        Click(form, "정식 구매 연결 / Activate Purchase");
        Wait(form, "구매 링크 형식이 올바르지 않습니다.");
        // The refused text stays in the field so the user can correct it.
        Assert.Equal("not a link", field.Text);
        field.Text = "https://license-server.example/purchase?order=A1B2-C3D4";
        Click(form, "정식 구매 연결 / Activate Purchase");
        Wait(form, "'activate' refused");
        Assert.True(Online.HasOrder);
        // After a successful import the link also stays, while the order is stored and activation
        // is tried.
        Assert.Equal("https://license-server.example/purchase?order=A1B2-C3D4", field.Text);
    });

    [Fact]
    public void FFmpegInstallReportsFailureCanBeCancelledAndLeavesAnExistingOneAlone() => Stand.Ui(() => {
        // Deleting the installed file makes every install below start from nothing.
        File.Delete(RuntimeSettings.FFmpeg);
        var form = Open();
        string address = Environment.GetEnvironmentVariable("DALVOLOR_FFMPEG_URL");
        // Appending ".missing" to the download address makes the download fail.
        Environment.SetEnvironmentVariable("DALVOLOR_FFMPEG_URL", address + ".missing");
        Click(form, "FFmpeg 설치 / Install");
        Wait(form, "설치 실패: ");
        Environment.SetEnvironmentVariable("DALVOLOR_FFMPEG_URL", address);
        // A failed install leaves no ffmpeg.exe behind.
        Assert.False(File.Exists(RuntimeSettings.FFmpeg));
        Click(form, "FFmpeg 설치 / Install");
        Wait(form, "FFmpeg 다운로드 중…");
        Click(form, "다운로드 취소");
        Wait(form, "다운로드를 취소했습니다.");
        // Cancelling the download also leaves no file.
        Assert.False(File.Exists(RuntimeSettings.FFmpeg));
        Click(form, "FFmpeg 설치 / Install");
        Wait(form, "FFmpeg 설치 완료.");
        // The finished install removes its temporary download files.
        Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "DalvoLor_ffmpeg_*"));
        Click(form, "FFmpeg 설치 / Install");
        Assert.Equal("ffmpeg.exe가 이미 있습니다. 기존 파일을 그대로 사용합니다.", Stand.Messages[Stand.Messages.Count - 1]);
        // Four message boxes in all; the last, for an existing file, comes without a new download.
        Assert.Equal(4, Stand.Messages.Count);
    });

    [Fact]
    public void LanguageSwitchesBothWaysAndHoldsInTheNextWindow() => Stand.Ui(() => {
        var form = Open();
        Stand.All(form).OfType<ComboBox>().Single().SelectedItem = "English";
        Assert.True(Stand.Shows(form, "Activate / Check status") && Stand.Shows(form, "Press the button above to check the licence."));
        // The window title carries the version.
        Assert.Equal("DalvoLor MultiSync · Activation · 1.6.8", form.Text);
        // A window opened after the switch comes up in English, so the choice is stored, not held
        // by the first form.
        var next = Open();
        Assert.True(Stand.Shows(next, "Release this PC") && !Stand.Shows(next, "이 PC 인증 해제"));
        Stand.All(next).OfType<ComboBox>().Single().SelectedItem = "한국어";
        Assert.True(Stand.Shows(next, "이 PC 인증 해제") && Stand.Shows(next, "인증을 확인하려면 위 버튼을 누르세요."));
    });

    [Fact]
    public void WindowStaysOpenWhileARequestRuns() => Stand.Ui(() => {
        var form = Open();
        Click(form, "자동 인증 / 상태 확인");
        // Closing while the request runs is refused with a message box, so the form stays visible
        // until the answer arrives.
        form.Close();
        Assert.True(form.Visible);
        Wait(form, "'activate' refused");
        Assert.Equal("서버 확인이 끝난 뒤 창을 닫아주세요.", Assert.Single(Stand.Messages));
    });
}
