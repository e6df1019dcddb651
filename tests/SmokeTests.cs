using Xunit;

public class SmokeTests : GameTest
{
	[Fact]
	public void GuestReachesLobby()
	{
		ToLobbyAsGuest();
		Assert.Equal("Lobby", Scene);
	}
}
