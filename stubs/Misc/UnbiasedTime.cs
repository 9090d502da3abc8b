// Stand-in for UnbiasedTime, a clock that on a device corrects for the user changing the system
// time. Here it is the local clock.
using System;

public class UnbiasedTime
{
	static UnbiasedTime instance;

	public static UnbiasedTime Instance {
		get {
			if (instance == null) instance = new UnbiasedTime();
			return instance;
		}
	}

	/// <summary>The local date and time now.</summary>
	public DateTime Now() {
		return DateTime.Now;
	}
}
