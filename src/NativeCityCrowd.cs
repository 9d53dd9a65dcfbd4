/*
 * Simulates up to 300 walkers that move along a navigation graph, and draws them with instanced
 * meshes grouped by 6 models and 3 detail levels. Start loads the assets and the map, spawns every
 * walker spread apart across zones, and then sets Ready. Update advances the walkers in fixed 0.05
 * s ticks, at most three per frame, and renders for the visitor's camera. Simulate buckets the
 * walkers into a 2-unit grid each tick and blocks moves that would crowd a neighbour. Render culls
 * the walkers, picks a detail level from distance and nearness rank, and fills the per-batch
 * arrays. Only the first Population walkers are simulated or drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Garrito.Universe{
/// <summary>CPU-controlled agents displayed with limited GPU batches</summary>
[DefaultExecutionOrder(250)]
public sealed class NativeCityCrowd:MonoBehaviour{
public const int Capacity=300;public NativeCity City;public bool Ready{get;private set;}public string Error{get;private set;}
public int Population{get;private set;}public int Visible{get;private set;}public int Near{get;private set;}public int Medium{get;private set;}public int Far{get;private set;}
public int Batches{get;private set;}public int Triangles{get;private set;}
public bool PanelOpen{get{return hud&&hud.PanelOpen;}}public bool Benchmarking{get{return hud&&hud.Benchmarking;}}
public static readonly int[]Counts={0,50,100,200,300};
/// <summary>
/// Any count outside Counts becomes 200. Setting sortClock to 0 forces a fresh distance sort on the
/// next Render.
/// </summary>
public void SetPopulation(int count,bool save=true){Population=Array.IndexOf(Counts,count)>=0?count:200;if(save){PlayerPrefs.SetInt("garrito.crowd.count.v1",Population);PlayerPrefs.Save();}sortClock=0;}
NativeCrowdAsset[]assets=new NativeCrowdAsset[6];Walker[]agents=new Walker[Capacity];Batch[,]batches=new Batch[6,3];readonly Plane[]planes=new Plane[6];
/// <summary>
/// heads holds the first walker in each cell of the 160×180 grid, or -1 for an empty cell, and next
/// chains the rest. ranks is each walker's place in the most recent distance sort.
/// </summary>
readonly int[]heads=new int[160*180];readonly int[]next=new int[Capacity];readonly float[]distances=new float[Capacity];readonly int[]order=new int[Capacity];readonly int[]ranks=new int[Capacity];
System.Random random=new System.Random(177);CrowdMap map;float accumulator,sortClock;bool focused=true;NativeCrowdHud hud;IComparer<int>comparer;
/// <summary>
/// node is the last node reached and target the one being walked to. distance accumulates the path
/// walked and drives the animation frame.
/// </summary>
public sealed class Walker{public Vector3 position,previous;public int node,target,model;public float yaw,distance,speed,scale,phase,stuck;}
/// <summary>
/// Every array is sized to Capacity, so one batch can hold the whole crowd.
/// </summary>
sealed class Batch{public int count;public Matrix4x4[]matrices=new Matrix4x4[Capacity];public Vector4[]frames=new Vector4[Capacity];public readonly MaterialPropertyBlock block=new MaterialPropertyBlock();}
public Walker GetWalker(int i){return agents[i];}
public CrowdMap Navigation{get{return map;}}
IEnumerator Start(){
 hud=gameObject.AddComponent<NativeCrowdHud>();hud.Crowd=this;
 if(!SystemInfo.supportsInstancing||!SystemInfo.SupportsTextureFormat(TextureFormat.RGBAHalf)){Error="GPU-режим толпы недоступен на этом устройстве";yield break;}
 for(int i=0;i<6;i++){var request=Resources.LoadAsync<NativeCrowdAsset>("Crowd/"+NativeAvatar.Models[i]);yield return request;
  // A missing asset aborts Start with Error set, and Ready stays false.
  assets[i]=request.asset as NativeCrowdAsset; if(!assets[i]){Error="Не удалось загрузить жителей";yield break;}for(int l=0;l<3;l++)batches[i,l]=new Batch();}
 var text=Resources.Load<TextAsset>("Crowd/navigation");if(!text){Error="Нет маршрутов жителей";yield break;}
 map=JsonUtility.FromJson<CrowdMap>(text.text);
 var zones=new Dictionary<string,List<int>>();
 // Only nodes that have edges become spawn candidates, grouped by their zone.
 for(int i=0;i<map.nodes.Length;i++){var n=map.nodes[i];if(n.edges.Length==0)continue;List<int> list;if(!zones.TryGetValue(n.zone,out list))zones[n.zone]=list=new List<int>();list.Add(i);}
 // The weights add up to 300, which equals Capacity.
 string[]order=new[]{"boulevard","shops","business","homes","campus","culture","waterfront","food","pub","vip"};int[]weights={42,36,32,26,34,26,40,40,18,6};
 var all=new List<int>();foreach(var list in zones.Values)all.AddRange(list);
 // Because 137 and 300 share no factor, slot runs through every value 0–299 once, so each zone
 // gets exactly its weight in walkers. For example, i=1 gives slot 137, which subtracts 42, 36, 32
 // and 26 and leaves 1, so zone 4 is "campus".
 for(int i=0;i<Capacity;i++){int slot=i*137%Capacity;int zone=0;while(zone<9&&slot>=weights[zone]){slot-=weights[zone];zone++;}
  var pool=zones.TryGetValue(order[zone],out var nodes)?nodes:all;int start=pool[random.Next(pool.Count)];
  // spread spawns so actors do not start on top of each other
  float best=-1; for(int sample=0;sample<24;sample++){int candidate=pool[random.Next(pool.Count)];float minimum=10000;
   for(int used=0;used<i;used++)minimum=Mathf.Min(minimum,(agents[used].position-map.nodes[candidate].Position).sqrMagnitude);
   if(minimum>best){best=minimum;start=candidate;}if(best>2.25f)break;}
  // model cycles through the 6 assets; speed falls in 0.8–1.3 and scale in 0.96–1.04.
  var actor=new Walker{node=start,target=-1,position=map.nodes[start].Position,previous=map.nodes[start].Position,model=i%6,speed=.8f+(float)random.NextDouble()*.5f,scale=.96f+(float)random.NextDouble()*.08f,phase=(float)random.NextDouble()};
  agents[i]=actor;ChooseTarget(actor);this.order[i]=i;}
 comparer=Comparer<int>.Create((a,b)=>distances[a].CompareTo(distances[b]));
 Ready=true;SetPopulation(PlayerPrefs.GetInt("garrito.crowd.count.v1",200),false);
}
void ChooseTarget(Walker walker){
 // -100 is below any possible score (the lowest is about -1.8), so the first edge always replaces
 // it.
 var node=map.nodes[walker.node];float best=-100;int choice=node.edges[0];
 var forward=Quaternion.Euler(0,walker.yaw,0)*Vector3.forward;
 foreach(int edge in node.edges){
  // Forward-facing edges score higher, with random noise; going back along the edge just walked
  // (target still names the node it came from) costs 0.5.
  float score=Vector3.Dot((map.nodes[edge].Position-walker.position).normalized,forward)*1.3f+(float)random.NextDouble();
  if(edge==walker.target)score-=.5f;if(score>best){best=score;choice=edge;}}
 walker.target=choice;}
/// <summary>
/// Cells are 2 units wide, starting from x=-160 and z=-100, and positions outside the grid clamp to
/// the edge cells; for example, the origin maps to 80 + 50×160 = 8080.
/// </summary>
int Cell(Vector3 p){return Mathf.Clamp(Mathf.FloorToInt((p.x+160)/2),0,159)+Mathf.Clamp(Mathf.FloorToInt((p.z+100)/2),0,179)*160;}
public void Simulate(float dt){
 if(!Ready||dt<=0)return;dt=Mathf.Min(dt,0.1f);
 Array.Fill(heads,-1);
 // previous keeps the start-of-tick position for render interpolation. The cell lists are built
 // once from those positions and are not updated as walkers move during the tick.
 for(int i=0;i<Population;i++){var actor=agents[i];actor.previous=actor.position;int c=Cell(actor.position);next[i]=heads[c];heads[c]=i;}
 for(int i=0;i<Population;i++){
  var actor=agents[i];var delta=map.nodes[actor.target].Position-actor.position;float distance=delta.magnitude;
  // On arrival, node and target swap so that target names the node just left, which ChooseTarget
  // then scores down.
  if(distance<0.04f){int from=actor.node;actor.node=actor.target;actor.target=from;ChooseTarget(actor);delta=map.nodes[actor.target].Position-actor.position;distance=delta.magnitude;}
  Vector3 step=delta.normalized*Mathf.Min(distance,actor.speed*dt),wanted=actor.position+step;
  // local repulsion keeps actors from overlapping while preserving waypoint movement
  bool blocked=false;int c=Cell(actor.position);
  // A move is blocked only if it ends within 0.7 units of a neighbour and closer than before, so
  // walkers that are already too close may still step apart.
  for(int dz=-1;dz<=1&&!blocked;dz++)for(int dx=-1;dx<=1&&!blocked;dx++){int query=c+dx+dz*160;if(query<0||query>=heads.Length)continue;
   int other=heads[query];while(other>=0){if(other!=i){Vector3 separation=wanted-agents[other].position;if(separation.sqrMagnitude<0.49f&&separation.sqrMagnitude<(actor.position-agents[other].position).sqrMagnitude){blocked=true;break;}}other=next[other];}}
  // Crowd must also yield to the visitor.
  if(City&&City.Visitor){Vector3 fromVisitor=wanted-City.Visitor.transform.position;fromVisitor.y=0;if(fromVisitor.sqrMagnitude<0.8f)blocked=true;}
  // A free step resets the stuck timer. After 2 seconds blocked, the walker turns back toward the
  // node it came from.
  if(!blocked){actor.position=wanted;actor.distance+=step.magnitude;actor.yaw=Mathf.LerpAngle(actor.yaw,Mathf.Atan2(delta.x,delta.z)*Mathf.Rad2Deg,Mathf.Min(1,dt*7));actor.stuck=0;}
  else{actor.stuck+=dt;if(actor.stuck>2){int from=actor.node;actor.node=actor.target;actor.target=from;actor.stuck=0;}}}
}
/// <summary>
/// Frame time is unscaled and capped at 0.15 s. Leftover time stays in accumulator and sets how far
/// Render blends between ticks.
/// </summary>
void Update(){if(!Ready||!City||!City.Ready||!focused)return;float frame=Mathf.Min(Time.unscaledDeltaTime,0.15f);accumulator+=frame;int steps=0;while(accumulator>=0.05f&&steps++<3){Simulate(0.05f);accumulator-=0.05f;}Render(City.Visitor.View);}
public void Render(Camera camera){
 if(!Ready||!camera)return;
 Batches=Triangles=Near=Medium=Far=Visible=0;for(int model=0;model<6;model++)for(int lod=0;lod<3;lod++)batches[model,lod].count=0;
 // One view frustum is reused by every actor.
 GeometryUtility.CalculateFrustumPlanes(camera,planes);
 var fromCamera=camera.transform.position;bool mobile=NativeDevice.Mobile;
 // order is reset every frame, but it is sorted and ranks rebuilt only every 0.2 s, so between
 // sorts the LOD choice uses stale ranks.
 for(int i=0;i<Population;i++){distances[i]=(agents[i].position-fromCamera).sqrMagnitude;order[i]=i;}
 sortClock-=Time.unscaledDeltaTime;
 if(sortClock<=0){Array.Sort(order,0,Population,comparer);for(int i=0;i<Population;i++)ranks[order[i]]=i;sortClock=.2f;}
 for(int a=0;a<Population;a++){
  // Walkers beyond 110 units (mobile) or 190 units are skipped before the frustum test.
  var actor=agents[a];float distance=distances[a];if(distance>(mobile?110f*110:190f*190))continue;
  var bounds=new Bounds(actor.position+Vector3.up,Vector3.one*2.4f);if(!GeometryUtility.TestPlanesAABB(planes,bounds))continue;
  // LOD budget uses the nearest actors, not array order.
  int lod=distance<(mobile?10f*10:18f*18)&&ranks[a]<(mobile?20:40)?0:distance<(mobile?28f*28:45f*45)&&ranks[a]<(mobile?64:120)?1:2;
  var asset=assets[actor.model];var batch=batches[actor.model,lod];var index=batch.count++;
  // Interpolate between fixed simulation ticks.
  Vector3 visual=Vector3.Lerp(actor.previous,actor.position,Mathf.Clamp01(accumulator/.05f));
  // The frame comes from distance walked, so the steps match the movement. LOD 2 snaps to even
  // frames and drops the blend; for example, frame 7.6 becomes 6.
  float frame=Mathf.Repeat(actor.phase+actor.distance/(asset.duration*1.1f),1)*asset.frames;if(lod==2)frame=Mathf.Floor(frame*.5f)*2;int current=Mathf.FloorToInt(frame);
  batch.frames[index]=new Vector4(current,(current+1)%asset.frames,lod==2?0:frame-current,1-(a%5)*.013f);
  batch.matrices[index]=Matrix4x4.TRS(visual,Quaternion.Euler(0,actor.yaw,0),Vector3.one*actor.scale);
  Visible++;if(lod==0)Near++;else if(lod==1)Medium++;else Far++;
  Triangles+=(int)asset.lods[lod].GetIndexCount(0)/3;}
 for(int model=0;model<6;model++)for(int lod=0;lod<3;lod++){
  var drawn=batches[model,lod];if(drawn.count==0)continue;
  drawn.block.SetVectorArray("_CrowdFrame",drawn.frames);
  // Each non-empty model and detail pair costs one instanced draw without shadow casting.
  Graphics.DrawMeshInstanced(assets[model].lods[lod],0,assets[model].material,drawn.matrices,drawn.count,drawn.block,UnityEngine.Rendering.ShadowCastingMode.Off,true,0,camera);Batches++;}}
/// <summary>
/// Resetting accumulator on focus or pause changes stops a burst of catch-up ticks on return.
/// </summary>
void OnApplicationFocus(bool value){focused=value;accumulator=0;}
void OnApplicationPause(bool value){focused=!value;accumulator=0;}
}}
