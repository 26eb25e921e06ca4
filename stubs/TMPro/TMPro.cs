// Stand-in for TextMesh Pro (TMPro): texts hold their strings and lay them out as a plain grid of
// fixed-width characters (width fontSize/2, line height 1.2 fontSize) so character, link and mesh
// info and preferred sizes exist; nothing is drawn. The focused input field takes the keyboard.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
        Converted = 65535,
    }

    public enum TMP_TextElementType { Character = 0, Sprite = 1 }
    public enum AtlasPopulationMode { Static = 0, Dynamic = 1, DynamicOS = 2 }

    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();

        /// <summary>A font asset for the font; no atlas is rendered.</summary>
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true) =>
            new TMP_FontAsset
            {
                name = font?.name,
                material = new Material(Shader.Find("TextMeshPro/Distance Field")),
            };
    }

    public class TMP_SpriteCharacter
    {
        public string name { get; set; }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; set; } = new List<TMP_SpriteCharacter>();

        internal int IndexOf(string spriteName)
        {
            for (int i = 0; i < spriteCharacterTable.Count; i++)
                if (spriteCharacterTable[i].name == spriteName) return i;
            return -1;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public TMP_TextElementType elementType;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public TMP_SpriteAsset spriteAsset;
        public int spriteIndex;
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        internal int firstCharacter, lastCharacter;

        public string GetLinkID() => id ?? "";
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
        public TMP_MeshInfo[] meshInfo = Array.Empty<TMP_MeshInfo>();

        /// <summary>A copy of each mesh's vertex data, so callers can animate from the rest positions.</summary>
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++)
            {
                copy[i] = meshInfo[i];
                copy[i].vertices = (Vector3[])meshInfo[i].vertices.Clone();
                copy[i].colors32 = (Color32[])meshInfo[i].colors32.Clone();
            }
            return copy;
        }
    }

    public static class ShaderUtilities
    {
        public static int ID_GlowColor = Shader.PropertyToID("_GlowColor");
    }

    public abstract class TMP_Text : Graphic, ILayoutElement
    {
        internal const float CharWidth = 0.5f, LineHeight = 1.2f;

        private string _text = "";
        private float _fontSize = 36f;
        private Material _fontMaterial;
        private TMP_TextInfo _textInfo;
        private bool _dirty = true;

        public virtual string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value ?? "";
                _dirty = true;
                SetLayoutDirty();
            }
        }

        public float fontSize { get => _fontSize; set { _fontSize = value; _dirty = true; SetLayoutDirty(); } }
        /// <summary>
        /// Alignment is stored but the layout never reads it, so text is always placed from the
        /// top-left corner inside the margin. TMP positions lines according to alignment.
        /// </summary>
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Vector4 margin { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }

        public float alpha
        {
            get => color.a;
            set { var c = color; color = new Color(c.r, c.g, c.b, value); }
        }

        public Material fontSharedMaterial
        {
            get => _fontMaterial ?? material;
            set => _fontMaterial = value;
        }

        /// <summary>As in TMP: reading gives this text its own copy of the shared material.</summary>
        public Material fontMaterial
        {
            get
            {
                var shared = fontSharedMaterial;
                if (shared != null && !shared.name.EndsWith(" (Instance)"))
                    _fontMaterial = new Material(shared) { name = shared.name + " (Instance)" };
                return _fontMaterial ?? shared;
            }
            set => _fontMaterial = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Reading this rebuilds the layout whenever the text or font size changed since
                // the last build. TMP's property does not regenerate anything; there the info
                // changes only when the mesh is generated.
                if (_textInfo == null || _dirty) ForceMeshUpdate();
                return _textInfo;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored. Each call replaces textInfo with a new object, so a
            // reference taken earlier keeps the old layout, whereas TMP refills its one text info
            // in place.
            _textInfo = TMP_Layout.Build(this, _text);
            _dirty = false;
        }

        /// <summary>
        /// These methods are empty here, so vertex and colour edits made in textInfo.meshInfo reach
        /// no renderer. In TMP, UpdateVertexData pushes the edited vertex data to the text's meshes
        /// and UpdateGeometry uploads the given mesh.
        /// </summary>
        public void UpdateVertexData() { }
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public void UpdateGeometry(Mesh mesh, int index) { }

        public Vector2 GetPreferredValues() => TMP_Layout.Measure(_text, _fontSize, margin);

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Turns a rich text string into the laid-out characters, links and quads of a TMP_TextInfo.</summary>
    internal static class TMP_Layout
    {
        private struct Element
        {
            public char Character;
            public bool IsSprite;
            public string SpriteName;
            public byte Alpha;
        }

        /// <summary>Splits the string into visible elements; tags are dropped, links and line breaks recorded.</summary>
        private static List<Element> Parse(string s, List<(string id, int first, int last)> links)
        {
            var elements = new List<Element>();
            byte alpha = 255;
            string openLink = null;
            int linkStart = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '<')
                {
                    int close = s.IndexOf('>', i + 1);
                    if (close > i + 1)
                    {
                        string tag = s.Substring(i + 1, close - i - 1);
                        string lower = tag.ToLowerInvariant();
                        // Any tag starting with a letter or '#' is hidden, including tags TMP does
                        // not recognise, which TMP shows as literal text. Only alpha, br, sprite
                        // and link tags have an effect here; colour, size and style tags change
                        // nothing.
                        if (IsTag(tag))
                        {
                            if (lower.StartsWith("alpha=#") && tag.Length >= 9)
                                alpha = Convert.ToByte(tag.Substring(7, 2), 16);
                            else if (lower == "br")
                                elements.Add(new Element { Character = '\n', Alpha = alpha });
                            else if (lower.StartsWith("sprite"))
                                elements.Add(new Element { Character = '\u25A0', IsSprite = true, SpriteName = SpriteName(tag), Alpha = alpha });
                            else if (lower.StartsWith("link="))
                            {
                                openLink = tag.Substring(5).Trim('"', '\'');
                                linkStart = elements.Count;
                            }
                            else if (lower == "/link" && openLink != null)
                            {
                                links.Add((openLink, linkStart, elements.Count - 1));
                                openLink = null;
                            }
                            i = close;
                            continue;
                        }
                    }
                }
                if (ch == '\r') continue;
                elements.Add(new Element { Character = ch, Alpha = alpha });
            }
            return elements;
        }

        private static bool IsTag(string tag)
        {
            if (tag.Length == 0) return false;
            char c = tag[0] == '/' && tag.Length > 1 ? tag[1] : tag[0];
            return char.IsLetter(c) || c == '#';
        }

        private static string SpriteName(string tag)
        {
            int n = tag.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
            if (n >= 0) return tag.Substring(n + 5).Trim().Trim('"', '\'');
            int eq = tag.IndexOf('=');
            return eq >= 0 ? tag.Substring(eq + 1).Trim().Trim('"', '\'') : "";
        }

        public static Vector2 Measure(string s, float fontSize, Vector4 margin)
        {
            var elements = Parse(s ?? "", new List<(string, int, int)>());
            int longest = 0, current = 0, lines = elements.Count == 0 ? 0 : 1;
            foreach (var e in elements)
            {
                if (e.Character == '\n') { lines++; current = 0; continue; }
                current++;
                longest = Math.Max(longest, current);
            }
            return new Vector2(longest * fontSize * TMP_Text.CharWidth + margin.x + margin.z,
                lines * fontSize * TMP_Text.LineHeight + margin.y + margin.w);
        }

        public static TMP_TextInfo Build(TMP_Text owner, string s)
        {
            var links = new List<(string id, int first, int last)>();
            var elements = Parse(s, links);
            float w = owner.fontSize * TMP_Text.CharWidth, h = owner.fontSize * TMP_Text.LineHeight;
            var info = new TMP_TextInfo { characterCount = elements.Count };
            info.characterInfo = new TMP_CharacterInfo[elements.Count];
            var vertices = new Vector3[elements.Count * 4];
            var colors = new Color32[elements.Count * 4];
            var baseColor = Texture2D.ToColor32(owner.color);
            int line = 0, col = 0;
            for (int i = 0; i < elements.Count; i++)
            {
                var e = elements[i];
                float x = owner.margin.x + col * w, top = -owner.margin.y - line * h, bottom = top - h;
                var ci = new TMP_CharacterInfo
                {
                    character = e.Character,
                    elementType = e.IsSprite ? TMP_TextElementType.Sprite : TMP_TextElementType.Character,
                    materialReferenceIndex = 0,
                    vertexIndex = i * 4,
                    bottomLeft = new Vector3(x, bottom, 0),
                    topRight = new Vector3(x + w, top, 0),
                };
                var color = new Color32(baseColor.r, baseColor.g, baseColor.b, (byte)(baseColor.a * e.Alpha / 255));
                if (e.IsSprite)
                {
                    var asset = owner.spriteAsset ??= new TMP_SpriteAsset { name = "Default Sprite Asset" };
                    int index = asset.IndexOf(e.SpriteName);
                    if (index < 0)
                    {
                        // A placeholder sprite asset holds a sprite under every name it is asked for.
                        asset.spriteCharacterTable.Add(new TMP_SpriteCharacter { name = e.SpriteName });
                        index = asset.spriteCharacterTable.Count - 1;
                    }
                    ci.spriteAsset = asset;
                    ci.spriteIndex = index;
                }
                info.characterInfo[i] = ci;
                vertices[i * 4] = ci.bottomLeft;
                vertices[i * 4 + 1] = new Vector3(x, top, 0);
                vertices[i * 4 + 2] = ci.topRight;
                vertices[i * 4 + 3] = new Vector3(x + w, bottom, 0);
                for (int k = 0; k < 4; k++) colors[i * 4 + k] = color;
                if (e.Character == '\n') { line++; col = 0; }
                else col++;
            }
            info.lineCount = elements.Count == 0 ? 0 : line + 1;
            info.meshInfo = new[] { new TMP_MeshInfo { mesh = new Mesh(), vertices = vertices, colors32 = colors } };
            info.meshInfo[0].mesh.vertices = vertices;
            info.linkInfo = new TMP_LinkInfo[links.Count];
            for (int i = 0; i < links.Count; i++)
                info.linkInfo[i] = new TMP_LinkInfo { id = links[i].id, firstCharacter = links[i].first, lastCharacter = links[i].last };
            return info;
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link whose characters contain the point, or -1. Without a camera the point
        /// is taken in the text's plane, as for an overlay canvas.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            // The camera argument is ignored even when one is given, so position must already be a
            // world point. TMP maps the screen position into the text's rectangle through that
            // camera.
            if (text == null) return -1;
            var info = text.textInfo;
            var p = text.transform.InverseTransformPoint(position);
            for (int l = 0; l < info.linkInfo.Length; l++)
            {
                var link = info.linkInfo[l];
                for (int k = link.firstCharacter; k <= link.lastCharacter; k++)
                {
                    var c = info.characterInfo[k];
                    if (p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y) return l;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// A text field: while focused it takes each frame's typed characters (Input.inputString):
    /// backspace deletes, Return submits and ends the edit, others pass onValidateInput and are inserted.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";
        private int _anchor, _focus;
        private bool _focused;
        private bool _activating;

        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool onFocusSelectAll { get; set; } = true;
        public bool readOnly { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused => _focused;

        public string text
        {
            get => _text;
            set => SetText(value);
        }

        private void SetText(string value)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == _text) return;
            _text = value;
            _anchor = Math.Min(_anchor, _text.Length);
            _focus = Math.Min(_focus, _text.Length);
            onValueChanged.Invoke(_text);
        }

        public int caretPosition
        {
            get => _focus;
            set { _focus = _anchor = Math.Clamp(value, 0, _text.Length); }
        }

        public int selectionAnchorPosition { get => _anchor; set => _anchor = Math.Clamp(value, 0, _text.Length); }
        public int selectionFocusPosition { get => _focus; set => _focus = Math.Clamp(value, 0, _text.Length); }

        /// <summary>
        /// Makes the field the selected object, which unfocuses the one selected before, and focuses it
        /// at the frame's end, after it has taken this frame's typed text (as the engine's field takes
        /// the focus in its next update).
        /// </summary>
        public void ActivateInputField()
        {
            var events = EventSystem.current;
            if (!_focused && !events.alreadySelecting) events.SetSelectedGameObject(gameObject);
            _activating = true;
        }

        private void DeactivateInputField()
        {
            if (!_focused) return;
            _focused = false;
            onEndEdit.Invoke(_text);
        }

        public void MoveTextEnd(bool shift)
        {
            _focus = _text.Length;
            if (!shift) _anchor = _focus;
        }

        public void MoveToEndOfLine(bool shift, bool ctrl)
        {
            int end = _text.IndexOf('\n', _focus);
            _focus = ctrl || end < 0 ? _text.Length : end;
            if (!shift) _anchor = _focus;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            _activating = false;
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(TakeTypedText());
        }

        protected override void OnDisable()
        {
            _activating = false;
            DeactivateInputField();
            base.OnDisable();
        }

        // The field takes each frame's typed text at the frame's end, after the frame's key events
        // have been delivered (OnGUI), as a handler of the key may make the field writable; then a
        // focus asked for in the frame takes effect.
        private System.Collections.IEnumerator TakeTypedText()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                if (_focused && !readOnly && IsInteractable())
                {
                    // Only characters in Input.inputString reach the field, so arrow keys, copy
                    // and paste do nothing here, unlike in TMP_InputField.
                    foreach (char c in Input.inputString)
                    {
                        if (!_focused) break;
                        Type(c);
                    }
                }
                if (!_activating) continue;
                _activating = false;
                if (_focused) continue;
                _focused = true;
                if (onFocusSelectAll) { _anchor = 0; _focus = _text.Length; }
                else _anchor = _focus;
            }
        }

        private void Type(char c)
        {
            int start = Math.Min(_anchor, _focus), end = Math.Max(_anchor, _focus);
            if (c == '\b')
            {
                if (end > start) Replace(start, end, "");
                else if (start > 0) Replace(start - 1, start, "");
                return;
            }
            // Return always submits and ends the edit here, as in a single-line TMP field. There
            // is no line type, so a newline can never be typed.
            if (c == '\n' || c == '\r')
            {
                onSubmit.Invoke(_text);
                DeactivateInputField();
                return;
            }
            if (char.IsControl(c)) return;
            Insert(start, end, c);
        }

        private void Insert(int start, int end, char c)
        {
            if (onValidateInput != null)
            {
                c = onValidateInput(_text, start, c);
                if (c == '\0') return;
            }
            if (characterLimit > 0 && _text.Length - (end - start) >= characterLimit) return;
            Replace(start, end, c.ToString());
        }

        private void Replace(int start, int end, string with)
        {
            var next = _text.Substring(0, start) + with + _text.Substring(end);
            SetText(next);
            _anchor = _focus = Math.Min(start + with.Length, _text.Length);
        }
    }
}
