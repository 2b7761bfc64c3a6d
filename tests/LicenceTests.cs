/*
 * The licence client against the stand-in server, the purchase link rules, a forged answer, and
 * the script's licence gate as the host editor reaches it.
 */
using System;
using System.Net;
using System.Text;
using DalvoLor;
using ScriptPortal.Vegas;
using Xunit;

/// <summary>
/// Exercises the licence client against the local licence server Stand starts, which refuses each
/// action with a message naming it, so each call is expected to throw or report that refusal. Also
/// checks which pasted texts count as a purchase link carrying an order. It serves a success answer
/// with a made-up signature from a separate listener to see it rejected. Finally it runs the
/// script's entry point on two tracks to see it stop before moving any event.
/// </summary>
public class LicenceTests {
    [Fact]
    public void RefusalFromTheServerIsThrownWithItsMessage() {
        Stand.Reset();
        // Reset leaves no stored order, so nothing else changes what the server is asked.
        var refusal = Assert.Throws<InvalidOperationException>(() => Online.Call("check"));
        Assert.Contains("'check' refused", refusal.Message);
        // Trial(true) reaches the server as the 'trial-start' action.
        Assert.Contains("'trial-start' refused", Assert.Throws<InvalidOperationException>(() => Online.Trial(true)).Message);
    }

    [Fact]
    public void PurchaseLinkMustCarryAnOrder() {
        Stand.Reset();
        // Blank input is refused with its own message before any link parsing.
        Assert.Equal("구매 링크를 붙여넣으세요.", Assert.Throws<InvalidOperationException>(() => Online.Import("  ")).Message);
        // A bare order parameter without a link, and a link whose query has no order, are both
        // refused, and neither stores an order.
        Assert.Throws<InvalidOperationException>(() => Online.Import("order=A1B2"));
        Assert.Throws<InvalidOperationException>(() => Online.Import("https://license-server.example/purchase?item=A1B2"));
        Assert.False(Online.HasOrder);
        Online.Import("https://license-server.example/purchase?order=A1B2-C3D4");
        Assert.True(Online.HasOrder);
    }

    [Fact]
    public void ForgedSuccessAnswerIsRefusedAndTheGateStaysShut() {
        // The payload claims the active state, so this test only passes if Call checks the
        // signature before trusting the payload.
        string forged = "{\"payload\":\"{\\\"action\\\":\\\"active\\\"}\",\"signature\":\"" + Convert.ToBase64String(new byte[384]) + "\"}";
        // Port 18767 is apart from the ports Stand uses, so the shared servers keep running;
        // disposing the listener stops it.
        using var server = StandIns.Serve(18767, context => { byte[] body = Encoding.UTF8.GetBytes(forged); context.Response.OutputStream.Write(body, 0, body.Length); });
        string address = Environment.GetEnvironmentVariable("DALVOLOR_LICENSE_URL");
        // The previous address is put back in finally so later tests reach the shared server
        // again.
        Environment.SetEnvironmentVariable("DALVOLOR_LICENSE_URL", "http://127.0.0.1:18767");
        try {
            Stand.Ui(() => {
                Assert.Contains("서명이 올바르지 않습니다", Assert.Throws<InvalidOperationException>(() => Online.Call("check")).Message);
                // Ensure shows the failure in a message box and returns false, so its one recorded
                // message carries the same text.
                Assert.False(Activation.Ensure());
                Assert.Contains("서명이 올바르지 않습니다", Assert.Single(Stand.Messages));
            });
        }
        finally { Environment.SetEnvironmentVariable("DALVOLOR_LICENSE_URL", address); }
    }

    [Fact]
    public void ScriptStopsAtTheGateWithoutMovingAnything() {
        var vegas = new Vegas();
        for (int i = 0; i < 2; i++) {
            var track = new Track { Index = i, Name = "cam" + i };
            track.Events.Add(new AudioEvent { Selected = true, Start = Timecode.FromSeconds(i), Length = Timecode.FromSeconds(5), Track = track });
            vegas.Project.Tracks.Add(track);
        }
        // Runs on the UI thread because the gate shows a message box, which Stand's timer answers
        // and records.
        Stand.Ui(() => new EntryPoint().FromVegas(vegas));
        Assert.Contains("'trial-status' refused", Assert.Single(Stand.Messages));
        // The second event still starts at 1000 ms, so the refusal stopped the script before any
        // move.
        Assert.Equal(1000, vegas.Project.Tracks[1].Events[0].Start.ToMilliseconds());
    }
}
