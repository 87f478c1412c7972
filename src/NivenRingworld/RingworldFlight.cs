using System;using System.Globalization;using System.IO;using System.Linq;using UnityEngine;using Ringworld.Core;using NivenRingworld.Extensions;
namespace NivenRingworld{
internal sealed class Visuals{internal bool PhotoActive,CapturingPhoto;}
[KSPAddon(KSPAddon.Startup.Flight,false)]
public sealed class RingworldFlight:MonoBehaviour{public static RingworldFlight Instance;public Settings Settings;internal readonly Visuals visuals=new Visuals();internal readonly ParallaxProvider provider=new ParallaxProvider();IScatterLayer layer;CelestialBody body;bool panel;Rect window=new Rect(20,60,420,0);
 void Start(){Instance=this;var node=GameDatabase.Instance.GetConfigNodes("RINGWORLD").FirstOrDefault();if(node==null){Debug.LogError("[Ringworld] No RINGWORLD settings node.");return;}Settings=new Settings(node);body=FlightGlobals.Bodies.FirstOrDefault(b=>b.bodyName==Settings.Body);layer=provider.Create(Settings);}
 /// <summary>Turns the ring with universal time, follows its body, and hands the layer the flight camera's place relative to the ring's centre.</summary>
 void Update(){if(layer==null)return;Settings.Geometry.OrientationRadians=Planetarium.GetUniversalTime()*Settings.RotationRate;if(body!=null)Settings.Center=body.position;var camera=FlightCamera.fetch?.mainCamera;if(camera!=null)layer.Update(Local(camera.transform.position));layer.Reposition();
  if(visuals.PhotoActive&&camera!=null&&(!(layer is IPhotoScatterLayer photo)||photo.PhotoReady))Photo(camera);}
 void OnGUI(){if(Settings!=null)window=GUILayout.Window(0x52494e47,window,Draw,"Ringworld");}
 void Draw(int id){GUILayout.Label(provider.Status);panel=GUILayout.Toggle(panel,"Parallax settings");if(panel)provider.DrawSettings(this);if(GUILayout.Button("Take photo"))visuals.PhotoActive=true;}
 /// <summary>Renders a camera at the flight camera's place into an image under the game's Screenshots folder.</summary>
 void Photo(Camera main){var shot=new GameObject("Ringworld photo");var camera=shot.AddComponent<Camera>();camera.transform.position=main.transform.position;camera.transform.rotation=main.transform.rotation;camera.fieldOfView=main.fieldOfView;var target=new RenderTexture(1920,1080,24);camera.targetTexture=target;visuals.CapturingPhoto=true;
  try{camera.Render();RenderTexture.active=target;var image=new Texture2D(target.width,target.height);image.ReadPixels(new Rect(0,0,target.width,target.height),0,0);string folder=Path.Combine(KSPUtil.ApplicationRootPath,"Screenshots");Directory.CreateDirectory(folder);File.WriteAllBytes(Path.Combine(folder,"Ringworld "+DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff",CultureInfo.InvariantCulture)+".png"),image.EncodeToPNG());Destroy(image);}
  finally{RenderTexture.active=null;Destroy(target);Destroy(shot);visuals.PhotoActive=visuals.CapturingPhoto=false;}}
 void OnDestroy(){(layer as IDisposable)?.Dispose();layer=null;if(Instance==this)Instance=null;}
 /// <summary>A vessel that this ring owns is loaded.</summary>
 internal bool Active=>FlightGlobals.VesselsLoaded.Any(v=>v!=null&&Owns(v));
 /// <summary>The vessel flies about the ring's body and lies over its floor, within its width.</summary>
 internal bool Owns(Vessel vessel)=>body!=null&&vessel.mainBody==body&&Math.Abs(Settings.Geometry.Coordinates(Local(vessel.transform.position)).Across)<=Settings.Geometry.P.Width/2;
 public double ScatterFloor(double along,double across)=>Settings.Terrain.Height(along,across);
 /// <summary>Loads the node onto the current settings, which the layer follows; a rebuild also replaces the layer.</summary>
 internal void ApplyOptions(ConfigNode node,bool rebuild){Settings.Load(node);if(rebuild){(layer as IDisposable)?.Dispose();layer=provider.Create(Settings);}}
 DVec Local(Vector3d world){var d=world-Settings.Center;return new DVec(d.x,d.y,d.z);}}}
