/*
 * Each test starts the plug-in through the host, with the player at along 1000 and across 0, and
 * drives it with typed and clicked commands, frames and settings. Patches, families and statuses
 * are read from the live layer. Tests run one after another because each test restarts the one
 * shared flight instance.
 */
using System;using System.IO;using System.Linq;using NivenRingworld;using Ringworld.Core;using Ringworld.Parallax;using UnityEngine;using Xunit;using Object=UnityEngine.Object;
/// <summary>One test a job, through the plug-in as the game starts it.</summary>
public class JobTests{
 [Fact]public void PanelAppliesTogglesAtOnceAndFieldsOnlyWhenAllAreValid(){Game.Start();var s=Game.Flight.Settings;
  // Toggles take effect on the next frame without Apply.
  Game.Do("click Parallax settings","click Nearby tree-trunk contacts","frames 1");Assert.False(s.ParallaxColliders);
  // Both the non-number and the value 3 make the whole Apply fail, so the valid 600 typed beside
  // them is not taken either.
  foreach(string bad in new[]{"abc","3"}){Game.Do("type Scatter distance=600","type Density="+bad,"click Apply Parallax settings","frames 1");Assert.Equal(1000,s.ParallaxRange);Assert.Contains("Enter finite values within the displayed ranges.",GUILayout.Lines);}
  // Typing 1000.9 for the visible object budget gives 1000, so the fraction is dropped rather than
  // rounded up.
  Game.Do("type Density=0.5","type Visible object budget=1000.9","type Generation budget=2","click Apply Parallax settings","frames 1");Assert.Equal((600,.5,1000,2),(s.ParallaxRange,s.ParallaxDensity,s.ParallaxMaxObjects,s.ParallaxBudget));}
 [Fact]public void ProfilesLoadForThisRingWithClampsAndFallbacks(){string root=Path.Combine(Path.GetTempPath(),"ringworld-profiles");Directory.CreateDirectory(Path.Combine(root,"GameData"));KSPUtil.ApplicationRootPath=root+"/";
  // Five scatter nodes: a has bad numbers and a biome list, b belongs to this ring, c belongs to
  // another ring, a second node reuses id a, and d has only an id.
  File.WriteAllText(Path.Combine(root,"GameData","p.cfg"),string.Join("\n",new[]{"id = a\nsourceScatter = A\nspacing = 0\nchance = abc\nrange = NaN\nbiomes = plains, SNOW","id = b\nringId = niven\nsourceScatter = B\nspacing = 999","id = c\nringId = other\nsourceScatter = C","id = a\nsourceScatter = Second","id = d"}.Select(v=>"RINGWORLD_PARALLAX_SCATTER\n{\n"+v+"\n}")));
  // Only a and b load. A node with no ringId still counts for this ring, and the first node with a
  // duplicate id is the one kept.
  GameDatabase.Instance=new GameDatabase();GameDatabase.Instance.Load();var list=Profile.Load("niven");Assert.Equal(new[]{"a","b"},list.Select(p=>p.Id));
  // Spacing 0 becomes 1 and 999 becomes 256. An unreadable chance becomes 1 and a NaN range
  // becomes 1000. Biome names are recased, and with no list the biomes fall back to "*".
  Assert.Equal(("A",1f,1f,1000f,256f),(list[0].Source,list[0].Spacing,list[0].Chance,list[0].Range,list[1].Spacing));Assert.True(list[0].Biomes.SetEquals(new[]{"Plains","Snow"}));Assert.Contains("*",list[1].Biomes);}
 /// <summary>
 /// Start-up writes its summary to standard error, so the test captures that stream before
 /// starting.
 /// </summary>
 [Fact]public void StartUpWaitsForScattersAndLeavesOutWhatIsMissing(){var log=new StringWriter();Console.SetError(log);Game.Start();Assert.Contains("Active: 4 biome scatter families, installed Parallax materials.",log.ToString());Assert.StartsWith("Parallax: 4 families",Game.Status);
  Game.Start(()=>Parallax.ConfigLoader.parallaxScatterBodies.Clear());Assert.Equal("Waiting for installed Parallax Continued scatter configs/shaders.",Game.Status);
  // Rubble is removed, given a missing model, or given a missing shader. Any of these leaves out
  // that one family, while the other three still load.
  foreach(Action<Parallax.Scatter> breakIt in new Action<Parallax.Scatter>[]{s=>Host.Scatters.scatters.Remove(s.scatterName),s=>s.modelPath="none",s=>s.materialParams.shader="none"}){Game.Start(()=>breakIt(Host.Scatters.scatters["Ringworld-Rubble"]));Assert.StartsWith("Parallax: 3 families",Game.Status);}
  // Without the compute bundle the layer reports the bridge as unavailable instead of placing
  // anything.
  Game.Start(()=>File.Delete(Path.Combine(KSPUtil.ApplicationRootPath,"GameData/RingworldParallax/Assets/ringworldparallax")));Assert.Equal("Bridge unavailable; enable native fallback: Bridge compute bundle or GPU capability unavailable.",Game.Status);}
 [Fact]public void PlacementCoversTheRangeRepeatsAndFollowsTheSettings(){Game.Start();Game.Settle();var s=Game.Flight.Settings;Assert.Matches(@"^Parallax: 4 families / \d+ patches / [1-9]\d* candidates / 0 pending$",Game.Status);
  // Every patch must lie within its range plus 400 of the player at along 1000, measured from the
  // patch's middle along and its Across plus 128 across. Trees use the full 1000, and other
  // profiles are capped at 1000.
  foreach(Patch p in Game.Patches.Values){double da=s.Geometry.AlongDistance(p.Along+p.Width/2,1000),db=p.Across+128,range=p.Profile.Tree?1000:Math.Min(p.Profile.Range,1000);Assert.True(da*da+db*db<=(range+400)*(range+400));}
  // Each candidate's seed, yaw and scale are recorded so the rebuild can be compared with this
  // first build.
  static (float,float,Vector4)[] Placed(Patch p)=>p.Candidates.Select(c=>(c.UpSeed.w,c.PositionYaw.w,c.ScaleRadius)).ToArray();var first=Game.Patches.ToDictionary(p=>p.Key,p=>Placed(p.Value));
  Game.Set("parallaxExtension","False");Assert.Equal(0,Game.Layer.PatchCount);
  // Placement is deterministic, so switching off and on gives the same patch keys and identical
  // candidates.
  Game.Set("parallaxExtension","True");Game.Settle();Assert.Equal(first.Keys.OrderBy(k=>k),Game.Patches.Keys.OrderBy(k=>k));foreach(var p in Game.Patches)Assert.Equal(first[p.Key],Placed(p.Value));
  var families=Game.Families.Values.ToList();Game.Set("parallaxMaxObjects","3000");
  // No family object survives the change. Each family's first output count becomes 3000/12 = 250.
  var rebuilt=Game.Families.Values.ToList();Assert.Empty(rebuilt.Intersect(families));Assert.All(rebuilt,f=>Assert.Equal(3000/12,f.Output[0].count));
  Game.Set("parallaxDensity","0");Assert.Equal(0,Game.Layer.PatchCount);}
 [Fact]public void RenderCullsEachReadyPatchAndDrawsThreeLodsOnlyForTheFlightCamera(){Game.Start();Game.Settle();Host.Frame();var ready=Game.Patches.Values.Where(p=>p.Ready&&p.Input!=null).ToList();var culls=ComputeShader.Dispatched.Where(d=>d.kernel=="Cull").ToList();
  Assert.Equal(ready.Count,culls.Count);
  // A Cull dispatch is matched to its patch by its candidate buffer. It uses one 64-wide group per
  // started block, so 130 candidates give (130+63)/64 = 3 groups.
  foreach(var d in culls){Patch p=ready.Single(x=>x.Input==d.values["_Candidates"]);float range=p.Profile.Tree?1000:Math.Min(p.Profile.Range,1000);Assert.Equal((p.Candidates.Length+63)/64,d.x);
   // LOD distances are capped at 25% and 65% of the range. With range 400 and Lod1 150, the first
   // distance is min(150,100) = 100. The fade rises from 0 to 1 over 0.75 s after the patch is
   // born.
   Assert.Equal((Math.Min(p.Profile.Assets.Lod1,range*.25f),Math.Min(p.Profile.Assets.Lod2,range*.65f),Mathf.Clamp01((Time.unscaledTime-p.Born)/.75f)),((float)d.values["_Lod1Distance"],(float)d.values["_Lod2Distance"],(float)d.values["_PatchFade"]));}
  // Fifteen draws on the flight camera are expected, three LOD levels for each of the five Finish
  // dispatches.
  Assert.Equal(5,ComputeShader.Dispatched.Count(d=>d.kernel=="Finish"));Assert.Equal(15,Graphics.Drawn.Count(d=>d.camera==Host.Camera));
  // The planetarium camera and any other camera draw nothing.
  Graphics.Drawn.Clear();PlanetariumCamera.Camera.Render();new GameObject("Other").AddComponent<Camera>().Render();Assert.Empty(Graphics.Drawn);}
 [Fact]public void TreeTrunkContactsStandOnlyNearTheVessel(){Game.Start();Game.Settle();Game.Do("frames 20");var trunks=Object.FindObjectsOfType<CapsuleCollider>().Where(c=>c.gameObject.activeInHierarchy).ToList();Assert.Contains(trunks,c=>c.enabled);
  // A trunk collider is enabled only when it is strictly between 18 and 80 m from the vessel.
  foreach(var c in trunks){float d=(c.transform.position-Host.Vessel.transform.position).magnitude;Assert.Equal(d>18&&d<80,c.enabled);}}
 [Fact]public void ProviderOwnsTreesOnlyWhereReadyAndWithin85PercentOfTheRange(){Game.Start();var provider=Game.Flight.provider;Assert.False(provider.OwnsTrees(1000,0,0));Game.Settle();
  // With range 1000, trees are owned within 850 of the player. Along 1300 is 300 away and passes,
  // while 1600 is 600 away and fails.
  Assert.True(provider.OwnsTrees(1000,0,0));Assert.True(provider.OwnsTrees(1300,0,0));Assert.False(provider.OwnsTrees(1600,0,0));}
 /// <summary>
 /// The tree candidate farthest from its anchor is used, because a rotation error moves it most.
 /// </summary>
 [Fact]public void PatchesAndTheirCollidersTurnWithTheRing(){Game.Start();Game.Settle();var s=Game.Flight.Settings;Patch patch=Game.Patches.Values.First(p=>p.Profile.Tree&&p.Candidates.Length>0);var c=patch.Candidates.OrderBy(x=>-((Vector3)x.PositionYaw).magnitude).First();
  // Its ground point is found with the ring turned to the patch's own phase. The 120 frames that
  // follow then let the ring turn on.
  var ground=new RingGeometry(s.Geometry.P){Basis=s.Geometry.Basis,OrientationRadians=patch.Phase}.Coordinates(patch.Anchor+new DVec(c.PositionYaw.x,c.PositionYaw.y,c.PositionYaw.z));Game.Do("frames 120");
  // After the turn, the layer's matrix must still put the candidate on that same ground point's
  // scatter floor, to within 5 cm.
  Vector3 expected=s.Center+ConvertVector.Ksp(s.Geometry.Position(ground.Along,ground.Across,Game.Flight.ScatterFloor(ground.Along,ground.Across)));Assert.True((Game.Layer.Matrix(patch).MultiplyPoint3x4(c.PositionYaw)-expected).magnitude<.05f);
  Patch rooted=Game.Patches.Values.First(p=>p.ColliderRoot!=null);Assert.Equal((Vector3)Game.Layer.Matrix(rooted).GetColumn(3),rooted.ColliderRoot.transform.position);}
 [Fact]public void PhotoWaitsForTheLayerThenRendersThePhotoCamera(){Game.Start();string shots=Path.Combine(KSPUtil.ApplicationRootPath,"Screenshots");Game.Do("click Take photo","frames 2");Assert.True(Game.Flight.visuals.PhotoActive);Assert.False(Directory.Exists(shots));
  // The screenshot is written only once the layer has settled: one file and one capture draw, with
  // both photo flags cleared.
  Game.Settle();Assert.Single(Directory.GetFiles(shots));Assert.Equal(1,Game.Layer.PhotoCaptureDraws);Assert.False(Game.Flight.visuals.PhotoActive||Game.Flight.visuals.CapturingPhoto);}
 /// <summary>
 /// The buffers are gathered before teardown, because afterwards the provider no longer has a
 /// layer.
 /// </summary>
 [Fact]public void TeardownStopsDrawingAndReleasesBuffers(){Game.Start();Game.Settle();var provider=Game.Flight.provider;var buffers=Game.Patches.Values.Where(p=>p.Input!=null).Select(p=>p.Input).ToList();
  Object.Destroy(Game.Flight.gameObject);Graphics.Drawn.Clear();Host.Camera.Render();Assert.Empty(Graphics.Drawn);Assert.All(buffers,b=>Assert.False(b.IsValid()));Assert.Null(provider.Current);Assert.Null(RingworldFlight.Instance);}}
