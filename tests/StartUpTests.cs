using NivenRingworld;using NivenRingworld.Extensions;using Ringworld.Core;using Ringworld.Parallax;using Xunit;
[assembly:CollectionBehavior(DisableTestParallelization=true)]
public class StartUpTests{
 [Fact]public void WaitsWithoutInstalledScatters(){var provider=new ParallaxProvider();var layer=(Layer)provider.Create(new Settings(new ConfigNode()));layer.Update(new DVec(0,-159000,0));Assert.Equal("Waiting for installed Parallax Continued scatter configs/shaders.",provider.Status);layer.Dispose();}}
