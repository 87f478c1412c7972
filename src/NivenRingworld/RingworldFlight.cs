using System;using System.Linq;using UnityEngine;using Ringworld.Core;using NivenRingworld.Extensions;
namespace NivenRingworld{
internal sealed class Visuals{internal bool PhotoActive,CapturingPhoto;}
[KSPAddon(KSPAddon.Startup.Flight,false)]
public sealed class RingworldFlight:MonoBehaviour{public static RingworldFlight Instance;public Settings Settings;internal readonly Visuals visuals=new Visuals();readonly ParallaxProvider provider=new ParallaxProvider();IScatterLayer layer;CelestialBody body;
 /// <summary>A vessel that this ring owns is loaded.</summary>
 internal bool Active=>FlightGlobals.VesselsLoaded.Any(v=>v!=null&&Owns(v));
 /// <summary>The vessel flies about the ring's body and lies over its floor, within its width.</summary>
 internal bool Owns(Vessel vessel)=>body!=null&&vessel.mainBody==body&&Math.Abs(Settings.Geometry.Coordinates(Local(vessel.transform.position)).Across)<=Settings.Geometry.P.Width/2;
 public double ScatterFloor(double along,double across)=>Settings.Terrain.Sample(along,across).Height;
 /// <summary>Loads the node onto the current settings, which the layer follows; a rebuild also replaces the layer.</summary>
 internal void ApplyOptions(ConfigNode node,bool rebuild){Settings.Load(node);if(rebuild){(layer as IDisposable)?.Dispose();layer=provider.Create(Settings);}}
 DVec Local(Vector3d world){var d=world-Settings.Center;return new DVec(d.x,d.y,d.z);}}}
