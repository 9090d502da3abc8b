/*
 * Starts a fresh game and checks that the loader scene gives way to the main menu within 1.5
 * seconds, and that the first launch is counted and saved.
 */
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void LoaderOpensTheMenuAndCountsTheLaunch() {
		GameRun.Start();
		Player.Run(0.5f);
		Assert.Equal("loader", Application.loadedLevelName);
		Player.Run(1f);
		Assert.Equal("mainmenu", Application.loadedLevelName);
		Assert.True(ApplicationController.instance);
		Player.Run(0.5f);
		Assert.Equal(1, DataController.instance.launchCount);
		PlayerPrefs.Reload();
		Assert.Equal(1, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("launchCount", 0));
	}
}
