/*
 * Fixed-length binary messages that tell the other player about race events (crash, score
 * multiplier change, nitro on or off, early finish). Each concrete type has two constructors: one
 * builds the event from values, and one rebuilds it from a received byte array. Serialize writes
 * the type tag and then the payload into a fresh LENGTH-byte array. The static Deserialize reads
 * the first byte and picks which byte constructor to run, so a tag written by Serialize is what
 * chooses the type when the message is read back.
 */
using System;

/// <summary>
/// Ingame data used to tell the other player about special events, like when crashed, score multiplier or finished early as a winner
/// </summary>
public abstract class IngameData
{
    /// <summary>
    /// Every message takes exactly 11 bytes. Byte 0 is the type tag, bytes 1–4 hold Time, and bytes
    /// 5–10 hold the payload. Unused trailing bytes stay zero. Floats and ints use BitConverter, so
    /// they are in the machine's byte order.
    /// </summary>
    public const int LENGTH = 11;
    public const byte CRASH = 1, MULTIPLIER = 2, FINISH = 3, NITRO = 4;

    public byte DataType = 0;
    public float Time;

    /// <summary>
    /// Returns null for any tag other than the four constants, so callers must check for null.
    /// </summary>
    public static IngameData Deserialize(byte[] bytes)
    {
        // An empty array throws here. The byte constructors read up to index 10 at most, so the
        // input should be a full LENGTH-byte record.
        switch (bytes[0])
        {
            case CRASH:
                return new IngameDataCrash(bytes);
            case MULTIPLIER:
                return new IngameDataMultiplierChanged(bytes);
            case FINISH:
                return new IngameDataFinished(bytes);
            case NITRO:
                return new IngameDataNitroChanged(bytes);
            default:
                return null;
        }
    }

    public abstract byte[] Serialize();
}

/// <summary>
/// Crash layout is AIIndex in bytes 5–8, the collision type in byte 9, and a crashed flag in byte
/// 10. All 11 bytes are used.
/// </summary>
public class IngameDataCrash : IngameData
{
    public int AIIndex = 0;
    public CollisionType CollisionType;
    public bool CarCrashed = false;

    public IngameDataCrash(float time, int aiIndex, CollisionType collisionType, bool carCrashed)
    {
        Time = time;
        CollisionType = collisionType;
        DataType = CRASH;
        AIIndex = aiIndex;
        CarCrashed = carCrashed;
    }

    /// <summary>
    /// The tag is set from the class rather than read from bytes[0], because Deserialize has
    /// already used that byte to choose this constructor.
    /// </summary>
    public IngameDataCrash(byte[] bytes)
    {
        DataType = CRASH;
        Time = BitConverter.ToSingle(bytes, 1);
        AIIndex = BitConverter.ToInt32(bytes, 5);
        CollisionType = (CollisionType)bytes[9];
        // Only the value 1 counts as crashed; any other byte reads as false.
        CarCrashed = bytes[10] == 1;
    }

    public override byte[] Serialize()
    {
        byte[] toRet = new byte[LENGTH];
        toRet[0] = DataType;
        Buffer.BlockCopy(BitConverter.GetBytes(Time), 0, toRet, 1, 4);
        Buffer.BlockCopy(BitConverter.GetBytes(AIIndex), 0, toRet, 5, 4);
        // The enum value is cast to a single byte, so it must lie in 0–255 to survive the round
        // trip.
        toRet[9] = (byte) CollisionType;
        toRet[10] = CarCrashed ? (byte)1 : (byte)0;
        return toRet;
    }
}

public class IngameDataMultiplierChanged : IngameData
{
    public int Multiplier;

    public IngameDataMultiplierChanged(float time, int multiplier)
    {
        Time = time;
        Multiplier = multiplier;
        DataType = MULTIPLIER;
    }

    public IngameDataMultiplierChanged(byte[] bytes)
    {
        DataType = MULTIPLIER;
        Time = BitConverter.ToSingle(bytes, 1);
        // The multiplier is an int in bytes 5–8; bytes 9–10 are left at zero.
        Multiplier = BitConverter.ToInt32(bytes, 5);
    }

    public override byte[] Serialize()
    {
        byte[] toRet = new byte[LENGTH];
        toRet[0] = DataType;
        System.Buffer.BlockCopy(BitConverter.GetBytes(Time), 0, toRet, 1, 4);
        System.Buffer.BlockCopy(BitConverter.GetBytes(Multiplier), 0, toRet, 5, 4);
        return toRet;
    }
}

public class IngameDataNitroChanged : IngameData
{
    public bool isOn;

    public IngameDataNitroChanged(float time, bool newOn)
    {
        Time = time;
        isOn = newOn;
        DataType = NITRO;
    }

    public IngameDataNitroChanged(byte[] bytes)
    {
        DataType = NITRO;
        Time = BitConverter.ToSingle(bytes, 1);
        // The flag takes one byte at index 5. BitConverter.ToBoolean treats any non-zero byte as
        // true.
        isOn = BitConverter.ToBoolean(bytes, 5);
    }

    public override byte[] Serialize()
    {
        byte[] toRet = new byte[LENGTH];
        toRet[0] = DataType;
        System.Buffer.BlockCopy(BitConverter.GetBytes(Time), 0, toRet, 1, 4);
        System.Buffer.BlockCopy(BitConverter.GetBytes(isOn), 0, toRet, 5, 1);
        return toRet;
    }
}

public class IngameDataFinished : IngameData
{
    public int Multiplier;

    public IngameDataFinished(float time)
    {
        Time = time;
        DataType = FINISH;
    }

    /// <summary>
    /// Only Time is carried. Bytes 5–10 are ignored when reading and left zero when writing.
    /// </summary>
    public IngameDataFinished(byte[] bytes)
    {
        DataType = FINISH;
        Time = BitConverter.ToSingle(bytes, 1);
    }

    public override byte[] Serialize()
    {
        byte[] toRet = new byte[LENGTH];
        toRet[0] = DataType;
        System.Buffer.BlockCopy(BitConverter.GetBytes(Time), 0, toRet, 1, 4);
        return toRet;
    }
}
