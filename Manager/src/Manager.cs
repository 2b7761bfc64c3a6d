/*
 * Runs a window in which each button passes a named action to Run, which calls DalvoLor.Online on a
 * BackgroundWorker and turns the returned dictionary into status text, a transfer link or the paid
 * view. The busy flag is shared by Run, InstallFFmpeg and the click handlers, so only one server
 * call or install runs at a time, and the form will not close while it is set. The constructor
 * places controls at a base layout, then ApplyDesign shifts and restyles every control added so
 * far. When the window is shown, a silent startup check runs only if an order is already stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Web.Script.Serialization;

namespace DalvoLor {
    /// <summary>
    /// Holds the server address and an RSA key in the RSAKeyValue XML form, with Modulus and
    /// Exponent elements, that .NET's FromXmlString reads.
    /// </summary>
    internal static class ServerConfig {
        internal const string Url = "https://license-server.example";
        internal const string Key = "<RSAKeyValue><Modulus>thWZOqdBaIq6DmERScCJIHUitA9KfFINP98O5rLB4b6aSkgnl5RDTToUdxnFhtIXSc6hzxRf3I+IM/bScocNfdkqPyRgPUPI4+CREkzxRW9m2PacBI3kwOAbjs++PQOEjkc+gB+fqIMiwcTxlxhj+pU768LTg9gR2t+2IUTq1AiXATkBCc/ZjoQo/txUAeFlbGTZSso95zSUVTyasgzvbaWapmk4LwhUW2y5ONdpA7jmneiX3ybl67wGODDjTdnOwC8+KhUyHlKLDAprPw5O4l8afT8udbr+2mYU4ItEKsLi1K0aZddHCmIoOuZOveJNL9izU1AE354SjFOBu2bps6Gin7xe30F+59BEitA6Jm7vNoC3PVUmTzcPVFPoUeZqZB5b5SQVX+aWqKEpWq3aL0sEJVVeO8ua4n1PzdJcY6Nhr35wMeoAxCI7XV/8z7jft6d1PgOgG6m0eMxjTjTpqPwhRBxTAIiqp205OPeYYlQWl1NnRkNXoQS8wgvOHuHZ</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
internal class ManagerForm : Form {
    ComboBox language;
    Label status;
    Button register, release, copy, recover, setup, cancelSetup;
    TextBox link;
    /// <summary>
    /// Set while a server call or the install runs; every entry point checks it first so two
    /// workers never update the same controls at once.
    /// </summary>
    bool busy;
    /// <summary>
    /// Non-null only during an install: created just before the worker starts and disposed in its
    /// completion handler, so the cancel button checks it for null.
    /// </summary>
    System.Threading.CancellationTokenSource setupCancel;
    Button trial, buy, import;
    TextBox purchaseLink;
    Label paidStatus;
    public ManagerForm() {
        DalvoLor.L.Reload();
        Text = DalvoLor.L.T("DalvoLor MultiSync · 체험 / 정식 인증 · 1.3.1");
        ClientSize = new Size(660, 665);
        Font = new Font("맑은 고딕", 10f);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        Controls.Add(new StableLabel { Text = DalvoLor.L.T("첫 실행 PC가 자동 등록됩니다. 키나 비밀번호 입력은 없습니다.\n인터넷 연결이 필요합니다."), Left = 20, Top = 18, Width = 620, Height = 55 });
        register = new RoundButton { Text = DalvoLor.L.T("자동 인증 / 상태 확인"), Left = 20, Top = 90, Width = 240, Height = 38 };
        release = new RoundButton { Text = DalvoLor.L.T("이 PC 인증 해제"), Left = 280, Top = 90, Width = 180, Height = 38 };
        status = new StableLabel { Text = DalvoLor.L.T("인증을 확인하려면 위 버튼을 누르세요."), Left = 20, Top = 145, Width = 620, Height = 70 };
        Controls.Add(new StableLabel { Text = DalvoLor.L.T("PC 이전용 다운로드 주소"), Left = 20, Top = 220, Width = 620, Height = 24 });
        link = new TextBox { Left = 20, Top = 250, Width = 620, ReadOnly = true };
        copy = new RoundButton { Text = DalvoLor.L.T("이전용 링크 복사"), Left = 440, Top = 290, Width = 200, Height = 38, Enabled = false };
        recover = new RoundButton { Text = DalvoLor.L.T("해제 후 링크 다시 찾기"), Left = 20, Top = 290, Width = 250, Height = 38 };
        recover.Click += delegate { Run("recover"); };
        register.Click += delegate { Run("activate"); };
        release.Click += delegate { if (MessageBox.Show(this, DalvoLor.L.T("이 PC의 사용을 해제할까요? 기존 ZIP은 무효가 됩니다.\n해제 후 표시되는 새 다운로드 링크를 새 PC에서 사용하세요."), DalvoLor.L.T("PC 인증 해제"), MessageBoxButtons.YesNo) == DialogResult.Yes) Run("release"); };
        copy.Click += delegate { try { Clipboard.SetText(link.Text); } catch (Exception ex) { MessageBox.Show(ex.Message); } };
        Controls.AddRange(new Control[] { register, release, status, link, copy, recover });
        setup = new RoundButton { Text = DalvoLor.L.T("FFmpeg 설치 / Install"), Left = 20, Top = 350, Width = 250, Height = 38 };
        cancelSetup = new RoundButton { Text = DalvoLor.L.T("다운로드 취소"), Left = 440, Top = 350, Width = 200, Height = 38, Enabled = false };
        Controls.AddRange(new Control[] { setup, cancelSetup, new StableLabel { Text = DalvoLor.L.T("처음 한 번만 설치합니다. 기존 ffmpeg.exe는 변경하지 않습니다."), Left = 20, Top = 402, Width = 620, Height = 30 } });
        setup.Click += delegate { InstallFFmpeg(); };
        cancelSetup.Click += delegate { if (setupCancel != null) setupCancel.Cancel(); };
        trial = new RoundButton { Text = DalvoLor.L.T("24시간 체험 시작 / Start Trial"), Left = 20, Top = 450, Width = 300, Height = 38 };
        buy = new RoundButton { Text = DalvoLor.L.T("구매 페이지 / Buy"), Left = 340, Top = 450, Width = 300, Height = 38 };
        // Sits at the same position as the trial and buy buttons; ShowPaid keeps exactly one of
        // the two views visible.
        paidStatus = new StableLabel { Text = DalvoLor.L.T("정식 버전 인증 완료 / Licensed"), Left = 20, Top = 450, Width = 620, Height = 38, TextAlign = ContentAlignment.MiddleLeft, Visible = false };
        Controls.Add(paidStatus);
        purchaseLink = new TextBox { Left = 20, Top = 535, Width = 620 };
        import = new RoundButton { Text = DalvoLor.L.T("정식 구매 연결 / Activate Purchase"), Left = 20, Top = 575, Width = 350, Height = 38 };
        Controls.AddRange(new Control[] {
            trial, buy, purchaseLink, import,
            new StableLabel { Text = DalvoLor.L.T("결제 확인 페이지의 고객 전용 구매 링크를 아래에 붙여넣으세요."), Left = 20, Top = 505, Width = 620, Height = 25 },
            new StableLabel { Text = DalvoLor.L.T("체험은 PC당 1회, 시작부터 24시간입니다. 구매 후 재설치 없이 전환됩니다."), Left = 20, Top = 630, Width = 620, Height = 28 }
        });
        trial.Click += delegate {
            if (busy) return;
            if (DalvoLor.Online.HasOrder) MessageBox.Show(this, DalvoLor.L.T("구매 정보가 있습니다. 자동 인증을 사용하세요."));
            else if (MessageBox.Show(this, DalvoLor.L.T("지금부터 24시간 무료 체험을 시작할까요?\n프로그램을 닫아도 시간이 흐릅니다. PC당 한 번만 가능합니다."), "24-Hour Trial", MessageBoxButtons.YesNo) == DialogResult.Yes) Run("trial-start");
        };
        buy.Click += delegate { if (busy) return; try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://license-server.example/checkout") { UseShellExecute = true }); } catch (Exception ex) { MessageBox.Show(ex.Message); } };
        import.Click += delegate { if (busy) return; Run("import"); };
        // The callback rebuilds the status text from the current state rather than a stored
        // message: paid view first, then a shown transfer link, otherwise the default prompt.
        language = DalvoLor.L.Selector(this, delegate {
            status.Text = paidStatus.Visible ? DalvoLor.L.T("정식 인증이 확인되었습니다. VEGAS에서 온라인 DLL을 실행하세요.") :
                link.Text.Length > 0 ? DalvoLor.L.T("이전용 링크를 확인했습니다. 아래 링크를 복사해 새 PC에서 다운로드하세요.\n이 창을 다시 열어도 서버에서 링크를 찾아 표시합니다.") : DalvoLor.L.T("인증을 확인하려면 위 버튼을 누르세요.");
            Text = DalvoLor.L.Korean ? "DalvoLor MultiSync · 인증 관리 · 1.6.8" : "DalvoLor MultiSync · Activation · 1.6.8";
        });
        Text = DalvoLor.L.Korean ? "DalvoLor MultiSync · 인증 관리 · 1.6.8" : "DalvoLor MultiSync · Activation · 1.6.8";
        ApplyDesign();
        // Without a stored order a startup check has nothing to verify, so only a hint is shown
        // and no worker starts.
        Shown += delegate { if (DalvoLor.Online.HasOrder) Run("startup", true); else status.Text = DalvoLor.L.T("24시간 무료 체험을 시작하거나 구매 링크로 정식 인증하세요.\n이미 체험 중이면 자동 인증 / 상태 확인을 누르세요."); };
        // Worker completion handlers write to this form's controls, so closing is blocked until
        // busy is cleared.
        FormClosing += delegate(object s, FormClosingEventArgs e) { if (busy) { e.Cancel = true; MessageBox.Show(this, DalvoLor.L.T("서버 확인이 끝난 뒤 창을 닫아주세요.")); } };
    }
    /// <summary>
    /// Only controls already in Controls are moved; the title labels and divider added at the end
    /// keep their absolute positions. Example: a 620-wide label at Left 20, Top 145 ends at Left
    /// 30, Top 205, Width 760.
    /// </summary>
    void ApplyDesign() {
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Color.FromArgb(24, 33, 45);
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 14f, FontStyle.Regular, GraphicsUnit.Pixel);
        ClientSize = new Size(820, 820);
        foreach (Control c in Controls) {
            if (c == language) { c.SetBounds(630, 32, 160, 28); continue; }
            // The label with this exact text is hidden because the selector itself is moved to the
            // top right.
            if (c is Label && c.Text == "언어 / Language") { c.Visible = false; continue; }
            c.Top += 60; c.Left += 10;
            if (c.Width == 620) c.Width = 760;
            c.Font = new Font("Segoe UI", 14f, FontStyle.Regular, GraphicsUnit.Pixel);
            c.ForeColor = Color.FromArgb(185, 201, 220);
            c.BackColor = BackColor;
            if (c is Button) { c.Height = 40; c.BackColor = Color.FromArgb(48, 67, 91); c.ForeColor = Color.White; ((Button)c).FlatStyle = FlatStyle.Flat; ((Button)c).FlatAppearance.BorderSize = 0; }
            if (c is TextBox) { c.BackColor = Color.FromArgb(36, 49, 67); c.ForeColor = Color.White; ((TextBox)c).BorderStyle = BorderStyle.FixedSingle; }
        }
        register.BackColor = trial.BackColor = import.BackColor = Color.FromArgb(54, 125, 221);
        // These run after the loop so they override its generic offsets for buttons that sit side
        // by side in a row.
        release.Left = 300; copy.Left = 590; copy.Width = 200; cancelSetup.Left = 590; cancelSetup.Width = 200;
        trial.Width = 365; buy.Left = 425; buy.Width = 365; import.Width = 365;
        Controls.Add(new StableLabel { Text = "DalvoLor MultiSync", Left = 30, Top = 24, Width = 575, Height = 44, Font = new Font("Segoe UI", 30f, FontStyle.Regular, GraphicsUnit.Pixel), ForeColor = Color.White, BackColor = BackColor });
        Controls.Add(new StableLabel { Text = "ACTIVATION & PC MANAGEMENT  /  1.6.8", Left = 32, Top = 72, Width = 740, Height = 24, Font = new Font("Segoe UI", 12f, FontStyle.Regular, GraphicsUnit.Pixel), ForeColor = Color.FromArgb(100, 169, 246), BackColor = BackColor });
        Controls.Add(new Panel { Left = 30, Top = 107, Width = 760, Height = 1, BackColor = Color.FromArgb(57, 71, 91) });
    }
    void ShowPaid(bool confirmed) { trial.Visible = buy.Visible = !confirmed; paidStatus.Visible = confirmed; }
    /// <summary>
    /// An existing ffmpeg.exe in the Online folder is never replaced: the install is skipped before
    /// any prompt or download.
    /// </summary>
    void InstallFFmpeg() {
        if (busy) return;
        if (System.IO.File.Exists(System.IO.Path.Combine(DalvoLor.Online.Folder, "ffmpeg.exe"))) { MessageBox.Show(this, DalvoLor.L.T("ffmpeg.exe가 이미 있습니다. 기존 파일을 그대로 사용합니다.")); return; }
        if (MessageBox.Show(this, DalvoLor.L.T("FFmpeg 9.0.2 (GPL v3)를 Gyan의 공식 GitHub 배포처에서 직접 받습니다.\n약 115MB 다운로드와 설치 공간이 필요합니다. 설치할까요?\n배포처: github.com/GyanD/codexffmpeg"), DalvoLor.L.T("FFmpeg 설치"), MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        busy = true; language.Enabled = register.Enabled = release.Enabled = recover.Enabled = setup.Enabled = false; cancelSetup.Enabled = true; setupCancel = new System.Threading.CancellationTokenSource(); status.Text = DalvoLor.L.T("다운로드 준비 중…");
        var worker = new BackgroundWorker { WorkerReportsProgress = true };
        worker.ProgressChanged += (s,e)=>status.Text=(string)e.UserState;
        // ReportProgress carries the message as UserState to the UI thread, where the
        // ProgressChanged handler casts it back to a string for the status label.
        worker.DoWork += delegate { DalvoLor.FFmpegSetup.Install(DalvoLor.Online.Folder, (n, message) => worker.ReportProgress(n, message), setupCancel.Token); };
        worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e) {
            // Cancellation is read before the token source is disposed and cleared. A run that
            // finishes without an error shows success even if cancel was pressed; the cancelled
            // message appears only for runs that end with an error.
            bool cancelled = setupCancel.IsCancellationRequested;
            setupCancel.Dispose(); setupCancel = null;
            busy = false; language.Enabled = register.Enabled = release.Enabled = recover.Enabled = setup.Enabled = true; cancelSetup.Enabled = false;
            status.Text = e.Error == null ? DalvoLor.L.T("FFmpeg 설치 완료. VEGAS에서 멀티싱크를 실행할 수 있습니다.") :
                cancelled ? DalvoLor.L.T("다운로드를 취소했습니다. 다시 설치 버튼을 누르면 됩니다.") :
                DalvoLor.L.T("설치 실패: ") + e.Error.Message + DalvoLor.L.T("\n폴더 쓰기 권한과 인터넷 연결을 확인하세요. 인증은 변경되지 않았습니다.");
            worker.Dispose();
        };
        worker.RunWorkerAsync();
    }
    /// <summary>
    /// silent replaces error details with a neutral hint and is used only for the automatic startup
    /// check.
    /// </summary>
    void Run(string action, bool silent = false) {
        // Read on the UI thread before the busy check, because DoWork runs on a worker thread and
        // must not touch the text box.
        var incoming = purchaseLink.Text;
        if (busy) return;
        busy = true; language.Enabled = register.Enabled = release.Enabled = recover.Enabled = setup.Enabled = false; status.Text = DalvoLor.L.T("서버에 확인 중입니다…");
        var worker = new BackgroundWorker();
        worker.DoWork += delegate(object s, DoWorkEventArgs e) {
            if (action == "startup") {
                // If the check fails, recover is tried next, so a PC that was released earlier
                // still gets its transfer link when the window opens.
                try { e.Result = DalvoLor.Online.Call("check"); }
                catch { e.Result = DalvoLor.Online.Call("recover"); }
            }
            else if (action == "trial-start") e.Result = DalvoLor.Online.Trial(true);
            else if (action == "import") { DalvoLor.Online.Import(incoming); e.Result = DalvoLor.Online.Call("activate"); }
            else {
                // Only a failed release falls back to recover, since the release may have gone
                // through on the server; other actions rethrow, and the exception arrives as
                // e.Error.
                try { e.Result = DalvoLor.Online.Call(action); }
                catch { if (action != "release") throw; e.Result = DalvoLor.Online.Call("recover"); }
            }
        };
        worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e) {
            busy = false; language.Enabled = register.Enabled = release.Enabled = recover.Enabled = setup.Enabled = true;
            // The && stops the cast when the worker failed, because BackgroundWorker throws when
            // Result is read after an error; any failure therefore shows the trial and buy buttons
            // again.
            ShowPaid(e.Error == null && DalvoLor.Online.Text((System.Collections.Generic.Dictionary<string,object>)e.Result, "action") == "active");
            if (e.Error != null) {
                status.Text = silent ? DalvoLor.L.T("인증을 확인하려면 자동 인증 버튼을 누르세요.\n이전에 해제했다면 ‘해제 후 링크 다시 찾기’를 누르세요.") : e.Error.Message + (action == "release" ? DalvoLor.L.T("\n해제가 처리됐을 수 있습니다. ‘해제 후 링크 다시 찾기’를 눌러주세요.") : "");
                worker.Dispose(); return;
            }
            // A startup result whose action is released is handled like recover, so its
            // downloadUrl is shown and saved as well.
            if (action == "release" || action == "recover" || (action=="startup" && DalvoLor.Online.Text((System.Collections.Generic.Dictionary<string,object>)e.Result, "action")=="released")) {
                var value = (System.Collections.Generic.Dictionary<string,object>)e.Result;
                link.Text = DalvoLor.Online.Text(value, "downloadUrl"); copy.Enabled = true;
                status.Text = DalvoLor.L.T("이전용 링크를 확인했습니다. 아래 링크를 복사해 새 PC에서 다운로드하세요.\n이 창을 다시 열어도 서버에서 링크를 찾아 표시합니다.");
                // The link is also written to a text file in DataDir; if writing fails, a hint to
                // keep the link by hand is added to the status.
                try { System.IO.File.WriteAllText(System.IO.Path.Combine(DalvoLor.Online.DataDir, "최근-PC이전-링크.txt"), link.Text); }
                catch { status.Text += DalvoLor.L.T(" 링크를 직접 복사해 보관하세요."); }
            } else {
                link.Clear(); copy.Enabled = false; var value = (System.Collections.Generic.Dictionary<string,object>)e.Result;
                if (DalvoLor.Online.Text(value, "action")=="trial-active") {
                    // Both times are server values in milliseconds, so the local clock plays no
                    // part. Example: trialEnds 90,000 ms after serverTime gives 1.5, which
                    // Math.Ceiling rounds up to 2 minutes.
                    double remaining = Convert.ToDouble(value["trialEnds"]) - Convert.ToDouble(value["serverTime"]);
                    status.Text = DalvoLor.L.T("무료 체험 인증 완료 / Trial active\n남은 시간: ") + Math.Ceiling(remaining/60000.0) + DalvoLor.L.T("분. VEGAS에서 DLL을 실행하세요.");
                } else status.Text = DalvoLor.L.T("정식 인증이 확인되었습니다. VEGAS에서 온라인 DLL을 실행하세요.");
                // The pasted purchase link is cleared only after Import and activate both succeed,
                // so a failed attempt keeps the text for a retry.
                if (action=="import") purchaseLink.Clear();
            }
            worker.Dispose();
        };
        worker.RunWorkerAsync();
    }
}
