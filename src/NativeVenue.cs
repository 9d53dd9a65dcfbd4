/*
 * Builds the 3D props and idle guests of one venue, picked by the Id string: a swinging door for
 * "pub", a rotor with 24 capsules and 48 door leaves for "wheel", and three glowing pads for
 * "party". Start is a coroutine that loads each part asynchronously, spawns guest figures and only
 * then sets Ready. After that, Update eases the pub door toward open or shut, re-places the wheel
 * from Angle and DoorOpen each frame, and sways the guests. Flash lights one party pad, and
 * OnDestroy frees the pad materials made in Start.
 */
using System.Collections; using System.Collections.Generic; using UnityEngine;
namespace Garrito.Universe {
public sealed class NativeVenue : MonoBehaviour {
 public string Id; public VisitorMotor Visitor; public float Angle; public float DoorOpen;
 public static Vector3 WheelCenter=new Vector3(14,42.2f,-80); public bool Ready {get;private set;}
 public Transform[] Capsules {get;private set;}
 readonly List<Transform> actors=new List<Transform>(); readonly List<Vector3> origins=new List<Vector3>();
 readonly List<Material> ownedMaterials=new List<Material>(); Transform rotor, door; Transform[,] cabinDoors; Renderer[] pads;
 /// <summary>
 /// Slots sit 2π/24 (15°) apart on a 37-unit circle in the XY plane. For example, angle 0, slot 0
 /// gives an offset of (0,-37,0), so the capsule is at (14,5.2,-80), the bottom of the wheel; slot
 /// 6 gives (-37,0,0).
 /// </summary>
 public static Vector3 CapsulePosition(float angle,int slot=0){float a=angle+slot*Mathf.PI*2/24;return WheelCenter+new Vector3(-Mathf.Sin(a)*37,-Mathf.Cos(a)*37,0);}
 /// <summary>
 /// The callback runs only if the asset loaded, so a caller's variable stays null on failure; the
 /// copy is parented under this venue with local coordinates kept.
 /// </summary>
 IEnumerator Part(string resource,System.Action<GameObject> done){var r=Resources.LoadAsync<GameObject>("Native/"+resource);yield return r;if(r.asset)done(Instantiate((GameObject)r.asset,transform,false));}
 IEnumerator Start(){
  if(Id=="pub")yield return Part("ride-pub-door",o=>{door=o.transform;door.localPosition=new Vector3(66.25f,.2f,-43.94f);});
  if(Id=="wheel"){
   yield return Part("ride-wheel-rotor",o=>{rotor=o.transform;rotor.localPosition=WheelCenter;});
   GameObject capsule=null,leaf=null;
   yield return Part("ride-wheel-capsule",o=>capsule=o);yield return Part("ride-wheel-door",o=>leaf=o);
   if(!rotor||!capsule||!leaf){Debug.LogError("GARRITO_WHEEL_PART_MISSING");yield break;}
   // Templates stay hidden until ApplyWheel has placed every copy, so nothing shows up at its
   // prefab position.
   capsule.SetActive(false);leaf.SetActive(false);
   Capsules=new Transform[24];cabinDoors=new Transform[24,2];
   // Slot 0 reuses the loaded template (capsule, and leaf for side 0) instead of cloning it;
   // yielding once per capsule spreads the 72 instantiations over frames.
   for(int i=0;i<24;i++){Capsules[i]=(i==0?capsule:Instantiate(capsule,transform,false)).transform;for(int side=0;side<2;side++)cabinDoors[i,side]=(i==0&&side==0?leaf:Instantiate(leaf,transform,false)).transform;yield return null;}
   ApplyWheel();foreach(var t in Capsules)t.gameObject.SetActive(true);foreach(var d in cabinDoors)d.gameObject.SetActive(true);
  }
  if(Id=="party"){
   pads=new Renderer[3];
   var mat=Resources.Load<Material>("PilotSurface");
   for(int i=0;i<3;i++){
    var pad=GameObject.CreatePrimitive(PrimitiveType.Cylinder);
    pad.name="Festival pulse "+i;pad.transform.SetParent(transform,false);pad.transform.localPosition=new Vector3(37.65f,.82f,-65.35f+i*2.45f);
    pad.transform.localScale=new Vector3(1.1f,.035f,1.1f);
    // The collider is disabled first because Destroy only takes effect at the end of the frame.
    var collider=pad.GetComponent<Collider>();collider.enabled=false;Destroy(collider);
    // Each pad gets its own material copy, tracked for OnDestroy; the emission keyword lets
    // Flash's _EmissionColor show.
    var instance=new Material(mat);instance.color=NativeCityActivities.Colors[i];instance.EnableKeyword("_EMISSION");ownedMaterials.Add(instance);
    pads[i]=pad.GetComponent<Renderer>();pads[i].sharedMaterial=instance;
   }
  }
  var humanA=Resources.LoadAsync<GameObject>("World/mark");yield return humanA;
  var humanB=Resources.LoadAsync<GameObject>("World/leya");yield return humanB;
  // Any Id other than "pub" or "wheel", including "party", uses the last set of spots.
  var positions=Id=="pub"?new[]{new Vector3(78,.25f,-36),new Vector3(76,.25f,-35),new Vector3(65,.26f,-56),new Vector3(59,.26f,-47)}:
   Id=="wheel"?new[]{new Vector3(20,.25f,-74),new Vector3(19,.25f,-75),new Vector3(20,.25f,-76),new Vector3(9,.25f,-74)}:
   new[]{new Vector3(31,.22f,-60),new Vector3(32,.22f,-62),new Vector3(30,.22f,-64),new Vector3(40,.69f,-62)};
  // On mobile only the first three spots are filled.
  for(int i=0;i<(NativeDevice.Mobile?3:positions.Length);i++){
   // Even indices use the "mark" asset and odd ones "leya"; a missing asset skips that spot, while
   // actors and origins still grow together and stay index-aligned.
   string archetype=i%2==0?"mark":"leya";var source=(GameObject)(i%2==0?humanA.asset:humanB.asset);
   if(!source)continue;
   var slot=new GameObject(Id+" visitor "+i).transform;slot.SetParent(transform,false);
   var walk=PilotWorld.CreateHuman(source,slot,"Guest",archetype).GetComponent<WalkAnimation>();walk.Speed=0f;
   slot.localPosition=positions[i];slot.localRotation=Quaternion.Euler(0,Id=="party"?90:(i%2==0?150:-30),0);
   actors.Add(slot);origins.Add(positions[i]);yield return null;
  }
  Ready=true;
 }
 void Update(){
  if(!Visitor)return;
  // The door turns to 100° when the visitor is within 6 units of a fixed point; the Slerp factor
  // of deltaTime×5 eases it there over several frames.
  if(door){bool near=Vector3.Distance(Visitor.transform.position,new Vector3(65,.2f,-43))<6;door.localRotation=Quaternion.Slerp(door.localRotation,Quaternion.Euler(0,near?100:0,0),Time.deltaTime*5);}
  if(Id=="wheel")ApplyWheel();
  for(int i=0;i<actors.Count;i++){
   float yaw=Id=="party"?90:(i%2==0?150:-30);
   // The yaw matches the one set in Start, plus a ±4° wobble; party guests also roll ±1.5°.
   actors[i].localRotation=Quaternion.Euler(0,yaw+Mathf.Sin(Time.time*.6f+i)*4,Id=="party"?Mathf.Sin(Time.time*2+i)*1.5f:0);
   actors[i].localPosition=origins[i]+Vector3.up*(.006f*Mathf.Sin(Time.time*1.4f+i));
  }
 }
 public void ApplyWheel(){
  if(!rotor||Capsules==null)return;
  // Angle is in radians, the same unit CapsulePosition takes, so it is converted only for the
  // Euler rotation.
  rotor.localRotation=Quaternion.Euler(0,0,-Angle*Mathf.Rad2Deg);
  for(int i=0;i<24;i++)if(Capsules[i]){
   // Capsules are reset to identity rotation each frame, so they stay upright while the rotor
   // turns.
   var p=CapsulePosition(Angle,i);Capsules[i].localPosition=p;Capsules[i].localRotation=Quaternion.identity;
   for(int side=0;side<2;side++)if(cabinDoors[i,side]){
    // Leaves sit 0.51 either side of the capsule centre; only capsule 0 slides them open, by
    // DoorOpen×0.98, e.g. DoorOpen 1 gives 1.49.
    float direction=side==0?-1:1;float offset=.51f+(i==0?DoorOpen:0)*.98f;
    cabinDoors[i,side].localPosition=p+new Vector3(direction*offset,0,1.96f);
   }
  }
 }
 /// <summary>
 /// The chosen pad glows at 3.5× its colour and the others dim to 0.15×; an index outside 0–2 dims
 /// all three.
 /// </summary>
 public void Flash(int index){if(pads==null)return;for(int i=0;i<3;i++)pads[i].sharedMaterial.SetColor("_EmissionColor",NativeCityActivities.Colors[i]*(i==index?3.5f:.15f));}
 void OnDestroy(){foreach(var m in ownedMaterials)if(m)Destroy(m);}
}}
