/*
 * Runs the daily-bonus prize wheel: a leftward swipe or the spin button spends one ticket, picks a
 * weighted prize and scrolls the piece strip along an animation curve until it stops near the
 * chosen piece. startMovement fixes the start and end positions and the duration, then Update
 * drives the strip each frame, plays tick sounds and mirrors the top pin onto the bottom pin. When
 * the time runs out, displayResult pays out whichever piece last touched the trigger (activePiece)
 * and fades the screen. The isBusy flag blocks input from the spin until fadeOutBGAnimation clears
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGameController : MonoBehaviour
{
    public Transform container;
    public UnityEngine.UI.Text freeTicketLabel;
    /// <summary>
    /// Set by MiniGamePiece.OnTriggerEnter2D. The reward is read from this field, not from
    /// winningPiece.
    /// </summary>
    public static MiniGamePiece activePiece;
    public RectTransform pieces;
    public Transform topPin;
    public Transform bottomPin;
    public Vector3 bottomPinOffset;
    public float bottomPinRotationOffset;
    public bool topPinShouldSound = false;
    public float nextPinSoundTime = 0;
    
    
    
    private Rigidbody2D piecesRB;
    public Color[] colors;
    public float totalLength;
    public MiniGamePieceData[] pieceDatas;
    /// <summary>
    /// Static flag that gates Update. display sets it and hide clears it.
    /// </summary>
    public static bool isOpen = false;
    public float topSpeed;
    public UnityEngine.UI.Image fadeSprite;
    public UnityEngine.UI.Image buyTicketSprite;
    public UnityEngine.UI.HorizontalLayoutGroup buyTicketLG;
    public Sprite buyTicketsDisabledTexture;
    public GameObject coinRain7Seconds, coinRain3Seconds, confettiRain2Seconds;

    /// <summary>
    /// Set when a spin starts and cleared only at the end of fadeOutBGAnimation. While it is true,
    /// swipes, spins and the back button are ignored.
    /// </summary>
    public bool isBusy;

    /// <summary>
    /// Time.time when the spin began, or 0 when no spin is running. Update animates the wheel only
    /// while it is above 0.
    /// </summary>
    public float hasStartedSpinning;
    public float totalSpinDuration;
    public float spinEndTime;
    public MiniGamePiece winningPiece;
    public float currentWheelVelocity;

    public float finalPos, startPos;
    private static MiniGameController _instance;

    public float originalFixedDeltaTime;
    public UnityEngine.UI.Text ticketCountLabel;
    private bool isSwipeStarted;
    private float swipeStartWorldPosX;
    private float swipeStartTransformPosX;
    /// <summary>
    /// Rolling window of up to 10 per-frame drag distances collected in Update.
    /// </summary>
    private List<float> lastSpeeds;

    public static CarData unlockedCarModel;
    public static CarTire unlockedTireModel;

    public AnimationCurve wheelAnimation;

    public static MiniGameController instance
    {
        // Finds the scene's controller on first use and caches it for later calls.
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<MiniGameController>();
            
            return _instance;
        }
    }

    void Start()
    {
        ticketCountLabel.text = DataController.instance.tickets.ToString();

        piecesRB = pieces.gameObject.GetComponent<Rigidbody2D>();

        // Keeps the physics step that was in effect when the scene started.
        originalFixedDeltaTime = Time.fixedDeltaTime;
        lastSpeeds = new List<float>();
    }
    
    /// <summary>
    /// Builds a draw list in which each piece data appears realCount times, so weights are
    /// proportional. For example, a realCount of 3 against 1 gives a 3-in-4 chance. The piece found
    /// is then matched by type and amount against the wheel's child pieces. If no child matches,
    /// the method returns null.
    /// </summary>
    MiniGamePiece chooseWinningPiece()
    {
        List<MiniGamePieceData> piecesList = new List<MiniGamePieceData>();
        for (int i = 0; i < pieceDatas.Length; i++)
        {
            for (int j = 0; j < pieceDatas[i].realCount; j++)
            {
                piecesList.Add(pieceDatas[i]);
            }
        }

        MiniGamePieceData data;
                        
        // make sure you always get a car by your 2nd spin
        if (!DataController.instance.guaranteedCarWon && DataController.instance.miniGameSpinCount + 1 == 2)
        {
            data = new MiniGamePieceData();
            data.type = MiniGamePieceType.CAR;
            data.amount = 1;
        }
        else
        {
            data = piecesList[Random.Range(0, piecesList.Count)];
        }

        // shuffle the listed pieces to ensure the wheel does not favor the top or bottom
        MiniGamePiece[] tempMiniGamePieces = GetComponentsInChildren<MiniGamePiece>();

        // Fisher–Yates shuffle: each slot swaps with a random slot at or after it, so when several
        // children share the same prize, any of them can be picked.
        for (int i = 0; i < tempMiniGamePieces.Length; i++)
        {
            int randomIndex = Random.Range(i, tempMiniGamePieces.Length);
            MiniGamePiece temp = tempMiniGamePieces[i];
            tempMiniGamePieces[i] = tempMiniGamePieces[randomIndex];
            tempMiniGamePieces[randomIndex] = temp;
        }

        for (int i = 0; i < tempMiniGamePieces.Length; i++)
        {
            MiniGamePiece temp = tempMiniGamePieces[i];
            
            if (temp.data.type == data.type && temp.data.amount == data.amount)
            {
                return temp;
            }
        }

        return null;
    }

    void OnEnable()
    {
        // Uses a 0.02 s physics step while the mini game is active, so the pieces' trigger
        // contacts are checked often.
        Time.fixedDeltaTime = 0.02f;

        // Paired with the unsubscribe in OnDisable so the label tracks ticket changes made
        // elsewhere, such as purchases from the ticket store.
        DataController.ticketsChanged += ticketsChanged;
    }
    void OnDisable()
    {
        // While disabled, the physics step is raised to 10 s, so fixed updates run far less often.
        Time.fixedDeltaTime = 10f;

        DataController.ticketsChanged -= ticketsChanged;
    }

    private void ticketsChanged()
    {
        ticketCountLabel.text = DataController.instance.tickets.ToString();
    }

    public void display()
    {
        // The garage camera is turned off while the wheel is open and turned back on in hide.
        GarageCameraController.instance.GetComponent<Camera>().enabled = false;
        isOpen = true;
        container.gameObject.SetActive(true);
        SharedMenusController.instance.displayMiniGameBG();
        
        MenuSoundController.stopMenuMusic();
        MenuSoundController.startMiniGameMusic();
        GarnodorTools.Analytics.LogScreen("Daily Bonus");
    }

    public void hide()
    {
        MenuSoundController.stopMiniGameMusic();
        GarageCameraController.instance.GetComponent<Camera>().enabled = true;
        isOpen = false;
        SharedMenusController.instance.hideMiniGameBG();
        
        container.gameObject.SetActive(false);
    }

    public void buttonBackClicked()
    {
        if (isBusy)
            return;

        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        
        hide();
        MenuController.instance.displayActiveScreen();
        MenuSoundController.startMenuMusic();
    }

    /// <summary>
    /// Static so that MiniGamePiece can call it from its result panel. It relies on
    /// unlockedCarModel having been set by displayResult.
    /// </summary>
    public static void buttonViewCarClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        
        // hide the minigame controller panels
        instance.hide();
        
        MenuController.instance.displaySelectedCarModelInGarage(unlockedCarModel.model);
    }

    public static void buttonViewTireClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // hide the minigame controller panels
        instance.hide();

        // Makes the won tire the car's selected tire so the garage shows it on that car.
        ApplicationController.getCarWithModel(unlockedCarModel.model).lastSelectedTire = unlockedTireModel;
        
        MenuController.instance.displaySelectedCarModelInGarage(unlockedCarModel.model);
    }

    public void buttonBuyTicketsClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        TicketStoreController.display();
    }

    public void buttonSwipeClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        startMovement();
    }

    /// <summary>
    /// Shared by the spin button and by the swipe check in Update. With no tickets left, it clears
    /// the swipe, shows a buy popup and snaps the strip back to zero. Otherwise it spends a ticket,
    /// chooses the prize and sets the timing and end position that Update will animate.
    /// </summary>
    public void startMovement()
    {
        if (isBusy)
            return;
		
        if (DataController.instance.tickets < 1)
        {
            isSwipeStarted = false;
            PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.noticketsleft);
            PopupController.addButton(I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.buy, () =>
            {
                buttonBuyTicketsClicked();
            }, PopupButtonColor.YELLOW);

            pieces.GetComponent<RectTransform>().localPosition = Vector3.zero;

            return;
        }
		
        isBusy = true;
        DataController.instance.tickets -= 1;

        float sum = 0;

        foreach (float item in lastSpeeds)
        {
            sum += item;
        }

        float avgSpeed = 0;
        if (lastSpeeds.Count > 0)
        {
            avgSpeed = sum / (float)lastSpeeds.Count;
            avgSpeed = Mathf.Clamp(avgSpeed, -12, -1);
        }

        topSpeed = Random.Range(-12f, -8f);

        hasStartedSpinning = Time.time;
        // The spin lasts a random 11 to 14 seconds, and spinEndTime marks when Update hands over
        // to displayResult.
        totalSpinDuration = Random.Range(11f, 14f);
        spinEndTime = hasStartedSpinning + totalSpinDuration;

        winningPiece = chooseWinningPiece();

        startPos = pieces.anchoredPosition.x;
        // The target is the winner's x plus a whole number of strip lengths plus a random jitter.
        // For example, with totalLength 2000 the loop term adds 2000 × 5 = 10000, which is five
        // laps, and the jitter keeps the stop from always landing at the same point on the piece.
        finalPos = winningPiece.transform.localPosition.x + totalLength * Mathf.FloorToInt(10000 / totalLength) + Random.Range(-94f, 120f);
    
        DataController.instance.miniGameSpinCount++;
        GarnodorTools.Analytics.LogEvent("Minigame", "Won", winningPiece.data.type + " " + winningPiece.data.amount);
    }

    /// <summary>
    /// Returns a purchased car that still has at least one tire to win. A car with several such
    /// tires is added once per tire, which weights the draw toward it. Falls back to cars[0] when
    /// no car qualifies.
    /// </summary>
    public static CarData getRandomUnlockedCar()
    {
        List<CarData> cars = new List<CarData>();

        foreach (CarData car in ApplicationController.instance.cars)
        {
            if (car.isPurchased)
            {
                foreach (CarTire tire in car.availableTires)
                {
                    var tireIsPurchased = DataController.instance.isGarageItemPurchased(car.model, tire);

                    if (tireIsPurchased == false)
                    {
                        cars.Add(car);
                    }
                }
            }
        }

        if (cars.Count == 0)
        {
            return ApplicationController.instance.cars[0];
        }

        return cars[Random.Range(0, cars.Count)];
    }

    public static CarTire getRandomLockedTireForCar(CarData car)
    {
        List<CarTire> tires = new List<CarTire>();

        foreach (CarTire tire in car.availableTires)
        {
            if (!DataController.instance.isGarageItemPurchased(car.model, tire))
            {
                tires.Add(tire);
            }
        }

        if (tires.Count == 0)
        {
            return car.availableTires[car.availableTires.Length-1];
        }

        return tires[Random.Range(0, tires.Count)];
    }

    public static CarData getNextLockedCar()
    {
        foreach (CarData car in ApplicationController.instance.cars)
        {
            if (car.isPurchased == false)
            {
                return car;
            }
        }

        //no locked car was found, return the last car
        return ApplicationController.instance.cars[ApplicationController.instance.cars.Count - 1];
    }

    /// <summary>
    /// Zeroing hasStartedSpinning before the first yield stops Update from starting this coroutine
    /// again on later frames. After a one-second pause, it applies the reward for activePiece and
    /// fades the overlay in.
    /// </summary>
    private IEnumerator displayResult()
    {
        MenuSoundController.stopMiniGameMusic(fadeout: true);
        hasStartedSpinning = 0;

        yield return new WaitForSeconds(1);

        fadeSprite.enabled = true;
        fadeSprite.color = new Color(1f, 1f, 1f, 0f);

        //display winning piece
        activePiece.scaleAndDisplay();
        if (activePiece.data.particleGO != null)
            activePiece.data.particleGO.SetActive(true);

        if (activePiece.data.type == MiniGamePieceType.COIN)
        {
            SharedMenusController.coinChangeAnimationDuration = activePiece.data.waitDuration;
            
            DataController.instance.addCoins(activePiece.data.amount, DataController.CoinTransactionType.MINIGAME);
        }
        else if (activePiece.data.type == MiniGamePieceType.TICKET)
        {
            DataController.instance.tickets += activePiece.data.amount;
        }
        else if (activePiece.data.type == MiniGamePieceType.CAR)
        {
            // A car prize unlocks the first locked car in list order and selects it. Setting
            // guaranteedCarWon turns off the second-spin car rule.
            unlockedCarModel = getNextLockedCar();

            //unlock car
            DataController.instance.setCarPurchased(unlockedCarModel.model, true);

            //select new car
            DataController.instance.lastSelectedCarModel = unlockedCarModel.model;
            DataController.instance.guaranteedCarWon = true;
        }
        else if (activePiece.data.type == MiniGamePieceType.TIRE)
        {
            // A tire prize picks a purchased car that still has a locked tire, buys one of those
            // tires and selects both.
            unlockedCarModel = getRandomUnlockedCar();
            unlockedTireModel = getRandomLockedTireForCar(unlockedCarModel);

            //select the car for this tire
            DataController.instance.lastSelectedCarModel = unlockedCarModel.model;
            DataController.instance.setLastSelectedTiresForCar(unlockedCarModel.model, unlockedTireModel.index);

            //purchase tire
            DataController.instance.setGarageItemPurchased(unlockedCarModel.model, unlockedTireModel);

        }

        var startTime = Time.time;

        //fade black in
        while (startTime + 0.5f > Time.time)
        {
            fadeSprite.color = new Color(0, 0, 0, Time.time - startTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Static entry point for MiniGamePiece. It runs the coroutine on the scene instance.
    /// </summary>
    public static void fadeOutBG(bool startMusic)
    {
        instance.StartCoroutine(instance.fadeOutBGAnimation(startMusic));
    }

    private IEnumerator fadeOutBGAnimation(bool startMusic)
    {
        var startTime = Time.time;

        //fade black back out
        while (startTime + 0.5f > Time.time)
        {
            // The alpha runs down from about 0.5 to 0, the reverse of the fade-in in
            // displayResult.
            fadeSprite.color = new Color(0, 0, 0, (startTime + 0.5f) - Time.time);
            yield return new WaitForEndOfFrame();
        }

        fadeSprite.enabled = false;

        // Tweens the strip back to the origin so the next swipe starts from zero.
        Go.to(pieces, 0.5f, new GoTweenConfig().anchoredPosition(new Vector2( 0, 0  ), false).setEaseType(GoEaseType.CircInOut));

        yield return new WaitForSeconds(0.5f);

        coinRain3Seconds.SetActive(false);
        coinRain7Seconds.SetActive(false);
        confettiRain2Seconds.SetActive(false);

        // Clearing isBusy here is what re-enables swiping, spinning and the back button after a
        // prize.
        isBusy = false;

        if (startMusic)
            MenuSoundController.startMiniGameMusic();
    }

    void Update()
    {
        if (!isOpen)
            return;
        
        if (!isBusy)
        {
            // On press, it records the strip's world x and the pointer's world x, so that later
            // frames can move the strip by the pointer's travel.
            if (Input.GetMouseButtonDown(0))
            {
                isSwipeStarted = true;
                swipeStartTransformPosX = pieces.position.x;
                // The z of 1.247 is the depth used to project the mouse into world space. The drag
                // code below must use the same value or the drag difference would skew.
                swipeStartWorldPosX = MenuController.instance.menuCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1.247f)).x;
            }
            else if (isSwipeStarted && Input.GetMouseButton(0))
            {
                float currentWorldPosX = MenuController.instance.menuCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1.247f)).x;

                float diff = currentWorldPosX - swipeStartWorldPosX;

                // Each entry is the total offset from the press point in the current frame, not
                // the change since the previous frame.
                lastSpeeds.Add(diff);

                if (lastSpeeds.Count > 10)
                {
                    lastSpeeds.RemoveAt(0);
                }

                // Only leftward drags move the strip, so the wheel cannot be pulled the other way.
                if (diff < 0)
                {
                    pieces.position = new Vector3(diff + swipeStartTransformPosX, pieces.position.y, pieces.position.z);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isSwipeStarted = false;
            }

            if (isSwipeStarted)
            {
                // A drag that carries the strip more than 100 units left of its anchor starts the
                // spin by itself.
                if (pieces.anchoredPosition.x < -100)
                {
                    startMovement();
                }
            }
        }

        if (hasStartedSpinning > 0)
        {   
            if (Time.time < spinEndTime)
            {
                var lastPos = pieces.anchoredPosition.x;
                
                // The curve value scaled by -(finalPos + startPos), plus startPos, runs from
                // startPos toward -finalPos if the curve goes from 0 to 1. C#'s % keeps the
                // dividend's sign, so the strip wraps within one length while moving left.
                pieces.anchoredPosition = new Vector2((wheelAnimation.Evaluate((Time.time - hasStartedSpinning) / totalSpinDuration) * -1 * (finalPos + startPos)  + startPos) % totalLength, pieces.anchoredPosition.y);

                // Speed in units per second, positive while the strip moves left.
                currentWheelVelocity = (lastPos - pieces.anchoredPosition.x) / Time.deltaTime;
            }
            else
            {
                StartCoroutine(displayResult());
            }
            
            // Below 500, a tick plays each time the top pin swings out to between 200 and 350
            // degrees and then returns near 0, which arms and fires the sound.
            if (currentWheelVelocity < 500)
            {
                if (!topPinShouldSound)
                {
                    if (topPin.localEulerAngles.z > 200 && topPin.localEulerAngles.z < 350)
                    {
                        topPinShouldSound = true;
                    }
                }

                if (topPinShouldSound)
                {
                    if (topPin.localEulerAngles.z < 20 || topPin.localEulerAngles.z > 350)
                    {
                        topPinShouldSound = false;
                        MenuSoundController.instance.playFromPool(AudioType.UI_MINIGAMETICK);
                    }
                }
            }
            else
            {
                if (nextPinSoundTime < Time.time)
                {
                    MenuSoundController.instance.playFromPool(AudioType.UI_MINIGAMETICK);
                    
                    // Faster spins tick more often. At 2343 units/s the next tick comes 234.3 /
                    // 2343 = 0.1 s later.
                    nextPinSoundTime = Time.time + (234.3f / currentWheelVelocity);
                }
            }
        }

        // The bottom pin mirrors the top pin across the x axis (negated y, angles and scale) plus
        // a fixed offset. This runs every frame, even when no spin is active.
        bottomPin.localPosition = new UnityEngine.Vector3(topPin.localPosition.x, -topPin.localPosition.y, topPin.localPosition.z) + bottomPinOffset;
        bottomPin.localEulerAngles = -1 * topPin.localEulerAngles;
        bottomPin.localScale = -1 * topPin.localScale;
    }
}
