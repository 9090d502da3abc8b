/// <summary>
/// Used for transferring data about a car position, either self or opponent
/// </summary>
public class CarPositionData
{
    /// <summary>
    /// Either player's sampled state at Time, as read from or written into the 20-byte record.
    /// </summary>
    public float Time;
    public float PosX;
    public float PosZ;
    public float RotationX;
    public float Score;

    /// <summary>
    /// Returns a clone of this data
    /// </summary>
    /// <returns></returns>
    public CarPositionData Clone()
    {
        CarPositionData toRet = new CarPositionData()
        {
            Time = Time,
            PosX = PosX,
            PosZ = PosZ,
            RotationX = RotationX,
            Score = Score
        };

        return toRet;
    }
}
