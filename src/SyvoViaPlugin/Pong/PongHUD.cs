/*
 * Runs one Pong match at a time for the valuable that last called StartPongFrom, and hands the
 * result back to it through OnLocalPlayerWin or OnLocalPlayerLose. While _owner is null, Update
 * and OnGUI do nothing. Positions are board pixels with y growing downward, and OnGUI shifts them
 * by (40, 80) on screen.
 */
using System;
using UnityEngine;

/// <summary>
/// Pong on the local player's screen: player left (W/S or arrows), AI right.
/// Reports the outcome to the valuable that started it.
/// </summary>
public class PongHUD : MonoBehaviour
{
    public static PongHUD Instance { get; private set; }

    private const float BoardW = 600f, BoardH = 400f, Margin = 20f, PaddleW = 10f, PaddleH = 80f, BallSize = 10f;
    private const float PaddleSpeed = 400f, AiSpeed = 220f, ServeSpeed = 300f, SpeedUp = 1.05f;

    private AudioReactiveValuableDirect _owner;
    private int _goal = 5, _playerScore, _aiScore;
    private float _playerY, _aiY, _ballX, _ballY, _velX, _velY;

    public static void Ensure()
    {
        // The test goes through Object's bool conversion, so only one HUD is made, and
        // DontDestroyOnLoad keeps it across levels.
        if (Instance) return;
        var go = new GameObject("PongHUD");
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<PongHUD>();
    }

    public void SetGoal(int goal) => _goal = goal;

    public bool ActiveFrom(AudioReactiveValuableDirect v) => _owner == v;

    public void StartPongFrom(AudioReactiveValuableDirect v)
    {
        _owner = v;
        _playerScore = _aiScore = 0;
        _playerY = _aiY = BoardH / 2;
        Serve(-1f);
    }

    /// <summary>
    /// A call from any other valuable leaves the match running.
    /// </summary>
    public void StopPongFrom(AudioReactiveValuableDirect v) { if (ActiveFrom(v)) _owner = null; }

    // ---------- match ----------

    void Update()
    {
        if (_owner == null) return;
        float dt = Time.deltaTime, move = 0f;
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) move -= 1f;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) move += 1f;
        _playerY = ClampPaddle(_playerY + move * PaddleSpeed * dt);
        // The AI follows the ball's y at up to 220 px/s, which is 3.67 px per 1/60 s frame.
        _aiY = ClampPaddle(Math.Clamp(_ballY, _aiY - AiSpeed * dt, _aiY + AiSpeed * dt));

        // face is 35, the ball centre's x as it touches the player's paddle; 565 is the same point
        // at the AI's paddle.
        float lastX = _ballX, face = Margin + PaddleW + BallSize / 2;
        _ballX += _velX * dt;
        _ballY += _velY * dt;
        if ((_ballY < BallSize / 2 && _velY < 0) || (_ballY > BoardH - BallSize / 2 && _velY > 0)) _velY = -_velY;

        // Only a frame that crosses a face counts, so each return is tested once; on a miss Hit
        // keeps the velocity, and the ball runs on out of the board to score.
        if (_velX < 0 && lastX > face && _ballX <= face) Hit(_playerY);
        else if (_velX > 0 && lastX < BoardW - face && _ballX >= BoardW - face) Hit(_aiY);
        else if (_ballX < 0) Point(false);
        else if (_ballX > BoardW) Point(true);
    }

    private float ClampPaddle(float y) => Math.Clamp(y, PaddleH / 2, BoardH - PaddleH / 2);

    // An angle set by where the ball met the paddle; a little faster.
    private void Hit(float paddleY)
    {
        // A ball 30 px below the paddle centre gives 30 / 45 = 0.67; past ±1 it missed the paddle.
        float offset = (_ballY - paddleY) / ((PaddleH + BallSize) / 2);
        if (offset < -1f || offset > 1f) return;
        _velX = -_velX * SpeedUp;
        // A -300 serve returned at 0.67 leaves at 315 to the right and about 210 downward.
        _velY = offset * Math.Abs(_velX);
    }

    private void Point(bool toPlayer)
    {
        if (toPlayer) _playerScore++; else _aiScore++;
        PongLog.Info($"Point to {(toPlayer ? "player" : "AI")}: {_playerScore} - {_aiScore}");
        if (_playerScore >= _goal) _owner.OnLocalPlayerWin();
        else if (_aiScore >= _goal) _owner.OnLocalPlayerLose();
        else Serve(toPlayer ? 1f : -1f);
    }

    // From the centre towards the side that lost the point.
    private void Serve(float towards)
    {
        _ballX = BoardW / 2;
        _ballY = BoardH / 2;
        _velX = towards * ServeSpeed;
        _velY = ServeSpeed / 2;
    }

    // ---------- drawing ----------

    void OnGUI()
    {
        if (_owner == null) return;
        float x = 40f, y = 80f;
        void Box(float left, float top, float w, float h) => GUI.Box(new Rect(x + left, y + top, w, h), "");
        // The draw order is board, player paddle, AI paddle, ball, then label, and the tests read
        // GUI.Drawn by these indices.
        Box(0f, 0f, BoardW, BoardH);
        Box(Margin, _playerY - PaddleH / 2, PaddleW, PaddleH);
        Box(BoardW - Margin - PaddleW, _aiY - PaddleH / 2, PaddleW, PaddleH);
        Box(_ballX - BallSize / 2, _ballY - BallSize / 2, BallSize, BallSize);
        GUI.Label(new Rect(x, y - 30f, BoardW, 30f), $"You {_playerScore} - {_aiScore} AI   (first to {_goal})");
    }
}
