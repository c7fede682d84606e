namespace LansaVo.Tests;

public class PlaceholderTest
{
	[Fact]
	public void BuildRuns() => Assert.True(true);
}
