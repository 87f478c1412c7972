/*
 * Builds one ring's scatter profiles from RINGWORLD_PARALLAX_SCATTER config nodes. Every number is
 * clamped to a range, and nodes with a missing or repeated id or no sourceScatter are skipped.
 * Each profile later filters a sample by water depth and biome before deferring to
 * Placement.Weight for its mode. Salt is derived from the id, so placements repeat across runs.
 */
using System;using System.Collections.Generic;using System.Linq;using UnityEngine;using Ringworld.Core;
namespace Ringworld.Parallax{
sealed class Profile{
 internal string Id,Source,Mode,Ring;internal bool Tree;internal HashSet<string> Biomes;internal float Spacing,Chance,Range,MinElevation,MaxElevation,MinSlope,Size;internal int Salt;internal float MinDepth,MaxDepth;internal Resources Assets;
 /// <summary>
 /// A node applies when its ringId is "*" (also the default) or equals this ring.
 /// </summary>
 internal static List<Profile> Load(string ring){var list=new List<Profile>();var ids=new HashSet<string>();foreach(ConfigNode n in GameDatabase.Instance.GetConfigNodes("RINGWORLD_PARALLAX_SCATTER")){string id=n.GetValue("id"),scope=n.GetValue("ringId")??"*";if(scope!="*"&&scope!=ring)continue;
  // The id is reserved before sourceScatter is checked, so a node dropped for lacking a source
  // still makes later nodes with that id count as duplicates.
  if(string.IsNullOrEmpty(id)||!ids.Add(id)){Debug.LogError("[RingworldParallax] Missing/duplicate scatter ID: "+id);continue;}
  Profile p=new Profile{Id=id,Source=n.GetValue("sourceScatter"),Mode=n.GetValue("mode")??"dry",Ring=scope,Tree=n.GetValue("family")=="Trees",
   Spacing=Number(n,"spacing",16,1,256),Chance=Number(n,"chance",1,0,2),Range=Number(n,"range",1000,25,20000),MinElevation=Number(n,"minElevation",-1000000,-1000000,1000000),MaxElevation=Number(n,"maxElevation",1000000,-1000000,1000000),MinDepth=Number(n,"minWaterDepth",0,0,1000000),MaxDepth=Number(n,"maxWaterDepth",1000000,0,1000000),MinSlope=Number(n,"minimumUpDot",.65f,0,1),Size=Number(n,"scaleMultiplier",1,.01f,100)};
  // Biome names match Biome enum names case-insensitively; "*" admits all.
  string[] b=(n.GetValue("biomes")??"*").Split(',');p.Biomes=new HashSet<string>(b.Select(x=>x.Trim()),StringComparer.OrdinalIgnoreCase);p.Salt=StableStringHash(id);if(string.IsNullOrEmpty(p.Source))Debug.LogError("[RingworldParallax] Missing sourceScatter for "+id);else list.Add(p);}return list;}
 /// <summary>
 /// Dry samples have depth 0, so a MinDepth above 0 excludes all dry ground.
 /// </summary>
 internal float Weight(TerrainSample t,ClimateBlend e,double margin){double depth=t.Wet?t.WaterHeight-t.Height:0;if(depth<MinDepth||depth>MaxDepth)return 0;if(!Biomes.Contains("*")&&!Biomes.Contains(t.Biome.ToString()))return 0;return (float)Placement.Weight(Mode,t,e,margin);}
 /// <summary>
 /// Unparsable, NaN or infinite values fall back to the default, while others are clamped: spacing
 /// 500 becomes 256.
 /// </summary>
 static float Number(ConfigNode n,string key,float fallback,float min,float max){float v;return float.TryParse(n.GetValue(key),System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out v)&&!float.IsNaN(v)&&!float.IsInfinity(v)?Mathf.Clamp(v,min,max):fallback;}
 /// <summary>
 /// A fixed polynomial over the characters gives the same value every run, e.g. "ab" gives
 /// (17*31+97)*31+98 = 19442.
 /// </summary>
 static int StableStringHash(string s){unchecked{int h=17;foreach(char c in s)h=h*31+c;return h;}}}}
