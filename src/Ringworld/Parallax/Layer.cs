/*
 * Streams GPU-instanced scatter objects onto a rotating ring surface around the observer, using
 * installed Parallax scatter assets and a bundled compute shader. Update maps the observer to ring
 * coordinates, initializes lazily with a retry every two seconds, replans the set of patches
 * whenever the observer changes cell, and then advances the patch Build coroutines within a
 * per-frame millisecond budget. Each Build deterministically places seeded candidates, filters
 * them by terrain, climate, slope and overlap, and uploads them to a ComputeBuffer. Render runs
 * before each camera culls and has every profile's GpuFamily evaluate and draw its ready patches.
 * Contacts adds tree colliders near vessels, and any caught exception sets the faulted flag, which
 * stops further updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NivenRingworld;
using NivenRingworld.Extensions;
using Ringworld.Core;
using UnityEngine;
using Debug=UnityEngine.Debug;
namespace Ringworld.Parallax
{
    /// <summary>
    /// One layer per ring settings object. Patches are keyed by profile and cell, so each profile
    /// streams its own grid of cells over the same ring.
    /// </summary>
    internal sealed class Layer:IScatterLayer,IDisposable,IPhotoScatterLayer
    {
        private const double PatchSize=Placement.PatchSize;
        /// <summary>
        /// resident is the running total of candidates across built patches and must be adjusted
        /// whenever a built patch is removed. lastX = long.MinValue forces a replan on the next
        /// Update, and the lastDensity and lastRange values of -1 force the first comparison to
        /// fail.
        /// </summary>
        private readonly Settings settings;private readonly List<Profile> profiles;private readonly ParallaxProvider owner;private ComputeShader shader;private AssetBundle bundle;private bool initialized;private bool disposed;private bool faulted;private readonly Dictionary<string,Patch>patches=new Dictionary<string,Patch>();private readonly Dictionary<Profile,GpuFamily>families=new Dictionary<Profile,GpuFamily>();private readonly Queue<Patch>pending=new Queue<Patch>();private long lastX=long.MinValue,lastY;private int lastLimit;private float nextRetry,nextColliders;private DVec observer;private RingPoint point;private double lastRange=-1,lastDensity=-1;private int resident;private readonly List<Profile>treeProfiles;private readonly Collider[]overlaps=new Collider[16];internal int PatchCount=>patches.Count;internal int Resident=>resident;
        /// <summary>
        /// Render is hooked to every camera's pre-cull here and unhooked only in Dispose. Tree
        /// profiles are cached because OwnsTrees and Contacts check only those.
        /// </summary>
        internal Layer(Settings s,ParallaxProvider provider){settings=s;owner=provider;profiles=Profile.Load(s.RingId);treeProfiles=profiles.Where(p=>p.Tree).ToList();Camera.onPreCull+=Render;}
        /// <summary>
        /// Rendering and ownership both require a fully initialized, non-faulted layer, active ring
        /// flight outside map view, and non-zero density and stock scatter settings.
        /// </summary>
        internal bool Enabled=>!disposed&&!faulted&&initialized&&settings.ParallaxExtension&&settings.ParallaxDensity>0&&StockGraphics.Scatter>0&&RingworldFlight.Instance!=null&&RingworldFlight.Instance.Active&&!MapView.MapIsEnabled;
        internal IEnumerable<Profile>Profiles=>profiles;
        /// <summary>
        /// Initialize returns false until at least one profile has a GpuFamily. The bundle and
        /// shader are loaded once and reused on later retries.
        /// </summary>
        private bool Initialize()
        {
            var installed=Native.Scatters();
            if(installed.Count==0){owner.Message="Waiting for installed Parallax Continued scatter configs/shaders.";return false;}
            try
            {
                if(bundle==null)bundle=AssetBundle.LoadFromFile(Path.Combine(KSPUtil.ApplicationRootPath,"GameData/RingworldParallax/Assets/ringworldparallax"));
                var sharedShader=bundle==null?null:bundle.LoadAsset<ComputeShader>("Assets/Shaders/RingScatter.compute");
                // A missing asset or an unsupported GPU throws, so the catch below marks the layer
                // faulted permanently rather than letting it retry.
                if(sharedShader==null||!SystemInfo.supportsComputeShaders||!SystemInfo.supportsInstancing)throw new Exception("Bridge compute bundle or GPU capability unavailable.");
                if(shader==null)shader=UnityEngine.Object.Instantiate(sharedShader);
                foreach(var p in profiles)
                {
                    var scatter=installed.FirstOrDefault(x=>Native.S(x,"scatterName")==p.Source);
                    if(scatter==null){owner.Message="Missing scatter "+p.Source+"; enable native fallback if needed.";Debug.LogWarning("[RingworldParallax] "+owner.Message);continue;}
                    // Per-object capacity is split evenly over three slots per profile. For
                    // example, 60000 max objects and 5 profiles give 60000/15 = 4000 per family,
                    // with a minimum of 1. A profile that fails here releases its partial assets
                    // and stays out of families.
                    try{p.Assets=new Resources(scatter,installed);families[p]=new GpuFamily(p,shader,Math.Max(1,settings.ParallaxMaxObjects/Math.Max(1,profiles.Count*3)));}catch(Exception error){p.Assets?.Dispose();p.Assets=null;Debug.LogError("[RingworldParallax] "+p.Id+" unavailable: "+error.Message);}
                }
                // Recording lastLimit here prevents Update from rebuilding the families it just
                // created.
                initialized=families.Count>0;lastLimit=settings.ParallaxMaxObjects;
                owner.Message=initialized?"Active: "+families.Count+" biome scatter families, installed Parallax materials.":"No usable Parallax assets; enable native fallback if needed.";
                Debug.Log("[RingworldParallax] "+owner.Message);
                return initialized;
            }
            catch(Exception error){Fail(error);return false;}
        }
        /// <summary>
        /// Fail disables the layer permanently, because Update returns early once faulted is set
        /// and Enabled turns false.
        /// </summary>
        private void Fail(Exception e)
        {
            faulted=true;owner.Message="Bridge unavailable; enable native fallback: "+e.Message;Debug.LogError("[RingworldParallax] "+e);
            ClearPatches();
        }
        /// <summary>
        /// Expected once per frame. The observer and its ring point are refreshed even when the
        /// layer is disabled, so OwnsTrees and ObserverMatches always see the latest position.
        /// </summary>
        public void Update(DVec cameraObserver)
        {
            if(disposed||faulted)return;
            observer=cameraObserver;point=settings.Geometry.Coordinates(observer);
            // Turning scatter off drops all patches. ClearPatches resets lastX, so turning it back
            // on triggers a full replan.
            if(!settings.ParallaxExtension||settings.ParallaxDensity<=0||StockGraphics.Scatter<=0){ClearPatches();return;}
            if(!initialized)
            {
                // Initialization is throttled to one attempt every two unscaled seconds while
                // configs or shaders are still missing.
                if(Time.unscaledTime<nextRetry)return;
                nextRetry=Time.unscaledTime+2;
                if(!Initialize())return;
            }
            try
            {
                // A density or object-limit change invalidates every built candidate, because both
                // affect how many objects are placed.
                if(lastDensity!=settings.ParallaxDensity||lastLimit!=settings.ParallaxMaxObjects){ClearPatches();lastDensity=settings.ParallaxDensity;}
                // The limit also sets GpuFamily capacity, so families are recreated with the same
                // split formula as in Initialize.
                if(lastLimit!=settings.ParallaxMaxObjects)
                {
                    foreach(var family in families.Values)family.Dispose();families.Clear();
                    foreach(var p in profiles)if(p.Assets!=null)families[p]=new GpuFamily(p,shader,Math.Max(1,settings.ParallaxMaxObjects/Math.Max(1,profiles.Count*3)));
                    lastLimit=settings.ParallaxMaxObjects;
                }
                long count=Placement.AlongCells(settings.Geometry.P.Circumference);double width=settings.Geometry.P.Circumference/count;
                // Along cells divide the circumference evenly, so width is slightly off 256 m;
                // across cells are fixed at 256 m (PatchSize).
                long x=(long)Math.Floor(point.Along/width),y=(long)Math.Floor(point.Across/PatchSize);
                // Replanning happens only when the observer crosses into another cell or the range
                // setting changes. Otherwise queued builds simply keep progressing.
                if(x!=lastX||y!=lastY||lastRange!=settings.ParallaxRange){Plan(x,y,count,width);lastX=x;lastY=y;lastRange=settings.ParallaxRange;}
                // Photo capture gets a budget of at least 4 ms so patches finish sooner. The guard
                // caps work at 128 coroutine steps per frame, even if each step is cheap.
                double budget=PhotoActive?Math.Max(4,settings.ParallaxBudget):settings.ParallaxBudget;var sw=Stopwatch.StartNew();int guard=0;
                while(pending.Count>0&&sw.Elapsed.TotalMilliseconds<budget&&guard++<128)
                {
                    var patch=pending.Peek();if(patch.Retired){pending.Dequeue();continue;}
                    // Only the head of the queue is advanced, so patches build one at a time in
                    // the nearest-first order set by Plan.
                    if(!patch.Work.MoveNext()){pending.Dequeue();(patch.Work as IDisposable)?.Dispose();patch.Work=null;}
                }
                // Collider upkeep runs at most every 0.3 s and is skipped during photo mode.
                if(!PhotoActive&&Time.unscaledTime>=nextColliders){nextColliders=Time.unscaledTime+0.3f;Contacts();}
                owner.Message="Parallax: "+families.Count+" families / "+patches.Count+" patches / "+resident+" candidates / "+pending.Count+" pending";
            }
            catch(Exception e){Fail(e);}
        }
        private static string Key(Profile profile,long x,long y)=>profile.Id+":"+x+":"+y;
        private bool PhotoActive=>RingworldFlight.Instance?.visuals?.PhotoActive==true;
        /// <summary>
        /// Plan computes the wanted cell keys for each profile's own range, releases patches no
        /// longer wanted, and queues new ones sorted nearest first. Existing patches are kept as
        /// they are.
        /// </summary>
        private void Plan(long x,long y,long count,double width)
        {
            var wanted=new HashSet<string>();var added=new List<Patch>();
            foreach(var profile in families.Keys)
            {
                // The cell radius covers the range plus one patch. For example, a range of 1000
                // gives ceil(1256/256) = 5, so an 11 by 11 block of cells.
                double range=Range(profile);int radius=(int)Math.Ceiling((range+PatchSize)/PatchSize);
                for(int yy=-radius;yy<=radius;yy++)for(int xx=-radius;xx<=radius;xx++)
                {
                    // Along indices wrap around the circumference, while across indices do not
                    // wrap because the ring has edges.
                    long px=Placement.WrapCell(x+xx,count),py=y+yy;double along=px*width,across=py*PatchSize;
                    // Cells lying entirely beyond either edge of the ring's width are skipped.
                    if(across>=settings.Geometry.P.Width/2||across+PatchSize<=-settings.Geometry.P.Width/2)continue;
                    double da=settings.Geometry.AlongDistance(along+width/2,point.Along),db=across+PatchSize/2-point.Across;
                    // Squared distance from the observer to the cell centre is tested against the
                    // range plus a 400 m margin.
                    if(da*da+db*db>(range+400)*(range+400))continue;
                    string key=Key(profile,px,py);wanted.Add(key);
                    if(!patches.ContainsKey(key))added.Add(new Patch{X=px,Y=py,Profile=profile,Along=along,Across=across,Width=width});
                }
            }
            // Removed patches subtract their candidate counts from resident before disposal,
            // keeping the global candidate cap accurate.
            foreach(var k in patches.Keys.ToArray())if(!wanted.Contains(k)){var p=patches[k];resident-=p.Candidates==null?0:p.Candidates.Length;p.Dispose();patches.Remove(k);}
            added.Sort((a,b)=>Distance(a).CompareTo(Distance(b)));
            // Patch count is limited to max objects / 64, clamped to the range 128 to 4096. For
            // example, 60000 gives 937.
            int patchCapacity=Math.Min(4096,Math.Max(128,settings.ParallaxMaxObjects/64));
            foreach(var p in added){if(patches.Count>=patchCapacity)break;patches.Add(Key(p.Profile,p.X,p.Y),p);p.Work=Build(p);pending.Enqueue(p);}
        }
        private double Distance(Patch p){double da=settings.Geometry.AlongDistance(p.Along+p.Width*.5,point.Along),db=p.Across+PatchSize/2-point.Across;return da*da+db*db;}
        private double Range(Profile p){return p.Tree?settings.ParallaxRange:Math.Min(p.Range,settings.ParallaxRange);}
        /// <summary>
        /// Build runs as a coroutine driven by Update. It places jittered points on a grid with the
        /// profile's spacing, and every random choice comes from Placement.Unit on cell indices,
        /// seed and salt, so the same patch always rebuilds identically.
        /// </summary>
        private IEnumerator Build(Patch p)
        {
            // Orientation and anchor are captured at build time. Candidates are stored relative to
            // the anchor, and Matrix later rotates them by however far the ring has turned since
            // then.
            p.Phase=settings.Geometry.OrientationRadians;p.Anchor=settings.Geometry.Position(p.Along,p.Across,0);
            var frozen=new RingGeometry(settings.Geometry.P){Basis=settings.Geometry.Basis,OrientationRadians=p.Phase};
            var output=new List<Candidate>();
            // A profile spacing of 10 across a 256 m patch gives ceil(25.6) = 26 sub-cells.
            int nx=Math.Max(1,(int)Math.Ceiling(p.Width/p.Profile.Spacing)),ny=Math.Max(1,(int)Math.Ceiling(PatchSize/p.Profile.Spacing));
            double sx=p.Width/nx,sy=PatchSize/ny;var terrain=settings.Terrain;var flight=RingworldFlight.Instance;
            for(int iy=0;iy<ny;iy++)
            {
                for(int ix=0;ix<nx;ix++)
                {
                    // Yielding every 8 columns and after each row lets Update's time budget
                    // interrupt long patches.
                    if(ix>0&&ix%8==0)yield return null;
                    long cellX=p.X*nx+ix,cellY=p.Y*ny+iy;
                    // The jitter keeps each point within the middle 80 percent of its sub-cell,
                    // using 0.1 plus 0.8 times a unit value. Salts +1 to +4 give independent
                    // values for across, density, yaw and seed.
                    double along=p.Along+(ix+.1+.8*Placement.Unit(cellX,cellY,frozen.P.Seed,p.Profile.Salt))*sx;
                    double across=p.Across+(iy+.1+.8*Placement.Unit(cellX,cellY,frozen.P.Seed,p.Profile.Salt+1))*sy;
                    // Points within 2 m of either ring edge are dropped.
                    if(Math.Abs(across)>frozen.P.Width/2-2)continue;
                    var sample=terrain.Sample(along,across);
                    if(sample.Height<p.Profile.MinElevation||sample.Height>p.Profile.MaxElevation)continue;
                    var climate=Ecology.Sample(terrain,along,across);
                    var forest=BiomePresentation.ForestMargin(terrain,along,across);
                    float density=p.Profile.Weight(sample,climate,forest)*p.Profile.Chance*(float)settings.ParallaxDensity*StockGraphics.Scatter;
                    // The density product acts as an acceptance probability. A density of 0.3
                    // keeps roughly 30 percent of sub-cells, and a density of 1 or more keeps all
                    // of them.
                    if(Placement.Unit(cellX,cellY,frozen.P.Seed,p.Profile.Salt+2)>density)continue;
                    // Oak and pine forest profiles split the area by a large-scale noise field, so
                    // each spot gets only one of the two.
                    if(p.Profile.Tree&&p.Profile.Mode=="forest"&&(p.Profile.Source.EndsWith("OakTree")||p.Profile.Source.EndsWith("PineTree")))
                    {
                        bool pine=terrain.Noise(along,across,18000,601)>.5;
                        if(p.Profile.Source.EndsWith("PineTree")!=pine)continue;
                    }
                    double floor=flight==null?sample.Height:flight.ScatterFloor(along,across);
                    DVec world=frozen.Position(along,across,floor);DVec up=frozen.Up(world);
                    // Slope is estimated by central differences 4 m either side along and across,
                    // using the same floor source as the placed point.
                    var slopeAlong=(frozen.Position(along+4,across,flight==null?terrain.Sample(along+4,across).Height:flight.ScatterFloor(along+4,across))-frozen.Position(along-4,across,flight==null?terrain.Sample(along-4,across).Height:flight.ScatterFloor(along-4,across))).Unit;
                    var slopeSide=(frozen.Position(along,across+4,flight==null?terrain.Sample(along,across+4).Height:flight.ScatterFloor(along,across+4))-frozen.Position(along,across-4,flight==null?terrain.Sample(along,across-4).Height:flight.ScatterFloor(along,across-4))).Unit;
                    // The cross product is flipped if needed to face the local up, so the dot
                    // product is a cosine that can be compared with MinSlope.
                    var slopeUp=DVec.Cross(slopeSide,slopeAlong).Unit;if(DVec.Dot(slopeUp,up)<0)slopeUp=-slopeUp;
                    if(DVec.Dot(slopeUp,up)<p.Profile.MinSlope)continue;
                    // The same unit value sets both yaw and the position between the minimum and
                    // maximum scale.
                    float yaw=(float)Placement.Unit(cellX,cellY,frozen.P.Seed,p.Profile.Salt+3);
                    Vector3 scale=Vector3.Lerp(p.Profile.Assets.MinScale,p.Profile.Assets.MaxScale,yaw)*p.Profile.Size;
                    if(p.Profile.Mode=="rubble")
                    {
                        // Rubble is rejected if a sphere sized to the scaled asset radius, lifted
                        // above the ground, overlaps an existing collider.
                        var clearance=Math.Max(.15f,p.Profile.Assets.Radius*Math.Max(scale.x,Math.Max(scale.y,scale.z)));
                        if(UnityEngine.Physics.OverlapSphereNonAlloc((Vector3)(settings.Center+ConvertVector.Ksp(settings.Geometry.Position(along,across,floor)))+ConvertVector.Unity(up)*(clearance+.25f),clearance,overlaps,32769,QueryTriggerInteraction.Ignore)>0)continue;
                    }
                    var sp=ConvertVector.Unity(world-p.Anchor);var su=ConvertVector.Unity(up);var ss=ConvertVector.Unity(slopeUp);
                    var tint=p.Profile.Assets.ColoredByTerrain?TerrainTint.Color(sample):Color.white;
                    output.Add(new Candidate{PositionYaw=new Vector4(sp.x,sp.y,sp.z,yaw*Mathf.PI*2),UpSeed=new Vector4(su.x,su.y,su.z,(float)Placement.Unit(cellX,cellY,frozen.P.Seed,p.Profile.Salt+4)),Normal=new Vector4(ss.x,ss.y,ss.z,0),ScaleRadius=new Vector4(scale.x,scale.y,scale.z,p.Profile.Assets.Radius*Math.Max(scale.x,Math.Max(scale.y,scale.z))),Tint=tint});
                    // The total candidate count is capped at four times the max objects. Hitting
                    // the cap ends the row here and the whole patch at the row check below.
                    if(resident+output.Count>=settings.ParallaxMaxObjects*4)break;
                }
                yield return null;
                if(resident+output.Count>=settings.ParallaxMaxObjects*4)break;
            }
            // A patch marked retired while it was building gets no buffer and adds nothing to
            // resident.
            if(p.Retired)yield break;
            p.Candidates=output.ToArray();
            // The compute buffer uses an 80-byte stride per candidate. An empty patch keeps a null
            // Input, and Render skips such patches.
            if(output.Count>0){p.Input=new ComputeBuffer(output.Count,80);p.Input.SetData(p.Candidates);}
            resident+=output.Count;p.Ready=true;p.Born=Time.unscaledTime;
        }
        /// <summary>
        /// Matrix turns anchor-relative candidate positions into world space, rotating both
        /// position and orientation by the ring's orientation change since Build.
        /// </summary>
        internal Matrix4x4 Matrix(Patch p){double delta=settings.Geometry.OrientationRadians-p.Phase;return Matrix4x4.TRS(settings.Center+ConvertVector.Ksp(settings.Geometry.RotateAroundAxis(p.Anchor,delta)),settings.AxisRotation(delta),Vector3.one);}
        internal bool TreePatchOwned(Patch patch)=>OwnsTrees(patch.Along,patch.Across,patch.Width);
        /// <summary>
        /// OwnsTrees reports whether built Parallax tree patches fully cover the given area. A size
        /// of 0 means the single cell that contains the point.
        /// </summary>
        public bool OwnsTrees(double a,double b,double size)
        {
            if(!Enabled||treeProfiles.Count==0||treeProfiles.Any(p=>p.Assets==null))return false;
            var camera=FlightCamera.fetch?.mainCamera;
            // Ownership is refused when the main camera is farther than the scatter range from the
            // observer.
            if(camera!=null&&Vector3.Distance(camera.transform.position,settings.Center+ConvertVector.Ksp(observer))>settings.ParallaxRange)return false;
            long count=Placement.AlongCells(settings.Geometry.P.Circumference);double cell=settings.Geometry.P.Circumference/count;
            if(size==0){a=Math.Floor(a/cell)*cell;b=Math.Floor(b/PatchSize)*PatchSize;size=cell;}
            // Adding 0.71 of the size to each axis distance pads the centre distance by slightly
            // more than half the square's diagonal, and the area must lie within 85 percent of the
            // range.
            double dx=Math.Abs(settings.Geometry.AlongDistance(a+size*.5,point.Along))+size*.71,dy=Math.Abs(b+size*.5-point.Across)+size*.71;
            if(Math.Sqrt(dx*dx+dy*dy)>settings.ParallaxRange*.85)return false;
            // Subtracting 0.001 keeps an area that ends exactly on a cell boundary from spilling
            // into the next cell.
            long xa=(long)Math.Floor(a/cell),xb=(long)Math.Floor((a+Math.Max(0,size-.001))/cell);
            long ya=(long)Math.Floor(b/PatchSize),yb=(long)Math.Floor((b+Math.Max(0,size-.001))/PatchSize);
            foreach(var profile in treeProfiles)
                for(long y=ya;y<=yb;y++)for(long x=xa;x<=xb;x++)
                {
                    Patch patch;
                    // Ownership requires every tree profile to have a ready patch in every covered
                    // cell. One missing or unfinished patch fails the whole query.
                    if(!patches.TryGetValue(Key(profile,Placement.WrapCell(x,count),y),out patch)||!patch.Ready)return false;
                }
            return true;
        }
        /// <summary>
        /// Render runs for every camera through Camera.onPreCull, so the filters below do the real
        /// selection.
        /// </summary>
        private void Render(Camera camera)
        {
            if(!Enabled||camera==null||camera==PlanetariumCamera.Camera||!HighLogic.LoadedSceneIsFlight)return;
            var flight=RingworldFlight.Instance;if(flight==null||flight.Settings!=settings)return;
            // Only the main flight camera and cameras whose name contains "Ringworld photo" draw
            // scatter.
            if(camera!=FlightCamera.fetch?.mainCamera&&camera.name.IndexOf("Ringworld photo",StringComparison.OrdinalIgnoreCase)<0)return;
            try
            {
                // The draw bounds form a cube centred on the observer, twice the range plus 1024 m
                // wide. For example, a range of 2000 gives 5024 m.
                Vector3d centre=settings.Center+ConvertVector.Ksp(observer);var bounds=new Bounds(centre,Vector3.one*(float)(settings.ParallaxRange*2+1024));
                foreach(var family in families.Values)
                {
                    family.Begin(camera);
                    foreach(var patch in patches.Values)
                        if(patch.Profile==family.Profile&&patch.Ready&&patch.Input!=null)
                        {
                            // With native fallback enabled, tree patches this layer does not own
                            // are not drawn.
                            if(patch.Profile.Tree&&settings.ParallaxNativeFallback&&!TreePatchOwned(patch))continue;
                            // New patches fade in over 0.75 s, so 0.3 s after Born the factor is
                            // 0.4. Photo mode and fallback trees use full opacity at once.
                            family.Evaluate(patch.Input,patch.Candidates.Length,Matrix(patch),(float)Range(patch.Profile),PhotoActive||patch.Profile.Tree&&settings.ParallaxNativeFallback?1:Mathf.Clamp01((Time.unscaledTime-patch.Born)/.75f));
                        }
                    family.Draw(camera,bounds,settings.ForestQuality>0&&QualitySettings.shadows!=ShadowQuality.Disable);
                }
                if(flight.visuals!=null&&flight.visuals.CapturingPhoto)PhotoCaptureDraws++;
            }
            catch(Exception e){Fail(e);}
        }
        /// <summary>
        /// Contacts keeps tree capsule colliders active only for candidates between 18 and 80 m
        /// from a loaded vessel owned by the ring flight.
        /// </summary>
        private void Contacts()
        {
            var flight=RingworldFlight.Instance;if(flight==null)return;
            var vessels=FlightGlobals.VesselsLoaded.Where(v=>v!=null&&flight.Owns(v)).Select(v=>v.transform.position).ToArray();
            int startedCreations=0;
            foreach(var patch in patches.Values)
            {
                if(!patch.Ready||!patch.Profile.Tree)continue;
                bool wanted=Enabled&&settings.ParallaxColliders&&TreePatchOwned(patch);
                if(patch.ColliderRoot!=null)patch.ColliderRoot.SetActive(wanted);
                // Patches beyond 600 m that have no colliders yet are skipped. Patches that
                // already have colliders are still processed so those can be switched off.
                if(!wanted||Distance(patch)>600*600&&patch.Colliders.Count==0)continue;
                if(patch.ColliderRoot==null){patch.ColliderRoot=new GameObject("Parallax ring tree contacts");patch.ColliderRoot.layer=15;}
                // The collider root follows the same transform as the rendered patch, so local
                // positions match candidate positions.
                var matrix=Matrix(patch);patch.ColliderRoot.transform.position=matrix.GetColumn(3);patch.ColliderRoot.transform.rotation=settings.AxisRotation(settings.Geometry.OrientationRadians-patch.Phase);
                for(int i=0;i<patch.Candidates.Length;i++)
                {
                    var c=patch.Candidates[i];
                    var world=matrix.MultiplyPoint3x4(c.PositionYaw);
                    bool near=vessels.Any(v=>(v-world).sqrMagnitude<80*80&&(v-world).sqrMagnitude>18*18);
                    Collider existing;
                    if(patch.Colliders.TryGetValue(i,out existing))existing.enabled=near;
                    else if(near&&startedCreations++<128)
                    {
                        var trunk=new GameObject("Ringworld tree trunk") { layer=15 };
                        trunk.transform.SetParent(patch.ColliderRoot.transform,false);trunk.transform.localPosition=c.PositionYaw;
                        trunk.transform.localRotation=Quaternion.FromToRotation(Vector3.up,c.UpSeed);
                        // Capsule height is 65 percent of the scaled asset height, and the radius
                        // is capped at 0.7. The centre is raised so the capsule rests on the
                        // ground point.
                        var capsule=trunk.AddComponent<CapsuleCollider>();capsule.height=patch.Profile.Assets.Height*c.ScaleRadius.y*.65f;capsule.radius=Math.Min(.7f,patch.Profile.Assets.Radius*c.ScaleRadius.x*.07f);capsule.center=Vector3.up*capsule.height*.5f;
                        patch.Colliders.Add(i,capsule);
                    }
                }
            }
        }
        /// <summary>
        /// Reposition realigns collider roots to the ring's current orientation without rebuilding
        /// the colliders.
        /// </summary>
        public void Reposition()
        {
            if(disposed)return;
            foreach(var p in patches.Values)
                if(p.ColliderRoot!=null)
                {
                    var matrix=Matrix(p);
                    p.ColliderRoot.transform.position=matrix.GetColumn(3);
                    p.ColliderRoot.transform.rotation=settings.AxisRotation(settings.Geometry.OrientationRadians-p.Phase);
                }
        }
        /// <summary>
        /// ClearPatches resets lastX so the next Update replans, and zeroes resident to match the
        /// emptied dictionary.
        /// </summary>
        private void ClearPatches(){foreach(var p in patches.Values)p.Dispose();patches.Clear();pending.Clear();resident=0;lastX=long.MinValue;}
        public void Dispose()
        {
            // Dispose runs only once. Families and shared assets are released after the patches,
            // and the owner's Current is cleared only if it still points to this layer.
            if(disposed)return;disposed=true;Camera.onPreCull-=Render;ClearPatches();foreach(var family in families.Values)family.Dispose();families.Clear();
            foreach(var p in profiles)p.Assets?.Dispose();if(shader!=null)UnityEngine.Object.Destroy(shader);if(bundle!=null)bundle.Unload(false);if(owner.Current==this)owner.Current=null;
        }
        /// <summary>
        /// A photo counts as ready once nothing is queued, or at once when the layer is disabled.
        /// </summary>
        public bool PhotoReady=>!Enabled||pending.Count==0;
        internal int PhotoCaptureDraws{get;private set;}
        /// <summary>
        /// True when the stored observer point lies within 0.1 of the chart point in both
        /// directions, with along measured by wrapped distance.
        /// </summary>
        internal bool ObserverMatches(RingPoint chart)=>Math.Abs(settings.Geometry.AlongDistance(point.Along,chart.Along))<.1&&Math.Abs(point.Across-chart.Across)<.1;
        internal int[]Counts(){var values=new int[3];foreach(var family in families.Values){var c=family.LastCounts();for(int i=0;i<3;i++)values[i]+=c[i];}return values;}
        internal int CandidatesFor(string id)=>patches.Values.Where(p=>p.Profile.Id==id&&p.Ready&&p.Candidates!=null).Sum(p=>p.Candidates.Length);
        internal int[]CountsFor(string id){var family=families.Values.FirstOrDefault(x=>x.Profile.Id==id);return family==null?new int[3]:family.LastCounts();}
        /// <summary>
        /// Reports whether any built candidate of the profile has a tint channel below 0.99,
        /// meaning some terrain colour was applied.
        /// </summary>
        internal bool HasTerrainTint(string id)=>patches.Values.Where(p=>p.Profile.Id==id&&p.Ready&&p.Candidates!=null).SelectMany(p=>p.Candidates).Any(c=>c.Tint.x<.99f||c.Tint.y<.99f||c.Tint.z<.99f);
    }
}
