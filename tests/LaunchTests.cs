/*
 * Loads the launch page and checks its art, its store product ids, its launch-flagged loading and
 * its attempt to move on to the home page.
 */
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
	[Fact]
	public void LaunchPageShowsTheLaunchArtKeepsStoreIdsAndLoadsHome()
	{
		var mat = LoadLaunchPage();
		UnityHost.Run(1f);

		Assert.Equal("Assets/Game/Scenes/LaunchPage/launch.png", mat.mainTexture.name);
		Assert.Equal(FilterMode.Point, mat.mainTexture.filterMode);
		Assert.Equal("full", UnlockManager.full_version);
		Assert.Equal("noads", UnlockManager.no_ads);
		Assert.True(Loading.current);
		Assert.True(Loading.current.isLaunchLoading);

		// No HomePage scene is registered in this test, so the move to it shows up only as a
		// failed-load line in the host log.
		UnityHost.Run(2.5f);
		Assert.Contains(UnityHost.log, l => l.Contains("'HomePage' couldn't be loaded"));
	}
}
