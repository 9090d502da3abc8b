/*
 * Serializable records for an email batch request and its success-and-coins result.
 */
using System;

[Serializable()]
public class BatchData {

	public string refCode;
	public string emails;
	public string subject;
	public string content;
	
}

[Serializable()]
public class BatchStatusData {
	
	public bool success;
	public int coins;
	
}
