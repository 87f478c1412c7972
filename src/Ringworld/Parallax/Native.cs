/*
 * Reads fields and properties by name through reflection, so the code can reach into Parallax
 * objects without compiling against them. Passing a Type reads static members instead of instance
 * ones. Scatters uses these helpers to walk the loader's scatter bodies and flatten every body's
 * scatters into one list.
 */
using System;using System.Collections;using System.Collections.Generic;
namespace Ringworld.Parallax{internal struct Candidate{internal UnityEngine.Vector4 PositionYaw,UpSeed,Normal,ScaleRadius,Tint;}
/// <summary>
/// A field wins over a property with the same name. A missing member, or a null object, yields null
/// rather than throwing.
/// </summary>
static class Native{internal static object Read(object o,string key){if(o==null)return null;Type t=o as Type??o.GetType();var flags=System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Static;var f=t.GetField(key,flags);if(f!=null)return f.GetValue(o is Type?null:o);var p=t.GetProperty(key,flags);return p==null?null:p.GetValue(o is Type?null:o,null);}
 /// <summary>
 /// The first loaded assembly that defines the name wins. Null is returned when none does.
 /// </summary>
 internal static Type Type(string name){foreach(var a in AppDomain.CurrentDomain.GetAssemblies()){var t=a.GetType(name,false);if(t!=null)return t;}return null;}
 /// <summary>
 /// Dictionaries yield their values, not key/value pairs. Null or non-enumerable input yields
 /// nothing.
 /// </summary>
 internal static IEnumerable<object> Values(object o){if(o is IDictionary d)foreach(object v in d.Values)yield return v;else if(o is IEnumerable e)foreach(object v in e)yield return v;}
 /// <summary>
 /// F converts any convertible value, so an int or bool becomes a float. V accepts only a boxed
 /// Vector3 and otherwise returns the fallback.
 /// </summary>
 internal static float F(object o,string k,float fallback){object v=Read(o,k);return v==null?fallback:Convert.ToSingle(v);}internal static UnityEngine.Vector3 V(object o,string k,UnityEngine.Vector3 fallback){object v=Read(o,k);return v is UnityEngine.Vector3 x?x:fallback;}internal static string S(object o,string k)=>Read(o,k) as string;
 /// <summary>
 /// If the loader type is absent, every read yields null and the result is simply empty.
 /// </summary>
 internal static List<object> Scatters(){var result=new List<object>();foreach(object body in Values(Read(Type("Parallax.ConfigLoader"),"parallaxScatterBodies")))result.AddRange(Values(Read(body,"scatters")));return result;}}}
