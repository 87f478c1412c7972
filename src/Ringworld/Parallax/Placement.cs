/*
 * Deterministic placement math. The ring's circumference is cut into 256-unit cells whose indices
 * wrap around, and a mixing hash of cell coordinates, seed and salt gives repeatable pseudo-random
 * numbers. Weight turns a terrain sample and a climate blend into a density weight for a placement
 * mode.
 */
using System;
using Ringworld.Core;
namespace Ringworld.Parallax{public static class Placement{public const double PatchSize=256;
 /// <summary>
 /// Example: a circumference of 1000 gives ceil(3.906) = 4 cells; a circumference of zero still
 /// gives 1.
 /// </summary>
 public static long AlongCells(double circumference)=>Math.Max(1,(long)Math.Ceiling(circumference/PatchSize));
 /// <summary>
 /// C# % keeps the sign of the dividend, so adding count fixes negatives: cell -1 with count 4
 /// gives (-1+4)%4 = 3.
 /// </summary>
 public static long WrapCell(long cell,long count)=>((cell%count)+count)%count;
 public static uint Hash(long x,long y,int seed,int salt){long h=unchecked(x*-7046029288634856825L^y*-4417276706812531889L^(uint)seed^(uint)salt);h=unchecked((h^(long)((ulong)h>>33))*-49064778989728563L);h=unchecked((h^(long)((ulong)h>>33))*-4265267296055464877L);return (uint)(h^(long)((ulong)h>>32));}
 /// <summary>
 /// The +0.5 keeps results strictly inside (0,1): hash 0 maps just above 0, and hash 4294967295
 /// maps just below 1.
 /// </summary>
 public static double Unit(long x,long y,int seed,int salt)=>(Hash(x,y,seed,salt)+0.5)/4294967296.0;
 /// <summary>
 /// Polar, ice and ocean samples always get 0. Shelf allows only dry rubble. A negative or NaN
 /// forestMargin blocks forest and undergrowth. Unknown modes count as any dry ground.
 /// </summary>
 public static double Weight(string mode,TerrainSample t,ClimateBlend e,double forestMargin){
  if(t.Biome==Biome.Polar||t.Biome==Biome.Ice||t.Biome==Biome.Ocean)return 0;
  if(t.Biome==Biome.Shelf)return mode=="rubble"&&!t.Wet?1:0;
  switch(mode){
   case "forest":return t.Wet||!(forestMargin>=0)?0:Math.Min(1,e.TreeCover*1.2);
   case "meadow":return t.Wet?0:Math.Min(1,Math.Max(t.Biome==Biome.Plains?.5:0,e.Meadow+e.Forest*.25));
   case "undergrowth":return t.Wet||!(forestMargin>=0)?0:e.Forest;
   case "desert":return t.Wet?0:Math.Max(t.Biome==Biome.Dry?.65:0,e.Desert);
   case "snow":return t.Wet?0:Math.Max(t.Biome==Biome.Snow?.65:0,e.Cold);
   case "conifer":return t.Wet?0:Math.Min(1,.12+.45*e.Cold+.25*e.Highland);
   case "talus":return t.Wet?0:Math.Max(t.Biome==Biome.Highlands?.7:0,e.Highland);
   // Wet samples keep shore weight only when the water is at most 2 deep.
   case "shore":return t.Wet&&!(t.WaterHeight-t.Height<=2)?0:Math.Max(t.Shore,t.Biome==Biome.Shore?.8:0);
   case "submerged":return t.Wet&&t.WaterHeight-t.Height<100?1:0;
   case "seabed":return t.Wet?1:0;
   case "rubble":return 0;
   default:return t.Wet?0:1;}}}}
