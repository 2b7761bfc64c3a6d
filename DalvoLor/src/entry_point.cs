/*
 * Lines up several camera recordings in a VEGAS project by shifting every selected audio event,
 * and the video grouped with it, onto one reference audio event. FromVegas collects the selected
 * audio events and asks SyncOptions for the reference, channels and search limits. It then
 * validates every camera's group and has SyncProgress analyse the sources. Only after the computed
 * moves pass a frame-error check, a negative-start check and a same-track overlap check are any
 * events moved. Every event start in the project is snapshotted before moving, so a failed or
 * mismatched apply can be put back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using ScriptPortal.Vegas;
using DalvoLor;

public class EntryPoint
{
    static string Title { get { return "DalvoLor MultiSync 1.6.8"; } }

    /// <summary>
    /// Any failed Require, or any other exception, ends up in the outer catch as a warning box;
    /// returning early after a cancel or a false Activation.Ensure shows nothing.
    /// </summary>
    public void FromVegas(Vegas vegas)
    {
        try
        {
            L.Reload();
            if (!Activation.Ensure()) return;
            List<AudioEvent> selected = new List<AudioEvent>();
            foreach (Track track in vegas.Project.Tracks)
                foreach (TrackEvent ev in track.Events)
                    if (ev.Selected && ev is AudioEvent) selected.Add((AudioEvent)ev);
            // Selection order from the track/event loops fixes each event's index; the same index
            // is used for the dialog rows, EventLabel and Channel.
            Require(selected.Count >= 2, L.T("카메라들의 오디오를 각각 하나씩, 2개 이상 선택하세요. 영상이 함께 선택돼도 괜찮습니다."));

            SyncOptions options = new SyncOptions(selected);
            try
            {
                if (options.ShowDialog() != DialogResult.OK) return;
                // Activation is checked again here and before applying, so a false result at
                // either point returns before any event is moved.
                if (!Activation.Ensure()) return;
                int reference = options.ReferenceIndex;
                AudioEvent referenceEvent = selected[reference];
                double referenceStart = Seconds(referenceEvent.Start);
                double fps = vegas.Project.Video.FrameRate;
                Require(fps > 0 && fps <= 240, L.T("지원 범위 밖의 프로젝트 프레임레이트입니다."));
                SyncSource referenceSource = Source(referenceEvent, options.Channel(reference));
                List<SyncCamera> cameras = new List<SyncCamera>();
                // Holds every event already claimed by an earlier camera, so two selected audios
                // from one group are rejected instead of being moved twice.
                List<TrackEvent> seenEvents = new List<TrackEvent>();

                for (int i = 0; i < selected.Count; i++)
                {
                    if (i == reference) continue;
                    AudioEvent audio = selected[i];
                    SyncCamera camera = new SyncCamera();
                    camera.Audio = audio;
                    camera.Name = options.EventLabel(i);
                    try
                    {
                        // Source validates the audio take and throws through Require, so a bad
                        // camera stops here before its group is examined.
                        camera.Source = Source(audio, options.Channel(i));
                        List<TrackEvent> group = new List<TrackEvent>();
                        if (audio.IsGrouped)
                            foreach (TrackEvent part in audio.Group) group.Add(part);
                        else group.Add(audio);
                        Require(SyncGroupPolicy.Accepts(group.FindAll(ev => ev is AudioEvent).Count, group.FindAll(ev => ev is VideoEvent).Count, group.Count), L.T("오디오는 단독 이벤트이거나 영상 1개와 묶인 그룹이어야 합니다. 여러 오디오가 묶여 있다면 먼저 그룹을 해제하세요."));
                        VideoEvent video = null;
                        foreach (TrackEvent ev in group)
                        {
                            // A camera may not be the reference itself or share the reference's
                            // group, because moving it would move the fixed reference too.
                            Require(ev != referenceEvent && (!referenceEvent.IsGrouped || ev.Group != referenceEvent.Group), L.T("기준과 같은 그룹입니다. 카메라별로 그룹을 나누세요."));
                            Require(!ev.Locked, L.T("그룹에 잠긴 이벤트가 있습니다."));
                            Require(!seenEvents.Contains(ev), L.T("다른 카메라와 그룹이 겹칩니다."));
                            seenEvents.Add(ev);
                            camera.Events.Add(ev);
                            if (ev is VideoEvent) video = (VideoEvent)ev;
                        }
                        if (video != null)
                        {
                            // With a video present, the group must be exactly that video plus this
                            // one audio event.
                            Require(camera.Events.Count == 2, L.T("각 카메라는 영상 1개 + 내장 오디오 1개의 그룹이어야 합니다."));
                            // Envelope types are compared as integers against this named value;
                            // any envelope of that type rejects the camera.
                            const int eventVideoSpeedEnvelope = 202;
                            Require(video.ActiveTake != null && video.ActiveTake.Media != null, L.T("영상의 활성 테이크가 없습니다."));
                            Require(!(video.ActiveTake.Media is Subclip), L.T("영상 서브클립/역재생은 지원하지 않습니다."));
                            foreach (Envelope envelope in video.Envelopes)
                                Require((int)envelope.Type != eventVideoSpeedEnvelope, L.T("영상 속도 엔벌로프를 제거하세요."));
                            Require(SyncMath.SourceRangeFits(Seconds(video.ActiveTake.Offset), Seconds(video.Length), Seconds(video.ActiveTake.MediaStream.Length)), L.T("영상의 반복/루프 범위는 지원하지 않습니다."));
                            Require(string.Equals(video.ActiveTake.Media.FilePath, camera.Source.Path, StringComparison.OrdinalIgnoreCase), L.T("영상과 내장 오디오는 같은 원본 파일이어야 합니다."));
                            Require(Math.Abs(video.PlaybackRate - 1) < 1e-9, L.T("영상 재생속도는 1.0이어야 합니다."));
                            // Checks that video and audio map the same source instant to the
                            // timeline within 1 ms: e.g. video Start 10.0 with take offset 2.0
                            // gives 8.0, and audio Start 10.5 with source offset 2.5 also gives
                            // 8.0, so it passes.
                            Require(Math.Abs(Seconds(video.Start) - Seconds(video.ActiveTake.Offset) - (Seconds(audio.Start) - camera.Source.Offset)) < 0.001, L.T("영상과 오디오의 내부 싱크가 이미 어긋나 있습니다. 먼저 복구하세요."));
                        }
                        // Old is filled in the same order as Events, so Old[j] is the pre-move
                        // start of Events[j].
                        foreach (TrackEvent ev in camera.Events) camera.Old.Add(ev.Start);
                    }
                    catch (Exception ex)
                    {
                        // Errors are prefixed with the camera name; nothing has been moved yet, so
                        // the message can promise that no camera moved.
                        throw new Exception(camera.Name + "\n" + ex.Message + L.T("\n어떤 카메라도 이동하지 않았습니다."));
                    }
                    cameras.Add(camera);
                }

                List<SyncSource> sources = new List<SyncSource>();
                List<string> names = new List<string>();
                foreach (SyncCamera camera in cameras) { sources.Add(camera.Source); names.Add(camera.Name); }
                List<SyncResult> results;
                // Results come back index-aligned with cameras, because sources and names were
                // built in camera order; a cancel returns without moving, and an analysis error is
                // rethrown to the outer catch.
                using (SyncProgress progress = new SyncProgress(referenceSource, sources, names, options.AnalysisSeconds, options.MaxLag, fps)) { progress.ShowDialog(); if (progress.Cancelled) return; if (progress.Error != null) throw progress.Error; results = progress.Results; }

                Dictionary<TrackEvent, Timecode> planned = new Dictionary<TrackEvent, Timecode>();
                for (int index = 0; index < cameras.Count; index++)
                {
                    SyncCamera camera = cameras[index];
                    SyncResult result = results[index];
                    // The shift is computed from the audio event alone and then applied to every
                    // event in the group, which keeps the video-audio relation checked above
                    // intact.
                    double target = SyncMath.TargetStart(referenceStart, result.Lag, fps);
                    double delta = target - Seconds(camera.Audio.Start);
                    double maxAbsoluteErrorFrames = 0;
                    // Each checked lag implies a start of referenceStart minus that lag; with fps
                    // 30, referenceStart 12.0 and lag 2.02 the implied start is 9.98, so a target
                    // of 10.0 is 0.02 s × 30 = 0.6 frames away and passes.
                    foreach (double checkedLag in result.CheckLags)
                        maxAbsoluteErrorFrames = Math.Max(maxAbsoluteErrorFrames, Math.Abs(target - (referenceStart - checkedLag)) * fps);
                    Require(maxAbsoluteErrorFrames <= 1, camera.Name + L.T("\n반올림 후 예상 오차가 1프레임을 넘습니다. 전체 이동을 중단합니다."));
                    // Example: audio at 5.0 s with target 7.5 s gives a delta of 2.5 s, so a
                    // grouped video at 4.9 s is planned at 7.4 s.
                    Timecode shift = Timecode.FromSeconds(delta);
                    for (int j = 0; j < camera.Events.Count; j++)
                    {
                        Timecode shifted = camera.Old[j] + shift;
                        // Any event that would land before 0 s aborts the whole batch, not just
                        // this camera.
                        Require(Seconds(shifted) >= 0, camera.Name + L.T("\n이동하면 0초 이전으로 갑니다. 모든 캠을 함께 오른쪽으로 옮긴 뒤 다시 실행하세요. 전체 이동을 중단합니다."));
                        // seenEvents already rejected repeats, so Add never meets a duplicate key
                        // here.
                        planned.Add(camera.Events[j], shifted);
                    }
                }

                // Every planned event is tested against every other event on its track, using the
                // other event's planned start if it is also moving; that covers moves into unmoved
                // events and into each other.
                foreach (KeyValuePair<TrackEvent, Timecode> moved in planned)
                {
                    foreach (TrackEvent other in moved.Key.Track.Events)
                    {
                        if (other == moved.Key) continue;
                        Timecode otherStart;
                        if (!planned.TryGetValue(other, out otherStart)) otherStart = other.Start;
                        Require(!SyncBatch.Overlaps(Seconds(moved.Value), Seconds(moved.Key.Length), Seconds(otherStart), Seconds(other.Length)), L.T("이동 후 같은 트랙의 이벤트가 겹칩니다. 카메라별로 별도 트랙에 놓으세요. 전체 이동을 중단합니다."));
                    }
                }

                if (!Activation.Ensure()) return;
                // Every event in the project is snapshotted, not just the planned ones, so the
                // check below also catches unintended movement of other events.
                Dictionary<TrackEvent, Timecode> original = new Dictionary<TrackEvent, Timecode>();
                foreach (Track track in vegas.Project.Tracks)
                    foreach (TrackEvent ev in track.Events) original.Add(ev, ev.Start);

                try
                {
                    // Event starts are changed only by this loop and by the restore loop below.
                    foreach (KeyValuePair<TrackEvent, Timecode> moved in planned) moved.Key.Start = moved.Value;
                    foreach (KeyValuePair<TrackEvent, Timecode> item in original)
                    {
                        Timecode expected;
                        if (!planned.TryGetValue(item.Key, out expected)) expected = item.Value;
                        // Planned events must sit at their planned start and all others at their
                        // snapshot start, within 1e-5 s; any mismatch is treated as a failure and
                        // triggers the restore.
                        Require(Math.Abs(Seconds(item.Key.Start) - Seconds(expected)) < 1e-5, L.T("이벤트 위치 적용 검증 실패"));
                    }
                }
                catch (Exception failure)
                {
                    // The restore runs in two passes: first every event that drifted by more than
                    // 1e-6 s is written back, each in its own try so one failure does not stop the
                    // rest; then every start is re-read against the snapshot.
                    bool restored = true;
                    foreach (KeyValuePair<TrackEvent, Timecode> item in original)
                    {
                        try { if (Math.Abs(Seconds(item.Key.Start) - Seconds(item.Value)) > 1e-6) item.Key.Start = item.Value; }
                        catch { restored = false; }
                    }
                    foreach (KeyValuePair<TrackEvent, Timecode> item in original)
                    {
                        try { if (Math.Abs(Seconds(item.Key.Start) - Seconds(item.Value)) > 1e-5) restored = false; }
                        catch { restored = false; }
                    }
                    // The final message reports the original failure and whether every event was
                    // confirmed back at its snapshot position.
                    throw new Exception(L.T("적용 실패: ") + failure.Message + (restored ? L.T("\n원래 위치로 복구했습니다.") : L.T("\n복구 실패. 즉시 Undo 또는 저장된 사본을 다시 여세요.")));
                }
            }
            finally { if (options != null) options.Dispose(); }
        }
        catch (Exception error)
        {
            MessageBox.Show(error.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Converts via milliseconds, so every comparison in this script works in seconds as a double.
    /// </summary>
    public static double Seconds(Timecode t) { return t.ToMilliseconds() / 1000.0; }
    /// <summary>
    /// Every validation failure becomes an InvalidOperationException whose message is the text
    /// shown in the outer warning box.
    /// </summary>
    public static void Require(bool condition, string message) { if (!condition) throw new InvalidOperationException(message); }

    /// <summary>
    /// Validates the active take of one audio event and describes the part of its source file to
    /// analyse: file path, take offset, event length and zero-based channel.
    /// </summary>
    static SyncSource Source(AudioEvent ev, int channel)
    {
        Require(ev.ActiveTake != null && ev.ActiveTake.Media != null, L.T("활성 오디오 테이크가 없습니다."));
        Take take = ev.ActiveTake;
        Require(!(take.Media is Subclip), L.T("서브클립/역재생 오디오는 지원하지 않습니다. 원본 이벤트를 사용하세요."));
        Require(File.Exists(take.Media.FilePath), L.T("원본 파일을 찾을 수 없습니다: ") + take.Media.FilePath);
        Require(Math.Abs(ev.PlaybackRate - 1) < 1e-9, L.T("오디오 재생속도 1.0만 지원합니다."));
        // Counts audio streams in the media file; anything but exactly one rejects the event.
        int audioStreams = 0; foreach (MediaStream stream in take.Media.Streams) if (stream is AudioStream) audioStreams++;
        Require(audioStreams == 1, L.T("오디오 스트림이 여러 개인 파일은 MVP에서 지원하지 않습니다. 분석할 스트림 하나로 준비하세요."));
        Require(take.MediaStream is AudioStream, L.T("활성 테이크가 오디오가 아닙니다."));
        double offset = Seconds(take.Offset), length = Seconds(ev.Length);
        // Events shorter than 1 s or with a negative take offset are rejected before the range
        // check.
        Require(offset >= 0 && length >= 1, L.T("오디오 이벤트는 1초 이상, 테이크 오프셋은 0 이상이어야 합니다."));
        Require(SyncMath.SourceRangeFits(offset, length, Seconds(take.MediaStream.Length)), L.T("원본 끝을 넘는 반복/루프 이벤트는 지원하지 않습니다."));
        return new SyncSource(take.Media.FilePath, offset, length, channel);
    }
}

/// <summary>
/// Per-camera working data; Events and Old are parallel lists, and Old keeps the starts read before
/// any move.
/// </summary>
public class SyncCamera
{
    public AudioEvent Audio; public SyncSource Source; public string Name;
    public List<TrackEvent> Events = new List<TrackEvent>(); public List<Timecode> Old = new List<Timecode>();
}

public class SyncOptions : Form
{
    /// <summary>
    /// names holds one label per selected event, in the same order as the grid rows and the
    /// caller's list.
    /// </summary>
    ComboBox reference; DataGridView grid; NumericUpDown duration, lag; List<string> names = new List<string>();
    /// <summary>
    /// Stays -1 until the user picks an entry; the OK handler refuses to close while it is
    /// negative.
    /// </summary>
    public int ReferenceIndex { get { return reference.SelectedIndex; } }
    /// <summary>
    /// Converts the 1-based grid choice to a zero-based channel: "1" becomes 0 and "2" becomes 1.
    /// </summary>
    public int Channel(int index) { return Convert.ToInt32(grid.Rows[index].Cells[2].Value) - 1; }
    public string EventLabel(int index) { return names[index]; }
    public double AnalysisSeconds { get { return (double)duration.Value; } }
    public double MaxLag { get { return (double)lag.Value; } }

    public SyncOptions(List<AudioEvent> events)
    {
        L.Reload();
        Text = L.T("DalvoLor 멀티캠싱크 2.1.1 — ") + events.Count + L.T("개 선택");
        Width = 880; Height = 580; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; StartPosition = FormStartPosition.CenterScreen;
        Label intro = new StableLabel(); intro.SetBounds(15, 12, 830, 42); intro.Text = L.T("어느 카메라에 맞출까요? 아래에서 소리 기준을 하나 고르세요.\n고른 기준은 그대로 두고, 나머지 카메라를 모두 맞춥니다. 외장 마이크가 있는 캠을 권장합니다."); Controls.Add(intro);
        reference = new ComboBox(); reference.DropDownStyle = ComboBoxStyle.DropDownList; reference.SetBounds(15, 62, 830, 28);
        // Each label combines track number, track name, event start and take name, and the same
        // text fills both names and the reference list.
        foreach (AudioEvent ev in events) { string text = L.T("트랙 ") + (ev.Track.Index + 1) + " (" + ev.Track.Name + L.T(") | 시작 ") + ev.Start + " | " + (ev.ActiveTake == null ? L.T("테이크 없음") : ev.ActiveTake.Name); names.Add(text); reference.Items.Add(text); }
        Controls.Add(reference);
        grid = new DataGridView(); grid.SetBounds(15, 105, 830, 280); grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false; grid.RowHeadersVisible = false; grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        grid.Columns.Add("role", L.T("역할")); grid.Columns[0].ReadOnly = true; grid.Columns[0].FillWeight = 20;
        grid.Columns.Add("file", L.T("선택한 오디오")); grid.Columns[1].ReadOnly = true; grid.Columns[1].FillWeight = 110;
        DataGridViewComboBoxColumn channel = new DataGridViewComboBoxColumn(); channel.HeaderText = L.T("분석 채널"); channel.Items.Add("1"); channel.Items.Add("2"); channel.FillWeight = 20; grid.Columns.Add(channel);
        // Every row starts with the role of a camera to move and channel "1"; the selection
        // handler then marks the chosen row as the fixed reference.
        foreach (string text in names) grid.Rows.Add(L.T("이동할 캠"), text, "1");
        foreach (DataGridViewColumn column in grid.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable;
        Controls.Add(grid);
        // Re-labels the role column on every reference change; setting SelectedIndex to -1 forces
        // the user to choose explicitly.
        reference.SelectedIndexChanged += delegate { for (int i = 0; i < grid.Rows.Count; i++) grid.Rows[i].Cells[0].Value = (i == ReferenceIndex ? L.T("★ 기준 (고정)") : L.T("이동할 캠")); }; reference.SelectedIndex = -1;
        Label channelHelp = new StableLabel(); channelHelp.SetBounds(15, 393, 830, 25); channelHelp.Text = L.T("채널은 보통 1 그대로 사용하세요. 소리가 오른쪽에만 녹음된 캠은 2로 바꾸세요."); Controls.Add(channelHelp);
        Label durationLabel = new StableLabel(); durationLabel.SetBounds(15, 432, 170, 25); durationLabel.Text = L.T("처음 비교할 길이 (초)"); Controls.Add(durationLabel);
        duration = new NumericUpDown(); duration.SetBounds(190, 430, 90, 25); duration.Minimum = 1; duration.Maximum = 600; duration.Value = 180; Controls.Add(duration);
        Label lagLabel = new StableLabel(); lagLabel.SetBounds(320, 432, 190, 25); lagLabel.Text = L.T("시작 차이 탐색 범위 (±초)"); Controls.Add(lagLabel);
        lag = new NumericUpDown(); lag.SetBounds(520, 430, 90, 25); lag.Minimum = 1; lag.Maximum = 300; lag.Value = 60; Controls.Add(lag);
        // EndEdit commits a channel cell still being edited, so Channel reads the user's last
        // choice after the form closes.
        Button ok = new RoundButton(); ok.Text = L.T("싱크 맞추기"); ok.SetBounds(620, 490, 110, 32); ok.Click += delegate { if (ReferenceIndex < 0) MessageBox.Show(L.T("맨 위에서 고정할 기준 오디오를 선택하세요.")); else { grid.EndEdit(); DialogResult = DialogResult.OK; Close(); } }; Controls.Add(ok); AcceptButton = ok;
        Button cancel = new RoundButton(); cancel.Text = L.T("취소"); cancel.SetBounds(740, 490, 105, 32); cancel.DialogResult = DialogResult.Cancel; Controls.Add(cancel); CancelButton = cancel;
        // This delegate rebuilds the labels, names and grid headers in place, keeping the current
        // reference index so the selection survives the rebuild.
        L.Selector(this, delegate { Text = "DalvoLor MultiSync 1.6.8 — " + events.Count + L.T("개 선택"); grid.EndEdit(); int selected = reference.SelectedIndex; reference.Items.Clear(); names.Clear();
            foreach (AudioEvent ev in events) { string text = L.T("트랙 ") + (ev.Track.Index + 1) + " (" + ev.Track.Name + L.T(") | 시작 ") + ev.Start + " | " + (ev.ActiveTake == null ? L.T("테이크 없음") : ev.ActiveTake.Name); names.Add(text); reference.Items.Add(text); }
            reference.SelectedIndex = selected; grid.Columns[0].HeaderText = L.T("역할"); grid.Columns[1].HeaderText = L.T("선택한 오디오"); grid.Columns[2].HeaderText = L.T("분석 채널");
            // Rows are re-labelled by index, which relies on names being rebuilt in the same event
            // order as the rows.
            for (int row = 0; row < grid.Rows.Count; row++) { grid.Rows[row].Cells[0].Value = (row == selected ? L.T("★ 기준 (고정)") : L.T("이동할 캠")); grid.Rows[row].Cells[1].Value = names[row]; } });
        Text = "DalvoLor MultiSync 1.6.8 — " + events.Count + L.T("개 선택"); grid.Columns[0].FillWeight = 30; grid.Columns[1].FillWeight = 100;
        SyncTheme.Apply(this); this.ClientSize = new Size(940, 700);
        // After theming, a combo box listing "English" goes to the top right, a control with that
        // exact text is hidden, and every other control shifts down 70 px; most are then given
        // fixed bounds again below.
        foreach (Control control in Controls)
        {
            if (control is ComboBox && ((ComboBox)control).Items.Contains("English")) control.SetBounds(750, 28, 160, 28);
            else if (control.Text == "언어 / Language") control.Visible = false;
            else control.Top += 70;
        }
        intro.SetBounds(30, 112, 880, 58); reference.SetBounds(30, 176, 880, 30); grid.SetBounds(30, 222, 880, 280);
        channelHelp.SetBounds(30, 516, 880, 30); durationLabel.SetBounds(30, 562, 250, 25); duration.SetBounds(285, 558, 100, 30); lagLabel.SetBounds(435, 562, 310, 25); lag.SetBounds(750, 558, 100, 30); ok.SetBounds(540, 632, 210, 42); cancel.SetBounds(770, 632, 140, 42); ok.BackColor = Color.FromArgb(54, 125, 221);
        SyncTheme.Header(this, "DalvoLor MultiSync", "MULTICAMERA AUDIO SYNC  /  1.6.8");
    }
}
