using System;using System.Collections.Generic;using System.IO;using System.Reflection;using NivenRingworld;using Ringworld.Parallax;using Xunit;
[assembly:CollectionBehavior(DisableTestParallelization=true)]
/// <summary>The game as the example's host plays it, with the player flown to along 1000 on the ring's middle line.</summary>
static class Game{
 internal static RingworldFlight Flight=>RingworldFlight.Instance;internal static Layer Layer=>Flight.provider.Current;internal static string Status=>Flight.provider.Status;
 internal static void Start(Action before=null){Host.Setup(Path.Combine(Path.GetTempPath(),"ringworld-tests"));before?.Invoke();Do("fly 1000 0 2","frames 1");}
 internal static void Do(params string[] commands){foreach(string c in commands)Host.Command(c,TextWriter.Null);}
 /// <summary>Runs frames until every planned patch is built.</summary>
 internal static void Settle(){do Host.Frame();while(!Status.EndsWith("/ 0 pending"));}
 /// <summary>Applies one setting in place, as the panel does, and runs a frame.</summary>
 internal static void Set(string key,string value){Flight.ApplyOptions(new ConfigNode{values={new(key,value)}},false);Host.Frame();}
 internal static Dictionary<string,Patch> Patches=>(Dictionary<string,Patch>)Private("patches");
 internal static Dictionary<Profile,GpuFamily> Families=>(Dictionary<Profile,GpuFamily>)Private("families");
 internal static object Private(string field)=>typeof(Layer).GetField(field,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(Layer);}
