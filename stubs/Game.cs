// Stand-in for the game's own classes (its Assembly-CSharp), which cannot run here: its
// managers, menus, lobby and run flow, players, enemies and saves, played plainly so that the
// plug-in's patches run. The game prints what it does, one "[game] ..." line an event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>What the player and the other players do in the game, for the example's commands.</summary>
public static class Game
{
    internal const string LocalName = "You";
    internal static void Print(string text) => Console.WriteLine("[game] " + text);

    public static void Boot(string gameFolder)
    {
        Engine.Reset();
        PhotonNetwork.LeaveRoom();
        REPOLib.Modules.Levels.Clear();
        Application.persistentDataPath = Path.Combine(gameFolder, "userdata");
        var managers = new GameObject("Game Managers");
        UnityEngine.Object.DontDestroyOnLoad(managers);
        managers.AddComponent<GameManager>();
        managers.AddComponent<DataDirector>();
        managers.AddComponent<StatsManager>();
        managers.AddComponent<NetworkConnect>();
        managers.AddComponent<GameDirector>();
        managers.AddComponent<EnemyDirector>();
        managers.AddComponent<InputManager>();
        managers.AddComponent<CursorManager>();
        managers.AddComponent<RunManager>().LoadLevel(RunManager.instance.levelMainMenu);
    }

    public static MenuPageServerListCreateNew OpenCreatePage() =>
        new GameObject("Menu Page Server List Create New").AddComponent<MenuPageServerListCreateNew>();

    public static void HostPrivate()
    {
        StatsManager.instance.NewRun();
        GameManager.instance.connectRandom = false;
        GameManager.instance.lobbyType = GameManager.LobbyTypes.Private;
        NetworkConnect.instance.Connect();
    }

    public static void Join(string name)
    {
        var room = PhotonNetwork.CurrentRoom;
        if (room == null) { Print("not in a lobby"); return; }
        if (room.PlayerCount >= room.MaxPlayers) { Print($"the lobby is full, {name} can't join"); return; }
        GameDirector.instance.arriving.Add((room.Add(name), Time.time + 2f));
        Print($"{name} joined ({room.PlayerCount}/{room.MaxPlayers})");
    }

    public static void Leave(string name)
    {
        var player = PhotonNetwork.PlayerListOthers.FirstOrDefault(p => p.NickName == name);
        if (player == null) { Print(name + " isn't in the lobby"); return; }
        PhotonNetwork.CurrentRoom.Players.Remove(player);
        GameDirector.instance.arriving.RemoveAll(a => a.player == player);
        foreach (var avatar in Resources.FindObjectsOfTypeAll<PlayerAvatar>().Where(a => a.photonView.OwnerActorNr == player.ActorNumber))
            UnityEngine.Object.Destroy(avatar.gameObject);
        Print($"{name} left ({PhotonNetwork.CurrentRoom.PlayerCount}/{PhotonNetwork.CurrentRoom.MaxPlayers})");
    }

    /// <summary>Joins, as a client, a public lobby that host runs with one more player in it.</summary>
    public static void Visit(string host)
    {
        if (PhotonNetwork.InRoom) Disconnect();
        var room = new Room { MaxPlayers = 6 };
        room.CustomProperties["server_name"] = host + "'s lobby";
        room.Add(host);
        room.Add("Guest");
        GameManager.instance.connectRandom = true;
        GameManager.instance.lobbyType = GameManager.LobbyTypes.Public;
        PhotonNetwork.JoinRoom(room, LocalName);
        Print($"joined \"{host}'s lobby\" as a client ({room.PlayerCount}/{room.MaxPlayers})");
        RunManager.instance.LoadLevel(RunManager.instance.levelLobbyMenu);
    }

    /// <summary>Finishes the current level: the haul is banked, the game saves, the next level loads.</summary>
    public static void Complete()
    {
        var run = RunManager.instance;
        if (!SemiFunc.RunIsLevel()) { Print("not in a level"); return; }
        run.levelsCompleted++;
        StatsManager.instance.currency += 10;
        Print($"level complete: ${StatsManager.instance.currency}k in the bank");
        StatsManager.instance.SaveFileSave();
        run.SetRunLevel();
        run.LoadLevel(run.levelCurrent);
    }

    public static void Disconnect()
    {
        if (!PhotonNetwork.InRoom) { Print("not in a lobby"); return; }
        PhotonNetwork.LeaveRoom();
        GameManager.instance.connectRandom = false;
        Print("left the lobby");
        RunManager.instance.LoadLevel(RunManager.instance.levelMainMenu);
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public enum LobbyTypes { Private, Public }
    public LobbyTypes lobbyType;
    public bool connectRandom;
    public int maxPlayersPhoton = 20;
    internal int maxPlayers = 6;

    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxPlayers(int _target)
    {
        maxPlayers = Mathf.Min(_target, maxPlayersPhoton);
        if (!PhotonNetwork.IsMasterClient || PhotonNetwork.CurrentRoom.MaxPlayers == maxPlayers) return;
        PhotonNetwork.CurrentRoom.MaxPlayers = maxPlayers;
        Game.Print("lobby max players: " + maxPlayers);
    }
}

public class NetworkConnect : MonoBehaviour
{
    public static NetworkConnect instance;
    bool connecting;

    void Awake() => instance = this;

    internal void Connect()
    {
        PhotonNetwork.LeaveRoom();
        connecting = true;
    }

    // The server answers on the next frame.
    void Update()
    {
        if (!connecting) return;
        connecting = false;
        OnConnectedToMaster();
        OnCreatedRoom();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnConnectedToMaster()
    {
        var game = GameManager.instance;
        var room = new Room { MaxPlayers = game.maxPlayers };
        if (game.connectRandom) room.CustomProperties["server_name"] = DataDirector.instance.networkServerName;
        PhotonNetwork.JoinRoom(room, Game.LocalName);
        Game.Print(game.connectRandom
            ? $"public lobby created: server_name \"{DataDirector.instance.networkServerName}\", MaxPlayers {room.MaxPlayers}"
            : "private lobby created, MaxPlayers " + room.MaxPlayers);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCreatedRoom() => RunManager.instance.LoadLevel(RunManager.instance.levelLobbyMenu);
}

public class DataDirector : MonoBehaviour
{
    public static DataDirector instance;
    public string networkServerName;
    void Awake() => instance = this;
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public bool isLocal;
    public PhotonView photonView;
    string playerName;

    internal static void Spawn(Player player)
    {
        var go = new GameObject("Player Avatar " + player.NickName);
        var avatar = go.AddComponent<PlayerAvatar>();
        avatar.photonView = go.AddComponent<PhotonView>();
        avatar.photonView.ViewID = player.ActorNumber * 1000 + 1;
        avatar.photonView.OwnerActorNr = player.ActorNumber;
        avatar.playerName = player.NickName;
        avatar.isLocal = player == PhotonNetwork.LocalPlayer;
        if (avatar.isLocal) instance = avatar;
        avatar.AddToStatsManagerRPC(player.NickName, "steam-" + player.ActorNumber);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToStatsManagerRPC(string _playerName, string _steamID) => StatsManager.instance.playerNames[_steamID] = _playerName;

    public void ChatMessageSend(string _message) => Console.WriteLine($"[chat] {playerName}: {_message}");
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    void Awake() => instance = this;

    internal void Spawn()
    {
        for (int i = 1; i <= 2; i++)
        {
            var go = new GameObject("Enemy " + i);
            var parent = go.AddComponent<EnemyParent>();
            parent.Enemy = go.AddComponent<Enemy>();
            enemiesSpawned.Add(parent);
        }
    }
}

public class EnemyParent : MonoBehaviour
{
    public Enemy Enemy;
}

public class Enemy : MonoBehaviour
{
    public void PlayerAdded(int _photonViewID) => Game.Print($"{name} now knows player {_photonViewID}");
}

public class Level : ScriptableObject { }

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    void Awake() => Instance = this;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public List<Level> levels;
    public Level levelCurrent, previousRunLevel, levelMainMenu, levelLobbyMenu, levelLobby, levelShop, levelArena;
    public int levelsCompleted;

    void Awake()
    {
        instance = this;
        levelMainMenu = new Level { name = "Main Menu" };
        levelLobbyMenu = new Level { name = "Lobby Menu" };
        levelLobby = new Level { name = "Truck" };
        levelShop = new Level { name = "Shop" };
        levelArena = new Level { name = "Arena" };
        levels = new[] { "Manor", "Station", "Academy" }.Select(n => new Level { name = n }).ToList();
    }

    // The game's own bookkeeping each frame is not played here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }

    /// <summary>Picks the run's next level at random, other than the one just played.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRunLevel()
    {
        previousRunLevel = levelCurrent;
        var choices = levels.Where(l => l != previousRunLevel).ToList();
        if (choices.Count == 0) choices = levels;
        levelCurrent = choices[UnityEngine.Random.Range(0, choices.Count)];
    }

    internal void LoadLevel(Level level)
    {
        SceneManager.LoadScene(level.name);
        levelCurrent = level;
        new GameObject("Level Generator").AddComponent<LevelGenerator>();
        GameDirector.instance.Loaded();
        Game.Print("level loaded: " + level.name);
        if (level == levelLobbyMenu) new GameObject("Menu Page Lobby").AddComponent<MenuPageLobby>();
        if (PhotonNetwork.InRoom)
            foreach (var player in PhotonNetwork.CurrentRoom.Players.ToList()) PlayerAvatar.Spawn(player);
        EnemyDirector.instance.enemiesSpawned.Clear();
        if (SemiFunc.RunIsLevel()) EnemyDirector.instance.Spawn();
    }
}

public static class SemiFunc
{
    static RunManager Run => RunManager.instance;
    public static bool RunIsLobbyMenu() => Run.levelCurrent == Run.levelLobbyMenu;
    public static bool RunIsLobby() => Run.levelCurrent == Run.levelLobby;
    public static bool RunIsShop() => Run.levelCurrent == Run.levelShop;
    public static bool RunIsArena() => Run.levelCurrent == Run.levelArena;
    public static bool RunIsLevel() => Run.levels.Contains(Run.levelCurrent);
    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClient() => PhotonNetwork.IsMasterClient;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || IsMasterClient();
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public enum gameState { Load, Main }
    public gameState currentState;
    float mainAt;
    internal readonly List<(Player player, float at)> arriving = new List<(Player, float)>();

    void Awake() => instance = this;

    // After a level loads, everyone in the room has an avatar and controls come a second later.
    internal void Loaded()
    {
        currentState = gameState.Load;
        mainAt = Time.time + 1f;
        arriving.Clear();
    }

    void Update()
    {
        if (currentState == gameState.Load && Time.time >= mainAt) currentState = gameState.Main;
        foreach (var a in arriving.Where(a => Time.time >= a.at).ToList())
        {
            arriving.Remove(a);
            Game.Print(a.player.NickName + "'s avatar arrived");
            PlayerAvatar.Spawn(a.player);
        }
        if (MenuPageLobby.instance != null) MenuPageLobby.instance.joiningPlayer = arriving.Count > 0;
    }
}

public class MenuPageLobby : MonoBehaviour
{
    public static MenuPageLobby instance;
    public bool joiningPlayer;
    void Awake() => instance = this;

    public void ButtonStart()
    {
        Game.Print("the run starts");
        RunManager.instance.SetRunLevel();
        RunManager.instance.LoadLevel(RunManager.instance.levelCurrent);
    }
}

public class MenuPageServerListCreateNew : MonoBehaviour
{
    public string saveFileName;
    public MenuTextInput menuTextInput;

    void Awake() => menuTextInput = gameObject.AddComponent<MenuTextInput>();

    // The page's own typing and caret are not played here: the example types into textCurrent.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonConfirm()
    {
        if (string.IsNullOrWhiteSpace(menuTextInput.textCurrent)) { Game.Print("type a server name first"); return; }
        if (!string.IsNullOrEmpty(saveFileName)) StatsManager.instance.LoadRun(saveFileName);
        else StatsManager.instance.NewRun();
        DataDirector.instance.networkServerName = menuTextInput.textCurrent;
        GameManager.instance.connectRandom = true;
        GameManager.instance.lobbyType = GameManager.LobbyTypes.Public;
        NetworkConnect.instance.Connect();
    }
}

public class MenuTextInput : MonoBehaviour
{
    public string textCurrent = "", textPrevious = "";
    public int maxLength = 24;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public string saveFileCurrent;
    internal int currency;
    internal readonly Dictionary<string, string> playerNames = new Dictionary<string, string>();

    void Awake() => instance = this;

    static string SavePath(string name) => Path.Combine(Application.persistentDataPath, "saves", name, name + ".es3");

    internal void NewRun()
    {
        saveFileCurrent = "SAVE_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
        currency = RunManager.instance.levelsCompleted = 0;
    }

    internal void LoadRun(string name)
    {
        saveFileCurrent = name;
        int.TryParse(SaveFileGetRunLevel(name), out RunManager.instance.levelsCompleted);
        int.TryParse(SaveFileGetRunCurrency(name), out currency);
        Game.Print($"loaded save {name}: {RunManager.instance.levelsCompleted} levels done, ${currency}k");
    }

    /// <summary>The game saves the run only in a lobby that isn't public.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveFileSave()
    {
        if (GameManager.instance.lobbyType == GameManager.LobbyTypes.Public || !SemiFunc.IsMasterClientOrSingleplayer()) return;
        SaveGame(saveFileCurrent);
    }

    public void SaveGame(string _fileName)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath(_fileName)));
        File.WriteAllLines(SavePath(_fileName), new[] { "level=" + RunManager.instance.levelsCompleted, "currency=" + currency });
        Game.Print("saved " + _fileName);
    }

    public string SaveFileGetRunLevel(string _fileName) => Read(_fileName, "level");
    public string SaveFileGetRunCurrency(string _fileName) => Read(_fileName, "currency");
    static string Read(string name, string key) =>
        File.ReadLines(SavePath(name)).Select(l => l.Split('=')).FirstOrDefault(p => p[0] == key)?[1];

    public void SaveFileDelete(string _saveFileName)
    {
        Directory.Delete(Path.GetDirectoryName(SavePath(_saveFileName)), true);
        Game.Print("deleted save " + _saveFileName);
    }
}

public enum InputKey { Movement, Jump, Interact, Chat, Menu }

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    internal float movementOffUntil, aimingOffUntil, controlsOffUntil;
    void Awake() => instance = this;
    public void DisableMovement(float time) => movementOffUntil = Time.time + time;
    public void DisableAiming(float time) => aimingOffUntil = Time.time + time;
    public void DisableControlsExcept(float time, List<InputKey> except) => controlsOffUntil = Time.time + time;
}

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    void Awake() => instance = this;
    public void Unlock(float _time)
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
