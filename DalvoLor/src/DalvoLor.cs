/*
 * Lines up a second recording against a reference by matching their sound, one camera at a time.
 * SyncProgress runs SyncBatch.Analyze on a BackgroundWorker. For each camera, SyncEngine.Analyze
 * has FFmpeg decode both sources to band-passed mono samples and gets a coarse lag from
 * SyncMath.Find's FFT cross-correlation. It then decodes short windows at the start, middle and
 * end of the common region and matches them again to confirm that lag. Any failed requirement
 * throws, so the batch yields either every result or none. Cancellation is read from the worker's
 * CancellationPending and surfaces as OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalvoLor;

public static class SyncBatch {
    /// <summary>
    /// Intervals that only touch do not count: start 0 with length 5 against start 5 gives 5 &gt;
    /// 5+1e-6, which is false.
    /// </summary>
    public static bool Overlaps(double start,double length,double otherStart,double otherLength) => start+length>otherStart+1e-6 && start<otherStart+otherLength-1e-6;

    /// <summary>
    /// Results come back in the same order as sources, and names needs at least as many entries as
    /// sources.
    /// </summary>
    public static List<SyncResult> Analyze(SyncSource reference,List<SyncSource> sources,List<string> names,double duration,double maxLag,double fps,System.ComponentModel.BackgroundWorker? worker,Action<string>? onCamera){
        var results=new List<SyncResult>();
        for(int i=0;i<sources.Count;i++){
            SyncEngine.Check(worker); // cancellation check between cameras
            // For the second of five cameras this yields "2/5 | " followed by its name.
            onCamera?.Invoke($"{i+1}/{sources.Count} | {names[i]}");
            try{ results.Add(SyncEngine.Analyze(reference,sources[i],duration,maxLag,fps,worker)); }
            catch(OperationCanceledException){throw;}
            catch(Exception ex){ throw new InvalidOperationException(names[i]+"\n"+ex.Message+L.T("\n전체 적용을 중단했습니다. 어떤 카메라도 이동하지 않았습니다."),ex); }
        }
        return results;
    }
}

/// <summary>
/// Offset is the start inside the media file in seconds, Length is the usable span after it, and
/// Channel is the input channel index given to FFmpeg's pan filter.
/// </summary>
public class SyncSource { public string Path; public double Offset,Length; public int Channel; public SyncSource(string path,double offset,double length,int channel){Path=path;Offset=offset;Length=length;Channel=channel;} }
/// <summary>
/// Lag is in seconds: reference time t matches time t+Lag in the other source. Score is the coarse
/// peak and CheckLags holds the three verification lags.
/// </summary>
public class SyncResult { public double Lag,Score; public double[] CheckLags=null!; }

/// <summary>
/// This dialog closes by itself when the work ends, after which exactly one of Cancelled, Error or
/// Results is set.
/// </summary>
public class SyncProgress:System.Windows.Forms.Form {
    System.ComponentModel.BackgroundWorker worker=new();
    System.Windows.Forms.Label status=new StableLabel();
    System.Windows.Forms.Button cancel=new RoundButton();
    bool finished;
    public bool Cancelled; public Exception? Error; public List<SyncResult>? Results;
    string currentCamera="";

    public SyncProgress(SyncSource a,List<SyncSource> sources,List<string> names,double duration,double maxLag,double fps){
        Text=L.T("DalvoLor 싱크 분석"); Width=520;Height=170;StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;MaximizeBox=false;MinimizeBox=false;
        status.SetBounds(15,15,470,50);status.Text=L.T("분석 준비 중…");Controls.Add(status);
        cancel.SetBounds(380,80,100,30);cancel.Text=L.T("취소");Controls.Add(cancel);
        worker.WorkerSupportsCancellation=true;worker.WorkerReportsProgress=true;
        cancel.Click+=(_,_)=>{worker.CancelAsync();cancel.Enabled=false;status.Text=L.T("취소 중…");};
        // A user close is turned into a cancel request, and the form stays open until the worker
        // reports completion.
        FormClosing+=(_,e)=>{if(!finished){worker.CancelAsync();e.Cancel=true;}};
        // Percentage 1 carries a new camera label and percentage 0 carries step text, so the label
        // shows the camera line above the current step.
        worker.ProgressChanged+=(_,e)=>{ if(e.ProgressPercentage==1)currentCamera=(string)e.UserState!; status.Text=currentCamera+"\r\n"+(e.ProgressPercentage==1?L.T("분석 준비 중…"):(string)e.UserState!); };
        // ReportProgress marshals the camera label to the UI thread, because DoWork runs on a pool
        // thread.
        worker.DoWork+=(_,e)=>e.Result=SyncBatch.Analyze(a,sources,names,duration,maxLag,fps,worker,name=>worker.ReportProgress(1,name));
        worker.RunWorkerCompleted+=(_,e)=>{finished=true;
            // A pending cancel wins even when the worker finished normally, so any results are
            // discarded.
            if(e.Error is OperationCanceledException || worker.CancellationPending)Cancelled=true; else if(e.Error!=null)Error=e.Error; else Results=(List<SyncResult>)e.Result!;
            // finished is set first so that FormClosing lets this Close through.
            Close();};
        SyncTheme.Apply(this);
        ClientSize=new System.Drawing.Size(650,210);
        // These bounds replace the earlier ones to fit the larger themed font.
        status.SetBounds(25,30,600,95);cancel.SetBounds(475,145,150,40);
        // The worker starts on Shown so that the Close from RunWorkerCompleted always acts on a
        // visible form.
        Shown+=(_,_)=>worker.RunWorkerAsync();
    }
}

public static class SyncEngine {
    /// <summary>
    /// This is the sample rate for all analysis, so one lag sample is 0.5 ms and 20000 samples is
    /// 10 s.
    /// </summary>
    public const int Rate=2000;
    public static string FFmpeg => RuntimeSettings.FFmpeg;

    public static void Check(System.ComponentModel.BackgroundWorker? worker){ if(worker!=null && worker.CancellationPending) throw new OperationCanceledException(); }
    /// <summary>
    /// Step text is sent as percentage 0, after a cancellation check.
    /// </summary>
    static void Status(System.ComponentModel.BackgroundWorker? w,string s){Check(w);if(w!=null)w.ReportProgress(0,s);}

    public static SyncResult Analyze(SyncSource a,SyncSource b,double duration,double maxLag,double fps,System.ComponentModel.BackgroundWorker? worker){
        EntryPoint.Require(File.Exists(FFmpeg),L.T("FFmpeg가 없습니다: ")+FFmpeg);
        // Each call gets its own temp directory, which the finally block removes even after a
        // failure.
        string dir=Path.Combine(Path.GetTempPath(),"DalvoLorSync_"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(dir);
        try{
            Status(worker,L.T("기준 오디오 추출 중…"));
            // When the whole clip was decoded, fullA uses the decoded length. For example, Length
            // 10 with duration 60 decodes 10 s, and 19990 samples give 9.995.
            double durationA=Math.Min(duration,a.Length);double[] sa=Decode(a,0,durationA,dir,worker); double fullA=durationA>=a.Length-.001? Math.Min(a.Length,sa.Length/(double)Rate):a.Length;
            Status(worker,L.T("현재 캠 오디오 추출 중…"));
            double durationB=Math.Min(duration,b.Length);double[] sb=Decode(b,0,durationB,dir,worker); double fullB=durationB>=b.Length-.001? Math.Min(b.Length,sb.Length/(double)Rate):b.Length;
            Status(worker,L.T("파형 상호상관 계산 중…"));
            // maxLag is converted to samples, so 10 s becomes 20000.
            Correlation r=SyncMath.Find(sa,sb,(int)(maxLag*Rate),MinimumOverlap(sa.Length,sb.Length),worker);
            // The peak must reach 0.15 and beat the best candidate lying more than 300 samples
            // away by 20%. Score 0.40 against a runner-up of 0.35 fails, because 0.35×1.2 = 0.42.
            EntryPoint.Require(r.Score>=.15 && r.Score>=r.Second*1.2,L.T("상관도가 낮거나 후보가 모호합니다. 이동하지 않았습니다.\n공통 발화/클랩이 있는 구간, 원본 채널, 탐색 범위를 확인하세요.\n상관도=")+r.Score.ToString("0.000")+L.T(", 다른 후보=")+r.Second.ToString("0.000"));
            // A peak within 10 samples (5 ms) of the search limit is refused, because the true
            // maximum may lie outside the range.
            EntryPoint.Require(Math.Abs(r.Lag)<maxLag*Rate-10,L.T("탐색 범위 경계에서 검출됐습니다. 시간차 탐색 범위를 늘리세요."));
            // The common region is measured on the reference timeline. For lag 2, fullA 30 and
            // fullB 20, aStart is 0, aEnd is min(30,18) = 18 and the common length is 18.
            double lag=r.Lag/(double)Rate; double aStart=Math.Max(0,-lag); double aEnd=Math.Min(fullA,fullB-lag),commonLength=aEnd-aStart;
            EntryPoint.Require(commonLength>=.5,L.T("공통 소리가 너무 짧습니다. 최소 0.5초의 겹치는 소리가 필요합니다."));
            // margin is both the distance kept from each edge and the search radius of each check. A
            // common length of 18 gives 0.3 and 6, while a common length of 1 gives 0.1 and 0.8.
            double margin=Math.Min(.3,commonLength*.1);double checkLength=Math.Min(6,commonLength-margin*2); var checkLags=new double[3];
            for(int i=0;i<checkLags.Length;i++){
                Status(worker,L.T("전체 공통 구간의 ")+(i==0?L.T("앞"):i==1?L.T("중간"):L.T("뒤"))+L.T(" 싱크 검증 중…"));
                // Windows are spread evenly from aStart+margin to aEnd−margin. For common 18
                // the slack is 18−0.6−6 = 11.4, so the positions are 0.3, 6.0 and 11.7.
                double position=aStart+margin+Math.Max(0,commonLength-2*margin-checkLength)*i/2;
                // The other window starts margin earlier and is 2×margin longer, so the chunk can
                // shift by up to ±margin inside it.
                double[] chunk=Decode(a,position,checkLength,dir,worker); double bPosition=Math.Max(0,position+lag-margin);
                double[] other=Decode(b,bPosition,checkLength+2*margin,dir,worker);
                var check=SyncMath.Find(chunk,other,(int)Math.Ceiling(2*margin*Rate),(int)(checkLength*.8*Rate),worker);
                // Shorter common regions must reach a stronger check score.
                double checkMinScore=commonLength<5?.3:.15;
                EntryPoint.Require(check.Score>=checkMinScore&&check.Score>=check.Second*1.2,L.T("앞/중간/뒤 검증 중 공통 소리를 확신할 수 없습니다. 무음·반복음·잡음 구간을 제외하고 다시 실행하세요."));
                // check.Lag is counted from bPosition, so the margin is added back. For lag 2.0,
                // margin 0.3 and check.Lag 602, the result is 2.0−0.3+0.301 = 2.001.
                checkLags[i]=lag-margin+check.Lag/(double)Rate;
                EntryPoint.Require(Math.Abs(checkLags[i]-lag)<Math.Min(.25,margin),L.T("검증 시간차가 초기 결과와 다릅니다. 드리프트 또는 잘못된 대응 구간일 수 있습니다."));
            }
            double minLag=Math.Min(checkLags[0],Math.Min(checkLags[1],checkLags[2])),maxCheckLag=Math.Max(checkLags[0],Math.Max(checkLags[1],checkLags[2]));
            // The three lags may spread by at most one frame, for example 33.3 ms at 30 fps. The
            // result is the midpoint of the lowest and highest check lag.
            EntryPoint.Require((maxCheckLag-minLag)*fps<=1,L.T("녹화 앞·중간·뒤 시간차가 1프레임 이상 달라집니다. 단순 이동으로 해결하기 어려운 드리프트입니다. 이동하지 않았습니다."));
            return new SyncResult{Lag=(minLag+maxCheckLag)/2,Score=r.Score,CheckLags=checkLags};
        } finally { try{Directory.Delete(dir,true);}catch{} }
    }

    /// <summary>
    /// Overlap is 70% of the shorter signal, clamped to 1000–30000 samples (0.5–15 s). For example,
    /// 10000 and 40000 samples give 7000.
    /// </summary>
    public static int MinimumOverlap(int a,int b)=>Math.Max(1000,Math.Min(30000,(int)(Math.Min(a,b)*0.7)));

    public static double[] Decode(SyncSource source,double localStart,double duration,string dir,System.ComponentModel.BackgroundWorker? worker){
        // The requested range must fit inside the source with 1 ms of tolerance. The GUID file
        // name keeps repeated decodes in the same directory apart.
        Check(worker); EntryPoint.Require(localStart>=0&&localStart+duration<=source.Length+.001,L.T("분석 구간이 이벤트 범위를 벗어났습니다.")); string tmp=Path.Combine(dir,Guid.NewGuid().ToString("N")+".pcm");
        // Because -ss comes after -i, FFmpeg decodes and discards up to the start point. The
        // filter keeps the chosen channel, band-passes it to 150–850 Hz, resamples to Rate and
        // writes raw 16-bit samples.
        string args="-nostdin -hide_banner -loglevel error -y -i "+Quote(source.Path)+" -ss "+F(source.Offset+localStart)+" -t "+F(duration)+" -map 0:a:0 -vn -sn -dn -af "+Quote("pan=mono|c0=c"+source.Channel+",highpass=f=150,lowpass=f=850")+" -ar "+Rate+" -ac 1 -c:a pcm_s16le -f s16le "+Quote(tmp);
        var errors=new System.Text.StringBuilder(); using var p=new System.Diagnostics.Process();
        p.StartInfo=new(FFmpeg,args){UseShellExecute=false,CreateNoWindow=true,RedirectStandardError=true};
        // stderr arrives on another thread, so appends are locked and capped near 8000 characters.
        p.ErrorDataReceived+=(_,e)=>{if(e.Data!=null)lock(errors)if(errors.Length<8000)errors.AppendLine(e.Data);};
        p.Start();p.BeginErrorReadLine(); var sw=System.Diagnostics.Stopwatch.StartNew();
        // Polling every 100 ms allows cancellation and a 5-minute limit. The final untimed
        // WaitForExit lets the asynchronous stderr reading finish before the text is used.
        try{while(!p.WaitForExit(100)){Check(worker);if(sw.Elapsed.TotalMinutes>5)throw new Exception(L.T("FFmpeg 추출 제한시간(5분)을 넘었습니다."));}p.WaitForExit();Check(worker);EntryPoint.Require(p.ExitCode==0,L.T("FFmpeg 추출 실패. 채널/코덱/파일 경로를 확인하세요.\n")+errors);}
        finally{if(!p.HasExited){p.Kill();p.WaitForExit();}}
        byte[] data=File.ReadAllBytes(tmp);File.Delete(tmp);
        // FFmpeg writes S16LE PCM. The S16LE format itself determines its two-byte sample step.
        int n=data.Length/2; bool tail=Math.Abs(localStart+duration-source.Length)<=.001; double deficit=duration-n/(double)Rate;
        // A shortfall of up to 50 ms is accepted anywhere. At the tail it may reach min(0.25 s,
        // 10%) if at least 1000 samples arrived, so 9.8 s of a requested 10 s passes.
        bool allowedTail=tail&&deficit<=Math.Min(.25,duration*.1)&&n>=1000;
        EntryPoint.Require(n>0&&(deficit<=.05||allowedTail),L.T("오디오 추출 길이가 요청보다 짧습니다. 파일이나 구간을 확인하세요.")+"\nRequested: "+duration.ToString("F6",System.Globalization.CultureInfo.InvariantCulture)+" s; decoded: "+(n/(double)Rate).ToString("F6",System.Globalization.CultureInfo.InvariantCulture)+" s; source offset: "+(source.Offset+localStart).ToString("F6",System.Globalization.CultureInfo.InvariantCulture));
        // Samples are scaled to [−1,1) and the mean is subtracted, and the energy of the centred
        // signal is summed.
        var x=new double[n]; double m=0; for(int i=0;i<n;i++){x[i]=BitConverter.ToInt16(data,2*i)/32768.0;m+=x[i];}m/=n;double e=0;for(int i=0;i<n;i++){x[i]-=m;e+=x[i]*x[i];}
        // A mean power of 1e-9 or less counts as silence.
        EntryPoint.Require(e/n>1e-9, L.T("분석 채널이 무음이거나 신호가 너무 작습니다. 다른 원본 채널을 선택하세요.")); return x;
    }
    /// <summary>
    /// The invariant culture keeps a period as the decimal separator in FFmpeg arguments whatever
    /// the system locale.
    /// </summary>
    static string F(double d)=>d.ToString("0.000000",System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Paths are wrapped in double quotes, so a path that contains one is refused.
    /// </summary>
    static string Quote(string s){EntryPoint.Require(s.IndexOf('"')<0,L.T("경로에 허용되지 않는 따옴표가 있습니다."));return "\""+s+"\"";}
}

/// <summary>
/// Lag is in samples, Score is the normalized peak in [0,1], and Second is the best score more than
/// 300 samples from the peak.
/// </summary>
public class Correlation { public int Lag; public double Score,Second; }
public static class SyncMath {
    /// <summary>
    /// All values must be finite, the offset non-negative, both lengths positive, and the range
    /// must end within 1 ms of the stream length.
    /// </summary>
    public static bool SourceRangeFits(double offset,double length,double streamLength)=>!double.IsNaN(offset)&&!double.IsNaN(length)&&!double.IsNaN(streamLength)&&!double.IsInfinity(offset)&&!double.IsInfinity(length)&&!double.IsInfinity(streamLength)&&offset>=0&&length>0&&streamLength>0&&offset+length<=streamLength+.001;
    /// <summary>
    /// (aStart−lag) is snapped to the nearest frame with halves rounded away from zero. For aStart
    /// 0, lag 0.51 and 30 fps, −15.3 frames becomes −15, which is −0.5 s.
    /// </summary>
    public static double TargetStart(double aStart,double lag,double fps)=>Math.Round((aStart-lag)*fps,MidpointRounding.AwayFromZero)/fps;
    // normalized cross-correlation, robust when the end of the clip has silence
    public static Correlation Find(double[] a,double[] b,int maxLag,int minOverlap,System.ComponentModel.BackgroundWorker? worker){
        // Padding to a power of two of at least a+b−1 keeps the circular correlation free of
        // wrap-around: 3000+5000−1 = 7999 pads to 8192.
        int n=1;while(n<a.Length+b.Length-1)n<<=1;var ar=new double[n];var ai=new double[n];var br=new double[n];var bi=new double[n];
        Array.Copy(a,ar,a.Length);Array.Copy(b,br,b.Length);FFT(ar,ai,false,worker);FFT(br,bi,false,worker);
        // Multiplying by the conjugate of A makes the inverse transform give c[k] = Σ a[i]·b[i+k],
        // with negative k stored at index n+k.
        for(int i=0;i<n;i++){double rr=ar[i]*br[i]+ai[i]*bi[i];ai[i]=ar[i]*bi[i]-ai[i]*br[i];ar[i]=rr;}
        FFT(ar,ai,true,worker); var ea=Energy(a);var eb=Energy(b);
        // The lag range is narrowed so that at least minOverlap samples overlap, and it fails when
        // no lag qualifies.
        int minLag=Math.Max(-maxLag,-a.Length+minOverlap),maxValid=Math.Min(maxLag,b.Length-minOverlap); EntryPoint.Require(minLag<=maxValid,L.T("상호상관을 계산할 공통 길이가 부족합니다.")); var correlations=new double[maxValid-minLag+1]; var best=new Correlation();
        // Each lag is divided by the energies of only the overlapping parts, taken from prefix
        // sums, so partial overlaps stay comparable. The absolute value also matches inverted
        // polarity.
        for(int k=minLag;k<=maxValid;k++){int aStart=Math.Max(0,-k),aEnd=Math.Min(a.Length,b.Length-k);double denom=(ea[aEnd]-ea[aStart])*(eb[aEnd+k]-eb[aStart+k]); double s=denom>1e-16?Math.Min(1,Math.Abs(ar[k<0?n+k:k])/Math.Sqrt(denom)):0;correlations[k-minLag]=s;if(s>best.Score){best.Score=s;best.Lag=k;}}
        // Lags within 300 samples (150 ms) are excluded so that the peak's own shoulder does not
        // count as a rival.
        for(int k=minLag;k<=maxValid;k++) if(Math.Abs(k-best.Lag)>300) best.Second=Math.Max(best.Second,correlations[k-minLag]);
        SyncEngine.Check(worker);return best;
    }
    /// <summary>
    /// e[i] is the sum of squares of the first i samples, so e[end]−e[start] gives any range.
    /// </summary>
    static double[] Energy(double[] x){var e=new double[x.Length+1];for(int i=0;i<x.Length;i++)e[i+1]=e[i]+x[i]*x[i];return e;}
    /// <summary>
    /// This is an in-place iterative radix-2 transform that needs a power-of-two length, and it
    /// begins with a bit-reversal permutation.
    /// </summary>
    static void FFT(double[] re,double[] im,bool inverse,System.ComponentModel.BackgroundWorker? worker){int n=re.Length;for(int i=1,j=0;i<n;i++){int bit=n>>1;for(;(j&bit)!=0;bit>>=1)j^=bit;j^=bit;if(i<j){(re[i],re[j])=(re[j],re[i]);(im[i],im[j])=(im[j],im[i]);}}
        // The inverse transform uses the positive angle and divides by n. Cancellation is checked
        // once per stage.
        for(int len=2;len<=n;len<<=1){SyncEngine.Check(worker);double angle=(inverse?2:-2)*Math.PI/len,wr=Math.Cos(angle),wi=Math.Sin(angle);for(int i=0;i<n;i+=len){double cr=1,ci=0;for(int k=0;k<len/2;k++){int u=i+k,v=u+len/2;double tr=re[v]*cr-im[v]*ci,ti=re[v]*ci+im[v]*cr;re[v]=re[u]-tr;im[v]=im[u]-ti;re[u]+=tr;im[u]+=ti;double t=cr*wr-ci*wi;ci=cr*wi+ci*wr;cr=t;}}} if(inverse)for(int i=0;i<n;i++){re[i]/=n;im[i]/=n;}}
}

/// <summary>
/// The group must hold exactly one audio item, either alone or together with exactly one video
/// item.
/// </summary>
public static class SyncGroupPolicy { public static bool Accepts(int audio,int video,int total)=>audio==1 && ((video==0 && total==1)||(video==1 && total==2)); }

internal static class SyncTheme {
    internal static void Apply(System.Windows.Forms.Form f){
        // Scaling is off and the font is set in pixels so that the fixed pixel bounds hold. Only
        // the form's direct child controls are styled.
        f.AutoScaleMode=System.Windows.Forms.AutoScaleMode.None; f.Font=new("Segoe UI",14,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Pixel);f.BackColor=System.Drawing.Color.FromArgb(24,33,45);f.ForeColor=System.Drawing.Color.White;
        foreach(System.Windows.Forms.Control c in f.Controls){c.BackColor=f.BackColor;c.ForeColor=System.Drawing.Color.FromArgb(185,201,220);c.Font=f.Font;
            if(c is System.Windows.Forms.Button){c.BackColor=System.Drawing.Color.FromArgb(48,67,91);c.ForeColor=System.Drawing.Color.White;((System.Windows.Forms.Button)c).FlatStyle=System.Windows.Forms.FlatStyle.Flat;((System.Windows.Forms.Button)c).FlatAppearance.BorderSize=0;}
            if(c is System.Windows.Forms.ComboBox || c is System.Windows.Forms.NumericUpDown){c.BackColor=System.Drawing.Color.FromArgb(36,49,67);c.ForeColor=System.Drawing.Color.White;}
            if(c is System.Windows.Forms.DataGridView g){g.EnableHeadersVisualStyles=false;g.BackgroundColor=System.Drawing.Color.FromArgb(36,49,67);g.BorderStyle=System.Windows.Forms.BorderStyle.None;g.GridColor=System.Drawing.Color.FromArgb(57,71,91);g.ColumnHeadersDefaultCellStyle.BackColor=System.Drawing.Color.FromArgb(48,67,91);g.ColumnHeadersDefaultCellStyle.ForeColor=System.Drawing.Color.White;g.ColumnHeadersHeight=34;g.DefaultCellStyle.BackColor=System.Drawing.Color.FromArgb(36,49,67);g.DefaultCellStyle.ForeColor=System.Drawing.Color.White;g.DefaultCellStyle.SelectionBackColor=System.Drawing.Color.FromArgb(54,125,221);g.DefaultCellStyle.SelectionForeColor=System.Drawing.Color.White;g.RowTemplate.Height=32;foreach(System.Windows.Forms.DataGridViewRow r in g.Rows)r.Height=32;}
        }
    }
    internal static void Header(System.Windows.Forms.Form f,string title,string subtitle){
        // Adds a title and subtitle label at fixed pixel positions, in the form's background
        // colour.
        f.Controls.Add(new StableLabel{Text=title,Left=30,Top=23,Width=650,Height=43,Font=new("Segoe UI",30,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Pixel),BackColor=f.BackColor,ForeColor=System.Drawing.Color.White});
        f.Controls.Add(new StableLabel{Text=subtitle,Left=32,Top=72,Width=860,Height=24,Font=new("Segoe UI",12,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Pixel),BackColor=f.BackColor,ForeColor=System.Drawing.Color.FromArgb(100,169,246)});
    }
}
