/*
 * Chooses between Korean, in which every text is written, and English. T looks a Korean text up in
 * the table below while English is chosen. Selector adds the language drop-down to a window; a new
 * choice is saved in DataDir, the window's controls are retranslated through the table, and the
 * caller's callback then rebuilds the texts it composes itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DalvoLor;
/// <summary>
/// Korean is the one piece of state that T, Selector and Retranslate share, so a change made
/// through any window's selector applies at once to every later T call in the process. A text
/// passed to T is translated only when it matches a table key character for character, including
/// spaces and line breaks, so callers translate fixed pieces and append variable parts afterwards,
/// as Activation does with the server status.
/// </summary>
public static class L {
    /// <summary>
    /// True while Korean is chosen, which is also the choice when none is saved.
    /// </summary>
    public static bool Korean { get; private set; } = true;
    /// <summary>
    /// Each read of this path goes through Online.DataDir, which creates the folder when missing.
    /// Reload reads the file as English only when its trimmed content is exactly "en", so a file
    /// holding "EN" or "english" still leaves Korean chosen.
    /// </summary>
    static string Choice => Path.Combine(Online.DataDir, "language.txt");

    /// <summary>
    /// Reads the saved choice, so a choice made in one window holds in the next.
    /// </summary>
    public static void Reload() { Korean = !File.Exists(Choice) || File.ReadAllText(Choice).Trim() != "en"; }
    /// <summary>
    /// Under Korean the text comes back unchanged without a lookup. Under English a text with no
    /// entry also comes back as it is: T("취소") gives "Cancel", while T("abc") gives "abc". Under
    /// English a null text reaches Dictionary.TryGetValue, which throws ArgumentNullException;
    /// under Korean it is returned as null.
    /// </summary>
    public static string T(string text) => !Korean && English.TryGetValue(text, out string english) ? english : text;

    /// <summary>
    /// Both windows look for the label text "언어 / Language" and the item "English" to place the
    /// two controls.
    /// </summary>
    public static ComboBox Selector(Form form, Action onChange) {
        // DropDownList lets the user pick only one of the two items and never type a text, so
        // SelectedIndex is 0 or 1 after any user choice.
        var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        // The item order gives the index its meaning, 0 for Korean and 1 for English, which the
        // lines below rely on. Neither item text is a table key, so Retranslate leaves both items
        // as they are in either language.
        box.Items.AddRange(new object[] { "한국어", "English" });
        // The initial index is set before the handler is attached, so showing the saved choice
        // neither writes the file nor retranslates the window.
        box.SelectedIndex = Korean ? 0 : 1;
        box.SelectedIndexChanged += delegate {
            // The handler returns when the selected item already matches the current language.
            // Re-selecting the shown item therefore neither rewrites the file nor calls onChange.
            if ((box.SelectedIndex == 0) == Korean) return;
            Korean = box.SelectedIndex == 0;
            // Only "ko" or "en" is written, the two values Reload tells apart, so the next window
            // opened starts in this language.
            File.WriteAllText(Choice, Korean ? "ko" : "en");
            // Only control texts that equal a table entry exactly are swapped. Texts built by
            // concatenation, such as "Trial active\nTime left: " followed by a number, match no
            // key and keep their old language until onChange rebuilds them.
            Retranslate(form.Controls);
            // The callback runs after the fixed texts are already switched and Korean already
            // holds the new value. Any T call it makes therefore returns the new language.
            onChange();
            // Not every control repaints itself when its text changes (a grid's column headers
            // under Mono do not), so the whole window is repainted.
            form.Invalidate(true);
        };
        // The label's text is bilingual and is not a table key, so it reads the same in both
        // languages and Retranslate never touches it. Being a StableLabel, it is not repainted
        // when given the text it already shows.
        form.Controls.Add(new StableLabel { Text = "언어 / Language", Width = 120 });
        // The label and the box are appended to the form's own Controls, not to a panel. Placing
        // them is left to the caller.
        form.Controls.Add(box);
        // The box is returned so the caller can position it next to the label.
        return box;
    }

    /// <summary>
    /// The walk is depth-first through nested containers, so controls inside panels and group boxes
    /// are switched as well as those directly on the form.
    /// </summary>
    static void Retranslate(Control.ControlCollection controls) {
        foreach (Control c in controls) {
            // The lookup table depends on the language just chosen. Switching to Korean maps
            // English text back through Hangul, and switching to English maps Korean text through
            // English, so a button reading "취소" becomes "Cancel" and later "취소" again. A text
            // found in neither table is left unchanged.
            if (Korean ? Hangul.TryGetValue(c.Text, out string text) : English.TryGetValue(c.Text, out text)) c.Text = text;
            // Children are visited whether or not the parent's text was changed. A container with
            // an untranslatable or empty text still has its contents switched.
            Retranslate(c.Controls);
        }
    }

    /// <summary>
    /// Keys are the exact Korean texts passed to T, and entries that begin with a line break or end
    /// with a space are pieces callers join to other text, as in "설치 실패: " followed by an error
    /// message. Indexer-style initialisation means a repeated key silently keeps its last value. A
    /// repeated English value makes the Hangul initializer throw, which surfaces as a
    /// TypeInitializationException on the first use of L.
    /// </summary>
    static readonly Dictionary<string, string> English = new Dictionary<string, string> {
        ["DalvoLor MultiSync · 체험 / 정식 인증 · 1.3.1"] = "DalvoLor MultiSync · Trial / Licence · 1.3.1",
        ["첫 실행 PC가 자동 등록됩니다. 키나 비밀번호 입력은 없습니다.\n인터넷 연결이 필요합니다."] = "The PC is registered automatically on first run. No key or password is needed.\nAn internet connection is required.",
        ["자동 인증 / 상태 확인"] = "Activate / Check status",
        ["이 PC 인증 해제"] = "Release this PC",
        ["인증을 확인하려면 위 버튼을 누르세요."] = "Press the button above to check the licence.",
        ["PC 이전용 다운로드 주소"] = "Download link for moving to another PC",
        ["이전용 링크 복사"] = "Copy transfer link",
        ["해제 후 링크 다시 찾기"] = "Find link again after release",
        ["이 PC의 사용을 해제할까요? 기존 ZIP은 무효가 됩니다.\n해제 후 표시되는 새 다운로드 링크를 새 PC에서 사용하세요."] = "Release this PC? The existing ZIP will no longer work.\nUse the new download link shown after the release on the new PC.",
        ["PC 인증 해제"] = "Release PC",
        ["FFmpeg 설치 / Install"] = "Install FFmpeg",
        ["다운로드 취소"] = "Cancel download",
        ["처음 한 번만 설치합니다. 기존 ffmpeg.exe는 변경하지 않습니다."] = "Installed once only. An existing ffmpeg.exe is left unchanged.",
        ["24시간 체험 시작 / Start Trial"] = "Start 24-hour trial",
        ["구매 페이지 / Buy"] = "Buy",
        ["정식 버전 인증 완료 / Licensed"] = "Licensed",
        ["정식 구매 연결 / Activate Purchase"] = "Activate purchase",
        ["결제 확인 페이지의 고객 전용 구매 링크를 아래에 붙여넣으세요."] = "Paste your personal purchase link from the payment confirmation page below.",
        ["체험은 PC당 1회, 시작부터 24시간입니다. 구매 후 재설치 없이 전환됩니다."] = "One trial per PC, lasting 24 hours from its start. A purchase switches over without reinstalling.",
        ["구매 정보가 있습니다. 자동 인증을 사용하세요."] = "A purchase is stored. Use automatic activation.",
        ["지금부터 24시간 무료 체험을 시작할까요?\n프로그램을 닫아도 시간이 흐릅니다. PC당 한 번만 가능합니다."] = "Start the free 24-hour trial now?\nTime keeps running while the program is closed. Only once per PC.",
        ["정식 인증이 확인되었습니다. VEGAS에서 온라인 DLL을 실행하세요."] = "The licence is confirmed. Run the online DLL in VEGAS.",
        ["이전용 링크를 확인했습니다. 아래 링크를 복사해 새 PC에서 다운로드하세요.\n이 창을 다시 열어도 서버에서 링크를 찾아 표시합니다."] = "The transfer link is ready. Copy the link below and download on the new PC.\nReopening this window finds the link on the server again.",
        ["24시간 무료 체험을 시작하거나 구매 링크로 정식 인증하세요.\n이미 체험 중이면 자동 인증 / 상태 확인을 누르세요."] = "Start the free 24-hour trial or activate with your purchase link.\nIf a trial is running, press Activate / Check status.",
        ["서버 확인이 끝난 뒤 창을 닫아주세요."] = "Close the window after the server check has finished.",
        ["ffmpeg.exe가 이미 있습니다. 기존 파일을 그대로 사용합니다."] = "ffmpeg.exe is already there. The existing file is used as it is.",
        ["FFmpeg 9.0.2 (GPL v3)를 Gyan의 공식 GitHub 배포처에서 직접 받습니다.\n약 115MB 다운로드와 설치 공간이 필요합니다. 설치할까요?\n배포처: github.com/GyanD/codexffmpeg"] = "FFmpeg 9.0.2 (GPL v3) is downloaded directly from Gyan's official GitHub releases.\nAbout 115 MB of download and disk space is needed. Install it?\nSource: github.com/GyanD/codexffmpeg",
        ["FFmpeg 설치"] = "FFmpeg install",
        ["다운로드 준비 중…"] = "Preparing the download…",
        ["FFmpeg 설치 완료. VEGAS에서 멀티싱크를 실행할 수 있습니다."] = "FFmpeg is installed. MultiSync can now run in VEGAS.",
        ["다운로드를 취소했습니다. 다시 설치 버튼을 누르면 됩니다."] = "The download was cancelled. Press the install button to try again.",
        ["설치 실패: "] = "Install failed: ",
        ["\n폴더 쓰기 권한과 인터넷 연결을 확인하세요. 인증은 변경되지 않았습니다."] = "\nCheck the folder's write permission and the internet connection. The licence is unchanged.",
        ["서버에 확인 중입니다…"] = "Checking with the server…",
        ["인증을 확인하려면 자동 인증 버튼을 누르세요.\n이전에 해제했다면 ‘해제 후 링크 다시 찾기’를 누르세요."] = "Press Activate to check the licence.\nIf you released this PC earlier, press ‘Find link again after release’.",
        ["\n해제가 처리됐을 수 있습니다. ‘해제 후 링크 다시 찾기’를 눌러주세요."] = "\nThe release may have gone through. Press ‘Find link again after release’.",
        [" 링크를 직접 복사해 보관하세요."] = " Copy the link and keep it yourself.",
        ["무료 체험 인증 완료 / Trial active\n남은 시간: "] = "Trial active\nTime left: ",
        ["분. VEGAS에서 DLL을 실행하세요."] = " min. Run the DLL in VEGAS.",
        ["\n전체 적용을 중단했습니다. 어떤 카메라도 이동하지 않았습니다."] = "\nThe whole apply was stopped. No camera was moved.",
        ["DalvoLor 싱크 분석"] = "DalvoLor sync analysis",
        ["분석 준비 중…"] = "Preparing the analysis…",
        ["취소"] = "Cancel",
        ["취소 중…"] = "Cancelling…",
        ["FFmpeg가 없습니다: "] = "FFmpeg is missing: ",
        ["기준 오디오 추출 중…"] = "Extracting the reference audio…",
        ["현재 캠 오디오 추출 중…"] = "Extracting this camera's audio…",
        ["파형 상호상관 계산 중…"] = "Computing the cross-correlation…",
        ["상관도가 낮거나 후보가 모호합니다. 이동하지 않았습니다.\n공통 발화/클랩이 있는 구간, 원본 채널, 탐색 범위를 확인하세요.\n상관도="] = "The correlation is low or the candidates are ambiguous. Nothing was moved.\nCheck for a stretch with shared speech or a clap, the source channel and the search range.\nCorrelation=",
        [", 다른 후보="] = ", other candidate=",
        ["탐색 범위 경계에서 검출됐습니다. 시간차 탐색 범위를 늘리세요."] = "The match lies at the edge of the search range. Widen the offset search range.",
        ["공통 소리가 너무 짧습니다. 최소 0.5초의 겹치는 소리가 필요합니다."] = "The shared sound is too short. At least 0.5 s of overlapping sound is needed.",
        ["전체 공통 구간의 "] = "Verifying the sync at the ",
        ["앞"] = "start",
        ["중간"] = "middle",
        ["뒤"] = "end",
        [" 싱크 검증 중…"] = " of the common region…",
        ["앞/중간/뒤 검증 중 공통 소리를 확신할 수 없습니다. 무음·반복음·잡음 구간을 제외하고 다시 실행하세요."] = "The shared sound could not be confirmed at the start, middle or end. Leave out silent, repetitive or noisy stretches and run again.",
        ["검증 시간차가 초기 결과와 다릅니다. 드리프트 또는 잘못된 대응 구간일 수 있습니다."] = "A verified offset differs from the first result. This may be drift or a wrong match.",
        ["녹화 앞·중간·뒤 시간차가 1프레임 이상 달라집니다. 단순 이동으로 해결하기 어려운 드리프트입니다. 이동하지 않았습니다."] = "The offsets at the start, middle and end differ by more than one frame. This drift can't be fixed by a simple move. Nothing was moved.",
        ["분석 구간이 이벤트 범위를 벗어났습니다."] = "The analysed range lies outside the event.",
        ["FFmpeg 추출 제한시간(5분)을 넘었습니다."] = "FFmpeg extraction took longer than its 5-minute limit.",
        ["FFmpeg 추출 실패. 채널/코덱/파일 경로를 확인하세요.\n"] = "FFmpeg extraction failed. Check the channel, codec and file path.\n",
        ["오디오 추출 길이가 요청보다 짧습니다. 파일이나 구간을 확인하세요."] = "Less audio was extracted than requested. Check the file or the range.",
        ["분석 채널이 무음이거나 신호가 너무 작습니다. 다른 원본 채널을 선택하세요."] = "The analysed channel is silent or too quiet. Choose another source channel.",
        ["경로에 허용되지 않는 따옴표가 있습니다."] = "The path contains a quotation mark, which is not allowed.",
        ["상호상관을 계산할 공통 길이가 부족합니다."] = "The common length is too short for the cross-correlation.",
        ["카메라들의 오디오를 각각 하나씩, 2개 이상 선택하세요. 영상이 함께 선택돼도 괜찮습니다."] = "Select one audio event per camera, two or more in all. Selected video is fine too.",
        ["지원 범위 밖의 프로젝트 프레임레이트입니다."] = "The project frame rate is out of the supported range.",
        ["오디오는 단독 이벤트이거나 영상 1개와 묶인 그룹이어야 합니다. 여러 오디오가 묶여 있다면 먼저 그룹을 해제하세요."] = "The audio must be a lone event or grouped with one video. Ungroup several grouped audio events first.",
        ["기준과 같은 그룹입니다. 카메라별로 그룹을 나누세요."] = "This is in the reference's group. Split the groups by camera.",
        ["그룹에 잠긴 이벤트가 있습니다."] = "The group holds a locked event.",
        ["다른 카메라와 그룹이 겹칩니다."] = "The group overlaps another camera's.",
        ["각 카메라는 영상 1개 + 내장 오디오 1개의 그룹이어야 합니다."] = "Each camera must be a group of one video and its own audio.",
        ["영상의 활성 테이크가 없습니다."] = "The video has no active take.",
        ["영상 서브클립/역재생은 지원하지 않습니다."] = "Video subclips and reversed video are not supported.",
        ["영상 속도 엔벌로프를 제거하세요."] = "Remove the video speed envelope.",
        ["영상의 반복/루프 범위는 지원하지 않습니다."] = "Looped video ranges are not supported.",
        ["영상과 내장 오디오는 같은 원본 파일이어야 합니다."] = "The video and its audio must come from the same source file.",
        ["영상 재생속도는 1.0이어야 합니다."] = "The video playback rate must be 1.0.",
        ["영상과 오디오의 내부 싱크가 이미 어긋나 있습니다. 먼저 복구하세요."] = "The video and audio are already out of sync with each other. Fix that first.",
        ["\n어떤 카메라도 이동하지 않았습니다."] = "\nNo camera was moved.",
        ["\n반올림 후 예상 오차가 1프레임을 넘습니다. 전체 이동을 중단합니다."] = "\nAfter rounding, the expected error exceeds one frame. The whole move is stopped.",
        ["\n이동하면 0초 이전으로 갑니다. 모든 캠을 함께 오른쪽으로 옮긴 뒤 다시 실행하세요. 전체 이동을 중단합니다."] = "\nThe move would go before 0 s. Move all cameras right together and run again. The whole move is stopped.",
        ["이동 후 같은 트랙의 이벤트가 겹칩니다. 카메라별로 별도 트랙에 놓으세요. 전체 이동을 중단합니다."] = "After the move, events on the same track would overlap. Put each camera on its own track. The whole move is stopped.",
        ["이벤트 위치 적용 검증 실패"] = "The event positions could not be verified after applying",
        ["적용 실패: "] = "Apply failed: ",
        ["\n원래 위치로 복구했습니다."] = "\nEverything was put back where it was.",
        ["\n복구 실패. 즉시 Undo 또는 저장된 사본을 다시 여세요."] = "\nRestoring failed. Undo at once or reopen a saved copy.",
        ["활성 오디오 테이크가 없습니다."] = "There is no active audio take.",
        ["서브클립/역재생 오디오는 지원하지 않습니다. 원본 이벤트를 사용하세요."] = "Subclip and reversed audio are not supported. Use the original event.",
        ["원본 파일을 찾을 수 없습니다: "] = "The source file cannot be found: ",
        ["오디오 재생속도 1.0만 지원합니다."] = "Only an audio playback rate of 1.0 is supported.",
        ["오디오 스트림이 여러 개인 파일은 MVP에서 지원하지 않습니다. 분석할 스트림 하나로 준비하세요."] = "Files with several audio streams are not supported yet. Prepare a file with the one stream to analyse.",
        ["활성 테이크가 오디오가 아닙니다."] = "The active take is not audio.",
        ["오디오 이벤트는 1초 이상, 테이크 오프셋은 0 이상이어야 합니다."] = "An audio event must be at least 1 s long and its take offset at least 0.",
        ["원본 끝을 넘는 반복/루프 이벤트는 지원하지 않습니다."] = "Events that loop past the end of their source are not supported.",
        ["DalvoLor 멀티캠싱크 2.1.1 — "] = "DalvoLor MultiCam Sync 2.1.1 — ",
        ["개 선택"] = " selected",
        ["어느 카메라에 맞출까요? 아래에서 소리 기준을 하나 고르세요.\n고른 기준은 그대로 두고, 나머지 카메라를 모두 맞춥니다. 외장 마이크가 있는 캠을 권장합니다."] = "Which camera should the others follow? Choose one sound reference below.\nThe reference stays where it is and every other camera is lined up to it. A camera with an external microphone is best.",
        ["트랙 "] = "Track ",
        [") | 시작 "] = ") | start ",
        ["테이크 없음"] = "no take",
        ["역할"] = "Role",
        ["선택한 오디오"] = "Selected audio",
        ["분석 채널"] = "Channel",
        ["이동할 캠"] = "Camera to move",
        ["★ 기준 (고정)"] = "★ Reference (fixed)",
        ["채널은 보통 1 그대로 사용하세요. 소리가 오른쪽에만 녹음된 캠은 2로 바꾸세요."] = "Usually keep channel 1. For a camera that recorded sound on the right only, choose 2.",
        ["처음 비교할 길이 (초)"] = "Length to compare (s)",
        ["시작 차이 탐색 범위 (±초)"] = "Offset search range (± s)",
        ["싱크 맞추기"] = "Sync",
        ["맨 위에서 고정할 기준 오디오를 선택하세요."] = "Choose the reference audio to keep fixed at the top.",
        ["구매 링크를 붙여넣으세요."] = "Paste the purchase link.",
        ["구매 링크 형식이 올바르지 않습니다. 결제 확인 페이지의 링크 전체를 붙여넣으세요."] = "The purchase link is malformed. Paste the whole link from the payment confirmation page.",
        ["인증 서버가 요청을 거절했습니다: "] = "The licence server refused the request: ",
        ["인증 서버에 연결할 수 없습니다. 인터넷 연결을 확인하세요.\n"] = "The licence server cannot be reached. Check the internet connection.\n",
        ["인증 서버의 응답 서명이 올바르지 않습니다. 응답을 사용하지 않았습니다."] = "The licence server's answer has an invalid signature, so it was not used.",
        ["이 PC에서 사용할 수 있는 인증이 없습니다. 서버 상태: "] = "This PC has no licence to use. Server status: ",
        ["\n\nDalvoLor Manager를 열어 24시간 체험을 시작하거나 구매 링크로 정식 인증하세요."] = "\n\nOpen the DalvoLor Manager to start the 24-hour trial or to activate your purchase link.",
        ["FFmpeg 다운로드 중… "] = "Downloading FFmpeg… ",
        ["FFmpeg 압축 해제 중…"] = "Extracting FFmpeg…",
        ["받은 압축 파일에 bin/ffmpeg.exe가 없습니다."] = "The downloaded archive holds no bin/ffmpeg.exe.",
    };
    /// <summary>
    /// The reverse table is built from English when the class is initialised, so English must stay
    /// declared above it: static fields initialise in textual order, and English would still be
    /// null here otherwise. ToDictionary requires each English value to occur once, because
    /// "Cancel" can map back to only one Korean text.
    /// </summary>
    static readonly Dictionary<string, string> Hangul = English.ToDictionary(pair => pair.Value, pair => pair.Key);
}
