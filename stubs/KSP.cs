// Stand-in for the game KSP's own types, which are not on this machine: the config nodes and a game database that reads every
// .cfg under <game root>/GameData with a small parser of its own, the flight scene's globals, cameras, bodies and vessels, and the
// game's settings. Models are the ones the host adds; the scene is what the host sets.
using System;using System.Collections.Generic;using System.Globalization;using System.IO;using System.Linq;using UnityEngine;
public sealed class ConfigNode{public string name;public readonly List<KeyValuePair<string,string>> values=new List<KeyValuePair<string,string>>();public readonly List<ConfigNode> nodes=new List<ConfigNode>();public ConfigNode(string name=""){this.name=name;}
 public string GetValue(string key)=>values.FirstOrDefault(v=>v.Key==key).Value;
 public void AddValue(string key,object value)=>values.Add(new KeyValuePair<string,string>(key,Format(value)));
 public bool SetValue(string key,object value,bool createIfNotFound=false){int i=values.FindIndex(v=>v.Key==key);if(i>=0)values[i]=new KeyValuePair<string,string>(key,Format(value));else if(createIfNotFound)AddValue(key,value);return i>=0||createIfNotFound;}
 static string Format(object v)=>v is IFormattable f?f.ToString(null,CultureInfo.InvariantCulture):v.ToString();
 /// <summary>Reads "key = value" lines and "NAME { ... }" nodes, nested at any depth; "//" starts a comment.</summary>
 public static ConfigNode Parse(string text){var stack=new Stack<ConfigNode>();stack.Push(new ConfigNode("root"));string pending=null;
  foreach(string raw in text.Split('\n')){int c=raw.IndexOf("//",StringComparison.Ordinal);string line=(c<0?raw:raw.Substring(0,c)).Trim();
   while(line.Length>0){int b=line.IndexOfAny(new[]{'{','}'});string head=(b<0?line:line.Substring(0,b)).Trim();int e=head.IndexOf('=');
    if(e>=0)stack.Peek().AddValue(head.Substring(0,e).Trim(),head.Substring(e+1).Trim());else if(head.Length>0)pending=head;
    if(b<0)break;if(line[b]=='{'){var n=new ConfigNode(pending);stack.Peek().nodes.Add(n);stack.Push(n);pending=null;}else if(stack.Count>1)stack.Pop();line=line.Substring(b+1).Trim();}}
  while(stack.Count>1)stack.Pop();return stack.Pop();}}
public sealed class GameDatabase{public static GameDatabase Instance=new GameDatabase();readonly List<ConfigNode> roots=new List<ConfigNode>();readonly Dictionary<string,GameObject> models=new Dictionary<string,GameObject>();
 public void Load(){foreach(string f in Directory.GetFiles(Path.Combine(KSPUtil.ApplicationRootPath,"GameData"),"*.cfg",SearchOption.AllDirectories).OrderBy(f=>f,StringComparer.Ordinal))roots.AddRange(ConfigNode.Parse(File.ReadAllText(f)).nodes);}
 public ConfigNode[] GetConfigNodes(string type)=>roots.Where(n=>n.name==type).ToArray();
 public GameObject GetModel(string url)=>url!=null&&models.TryGetValue(url,out var m)?m:null;public void AddModel(string url,GameObject model)=>models[url]=model;}
public static class KSPUtil{public static string ApplicationRootPath="";}
public static class HighLogic{public static bool LoadedSceneIsFlight;}
public static class MapView{public static bool MapIsEnabled;}
public static class GameSettings{public static bool PLANET_SCATTER=true;public static float PLANET_SCATTER_FACTOR=1;}
public static class Planetarium{public static double UniversalTime;public static double GetUniversalTime()=>UniversalTime;}
public static class FlightGlobals{public static readonly List<Vessel> VesselsLoaded=new List<Vessel>();public static readonly List<CelestialBody> Bodies=new List<CelestialBody>();}
public class CelestialBody:MonoBehaviour{public string bodyName;public Vector3d position;}
public class Vessel:MonoBehaviour{public CelestialBody mainBody;}
public class FlightCamera:MonoBehaviour{public static FlightCamera fetch;public Camera mainCamera;}
public static class PlanetariumCamera{public static Camera Camera;}
public struct Vector3d{public double x,y,z;public Vector3d(double x,double y,double z){this.x=x;this.y=y;this.z=z;}
 public static Vector3d operator+(Vector3d a,Vector3d b)=>new Vector3d(a.x+b.x,a.y+b.y,a.z+b.z);public static Vector3d operator-(Vector3d a,Vector3d b)=>new Vector3d(a.x-b.x,a.y-b.y,a.z-b.z);
 public static implicit operator Vector3(Vector3d v)=>new Vector3((float)v.x,(float)v.y,(float)v.z);public static implicit operator Vector3d(Vector3 v)=>new Vector3d(v.x,v.y,v.z);}
[AttributeUsage(AttributeTargets.Class)]public sealed class KSPAddon:Attribute{public enum Startup{Instantly,MainMenu,SpaceCentre,Flight}public readonly Startup startup;public readonly bool once;public KSPAddon(Startup startup,bool once){this.startup=startup;this.once=once;}}
