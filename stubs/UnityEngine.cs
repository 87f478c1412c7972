// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering), which is not on this machine: plain data holders that give
// back what is set on them; vector, quaternion and matrix maths done for real; a scene list of game objects with parented
// transforms; Camera.Render fires onPreCull; compute dispatches and indirect draws are recorded, as the GPU is not rebuilt.
using System;using System.Collections.Generic;using System.IO;using System.Linq;using UnityEngine.Rendering;
namespace UnityEngine.Rendering{public enum ShadowCastingMode{Off,On}public enum BlendMode{Zero,One}public enum TextureDimension{Unknown,Tex2D,Cube}}
namespace UnityEngine{
public struct Vector3{public float x,y,z;public Vector3(float x,float y,float z){this.x=x;this.y=y;this.z=z;}
 public static Vector3 zero=>default;public static Vector3 one=>new Vector3(1,1,1);public static Vector3 up=>new Vector3(0,1,0);public static Vector3 forward=>new Vector3(0,0,1);public static Vector3 right=>new Vector3(1,0,0);
 public static Vector3 operator+(Vector3 a,Vector3 b)=>new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);public static Vector3 operator-(Vector3 a,Vector3 b)=>new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);public static Vector3 operator-(Vector3 a)=>new Vector3(-a.x,-a.y,-a.z);
 public static Vector3 operator*(Vector3 a,float f)=>new Vector3(a.x*f,a.y*f,a.z*f);public static Vector3 operator*(float f,Vector3 a)=>a*f;public static Vector3 operator/(Vector3 a,float f)=>new Vector3(a.x/f,a.y/f,a.z/f);
 public float sqrMagnitude=>x*x+y*y+z*z;public float magnitude=>(float)Math.Sqrt(sqrMagnitude);public Vector3 normalized=>magnitude>1e-5f?this/magnitude:zero;
 public static float Dot(Vector3 a,Vector3 b)=>a.x*b.x+a.y*b.y+a.z*b.z;public static Vector3 Cross(Vector3 a,Vector3 b)=>new Vector3(a.y*b.z-a.z*b.y,a.z*b.x-a.x*b.z,a.x*b.y-a.y*b.x);
 public static float Distance(Vector3 a,Vector3 b)=>(a-b).magnitude;public static Vector3 Lerp(Vector3 a,Vector3 b,float t)=>a+(b-a)*Mathf.Clamp01(t);
 public static implicit operator Vector4(Vector3 v)=>new Vector4(v.x,v.y,v.z,0);public static implicit operator Vector3(Vector4 v)=>new Vector3(v.x,v.y,v.z);}
public struct Vector4{public float x,y,z,w;public Vector4(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}}
public struct Color{public float r,g,b,a;public Color(float r,float g,float b,float a=1){this.r=r;this.g=g;this.b=b;this.a=a;}public static Color white=>new Color(1,1,1);public static implicit operator Vector4(Color c)=>new Vector4(c.r,c.g,c.b,c.a);}
public struct Quaternion{public float x,y,z,w;public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}public static Quaternion identity=>new Quaternion(0,0,0,1);
 public static Quaternion AngleAxis(float degrees,Vector3 axis){axis=axis.normalized;double h=degrees*Mathf.Deg2Rad/2;float s=(float)Math.Sin(h);return new Quaternion(axis.x*s,axis.y*s,axis.z*s,(float)Math.Cos(h));}
 /// <summary>The shortest turn from one direction to another; opposite directions turn half round an axis across them.</summary>
 public static Quaternion FromToRotation(Vector3 from,Vector3 to){from=from.normalized;to=to.normalized;float d=Vector3.Dot(from,to);if(d<-.99999f){var a=Vector3.Cross(Vector3.right,from);return AngleAxis(180,a.sqrMagnitude<1e-6f?Vector3.Cross(Vector3.up,from):a);}var c=Vector3.Cross(from,to);var q=new Quaternion(c.x,c.y,c.z,1+d);float n=(float)Math.Sqrt(q.x*q.x+q.y*q.y+q.z*q.z+q.w*q.w);return new Quaternion(q.x/n,q.y/n,q.z/n,q.w/n);}
 public static Quaternion Inverse(Quaternion q)=>new Quaternion(-q.x,-q.y,-q.z,q.w);
 public static Quaternion operator*(Quaternion a,Quaternion b)=>new Quaternion(a.w*b.x+a.x*b.w+a.y*b.z-a.z*b.y,a.w*b.y-a.x*b.z+a.y*b.w+a.z*b.x,a.w*b.z+a.x*b.y-a.y*b.x+a.z*b.w,a.w*b.w-a.x*b.x-a.y*b.y-a.z*b.z);
 public static Vector3 operator*(Quaternion q,Vector3 v){var u=new Vector3(q.x,q.y,q.z);var t=2*Vector3.Cross(u,v);return v+q.w*t+Vector3.Cross(u,t);}}
/// <summary>Affine matrices only: the bottom row is always 0,0,0,1.</summary>
public struct Matrix4x4{public float m00,m01,m02,m03,m10,m11,m12,m13,m20,m21,m22,m23;
 public static Matrix4x4 TRS(Vector3 p,Quaternion q,Vector3 s){Vector3 a=q*new Vector3(s.x,0,0),b=q*new Vector3(0,s.y,0),c=q*new Vector3(0,0,s.z);return new Matrix4x4{m00=a.x,m10=a.y,m20=a.z,m01=b.x,m11=b.y,m21=b.z,m02=c.x,m12=c.y,m22=c.z,m03=p.x,m13=p.y,m23=p.z};}
 public Vector3 MultiplyPoint3x4(Vector3 v)=>new Vector3(m00*v.x+m01*v.y+m02*v.z+m03,m10*v.x+m11*v.y+m12*v.z+m13,m20*v.x+m21*v.y+m22*v.z+m23);
 public Vector4 GetColumn(int i)=>i==0?new Vector4(m00,m10,m20,0):i==1?new Vector4(m01,m11,m21,0):i==2?new Vector4(m02,m12,m22,0):new Vector4(m03,m13,m23,1);}
public struct Bounds{public Vector3 center,extents;public Bounds(Vector3 center,Vector3 size){this.center=center;extents=size/2;}public Vector3 min=>center-extents;public Vector3 max=>center+extents;}
public struct Plane{public Vector3 normal;public float distance;public Plane(Vector3 inNormal,Vector3 inPoint){normal=inNormal.normalized;distance=-Vector3.Dot(normal,inPoint);}}
public struct Rect{public float x,y,width,height;public Rect(float x,float y,float width,float height){this.x=x;this.y=y;this.width=width;this.height=height;}}
public static class Mathf{public const float PI=(float)Math.PI,Deg2Rad=PI/180,Rad2Deg=180/PI;public static float Clamp(float v,float min,float max)=>v<min?min:v>max?max:v;public static float Clamp01(float v)=>Clamp(v,0,1);}
public static class GeometryUtility{
 /// <summary>Left, right, bottom, top, near and far, each facing inward, from the camera's place, turn, field of view and clip distances.</summary>
 public static Plane[] CalculateFrustumPlanes(Camera c){var t=c.transform;Vector3 p=t.position,f=t.rotation*Vector3.forward,r=t.rotation*Vector3.right,u=t.rotation*Vector3.up;double v=c.fieldOfView*Mathf.Deg2Rad/2,h=Math.Atan(Math.Tan(v)*c.aspect);float cv=(float)Math.Cos(v),sv=(float)Math.Sin(v),ch=(float)Math.Cos(h),sh=(float)Math.Sin(h);
  return new[]{new Plane(r*ch+f*sh,p),new Plane(-r*ch+f*sh,p),new Plane(u*cv+f*sv,p),new Plane(-u*cv+f*sv,p),new Plane(f,p+f*c.nearClipPlane),new Plane(-f,p+f*c.farClipPlane)};}}
public static class Debug{public static void Log(object m)=>Console.Error.WriteLine(m);public static void LogWarning(object m)=>Console.Error.WriteLine(m);public static void LogError(object m)=>Console.Error.WriteLine(m);}
/// <summary>
/// A plain field that moves only when the host adds to it; in Unity it is read-only and advanced by
/// the engine.
/// </summary>
public static class Time{public static float unscaledTime;}
public static class SystemInfo{public static bool supportsComputeShaders=true,supportsInstancing=true;}
public enum ShadowQuality{Disable,HardOnly,All}
public static class QualitySettings{public static ShadowQuality shadows=ShadowQuality.All;}
/// <summary>A destroyed object equals null, as in the engine.</summary>
public class Object{public string name;internal bool destroyed;
 /// <summary>
 /// Equals stays a reference test here, so a destroyed object does not Equals null; Unity's Equals
 /// compares the way == does.
 /// </summary>
 public static bool operator==(Object a,Object b)=>ReferenceEquals(a,b)||(a is null||a.destroyed)&&(b is null||b.destroyed);public static bool operator!=(Object a,Object b)=>!(a==b);public override bool Equals(object o)=>base.Equals(o);public override int GetHashCode()=>base.GetHashCode();
 /// <summary>
 /// This is a shallow copy: a copied game object shares its transform and component list with the
 /// original and is not added to the scene. Unity clones the whole hierarchy into the scene.
 /// </summary>
 public static T Instantiate<T>(T original)where T:Object{var copy=(T)original.MemberwiseClone();copy.destroyed=false;return copy;}
 /// <summary>A game object goes with its children, and each behaviour on them gets OnDestroy.</summary>
 public static void Destroy(Object o){if(o==null)return;o.destroyed=true;if(!(o is GameObject g))return;foreach(var gone in GameObject.Scene.Where(x=>x.transform.IsChildOf(g.transform)).ToList()){GameObject.Scene.Remove(gone);gone.destroyed=true;foreach(var b in gone.components.OfType<MonoBehaviour>())b.GetType().GetMethod("OnDestroy",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic)?.Invoke(b,null);}}
 /// <summary>
 /// Objects on inactive game objects are found too; Unity leaves them out unless asked to include
 /// inactive ones.
 /// </summary>
 public static T[] FindObjectsOfType<T>()where T:Object=>GameObject.Scene.SelectMany(g=>g.components).OfType<T>().ToArray();}
public sealed class GameObject:Object{internal static readonly List<GameObject> Scene=new List<GameObject>();internal readonly List<Component> components=new List<Component>();public readonly Transform transform;public int layer;public bool activeSelf=true;
 public GameObject(string name=null){this.name=name;transform=Add(new Transform());Scene.Add(this);}
 T Add<T>(T c)where T:Component{c.gameObject=this;components.Add(c);return c;}
 /// <summary>
 /// No Awake or OnEnable is called on the new component, as Unity would call them; Start is left to
 /// the host's frames.
 /// </summary>
 public T AddComponent<T>()where T:Component,new()=>Add(new T());public Component AddComponent(Type type)=>Add((Component)Activator.CreateInstance(type));
 public T GetComponent<T>()=>components.OfType<T>().FirstOrDefault();public void SetActive(bool value)=>activeSelf=value;
 public bool activeInHierarchy=>activeSelf&&(transform.parent==null||transform.parent.gameObject.activeInHierarchy);}
public class Component:Object{public GameObject gameObject;public Transform transform=>gameObject.transform;public new string name{get=>gameObject.name;set=>gameObject.name=value;}public T GetComponent<T>()=>gameObject.GetComponent<T>();}
public sealed class Transform:Component{public Vector3 localPosition;public Quaternion localRotation=Quaternion.identity;public Transform parent{get;private set;}
 public Vector3 position{get=>parent==null?localPosition:parent.position+parent.rotation*localPosition;set=>localPosition=parent==null?value:Quaternion.Inverse(parent.rotation)*(value-parent.position);}
 public Quaternion rotation{get=>parent==null?localRotation:parent.rotation*localRotation;set=>localRotation=parent==null?value:Quaternion.Inverse(parent.rotation)*value;}
 public void SetParent(Transform p,bool worldPositionStays){Vector3 at=position;Quaternion turn=rotation;parent=p;if(worldPositionStays){position=at;rotation=turn;}}
 public bool IsChildOf(Transform t)=>this==t||parent!=null&&parent.IsChildOf(t);}
public class Behaviour:Component{public bool enabled=true;}
public class MonoBehaviour:Behaviour{}
public class Collider:Component{public bool enabled=true,isTrigger;}
public sealed class CapsuleCollider:Collider{public float height,radius;public Vector3 center;}
public sealed class MeshFilter:Component{public Mesh sharedMesh;}
/// <summary>
/// Render only calls onPreCull and draws nothing. The aspect stays 16:9 unless set, where Unity
/// follows the screen, and the far plane starts at 750000 rather than Unity's 1000.
/// </summary>
public sealed class Camera:Behaviour{public delegate void CameraCallback(Camera cam);public static CameraCallback onPreCull;public float fieldOfView=60,aspect=16f/9,nearClipPlane=.3f,farClipPlane=750000;public RenderTexture targetTexture;public void Render()=>onPreCull?.Invoke(this);}
public enum QueryTriggerInteraction{UseGlobal,Ignore,Collide}
public static class Physics{
 /// <summary>Enabled colliders of active objects on the masked layers whose world position lies within the sphere; triggers only when asked for.</summary>
 public static int OverlapSphereNonAlloc(Vector3 position,float radius,Collider[] results,int layerMask,QueryTriggerInteraction query=QueryTriggerInteraction.UseGlobal){int n=0;foreach(var c in Object.FindObjectsOfType<Collider>())if(n<results.Length&&c.enabled&&!(c.isTrigger&&query==QueryTriggerInteraction.Ignore)&&c.gameObject.activeInHierarchy&&(layerMask>>c.gameObject.layer&1)!=0&&(c.transform.position-position).sqrMagnitude<=radius*radius)results[n++]=c;return n;}}
public sealed class Mesh:Object{public Bounds bounds;public int[] triangles=new int[0];public uint GetIndexCount(int submesh)=>(uint)triangles.Length;public uint GetIndexStart(int submesh)=>0;public uint GetBaseVertex(int submesh)=>0;}
public sealed class Shader:Object{public bool isSupported=true;public readonly List<(string name,TextureDimension dimension)> properties=new List<(string,TextureDimension)>();public int FindPropertyIndex(string n)=>properties.FindIndex(p=>p.name==n);public TextureDimension GetPropertyTextureDimension(int i)=>properties[i].dimension;}
public sealed class Material:Object{public readonly Shader shader;public bool enableInstancing;public int renderQueue;public readonly HashSet<string> keywords=new HashSet<string>();public readonly Dictionary<string,object> values=new Dictionary<string,object>();public Material(Shader shader){this.shader=shader;}
 public void EnableKeyword(string k)=>keywords.Add(k);public bool IsKeywordEnabled(string k)=>keywords.Contains(k);public void SetFloat(string k,float v)=>values[k]=v;public void SetInt(string k,int v)=>values[k]=v;public void SetVector(string k,Vector4 v)=>values[k]=v;public void SetColor(string k,Color v)=>values[k]=v;public void SetTexture(string k,Texture v)=>values[k]=v;public void SetBuffer(string k,ComputeBuffer v)=>values[k]=v;public void SetOverrideTag(string k,string v)=>values[k]=v;}
public sealed class MaterialPropertyBlock{}
public class Texture:Object{public bool isDataSRGB;}
public sealed class Cubemap:Texture{}
public sealed class RenderTexture:Texture{public static RenderTexture active;public readonly int width,height;public RenderTexture(int width,int height,int depth){this.width=width;this.height=height;}}
/// <summary>Holds no pixels: nothing is rendered here, so what is read back and encoded is blank.</summary>
public sealed class Texture2D:Texture{public readonly int width,height;public Texture2D():this(1,1){}public Texture2D(int width,int height){this.width=width;this.height=height;}public void ReadPixels(Rect source,int x,int y){}
 public byte[] EncodeToPNG(){var s=new MemoryStream();BigGustave.PngBuilder.Create(width,height,true).Save(s);return s.ToArray();}}
public enum ComputeBufferType{Default,IndirectArguments}
public sealed class ComputeBuffer:IDisposable{public readonly int count;Array data;bool released;public ComputeBuffer(int count,int stride,ComputeBufferType type=ComputeBufferType.Default){this.count=count;}
 /// <summary>
 /// Nothing on a GPU writes here, so GetData gives back only what SetData last stored, and leaves
 /// the array untouched before any SetData.
 /// </summary>
 public void SetData(Array values)=>data=(Array)values.Clone();public void GetData(Array values){if(data!=null)Array.Copy(data,values,Math.Min(data.Length,values.Length));}public bool IsValid()=>!released;public void Dispose()=>released=true;}
/// <summary>Kernels are numbered as first asked for; each dispatch is recorded with the values set so far.</summary>
public sealed class ComputeShader:Object{public static readonly List<(ComputeShader shader,string kernel,int x,int y,int z,Dictionary<string,object> values)> Dispatched=new List<(ComputeShader,string,int,int,int,Dictionary<string,object>)>();readonly List<string> kernels=new List<string>();readonly Dictionary<string,object> values=new Dictionary<string,object>();
 /// <summary>
 /// An unknown name gets a new index here; Unity throws when the shader has no such kernel.
 /// </summary>
 public int FindKernel(string name){if(!kernels.Contains(name))kernels.Add(name);return kernels.IndexOf(name);}
 public void SetInt(string k,int v)=>values[k]=v;public void SetFloat(string k,float v)=>values[k]=v;public void SetVector(string k,Vector4 v)=>values[k]=v;public void SetVectorArray(string k,Vector4[] v)=>values[k]=v;public void SetMatrix(string k,Matrix4x4 v)=>values[k]=v;public void SetBuffer(int kernel,string k,ComputeBuffer v)=>values[k]=v;
 public void Dispatch(int kernel,int x,int y,int z)=>Dispatched.Add((this,kernels[kernel],x,y,z,new Dictionary<string,object>(values)));}
public static class Graphics{public static readonly List<(Mesh mesh,Material material,ComputeBuffer arguments,Camera camera,ShadowCastingMode shadows)> Drawn=new List<(Mesh,Material,ComputeBuffer,Camera,ShadowCastingMode)>();
 public static void DrawMeshInstancedIndirect(Mesh mesh,int submesh,Material material,Bounds bounds,ComputeBuffer bufferWithArgs,int argsOffset,MaterialPropertyBlock properties,ShadowCastingMode castShadows,bool receiveShadows,int layer,Camera camera)=>Drawn.Add((mesh,material,bufferWithArgs,camera,castShadows));}
/// <summary>A placeholder bundle: a text file that lists the names of the assets it stands for, one a line.</summary>
public sealed class AssetBundle:Object{string[] names;public static AssetBundle LoadFromFile(string path)=>File.Exists(path)?new AssetBundle{names=File.ReadAllLines(path)}:null;public T LoadAsset<T>(string name)where T:Object,new()=>names.Contains(name)?new T{name=name}:null;public void Unload(bool all)=>destroyed=true;}
public static class GUI{public delegate void WindowFunction(int id);public static bool enabled=true;}
/// <summary>Each control is written as a line of the frame; toggles and buttons answer clicks queued for their text, and a field
/// takes text typed for a prefix of the label drawn just before it. Disabled controls take no input.</summary>
public static class GUILayout{public static readonly List<string> Lines=new List<string>();public static readonly List<string> Clicks=new List<string>();public static readonly Dictionary<string,string> Typed=new Dictionary<string,string>();static string last="";
 public static Rect Window(int id,Rect rect,GUI.WindowFunction draw,string title){Lines.Add("== "+title+" ==");draw(id);return rect;}
 public static void Label(string text){Lines.Add(last=text);}
 public static bool Button(string text){Lines.Add("["+text+"]");return GUI.enabled&&Clicks.Remove(text);}
 public static bool Toggle(bool value,string text){Lines.Add((value?"[x] ":"[ ] ")+text);return GUI.enabled&&Clicks.Remove(text)?!value:value;}
 /// <summary>
 /// The prefix is matched against the last text drawn by Label, not by Button or Toggle. For
 /// example, after "type Range=500", a field drawn after a label starting with Range returns 500 in
 /// that pass only; later passes get back the text passed in.
 /// </summary>
 public static string TextField(string text,int maxLength){string key=Typed.Keys.FirstOrDefault(last.StartsWith);if(GUI.enabled&&key!=null){text=Typed[key];Typed.Remove(key);if(text.Length>maxLength)text=text.Substring(0,maxLength);}Lines.Add("  > "+text);return text;}}
}
