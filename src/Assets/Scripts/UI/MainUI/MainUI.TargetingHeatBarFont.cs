/*
 * Draws per-mech HUD pieces on MainUI.mainUI: a targeting triangle that follows the owner mech's
 * target on screen, and a heat bar. The triangle's Update, run each frame, projects the target
 * into screen space and eases its size in. When the target is off screen it puts an edge arrow in
 * enemy or ally colours. It also writes a line thickness into the targetingTriangleMat material
 * held by MainUI. The heat bar fades in and out with the owner's power and tears itself down once
 * its owner is not a Mech. ZFont builds the font table from the game's "fonts" data block and
 * resolves names against it with a fallback.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Mech3AxInterop;

public partial class MainUI : MonoBehaviour {
    public partial class TargetingTriangle {
        /// <summary>
        /// Both images are parented to MainUI.mainUI, so MainUI.mainUI must exist first; the arrow
        /// starts hidden and ignores raycasts so it never blocks clicks, and its rect is sized from
        /// its first sprite.
        /// </summary>
        public TargetingTriangle(object ownr) {
            owner = ownr;
            triangle = CreateImageRect(MainUI.mainUI.transform);
            triangle.material = MainUI.mainUI.targetingTriangleMat;
            lineThickness = Shader.PropertyToID("_Thickness");
            outOfViewArrow = CreateImageRect(MainUI.mainUI.transform);
            outOfViewArrow.raycastTarget = false;
            outOfViewArrow.sprite = MainUI.mainUI.sprite_HUD_enArrowUp;
            SetRectSizeToSprite(outOfViewArrow);
            outOfViewArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Gives the owner only when it is a Mech; any other owner type yields null, which in turn
        /// makes enable false and hides the triangle.
        /// </summary>
        public Mech mechOwner {
            get {
                return owner == null ? null : owner is Mech ? owner as Mech : null;
            }
        }

        public Mech targetedMech {
            get {
                return mechOwner != null ? mechOwner.targetMech : null;
            }
        }

        /// <summary>
        /// Reads the target body on every call and caches it; when the target changes, sizeMult
        /// jumps to 10 so the triangle shrinks in from ten times its size, and offset becomes the
        /// body's centre in the body's local space, so currentTargetPos keeps tracking the centre
        /// as the body moves and turns; a null target resets offset to zero.
        /// </summary>
        public Transform targetTransform {
            get {
                Transform ret = null;
                if (mechOwner != null) {
                    ret = mechOwner.targetMainBody;
                }
                if (ret != _targetTransform) {
                    Vector3 centerOffset = Vector3.zero;
                    _targetTransform = ret;
                    if (ret != null) {
                        sizeMult = 10f;
                        centerOffset = ret.InverseTransformPoint(mechOwner.targetMainBodyCenter);
                    }
                    offset = centerOffset;
                }
                return _targetTransform;
            }
        }

        /// <summary>
        /// True only for a Mech owner whose sensors and power both read true.
        /// </summary>
        bool enable {
            get {
                Mech mech = this.mechOwner;
                if (mech != null) {
                    return mech.sensors ? mechOwner.power : false;
                }
                return false;
            }
        }

        /// <summary>
        /// Dereferences targetTransform, so callers check it for null first, as Update does.
        /// </summary>
        public Vector3 currentTargetPos {
            get {
                return targetTransform.TransformPoint(offset);
            }
        }

        /// <summary>
        /// Tests the triangle's local position, which Update stores relative to screen centre,
        /// against half the screen on each axis with strict bounds; the parked position of minus
        /// one screen width (e.g. -1920 against -960) always reads as off screen.
        /// </summary>
        public bool onScreen {
            get {
                if (targetTransform != null && enable) {
                    int halfWidth = Screen.width / 2;
                    int halfHeight = Screen.height / 2;
                    Vector3 localPos = triangle.rectTransform.localPosition;
                    return localPos.x > -halfWidth && localPos.x < halfWidth && localPos.y > -halfHeight && localPos.y < halfHeight;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// sizeMult is the triangle's scale factor; Update eases it toward sizeMultTarget, which is
        /// 1 while a target is in front and 0 while disabled.
        /// </summary>
        float sizeMultTarget = 1;
        float sizeMult = 10f;


        public void Update() {
            // 256 pixels is the size used when there is no target or the HUD is disabled.
            projectedSize = 32 * 8;
            if (enable) {
                if (targetTransform != null) {
                    Vector3 currentTargetPos = this.currentTargetPos;
                    // In camera space, z above zero means the target is in front of the camera.
                    Vector3 targetRelativePos = Camera.main.gameObject.transform.InverseTransformPoint(currentTargetPos);

                    Vector3 guiPosition = Camera.main.WorldToScreenPoint(currentTargetPos);

                    // Projecting a point 15 world units up the camera's axis gives the on-screen
                    // size of 15 units at the target's depth; e.g. if that spans 80 pixels the
                    // triangle is 80 pixels, and it never drops below 32.
                    Vector3 distanceOffset = Camera.main.WorldToScreenPoint(currentTargetPos + Camera.main.gameObject.transform.up * 15f);

                    projectedSize = Math.Max(Vector3.Distance(guiPosition, distanceOffset), 32 * 1);



                    // Moves the origin from the screen's bottom-left corner to its centre, the
                    // frame that onScreen tests against.
                    guiPosition.x -= (Screen.width * 0.5f);
                    guiPosition.y -= (Screen.height * 0.5f);
                    guiPosition.z = 0;


                    int halfWidth = Screen.width / 2;
                    int halfHeight = Screen.height / 2;
                    // A point behind the camera projects mirrored, so instead the triangle is
                    // parked one screen width left of centre; sizeMultTarget keeps its previous
                    // value in that case.
                    if (targetRelativePos.z > 0) {
                        sizeMultTarget = 1f;

                        triangle.rectTransform.localPosition = guiPosition;
                    } else {
                        triangle.rectTransform.localPosition = new Vector3(-Screen.width, 0, 0);
                    }

                    if (!this.onScreen) {
                        outOfViewArrow.gameObject.SetActive(true);

                        Vector3 pos = currentTargetPos;
                        Vector3 screenPosition = Camera.main.WorldToScreenPoint(pos);
                        // A depth of about zero means the point lies in the camera plane and has
                        // no usable projection, so the arrow keeps its last position and sprite.
                        if (!Mathf.Approximately(screenPosition.z, 0)) {
                            Vector3 screenCenter = new Vector3(Screen.width, Screen.height) / 2f;
                            Vector3 deltaPos = screenPosition;
                            deltaPos.z = 0;
                            Vector3 fromCenter = deltaPos - screenCenter;
                            // Behind the camera the projection is inverted, so the direction from
                            // centre is flipped to point toward the target.
                            if (screenPosition.z < 0) {
                                fromCenter = (fromCenter * -1);
                            }


                            // Only positions behind the camera or outside the screen rectangle are
                            // pushed out to an edge; others go straight to the clamp below.
                            if (screenPosition.z < 0 || screenPosition.x > Screen.width || screenPosition.x < 0 || screenPosition.y > Screen.height || screenPosition.y < 0) {
                                Vector3 normalized = fromCenter.normalized;
                                // Keeps both components non-zero so the edge divisions below never
                                // divide by zero.
                                if (normalized.x == 0) {
                                    normalized.x = 0.01f;
                                }
                                if (normalized.y == 0) {
                                    normalized.y = 0.01f;
                                }


                                // Scales the direction until it meets a side or the top/bottom;
                                // the shorter vector is the edge hit first. Example: 1920x1080,
                                // direction (0.8, 0.6): side length 1200, top length 900, so top
                                // wins at (1680, 1080).
                                Vector3 toSideEdge = normalized * (screenCenter.x / Mathf.Abs(normalized.x));
                                Vector3 toTopBottomEdge = normalized * (screenCenter.y / Mathf.Abs(normalized.y));
                                if (toSideEdge.sqrMagnitude < toTopBottomEdge.sqrMagnitude) {
                                    screenPosition = screenCenter + toSideEdge;
                                } else {
                                    screenPosition = screenCenter + toTopBottomEdge;
                                }

                            }



                            // Pulls the arrow 70 pixels inside every edge so it stays fully
                            // visible; the example above becomes (1680, 1010).
                            float clampOffset = 70;
                            screenPosition.z = 0;
                            screenPosition.x = Mathf.Clamp(screenPosition.x, clampOffset, (Screen.width) - clampOffset);
                            screenPosition.y = Mathf.Clamp(screenPosition.y, clampOffset, (Screen.height) - clampOffset);


                            // screenPosition is in pixels from the bottom-left corner rather than
                            // centre-relative, so it is written to position, not localPosition.
                            outOfViewArrow.rectTransform.position = screenPosition;


                            // Chooses the enemy or ally arrow pair, then right when the arrow sits
                            // in the right half; the sprite and rect size are only touched when
                            // the sprite changes, which also replaces the initial up arrow.
                            if (mechOwner != null) {
                                if (targetedMech != null) {
                                    Sprite left;
                                    Sprite right;
                                    if (mechOwner.iff.IsEnemy(targetedMech.iff)) {
                                        right = MainUI.mainUI.sprite_HUD_enArrowRight;
                                        left = MainUI.mainUI.sprite_HUD_enArrowLeft;
                                    } else {
                                        right = MainUI.mainUI.sprite_HUD_allyArrowRight;
                                        left = MainUI.mainUI.sprite_HUD_allyArrowLeft;
                                    }
                                    Sprite arrow = null;

                                    if (screenPosition.x >= halfWidth) {
                                        arrow = right;
                                    } else {
                                        arrow = left;
                                    }

                                    if (outOfViewArrow.sprite != arrow) {
                                        outOfViewArrow.sprite = arrow;
                                        SetRectSizeToSprite(outOfViewArrow);
                                    }
                                }
                            }
                        }
                    } else {
                        outOfViewArrow.gameObject.SetActive(false);
                    }

                    // Blue marks only a targeted mech that is not an enemy; every other case,
                    // including a target with no targeted mech, is red.
                    if (mechOwner != null) {
                        if (targetedMech != null) {
                            if (mechOwner.iff.IsEnemy(targetedMech.iff)) {
                                triangle.color = UnityEngine.Color.red;
                            } else {
                                triangle.color = UnityEngine.Color.blue;
                            }
                        } else {
                            triangle.color = UnityEngine.Color.red;
                        }
                    } else {
                        triangle.color = UnityEngine.Color.red;
                    }
                } else {
                    // No target: hide the arrow and park the triangle off screen; sizeMultTarget
                    // is left as it was.
                    outOfViewArrow.gameObject.SetActive(false);
                    triangle.rectTransform.localPosition = new Vector3(-Screen.width, 0, 0);
                }
            } else {
                // Disabled: shrink toward zero; the arrow and triangle position are left
                // untouched.
                sizeMultTarget = 0f;
            }
            // At 50 units per second the shrink from 10 to 1 after a target change takes 0.18
            // seconds.
            sizeMult = Mathf.MoveTowards(sizeMult, sizeMultTarget, Time.deltaTime * 50f);
            SetRectSize(triangle.rectTransform, projectedSize * sizeMult, projectedSize * sizeMult);

            // The thickness is the share of the radius taken by a 4-pixel border: size 80 gives
            // radii 40 and 36, so 1 - 36/40 = 0.1. The material is shared through MainUI, so each
            // triangle's Update overwrites the value.
            float rectRadius = Mathf.Ceil(((projectedSize * sizeMult) / 2));
            float innerRadius = Mathf.Ceil(((projectedSize * sizeMult) - 8) / 2);

            MainUI.mainUI.targetingTriangleMat.SetFloat(lineThickness, 1f - (innerRadius / rectRadius));
        }

        /// <summary>
        /// Clears MainUI's targeting reference only if it still points at this instance, so a
        /// replacement triangle is not dropped.
        /// </summary>
        public void Destroy() {
            GameObject.Destroy(triangle.gameObject);
            GameObject.Destroy(outOfViewArrow.gameObject);
            if (MainUI.mainUI != null && MainUI.mainUI.targeting == this) {
                MainUI.mainUI.targeting = null;
            }
        }
    }
    /// <summary>
    /// A heat meter on the left edge: mainBar is the fill, frameBar its child frame, and heatLabel
    /// a child text. Each bar has its own material so the two fills move independently, and the
    /// left-middle pivots make the positions measure from the left edge.
    /// </summary>
    public class HeatBar {
        Material juiceMat;
        Material frameMat;
        int fill;

        public object owner;
        public RawImage mainBar;
        public RawImage frameBar;
        public Text heatLabel;

        public HeatBar(object ownr) {
            owner = ownr;
            mainBar = CreateRawImageRect(MainUI.mainUI.transform);
            mainBar.rectTransform.pivot = new Vector2(0, 0.5f);
            frameBar = CreateRawImageRect(mainBar.transform);
            frameBar.rectTransform.pivot = new Vector2(0, 0.5f);

            juiceMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
            frameMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
            fill = Shader.PropertyToID("_Fill");

            mainBar.texture = ZTexture.GetTexture(MainUI.mainUI.manifestTextures, "hud_heat_bar");

            // Each bar is sized to its texture in pixels.
            SetRectSize(mainBar.rectTransform, mainBar.texture.width, mainBar.texture.height);

            mainBar.material = juiceMat;

            frameBar.texture = ZTexture.GetTexture(MainUI.mainUI.manifestTextures, "hud_heat_meter");
            SetRectSize(frameBar.rectTransform, frameBar.texture.width, frameBar.texture.height);

            frameBar.material = frameMat;

            // 16 pixels in from the left screen edge, vertically centred.
            mainBar.rectTransform.localPosition = new Vector3(-Screen.width / 2f + 16, 0, 0);
            frameBar.rectTransform.localPosition = new Vector3(0, 0, 0);

            heatLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "ia_small_green"));
            heatLabel.text = "Heat:";
            heatLabel.transform.SetParent(mainBar.rectTransform);
            heatLabel.alignment = TextAnchor.LowerLeft;
            heatLabel.rectTransform.pivot = new Vector2(0f, 0f);
            // The pivot is at the bar's vertical middle, so half its height down puts the label's
            // bottom-left corner at the bar's bottom, 16 pixels in.
            heatLabel.rectTransform.localPosition = new Vector3(16f, -(mainBar.rectTransform.rect.height / 2f), 0f);
        }

        public Mech mechOwner {
            get {
                return owner == null ? null : owner is Mech ? owner as Mech : null;
            }
        }


        /// <summary>
        /// show is the 0..1 power fade; _heat is the heat value last written to the label.
        /// </summary>
        float show = 0;
        float _heat;
        public void Update() {
            if (mechOwner != null) {
                if (mechOwner.power) {
                    // At 2 per second a full fade in or out takes half a second.
                    show = Mathf.MoveTowards(show, 1f, Time.deltaTime * 2f);

                    if (!heatLabel.gameObject.activeInHierarchy) {
                        heatLabel.gameObject.SetActive(true);
                    }
                } else {
                    show = Mathf.MoveTowards(show, 0f, Time.deltaTime * 2f);
                    if (heatLabel.gameObject.activeInHierarchy) {
                        heatLabel.gameObject.SetActive(false);
                    }
                }

                // The fill is heat over 55 times the multiplier, capped by show so the bar grows
                // as power comes up; e.g. multiplier 1 and heat 27.5 give 0.5, but only 0.3 while
                // show is 0.3.
                juiceMat.SetFloat(fill, Math.Min(mechOwner.heat / (55 * Main.heatMultiplier), show));
                // The frame's fill comes from show through Main.Remap with the range 0.5 to 0.75,
                // clamped to 0..1, so it lags behind the fill.
                frameMat.SetFloat(fill, Mathf.Clamp01(Main.Remap(show, 0.5f, 0.75f, 0, 1)));
                // The label is rebuilt only when heat differs from the last written value and
                // power is on; _heat is not updated while unpowered, so the label refreshes on
                // power-up if heat moved.
                if (_heat != mechOwner.heat) {
                    if (mechOwner.power) {
                        Color col = Color.green;
                        string text = "Heat: ";
                        if (mechOwner.shutdownOverride) {
                            col = Color.red;
                            text = "(OVERRIDDEN) " + text;
                        }

                        heatLabel.color = col;
                        // Heat is rounded to one decimal, divided by the multiplier, then rounded
                        // up: 27.46 becomes 27.5 and then 28 with a multiplier of 1.
                        heatLabel.text = text + Mathf.CeilToInt((Mathf.RoundToInt(mechOwner.heat * 10) / 10f) / Main.heatMultiplier);
                        _heat = mechOwner.heat;
                    }
                }
            } else {
                // Destroying mainBar also removes its child frame and label; the two materials are
                // separate assets and are destroyed explicitly.
                MainUI.mainUI.heatBar = null;
                GameObject.Destroy(mainBar.gameObject);
                GameObject.Destroy(juiceMat);
                GameObject.Destroy(frameMat);
            }
        }
    }
    public class ZFont {
        public string name;
        public UnityEngine.Font typeFace;
        public int height;
        public UnityEngine.Color color;
        public bool shadow = false;

        /// <summary>
        /// Returns null when there is no reader, the block parses to null, or the list is empty;
        /// otherwise it maps each name to its font. The list at parsed[0][3] alternates names and
        /// data, and a repeated name makes Add throw.
        /// </summary>
        public static Dictionary<string, ZFont> GetAllFonts() {
            Dictionary<string, ZFont> retDict = null;
            if (Main.reader != null) {
                JSONNode parsed = JSONNode.Parse(Wrapper.GetBlockEntry(Main.reader.rawMainReaderData, "fonts").dataAsText);
                if (parsed != null) {
                    parsed = parsed[0][3];
                    for (int i = 0; i < parsed.Count; i += 2) //font list is name/data key->value pairs
                    {
                        ZFont font = new ZFont();

                        font.name = (string)parsed[i];
                        JSONNode data = parsed[i + 1];

                        string resource = (string)ZMechDFN.ZRDnode(parsed, font.name + "/face")[0];
                        // Quote characters are stripped before the name is looked up under
                        // Resources/Fonts; a missing resource leaves typeFace null.
                        resource = resource.Replace("\"", "");
                        font.typeFace = UnityEngine.Resources.Load("Fonts/" + resource) as UnityEngine.Font;
                        font.height = Mathf.Abs((int)ZMechDFN.ZRDnode(parsed, font.name + "/height")[0]);
                        // Channels arrive on a 0 to 255 scale with alpha fixed at 255, and
                        // dividing the whole colour by 255 maps all four to 0..1; e.g. (0, 255, 0)
                        // becomes opaque (0, 1, 0).
                        font.color = new Color((float)ZMechDFN.ZRDnode(parsed, font.name + "/color")[0],
                            (float)ZMechDFN.ZRDnode(parsed, font.name + "/color")[1],
                            (float)ZMechDFN.ZRDnode(parsed, font.name + "/color")[2],
                            255);

                        font.color /= 255;

                        // Shadow is optional: any failure reading it leaves the default of false.
                        try {
                            font.shadow = (bool)ZMechDFN.ZRDnode(parsed, font.name + "/shadow")[0];
                        } catch { }

                        if (retDict == null) {
                            retDict = new Dictionary<string, ZFont>();
                        }
                        retDict.Add(font.name, font);
                    }
                }
            }

            return retDict;
        }

        /// <summary>
        /// Gives the exact match, else the first entry the dictionary enumerates, else null for a
        /// null or empty list.
        /// </summary>
        public static ZFont GetByName(Dictionary<string, ZFont> fontList, string name) {
            ZFont ret = null;
            if (fontList != null) {
                if (fontList.ContainsKey(name)) {
                    ret = fontList[name];
                } else {
                    foreach (KeyValuePair<string, ZFont> kvp in fontList) {
                        ret = kvp.Value;
                        break;
                    }
                }
            }

            return ret;
        }
    }

    public partial class MechLab {
        GameObject mechPoseStage;
        GameObject mechVisual;
        RawImage mechImg;

        MechlabLayoutDiagram _diagram;
        public MechlabLayoutDiagram diagram;
        public ItemStockpileUI stockpileUI;
        public MechlabArmorUI armorUI;
        public bool armorChangeWarning = false;
        public RectTransform variantsPanel;
        public RectTransform chassisPanel;
        public RectTransform loadoutPanel;
        Image varContent;
        public Image main;
        public Image right;
        public Image mid;
        public Image left;
        public Image bottom;
        public Image top;
        public Text mainStats;
        public Text loadoutStats;
        public Text errorStats;
        Page _page;
        CriticalBlueprint.EquipmentType _equipmentDisplay = CriticalBlueprint.EquipmentType.None;
        CriticalBlueprint.WeaponType _weaponTypeDisplay = CriticalBlueprint.WeaponType.None;
        ItemDisplayType _displayType = ItemDisplayType.Weapon;


        /// <summary>
        /// Static, so a single chassis-to-variants table is shared by every MechLab instance.
        /// </summary>
        static Dictionary<Mech.Chassis, Dictionary<string, Variant>> _allVariants;

        //Because we need to simulate the final mech for statistics/final calculations, we must rebuild the mech every time we make a change, so we need to have somewhere to store the last attachments the original mech had so we can undo a bad config
        Mech.Chassis _workingVoidChassis;
        Dictionary<CriticalBlueprint, int> _tempAmmoDisplayDict;
    }
}
