using System;using System.Globalization;using UnityEngine;using Ringworld.Core;
namespace NivenRingworld{
internal interface IScatterProvider{string Status{get;}IScatterLayer Create(Settings settings);bool OwnsTrees(double along,double across,double size);void DrawSettings(RingworldFlight flight);}
internal interface IScatterLayer{void Update(DVec cameraObserver);void Reposition();}
internal interface IPhotoScatterLayer{bool PhotoReady{get;}}
/// <summary>The game's own terrain-scatter setting as a factor, 0 while scatter is off.</summary>
internal static class StockGraphics{internal static float Scatter=>GameSettings.PLANET_SCATTER?GameSettings.PLANET_SCATTER_FACTOR:0;}
/// <summary>
/// The ring's settings from its RINGWORLD node. Load works in place: a key that is missing or does not parse keeps the value
/// held, and the ring's turn is kept. Save writes every value under the key it is read from.
/// </summary>
public sealed class Settings{internal string RingId="ring",Body="Sun";public double RotationRate;public RingGeometry Geometry;internal RingTerrain Terrain;internal Vector3d Center;internal int ForestQuality=1;
 internal bool ParallaxExtension=true,ParallaxNativeFallback,ParallaxColliders=true;internal double ParallaxRange=1000,ParallaxDensity=1,ParallaxBudget=3;internal int ParallaxMaxObjects=30000;
 public Settings(ConfigNode node){Load(node);}
 internal void Load(ConfigNode n){RingId=n.GetValue("ringId")??RingId;Body=n.GetValue("body")??Body;RotationRate=Number(n,"rotationRate",RotationRate);ForestQuality=(int)Number(n,"forestQuality",ForestQuality);
  var p=new RingParameters{Circumference=Number(n,"circumference",Geometry?.P.Circumference??1000000),Width=Number(n,"width",Geometry?.P.Width??40000),Seed=(int)Number(n,"seed",Geometry?.P.Seed??1)};Geometry=new RingGeometry(p){OrientationRadians=Geometry?.OrientationRadians??0};Terrain=new RingTerrain(p);
  ParallaxExtension=Flag(n,"parallaxExtension",ParallaxExtension);ParallaxNativeFallback=Flag(n,"parallaxNativeFallback",ParallaxNativeFallback);ParallaxColliders=Flag(n,"parallaxColliders",ParallaxColliders);
  ParallaxRange=Number(n,"parallaxRange",ParallaxRange);ParallaxDensity=Number(n,"parallaxDensity",ParallaxDensity);ParallaxMaxObjects=(int)Number(n,"parallaxMaxObjects",ParallaxMaxObjects);ParallaxBudget=Number(n,"parallaxBudget",ParallaxBudget);}
 internal ConfigNode Save(){var n=new ConfigNode("RINGWORLD");n.AddValue("ringId",RingId);n.AddValue("body",Body);n.AddValue("circumference",Geometry.P.Circumference);n.AddValue("width",Geometry.P.Width);n.AddValue("seed",Geometry.P.Seed);n.AddValue("rotationRate",RotationRate);n.AddValue("forestQuality",ForestQuality);
  n.AddValue("parallaxExtension",ParallaxExtension);n.AddValue("parallaxNativeFallback",ParallaxNativeFallback);n.AddValue("parallaxColliders",ParallaxColliders);n.AddValue("parallaxRange",ParallaxRange);n.AddValue("parallaxDensity",ParallaxDensity);n.AddValue("parallaxMaxObjects",ParallaxMaxObjects);n.AddValue("parallaxBudget",ParallaxBudget);return n;}
 /// <summary>A turn about the ring's axis, the same way RingGeometry.RotateAroundAxis turns.</summary>
 internal Quaternion AxisRotation(double angle)=>Quaternion.AngleAxis((float)(angle*180/Math.PI),ConvertVector.Unity(Geometry.Basis.Axis));
 static double Number(ConfigNode n,string key,double fallback)=>double.TryParse(n.GetValue(key),NumberStyles.Float,CultureInfo.InvariantCulture,out double v)?v:fallback;
 static bool Flag(ConfigNode n,string key,bool fallback)=>bool.TryParse(n.GetValue(key),out bool v)?v:fallback;}}
