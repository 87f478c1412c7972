/*
 * Turns a Parallax scatter, read by reflection, into drawable assets. Resources collects the
 * scatter plus every scatter whose parent is that same object into AssetParts. Each part holds
 * three LOD meshes and materials. Materials are built from the scatter's shader name, keywords and
 * property dictionaries. Textures are loaded once per path and property and cached on Resources
 * until Dispose.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using KSPTextureLoader;
namespace Ringworld.Parallax{
/// <summary>
/// Index 0 is the base level; indices 1 and 2 come from lod1 and lod2.
/// </summary>
sealed class AssetPart:IDisposable{internal readonly Mesh[] Meshes=new Mesh[3];internal readonly Material[] Materials=new Material[3];
 /// <summary>
 /// Each level needs its own filled instance buffer and indirect-args buffer. All draws use layer
 /// 15 with no property block.
 /// </summary>
 internal void Draw(ComputeBuffer[] outputs,ComputeBuffer[] args,Bounds bounds,Camera camera,bool shadows){for(int l=0;l<3;l++){Materials[l].SetBuffer("_InstanceData",outputs[l]);Graphics.DrawMeshInstancedIndirect(Meshes[l],0,Materials[l],bounds,args[l],0,null,shadows?UnityEngine.Rendering.ShadowCastingMode.On:UnityEngine.Rendering.ShadowCastingMode.Off,true,15,camera);}}
 /// <summary>
 /// Only materials are destroyed; the meshes are shared meshes of game-database models.
 /// </summary>
 public void Dispose(){foreach(Material m in Materials)if(m!=null)UnityEngine.Object.Destroy(m);}}
sealed class Resources:IDisposable{internal Vector3 MinScale,MaxScale;internal float Radius,Height,Lod1,Lod2;internal bool Align,ColoredByTerrain;internal readonly List<AssetPart> Parts=new List<AssetPart>();readonly Dictionary<string,TextureHandle> textures=new Dictionary<string,TextureHandle>();
 /// <summary>
 /// Example: with range 1000, a lod1 range of .15 gives Lod1 = 150 and .6 gives Lod2 = 600. The
 /// floors keep Lod1 at least 10 and Lod2 at least 10 beyond Lod1.
 /// </summary>
 internal Resources(object source,List<object> all){object p=Native.Read(source,"distributionParams");MinScale=Native.V(p,"minScale",Vector3.one);MaxScale=Native.V(p,"maxScale",Vector3.one);Align=Native.F(p,"alignToTerrainNormal",0)!=0;ColoredByTerrain=Native.F(p,"coloredByTerrain",0)!=0;float outerRange=Native.F(p,"range",1000);Lod1=Math.Max(10,Native.F(Native.Read(p,"lod1"),"range",.15f)*outerRange);Lod2=Math.Max(Lod1+10,Native.F(Native.Read(p,"lod2"),"range",.6f)*outerRange);
   // Children are matched by reference to the source object. Radius and Height come from each
   // part's base mesh. On failure the parts and textures built so far are released before
   // rethrowing.
   try{Parts.Add(Part(source));foreach(object item in all)if(Native.Read(item,"parent")==source)Parts.Add(Part(item));foreach(AssetPart part in Parts){Bounds bounds=part.Meshes[0].bounds;Radius=Math.Max(Radius,bounds.extents.magnitude);Height=Math.Max(Height,bounds.max.y-bounds.min.y);}}catch{Dispose();throw;}}
 /// <summary>
 /// Levels 1 and 2 take the model path and material from the LOD overrides. Any missing model or
 /// mesh aborts the whole part.
 /// </summary>
 AssetPart Part(object source){var part=new AssetPart();object p=Native.Read(source,"distributionParams");try{for(int level=0;level<3;level++){object lod=level==0?null:Native.Read(p,level==1?"lod1":"lod2");string path=level==0?Native.S(source,"modelPath"):Native.S(lod,"modelPathOverride");GameObject model=GameDatabase.Instance.GetModel(path);if(model==null)throw new Exception("Missing Parallax model: "+path);MeshFilter filter=model.GetComponent<MeshFilter>();if(filter==null||filter.sharedMesh==null)throw new Exception("Unsupported Parallax model mesh: "+path);part.Meshes[level]=filter.sharedMesh;part.Materials[level]=Material(level==0?Native.Read(source,"materialParams"):Native.Read(lod,"materialOverride"));}return part;}catch{part.Dispose();throw;}}
 /// <summary>
 /// The shader is looked up by name in the loader's static shader dictionary and must be supported
 /// on this GPU.
 /// </summary>
 Material Material(object parameters){string name=Native.S(parameters,"shader");var map=Native.Read(Native.Type("Parallax.AssetBundleLoader"),"parallaxScatterShaders") as IDictionary;Shader shader=map==null?null:map[name] as Shader;if(shader==null||!shader.isSupported)throw new Exception("Missing/unsupported installed Parallax shader: "+name);Material m=new Material(shader){enableInstancing=true};
  // The cache key pairs path with property, so one file can load once as linear data and once as
  // color. Only _MainTex and _ColorMap load non-linear. A property the shader declares as a cube
  // texture loads as a Cubemap. A null texture aborts material creation.
  try{foreach(string keyword in Native.Values(Native.Read(parameters,"shaderKeywords")))m.EnableKeyword(keyword);object props=Native.Read(parameters,"shaderProperties");Set(props,"shaderFloats",(k,v)=>m.SetFloat(k,Convert.ToSingle(v)));Set(props,"shaderInts",(k,v)=>m.SetInt(k,Convert.ToInt32(v)));Set(props,"shaderVectors",(k,v)=>m.SetVector(k,(Vector3)v));Set(props,"shaderColors",(k,v)=>m.SetColor(k,(Color)v));Set(props,"shaderTextures",(k,v)=>{string path=v as string;string cacheKey=path+"|"+k;TextureHandle handle;if(!textures.TryGetValue(cacheKey,out handle)){TextureLoadOptions opt=new TextureLoadOptions{Linear=k!="_MainTex"&&k!="_ColorMap",Unreadable=true,Hint=TextureLoadHint.PreserveMipMaps};int property=shader.FindPropertyIndex(k);handle=property>=0&&shader.GetPropertyTextureDimension(property)==UnityEngine.Rendering.TextureDimension.Cube?TextureLoader.LoadTexture<Cubemap>(path,opt) as TextureHandle:TextureLoader.LoadTexture<Texture2D>(path,opt);textures.Add(cacheKey,handle);}Texture texture=handle.GetTexture();if(texture==null)throw new Exception("Missing Parallax texture: "+path);m.SetTexture(k,texture);});
   // Settings forced after the config: two-sided, full planet opacity, and One/Zero blending (no
   // blending). Cutout materials go to queue 2450, all others to 2000.
   m.EnableKeyword("TWO_SIDED");m.SetFloat("_PlanetOpacity",1);bool cutout=m.IsKeywordEnabled("ALPHA_CUTOFF");m.renderQueue=cutout?2450:2000;m.SetOverrideTag("RenderType",cutout?"TransparentCutout":"Opaque");m.SetInt("_SrcMode",(int)UnityEngine.Rendering.BlendMode.One);m.SetInt("_DstMode",(int)UnityEngine.Rendering.BlendMode.Zero);return m;}catch{UnityEngine.Object.Destroy(m);throw;}}
 /// <summary>
 /// An absent dictionary is skipped; keys must be strings.
 /// </summary>
 static void Set(object properties,string key,Action<string,object> setter){var dict=Native.Read(properties,key) as IDictionary;if(dict!=null)foreach(DictionaryEntry e in dict)setter((string)e.Key,e.Value);}
 /// <summary>
 /// The collections are cleared, so a second Dispose releases nothing again.
 /// </summary>
 public void Dispose(){foreach(AssetPart p in Parts)p.Dispose();Parts.Clear();foreach(TextureHandle h in textures.Values)h.Dispose();textures.Clear();}}}
