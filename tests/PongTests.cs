using System;
using System.IO;
using System.Reflection.Emit;
using Photon.Pun;
using UnityEngine;
using Xunit;

// The stand-ins are static: one class, so tests run in turn, each in a fresh level.
public class PongTests
{
    private readonly StringWriter _log = new();
    private PlayerAvatar _avatar;
    private AudioReactiveValuableDirect _pong;

    private void SpawnAndGrab(bool offline = true, bool master = true, bool health = true)
    {
        Engine.LoadLevel();
        (PhotonNetwork.OfflineMode, PhotonNetwork.IsMasterClient) = (offline, master);
        Console.SetOut(_log);
        var player = new GameObject("Player");
        _avatar = player.AddComponent<PlayerAvatar>();
        _avatar.isLocal = true;
        if (health) _avatar.playerHealth = player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerController>().playerAvatarScript = _avatar;
        var valuable = new GameObject("Pong valuable");
        valuable.AddComponent<Rigidbody>();
        valuable.AddComponent<PhotonView>();
        valuable.AddComponent<PhysGrabObject>().grabbed = true;
        _pong = valuable.AddComponent<AudioReactiveValuableDirect>();
    }

    // Before the game's: an assembly whose type fails to load.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void LoadBroken() => AssemblyBuilder.DefineDynamicAssembly(new("Broken"), AssemblyBuilderAccess.Run).DefineDynamicModule("m").DefineType("T");

    private static void Frames(int count) { for (int i = 0; i < count; i++) Engine.Step(1f / 60f); }
    private bool Running => PongHUD.Instance.ActiveFrom(_pong);

    private void AssertRegrabPlaysNoMore()
    {
        _pong.physGrabObject.grabbed = false; Frames(1);
        _pong.physGrabObject.grabbed = true; Frames(1);
        // Two pieces means PONG_PlayRPC was logged exactly once, so releasing and grabbing again
        // started nothing.
        Assert.Equal(2, _log.ToString().Split("PONG_PlayRPC").Length);
    }

    [Fact]
    public void GrabAsMasterStartsOneMatchAtWinScore()
    {
        SpawnAndGrab();
        new GameObject("Idle").AddComponent<AudioReactiveValuableDirect>(); // StopPongFrom each frame
        _pong.winScore = 3;
        Frames(1);
        // Index 4 is the score label, the fifth draw in PongHUD.OnGUI.
        Assert.EndsWith("(first to 3)", GUI.Drawn[4].text);
        AssertRegrabPlaysNoMore();
        SpawnAndGrab(offline: false, master: false);
        Frames(2);
        Assert.False(Running);
    }

    [Fact]
    public void RunningMatchLocksControlsEveryFrame()
    {
        SpawnAndGrab();
        Frames(1);
        var pc = PlayerController.instance;
        (pc.inputDisableTime, pc.speedOverride) = (0f, 1f);
        Frames(1);
        Assert.Equal((0.25f, 0f, 5), (pc.inputDisableTime, pc.speedOverride, GUI.Drawn.Count));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void IdlePlayerLosesAndTheValuableIsConsumed(bool offline, bool health)
    {
        SpawnAndGrab(offline, health: health);
        var chat = offline ? null : new GameObject("Chat").AddComponent<ChatManager>();
        // 600 frames are ten simulated seconds with no key held.
        Frames(600);
        Assert.Equal(!offline, chat?.selfDestructing == true);
        // Offline with health, losing should bring health to 0; with no PlayerHealth the ?? 100
        // applies and PlayerDeath is expected instead.
        Assert.Equal(offline && health ? 0 : 100, _avatar.playerHealth?.health ?? 100);
        Assert.Equal(offline && !health, _avatar.deadSet);
        AssertRegrabPlaysNoMore();
    }

    [Fact]
    public void PlayerWhoPlaysWellWins()
    {
        SpawnAndGrab();
        Frames(1);
        for (int i = 0; i < 20000 && Running; i++)
        {
            // hit below the paddle's centre, for an angled return
            float paddle = GUI.Drawn[1].rect.y + 40f, aim = GUI.Drawn[3].rect.y - 20f;
            Input.Hold(KeyCode.W, paddle > aim + 4f);
            Input.Hold(KeyCode.S, paddle < aim - 4f);
            Frames(1);
        }
        Assert.Contains("Player WON", _log.ToString());
        // No draws after the win means the HUD stopped.
        Assert.Equal((100, 0), (_avatar.playerHealth.health, GUI.Drawn.Count));
    }

    [Fact]
    public void F8TogglesTheLogAndSwitchingOffEndsTheMatch()
    {
        SpawnAndGrab();
        Input.Hold(KeyCode.F8, true);
        // Hold puts F8 in Down only when it is newly held, and Step clears Down, so the second
        // frame sees the key held but not pressed.
        Frames(2); // held: one toggle
        Assert.Equal("", _log.ToString());
        Input.Hold(KeyCode.F8, false);
        Input.Hold(KeyCode.F8, true);
        Frames(1);
        Assert.Contains("Debug: True", _log.ToString());
        Assert.True(Running);
        // The stub sends OnDisable at once, so the match ends with no frame stepped.
        _pong.enabled = false;
        Assert.False(Running);
    }
}
