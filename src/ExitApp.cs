/*
 * Serializable record for one listed app: image, icon, cpi value, name and link.
 */
using System;

[Serializable()]
public class ExitApp {
	 
	 public string image;
	 public string icon;
	 public double cpi;
	 public string name;
	 public string url;
	 
}
