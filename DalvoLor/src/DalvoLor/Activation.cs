/*
 * The script's licence gate. Ensure asks the licence server through Online: a check of the stored
 * order, or the trial's status when there is none. Only an active licence or a running trial lets
 * the script go on; anything else is explained in a message box.
 */
using System;
using System.Windows.Forms;

namespace DalvoLor;
public static class Activation {
    public static bool Ensure() {
        string reason;
        try {
            string action = Online.Text(Online.HasOrder ? Online.Call("check") : Online.Trial(false), "action");
            if (action == "active" || action == "trial-active") return true;
            reason = L.T("이 PC에서 사용할 수 있는 인증이 없습니다. 서버 상태: ") + action;
        }
        catch (Exception ex) { reason = ex.Message; }
        MessageBox.Show(reason + L.T("\n\nDalvoLor Manager를 열어 24시간 체험을 시작하거나 구매 링크로 정식 인증하세요."), "DalvoLor MultiSync", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }
}
