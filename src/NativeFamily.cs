/*
 * Builds a small walkable 3D scene at runtime and drives its screen overlay. The scene is an
 * island, walkways, four themed pavilions with props, and rows of trees, all made from primitives.
 * The overlay has a header, an area directory, a notice bar and a game panel with a
 * pattern-guessing game and an eight-card pair-matching game. Start runs the setup in a fixed
 * order and waits for the avatar to load before marking the scene Ready. Update then blocks
 * movement while overlays are open, handles keys, hides mismatched cards after a delay, and
 * derives the current area from the visitor's position. Every material is cloned, tracked in a
 * list, and released in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrito.Universe
{
    public sealed class NativeFamily : MonoBehaviour
    {
        /// <summary>
        /// Areas and Spawns are parallel arrays: entry i gives the name and the spawn point of area
        /// i. Visit, SetArea, the directory buttons and the five notes in SetArea all assume this
        /// shared five-entry order.
        /// </summary>
        static readonly string[] Areas = {"Площадь открытий","Сад игр","Мастерская знаний","Сад движения","Тихая гавань"};
        static readonly Vector3[] Spawns = {
            new Vector3(0,.3f,-31),new Vector3(-18,.3f,-12),new Vector3(18,.3f,-12),new Vector3(-18,.3f,15),new Vector3(18,.3f,15)
        };
        /// <summary>
        /// Deck maps each of the eight card slots to an index into Symbols. Each value 0–3 appears
        /// exactly twice (0 at slots 0 and 5, 1 at 2 and 7, 2 at 1 and 4, 3 at 3 and 6), which
        /// gives the four pairs that UpdateCards counts against.
        /// </summary>
        static readonly string[] Symbols = {"●","◆","▲","★"};
        static readonly int[] Deck = {0,2,1,3,2,0,3,1};
        /// <summary>
        /// Patterns and Answers are parallel and indexed by patternRound. The pattern panel offers
        /// only ●, ◆ and ▲ as choices, and every answer is one of those three.
        /// </summary>
        static readonly string[] Patterns = {"●   ◆   ●   ◆   ?","▲   ■   ▲   ■   ?","●   ●   ◆   ●   ●   ?"};
        static readonly string[] Answers = {"●","▲","◆"};
        /// <summary>
        /// Collects each material created by Surface so OnDestroy can destroy them.
        /// </summary>
        readonly List<Material> materials = new List<Material>();
        Material cream,peach,sky,teal,lilac,gold,coral,mint,blue,ink,white;
        GameObject directory, gamePanel, patternPanel, memoryPanel;
        Text location,note,patternQuestion,patternFeedback,memoryFeedback;
        Text[] cards = new Text[8];
        readonly bool[] matched = new bool[8];
        /// <summary>
        /// first and second are the slots of the face-up unmatched cards, or -1 when empty. A
        /// non-negative second means a mismatched pair is showing until hideAt.
        /// </summary>
        int first = -1, second = -1, patternRound;
        float hideAt;
        public VisitorMotor Visitor { get; private set; }
        public bool Ready { get; private set; }
        public int CurrentArea { get; private set; }
        public int CompletedPatterns { get; private set; }
        public int MatchedPairs { get; private set; }
        /// <summary>
        /// Unity's implicit bool conversion makes this false before BuildGames has created the
        /// panel and after the panel is destroyed.
        /// </summary>
        public bool GameOpen => gamePanel && gamePanel.activeSelf;

        /// <summary>
        /// Runs as a coroutine so setup can pause on the avatar load. Input stays blocked and area
        /// tracking stays off until Ready is set at the end.
        /// </summary>
        private IEnumerator Start()
        {
            // targetFrameRate only takes effect with vSync off, which is why vSyncCount is zeroed
            // here.
            Application.targetFrameRate = NativeDevice.Mobile ? 30 : 60; QualitySettings.vSyncCount = 0;
            // Stops touches from also producing mouse events, so one tap is not handled twice.
            Input.simulateMouseWithTouches = false;
            RenderSettings.fog = true; RenderSettings.fogMode = FogMode.Linear; RenderSettings.fogStartDistance = 95; RenderSettings.fogEndDistance = 210;
            RenderSettings.fogColor = new Color(.67f,.82f,.88f); RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(.85f,.91f,.94f); RenderSettings.ambientEquatorColor = new Color(.72f,.77f,.79f); RenderSettings.ambientGroundColor = new Color(.49f,.52f,.53f);
            // Shadows are turned off on mobile and set to soft elsewhere.
            var sunObject = new GameObject("Family daylight"); var sun = sunObject.AddComponent<Light>(); sun.type = LightType.Directional; sun.intensity = 1.25f; sun.color = new Color(1,.94f,.82f); sun.shadows = NativeDevice.Mobile ? LightShadows.None : LightShadows.Soft; sun.transform.rotation = Quaternion.Euler(43,-35,0);
            cream = Surface("Warm cream",new Color(.83f,.79f,.68f),.35f); peach = Surface("Peach",new Color(.98f,.66f,.51f),.48f); sky = Surface("Sky",new Color(.48f,.75f,.88f),.52f);
            teal = Surface("Teal",new Color(.27f,.66f,.67f),.42f); lilac = Surface("Lilac",new Color(.68f,.55f,.82f),.5f); gold = Surface("Sun gold",new Color(1,.78f,.37f),.62f);
            coral = Surface("Coral",new Color(.9f,.42f,.48f),.42f); mint = Surface("Mint",new Color(.57f,.79f,.57f),.4f); blue = Surface("Deep blue",new Color(.16f,.36f,.51f),.55f);
            ink = Surface("Ink",new Color(.12f,.22f,.31f),.32f); white = Surface("Soft white",new Color(.96f,.94f,.86f),.36f);
            // The world is built before the visitor exists. SyncTransforms pushes the freshly set
            // transforms to physics so the island collider is in place when the visitor is reset
            // onto it.
            BuildWorld(); Physics.SyncTransforms();
            Visitor = new GameObject("Family preview visitor").AddComponent<VisitorMotor>(); var body = Visitor.GetComponent<CharacterController>(); body.height=1.8f; body.center=Vector3.up*.9f; body.radius=.3f; body.stepOffset=.3f; body.minMoveDistance=0;
            // The spawn fields must be set before ResetVisitor, which places the visitor using
            // them. Input remains blocked until Ready.
            Visitor.SpawnPoint=Spawns[0]; Visitor.SpawnYaw=0; Visitor.SpawnPitch=9; Visitor.AllowGuidedWalk=false; Visitor.ResetVisitor(); Visitor.InputBlocked=true;
            var camera = new GameObject("Family camera").AddComponent<Camera>(); camera.tag="MainCamera"; camera.fieldOfView=NativeDevice.Mobile?68:63; camera.nearClipPlane=.07f; camera.farClipPlane=280;
            // The background uses the fog colour, so distant geometry fades into the backdrop
            // instead of showing an edge.
            camera.clearFlags=CameraClearFlags.SolidColor; camera.backgroundColor=RenderSettings.fogColor; camera.gameObject.AddComponent<AudioListener>(); Visitor.View=camera;
            UniverseAtmosphere.Grade(camera, false);
            // The UI must exist before Visit(0) runs, because Visit writes the location and note
            // texts that BuildUI creates.
            BuildUI(); yield return NativeAvatar.Load(Visitor); Ready=true; Visit(0);
        }
        Material Surface(string name,Color color,float gloss)
        {
            // Clones the shared PilotSurface resource, so changing this colour leaves the asset
            // and the other surfaces untouched. Each clone is recorded for cleanup.
            var material=new Material(Resources.Load<Material>("PilotSurface")); material.name=name; material.color=color; material.SetFloat("_Smoothness",gloss); materials.Add(material); return material;
        }
        GameObject Shape(PrimitiveType kind,string name,Vector3 position,Vector3 scale,Material material,bool solid=false)
        {
            // Parents the object without keeping world position, so position and scale are local
            // to this object. The collider is removed unless solid is true. Only the island passes
            // true, so it is the only surface with collision among these shapes.
            var item=GameObject.CreatePrimitive(kind); item.name=name; item.transform.SetParent(transform,false); item.transform.localPosition=position; item.transform.localScale=scale; item.GetComponent<Renderer>().sharedMaterial=material; if(!solid) Destroy(item.GetComponent<Collider>()); return item;
        }
        GameObject Box(string name,Vector3 position,Vector3 scale,Material material,bool solid=false)=>Shape(PrimitiveType.Cube,name,position,scale,material,solid);

        /// <summary>
        /// Builds a world-space TextMesh sign. characterSize scales with size, so 0.62 gives 0.1364
        /// at font size 64. The renderer takes the font's material so the glyph texture shows.
        /// </summary>
        void Label(string text,Vector3 position,float size,Color color)
        {
            var holder=new GameObject("Sign · "+text); holder.transform.SetParent(transform,false); holder.transform.localPosition=position;
            var item=holder.AddComponent<TextMesh>(); item.text=text; item.font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); item.fontSize=64; item.characterSize=size*.22f; item.anchor=TextAnchor.MiddleCenter;
            item.alignment=TextAlignment.Center; item.color=color; holder.GetComponent<MeshRenderer>().sharedMaterial=item.font.material;
        }
        /// <summary>
        /// A primitive cylinder is 2 units tall, so a y scale of 2 gives a 4-unit body from the
        /// ground up to y 4, with the dome above it. The six windows are spaced every 60° on radius
        /// 2.5, which equals half the 5-unit width, placing them on the wall.
        /// </summary>
        void Tower(string label,Vector3 center,Material body,Material roof)
        {
            Shape(PrimitiveType.Cylinder,label+" tower",center+Vector3.up*2,new Vector3(5,2,5),body); Shape(PrimitiveType.Sphere,label+" dome",center+Vector3.up*4.2f,new Vector3(5.5f,2.1f,5.5f),roof);
            for(int i=0;i<6;i++){float a=i*Mathf.PI/3;Shape(PrimitiveType.Sphere,label+" window",center+new Vector3(Mathf.Sin(a)*2.5f,2.5f,Mathf.Cos(a)*2.5f),Vector3.one*.65f,white);}
        }
        /// <summary>
        /// The trunk is centred at size*0.85 with half-height size*0.85, so it rests on y 0. An
        /// even seed gives a mint crown with coral fruit; an odd seed gives teal with gold.
        /// </summary>
        void Tree(Vector3 position,float size,int seed)
        {
            Shape(PrimitiveType.Cylinder,"Garden trunk",position+Vector3.up*size*.85f,new Vector3(size*.25f,size*.85f,size*.25f),cream);
            Shape(PrimitiveType.Sphere,"Garden crown",position+Vector3.up*size*1.9f,new Vector3(size*1.8f,size*1.5f,size*1.8f),seed%2==0?mint:teal);
            Shape(PrimitiveType.Sphere,"Fruit",position+new Vector3(size*.47f,size*1.9f,-size*.5f),Vector3.one*size*.25f,seed%2==0?coral:gold);
        }
        void BuildWorld()
        {
            // The island is centred at y -0.28 and is 0.56 thick, so its top sits at y 0, where
            // the other pieces are laid. It spans x -39 to 39 and z -44.5 to 46.5.
            Box("Permanent supported island",new Vector3(0,-.28f,1),new Vector3(78,.56f,91),cream,true);
            Box("Arrival walk",new Vector3(0,.015f,-21),new Vector3(10,.04f,29),white); Box("Cross walk",new Vector3(0,.02f,7),new Vector3(52,.045f,8),white); Box("North walk",new Vector3(0,.02f,24),new Vector3(51,.045f,7),white); Box("Spine walk",new Vector3(0,.025f,12),new Vector3(8,.05f,30),white);
            // The four district floors sit at (±18, -2) and (±18, 25), over the same quadrants
            // that Update maps to areas 1 to 4.
            foreach(var tile in new[]{(-18,-2,peach),(18,-2,sky),(-18,25,mint),(18,25,lilac)}) Shape(PrimitiveType.Cylinder,"District floor",new Vector3(tile.Item1,.03f,tile.Item2),new Vector3(19,.055f,19),tile.Item3);
            for(int side=-1;side<=1;side+=2){Box("Arrival arch pillar",new Vector3(side*5,3,-17),new Vector3(.65f,6,.65f),teal);Shape(PrimitiveType.Sphere,"Arrival lantern",new Vector3(side*5,6.1f,-17),Vector3.one*1.1f,gold);}
            Box("Arrival arch",new Vector3(0,6.2f,-17),new Vector3(11,.65f,.8f),teal); Label("ПЛАНЕТА ДЕТСТВА",new Vector3(0,5.25f,-17.48f),.62f,ink.color); Label("ИГРЫ  ·  ЗНАНИЯ  ·  ДВИЖЕНИЕ  ·  ОТДЫХ",new Vector3(0,4.55f,-17.48f),.22f,ink.color);
            Shape(PrimitiveType.Cylinder,"Discovery fountain base",new Vector3(0,.32f,7),new Vector3(4,.32f,4),teal); Shape(PrimitiveType.Sphere,"Discovery globe",new Vector3(0,2.45f,7),Vector3.one*2.9f,sky);
            // Ten lights are spaced at 36° steps on radius 3.2 around the fountain. Gold and coral
            // alternate by index.
            for(int i=0;i<10;i++){float a=i*Mathf.PI/5;Shape(PrimitiveType.Sphere,"Discovery light",new Vector3(Mathf.Sin(a)*3.2f,.12f,7+Mathf.Cos(a)*3.2f),Vector3.one*.45f,i%2==0?gold:coral);}
            BuildPlay(); BuildKnowledge(); BuildMovement(); BuildQuiet();
            // Trees alternate between x -33 and 33. z runs from -34 in 5.8 steps to 41.4. Sizes
            // cycle through 1.3, 1.45 and 1.6.
            for(int i=0;i<14;i++){float x=i%2==0?-33:33;float z=-34+i*5.8f;Tree(new Vector3(x,0,z),1.3f+i%3*.15f,i);}
        }
        void BuildPlay()
        {
            Tower("Play pavilion",new Vector3(-22,0,3),peach,coral); Label("САД ИГР",new Vector3(-22,4.4f,-.1f),.26f,ink.color);
            // The colour repeats every three tiles: gold, teal, lilac.
            for(int i=0;i<7;i++){var tile=new Vector3(-25+i*2.15f,.11f,-7);Box("Hopscotch tile "+i,tile,new Vector3(1.65f,.16f,1.65f),i%3==0?gold:i%3==1?teal:lilac);}
            // Lays a 3×3 stack in which each level rises and moves back. Level 2, for example,
            // sits at y 1.4 and z 6.4 with a height of 1.5.
            for(int i=0;i<9;i++){int level=i/3,column=i%3;Box("Building block",new Vector3(-12+column*1.7f,.5f+level*.45f,5+level*.7f),new Vector3(1.3f,1+level*.25f,1.3f),i%3==0?coral:i%3==1?sky:gold);}
        }
        void BuildKnowledge()
        {
            Tower("Knowledge pavilion",new Vector3(22,0,3),blue,sky); Label("МАСТЕРСКАЯ ЗНАНИЙ",new Vector3(22,4.4f,-.1f),.22f,white.color);
            for(int i=0;i<7;i++){var book=Box("Story book",new Vector3(10+i*1.7f,.7f,7),new Vector3(1.35f,1.35f,.35f),i%3==0?gold:i%3==1?coral:teal);book.transform.localRotation=Quaternion.Euler(0,0,(i%2==0?1:-1)*10);}
            // A step of 1.26 radians is about a fifth of a full turn, so the five spheres spread
            // around one tilted loop and grow by 0.1 each.
            for(int i=0;i<5;i++)Shape(PrimitiveType.Sphere,"Curious orbit",new Vector3(14+Mathf.Cos(i*1.26f)*3.2f,2.4f+Mathf.Sin(i*1.26f),-5+Mathf.Sin(i*1.26f)*2.1f),Vector3.one*(.45f+i*.1f),i%2==0?gold:lilac);
        }
        void BuildMovement()
        {
            Tower("Movement pavilion",new Vector3(-22,0,30),teal,mint); Label("САД ДВИЖЕНИЯ",new Vector3(-22,4.4f,26.9f),.25f,ink.color);
            // Eight stones sit at 45° steps on radius 5 around (-16, 20).
            for(int i=0;i<8;i++){float a=i*Mathf.PI/4;Shape(PrimitiveType.Sphere,"Balance stone",new Vector3(-16+Mathf.Sin(a)*5,.32f,20+Mathf.Cos(a)*5),new Vector3(1.3f,.55f,1.3f),i%2==0?gold:sky);}
            for(int side=-1;side<=1;side+=2){Box("Movement ribbon pole",new Vector3(-15+side*4,2,31),new Vector3(.18f,4,.18f),blue);Box("Movement ribbon",new Vector3(-15+side*4,4,31),new Vector3(2.5f,.22f,.35f),coral);}
        }
        void BuildQuiet()
        {
            Tower("Quiet pavilion",new Vector3(22,0,30),lilac,peach); Label("ТИХАЯ ГАВАНЬ",new Vector3(22,4.4f,26.9f),.25f,ink.color);
            for(int i=0;i<4;i++){float x=10+i*3.1f;Box("Reading seat",new Vector3(x,.45f,18),new Vector3(2.5f,.85f,1.6f),i%2==0?blue:teal);Box("Reading back",new Vector3(x,1.2f,18.6f),new Vector3(2.5f,1.2f,.25f),i%2==0?blue:teal);Shape(PrimitiveType.Sphere,"Soft cushion",new Vector3(x,1.0f,17.7f),new Vector3(1.1f,.28f,.8f),gold);}
            // A step of 0.698 radians is about a ninth of a turn, so the nine stars close one
            // ellipse. Their heights cycle through three levels.
            for(int i=0;i<9;i++){float a=i*.698f;Shape(PrimitiveType.Sphere,"Evening star",new Vector3(17+Mathf.Sin(a)*4,3.1f+i%3*.5f,28+Mathf.Cos(a)*3),Vector3.one*.24f,gold);}
        }
        void BuildUI()
        {
            var content=NativeUI.Content(NativeUI.Canvas(transform));
            var header=NativeUI.Panel(content,new Vector2(18,-16),new Vector2(NativeDevice.Mobile?390:505,94),new Vector2(0,1),new Color(.07f,.18f,.25f,.88f));
            NativeUI.Text(header,"ПЛАНЕТА ДЕТСТВА",new Vector2(15,-9),new Vector2(470,31),NativeDevice.Mobile?22:25);
            location=NativeUI.Text(header,"Площадь открытий · демо",new Vector2(15,-51),new Vector2(470,28),16);
            var controls=NativeUI.Panel(content,new Vector2(-18,-16),new Vector2(448,61),new Vector2(1,1),new Color(.07f,.18f,.25f,.88f));
            NativeUI.Button(controls,"Места",new Vector2(7,-7),new Vector2(132,47),()=>directory.SetActive(!directory.activeSelf));
            NativeUI.Button(controls,"Игры",new Vector2(147,-7),new Vector2(132,47),()=>ShowGame(true));
            NativeUI.Button(controls,"В космос",new Vector2(287,-7),new Vector2(154,47),()=>NativeNavigation.Go("Universe"));
            // The content height is 5*57+14 = 299 and matches the button spacing below. directory
            // is the parent of the returned list, so toggling it shows or hides the list together
            // with its container.
            var list=NativeUI.ScrollPanel(content,new Vector2(-18,-88),new Vector2(343,318),Areas.Length*57+14,new Vector2(1,1));
            directory=list.parent.gameObject;
            // index copies i because a lambda capturing the loop variable would see its final
            // value. Without the copy, every button would visit the same area. The directory
            // starts hidden.
            for(int i=0;i<Areas.Length;i++){int index=i;NativeUI.Button(list,(i+1).ToString("00")+"  "+Areas[i],new Vector2(7,-7-i*57),new Vector2(328,49),()=>Visit(index));}directory.SetActive(false);
            var notice=NativeUI.Panel(content,new Vector2(-18,18),new Vector2(NativeDevice.Mobile?565:755,77),new Vector2(1,0),new Color(.07f,.18f,.25f,.88f)); note=NativeUI.Text(notice,"",new Vector2(14,-8),new Vector2(NativeDevice.Mobile?535:724,62),NativeDevice.Mobile?14:16);
            BuildGames(content);
        }
        void BuildGames(Transform parent)
        {
            gamePanel=NativeUI.Panel(parent,Vector2.zero,new Vector2(560,550),new Vector2(.5f,.5f),new Color(.075f,.16f,.21f,.98f)).gameObject;
            NativeUI.Text(gamePanel.transform,"ИГРЫ · ПРОБНАЯ ВЕРСИЯ",new Vector2(22,-17),new Vector2(410,36),23); NativeUI.Button(gamePanel.transform,"Закрыть",new Vector2(438,-16),new Vector2(103,42),()=>ShowGame(false));
            NativeUI.Button(gamePanel.transform,"Узор",new Vector2(22,-68),new Vector2(245,45),()=>ShowMode(false)); NativeUI.Button(gamePanel.transform,"Пары",new Vector2(285,-68),new Vector2(255,45),()=>ShowMode(true));
            patternPanel=NativeUI.Panel(gamePanel.transform,new Vector2(22,-132),new Vector2(518,390),new Vector2(0,1),new Color(.14f,.25f,.3f,.88f)).gameObject;
            NativeUI.Text(patternPanel.transform,"Продолжи узор",new Vector2(19,-19),new Vector2(470,36),23); patternQuestion=NativeUI.Text(patternPanel.transform,"",new Vector2(21,-89),new Vector2(470,62),29);
            // symbol is a per-iteration local, so each button passes its own shape to
            // ChoosePattern.
            for(int i=0;i<3;i++){string symbol=i==0?"●":i==1?"◆":"▲";var button=NativeUI.Button(patternPanel.transform,symbol,new Vector2(22+i*160,-175),new Vector2(145,58),()=>ChoosePattern(symbol));button.GetComponentInChildren<Text>().fontSize=30;}
            patternFeedback=NativeUI.Text(patternPanel.transform,"",new Vector2(22,-255),new Vector2(470,49),18); NativeUI.Button(patternPanel.transform,"Следующее задание",new Vector2(22,-320),new Vector2(245,47),NextPattern);
            memoryPanel=NativeUI.Panel(gamePanel.transform,new Vector2(22,-132),new Vector2(518,390),new Vector2(0,1),new Color(.14f,.25f,.3f,.88f)).gameObject;
            NativeUI.Text(memoryPanel.transform,"Найди пару",new Vector2(19,-13),new Vector2(440,38),23);
            // Places slots in a 4-column grid: i%4 picks the column and i/4 the row. Each button's
            // Text is kept in cards so UpdateCards can rewrite it.
            for(int i=0;i<8;i++){int index=i;var button=NativeUI.Button(memoryPanel.transform,"?",new Vector2(20+i%4*124,-64-i/4*83),new Vector2(112,71),()=>PickCard(index));cards[i]=button.GetComponentInChildren<Text>();cards[i].alignment=TextAnchor.MiddleCenter;cards[i].fontSize=27;}
            memoryFeedback=NativeUI.Text(memoryPanel.transform,"",new Vector2(22,-247),new Vector2(470,48),18); NativeUI.Button(memoryPanel.transform,"Начать заново",new Vector2(22,-320),new Vector2(245,47),ResetMemory);
            // Opens on the pattern game with the panel closed, and fills the initial question and
            // card texts.
            ShowMode(false); ShowGame(false); UpdatePattern(); ResetMemory();
        }
        void ShowMode(bool memory)
        {
            patternPanel.SetActive(!memory); memoryPanel.SetActive(memory);
        }
        /// <summary>
        /// The null checks let this run before the UI or the visitor exists. Opening a game closes
        /// the directory. Update recomputes InputBlocked every frame anyway.
        /// </summary>
        public void ShowGame(bool open)
        {
            if(gamePanel) gamePanel.SetActive(open);
            if(directory && open) directory.SetActive(false);
            if(Visitor) Visitor.InputBlocked=open || !Ready || NativeNavigation.Busy;
        }
        void UpdatePattern()
        {
            if(patternQuestion) patternQuestion.text=Patterns[patternRound];
            if(patternFeedback) patternFeedback.text="Какая фигура продолжит ряд?";
        }
        /// <summary>
        /// A correct choice counts toward CompletedPatterns only once per round. The feedback text
        /// already starting with the success phrase marks the round as done, so repeated correct
        /// taps add nothing. NextPattern resets that text, which lets the next round count. The
        /// result is returned either way.
        /// </summary>
        public bool ChoosePattern(string symbol)
        {
            bool correct=symbol==Answers[patternRound];
            if(correct&&patternFeedback&&!patternFeedback.text.StartsWith("Верно")) CompletedPatterns++;
            if(patternFeedback) patternFeedback.text=correct?"Верно! Ты заметил закономерность.":"Попробуй ещё. Посмотри, что повторяется.";
            return correct;
        }
        /// <summary>
        /// Cycles the rounds 0, 1, 2 and back to 0, and refreshes the texts.
        /// </summary>
        public void NextPattern(){patternRound=(patternRound+1)%Patterns.Length;UpdatePattern();}
        /// <summary>
        /// Ignores invalid slots, matched cards, a second tap on the open card, and any pick while
        /// a mismatch is showing. Picking 0 and then 5 (both symbol 0) marks a pair and clears the
        /// selection. Picking 0 and then 1 (symbols 0 and 2) leaves both face up until Update hides
        /// them 1.1 seconds later.
        /// </summary>
        public void PickCard(int index)
        {
            if(index<0||index>=Deck.Length||matched[index]||index==first) return;
            if(second>=0) return;
            if(first<0) {first=index;}
            else
            {
                second=index;
                if(Deck[first]==Deck[second]){matched[first]=matched[second]=true;MatchedPairs++;second=first=-1;}
                else hideAt=Time.time+1.1f;
            }
            UpdateCards();
        }
        /// <summary>
        /// Also clears a pending mismatch. With second back at -1, Update ignores the old hideAt.
        /// </summary>
        public void ResetMemory(){for(int i=0;i<matched.Length;i++)matched[i]=false;first=second=-1;MatchedPairs=0;UpdateCards();}
        void UpdateCards()
        {
            // A card shows its symbol when it is matched or currently open; otherwise it shows
            // "?".
            for(int i=0;i<cards.Length;i++) if(cards[i]) cards[i].text=matched[i]||i==first||i==second?Symbols[Deck[i]]:"?";
            if(memoryFeedback) memoryFeedback.text=MatchedPairs==4?"Все пары найдены!":"Найдено пар: "+MatchedPairs+" из 4";
        }
        public void Visit(int index)
        {
            // Out-of-range indices and calls before the visitor exists are ignored.
            if(!Visitor||index<0||index>=Spawns.Length) return;
            Visitor.SpawnPoint=Spawns[index];Visitor.SpawnYaw=0;Visitor.SpawnPitch=9;Visitor.ResetVisitor();SetArea(index);
        }
        void SetArea(int index)
        {
            CurrentArea=index; if(directory)directory.SetActive(false); if(location)location.text=Areas[index]+" · демо";
            // The notes are indexed in the same order as Areas and Spawns.
            if(note)note.text=new []{"Свободная прогулка. Места — четыре зоны; Игры — узор и поиск пар. Детских профилей и общения здесь нет.","Сад игр: мини-игры доступны кнопкой «Игры». Результат остаётся только в приложении до закрытия.","Мастерская знаний: пространство для будущих историй, чтения и языков. Сейчас показан макет.","Сад движения: прогулка и простые игровые задания. Соревнования и рейтинги не запущены.","Тихая гавань: спокойный отдых и семейные истории. Здесь нет открытого чата и встреч с незнакомыми людьми."}[index];
        }
        void Update()
        {
            // Runs before the visitor check, so a mismatched pair is always hidden once its delay
            // passes.
            if(second>=0&&Time.time>=hideAt){first=second=-1;UpdateCards();}
            if(!Visitor)return;
            // Escape closes an open game first; otherwise it toggles the directory.
            if(Input.GetKeyDown(KeyCode.Escape)){if(GameOpen)ShowGame(false);else if(directory)directory.SetActive(!directory.activeSelf);}
            if(Input.GetKeyDown(KeyCode.G))ShowGame(!GameOpen);
            if(Input.GetKeyDown(KeyCode.F11))Screen.fullScreenMode=Screen.fullScreen?FullScreenMode.Windowed:FullScreenMode.FullScreenWindow;
            // Movement is blocked whenever any overlay is open, setup is unfinished, or navigation
            // or the account view is busy.
            Visitor.InputBlocked=!Ready || GameOpen || (directory&&directory.activeSelf) || NativeNavigation.Busy || NativeAccount.Open;
            // Area tracking is skipped while an overlay is open. z below -13 gives area 0. z below
            // 12 gives area 1 or 2 by the sign of x, and anything further north gives 3 or 4.
            // Spawn 1 at (-18, -12) maps to 1, and spawn 4 at (18, 15) maps to 4.
            if(!Ready || GameOpen || (directory&&directory.activeSelf))return; var position=Visitor.transform.position; int area=position.z<-13?0:position.z<12?(position.x<0?1:2):(position.x<0?3:4);
            // The texts are updated only when the area changes, not every frame.
            if(area!=CurrentArea)SetArea(area);
        }
        /// <summary>
        /// Destroys the cloned materials created by Surface.
        /// </summary>
        void OnDestroy(){foreach(var material in materials)if(material)Destroy(material);} 
    }
}
