using System;

/// <summary>
/// Multiplayer data, containing a byte[] of the opponents position data, as well as a byte[] of special ingame events
/// </summary>
public class MultiplayerData
{
    public byte[] OpponentPositions;
    public byte[] IngameData;

    int OpponentPositionsIndex;
    int IngameDataIndex;

    /// <summary>
    /// Both read cursors start at the beginning of their buffers.
    /// </summary>
    public MultiplayerData(byte[] opponentPositions, byte[] ingameData)
    {
        OpponentPositions = opponentPositions;
        IngameData = ingameData;

        OpponentPositionsIndex = 0;
        IngameDataIndex = 0;
    }

    public void ResetIndexes()
    {
        OpponentPositionsIndex = 0;
        IngameDataIndex = 0;
    }

    public bool HasPositionDataLeft
    {
        get
        {
            // Throws if OpponentPositions is null, unlike the ingame data check.
            return OpponentPositionsIndex < OpponentPositions.Length;
        }
    }

    /// <summary>
    /// Gets the next position of the opponent and increments the index by the length of the data (5 floats = 20 bytes)
    /// </summary>
    /// <returns></returns>
    public CarPositionData GetNextOppponentPosition()
    {
        CarPositionData toRet = new CarPositionData()
        {
            Time = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex),
            PosX = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 4),
            PosZ = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 8),
            RotationX = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 12),
            Score = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 16)
        };

        OpponentPositionsIndex += 20;

        return toRet;
    }

    public bool HasIngameDataLeft
    {
        get
        {
            return IngameData != null && IngameDataIndex < IngameData.Length;
        }
    }

    public IngameData GetNextIngameData()
    {
        // Every event is exactly LENGTH bytes; fewer than that remaining makes the copy throw.
        byte[] tmp = new byte[global::IngameData.LENGTH];
        System.Array.Copy(IngameData, IngameDataIndex, tmp, 0, global::IngameData.LENGTH);
        IngameDataIndex += global::IngameData.LENGTH;
        // Returns null for an unknown type byte, but the cursor has already advanced past it.
        return global::IngameData.Deserialize(tmp);
    }
}
