/*
 * Runs the car-selection garage screen. It shows one car at a time, loaded as a prefab from
 * Resources, and lets the player cycle through cars. The player can preview and buy colors, decals
 * and tires, and buy stat upgrades with coins. Start resolves the stored model to an index and
 * calls displaySelectedCar, which rebuilds the showcase and resets the tabs; every swatch, buy and
 * cancel click then passes through activatePurchaseBar and disablePurchaseBar. Those two share
 * currentGarageItem (the unpaid preview) and the lastSelectedUsable fields (what to revert to).
 * Other screens can react through the static bottomMenuExpanded and carChanged events and the
 * static isScrollerDragging flag.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GarnodorTools;

public class GarageController : MonoBehaviour
{           
			
	/// <summary>
	/// Raised with true whenever openTab runs, and with false when closeTab actually closes a tab
	/// while the garage container is visible.
	/// </summary>
	public delegate void bottomMenuExpandedHandler(bool isExpanded);
	public static event bottomMenuExpandedHandler bottomMenuExpanded;
	
	/// <summary>
	/// Raised at the end of every displaySelectedCar with the model string of the car just shown,
	/// after its purchase state has been applied.
	/// </summary>
	public delegate void carChangedHandler (string carModel);
	public static event carChangedHandler carChanged;
	
	/// <summary>
	/// Holds one of the car data's increase…UpgradeLevel methods, so buttonUpgradeClicked can pick
	/// the stat in its switch but apply it only after the coin check passes.
	/// </summary>
	private delegate void IncreaseUpgradeLevelDelegate ();
	
	public GameObject containerGO;
	public Cubemap garageReflection;
	public GameObject pickerBGGO;
	public GameObject nextCarGO;
	public GameObject previousCarGO;
	public GameObject currentCarGO;
	public GameObject purchasePriceContainerGO;
	public Text purchasePrice;
					
	public Image extraLifeSprite;	
	
	public GameObject testDriveGO; 
	public Text testDriveText;

    public GameObject nextButtonGO;
    public GameObject backButtonGO;
    public GameObject buyButtonGO;
    public GameObject cancelButtonGO;
    public GameObject upgradesButtonGO;
    public GameObject rimsButtonGO;

	public CarController currentCar;
	public Transform carContainer;
	
	/// <summary>
	/// Handle of the running highlight coroutine. startUpgradeAnimation stops it before starting a
	/// new one, and the coroutine clears it when it finishes, so at most one highlight sweep runs.
	/// </summary>
	private IEnumerator lastUpgradeAnimationEnumerator;	

	public RectTransform highlightMaxSpeed;
	public RectTransform highlightAcceleration;
	public RectTransform highlightHandling;
	public RectTransform highlightBraking;
	public RectTransform highlightNitro;

	public RectTransform barMaxSpeed;
	public RectTransform barAcceleration;
	public RectTransform barHandling;
	public RectTransform barBraking;
	public RectTransform barNitro;

	public RectTransform barMaxSpeedUpgrade;
	public RectTransform barAccelerationUpgrade;
	public RectTransform barHandlingUpgrade;
	public RectTransform barBrakingUpgrade;
	public RectTransform barNitroUpgrade;

	/// <summary>
	/// Index into ApplicationController.instance.cars; the next and previous buttons wrap it with a
	/// modulo of the list count.
	/// </summary>
	public int currentCarIndex;
	
	public GameObject carColorPrefab;
	public GameObject carDecalPrefab;
	public GameObject carTirePrefab;	
	
	/// <summary>
	/// The priced color, decal or tire being previewed but not yet bought. While it is non-null the
	/// purchase bar is up, and disablePurchaseBar reverts the model to the matching
	/// lastSelectedUsable value and then clears it.
	/// </summary>
	private GarageItem currentGarageItem;			
	/// <summary>
	/// The last choices the player owns or that are free; cancelling a preview restores these. They
	/// are reloaded from carData each time a car is displayed.
	/// </summary>
	private CarColor  lastSelectedUsableColor;
	private CarDecal  lastSelectedUsableDecal;
	private CarTire lastSelectedUsableTires;
	/// <summary>
	/// Car to return to when a preview of an unowned car is cancelled. It is set only when an owned
	/// car is displayed or a car is bought, and starts at 0.
	/// </summary>
	private int  lastSelectedUsableCarIndex;
	
	public Color selectedTabColor;
	public Color normalTabColor;
	
	public ScrollRect decalDragScrollView;
	public ScrollRect tireDragScrollView;
	
	public GarageTab colorsTab;
	public GarageTab tiresTab;
	public GarageTab decalsTab;
	
	/// <summary>
	/// Set and cleared by the four drag callbacks below. Color/decal and tire drags share this one
	/// flag, so ending either drag clears it.
	/// </summary>
	public static bool isScrollerDragging = false;
	
	public Sprite itemUnselectedSprite;
	public Sprite itemSelectedSprite;		                                          
    static public TouchScreenKeyboard keyboard;
	
	public GarageTab upgradesTab;
	
	public Text upgradeMaxSpeedCoinLabel;
	public Text upgradeAccelerationCoinLabel;
	public Text upgradeHandlingCoinLabel;
	public Text upgradeBrakingCoinLabel;
	public Text upgradeNitroCoinLabel;
	
	public GameObject upgradeMaxSpeedCoinSprite;
	public GameObject upgradeAccelerationCoinSprite;
	public GameObject upgradeHandlingCoinSprite;
	public GameObject upgradeBrakingCoinSprite;
	public GameObject upgradeNitroCoinSprite;
	
	public GameObject upgradeMaxSpeedPercent;
	public GameObject upgradeAccelerationPercent;
	public GameObject upgradeHandlingPercent;
	public GameObject upgradeBrakingPercent;
	public GameObject upgradeNitroPercent;
	
	
	public GameObject shareIconGO;
	public Image shareIcon;
	
	/// <summary>
	/// Lazy singleton: the first access searches the scene and caches the result. Unity's
	/// overloaded == makes a destroyed controller compare equal to null, which triggers a new
	/// search; if none exists the property returns null.
	/// </summary>
	private static GarageController _instance;
	public static GarageController instance {
		get{
			if(_instance == null){
				_instance = FindObjectOfType<GarageController>();
			}
			return _instance;
		}
	}
	
	public void scrollerDragStarted(){
		isScrollerDragging = true;
	}
	
	public void scrollerDragFinished(){
		isScrollerDragging = false;
	}
	
	public void tireDragStarted(){
		isScrollerDragging = true;
	}
	
	public void tireDragFinished(){
		isScrollerDragging = false;
	}
	 
	void Start ()
	{ 
		// Converts the persisted model name to a list index before the first display, so the
		// garage opens on the car chosen last time.
		currentCarIndex = ApplicationController.getCarWithModel(DataController.instance.lastSelectedCarModel).index;		
		// Sets a global texture, so every shader that samples _ReflectionTex uses the garage
		// cubemap, not only this car.
		Shader.SetGlobalTexture ("_ReflectionTex", garageReflection);		
		displaySelectedCar();		
	}
	    
	void OnEnable ()
	{
	}
	
	void OnDisable ()
	{
	}
	
	/// <summary>
	/// Hides all five highlights so only the given one shows. It then slides that widget's
	/// horizontal anchor right at 1/0.4 per second for 0.5 seconds, waiting for the end of each
	/// frame: at 0.2 s x is 0.5, and near 0.5 s it is about 1.25.
	/// </summary>
	IEnumerator animateUpgradeHighlight (RectTransform sectionWidget)
	{
		float start = Time.time;
		highlightAcceleration.gameObject.SetActive(false);
		highlightBraking.gameObject.SetActive(false);
		highlightHandling.gameObject.SetActive(false);
		highlightMaxSpeed.gameObject.SetActive(false);
		highlightNitro.gameObject.SetActive(false);
		
		sectionWidget.gameObject.SetActive(true);
		
		while (Time.time < start + 0.5f) {			
			sectionWidget.anchorMin = new Vector2((Time.time - start) / 0.4f, 0.5f);
			sectionWidget.anchorMax = new Vector2((Time.time - start) / 0.4f, 0.5f);
			yield return new WaitForEndOfFrame();
		}
		
		// The handle is cleared before the widget is hidden, so a later startUpgradeAnimation
		// finds nothing to stop.
		lastUpgradeAnimationEnumerator = null;
		
		sectionWidget.gameObject.SetActive(false);
		yield break;
	}
	
	/// <summary>
	/// Decal and tire swatches sit under the first child of their tab container, while color
	/// swatches are direct children, hence the different parents. Unity defers Destroy to the end
	/// of the frame, so childCount does not drop until then. The lazy builders test childCount and
	/// would skip rebuilding if run in the same frame.
	/// </summary>
	void cleanDecalsTiresColors(){
		Transform decalsContainer = decalsTab.container.transform.GetChild(0);
		
		for (int i = decalsContainer.childCount - 1; i >= 0 ; --i){
			Destroy(decalsContainer.GetChild(i).gameObject);			
		}
		
		for (int i = colorsTab.container.transform.childCount - 1; i >= 0 ; --i){
			Destroy(colorsTab.container.transform.GetChild(i).gameObject);			
		}
		
		Transform tiresContainer = tiresTab.container.transform.GetChild(0);
		
		for (int i = tiresContainer.childCount - 1; i >= 0 ; --i){
			Destroy(tiresContainer.GetChild(i).gameObject);			
		}
	}
	
	/// <summary>
	/// Replaces the showcase car with a new instance of the "Cars/&lt;model&gt;" prefab and places
	/// it at the container's local origin. Removing the BoxCollider and Rigidbody keeps it from
	/// taking part in physics. It then loads the car's saved look, refreshes the stat bars and
	/// upgrade labels, and shows either the normal toolbar or the purchase bar.
	/// </summary>
	void displaySelectedCar ()
	{
		if(currentCarGO != null) {
		    Destroy (currentCarGO);
		}
		
		// If no prefab exists at that path, Resources.Load returns null and Instantiate throws.
		currentCarGO = (GameObject)Instantiate (Resources.Load ("Cars/" + ApplicationController.instance.cars [currentCarIndex].model));		
		
		currentCar = currentCarGO.GetComponent<CarController> ();
		Destroy (currentCarGO.GetComponent<BoxCollider> ());
		Destroy(currentCarGO.GetComponent<Rigidbody>());
		currentCarGO.transform.parent = carContainer;		
		currentCarGO.transform.localPosition = Vector3.zero;
		currentCarGO.transform.localEulerAngles = Vector3.zero;
					   
		// Copies the saved choices into the fallback fields before any preview, so a later cancel
		// returns to what this car last used.
		lastSelectedUsableColor = currentCar.carData.lastSelectedColor;
		lastSelectedUsableDecal = currentCar.carData.lastSelectedDecal;
		lastSelectedUsableTires  = currentCar.carData.lastSelectedTire;
		
		currentCar.turnStopsOn ();
	    updateCarStats ();	   	    
		// The swatch lists belong to the previous car. They are cleared here, their tabs closed,
		// and rebuilt lazily when a tab is opened.
		cleanDecalsTiresColors ();
		closeTab (colorsTab);
		closeTab (decalsTab);
		closeTab (tiresTab);
		updateCarUpgrades();
		
		// Applies the saved look to the model. Selection markers change only on swatches that have
		// been built.
		setCarDecal (currentCar, lastSelectedUsableDecal);
		setCarTire (currentCar, lastSelectedUsableTires);
		setCarColor (currentCar, lastSelectedUsableColor);				
		
		// Fully opaque when the car has an extra life, otherwise white at 20% alpha.
		if(ApplicationController.getCarWithModel(currentCar.model).hasExtraLife){
			extraLifeSprite.color = Color.white;
		}else{
			extraLifeSprite.color = new Color(1f,1f,1f,.2f);
		}
		
		// The share icon is shown only for cars the player owns.
		shareIcon.gameObject.SetActive(ApplicationController.getCarWithModel(currentCar.model).isPurchased);
		
		// Shows the free-car banner while hours remain, replacing "%1" in the localized text with
		// the hour count; at zero or below the banner is hidden.
		if(DataController.instance.hoursLeftForFreeCar(currentCar.model)>0){
			testDriveGO.SetActive(true);
			testDriveText.text = I2.Loc.ScriptLocalization.freecardescription.Replace("%1", DataController.instance.hoursLeftForFreeCar(currentCar.model).ToString());
		}else{
			testDriveGO.SetActive(false);
		}
				
		// Only an owned car becomes the remembered and persisted selection. An unowned car closes
		// all tabs and shows its price, so browsing never saves a car the player cannot drive.
		if(currentCar.carData.isPurchased){
			lastSelectedUsableCarIndex = currentCarIndex;
			DataController.instance.lastSelectedCarModel = currentCar.carData.model;
			disablePurchaseBar();
		}else{
			deactivateAllTabs();
			activatePurchaseBar(currentCar);
		}
		
		// The null check skips raising the event when nothing is subscribed.
		if(carChanged != null){
			carChanged(currentCar.model);
		}
        
        
        
	}
	
	/// <summary>
	/// Takes object so it can serve both cars and garage items. Only a GarageItem becomes
	/// currentGarageItem; for a car the field is left as it is. "N0" adds group separators and no
	/// decimals, e.g. 25000 shows as "25,000" under an en-US culture. Tab and navigation buttons
	/// are swapped for buy and cancel.
	/// </summary>
	void activatePurchaseBar(object item){
		purchasePriceContainerGO.SetActive(true);
		
		if(item is GarageItem){
			purchasePrice.text = ((GarageItem)item).price.ToString("N0");
			currentGarageItem = (GarageItem)item;
		}else if(item is CarController){
			purchasePrice.text = ((CarController)item).carData.price.ToString("N0");
		}
		
		colorsTab.button.SetActive(false);
		decalsTab.button.SetActive(false);
		tiresTab.button.SetActive(false);
		upgradesTab.button.SetActive(false);
		
		backButtonGO.SetActive(false);
		nextButtonGO.SetActive(false);
		buyButtonGO.SetActive(true);
		cancelButtonGO.SetActive(true);
	}
	
	/// <summary>
	/// Reverses activatePurchaseBar and puts back the last usable item of the pending kind. After a
	/// successful pick or purchase, callers have already set lastSelectedUsable to that item, so
	/// the revert reapplies the same item.
	/// </summary>
	void disablePurchaseBar(){
		purchasePriceContainerGO.SetActive(false);
		
		colorsTab.button.SetActive(true);
		decalsTab.button.SetActive(true);
		tiresTab.button.SetActive(true);
		upgradesTab.button.SetActive(true);
		
		backButtonGO.SetActive(true);
		nextButtonGO.SetActive(true);
		
		buyButtonGO.SetActive(false);
		cancelButtonGO.SetActive(false);
		
		if(currentGarageItem is CarColor){
			setCarColor(currentCar, lastSelectedUsableColor);
		}
		
		if(currentGarageItem is CarDecal){
			setCarDecal(currentCar, lastSelectedUsableDecal);
		}

        if (currentGarageItem is CarTire)
        {
            setCarTire(currentCar, lastSelectedUsableTires);
        }
		
		
		currentGarageItem = null;
	}
	
	/// <summary>
	/// Linear search matching each item's relatedGameObject. It returns null when nothing matches,
	/// for example before the swatches are built.
	/// </summary>
	CarColor getCarColorByGameObject(GameObject go){
		for(int i=0;i<currentCar.carData.availableColors.Length;i++){
			if(currentCar.carData.availableColors[i].relatedGameObject == go){
				return currentCar.carData.availableColors[i];
			}
		}
		return null;
	}
	
	CarTire getCarTireByGameObject(GameObject go){
		for(int i=0;i<currentCar.carData.availableTires.Length;i++){
			if(currentCar.carData.availableTires[i].relatedGameObject == go){
				return currentCar.carData.availableTires[i];
			}
		}
		return null;
	}
	
	CarDecal getCarDecalByGameObject(GameObject go){
		for(int i=0;i<currentCar.carData.availableDecals.Length;i++){
			if(currentCar.carData.availableDecals[i].relatedGameObject == go){
				return currentCar.carData.availableDecals[i];
			}
		}
		return null;
	}

	
	/// <summary>
	/// Does nothing on a click of the item already pending, or of the saved color when nothing is
	/// pending. A priced color not bought for this model becomes a preview; otherwise it is saved
	/// at once, to carData too, and any pending preview is dropped. The color is painted last,
	/// after disablePurchaseBar, so that method's revert cannot undo it.
	/// </summary>
	public void buttonColorClicked (CarColor color)
	{   
		if(currentGarageItem == color ||( currentCar.carData.lastSelectedColor == color && currentGarageItem == null)) return;
		MenuSoundController.instance.playFromPool(AudioType.UI_SPRAY);
		if(color.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,color)){
			activatePurchaseBar(color);
		}else{			
			lastSelectedUsableColor = color;
			currentCar.carData.lastSelectedColor = color;
			
			disablePurchaseBar();			
		}
		setCarColor(currentCar, color);
	}
	   
	/// <summary>
	/// Same flow as buttonColorClicked, applied to tires with the wrench sound.
	/// </summary>
	public void buttonTireClicked (CarTire tire)
	{
		if(currentGarageItem == tire || ( currentCar.carData.lastSelectedTire == tire && currentGarageItem == null))return;
		MenuSoundController.instance.playFromPool(AudioType.UI_WRENCH);
		if(tire.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,tire)){
			activatePurchaseBar(tire);
		}else{			
			lastSelectedUsableTires = tire;
			currentCar.carData.lastSelectedTire = tire;
			disablePurchaseBar();
		}
		setCarTire(currentCar, tire);
	}
	  	
	/// <summary>
	/// Same flow as buttonColorClicked, applied to decals with the sticker sound.
	/// </summary>
	public void buttonDecalClicked (CarDecal decal)
	{				
		if(currentGarageItem == decal || (currentCar.carData.lastSelectedDecal == decal && currentGarageItem == null)) return;
		MenuSoundController.instance.playFromPool(AudioType.UI_STICKER);
		if(decal.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,decal)){
			activatePurchaseBar(decal);
		}else{
			lastSelectedUsableDecal = decal;
			currentCar.carData.lastSelectedDecal = decal;
			disablePurchaseBar();
		}
		setCarDecal(currentCar, decal);
	}
	
	public void buttonNextCarClicked(){
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);		
		// Wraps forward: with 5 cars, index 4 becomes (4+1)%5 = 0.
		currentCarIndex = (currentCarIndex+1)% ApplicationController.instance.cars.Count;
		displaySelectedCar();
	}
	
	/// <summary>
	/// Applies the decal to the model, clears the marker on every swatch and then marks the chosen
	/// one. Null checks skip items with no built swatch, but decal itself must not be null because
	/// its field is read.
	/// </summary>
	void setCarDecal (CarController car, CarDecal decal)
	{
		car.setDecal (decal);
		
		foreach (CarDecal c in car.carData.availableDecals) {
			if (c.isselected != null) {
				c.isselected.sprite = itemUnselectedSprite;
			}
		}
		
		if (decal.isselected != null) {
			decal.isselected.sprite = itemSelectedSprite;
		}
	}

	void setCarTire (CarController car, CarTire tire)
	{
		car.setTires (tire);
		
		foreach (CarTire t in car.carData.availableTires) {
			if (t.isselected != null) {
				t.isselected.sprite = itemUnselectedSprite;
			}
		}
		
		if (tire.isselected != null) {
			tire.isselected.sprite = itemSelectedSprite;
		}
	}
	
	void setCarColor (CarController car, CarColor col)
	{
		car.setColor (col);
		foreach (CarColor c in car.carData.availableColors) {
			if (c.isselected != null) {
				c.isselected.sprite = itemUnselectedSprite;
			}
		}	
		if (col.isselected != null) {
			col.isselected.sprite = itemSelectedSprite;
		}	
	}
	
	/// <summary>
	/// Commits the shown car. The model name goes into ApplicationController.selectedCar, and a
	/// MultiPlayerCarData is built from the model, the color, decal and tire indices, and the
	/// upgraded stats (in the order max speed, braking, handling, acceleration, nitro). The garage
	/// is then hidden and either the rooms screen or the level menu opens.
	/// </summary>
	public void buttonNextClicked(){
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		ApplicationController.selectedCar = currentCar.model;
		MultiplayerConnection.CarData = new MultiPlayerCarData(currentCar.model,currentCar.carData.lastSelectedColor.index,currentCar.carData.lastSelectedDecal.index,currentCar.carData.lastSelectedTire.index,currentCar.carData.upgradedMaxSpeed,currentCar.carData.upgradedBraking,currentCar.carData.upgradedHandling,currentCar.carData.upgradedAcceleration,currentCar.carData.upgradedNitro);
        instance.hide();
		if(ApplicationController.gameType == GameType.MULTIPLAYER){
			MultiPlayerRoomsController.instance.Display();
		}else{
			LevelMenuController.instance.display ();
		}
	}
	
	/// <summary>
	/// Falls back to index 0 when the model is not found. The loop does not break, so if the model
	/// appears twice the last match wins.
	/// </summary>
	public void displayCarModel(string model){
		currentCarIndex = 0;
		for(int i=0;i<ApplicationController.instance.cars.Count;i++){
			if(ApplicationController.instance.cars[i].model == model){
				currentCarIndex = i;
			}
		}
		displaySelectedCar();
	}
	
	/// <summary>
	/// Buying an unowned car is checked first, so on an unowned car a pending item is never bought.
	/// An owned car with a pending item buys that item. Any other case means too few coins and
	/// opens a popup.
	/// </summary>
	public void buttonBuyClicked(){
		int coinNeeded = 0;
        if (currentCar.carData.isPurchased == false && DataController.instance.coins >= currentCar.carData.price)
        {            
			// Mirrors displaySelectedCar's owned-car path, so the bought car becomes the
			// remembered selection before the coins are removed.
			currentCar.carData.isPurchased = true;
			lastSelectedUsableCarIndex = currentCarIndex;			
			DataController.instance.lastSelectedCarModel = currentCar.carData.model;			
			DataController.instance.removeCoins(currentCar.carData.price,DataController.CoinTransactionType.CARPURCHASE);						
			disablePurchaseBar();
			MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);				
			Analytics.LogEvent("Garage", "Car Purchased", currentCar.model);			
		} else if (currentCar.carData.isPurchased == true && DataController.instance.coins >= currentGarageItem.price)
        {            			
            // Records the item as bought for this model only, removes the coins and hides the
            // purchase overlay on its swatch.
            DataController.instance.setGarageItemPurchased(currentCar.model, currentGarageItem);
            DataController.instance.removeCoins(currentGarageItem.price, DataController.CoinTransactionType.GARAGEITEM);
			currentGarageItem.relatedGameObject.transform.FindChild("purchase").gameObject.SetActive(false);

            // Making the bought item the saved selection makes the disablePurchaseBar call below
            // reapply it instead of the old choice.
            if (currentGarageItem is CarColor)
            {
				Analytics.LogEvent("Garage", "Color Purchased", currentGarageItem.index.ToString());	
				// The PGS event counters are incremented only while signed in.
				if(PGS.IsSignedIn){
					PGS.IncrementEvent("EVENT_ID_COLOR_PURCHASED",1);
				}
                lastSelectedUsableColor = (CarColor)currentGarageItem;
                currentCar.carData.lastSelectedColor = (CarColor)currentGarageItem;
            } else if (currentGarageItem is CarDecal)
            {
				Analytics.LogEvent("Garage", "Decal Purchased", currentGarageItem.index.ToString());	
				if(PGS.IsSignedIn){
					PGS.IncrementEvent("EVENT_ID_DECAL_PURCHASED",1);
				}
                lastSelectedUsableDecal = (CarDecal)currentGarageItem;
                currentCar.carData.lastSelectedDecal = (CarDecal)currentGarageItem;
            } else if (currentGarageItem is CarTire)
            {
				Analytics.LogEvent("Garage", "Tire Purchased", currentGarageItem.index.ToString());	
				if(PGS.IsSignedIn){
					PGS.IncrementEvent("EVENT_ID_TIRE_PURCHASED",1);
				}
                lastSelectedUsableTires = (CarTire)currentGarageItem;
                currentCar.carData.lastSelectedTire = (CarTire)currentGarageItem;
            }

            disablePurchaseBar();					
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);			
        }else{
			
			// The shortfall is taken from whichever thing was being bought; e.g. a price of 30000
			// with 8000 coins gives 22000.
			if(currentCar.carData.isPurchased == false){
				coinNeeded = currentCar.carData.price - DataController.instance.coins;
			}else{	
				coinNeeded = currentGarageItem.price-DataController.instance.coins;
			}
			
			PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforitem);
			PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
			// The anonymous delegate captures coinNeeded. A shortfall of 20000 or more also
			// switches the store to its paid tab.
			PopupController.addButton (I2.Loc.ScriptLocalization.yes, delegate {
				StoreController.instance.display();
				if(coinNeeded>=20000){
					StoreController.instance.tabPaidClicked();
				}
			}, PopupButtonColor.YELLOW);
		}
	}
	
	/// <summary>
	/// For an unowned car it returns to the last usable car and redisplays it; otherwise it reverts
	/// the pending item's kind. The final disablePurchaseBar reverts and clears again with the same
	/// value.
	/// </summary>
	public void buttonCancelClicked(){		
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if(currentCar.carData.isPurchased == false){
			currentCarIndex = lastSelectedUsableCarIndex;
			displaySelectedCar();
		}else if(currentGarageItem is CarColor){
			setCarColor(currentCar, lastSelectedUsableColor);
		}else if(currentGarageItem is CarTire){
			setCarTire(currentCar, lastSelectedUsableTires);
		}else if(currentGarageItem is CarDecal){
			setCarDecal(currentCar, lastSelectedUsableDecal);
		}
		
		disablePurchaseBar();
		
	}
	
	public void buttonPreviousCarClicked(){
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		// Adding the count before the modulo keeps the result non-negative, because C# % keeps the
		// sign of the left operand: index 0 with 5 cars gives (0-1+5)%5 = 4.
		currentCarIndex = (currentCarIndex-1+ApplicationController.instance.cars.Count)% ApplicationController.instance.cars.Count;
		displaySelectedCar();
	}
	
	void startUpgradeAnimation (RectTransform rect)
	{
		if (lastUpgradeAnimationEnumerator != null) {
			StopCoroutine (lastUpgradeAnimationEnumerator);
		}
		
		lastUpgradeAnimationEnumerator = animateUpgradeHighlight (rect);
		StartCoroutine (lastUpgradeAnimationEnumerator);
	}
	
	/// <summary>
	/// Any string other than the four named cases is treated as nitro. At the max level it returns
	/// with no cost and no animation. The highlight starts before the coin check, so it also plays
	/// when the popup follows. The price is read before the level rises, so the player pays the
	/// current level's price.
	/// </summary>
	public void buttonUpgradeClicked (string upgradeType)
	{
	    
		int price;
		IncreaseUpgradeLevelDelegate increaseUpgradeLevelCallback;
		switch (upgradeType) {
		case "maxSpeed":			
			if(currentCar.carData.maxSpeedUpgradeLevel>=currentCar.carData.maxSpeedMaxUpgrades){
				return;
			}			
			price = currentCar.carData.upgradeMaxSpeedPrice;
			increaseUpgradeLevelCallback = new IncreaseUpgradeLevelDelegate(currentCar.carData.increaseMaxSpeedUpgradeLevel);
			startUpgradeAnimation(highlightMaxSpeed);
			break;
		case "acceleration":				
			if(currentCar.carData.accelerationUpgradeLevel>=currentCar.carData.accelerationMaxUpgrades){
				return;
			}
			price = currentCar.carData.upgradeAccelerationPrice;
			increaseUpgradeLevelCallback = new IncreaseUpgradeLevelDelegate(currentCar.carData.increaseAccelerationUpgradeLevel);
			startUpgradeAnimation(highlightAcceleration);
			break;
		case "handling":	
			if(currentCar.carData.handlingUpgradeLevel>=currentCar.carData.handlingMaxUpgrades){
				return;
			}
			price = currentCar.carData.upgradeHandlingPrice;
			increaseUpgradeLevelCallback = new IncreaseUpgradeLevelDelegate(currentCar.carData.increaseHandlingUpgradeLevel);
			startUpgradeAnimation(highlightHandling);
			break;
		case "braking":
			if(currentCar.carData.brakingUpgradeLevel>=currentCar.carData.brakingMaxUpgrades){
				return;
			}
			price = currentCar.carData.upgradeBrakingPrice;
			increaseUpgradeLevelCallback = new IncreaseUpgradeLevelDelegate(currentCar.carData.increaseBrakingUpgradeLevel);
			startUpgradeAnimation(highlightBraking);
			break;
		default:
			if(currentCar.carData.nitroUpgradeLevel>=currentCar.carData.nitroMaxUpgrades){
				return;
			}
			price = currentCar.carData.upgradeNitroPrice;
			increaseUpgradeLevelCallback = new IncreaseUpgradeLevelDelegate(currentCar.carData.increaseNitroUpgradeLevel);
			startUpgradeAnimation(highlightNitro);
			break;			
		}
		
		// Exactly enough coins is accepted and leaves a balance of 0.
		if (DataController.instance.coins >= price) {
			DataController.instance.removeCoins(price,DataController.CoinTransactionType.CARUPGRADE);
			increaseUpgradeLevelCallback ();			
			// Both refreshes run after the level rises, because the bars and price labels read the
			// new values from carData.
			updateCarStats ();
			updateCarUpgrades(); 
			MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
		} else {			
			displayInsufficentCreditsForUpgradeMessage(price-DataController.instance.coins);
		}			
	}
	
	/// <summary>
	/// Same popup as the item shortfall: Yes opens the store, and a shortfall of 20000 or more also
	/// opens the paid tab.
	/// </summary>
	private void displayInsufficentCreditsForUpgradeMessage(int coinsNeeded){
		PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforupgrade);
		PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
		PopupController.addButton (I2.Loc.ScriptLocalization.yes, delegate {
			StoreController.instance.display();
			if(coinsNeeded>=20000){
				StoreController.instance.tabPaidClicked();
			}
		}, PopupButtonColor.YELLOW);
	}
	
	/// <summary>
	/// For each of the five stats: at or above its max, the coin sprite and percent are hidden and
	/// a localized "max reached" label shows in grey (0.54). Otherwise the next price shows,
	/// formatted "N0", in gold (1, 0.76, 0).
	/// </summary>
	private void updateCarUpgrades(){
		if(currentCar.carData.maxSpeedUpgradeLevel>=currentCar.carData.maxSpeedMaxUpgrades){
			upgradeMaxSpeedCoinSprite.SetActive(false);
			upgradeMaxSpeedPercent.SetActive(false);
			upgradeMaxSpeedCoinLabel.text = I2.Loc.ScriptLocalization.maxreached;
			upgradeMaxSpeedCoinLabel.color = new Color(.54f,.54f,.54f);
		}else{
			upgradeMaxSpeedCoinSprite.SetActive(true);
			upgradeMaxSpeedPercent.SetActive(true);
			upgradeMaxSpeedCoinLabel.text = currentCar.carData.upgradeMaxSpeedPrice.ToString("N0");
			upgradeMaxSpeedCoinLabel.color = new Color(1f,.76f,.0f);
		}
		
		if(currentCar.carData.accelerationUpgradeLevel>=currentCar.carData.accelerationMaxUpgrades){
			upgradeAccelerationCoinSprite.SetActive(false);
			upgradeAccelerationPercent.SetActive(false);
			upgradeAccelerationCoinLabel.text = I2.Loc.ScriptLocalization.maxreached;
			upgradeAccelerationCoinLabel.color = new Color(.54f,.54f,.54f);
		}else{
			upgradeAccelerationCoinSprite.SetActive(true);
			upgradeAccelerationPercent.SetActive(true);
			upgradeAccelerationCoinLabel.text = currentCar.carData.upgradeAccelerationPrice.ToString("N0");
			upgradeAccelerationCoinLabel.color = new Color(1f,.76f,.0f);
		}
		
		if(currentCar.carData.handlingUpgradeLevel>=currentCar.carData.handlingMaxUpgrades){
			upgradeHandlingCoinSprite.SetActive(false);
			upgradeHandlingPercent.SetActive(false);
			upgradeHandlingCoinLabel.text = I2.Loc.ScriptLocalization.maxreached;
			upgradeHandlingCoinLabel.color = new Color(.54f,.54f,.54f);
		}else{
			upgradeHandlingCoinSprite.SetActive(true);
			upgradeHandlingPercent.SetActive(true);
			upgradeHandlingCoinLabel.text = currentCar.carData.upgradeHandlingPrice.ToString("N0");
			upgradeHandlingCoinLabel.color = new Color(1f,.76f,.0f);
		}
		
		if(currentCar.carData.brakingUpgradeLevel>=currentCar.carData.brakingMaxUpgrades){
			upgradeBrakingCoinSprite.SetActive(false);
			upgradeBrakingPercent.SetActive(false);
			upgradeBrakingCoinLabel.text =  I2.Loc.ScriptLocalization.maxreached;
			upgradeBrakingCoinLabel.color = new Color(.54f,.54f,.54f);
		}else{
			upgradeBrakingCoinSprite.SetActive(true);
			upgradeBrakingPercent.SetActive(true);
			upgradeBrakingCoinLabel.text = currentCar.carData.upgradeBrakingPrice.ToString("N0");
			upgradeBrakingCoinLabel.color = new Color(1f,.76f,.0f);
		}
		
		if(currentCar.carData.nitroUpgradeLevel>=currentCar.carData.nitroMaxUpgrades){
			upgradeNitroCoinSprite.SetActive(false);
			upgradeNitroPercent.SetActive(false);
			upgradeNitroCoinLabel.text = I2.Loc.ScriptLocalization.maxreached;
			upgradeNitroCoinLabel.color = new Color(.54f,.54f,.54f);
		}else{
			upgradeNitroCoinSprite.SetActive(true);
			upgradeNitroPercent.SetActive(true);
			upgradeNitroCoinLabel.text = currentCar.carData.upgradeNitroPrice.ToString("N0");
			upgradeNitroCoinLabel.color = new Color(1f,.76f,.0f);
		}
	}
	
	/// <summary>
	/// Builds the color swatches only when the container is empty. Because displaySelectedCar
	/// clears them, this happens once per displayed car.
	/// </summary>
	private void updateCarColors ()
	{		
		int numberAvailableItems = colorsTab.container.transform.childCount;
		if (numberAvailableItems > 0) {
			return;
		}		
		for (int i = 0; i < currentCar.carData.availableColors.Length; i++) {
			CarColor color = currentCar.carData.availableColors [i];
			color.index = i;
			
		}

		// Each item is declared inside the loop, so every click listener captures its own color.
		// The swatch object and its "isselected" image are stored on the data item for later
		// lookups and marker updates. The "purchase" overlay is shown for priced colors not yet
		// bought.
		for (int i = 0; i < currentCar.carData.availableColors.Length; i++) {
			CarColor color = currentCar.carData.availableColors [i];					
			color.index = i;
			
			GameObject newItem = Utilities.AddChild (colorsTab.container, carColorPrefab);			
			newItem.GetComponent<Button>().onClick.AddListener(delegate {
				buttonColorClicked(color);
			});
			color.relatedGameObject = newItem;
			Image image = newItem.GetComponent ("Image") as Image;
			image.color = color.color;
			if(color.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,color)){							
				newItem.transform.FindChild("purchase").gameObject.SetActive(true);
			}
			color.isselected = (newItem.transform.FindChild("isselected").GetComponent<Image>());			
		}
	}
	
	/// <summary>
	/// Same lazy build as the colors, but under the tab's first child, with each swatch tinted by
	/// tire.color.
	/// </summary>
	private void updateCarTires ()
	{
		Transform container = tiresTab.container.transform.GetChild(0);
		
		int numberAvailableItems = container.childCount;
		if (numberAvailableItems > 0) {
			return;
		}
		for (int i = 0; i < currentCar.carData.availableTires.Length; i++) {
			CarTire tire = currentCar.carData.availableTires [i];
			tire.index = i;
		}
		
		for (int i = 0; i < currentCar.carData.availableTires.Length; i++) {
			CarTire tire = currentCar.carData.availableTires [i];			
			tire.index = i;
			
			GameObject newItem = Utilities.AddChild (container.gameObject, carColorPrefab);			
			newItem.GetComponent<Button>().onClick.AddListener(delegate {
				buttonTireClicked(tire);
			});
			tire.relatedGameObject = newItem;
			Image image = newItem.GetComponent ("Image") as Image;
			image.color = tire.color;
			if(tire.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,tire)){							
				newItem.transform.FindChild("purchase").gameObject.SetActive(true);
			}
			tire.isselected = (newItem.transform.FindChild("isselected").GetComponent<Image>());			
		}
	}
	
	/// <summary>
	/// Same lazy build for decals. Each icon is loaded from "Decals/&lt;folder&gt;/icon"; the
	/// as-cast leaves the texture null if none is found.
	/// </summary>
	private void updateCarDecals ()
	{ 
		Transform container = decalsTab.container.transform.GetChild(0);
		
		int numberAvailableItems = container.childCount;
		if (numberAvailableItems > 0) {
			return;
		}
		for (int i = numberAvailableItems - 1; i >= 0; --i) {
			Destroy (container.GetChild (i).gameObject);			
		}
		
		for (int i = 0; i < currentCar.carData.availableDecals.Length; i++) {
			CarDecal decal = currentCar.carData.availableDecals [i];
			decal.index = i;
		}

		for (int i = 0; i < currentCar.carData.availableDecals.Length; i++) {
			CarDecal decal = currentCar.carData.availableDecals [i];	
			decal.index = i;
			
			GameObject newItem = Utilities.AddChild (container.gameObject, carDecalPrefab);			
			newItem.GetComponent<Button>().onClick.AddListener(delegate {
				buttonDecalClicked(decal);
			});
			decal.relatedGameObject = newItem;
			RawImage image = newItem.GetComponent("RawImage") as RawImage;
			image.texture = Resources.Load ("Decals/"+decal.folder+"/icon") as Texture2D;
				
			if(decal.price>0 && !DataController.instance.isGarageItemPurchased(currentCar.model,decal)){							
				newItem.transform.FindChild("purchase").gameObject.SetActive(true);
			}
			decal.isselected = (newItem.transform.FindChild("isselected").GetComponent<Image>());
		}
	}
	
	/// <summary>
	/// Sets each bar's right anchor to its stat divided by the matching Constants top value, so a
	/// stat equal to its top fills the bar (x = 1). The second group uses the upgraded values, so
	/// the visible difference between the two bars shows the gain from upgrades.
	/// </summary>
	private void updateCarStats ()
	{						
		barMaxSpeed.anchorMax = new Vector2 (currentCar.carData.maxSpeed / Constants.topMaxSpeed, 1);
		barAcceleration.anchorMax = new Vector2 (currentCar.carData.acceleration / Constants.topAcceleration, 1);
		barHandling.anchorMax = new Vector2 (currentCar.carData.handling / Constants.topHandling, 1);
		barBraking.anchorMax = new Vector2 (currentCar.carData.braking / Constants.topBraking, 1);
		barNitro.anchorMax = new Vector2 (currentCar.carData.nitro / Constants.topNitro, 1);
		
		barMaxSpeedUpgrade.anchorMax = new Vector2 (currentCar.carData.upgradedMaxSpeed / Constants.topMaxSpeed, 1);
		barAccelerationUpgrade.anchorMax = new Vector2 (currentCar.carData.upgradedAcceleration / Constants.topAcceleration, 1);
		barHandlingUpgrade.anchorMax = new Vector2 (currentCar.carData.upgradedHandling / Constants.topHandling, 1);
		barBrakingUpgrade.anchorMax = new Vector2 (currentCar.carData.upgradedBraking / Constants.topBraking, 1);
		barNitroUpgrade.anchorMax = new Vector2 (currentCar.carData.upgradedNitro / Constants.topNitro, 1);
	}
	
	void Update ()
	{		
	}
	
	/// <summary>
	/// Sets the menu state and turns off sign-in before showing the garage. The purchase bar is
	/// raised again for an unowned car because hide() removed it.
	/// </summary>
	public void display ()
	{
        MenuController.menuState = MenuState.CARSELECT;
		SharedMenusController.instance.signInActive = false;
		containerGO.SetActive(true);
		nextCarGO.SetActive(true);
		previousCarGO.SetActive(true);
		if (!currentCar.carData.isPurchased) {
			activatePurchaseBar (currentCar);
		}
		shareIconGO.SetActive(true);
		checkHighlights();
		Analytics.LogScreen ("Car Selection");	
		
	}
	
	/// <summary>
	/// Only from the second launch on, and at most once per 5,184,000 seconds (60 × 86,400). The
	/// timestamp is stored before the highlight shows, so it does not repeat on the next visit.
	/// </summary>
	private void checkHighlights(){
		if(DataController.instance.launchCount > 1){
			if(DataController.instance.featureUsageShareCar < Utilities.currentTimestamp - 5184000){//60 days			
				DataController.instance.featureUsageShareCar = Utilities.currentTimestamp;
				HighlightController.show(shareIcon,50f, I2.Loc.ScriptLocalization.featureCarShareTitle,I2.Loc.ScriptLocalization.featureCarShareDescription);
			}
		}
	}
	
	/// <summary>
	/// The container is deactivated first, so closeTab sees it inactive and does not raise
	/// bottomMenuExpanded(false). disablePurchaseBar also reverts any pending preview.
	/// </summary>
	public void hide ()
	{
		containerGO.SetActive(false);		
		deactivateAllTabs ();
		disablePurchaseBar ();
		nextCarGO.SetActive(false);
		previousCarGO.SetActive(false);
	}
	
	/// <summary>
	/// Runs as a coroutine, but everything before the single yield runs immediately inside
	/// StartCoroutine. It fills the tab lazily by type, resets the decal and tire scroll content to
	/// x = 1500, and switches the garage camera to its tire view for tires. Other tab types only
	/// have their container shown.
	/// </summary>
	public IEnumerator openTab (GarageTab tab)
	{	
		if(bottomMenuExpanded != null){
			bottomMenuExpanded(true);
		}
		
		switch (tab.type) {
		case GarageTabType.Color:
			updateCarColors ();			
			break;
		case GarageTabType.Decal:
			updateCarDecals ();
			decalDragScrollView.content.anchoredPosition = new Vector2(1500f, -51f);
			break;
		case GarageTabType.Tires:
			updateCarTires ();
			GarageCameraController.instance.setCameraType(CameraType.TIRE);	
			tireDragScrollView.content.anchoredPosition = new Vector2(1500f, -51f);
			break;
		}

		tab.container.SetActive (true);
		tab.highlight.SetActive (true);		
		
		pickerBGGO.SetActive(true);
		tab.icon.color = selectedTabColor;

		yield return false;
	}
	
	public void closeTab (GarageTab tab)
	{	
		// Returns at once for a tab that is already closed, so deactivateAllTabs can call it on
		// every tab without raising the event for closed ones.
		if(!tab.container.activeSelf) return;
		
		tab.container.SetActive(false);
		tab.highlight.SetActive(false);
		
		pickerBGGO.SetActive(false);
		tab.icon.color = normalTabColor;

		// The collapse event is raised only while the garage is visible.
		if(containerGO.activeSelf && bottomMenuExpanded != null){
			bottomMenuExpanded(false);
		}
	}
	
	/// <summary>
	/// Toggles the clicked tab and closes all the others first, so only one tab is open. The object
	/// must be one of the four tab buttons, because getTabByGameobject returns null otherwise.
	/// </summary>
	public void tabClicked (GameObject go)
	{   
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        GarageTab tab = getTabByGameobject(go);
		
				
		if (tab.container.activeSelf) {
			closeTab (tab);
		} else {
			deactivateAllTabs ();
			StartCoroutine (openTab (tab));
		}
	}
	
	/// <summary>
	/// Matches the clicked object against each tab's button reference in a fixed order.
	/// </summary>
	public GarageTab getTabByGameobject(GameObject go){
		if(colorsTab.button==go){
			return colorsTab;
		}
		if(decalsTab.button==go){
			return decalsTab;
		}
		if(upgradesTab.button==go){
			return upgradesTab;
		}
		if(tiresTab.button==go){
			return tiresTab;
		}
		
		return null;
	}
	
	/// <summary>
	/// Closes the four tabs one by one. Each open tab that closes raises bottomMenuExpanded(false)
	/// while the garage is visible.
	/// </summary>
	public void deactivateAllTabs ()
	{		
		closeTab (colorsTab);		
		closeTab (decalsTab);		
		closeTab (upgradesTab);		
		closeTab (tiresTab);
	}
}
