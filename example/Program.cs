// The game's part, played by a console program: it lays out a game folder, installs the stand-in Parallax scatters and their
// models, sets up the flight scene, creates the plug-in's flight-scene classes as the game does, and runs the player's commands.
using System;using System.Collections.Generic;using System.Globalization;using System.IO;using System.Linq;using System.Reflection;using NivenRingworld;using Parallax;using Ringworld.Core;using UnityEngine;using Object=UnityEngine.Object;
Host.Setup(args.Length>0?args[0]:Path.Combine(Path.GetTempPath(),"ringworld-game"));
for(string line;(line=Console.ReadLine())!=null;)if(line.Trim().Length>0)Host.Command(line.Trim(),Console.Out);
public static class Host{
 public static Camera Camera;public static Vessel Vessel;public static CelestialBody Body;public static ScatterBody Scatters;static (double along,double across,double height)? at;static readonly HashSet<MonoBehaviour> started=new HashSet<MonoBehaviour>();
 /// <summary>A new game: the scene, the database and the installed add-on are laid out afresh under root.</summary>
 public static void Setup(string root){foreach(var t in Object.FindObjectsOfType<Transform>())if(t.parent==null)Object.Destroy(t.gameObject);
  FlightGlobals.VesselsLoaded.Clear();FlightGlobals.Bodies.Clear();ConfigLoader.parallaxScatterBodies.Clear();AssetBundleLoader.parallaxScatterShaders.Clear();GUILayout.Clicks.Clear();GUILayout.Typed.Clear();started.Clear();at=null;Time.unscaledTime=0;Planetarium.UniversalTime=0;GameSettings.PLANET_SCATTER=true;GameSettings.PLANET_SCATTER_FACTOR=1;
  string repo=AppContext.BaseDirectory;while(!Directory.Exists(Path.Combine(repo,"GameData","RingworldParallax")))repo=Path.GetDirectoryName(repo.TrimEnd('/'));
  foreach(string made in new[]{"GameData","Screenshots"})if(Directory.Exists(Path.Combine(root,made)))Directory.Delete(Path.Combine(root,made),true);foreach(string f in Directory.GetFiles(Path.Combine(repo,"GameData"),"*",SearchOption.AllDirectories)){string to=Path.Combine(root,Path.GetRelativePath(repo,f));Directory.CreateDirectory(Path.GetDirectoryName(to));File.Copy(f,to);}
  Directory.CreateDirectory(Path.Combine(root,"GameData","ParallaxStandIn"));File.WriteAllText(Path.Combine(root,"GameData","ParallaxStandIn","rock.dds"),"stand-in texture");
  KSPUtil.ApplicationRootPath=root+"/";GameDatabase.Instance=new GameDatabase();GameDatabase.Instance.Load();
  var shader=new Shader{name="Custom/ParallaxInstancedSolid"};shader.properties.Add(("_MainTex",UnityEngine.Rendering.TextureDimension.Tex2D));AssetBundleLoader.parallaxScatterShaders[shader.name]=shader;
  Scatters=new ScatterBody();ConfigLoader.parallaxScatterBodies["Sun"]=Scatters;
  var oak=Scatter("Ringworld-OakTree",14,4);Scatter("Ringworld-OakCanopy",9,5).parent=oak;Scatter("Ringworld-PineTree",18,3);Scatter("Ringworld-MeadowGrass",.6f,.3f).distributionParams.coloredByTerrain=1;Scatter("Ringworld-Rubble",1,1).materialParams.shaderProperties.shaderTextures["_MainTex"]="ParallaxStandIn/rock.dds";
  HighLogic.LoadedSceneIsFlight=true;Body=new GameObject("Sun").AddComponent<CelestialBody>();Body.bodyName="Sun";FlightGlobals.Bodies.Add(Body);
  FlightCamera.fetch=new GameObject("FlightCamera").AddComponent<FlightCamera>();Camera=FlightCamera.fetch.mainCamera=new GameObject("Camera 00").AddComponent<Camera>();PlanetariumCamera.Camera=new GameObject("Camera ScaledSpace").AddComponent<Camera>();
  Vessel=new GameObject("Rover").AddComponent<Vessel>();Vessel.mainBody=Body;FlightGlobals.VesselsLoaded.Add(Vessel);
  foreach(Type t in typeof(RingworldFlight).Assembly.GetTypes())if(t.GetCustomAttribute<KSPAddon>()?.startup==KSPAddon.Startup.Flight)new GameObject(t.Name).AddComponent(t);}
 /// <summary>An installed scatter with a model of the given size for each of its three levels.</summary>
 static Scatter Scatter(string name,float height,float radius){var s=new Scatter{scatterName=name,modelPath="ParallaxStandIn/"+name};var d=s.distributionParams;d.lod1.modelPathOverride=s.modelPath+"_1";d.lod2.modelPathOverride=s.modelPath+"_2";d.lod1.range=.15f;d.lod2.range=.6f;d.minScale=Vector3.one*.8f;d.maxScale=Vector3.one*1.2f;
  foreach(var m in new[]{s.materialParams,d.lod1.materialOverride,d.lod2.materialOverride})m.shader="Custom/ParallaxInstancedSolid";
  foreach(string url in new[]{s.modelPath,d.lod1.modelPathOverride,d.lod2.modelPathOverride}){var model=new GameObject(url);model.SetActive(false);model.AddComponent<MeshFilter>().sharedMesh=new Mesh{name=url,bounds=new Bounds(new Vector3(0,height/2,0),new Vector3(radius*2,height,radius*2)),triangles=new int[url==s.modelPath?3000:url.EndsWith("_1")?900:240]};GameDatabase.Instance.AddModel(url,model);}
  Scatters.scatters[name]=s;return s;}
 /// <summary>One frame of 1/60 s: each behaviour's Update, the main camera's render, then OnGUI for the input event and again
 /// for the repaint, as the engine's immediate-mode GUI does; the repaint's lines are the frame's.</summary>
 public static void Frame(){Time.unscaledTime+=1/60f;Planetarium.UniversalTime+=1/60.0;Graphics.Drawn.Clear();ComputeShader.Dispatched.Clear();var behaviours=Object.FindObjectsOfType<MonoBehaviour>();
  foreach(var b in behaviours)if(started.Add(b))Send(b,"Start");Place();foreach(var b in behaviours)Send(b,"Update");Camera.Render();for(int pass=0;pass<2;pass++){GUILayout.Lines.Clear();foreach(var b in behaviours)Send(b,"OnGUI");}}
 static void Send(MonoBehaviour b,string message)=>b.GetType().GetMethod(message,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(b,null);
 /// <summary>Keeps the camera and vessel on the flown ring point as the ring turns; the floating origin keeps them at the world's origin, so the body moves.</summary>
 static void Place(){var flight=RingworldFlight.Instance;if(at==null||flight?.Settings==null)return;var s=flight.Settings;var (a,b,h)=at.Value;var g=new RingGeometry(s.Geometry.P){Basis=s.Geometry.Basis,OrientationRadians=Planetarium.GetUniversalTime()*s.RotationRate};
  DVec p=g.Position(a,b,flight.ScatterFloor(a,b)+h);Body.position=ConvertVector.Ksp(-p);Camera.transform.position=Vessel.transform.position=Vector3.zero;Camera.transform.rotation=Quaternion.FromToRotation(Vector3.up,ConvertVector.Unity(g.Up(p)));}
 public static void Command(string line,TextWriter output){string[] w=line.Split(' ',2);string rest=w.Length>1?w[1]:"";switch(w[0]){
  case "fly":var v=rest.Split(' ',StringSplitOptions.RemoveEmptyEntries).Select(x=>double.Parse(x,CultureInfo.InvariantCulture)).ToArray();at=(v[0],v[1],v[2]);break;
  case "frames":for(int i=int.Parse(rest);i>0;i--)Frame();break;
  case "click":GUILayout.Clicks.Add(rest);break;
  case "type":int e=rest.IndexOf('=');GUILayout.Typed[rest.Substring(0,e)]=rest.Substring(e+1);break;
  case "screen":foreach(string l in GUILayout.Lines)output.WriteLine(l);break;
  default:output.WriteLine("Commands: fly ALONG ACROSS HEIGHT, frames N, click TEXT, type LABEL=TEXT, screen");break;}}}
