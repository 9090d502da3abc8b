/*
 * Describes one free-coin offer and routes its started and completed flags to storage chosen by
 * offerType. Started flags for sign-in, Facebook, Twitter, rate and mail live in static fields, so
 * every offer of the same type shares them and they last only for the process. App offers keep
 * both flags per appPackage through DataController. Both properties are JsonIgnore, so they never
 * travel with the serialized offer.
 */
using System;
using Newtonsoft.Json;

[Serializable()]
public class FreeOfferData {
	
	public FreeOfferType offerType;
	public int coins;
	public double revenue;
	
	public string appName;
	public string appPackage;
	public string appLink;
	public string appIcon;
	
	/// <summary>
	/// Static, so every FreeOfferData with the same offerType sees and changes the same flag.
	/// </summary>
	private static bool offerSigninStarted;
	private static bool offerFacebookStarted;
	private static bool offerTwitterStarted;
	private static bool offerRateStarted;
	private static bool offerMailStarted;
	
	[JsonIgnore]
	public bool offerStarted {
		get {
			switch (offerType) {
				case FreeOfferType.SIGNIN: return offerSigninStarted;
				case FreeOfferType.FBLIKE: return offerFacebookStarted;
				case FreeOfferType.TWITTER: return offerTwitterStarted;
				case FreeOfferType.RATE: return offerRateStarted;
				case FreeOfferType.MAIL: return offerMailStarted;
				
				case FreeOfferType.APP: return DataController.instance.isOfferAppStarted(appPackage);
				
			}
				// Reached for PLUSONE and any type without a case, so such offers always read as
				// not started and the setter ignores them.
				return false;
		}
		set {
			switch (offerType) {
				case FreeOfferType.SIGNIN: offerSigninStarted = value; break;
				case FreeOfferType.FBLIKE: offerFacebookStarted = value; break;
				case FreeOfferType.TWITTER: offerTwitterStarted = value; break;
				case FreeOfferType.RATE: offerRateStarted = value; break;
				case FreeOfferType.MAIL: offerMailStarted = value; break;
				
				case FreeOfferType.APP: DataController.instance.setOfferAppStarted(appPackage,value); break;
				
			}
		}
	}
	
	[JsonIgnore]
	public bool offerCompleted {
		get {
			switch (offerType) {
				case FreeOfferType.SIGNIN: return DataController.instance.offerSigninCompleted ;
				case FreeOfferType.FBLIKE: return DataController.instance.offerFacebookCompleted;
				case FreeOfferType.TWITTER: return DataController.instance.offerTwitterCompleted;
				case FreeOfferType.RATE: return DataController.instance.offerRateCompleted;
				case FreeOfferType.PLUSONE: return DataController.instance.offerPlusOneCompleted;
				// Mail reads as completed once mail is no longer available.
				case FreeOfferType.MAIL: return !DataController.instance.offerMailAvailable;
				
				case FreeOfferType.APP: return DataController.instance.isOfferAppCompleted(appPackage);
				
			}
				// Types without a case read as not completed.
				return false;
		}
		set {
			switch (offerType) {
				case FreeOfferType.SIGNIN: DataController.instance.offerSigninCompleted = value ; break;
				case FreeOfferType.FBLIKE: DataController.instance.offerFacebookCompleted = value; break;
				case FreeOfferType.TWITTER: DataController.instance.offerTwitterCompleted = value; break;
				case FreeOfferType.RATE: DataController.instance.offerRateCompleted = value; break;
				case FreeOfferType.PLUSONE: DataController.instance.offerPlusOneCompleted = value; break;
				// Setting either true or false stores the batch email; the assigned value is not
				// used.
				case FreeOfferType.MAIL: DataController.instance.storeBatchEmail() ; break;
				
				// The assigned value is not used here either; completion is recorded by
				// appPackage.
				case FreeOfferType.APP: DataController.instance.setOfferAppCompleted(appPackage); break;
				
			}
		}
	}
	
}
