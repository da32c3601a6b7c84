using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests : GameTest
{
	[Fact]
	public void LaunchPageShowsTheLaunchArtKeepsStoreIdsAndLoadsHome()
	{
		var mat = new Material((Shader)null);
		UnityHost.RegisterScene("LaunchPage", () =>
		{
			var page = Make("LaunchPage");
			page.SetActive(false);
			var launch = page.AddComponent<LaunchPageManager>();
			launch.launchMat = mat;
			launch.launchContainer = (RectTransform)Make("launchContainer", null, true).transform;
			launch.ios_full_version = " full ";
			launch.ios_no_ads = "noads\n";
			page.SetActive(true);
		});

		SceneManager.LoadScene("LaunchPage");
		UnityHost.Run(1f);

		Assert.Equal("Assets/Game/Scenes/LaunchPage/launch.png", mat.mainTexture.name);
		Assert.Equal(FilterMode.Point, mat.mainTexture.filterMode);
		Assert.Equal("full", UnlockManager.full_version);
		Assert.Equal("noads", UnlockManager.no_ads);
		Assert.True(Loading.current);
		Assert.True(Loading.current.isLaunchLoading);

		UnityHost.Run(2.5f);
		Assert.Contains(UnityHost.log, l => l.Contains("'HomePage' couldn't be loaded"));
	}
}
