/*
 * Holds the shared state of the partial MainUI MonoBehaviour: lazily created audio, sounds, UI
 * widget templates, sprites, and the references to HUD and menu elements that the rest of the
 * class works with. Each lazy property checks its backing field for null, builds the object once,
 * and caches it. The widget properties then return a fresh clone of their cached, styled template
 * on every read. The sound, sprite and CachedSprites properties return the cached object itself.
 * Sprite building and widget styling read textures through the static mainUI and fonts by name, so
 * mainUI and its manifestTextures must be ready before any of them is first read.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UI;
using Mech3DotNet;
using System;
using UnityEngine.Events;


public partial class MainUI : MonoBehaviour {

    private GUISkin default2DSkin;

    /// <summary>
    /// Static, so a single 2D audio source is shared by every MainUI instance rather than one per
    /// component.
    /// </summary>
    private static AudioSource _UIaudio;
    public static AudioSource UIaudio {
        get {
            // Unity's overloaded null check also treats a destroyed component as null, so if the
            // camera object it sat on is gone, a new source is added to whatever Camera.main is at
            // that moment; a camera tagged MainCamera must exist on first read or the gameObject
            // access throws.
            if( _UIaudio == null ) {
                _UIaudio = Camera.main.gameObject.AddComponent<AudioSource>();
                // Bypassing effects, zero doppler and spatialBlend 0 make this a purely 2D source,
                // so UI sounds play at the same level and pitch wherever the camera is or moves.
                _UIaudio.bypassEffects = true;
                _UIaudio.dopplerLevel = 0;
                _UIaudio.spatialBlend = 0;
            }
            return _UIaudio;
        }
    }

    /// <summary>
    /// Each mechlab sound is loaded on its first read through Mech.QuickSoundLoad from a sound name
    /// and a set path, then kept in a static field and reused for the rest of the run.
    /// </summary>
    private static ZSound _mechlab_select;
    public static ZSound mechlab_select {
        get {
            if( _mechlab_select == null ) {
                _mechlab_select = Mech.QuickSoundLoad( "mechlab_move", "SETS/MECHLAB" );
            }
            return _mechlab_select;
        }
    }

    private static ZSound _mechlab_error;
    public static ZSound mechlab_error {
        get {
            if( _mechlab_error == null ) {
                _mechlab_error = Mech.QuickSoundLoad( "mechlab_error", "SETS/MECHLAB" );
            }
            return _mechlab_error;
        }
    }

    /// <summary>
    /// Unlike the select and error sounds, the energy and ballistic sounds are loaded from the
    /// common set rather than the mechlab set.
    /// </summary>
    private static ZSound _mechlab_energy;
    public static ZSound mechlab_energy {
        get {
            if( _mechlab_energy == null ) {
                _mechlab_energy = Mech.QuickSoundLoad( "energy_recharge", "SETS/common" );
            }
            return _mechlab_energy;
        }
    }

    private static ZSound _mechlab_ballistic;
    public static ZSound mechlab_ballistic {
        get {
            if( _mechlab_ballistic == null ) {
                _mechlab_ballistic = Mech.QuickSoundLoad( "ammo_reload", "SETS/common" );
            }
            return _mechlab_ballistic;
        }
    }

    /// <summary>
    /// Per instance, unlike the static sounds above; created on first read and reused afterwards.
    /// </summary>
    private CachedSprites _cachedSprites;
    public CachedSprites cachedSprites {
        get {
            if( _cachedSprites == null ) {
                _cachedSprites = new CachedSprites();
            }
            return _cachedSprites;
        }
    }

    /// <summary>
    /// Widget properties share one pattern: the first read instantiates the prefab from Resources
    /// and keeps it as a styled template, and every read, including the first, returns a separate
    /// clone of it. Callers can therefore reparent or restyle what they get without affecting the
    /// template or other clones.
    /// </summary>
    private Slider _slider;
    public Slider slider {
        get {
            if( _slider == null ) {
                // Resources.Load gives null for a missing path and Instantiate then throws, so the
                // prefab must stay at UIPrefabs/Slider under a Resources folder.
                _slider = GameObject.Instantiate( Resources.Load("UIPrefabs/Slider") as GameObject ).GetComponent<Slider>();
            }
            // The template itself stays a live object in the scene, and each returned clone gets
            // Unity's "(Clone)" name suffix.
            return GameObject.Instantiate(_slider.gameObject).GetComponent<Slider>();
        }
    }

    private InputField _inputField1;
    public InputField inputField1 {
        get {
            if( _inputField1 == null ) {
                _inputField1 = GameObject.Instantiate( Resources.Load("UIPrefabs/InputField") as GameObject ).GetComponent<InputField>();
                // Renaming the template means clones come out as "InputField(Clone)" instead of
                // stacking a second "(Clone)" suffix onto the already cloned template's name.
                _inputField1.gameObject.name = "InputField";
                var bkg = _inputField1.GetComponent<Image>();
                bkg.sprite = sprite_dropDownGraphic1;
                // Sliced mode draws the sprite's border regions unstretched, so the background can
                // resize without distorting its corners; this depends on the borders set where
                // sprite_dropDownGraphic1 is built.
                bkg.type = Image.Type.Sliced;

                // Placeholder and entered text both take the face and color of the font named
                // main_darkgreen, looked up in fonts by name while the template is built.
                var ph = _inputField1.placeholder.gameObject.GetComponent<Text>();
                var zfont = ZFont.GetByName( fonts, "main_darkgreen" );
                ph.font = zfont.typeFace;
                ph.color = zfont.color;

                var text_field = _inputField1.textComponent.gameObject.GetComponent<Text>();
                var zfont2 = ZFont.GetByName( fonts, "main_darkgreen" );
                text_field.font = zfont2.typeFace;
                text_field.color = zfont2.color;
            }
            return GameObject.Instantiate(_inputField1.gameObject).GetComponent<InputField>();
        }
    }

    private UnityEngine.UI.Toggle _toggle1;
    public UnityEngine.UI.Toggle toggle1 {
        get {
            if( _toggle1 == null ) {
                _toggle1 = GameObject.Instantiate( Resources.Load("UIPrefabs/Toggle") as GameObject ).GetComponent<UnityEngine.UI.Toggle>();
                // Child 0 is taken as the box background and its own child 0 as the check mark, so
                // the prefab must keep that child order or the checked and unchecked sprites land
                // on the wrong images.
                _toggle1.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = sprite_unchecked;
                _toggle1.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().sprite = sprite_checked;
            }
            return GameObject.Instantiate(_toggle1.gameObject).GetComponent<UnityEngine.UI.Toggle>();
        }
    }

    private UnityEngine.UI.Toggle _toggleLabel1;
    public UnityEngine.UI.Toggle toggleLabel1 {
        get {
            if( _toggleLabel1 == null ) {
                // Styled exactly like toggle1 but built from the ToggleLabel prefab, which must
                // keep the same child layout.
                _toggleLabel1 = GameObject.Instantiate( Resources.Load("UIPrefabs/ToggleLabel") as GameObject ).GetComponent<UnityEngine.UI.Toggle>();
                _toggleLabel1.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = sprite_unchecked;
                _toggleLabel1.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().sprite = sprite_checked;
            }
            return GameObject.Instantiate(_toggleLabel1.gameObject).GetComponent<UnityEngine.UI.Toggle>();
        }
    }

    private Dropdown _dropDown1;
    public Dropdown dropDown1 {
        get {
            if( _dropDown1 == null ) {
                _dropDown1 = GameObject.Instantiate( Resources.Load("UIPrefabs/Dropdown") as GameObject ).GetComponent<Dropdown>();
                // The closed control and the popup list template share one background sprite.
                _dropDown1.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
                _dropDown1.template.gameObject.GetComponent<Image>().sprite = sprite_dropDownGraphic1;

                // An Image is added to the list content only once, on the template, so clones
                // inherit the sliced background instead of each adding another component.
                var cont = _dropDown1.template.GetComponent<ScrollRect>().content.gameObject.AddComponent<UnityEngine.UI.Image>();
                cont.sprite = sprite_dropDownGraphic1;
                cont.type = Image.Type.Sliced;


                // The first child of the content is the item that Unity's Dropdown copies for each
                // option, so styling it here styles every option row of every clone.
                var toggle = _dropDown1.template.GetComponent<ScrollRect>().content.gameObject.transform.GetChild(0).GetComponent<Toggle>();
                // Rows are transparent at rest. Highlight and press use the same green at alpha 62
                // and 127 out of 255, roughly 24% and 50% opacity. Fields not set here keep the
                // ColorBlock struct's zeroed defaults.
                var cols = new ColorBlock();
                cols.normalColor = Color.clear;
                cols.highlightedColor = new Color32(119, 180, 125, 62);
                cols.pressedColor = new Color32(119, 180, 125, 127);
                cols.colorMultiplier = 1;
                // A multiplier of 1 leaves the colors as given, and each state change fades over
                // 0.125 seconds.
                cols.fadeDuration = 0.125f;
                toggle.colors = cols;
                toggle.graphic.gameObject.GetComponent<Image>().sprite = sprite_hud_weapon_chain;
                SetRectSizeFull( toggle.graphic.gameObject.GetComponent<Image>().rectTransform, 1 );

                var scrollBar = _dropDown1.template.GetComponent<ScrollRect>().verticalScrollbar;
                // The scrollbar handle gets a visible sprite while its track is made fully
                // transparent.
                scrollBar.handleRect.gameObject.GetComponent<Image>().sprite = mLabContainer3;
                scrollBar.gameObject.GetComponent<Image>().color = Color.clear;
                                
                // Item text copies the caption's font and color so the opened list matches the
                // closed control.
                _dropDown1.captionText.font = ZFont.GetByName( fonts, "main_darkgreen" ).typeFace;
                _dropDown1.captionText.color = ZFont.GetByName( fonts, "main_darkgreen" ).color;
                _dropDown1.itemText.font = _dropDown1.captionText.font;
                _dropDown1.itemText.color = _dropDown1.captionText.color;

                // Child 1 of the dropdown root is treated as the arrow image, so the prefab's
                // child order must stay fixed.
                _dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = sprite_arrowdnmp_normal;
                SetRectSizeFull( _dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().rectTransform, 1 );
                _dropDown1.gameObject.name = "Dropdown";
            }
            return GameObject.Instantiate(_dropDown1.gameObject).GetComponent<Dropdown>();
        }
    }

    private ScrollRect _scrollRect;
    public ScrollRect scrollRect {
        get {
            if( _scrollRect == null ) {
                // Tuned once on the template. Sensitivity 20 scales mouse-wheel steps, and zero
                // elasticity with Clamped movement stops content at its edges without bouncing.
                // The vertical scrollbar stays visible even when the content fits.
                _scrollRect = GameObject.Instantiate( Resources.Load("UIPrefabs/Scroll View") as GameObject ).GetComponent<ScrollRect>();
                _scrollRect.gameObject.name = "ScrollView";
                _scrollRect.scrollSensitivity = 20;
                _scrollRect.elasticity = 0;
                _scrollRect.movementType = ScrollRect.MovementType.Clamped;
                _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            }
            return GameObject.Instantiate(_scrollRect.gameObject).GetComponent<ScrollRect>();
        }
    }

    public MainUI.MechLab mechLab;
    private Sprite _sprite_messageBox;
    public Sprite sprite_messageBox {
        get {
            if( _sprite_messageBox == null ) {
                // The texture is read through the static mainUI rather than this instance, so
                // mainUI must already point at a MainUI whose manifestTextures holds the key, or
                // this read fails.
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "message_box" );
                // Clamp stops edge pixels from sampling the opposite side when the sprite is
                // filtered or stretched. It changes the texture object returned for this key, not
                // just this sprite.
                tex.wrapMode = TextureWrapMode.Clamp;
                // Borders of 3 pixels on the left, bottom, right and top make this sprite
                // nine-sliced, so a message box can stretch to any size while its 3-pixel frame
                // keeps its shape.
                var borderSize = new Vector4(3, 3, 3, 3);
                // The rect spans the whole texture, the pivot is centered, 100 pixels make one
                // unit, extrude is 0, and FullRect builds a plain quad mesh instead of a tight
                // outline.
                _sprite_messageBox = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect, borderSize );
            }
            return _sprite_messageBox;
        }
    }
    private Sprite _sprite_unchecked;
    public Sprite sprite_unchecked {
        get {
            if( _sprite_unchecked == null ) {
                // The check box sprites have no border, so they scale as a whole rather than
                // nine-slicing.
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "unchecked" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_unchecked = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_unchecked;
        }
    }
    private Sprite _sprite_checked;
    public Sprite sprite_checked {
        get {
            if( _sprite_checked == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "checked" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_checked = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_checked;
        }
    }
    private Sprite _sprite_progressFilled;
    public Sprite sprite_progressFilled {
        get {
            if( _sprite_progressFilled == null ) {
                // Filled and unfilled slider art become two separate borderless sprites built the
                // same way, so a progress display can layer or swap them.
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "sliderfilled" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_progressFilled = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_progressFilled;
        }
    }
    private Sprite _sprite_progressUnfilled;
    public Sprite sprite_progressUnfilled {
        get {
            if( _sprite_progressUnfilled == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "sliderunfilled" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_progressUnfilled = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_progressUnfilled;
        }
    }

    private Sprite _sprite_Mechlab_AcceptGreen;
    public Sprite sprite_Mechlab_AcceptGreen {
        get {
            if( _sprite_Mechlab_AcceptGreen == null ) {
                // The mechlab accept and icon sprites follow the same clamp-and-create steps, each
                // under its own texture key.
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "lab_accept_green" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_Mechlab_AcceptGreen = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_Mechlab_AcceptGreen;
        }
    }
    private Sprite _sprite_Mechlab_Groups;
    public Sprite sprite_Mechlab_Groups {
        get {
            if( _sprite_Mechlab_Groups == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "lab_icon5_green" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_Mechlab_Groups = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_Mechlab_Groups;
        }
    }
    private Sprite _sprite_Mechlab_mainEdit;
    public Sprite sprite_Mechlab_mainEdit {
        get {
            if( _sprite_Mechlab_mainEdit == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "lab_icon4_green" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_Mechlab_mainEdit = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_Mechlab_mainEdit;
        }
    }
    private Sprite _sprite_Mechlab_overview;
    public Sprite sprite_Mechlab_overview {
        get {
            if( _sprite_Mechlab_overview == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "lab_icon1_green" );
                tex.wrapMode = TextureWrapMode.Clamp;
                _sprite_Mechlab_overview = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_Mechlab_overview;
        }
    }


    /// <summary>
    /// Unlike the sprites above, the HUD arrow and reticle sprites leave wrapMode alone and keep
    /// whatever mode their manifest texture already has.
    /// </summary>
    private Sprite _sprite_HUD_enArrowDown;
    public Sprite sprite_HUD_enArrowDown {
        get {
            if( _sprite_HUD_enArrowDown == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_enarrow_down" );
                _sprite_HUD_enArrowDown = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_enArrowDown;
        }
    }
    private Sprite _sprite_HUD_enArrowUp;
    public Sprite sprite_HUD_enArrowUp {
        get {
            if( _sprite_HUD_enArrowUp == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_enarrow_up" );
                _sprite_HUD_enArrowUp = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_enArrowUp;
        }
    }
    private Sprite _sprite_HUD_enArrowLeft;
    public Sprite sprite_HUD_enArrowLeft {
        get {
            if( _sprite_HUD_enArrowLeft == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_enarrow_left" );
                _sprite_HUD_enArrowLeft = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_enArrowLeft;
        }
    }
    private Sprite _sprite_HUD_enArrowRight;
    public Sprite sprite_HUD_enArrowRight {
        get {
            if( _sprite_HUD_enArrowRight == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_enarrow_right" );
                _sprite_HUD_enArrowRight = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_enArrowRight;
        }
    }
    private Sprite _sprite_HUD_allyArrowDown;
    public Sprite sprite_HUD_allyArrowDown {
        get {
            if( _sprite_HUD_allyArrowDown == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_allyarrow_down" );
                _sprite_HUD_allyArrowDown = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_allyArrowDown;
        }
    }
    private Sprite _sprite_HUD_allyArrowUp;
    public Sprite sprite_HUD_allyArrowUp {
        get {
            if( _sprite_HUD_allyArrowUp == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_allyarrow_up" );
                _sprite_HUD_allyArrowUp = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_allyArrowUp;
        }
    }
    private Sprite _sprite_HUD_allyArrowLeft;
    public Sprite sprite_HUD_allyArrowLeft {
        get {
            if( _sprite_HUD_allyArrowLeft == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_allyarrow_left" );
                _sprite_HUD_allyArrowLeft = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_allyArrowLeft;
        }
    }
    private Sprite _sprite_HUD_allyArrowRight;
    public Sprite sprite_HUD_allyArrowRight {
        get {
            if( _sprite_HUD_allyArrowRight == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "hud_allyarrow_right" );
                _sprite_HUD_allyArrowRight = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_allyArrowRight;
        }
    }
    /// <summary>
    /// The four reticle properties are named by color while their texture keys use different words,
    /// so when replacing art, match by the key passed to GetTexture rather than by the property
    /// name.
    /// </summary>
    private Sprite _sprite_HUD_reticleBlue;
    public Sprite sprite_HUD_reticleBlue {
        get {
            if( _sprite_HUD_reticleBlue == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "ret_cant" );
                _sprite_HUD_reticleBlue = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_reticleBlue;
        }
    }
    private Sprite _sprite_HUD_reticleGreen;
    public Sprite sprite_HUD_reticleGreen {
        get {
            if( _sprite_HUD_reticleGreen == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "ret_off" );
                _sprite_HUD_reticleGreen = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_reticleGreen;
        }
    }
    private Sprite _sprite_HUD_reticleYellow;
    public Sprite sprite_HUD_reticleYellow {
        get {
            if( _sprite_HUD_reticleYellow == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "ret_over" );
                _sprite_HUD_reticleYellow = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_reticleYellow;
        }
    }
    private Sprite _sprite_HUD_reticleRed;
    public Sprite sprite_HUD_reticleRed {
        get {
            if( _sprite_HUD_reticleRed == null ) {
                var tex = ZTexture.GetTexture( mainUI.manifestTextures, "ret_on" );
                _sprite_HUD_reticleRed = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect );
            }
            return _sprite_HUD_reticleRed;
        }
    }
    private Sprite _sprite_UI_cursorOrange;
    private Sprite _sprite_hud_weapon_chain;
    private Sprite _sprite_lab_togglel_green;
    private Sprite _sprite_lab_toggler_green;
    private Sprite _sprite_arrowdnmp_normal;
    private Sprite _dropDownGraphic1;

    private Sprite _dropDownGraphic2;


    private Material _radarMat;
    private Material _radarMaskMat;
    private Material _targetingTriangleMat;

    static Texture2D _bogus;

    public float timer = 0;
    private ZSound takeOff;
    private Stage _stage;
    
    /// <summary>
    /// Name-keyed texture table that every lazy sprite property reads, through mainUI, with
    /// ZTexture.GetTexture.
    /// </summary>
    public Dictionary<string,ZTexture> manifestTextures;
    /// <summary>
    /// Static reference that the sprite properties depend on; it has to be assigned before the
    /// first sprite, toggle, dropdown or input field template is built.
    /// </summary>
    public static MainUI mainUI;
    public Canvas gameCanvas;
    private Dictionary<string,ZFont> _fonts;


    public UnityEngine.UI.Image HUD;
    public UnityEngine.UI.Image rGUI;
    public WeaponRackUI weapons;
    public RadarUI radarUI;
    ReticleZoom _retZoom;
    public Reticle reticle;
    public HTALPanel htalPlayer;
    public HTALPanel htalOther;
    public TargetingTriangle _targeting;
    private SpeedMeter _speedMeter;
    private HeatBar _heatBar;

    public Material defaultMaterial;

    public UnityEngine.UI.RawImage disclaimerSplash;
    

    public UnityEngine.UI.Image swipe;
    private UnityEngine.UI.Image loadingBar1;
    private UnityEngine.UI.Image loadingBar1Parent;
    public UnityEngine.UI.RawImage commonBG;
    private Dropdown dropDownWorld;
    private Dropdown dropDownMission;

    RectTransform page_Main;
    RectTransform page_MultiplayerSetup;


    public HDock HUDdock;
    public UnityEngine.UI.Image cursorUI;

    private Button launch;

    private Material swipeMat;
    int mat_swipeOpen;
    int mat_swipeClose;
    int mat_swipeLetterOpen;
    int mat_swipeColor;

    Vector2 GUIscrollPos = Vector2.zero;
    bool console = false;
}
