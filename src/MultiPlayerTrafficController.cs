/*
 * Places and moves multiplayer traffic so that both players get the same layout. Start seeds
 * Unity's global Random with the game's shared seed. It fills four lanes one car at a time, always
 * into the currently shortest lane, and takes the longest lane's length as the period of the
 * pattern. Each frame, Update moves every car forward with the shared game time, adds a sine
 * wobble inside its slot, and shifts it by whole periods so it sits just ahead of the player. Each
 * shift also rotates the car's lane. makeReusable clears crash state when a crashed car reappears
 * in a new period.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class MultiPlayerTrafficController : TrafficController
{
    private float totalLength;
    public List<AIController> aiControllers;
    public GameObject aiPrefab;
    private float[] laneLengths;
    private float globalSpeed = 30;

    void Start()
    {
        // The previous seed is saved and restored afterwards, so other code that uses Random is
        // not tied to the match seed. The layout depends on the order of aiControllers and on the
        // exact sequence of Random calls.
        int originalSeed = Random.seed;
        Random.seed = MultiplayerConnection.GameData.Seed;
        laneLengths = new float[4];
        for (int i = 0; i < aiControllers.Count; i++)
        {
            AIController ai = aiControllers[i];
            positionAICar(ai, i);
        }
        // The length of the longest lane is the distance after which the whole traffic pattern
        // repeats.
        totalLength = laneLengths[longestLengthLane()];

        Random.seed = originalSeed;
    }

    void positionAICar(AIController ai, int index)
    {
        int lane = shortestLengthLane();

        // Example: with halfLength 2, the spacing is drawn from 29 to 119. If it comes out as 50
        // in an empty lane, the car moves between positions 2 and 48.
        float randomMin = ai.halfLength * 2 + 25;
        float randomMax = randomMin + 90;
        float spacing = Random.Range(randomMin, randomMax);

        ai.currentLaneIndex = lane;
        ai.trafficController = this;
        ai.multiplayerIndex = index;
        ai.Setup();
        ai.isActive = true;

        ai.multiplayerSinOffset = Random.Range(0, 40f);
        // The car's slot runs from the lane's current end to the end plus spacing, inset by half
        // the car length at each side.
        ai.multiplayerPositionMin = laneLengths[lane] + ai.halfLength;
        ai.multiplayerPositionMax = laneLengths[lane] + spacing - ai.halfLength;

        if(Random.Range(0f, 1f) > 0.5f)
        {
            ai.multiplayerXOffset = Random.Range(0.4f, 0.65f);
        }
        else
        {
            ai.multiplayerXOffset = Random.Range(-0.65f, -0.4f);
        }

        // Grows the lane so the next car placed in it starts after this slot.
        laneLengths[lane] += spacing;
    }

    int shortestLengthLane()
    {
        // Strict comparison means ties go to the lowest lane index.
        int toRet = 0;
        float val = 1000000;
        for (int i = 0; i < 4; i++)
        {
            if (val > laneLengths[i])
            {
                val = laneLengths[i];
                toRet = i;
            }
        }

        return toRet;
    }

    int longestLengthLane()
    {
        int toRet = 0;
        // Starting at 0 means the result is lane 0 when every lane is still empty.
        float val = 0;
        for (int i = 0; i < 4; i++)
        {
            if (val < laneLengths[i])
            {
                val = laneLengths[i];
                toRet = i;
            }
        }

        return toRet;
    }

    float sinPosition(AIController ai)
    {
        // Maps sin, which runs from −1 to 1, onto the slot from min to max. Example: sin −1 gives
        // min and sin 1 gives max. The 0.1 factor gives a period of about 62.8 time units, and the
        // per-car offset desynchronises the cars.
        float toRet = ((Mathf.Sin((GameController.multiplayerGameTime + ai.multiplayerSinOffset) * 0.1f) + 1) / 2) * (ai.multiplayerPositionMax - ai.multiplayerPositionMin) + ai.multiplayerPositionMin;

        return toRet;
    }

    /// <summary>
    /// Restores a crashed car to a drivable, visible state with no crash history and its lights
    /// off.
    /// </summary>
    public override void makeReusable(AIController ai)
    {
        ai.isCrashed = false;
        ai.multiplayerCrashedOffsets = new List<int>();
        ai.isColliderEnabled = true;
        ai.yRotation = 0;
        ai.currentBlinkDuration = 0;
        ai.totalBlinkDuration = 0;
        ai.canGiveScore = true;

        ai.aiTransform.eulerAngles = new Vector3(0, 0, 0);

        for (int j = 0, m = ai.renderers.Length; j < m; ++j)
        {
            ai.renderers[j].enabled = true;
        }

        ai.switchStops(false);
        ai.switchSignals(false);
    }

    void Update()
    {
        float relative = GameController.multiplayerGameTime * globalSpeed;
        float playerPosition = GameController.carController.getPosition().z - 15;
        int tempOffset = 0;
        foreach (AIController ai in aiControllers)
        {
            float previousZ = ai.aiTransform.position.z;
            float pos = relative + sinPosition(ai);
            tempOffset = ai.multiplayerOffset;
            // Picks the smallest whole number of periods that puts the car at or ahead of
            // playerPosition. Example: totalLength 400, playerPosition 985, pos 100 gives
            // ceil(885/400) = 3, so z = 1300, while 2 periods would give 900, which is behind the
            // player.
            ai.multiplayerOffset = Mathf.CeilToInt((playerPosition - pos) / totalLength);

            float z = pos + ai.multiplayerOffset * totalLength;

            float x;
            // The double modulo keeps the result in 0–3 even for negative offsets. Example: offset
            // −1 in lane 0 gives case 3. Each period therefore moves the car one lane across,
            // wrapping around.
            switch (((ai.multiplayerOffset + ai.currentLaneIndex) % 4 + 4) % 4)
            {
                case 0:
                    x = -5.03f;
                    break;
                case 1:
                    x = -1.7f;
                    break;
                case 2:
                    x = 1.7f;
                    break;
                default:
                    x = 5.03f;
                    break;
            }

            x += ai.multiplayerXOffset;

            // A car that crashed during this period is left where it is. Once its offset changes
            // to a new period, it is reset, or a car that did not crash may give score again.
            if (!ai.multiplayerCrashedOffsets.Contains(ai.multiplayerOffset))
            {
                if (ai.multiplayerOffset != tempOffset)
                {
                    if (ai.isCrashed)
                    {
                        makeReusable(ai);
                    }
                    else
                    {
                        ai.canGiveScore = true;
                    }
                }

                ai.aiTransform.position = new Vector3(x, 0, z);
                // Speed comes from this frame's change in z over deltaTime, divided by 0.52.
                ai.speed = ((z - previousZ) / Time.deltaTime) / 0.52f;
            }
        }
    }
}
