/*
 * Placement weights are checked directly on hand-made ground samples, along with profile depth and
 * biome limits and ring-cell wrapping. A final case runs the game to show that rubble avoids a
 * standing collider.
 */
using System;using System.Collections.Generic;using System.Linq;using Ringworld.Core;using Ringworld.Parallax;using UnityEngine;using Xunit;
/// <summary>The placement rules that the jobs rest on.</summary>
public class RuleTests{
 static readonly ClimateBlend Climate=new ClimateBlend{TreeCover=.5,Meadow=.5,Forest=.5};
 /// <summary>
 /// Ground counts as wet exactly when it lies below the water height of 0.
 /// </summary>
 static TerrainSample Ground(Biome biome,double height)=>new TerrainSample{Biome=biome,Height=height,WaterHeight=0,Wet=height<0};
 [Fact]public void PlacementWeightsFollowEachMode(){
  // Shore weight is 0.8 at 2 below water and falls to 0 at 2.5 below.
  Assert.Equal(.8,Placement.Weight("shore",Ground(Biome.Shore,-2),Climate,0));Assert.Equal(0,Placement.Weight("shore",Ground(Biome.Shore,-2.5),Climate,0));
  // Forest weight is 0.6 with this climate, but a NaN or negative last argument gives 0.
  Assert.Equal(.6,Placement.Weight("forest",Ground(Biome.Plains,10),Climate,0),6);Assert.Equal(0,Placement.Weight("forest",Ground(Biome.Plains,10),Climate,double.NaN));Assert.Equal(0,Placement.Weight("forest",Ground(Biome.Plains,10),Climate,-1));
  Assert.Equal(1,Placement.Weight("rubble",Ground(Biome.Shelf,1),Climate,0));Assert.Equal(0,Placement.Weight("rubble",Ground(Biome.Shelf,-1),Climate,0));Assert.Equal(0,Placement.Weight("rubble",Ground(Biome.Plains,10),Climate,0));Assert.Equal(0,Placement.Weight("dry",Ground(Biome.Ice,-50),Climate,0));}
 [Fact]public void ProfileWeightKeepsToItsDepthsAndBiomes(){var p=new Profile{Mode="seabed",MinDepth=5,MaxDepth=50,Biomes=new HashSet<string>(new[]{"shore"},StringComparer.OrdinalIgnoreCase)};
  // Depths of 2 and 60 fall outside 5 to 50. Plains is excluded even at a good depth, because the
  // biome list holds only shore.
  Assert.Equal(1,p.Weight(Ground(Biome.Shore,-10),Climate,0));Assert.Equal(0,p.Weight(Ground(Biome.Shore,-2),Climate,0));Assert.Equal(0,p.Weight(Ground(Biome.Shore,-60),Climate,0));Assert.Equal(0,p.Weight(Ground(Biome.Plains,-10),Climate,0));}
 /// <summary>
 /// Cells wrap modulo the count: -1 and -11 become 9, and 10 becomes 0.
 /// </summary>
 [Fact]public void CellsWrapRoundTheRing(){Assert.Equal((9,9,0),(Placement.WrapCell(-1,10),Placement.WrapCell(-11,10),Placement.WrapCell(10,10)));}
 /// <summary>
 /// Rotation is stopped so the patch matrix stays the same across both builds.
 /// </summary>
 [Fact]public void RubbleIsNotPlacedWhereAColliderStands(){Game.Start();Game.Flight.Settings.RotationRate=0;Game.Settle();var key=Game.Patches.First(p=>p.Value.Profile.Mode=="rubble"&&p.Value.Candidates.Length>0).Key;Patch patch=Game.Patches[key];var c=patch.Candidates[0];
  // The capsule sits above the first candidate along its up vector, at max(0.15, radius) plus
  // 0.25.
  var rock=new GameObject("Boulder");rock.AddComponent<CapsuleCollider>();rock.transform.position=Game.Layer.Matrix(patch).MultiplyPoint3x4(c.PositionYaw)+(Vector3)c.UpSeed*(Math.Max(.15f,c.ScaleRadius.w)+.25f);
  // Switching off and on rebuilds the patch, and only the covered candidate is left out.
  Game.Set("parallaxExtension","False");Game.Set("parallaxExtension","True");Game.Settle();Assert.Equal(patch.Candidates.Length-1,Game.Patches[key].Candidates.Length);}}
