using System;

/// <summary>
/// Used for sending car data to the multiplayer server. Only includes ID's for the car being owned, since they are resources identified by their model ID. Since non-cosmetic upgrades are saved with the car, these are also sent.
/// </summary>
[Serializable]
public class MultiPlayerCarData
{
    public string CarModel;

    public int ColorID;
    public int DecalID;
    public int TireID;

    public float MaxSpeed;
    public float Braking;
    public float Handling;
    public float Acceleration;
    public float Nitro;

    public MultiPlayerCarData(string carModel, int color, int decalId, int tireId, float maxSpeed, float braking, float handling, float acceleration, float nitro)
    {
        CarModel = carModel;
        ColorID = color;
        DecalID = decalId;
        TireID = tireId;
        MaxSpeed = maxSpeed;
        Braking = braking;
        Handling = handling;
        Acceleration = acceleration;
        Nitro = nitro;
    }
}
