// Replacement for the KSPTextureLoader add-on, which is not on this machine: a handle's texture is made from the file
// GameData/<path> under the game root (none where the file is missing), linear as asked, and released by Dispose.
using System;using System.IO;using UnityEngine;
namespace KSPTextureLoader{
public enum TextureLoadHint{None,PreserveMipMaps}
public sealed class TextureLoadOptions{public bool Linear,Unreadable;public TextureLoadHint Hint;}
public class TextureHandle:IDisposable{protected Texture texture;public Texture GetTexture()=>texture;public void Dispose(){UnityEngine.Object.Destroy(texture);texture=null;}}
public sealed class TextureHandle<T>:TextureHandle where T:Texture{internal TextureHandle(T value){texture=value;}}
public static class TextureLoader{public static TextureHandle<T> LoadTexture<T>(string path,TextureLoadOptions options)where T:Texture,new()=>new TextureHandle<T>(File.Exists(Path.Combine(KSPUtil.ApplicationRootPath,"GameData",path))?new T{name=path,isDataSRGB=!options.Linear}:null);}}
