/*
 * Unity motorunun yerine geçen kitaplığın bir parçası: IMGUI (GUI, GUILayout) ve uGUI (Canvas,
 * RectTransform, Text, Image, RawImage, Button, InputField). Hiçbir şey çizilmez; Ekran sınıfı
 * (Unity'de yoktur) oynatıcının düğmeye yazısıyla tıklamasını, alana yazmasını ve ekrandaki
 * yazıları okumasını sağlar.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    /// <summary>
    /// No drawing takes place here. During OnGUI, the GUI and GUILayout calls record labels as
    /// plain text, buttons as [text] and text fields as &lt;text&gt;. Ekran.Metinler returns that
    /// record together with the Text of enabled uGUI objects under enabled canvases. Ekran.Tikla
    /// clicks a uGUI Button at once if one's text starts with the given string. Otherwise the
    /// click, like text from Ekran.Yaz, waits for the next OnGUI pass, where the first matching
    /// button or text field takes it; GUI.Bitir drops it after that pass.
    /// </summary>
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> dinleyenler = new List<UnityAction>();
        public void AddListener(UnityAction a) => dinleyenler.Add(a);
        public void Invoke() { foreach (var a in dinleyenler.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
    public class StandaloneInputModule : Behaviour { }
}

namespace UnityEngine
{
    public class GUILayoutOption { }

    public static class GUI
    {
        internal static List<string> cizilen = new List<string>(), sonCizilen = new List<string>();
        internal static string tiklanacak, yazilacak;

        internal static void Sifirla() { cizilen.Clear(); sonCizilen.Clear(); tiklanacak = yazilacak = null; }
        internal static void Basla() { cizilen = new List<string>(); }
        internal static void Bitir() { sonCizilen = cizilen; tiklanacak = yazilacak = null; }

        /// <summary>
        /// The Rect is ignored here, unlike Unity, which uses it for placement and mouse hit
        /// testing. The result is true only for a click queued through Ekran.Tikla.
        /// </summary>
        public static bool Button(Rect r, string metin) => Dugme(metin);
        internal static bool Dugme(string metin)
        {
            cizilen.Add("[" + metin + "]");
            if (tiklanacak == null || !metin.StartsWith(tiklanacak)) return false;
            tiklanacak = null;
            return true;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect r) { }
        public static void EndArea() { }
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        public static void Label(string metin, params GUILayoutOption[] o) => GUI.cizilen.Add(metin);
        public static bool Button(string metin, params GUILayoutOption[] o) => GUI.Dugme(metin);
        public static string TextField(string metin, int enFazla, params GUILayoutOption[] o)
        {
            if (GUI.yazilacak != null) { metin = GUI.yazilacak.Length > enFazla ? GUI.yazilacak.Substring(0, enFazla) : GUI.yazilacak; GUI.yazilacak = null; }
            GUI.cizilen.Add("<" + metin + ">");
            return metin;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }

    /// <summary>Oynatıcının ve testlerin ekranla konuştuğu yer; Unity'de yoktur.</summary>
    public static class Ekran
    {
        static IEnumerable<T> Gorunen<T>() where T : Behaviour =>
            Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(c => c.enabled).SelectMany(c => c.GetComponentsInChildren<T>()).Where(b => b.enabled).Distinct();

        /// <summary>Yazısı bununla başlayan düğmeye tıklar (uGUI, yoksa bir sonraki OnGUI'de IMGUI).</summary>
        public static void Tikla(string metin)
        {
            var d = Gorunen<Button>().FirstOrDefault(b => b.interactable && b.GetComponentInChildren<Text>()?.text.StartsWith(metin) == true);
            if (d) d.onClick.Invoke();
            else GUI.tiklanacak = metin;
        }

        /// <summary>Ekrandaki ilk yazı alanına yazar.</summary>
        public static void Yaz(string metin)
        {
            var a = Gorunen<InputField>().FirstOrDefault(f => f.interactable);
            if (a) a.text = metin;
            else GUI.yazilacak = metin;
        }

        /// <summary>Ekranda görünen yazılar: düğmeler [ ] içinde, yazı alanları &lt; &gt; içinde.</summary>
        public static List<string> Metinler()
        {
            var l = new List<string>(GUI.sonCizilen);
            foreach (var t in Gorunen<Text>())
            {
                if (string.IsNullOrEmpty(t.text)) continue;
                var p = t.transform.parent;
                l.Add(p && p.GetComponent<Button>() ? "[" + t.text + "]" : p && p.GetComponent<InputField>() ? "<" + t.text + ">" : t.text);
            }
            return l;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : Graphic { }
    public class GraphicRaycaster : Behaviour { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        string metin = "";
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public string text
        {
            get { return metin; }
            set
            {
                metin = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                if (textComponent) textComponent.text = metin;
                if (placeholder) placeholder.enabled = metin.Length == 0;
            }
        }
    }
}
