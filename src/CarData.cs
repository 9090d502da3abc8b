/*
 * Describes one car: its fixed stats, upgrade caps, sound and size, plus the colours, decals and
 * tires it offers. Per-player state is never held in the object. Upgrade levels, chosen cosmetics
 * and ownership are read from and written to DataController.instance, keyed by model. Upgraded
 * stats and upgrade prices are computed from those levels on every read. So after an increase
 * method runs, the next read of the matching stat and price already reflects the new level.
 * DataController.instance has to exist before any computed member is used.
 */
using UnityEngine;

[System.Serializable]
public class CarData
{
    // data from xml
    public string model;
    /// <summary>
    /// NonSerialized keeps this position out of serialization, so it is not restored from saved
    /// data and stays at its default until code sets it.
    /// </summary>
    [System.NonSerialized]
    public int index;
    public int price;
    public bool hasExtraLife;
    public float maxSpeed;
    public float braking;
    public float handling;
    public float acceleration;
    public float nitro;
    public int maxSpeedMaxUpgrades;
    public int brakingMaxUpgrades;
    public int handlingMaxUpgrades;
    public int accelerationMaxUpgrades;
    public int nitroMaxUpgrades;
    public int engineSoundID;
    public int maxEngineGear;
    public Vector2 size;
    public CarColor[] availableColors;
    public CarDecal[] availableDecals;
    public CarTire[] availableTires;


    // calculated values
    public int maxSpeedUpgradeLevel
    {
        get
        {
            // Levels are looked up by model name on each read, so two CarData objects with the
            // same model share one level.
            return DataController.instance.getMaxSpeedUpgradeLevelForCar(model);
        }
    }

    public int brakingUpgradeLevel
    {
        get
        {
            return DataController.instance.getBrakingUpgradeLevelForCar(model);
        }
    }

    public int handlingUpgradeLevel
    {
        get
        {
            return DataController.instance.getHandlingUpgradeLevelForCar(model);
        }
    }

    public int accelerationUpgradeLevel
    {
        get
        {
            return DataController.instance.getAccelerationUpgradeLevelForCar(model);
        }
    }

    public int nitroUpgradeLevel
    {
        get
        {
            int level = DataController.instance.getNitroUpgradeLevelForCar(model);
            return level;
        }
    }

    public float upgradedMaxSpeed
    {
        get
        {
            // Each level adds 3% of (topMaxSpeed - 140); with topMaxSpeed 400 that is 7.8, so
            // level 5 adds 39 to the base speed.
            return maxSpeed + maxSpeedUpgradeLevel * (Constants.topMaxSpeed - 140f) * 0.03f;
        }
    }

    public float upgradedBraking
    {
        get
        {
            // Braking, handling and acceleration add 3% of their ceiling per level: 7.5 for a 250
            // ceiling, and 3 for acceleration's 100.
            return braking + brakingUpgradeLevel * (Constants.topBraking - 0f) * 0.03f;
        }
    }

    public float upgradedHandling
    {
        get
        {
            return handling + handlingUpgradeLevel * (Constants.topHandling - 0f) * 0.03f;
        }
    }

    public float upgradedAcceleration
    {
        get
        {
            return acceleration + accelerationUpgradeLevel * (Constants.topAcceleration - 0f) * 0.03f;
        }
    }

    public float upgradedNitro
    {
        get
        {
            // Nitro grows by a flat 1 per level and does not use topNitro.
            return nitro + nitroUpgradeLevel * 1f;
        }
    }

    public float xRotationFactor = 3.15f;
    public float riderFoldFactor = 2f;


    public int upgradeMaxSpeedPrice
    {
        get
        {
            // Cost is a tenth of the car price plus a twentieth per owned level, floored to a
            // multiple of 100. Price 25000 at level 2 gives 2500 + 2500 = 5000, and price 12345 at
            // level 0 gives 1234.5, floored to 1200. A car priced under 1000 gets a level-0 cost
            // of 0.
            int result = Mathf.FloorToInt((price / 10f + maxSpeedUpgradeLevel * price / 20f) / 100f) * 100;
            return result;
        }
    }
    public int upgradeAccelerationPrice
    {
        get
        {
            int result = Mathf.FloorToInt((price / 10f + accelerationUpgradeLevel * price / 20f) / 100f) * 100;
            return result;
        }
    }
    public int upgradeHandlingPrice
    {
        get
        {
            int result = Mathf.FloorToInt((price / 10f + handlingUpgradeLevel * price / 20f) / 100f) * 100;
            return result;
        }
    }
    public int upgradeBrakingPrice
    {
        get
        {
            // Braking is cheaper: a fifteenth plus a thirtieth per level, so price 30000 at level
            // 1 gives 2000 + 1000 = 3000.
            int result = Mathf.FloorToInt((price / 15f + brakingUpgradeLevel * price / 30f) / 100f) * 100;
            return result;
        }
    }
    public int upgradeNitroPrice
    {
        get
        {
            // Nitro is dearest: a fifth plus a tenth per level, so price 30000 at level 1 gives
            // 6000 + 3000 = 9000.
            int result = Mathf.FloorToInt((price / 5f + nitroUpgradeLevel * price / 10f) / 100f) * 100; 
            return result;
        }
    }


    public void increaseMaxSpeedUpgradeLevel()
    {
        // Only the stored level changes here; the upgraded stats and prices pick it up on their
        // next read.
        DataController.instance.increaseMaxSpeedUpgradeLevel(model);
    }

    public void increaseBrakingUpgradeLevel()
    {
        DataController.instance.increaseBrakingSpeedUpgradeLevel(model);
    }

    public void increaseHandlingUpgradeLevel()
    {
        // Handling goes through DataController's strafe-speed increment, while the level is read
        // back with getHandlingUpgradeLevelForCar.
        DataController.instance.increaseStrafeSpeedUpgradeLevel(model);
    }

    public void increaseAccelerationUpgradeLevel()
    {
        DataController.instance.increaseAccelerationUpgradeLevel(model);
    }

    public void increaseNitroUpgradeLevel()
    {
        DataController.instance.increaseNitroUpgradeLevel(model);
    }


    public CarColor lastSelectedColor
    {
        get
        {
            int index = DataController.instance.getLastSelectedColorForCar(model);
            // The getter uses the stored number as a position in availableColors, but the setter
            // stores the item's own index field. Each item's index therefore has to equal its
            // array position for the value set to come back.
            return availableColors[index];
        }

        set
        {
            DataController.instance.setLastSelectedColorForCar(model, value.index);
        }
    }

    public CarDecal lastSelectedDecal
    {
        get
        {
            int index = DataController.instance.getLastSelectedDecalForCar(model);
            // Decals follow the same rule, and tires below do too: the stored index selects from
            // their own array.
            return availableDecals[index];
        }

        set
        {
            DataController.instance.setLastSelectedDecalForCar(model, value.index);
        }
    }

    public CarTire lastSelectedTire
    {
        get
        {
            int index = DataController.instance.getLastSelectedTiresForCar(model);
            return availableTires[index];
        }

        set
        {
            DataController.instance.setLastSelectedTiresForCar(model, value.index);
        }
    }

    public bool isPurchased
    {
        get
        {
            // A price of 0 counts as owned whatever DataController stores, so setting false on a
            // free car does not change what this reads.
            return price == 0 || DataController.instance.isCarPurchased(model);
        }
        set
        {
            DataController.instance.setCarPurchased(model, value);
        }
    }
}
