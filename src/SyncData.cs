/// <summary>
/// Reply to the sync request: settings plus the user id and password it may assign.
/// </summary>
public class SyncData {
	
	public SyncedData settings;
	public int userID;
	public string pass;
	
}
