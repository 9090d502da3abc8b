/*
 * Copies a CarData's customization arrays, upgraded stats, sound and gear settings, and last
 * selections into a plain object. C# arrays are reference types, so the three arrays stay shared
 * with the source, and changing their elements changes both.
 */
using UnityEngine;

public class CachedCarData
{
    public CarColor[] availableColors;
    public CarDecal[] availableDecals;
    public CarTire[] availableTires;
    public bool hasExtraLife;
    public float upgradedMaxSpeed;
    public float upgradedBraking;
    public float upgradedHandling;
    public float upgradedAcceleration;
    public int engineSoundID;
    public int maxEngineGear;

    public CarColor lastSelectedColor;
    public CarDecal lastSelectedDecal;
    public CarTire lastSelectedTire;

    /// <summary>
    /// Reads every field from orgData, so a null argument throws.
    /// </summary>
    public CachedCarData(CarData orgData)
    {
        this.availableColors = orgData.availableColors;
        this.availableDecals = orgData.availableDecals;
        this.availableTires = orgData.availableTires;
        this.hasExtraLife = orgData.hasExtraLife;
        this.upgradedMaxSpeed = orgData.upgradedMaxSpeed;
        this.upgradedBraking = orgData.upgradedBraking;
        this.upgradedHandling = orgData.upgradedHandling;
        this.upgradedAcceleration = orgData.upgradedAcceleration;
        this.engineSoundID = orgData.engineSoundID;
        this.maxEngineGear = orgData.maxEngineGear;
        this.lastSelectedColor = orgData.lastSelectedColor;
        this.lastSelectedDecal = orgData.lastSelectedDecal;
        this.lastSelectedTire = orgData.lastSelectedTire;
    }
}
