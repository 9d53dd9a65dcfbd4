/*
 * Builds a screen-space desktop interface at runtime and drives it each frame from PilotWorld and
 * its Visitor. The interface has a status header, a strip of control hints, a guided-walk button
 * and a hidden settings menu. Start clones the active Universal Render Pipeline asset so
 * ApplyQuality can change render scale, MSAA and shadow distance on the copy, and OnDestroy puts
 * the original back. The quality preset, frame limit and fullscreen choice are read from and
 * written to PlayerPrefs. SetMenu and Update share MenuOpen and closedMenuFrame to decide when the
 * visitor's input is blocked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Garrito.Universe
{
    /// <summary>
    /// The negative order makes Unity run this component's Start and Update before those of scripts
    /// left at order 0, so those scripts read an InputBlocked value already set for the current
    /// frame.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class DesktopHud : MonoBehaviour
    {
        public PilotWorld World;
        GameObject panel;
        Text status;
        Text qualityText;
        Text frameText;
        Text screenText;
        Text cameraText;
        Text guideText;
        Button resume;
        Font font;
        UniversalRenderPipelineAsset pipeline;
        /// <summary>
        /// The asset found at startup, kept so OnDestroy can restore it; pipeline is the runtime
        /// copy and stays null when no URP asset is found, in which case ApplyQuality changes only
        /// lodBias and the frame rate.
        /// </summary>
        UniversalRenderPipelineAsset originalPipeline;
        /// <summary>
        /// Holds only 30 or 60.
        /// </summary>
        int frameLimit;
        public bool MenuOpen { get; private set; }
        public int QualityPreset { get; private set; }
        /// <summary>
        /// Indexed by QualityPreset, so its three entries match the 0..2 clamp in ApplyQuality.
        /// </summary>
        readonly string[] names = { "Экономный", "Баланс", "Высокий" };
        readonly Color ink = new Color(.045f, .09f, .13f, .94f);

        void Start()
        {
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // The quality level's pipeline is preferred and the graphics default is the fallback;
            // Instantiate makes a copy so runtime edits do not touch the shared asset.
            originalPipeline = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
            if (!originalPipeline) originalPipeline = GraphicsSettings.defaultRenderPipeline as UniversalRenderPipelineAsset;
            if (originalPipeline) { pipeline = Instantiate(originalPipeline); QualitySettings.renderPipeline = pipeline; }
            // Any stored value other than 30 becomes 60; for example, a stored 144 yields 60.
            frameLimit = PlayerPrefs.GetInt("desktop.fps", 60) == 30 ? 30 : 60;
            // save is false so startup does not rewrite the stored preset; an out-of-range stored
            // value is clamped.
            ApplyQuality(PlayerPrefs.GetInt("desktop.quality", 1), false);
            // The saved fullscreen choice is restored only in builds, never in the editor.
            if (!Application.isEditor && PlayerPrefs.GetInt("desktop.fullscreen", 0) == 1)
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;

            var canvasObject = new GameObject("Desktop interface", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasObject.transform.SetParent(transform, false);
            var canvas = canvasObject.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Scales the layout against a 1440x900 reference, weighting width and height equally.
            scaler.referenceResolution = new Vector2(1440f, 900f); scaler.matchWidthOrHeight = .5f;
            // Without an EventSystem the buttons would receive neither clicks nor keyboard
            // navigation.
            if (!EventSystem.current) new GameObject("Desktop events", typeof(EventSystem), typeof(StandaloneInputModule));

            var header = Box(canvasObject.transform, "Header", new Vector2(0f,1f), new Vector2(0f,1f), new Vector2(24f,-24f), new Vector2(490f,78f), ink);
            Label(header, "GARRITO UNIVERSE", new Vector2(18f,-10f), new Vector2(454f,26f), 22);
            status = Label(header, "Загружаем набережную…", new Vector2(18f,-40f), new Vector2(454f,24f), 14);
            ButtonAt(canvasObject.transform, "Меню  ·  Esc", new Vector2(1f,1f), new Vector2(1f,1f), new Vector2(-24f,-24f), new Vector2(180f,48f), () => SetMenu(!MenuOpen));

            var controls = Box(canvasObject.transform, "Controls", new Vector2(0f,0f), new Vector2(0f,0f), new Vector2(24f,24f), new Vector2(800f,44f), ink);
            Label(controls, "WASD / стрелки — идти   ·   Shift — быстрее   ·   ПКМ — обзор   ·   Колесо — масштаб   ·   C — камера", new Vector2(14f,-11f), new Vector2(780f,26f), 14);
            // The walk starts only once the world is ready; clearing the selection afterwards
            // leaves no button focused, so a later keyboard submit does not press it again.
            var guide = ButtonAt(canvasObject.transform, "Войти в отель  ·  Enter", new Vector2(1f,0f), new Vector2(1f,0f), new Vector2(-24f,24f), new Vector2(250f,44f), () => { if (World.Ready) World.Visitor.WalkToLobby(); EventSystem.current.SetSelectedGameObject(null); });
            guideText = guide.GetComponentInChildren<Text>();

            // The centred menu is 470x708, and its rows sit 58 units apart, from 140 to 546 below
            // the top.
            panel = Box(canvasObject.transform, "Menu", new Vector2(.5f,.5f), new Vector2(.5f,.5f), Vector2.zero, new Vector2(470f,708f), ink).gameObject;
            Label(panel.transform, "ТВОЯ ПРОГУЛКА", new Vector2(32f,-24f), new Vector2(406f,38f), 26);
            Label(panel.transform, "Нативный пилот · набережная и холл Aurelia\nОдин мир — iPhone, Mac и Windows", new Vector2(32f,-70f), new Vector2(406f,52f), 15);
            resume = Row("Продолжить  ·  Esc", 140f, () => SetMenu(false));
            cameraText = Row("Камера", 198f, () => World.Visitor.FirstPerson=!World.Visitor.FirstPerson).GetComponentInChildren<Text>();
            // Cycles 0 → 1 → 2 → 0.
            qualityText = Row("Качество", 256f, () => ApplyQuality((QualityPreset+1)%3)).GetComponentInChildren<Text>();
            // Switches between 60 and 30, applies the new limit at once and saves it.
            frameText = Row("Частота", 314f, () => { frameLimit = frameLimit == 60 ? 30 : 60; Application.targetFrameRate=frameLimit; PlayerPrefs.SetInt("desktop.fps",frameLimit); PlayerPrefs.Save(); }).GetComponentInChildren<Text>();
            screenText = Row("Экран", 372f, ToggleFullscreen).GetComponentInChildren<Text>();
            Row("Вернуться на набережную", 430f, () => { World.Visitor.ResetVisitor(); World.Lobby.Retry(); SetMenu(false); });
            Row("Вернуться в город", 488f, () => NativeNavigation.Go("NativeCity"));
            Row("Выйти из приложения", 546f, () => Application.Quit());
            Label(panel.transform, "Качество и частота сохраняются на этом компьютере.\nЭто первый участок, перенос всей вселенной продолжается.", new Vector2(32f, -620f), new Vector2(406f,64f), 14);
            // The panel stays hidden until SetMenu(true) is called.
            panel.SetActive(false);
        }

        /// <summary>
        /// Anchors each row at the panel's top-left corner, so y is its distance down from the top.
        /// </summary>
        Button Row(string text, float y, UnityAction action) => ButtonAt(panel.transform, text, new Vector2(0f,1f), new Vector2(0f,1f), new Vector2(32f,-y), new Vector2(406f,46f), action);

        public void ApplyQuality(int index, bool save=true)
        {
            // Out-of-range input is clamped; for example, -1 becomes 0 and 7 becomes 2.
            QualityPreset = Mathf.Clamp(index, 0, 2);
            if (pipeline)
            {
                // Example: preset 1 gives render scale 0.85, 2x MSAA, shadow distance 45 and
                // lodBias 1; preset 2 gives 1, 4x, 70 and 1.5.
                pipeline.renderScale = new[] { .65f,.85f,1f }[QualityPreset];
                pipeline.msaaSampleCount = QualityPreset == 2 ? 4 : 2;
                pipeline.shadowDistance = new[] { 20f,45f,70f }[QualityPreset];
            }
            QualitySettings.lodBias = new[] { .6f,1f,1.5f }[QualityPreset];
            // VSync is turned off so targetFrameRate is what limits the frame rate.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = frameLimit;
            if (save) { PlayerPrefs.SetInt("desktop.quality", QualityPreset); PlayerPrefs.Save(); }
        }
        public void SetMenu(bool open)
        {
            MenuOpen = open; panel.SetActive(open);
            // Recording the closing frame keeps input blocked for the rest of that frame.
            if (!open) closedMenuFrame = Time.frameCount;
            // Uses the same rule as Update: input is blocked while the menu is open, while the
            // world is not ready, and during the frame in which the menu closed.
            World.Visitor.InputBlocked = open || !World.Ready || closedMenuFrame == Time.frameCount;
            // Opening selects Resume so keyboard navigation starts there; closing clears the
            // selection.
            if (open) resume.Select(); else EventSystem.current.SetSelectedGameObject(null);
        }
        public void ToggleFullscreen()
        {
            // The target mode is the opposite of the current one.
            bool toBorderless = !Screen.fullScreen;
            Screen.fullScreenMode = toBorderless
                ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            PlayerPrefs.SetInt("desktop.fullscreen", toBorderless ? 1 : 0);
            PlayerPrefs.Save();
        }

        void Update()
        {
            // Does nothing until Start has built the panel and the world and visitor are assigned.
            if (!panel || !World || !World.Visitor) return;
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.M)) SetMenu(!MenuOpen);
            if (Input.GetKeyDown(KeyCode.F11)) ToggleFullscreen();
            World.Visitor.InputBlocked = MenuOpen || !World.Ready || closedMenuFrame == Time.frameCount;
            // Computes an exponential moving average with weight 0.04; for example, an average of
            // 0.033 and a frame of 0.016 give 0.03232.
            averageDelta = Mathf.Lerp(averageDelta, Time.unscaledDeltaTime, .04f);
            // FPS is the reciprocal of the average with a 0.001 floor, so it reads at most 1000. A
            // visitor z below 84 is labelled the hall and anything else the embankment. Before the
            // world is ready, World.Status is shown instead.
            status.text = World.Ready ? $"{(World.Visitor.transform.position.z < 84f ? "Aurelia · холл" : "Набережная")}   ·   {1f/Mathf.Max(.001f,averageDelta):0} FPS   ·   {names[QualityPreset]}" : World.Status;
            guideText.text = World.Visitor.GuidedWalk ? "Остановить маршрут  ·  Enter" : "Войти в отель  ·  Enter";
            // Menu labels are refreshed only while the menu is visible; the screen label names the
            // mode the button would switch to.
            if (MenuOpen)
            {
                qualityText.text = "Качество: " + names[QualityPreset]+"  →";
                frameText.text = $"Частота: {frameLimit} FPS  →";
                screenText.text = (Screen.fullScreen ? "Оконный режим" : "На весь экран") + "  ·  F11";
                cameraText.text = World.Visitor.FirstPerson ? "Камера: от первого лица  →" : "Камера: за героем  →";
            }
        }

        /// <summary>
        /// Because anchorMin equals anchorMax, sizeDelta is the box's full size.
        /// </summary>
        RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size, Color color)
        {
            var box = new GameObject(name, typeof(RectTransform), typeof(Image)); box.transform.SetParent(parent,false);
            var rect = box.GetComponent<RectTransform>(); rect.anchorMin = rect.anchorMax = anchor; rect.pivot=pivot; rect.anchoredPosition=position; rect.sizeDelta=size;
            box.GetComponent<Image>().color=color; return rect;
        }
        Text Label(Transform parent,string value,Vector2 position,Vector2 size,int fontSize)
        {
            var label = new GameObject("Text", typeof(RectTransform), typeof(Text)); label.transform.SetParent(parent,false);
            var rect = label.GetComponent<RectTransform>(); rect.anchorMin=rect.anchorMax=new Vector2(0f,1f); rect.pivot=new Vector2(0f,1f); rect.anchoredPosition=position; rect.sizeDelta=size;
            // raycastTarget is off so labels do not catch clicks meant for the button beneath
            // them.
            var text=label.GetComponent<Text>(); text.font=font; text.text=value; text.fontSize=fontSize; text.color=new Color(.89f,.96f,.94f); text.raycastTarget=false;
            return text;
        }
        Button ButtonAt(Transform parent,string title,Vector2 anchor,Vector2 pivot,Vector2 position,Vector2 size,UnityAction action)
        {
            var rect=Box(parent,title,anchor,pivot,position,size,new Color(.1f,.22f,.25f,.97f));
            var button=rect.gameObject.AddComponent<Button>(); button.targetGraphic=rect.GetComponent<Image>(); button.onClick.AddListener(action);
            // selectedColor matches the hover colour, so a button focused from the keyboard looks
            // the same as a hovered one.
            var colors=button.colors; colors.highlightedColor=new Color(.6f,.93f,.83f); colors.selectedColor=colors.highlightedColor; colors.pressedColor=new Color(.4f,.8f,.7f); button.colors=colors;
            // The label is inset 14 units on each side, so a 406-wide row gives a 378-wide label.
            var text=Label(rect,title,new Vector2(14f,-10f),new Vector2(size.x-28f,size.y-12f),17); text.alignment=TextAnchor.MiddleLeft;
            return button;
        }
        void OnDestroy()
        {
            // Restores the original asset before destroying the copy; this runs only when a copy
            // was made.
            if (pipeline) { QualitySettings.renderPipeline=originalPipeline; Destroy(pipeline); }
        }
        float averageDelta = .033f;
        /// <summary>
        /// Starts at -1 so no frame matches before the menu is first closed.
        /// </summary>
        int closedMenuFrame = -1;
    }
}
