using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class containing data transferred from the server when a game is ready
/// </summary>
[Serializable]
public class GameData
{
    /// <summary>
    /// Filled from the server when a game is ready; Seed drives the shared traffic layout on both
    /// clients.
    /// </summary>
    public int GameID;
    public int RoomID;

    public bool IsPlayer1;

    public GameUserData Opponent;
    public MultiplayerData MultiplayerData;

    public int Seed;

    public bool SelfFinished;
}

[Serializable]
public class GameUserData
{
    public int UserID;

    public string Name;
    public string Country;
    public int Wins;
    public string PictureURL;
    public Texture2D PictureTexture;
    public MultiPlayerCarData CarData;
}
