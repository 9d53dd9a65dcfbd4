/*
 * Draws an immediate-mode GUI overlay laid out in a virtual 720-unit-high space and handles its
 * clicks by hand. Boxes drawn in OnGUI never react to input; instead Update turns a short mouse
 * press or finger touch into a Tap, and Tap re-tests the same rectangles, so any rectangle changed
 * in one method must be changed in the other. The private menu flag drives both what OnGUI shows
 * and which rectangles Tap accepts, and it blocks the visitor's input while the menu is open or
 * the world is still loading.
 */
using System.Collections.Generic; using UnityEngine;
namespace Garrito.Universe {
public sealed class PilotHud : MonoBehaviour {
 public PilotWorld World;bool menu;Vector2 mouseStart;float frameTime;
 readonly Dictionary<int,Vector2> touchStarts=new Dictionary<int,Vector2>();
 GUIStyle title,body,small,button,panel;Texture2D backdrop;
 /// <summary>
 /// frameTime moves 3.5% toward each new frame's duration, smoothing the FPS readout.
 /// </summary>
 void Update(){frameTime=Mathf.Lerp(frameTime,Time.unscaledDeltaTime,.035f);if(Input.GetKeyDown(KeyCode.M))menu=!menu;
  if(Input.touchCount>0){foreach(var t in Input.touches){if(t.phase==TouchPhase.Began)touchStarts[t.fingerId]=t.position;
   // A touch counts as a tap only if it ends within 3.5% of screen height from where it began,
   // e.g. 37.8 px on a 1080-pixel screen; cancelled touches are just forgotten.
   if(t.phase==TouchPhase.Ended||t.phase==TouchPhase.Canceled){if(t.phase==TouchPhase.Ended&&touchStarts.TryGetValue(t.fingerId,out var start)&&
   Vector2.Distance(start,t.position)<Screen.height*.035f)Tap(t.position);touchStarts.Remove(t.fingerId);}}
  }else{
   // The mouse is read only on frames with no touches.
   if(Input.GetMouseButtonDown(0))mouseStart=Input.mousePosition;
   if(Input.GetMouseButtonUp(0)&&Vector2.Distance(mouseStart,Input.mousePosition)<Screen.height*.035f)Tap(Input.mousePosition);
  }
  if(World&&World.Visitor)World.Visitor.InputBlocked=menu||!World.Ready;
 }
 void Tap(Vector2 position){if(!World||!World.Visitor)return;
  // Converts pixels into the 720-high space OnGUI draws in: a 1920×1080 screen gives scale 1.5 and
  // width 1280. The margin clears the safe-area inset plus 8, never under 18.
  float scale=Screen.height/720f;float width=Screen.width/scale;float margin=Mathf.Max(18,Screen.safeArea.x/scale+8);
  // Input's origin is bottom-left while GUI's is top-left, so y is flipped.
  Vector2 guiPosition=new Vector2(position.x/scale,720-position.y/scale);
  if(new Rect(width-margin-106,22,106,44).Contains(guiPosition)){menu=!menu;return;}
  // The walk button is hit-tested only when OnGUI would draw it.
  if(!menu&&World.Ready&&new Rect(width-margin-160,644,160,48).Contains(guiPosition)){World.Visitor.WalkToLobby();return;}
  if(!menu)return;
  float x=width-margin-320;
  if(new Rect(x+18,185,284,38).Contains(guiPosition)){World.Visitor.FirstPerson=!World.Visitor.FirstPerson;menu=false;}
  else if(new Rect(x+18,232,138,38).Contains(guiPosition)){World.Visitor.ResetVisitor();menu=false;}
  else if(new Rect(x+164,232,138,38).Contains(guiPosition)){Application.targetFrameRate=Application.targetFrameRate==30?60:30;}
  else if(new Rect(x+18,437,284,42).Contains(guiPosition)){NativeNavigation.CityEntry="marina";NativeNavigation.Go("NativeCity");}
  else if(new Rect(x+18,345,284,30).Contains(guiPosition))World.Lobby.Retry();
 }
 /// <summary>
 /// A Box is used instead of a Button, so IMGUI reports no click; Tap handles it.
 /// </summary>
 void DrawButton(Rect rect,string label,GUIStyle style){GUI.Box(rect,label,style);}
 /// <summary>
 /// Styles are built once, inside OnGUI, since they copy GUI.skin; title doubles as the built-once
 /// flag.
 /// </summary>
 void Styles(){if(title!=null)return;
  // A one-pixel texture tints every panel and is destroyed in OnDestroy.
  backdrop=new Texture2D(1,1);backdrop.SetPixel(0,0,new Color(.025f,.075f,.09f,.86f));backdrop.Apply();
  title=new GUIStyle(GUI.skin.label){fontSize=23,fontStyle=FontStyle.Bold};title.normal.textColor=new Color(.97f,.94f,.85f);
  body=new GUIStyle(GUI.skin.label){fontSize=16,wordWrap=true};body.normal.textColor=new Color(.89f,.92f,.9f);
  small=new GUIStyle(body){fontSize=13};panel=new GUIStyle(GUI.skin.box);panel.normal.background=backdrop;
  button=new GUIStyle(GUI.skin.button){fontSize=15};
 }
 void OnGUI(){if(!World||!World.Visitor)return;Styles();
  float scale=Screen.height/720f;GUI.matrix=Matrix4x4.Scale(Vector3.one*scale);
  float width=Screen.width/scale,margin=Mathf.Max(18,Screen.safeArea.x/scale+8);
  GUI.Box(new Rect(margin,18,350,85),GUIContent.none,panel);GUI.Label(new Rect(margin+16,28,325,30),"GARRITO UNIVERSE",title);
  // A position z below 52 picks the first location label.
  GUI.Label(new Rect(margin+16,65,325,28),World.Visitor.transform.position.z<52?"Belnolia · большой холл":"Набережная · Belnolia Ocean Resort",body);
  DrawButton(new Rect(width-margin-106,22,106,44),menu?"Закрыть":"Меню",button);
  // The Max guard keeps the division finite while frameTime is still near zero.
  GUI.Label(new Rect(width-margin-240,76,240,25),$"v{Application.version} · {1/Mathf.Max(.001f,frameTime):0} FPS",small);
  if(World.Ready&&!menu)DrawButton(new Rect(width-margin-160,644,160,48),World.Visitor.GuidedWalk?"Остановиться":"Пройти к холлу",button);
  if(menu){float x=width-margin-320;GUI.Box(new Rect(x,111,320,378),GUIContent.none,panel);
   GUI.Label(new Rect(x+18,122,284,55),"Первый маршрут: набережная, жители, пирс и холл отеля.",body);
   DrawButton(new Rect(x+18,185,284,38),World.Visitor.FirstPerson?"Камера за героем":"Камера от первого лица",button);
   DrawButton(new Rect(x+18,232,138,38),"Вернуться к началу",button);
   DrawButton(new Rect(x+164,232,138,38),Application.targetFrameRate==30?"Лимит: 30 FPS":"Лимит: 60 FPS",button);
   GUI.Label(new Rect(x+18,283,284,30),"Холл: "+World.Lobby.State,small);
   // Integer division by 1048576 turns bytes into whole megabytes.
   GUI.Label(new Rect(x+18,309,284,30),$"Unity allocated: {UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong()/1048576} MB",small);
   DrawButton(new Rect(x+18,345,284,30),"Повторить загрузку холла",button);
   DrawButton(new Rect(x+18,437,284,42),"Вернуться в город",button);
   Vector3 p=World.Visitor.transform.position;GUI.Label(new Rect(x+18,382,284,42),
    $"Позиция: {p.x:0.0}, {p.y:0.00}, {p.z:0.0}\nОпора: {World.Visitor.HasGroundSupport} · край: {World.Visitor.UnsupportedMoves}",small);
  }
  // Until the world is ready, this panel shows World.Status instead of the control hints.
  GUI.Box(new Rect(margin,642,430,58),GUIContent.none,panel);GUI.Label(new Rect(margin+14,650,402,44),
   World.Ready?"Слева — идти · тяни дальше — бег\nСправа — осмотреться":World.Status,small);
 }
 void OnDestroy(){if(backdrop)Destroy(backdrop);}
}}
