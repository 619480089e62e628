using System.Linq;
using UnityEngine;
using Xunit;
using ZALVITIA.net.stateservice;

namespace GameTests
{
	public class BootTests
	{
		[Fact]
		public void KickStartBootsToTheHeroFactoryScreen()
		{
			TestGame.Boot(newPlayer: true);
			PlayerDataFacade player = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
			Assert.True(player.IsPlayerDoingTutorial);	// a new player, in the tutorial
			Assert.False(player.HasCompletedTutorials);
			Assert.Contains("Log: XML loading complete.", TestGame.Log);
			Assert.Contains("Log: KickStart: starting game", TestGame.Log);
			Assert.True(TestGame.Screen<ScreenSuperclass>(EScreenType.HERO_FACTORY).isVisible);
			TestGame.FramesUntil(() => EngineHost.Drawn.Any(r => r.text == "HERO FACTORY"));	// drawn with its localised texts
			Assert.Contains(EngineHost.Drawn, r => r.kind == "button" && r.style == "hudPauseBtn" && r.text == "Pause");
			Assert.DoesNotContain(TestGame.Log, line => line.StartsWith("Exception"));
		}

		[Fact]
		public void SignedInUserIsKeptFromTheStateService()
		{
			TestGame.WithStateService("Player1", (service, port) =>
			{
				TestGame.Boot(port);
				Assert.True(FacadeManager.webServiceFacade.IsSignedIn);
				Assert.Equal("Player1", AStateServiceRequest.Username);
			});
		}

		[Fact]
		public void SignedOutServiceStillCompletesTheBoot()
		{
			TestGame.WithStateService("", (service, port) =>
			{
				TestGame.Boot(port);
				Assert.False(FacadeManager.webServiceFacade.IsSignedIn);
				// The XML load line appears exactly once, so a signed-out answer does not repeat
				// the boot's loading.
				Assert.Single(TestGame.Log, line => line == "Log: XML loading complete.");
			});
		}

		[Fact]
		public void NoServiceStillCompletesTheBootSignedOut()
		{
			TestGame.Boot();
			Assert.False(FacadeManager.webServiceFacade.IsSignedIn);
			// With no service, the failed request shows up in the log, yet the boot still finishes
			// signed out.
			Assert.Contains(TestGame.Log, line => line.StartsWith("Log: UnityUrlRequest failed"));
		}
	}
}
