using System;using UnityEngine;using Ringworld.Parallax;
namespace Ringworld.Core{
public enum Biome{Ocean,Shelf,Shore,Plains,Dry,Highlands,Snow,Ice,Polar}
public struct TerrainSample{public double Height,WaterHeight,Shore;public bool Wet;public Biome Biome;}
/// <summary>
/// Seeded noise terrain on the ring's floor: heights in metres, water up to height 0, and biomes from height, depth and place
/// (cold seas freeze, the outer tenth of each side is polar).
/// </summary>
public sealed class RingTerrain{readonly RingParameters p;public RingTerrain(RingParameters p){this.p=p;}
 /// <summary>Value noise in 0..1, smooth at the given scale and wrapped round the ring, so along 0 meets along Circumference.</summary>
 public double Noise(double along,double across,double scale,int salt){long n=Math.Max(1,(long)Math.Round(p.Circumference/scale));double x=(along/p.Circumference-Math.Floor(along/p.Circumference))*n,y=across/scale;long ix=(long)Math.Floor(x),iy=(long)Math.Floor(y);double fx=Smooth(x-ix),fy=Smooth(y-iy);
  double V(long a,long b)=>Placement.Unit(Placement.WrapCell(a,n),b,p.Seed,salt);return Lerp(Lerp(V(ix,iy),V(ix+1,iy),fx),Lerp(V(ix,iy+1),V(ix+1,iy+1),fx),fy);}
 static double Smooth(double t)=>t*t*(3-2*t);static double Lerp(double a,double b,double t)=>a+(b-a)*t;
 internal double Cold(double along,double across)=>Noise(along,across,50000,4);internal double Dryness(double along,double across)=>Noise(along,across,30000,5);internal double Moisture(double along,double across)=>Noise(along,across,7000,6);
 internal double Height(double along,double across)=>(Noise(along,across,9000,1)*.6+Noise(along,across,2000,2)*.3+Noise(along,across,400,3)*.1-.45)*3000;
 public TerrainSample Sample(double along,double across){double h=Height(along,across),cold=Cold(along,across);bool wet=h<0;
  Biome b=wet?cold>.68?Biome.Ice:h<-120?Biome.Ocean:Biome.Shelf:h<4?Biome.Shelf:Math.Abs(across)>p.Width*.45?Biome.Polar:h<25?Biome.Shore:h>1000||h>500&&cold>.6?Biome.Snow:h>450?Biome.Highlands:Dryness(along,across)>.6?Biome.Dry:Biome.Plains;
  return new TerrainSample{Height=h,WaterHeight=0,Wet=wet,Biome=b,Shore=wet?0:Math.Max(0,1-h/25)};}}
public struct ClimateBlend{public double TreeCover,Meadow,Forest,Desert,Cold,Highland;}
public static class Ecology{public static ClimateBlend Sample(RingTerrain t,double along,double across){double h=t.Height(along,across),cold=Clamp((t.Cold(along,across)-.55)*5+(h-600)/800),high=Clamp((h-250)/500),desert=Clamp((t.Dryness(along,across)-.55)*6)*(1-cold),forest=Clamp((t.Moisture(along,across)-.45)*5)*(1-desert)*(1-high*.6);
  return new ClimateBlend{Cold=cold,Highland=high,Desert=desert,Forest=forest,Meadow=Clamp(1-forest-desert-cold),TreeCover=Clamp(forest+.1*(1-desert))};}
 static double Clamp(double v)=>v<0?0:v>1?1:v;}
public static class BiomePresentation{
 /// <summary>How far, in metres of the moisture field, the point lies inside the forest's edge: at least 0 inside, below 0 outside.</summary>
 public static double ForestMargin(RingTerrain t,double along,double across)=>(t.Moisture(along,across)-.45)*7000;}
public static class TerrainTint{public static Color Color(TerrainSample s){switch(s.Biome){case Biome.Dry:return new Color(.78f,.68f,.45f);case Biome.Ocean:case Biome.Shelf:case Biome.Shore:return new Color(.76f,.72f,.55f);case Biome.Highlands:return new Color(.5f,.55f,.4f);case Biome.Snow:case Biome.Ice:case Biome.Polar:return new Color(.92f,.94f,.96f);default:return new Color(.42f,.58f,.3f);}}}}
