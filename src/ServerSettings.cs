using System;
using System.Collections.Generic;

/// <summary>
/// Server settings retrieved from the multiplayer server. Should be added here to communicate with the servers.
/// </summary>
[Serializable]
public class ServerSettings
{
    public int UserID;

    public string Country;

    public List<MultiPlayerGameType> GameTypes = new List<MultiPlayerGameType>();
}

/// <summary>
/// Room description received from the server; Bet is the number of coins shown counting up on the
/// match screen.
/// </summary>
public class MultiPlayerGameType
{
    public int RoomID;

    public string Name;

    public string Level;

    public int TargetPoint;
    public int TargetDistance;

    public int Bet;

    public UnityEngine.Color32 Color;

    public int Online;
}
