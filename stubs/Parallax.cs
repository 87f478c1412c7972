// Stand-in for the installed Parallax scatter add-on, which the bridge reads only by reflection: the bodies' scatters and the
// scatter shaders, with the fields the bridge reads. The host fills them.
using System.Collections.Generic;using UnityEngine;
namespace Parallax{
public static class ConfigLoader{public static readonly Dictionary<string,ScatterBody> parallaxScatterBodies=new Dictionary<string,ScatterBody>();}
public static class AssetBundleLoader{public static readonly Dictionary<string,Shader> parallaxScatterShaders=new Dictionary<string,Shader>();}
public sealed class ScatterBody{public readonly Dictionary<string,Scatter> scatters=new Dictionary<string,Scatter>();}
public sealed class Scatter{public string scatterName,modelPath;public Scatter parent;public DistributionParams distributionParams=new DistributionParams();public MaterialParams materialParams=new MaterialParams();}
public sealed class DistributionParams{public Vector3 minScale=Vector3.one,maxScale=Vector3.one;public float alignToTerrainNormal,coloredByTerrain,range=1000;public LodParams lod1=new LodParams(),lod2=new LodParams();}
public sealed class LodParams{public float range;public string modelPathOverride;public MaterialParams materialOverride=new MaterialParams();}
public sealed class MaterialParams{public string shader;public List<string> shaderKeywords=new List<string>();public ShaderProperties shaderProperties=new ShaderProperties();}
public sealed class ShaderProperties{public Dictionary<string,float> shaderFloats=new Dictionary<string,float>();public Dictionary<string,int> shaderInts=new Dictionary<string,int>();public Dictionary<string,Vector3> shaderVectors=new Dictionary<string,Vector3>();public Dictionary<string,Color> shaderColors=new Dictionary<string,Color>();public Dictionary<string,string> shaderTextures=new Dictionary<string,string>();}}
