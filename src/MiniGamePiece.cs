/*
 * A single prize slot on the wheel. On start it derives its win sound, particle effect and display
 * time from its prize type and amount. Its trigger marks it as the piece under the pointer. When
 * it wins, it moves to the screen centre; car and tire prizes flip over to show the unlocked item
 * and a view button, while coins and tickets scale back by themselves. closeClicked,
 * buttonViewITEMClicked and scaleBackAnimation return it to the strip, and
 * MiniGameController.fadeOutBG ends the result screen.
 */
using UnityEngine;
using System.Collections;

public class MiniGamePiece : MonoBehaviour
{
    public MiniGamePieceData data;
    public UnityEngine.UI.Text text;

    public UnityEngine.UI.Image bg;
    public UnityEngine.UI.Image pon1;
    public UnityEngine.UI.Image pon2;

    public UnityEngine.UI.Image iconCoin, iconTicket;
    public UnityEngine.UI.RawImage carTexture, tireTexture, tireCarTexture;
    public UnityEngine.UI.Image iconCar, iconTire, iconClose;

    private Vector3 originalPosition;
    private Color originalColor;
    public UnityEngine.UI.Image button;
    public UnityEngine.UI.Text youwinLabel;

    public RectTransform pon1Transform, pon2Transform;
    
    void Start()
    {
        // These values are set at run time, overwriting whatever the inspector held for audioType
        // and the data's default waitDuration.
        switch (data.type)
        {
            case MiniGamePieceType.COIN:
                {
                    // Thresholds are checked from high to low. For example, 5000 coins fails the
                    // 10000 test and passes the 2000 test, giving the medium sound, the 3-second
                    // coin rain and a 3 s wait.
                    if (data.amount >= 10000)
                    {
                        data.audioType = AudioType.UI_BIG_WIN;
                        data.particleGO = MiniGameController.instance.coinRain7Seconds;
                        data.waitDuration = 6f;
                    }
                    else if (data.amount >= 2000)
                    {
                        data.audioType = AudioType.UI_MEDIUM_WIN;
                        data.particleGO = MiniGameController.instance.coinRain3Seconds;
                        data.waitDuration = 3f;
                    }
                    else
                    {
                        data.audioType = AudioType.UI_SMALL_WIN;
                        data.particleGO = null;
                        data.waitDuration = 1.5f;
                    }

                    break;
                }

            case MiniGamePieceType.TICKET:
                {
                    // More than one ticket triggers the confetti effect. A single ticket gets only
                    // the small sound.
                    if (data.amount > 1)
                    {
                        data.audioType = AudioType.UI_TICKET_BIG;
                        data.particleGO = MiniGameController.instance.confettiRain2Seconds;
                        data.waitDuration = 3f;
                    }
                    else
                    {
                        data.audioType = AudioType.UI_TICKET_SMALL;
                        data.particleGO = null;
                        data.waitDuration = 1.5f;
                    }

                    break;
                }

            case MiniGamePieceType.CAR:
                {
                    data.audioType = AudioType.UI_CAR_WIN;
                    data.particleGO = null;
                    data.waitDuration = 2.5f;
                    
                    text.text = I2.Loc.ScriptLocalization.freecar;

                    break;
                }

            case MiniGamePieceType.TIRE:
                {
                    data.audioType = AudioType.UI_TIRE_WIN;
                    data.particleGO = null;
                    data.waitDuration = 2.5f;
                    
                    text.text = I2.Loc.ScriptLocalization.freerim;

                    break;
                }
        }
    }
    void Update()
    {
        
    }
    
	/// <summary>
	/// Each time this piece enters a trigger it becomes the active piece, so the last piece to
	/// enter before the wheel stops is the one rewarded.
	/// </summary>
	void OnTriggerEnter2D()
    {
        MiniGameController.activePiece = this;
    }

    /// <summary>
    /// Shows only the icon that matches the prize type. Amounts use the "N0" format, for example
    /// 12000 becomes "12,000" in an English culture.
    /// </summary>
    public void prepare()
    {
        switch (data.type)
        {
            case MiniGamePieceType.COIN:
                {
                    iconCoin.gameObject.SetActive(true);
                    iconTicket.gameObject.SetActive(false);
                    iconCar.gameObject.SetActive(false);
                    iconTire.gameObject.SetActive(false);

                    text.text = data.amount.ToString("N0");
                    break;
                }
            
            case MiniGamePieceType.TICKET:
                {
                    iconCoin.gameObject.SetActive(false);
                    iconTicket.gameObject.SetActive(true);
                    iconCar.gameObject.SetActive(false);
                    iconTire.gameObject.SetActive(false);

                    text.text = data.amount.ToString("N0");
                    break;
                }
                
            case MiniGamePieceType.CAR:
                {
                    iconCoin.gameObject.SetActive(false);
                    iconTicket.gameObject.SetActive(false);
                    iconCar.gameObject.SetActive(true);
                    iconTire.gameObject.SetActive(false);

                    text.text = "FREE CAR"; 
                    break;
                }
                
            case MiniGamePieceType.TIRE:
                {
                    iconCoin.gameObject.SetActive(false);
                    iconTicket.gameObject.SetActive(false);
                    iconCar.gameObject.SetActive(false);
                    iconTire.gameObject.SetActive(true);

                    text.text = "FREE RIM"; 
                    break;
                }
        }
    }

    /// <summary>
    /// Undoes scaleAnimation. It tweens the piece back to the position saved there, then after one
    /// second fades the overlay and restarts the wheel music. Finally it puts the piece back into
    /// the strip as its first sibling, keeping its world position.
    /// </summary>
    public IEnumerator scaleBackAnimation()
    {
        Go.to(transform, 1f, new GoTweenConfig().localPosition(originalPosition, false).setEaseType(GoEaseType.CircInOut));
        Go.to(transform, 1f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.CircInOut));
        
        //fade the screen back out
        yield return new WaitForSeconds(1f);
        
        MiniGameController.fadeOutBG(true);

        transform.SetParent(MiniGameController.instance.pieces, true);
        transform.SetAsFirstSibling();

        //show pons
        pon1.enabled = true;
        pon2.enabled = true;

        
    }

    /// <summary>
    /// Moves the piece under the container so it can be centred outside the strip. The background
    /// colour is saved first so that the flip-back can restore it.
    /// </summary>
    public void scaleAndDisplay()
    {
        MenuSoundController.instance.playFromPool(data.audioType);

        //center and display
        pon1.enabled = false;
        pon2.enabled = false;

        transform.SetParent(MiniGameController.instance.container, true);
        transform.localScale = Vector3.one;

        originalColor = bg.color;

        StartCoroutine(scaleAnimation());
    }

    /// <summary>
    /// Runs the flip-back and the return tween at the same time. Both take one second in total.
    /// </summary>
    public void closeClicked()
    {

        StartCoroutine(turnBackAnimation());
        StartCoroutine(scaleBackAnimation());
    }

    /// <summary>
    /// Puts the piece back in its resting state with no tweens. It passes false to fadeOutBG
    /// because the menu is being left for the garage, so the wheel music should not restart.
    /// </summary>
    private void scaleBackAndTurnInstantly()
    {
        transform.localEulerAngles = Vector3.zero;
        transform.localPosition = originalPosition;
        transform.localScale = Vector3.one;

        transform.SetParent(MiniGameController.instance.pieces, true);
        transform.SetAsFirstSibling();

        bg.color = originalColor;

        if (data.type == MiniGamePieceType.CAR)
        {
            iconCar.gameObject.SetActive(true);
        }
        else if (data.type == MiniGamePieceType.TIRE)
        {
            iconTire.gameObject.SetActive(true);
        }

        text.gameObject.SetActive(true);

        tireTexture.gameObject.SetActive(false);
        tireCarTexture.gameObject.SetActive(false);
        carTexture.gameObject.SetActive(false);

        button.gameObject.SetActive(false);
        youwinLabel.gameObject.SetActive(false);
        iconClose.gameObject.SetActive(false);

        MiniGameController.fadeOutBG(false);

        //show pons
        pon1.enabled = true;
        pon2.enabled = true;
    }

    public void buttonViewITEMClicked()
    {
        scaleBackAndTurnInstantly();

        if (data.type == MiniGamePieceType.CAR)
        {
            MiniGameController.buttonViewCarClicked();
        }
        else
        {
            MiniGameController.buttonViewTireClicked();
        }
    }

    private IEnumerator turnBackAnimation()
    {
        // It turns edge-on first (90°), so the content swap below happens while the card is out of
        // view, then it turns back to 0°.
        Go.to(transform, 0.5f, new GoTweenConfig().localRotation(new Vector3(0, 90, 0), false).setEaseType(GoEaseType.CircIn));
        yield return new WaitForSeconds(0.5f);
        Go.to(transform, 0.5f, new GoTweenConfig().localRotation(Vector3.zero, false).setEaseType(GoEaseType.CircOut));

        bg.color = originalColor;

        if (data.type == MiniGamePieceType.CAR)
        {
            iconCar.gameObject.SetActive(true);
        }
        else if (data.type == MiniGamePieceType.TIRE)
        {
            iconTire.gameObject.SetActive(true);
        }

        text.gameObject.SetActive(true);

        tireTexture.gameObject.SetActive(false);
        tireCarTexture.gameObject.SetActive(false);
        carTexture.gameObject.SetActive(false);

        button.gameObject.SetActive(false);
        youwinLabel.gameObject.SetActive(false);
        iconClose.gameObject.SetActive(false);
    }

    /// <summary>
    /// It must save originalPosition before the tweens start, because every return path uses it.
    /// The piece then tweens to the centre of the menu camera view at double size and holds for the
    /// prize's waitDuration.
    /// </summary>
    private IEnumerator scaleAnimation()
    {
        originalPosition = transform.localPosition;

        Go.to(transform, 2f, new GoTweenConfig().position(MenuController.instance.menuCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 30f)), false).setEaseType(GoEaseType.ElasticOut));
        Go.to(transform, 2f, new GoTweenConfig().scale(new Vector3(2, 2, 2), false).setEaseType(GoEaseType.ElasticOut));
        
        yield return new WaitForSeconds(data.waitDuration);

        if (data.type == MiniGamePieceType.CAR || data.type == MiniGamePieceType.TIRE)
        {
            // Car and tire prizes turn edge-on for one second, swap the face content to the reward
            // panel, and then continue to 180° to show the back.
            Go.to(transform, 1f, new GoTweenConfig().localRotation(new Vector3(0, 90, 0), false).setEaseType(GoEaseType.CircIn));

            yield return new WaitForSeconds(1);

            bg.color = new Color(0.13f, 0.13f, 0.13f);

            iconCar.gameObject.SetActive(false);
            iconTire.gameObject.SetActive(false);
            text.gameObject.SetActive(false);

            button.gameObject.SetActive(true);
            youwinLabel.gameObject.SetActive(true);
            iconClose.gameObject.SetActive(true);

            if (data.type == MiniGamePieceType.CAR)
            {
                // Uses unlockedCarModel, which displayResult sets before this coroutine starts.
                carTexture.texture = MultiPlayerRenderCamera.instance.getCarTexture(MiniGameController.unlockedCarModel.model);

                carTexture.gameObject.SetActive(true);
            }
            else
            {
                // A tire shows the car it was won for and the tire in its colour.
                tireCarTexture.texture = MultiPlayerRenderCamera.instance.getCarTexture(MiniGameController.unlockedCarModel.model);
                tireTexture.color = MiniGameController.unlockedTireModel.color;

                tireCarTexture.gameObject.SetActive(true);
                tireTexture.gameObject.SetActive(true);
            }

            Go.to(transform, 1f, new GoTweenConfig().localRotation(new Vector3(0, 180, 0), false).setEaseType(GoEaseType.CircOut));

        }
        else
        {
            // Coin and ticket prizes have no reward panel, so they return to the strip straight
            // away.
            StartCoroutine(scaleBackAnimation());
        }
    }
}

[System.Serializable]
public class MiniGamePieceData
{
    public MiniGamePieceType type;
    public int amount;
    public AudioType audioType;
    [HideInInspector]
    public GameObject particleGO;
    public int count;
    /// <summary>
    /// Number of copies of this entry in chooseWinningPiece's draw list, which makes it the prize's
    /// relative weight.
    /// </summary>
    public int realCount;
    [HideInInspector]
    public float waitDuration = 4;

}
