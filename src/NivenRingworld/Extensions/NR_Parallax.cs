/*
 * Runs the Parallax scatter extension: an IMGUI panel edits its options by saving the settings to
 * a ConfigNode, changing keys and passing it to flight.ApplyOptions, and the provider creates the
 * scatter layer that answers tree-ownership queries. GpuFamily holds one profile's compute
 * buffers; each frame Begin resets counters and uploads the camera frustum, Evaluate culls one
 * patch's candidates into three LOD buffers, and Draw fills indirect arguments per asset part and
 * draws them. Patch holds one tile's GPU input, pending work and colliders, all released by its
 * Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KSPTextureLoader;
using NivenRingworld;
using UnityEngine;
using Ringworld.Core;
namespace NivenRingworld.Extensions
{
 internal sealed class ParallaxProvider:IScatterProvider
 {
  /// <summary>
  /// The four strings are text-field buffers filled from the Settings instance held in bound; they
  /// refill only when a different instance arrives or bound is reset to null.
  /// </summary>
  internal Ringworld.Parallax.Layer Current;string range,density,maximum,budget;Settings bound;
  internal string Message="Waiting for flight and installed Parallax Continued.";public string Status=>Message;
  public IScatterLayer Create(Settings settings)=>Current=new Ringworld.Parallax.Layer(settings,this);
  /// <summary>
  /// Returns false until Create has produced a layer.
  /// </summary>
  public bool OwnsTrees(double along,double across,double size)=>Current!=null&&Current.OwnsTrees(along,across,size);
  public void DrawSettings(RingworldFlight flight)
  {
   Settings settings=flight.Settings;if(!ReferenceEquals(bound,settings)){bound=settings;range=settings.ParallaxRange.ToString(CultureInfo.InvariantCulture);density=settings.ParallaxDensity.ToString(CultureInfo.InvariantCulture);maximum=settings.ParallaxMaxObjects.ToString();budget=settings.ParallaxBudget.ToString(CultureInfo.InvariantCulture);}
   bool enabled=GUILayout.Toggle(settings.ParallaxExtension,"Enabled (installed Parallax assets)");
   // A toggle change applies one key and returns at once, so the rest of the panel is not drawn
   // against the old settings; clearing bound reloads the text buffers on the next draw.
   if(enabled!=settings.ParallaxExtension){ConfigNode n=settings.Save();n.SetValue("parallaxExtension",enabled,true);flight.ApplyOptions(n,false);bound=null;return;}
   GUILayout.Label(Message);GUILayout.Label("Stable biome placement and three object LODs. Native fallback is optional; buildings and terrain remain.");
   bool native=GUILayout.Toggle(settings.ParallaxNativeFallback,"Native scatter fallback (trees, grass, rocks and canopy)");
   if(native!=settings.ParallaxNativeFallback){ConfigNode n=settings.Save();n.SetValue("parallaxNativeFallback",native,true);flight.ApplyOptions(n,false);bound=null;return;}
   GUILayout.Label("Off shows only Parallax scatters. Buildings, landmarks and terrain remain. Missing Parallax assets leave bare terrain in this preview mode.");
   GUI.enabled=settings.ParallaxExtension;range=Field("Scatter distance (metres, 50–20000)",range);density=Field("Density (0–2)",density);maximum=Field("Visible object budget (256–500000)",maximum);budget=Field("Generation budget (milliseconds, .25–8)",budget);
   bool colliders=GUILayout.Toggle(settings.ParallaxColliders,"Nearby tree-trunk contacts");
   if(colliders!=settings.ParallaxColliders){ConfigNode n=settings.Save();n.SetValue("parallaxColliders",colliders,true);flight.ApplyOptions(n,false);bound=null;return;}
   if(GUILayout.Button("Apply Parallax settings"))
   {
    // Short-circuiting means nothing is applied unless all four parse and fit, e.g. a budget of
    // "0.1" fails because it is below 0.25.
    if(Number(range,50,20000,out double r)&&Number(density,0,2,out double d)&&Number(maximum,256,500000,out double max)&&Number(budget,0.25,8,out double b))
    {
     // The object budget is truncated to int, so "300.7" is stored as 300.
     ConfigNode n=settings.Save();n.SetValue("parallaxRange",r,true);n.SetValue("parallaxDensity",d,true);n.SetValue("parallaxMaxObjects",(int)max,true);n.SetValue("parallaxBudget",b,true);flight.ApplyOptions(n,false);bound=null;
    }else Message="Enter finite values within the displayed ranges.";
   }
   GUI.enabled=true;
  }
  static string Field(string label,string text){GUILayout.Label(label);return GUILayout.TextField(text,20);}
  /// <summary>
  /// Invariant culture means "1.5" parses but "1,5" does not; NaN and infinity are rejected
  /// explicitly.
  /// </summary>
  static bool Number(string text,double min,double max,out double value)=>double.TryParse(text,NumberStyles.Float,CultureInfo.InvariantCulture,out value)&&!double.IsNaN(value)&&!double.IsInfinity(value)&&value>=min&&value<=max;
 }
}

namespace Ringworld.Parallax
{
 internal sealed class GpuFamily:IDisposable
 {
  internal readonly Profile Profile;
  /// <summary>
  /// Three uint counters, one per LOD, bound to both the Cull and Finish kernels.
  /// </summary>
  readonly ComputeBuffer counts;
  /// <summary>
  /// One buffer per LOD, each with capacity elements of sixteen floats.
  /// </summary>
  internal readonly ComputeBuffer[] Output=new ComputeBuffer[3];
  /// <summary>
  /// For each asset part, three five-uint indirect-argument buffers: index count, instance count
  /// (zero here, set by Finish), index start, base vertex and start instance.
  /// </summary>
  internal readonly List<ComputeBuffer[]> Arguments=new List<ComputeBuffer[]>();
  readonly ComputeShader shader;readonly int cull,finish,capacity;
  internal GpuFamily(Profile profile,ComputeShader shader,int capacity)
  {
   Profile=profile;this.shader=shader;this.capacity=capacity;cull=shader.FindKernel("Cull");finish=shader.FindKernel("Finish");
   // If any allocation fails, Dispose frees whatever already exists and the exception is rethrown.
   try
   {
    counts=new ComputeBuffer(3,4);for(int i=0;i<3;i++)Output[i]=new ComputeBuffer(capacity,16*4);
    foreach(AssetPart part in profile.Assets.Parts)
    {
     ComputeBuffer[] set=new ComputeBuffer[3];Arguments.Add(set);
     for(int i=0;i<3;i++)
     {
      set[i]=new ComputeBuffer(5,4,ComputeBufferType.IndirectArguments);
      set[i].SetData(new uint[]{part.Meshes[i].GetIndexCount(0),0,part.Meshes[i].GetIndexStart(0),part.Meshes[i].GetBaseVertex(0),0});
     }
    }
   }catch{Dispose();throw;}
  }
  internal int[] LastCounts()
  {
   uint[] observed=new uint[3];counts.GetData(observed);
   // Each count is clamped to capacity, e.g. 70000 observed with capacity 65536 gives 65536.
   return new[]{(int)Math.Min(observed[0],capacity),(int)Math.Min(observed[1],capacity),(int)Math.Min(observed[2],capacity)};
  }
  internal void Begin(Camera camera)
  {
   // Counters are zeroed first so each frame counts only its own Evaluate calls.
   counts.SetData(new uint[3]);shader.SetInt("_Capacity",capacity);shader.SetVector("_Camera",camera.transform.position);
   Plane[] planes=GeometryUtility.CalculateFrustumPlanes(camera);Vector4[] raw=new Vector4[6];
   for(int i=0;i<6;i++)raw[i]=new Vector4(planes[i].normal.x,planes[i].normal.y,planes[i].normal.z,planes[i].distance);
   shader.SetVectorArray("_Planes",raw);shader.SetBuffer(cull,"_Counts",counts);shader.SetBuffer(cull,"_Lod0",Output[0]);shader.SetBuffer(cull,"_Lod1",Output[1]);shader.SetBuffer(cull,"_Lod2",Output[2]);
   shader.SetInt("_Align",Profile.Assets.Align?1:0);
  }
  internal void Evaluate(ComputeBuffer input,int count,Matrix4x4 transform,float range,float patchFade)
  {
   // Patches with no candidates or fully faded out dispatch nothing.
   if(count==0||patchFade<=0)return;shader.SetBuffer(cull,"_Candidates",input);shader.SetInt("_Count",count);shader.SetMatrix("_LocalToWorld",transform);
   // LOD distances are capped by range: with range 1000, Lod1 400 and Lod2 900, near is 250,
   // middle 650, and fade max(2, 37.5)=37.5.
   float near=Math.Min(Profile.Assets.Lod1,range*.25f),middle=Math.Min(Profile.Assets.Lod2,range*.65f);
   shader.SetFloat("_Range",range);shader.SetFloat("_Lod1Distance",near);shader.SetFloat("_Lod2Distance",middle);shader.SetFloat("_Fade",Math.Max(2,near*.15f));shader.SetFloat("_PatchFade",patchFade);
   // Groups of 64 threads, rounded up: 130 candidates give 3 groups.
   shader.Dispatch(cull,(count+63)/64,1,1);
  }
  internal void Draw(Camera camera,Bounds bounds,bool shadows)
  {
   shader.SetBuffer(finish,"_Counts",counts);shader.SetInt("_Capacity",capacity);
   for(int i=0;i<Arguments.Count;i++)
   {
    // Finish runs once per part so each part's argument buffers get this frame's counts before
    // drawing.
    ComputeBuffer[] args=Arguments[i];shader.SetBuffer(finish,"_Args0",args[0]);shader.SetBuffer(finish,"_Args1",args[1]);shader.SetBuffer(finish,"_Args2",args[2]);shader.Dispatch(finish,1,1,1);
    Profile.Assets.Parts[i].Draw(Output,args,bounds,camera,shadows);
   }
  }
  public void Dispose()
  {
   // Arguments is cleared after release so a repeated Dispose does not reach those buffers again.
   counts?.Dispose();foreach(ComputeBuffer buffer in Output)buffer?.Dispose();foreach(ComputeBuffer[] set in Arguments)foreach(ComputeBuffer buffer in set)buffer?.Dispose();Arguments.Clear();
  }
 }
 internal sealed class Patch:IDisposable
 {
  internal long X,Y;internal Profile Profile;internal DVec Anchor;internal double Phase,Along,Across,Width;
  internal bool Ready,Retired;internal ComputeBuffer Input;internal Candidate[] Candidates;
  internal float Born;internal IEnumerator Work;
  internal GameObject ColliderRoot;internal readonly Dictionary<int,Collider>Colliders=new Dictionary<int,Collider>();
  /// <summary>
  /// Retired is set first so other code can see the patch is gone; the collider root is destroyed
  /// through Unity, which defers removal to the end of the frame.
  /// </summary>
  public void Dispose(){Retired=true;(Work as IDisposable)?.Dispose();Work=null;Input?.Dispose();Input=null;if(ColliderRoot!=null)UnityEngine.Object.Destroy(ColliderRoot);Colliders.Clear();}
 }
}
