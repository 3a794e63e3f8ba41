#:project ../src/SyvoViaPlugin/SyvoViaPlugin.csproj
// Example host: the game's part, on the stand-ins in stubs/. Its input: README.md.
using Photon.Pun;
using UnityEngine;

bool multiplayer = args.Contains("multiplayer");
// Offline unless the "multiplayer" argument is given.
PhotonNetwork.OfflineMode = !multiplayer;
PhotonNetwork.IsMasterClient = true;
if (multiplayer) new GameObject("Chat").AddComponent<ChatManager>();

var player = new GameObject("Player");
var avatar = player.AddComponent<PlayerAvatar>();
avatar.isLocal = true;
avatar.playerHealth = player.AddComponent<PlayerHealth>();
player.AddComponent<PlayerController>().playerAvatarScript = avatar;

var valuable = new GameObject("Pong valuable");
valuable.AddComponent<Rigidbody>();
valuable.AddComponent<PhotonView>();
var grab = valuable.AddComponent<PhysGrabObject>();
valuable.AddComponent<AudioReactiveValuableDirect>();

string? line;
while ((line = Console.ReadLine()) != null)
{
    foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        // A number runs that many 60 fps frames, so "120" advances two seconds.
        if (int.TryParse(word, out int frames)) for (int i = 0; i < frames; i++) Engine.Step(1f / 60f);
        else if (word is "grab" or "drop") grab.grabbed = word == "grab";
        else if (word[0] is '+' or '-') Input.Hold(Enum.Parse<KeyCode>(word[1..]), word[0] == '+');
        else if (word == "screen") foreach (var drawn in GUI.Drawn) Console.WriteLine(drawn);
    }
    Console.WriteLine($"-- {Time.unscaledTime:0.00}s");
}
