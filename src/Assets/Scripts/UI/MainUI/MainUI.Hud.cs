/*
 * Builds the in-game HUD on top of MainUI. It provides a text input factory, a check for whether
 * the chat field has focus, and nested widgets: a mouse reticle, a speed readout, a sliding weapon
 * rack made of rows, and a radar with per-mech icons. Each widget keeps an owner Mech, builds its
 * UI objects in its constructor, and eases toward target values in Update using Time.deltaTime, so
 * Update is meant to run once per frame. The Destroy methods remove the widget's root GameObject
 * and clear the matching slot on the static MainUI.mainUI instance. Radar icons are parented under
 * mainUI.radarUI.maskedArea, so the radar must exist before any RadarIcon is built.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Creates a GameObject with a RectTransform and InputField, gives it a text child from
    /// CreateTextRect, stretches that text to fill the field, optionally parents it, and sizes it
    /// from the field's preferred size; font is dereferenced, so it must not be null.
    /// </summary>
    public static InputField CreateInputField(ZFont font, Transform parent = null)
    {
        InputField iField = null;
        
        GameObject mainFieldObj = new GameObject("InputField", typeof(RectTransform));
        iField = mainFieldObj.AddComponent<InputField>();

        iField.textComponent = CreateTextRect(font, mainFieldObj.transform);
        // With rich text off, typed characters such as '<' show as entered instead of being read
        // as markup tags.
        iField.textComponent.supportRichText = false;
        iField.text = string.Empty;

        // Anchors from (0,0) to (1,1) with zero offsets below make the text rect cover the field
        // exactly.
        iField.textComponent.rectTransform.anchorMin = new Vector2(0, 0);
        iField.textComponent.rectTransform.anchorMax = new Vector2(1, 1);
        iField.textComponent.alignment = TextAnchor.MiddleLeft;
        iField.textComponent.rectTransform.offsetMin = new Vector2();
        iField.textComponent.rectTransform.offsetMax = new Vector2();

        if (font.shadow)
        {
            Shadow textFieldShad = mainFieldObj.AddComponent<Shadow>();
            textFieldShad.effectColor = Color.black;
        }

        // Overflow lets a long single line run past the rect instead of wrapping onto new lines.
        iField.textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;

        if (parent != null)
        {
            // SetParent keeps the world position by default, so the local position, rotation and
            // scale are reset afterwards to place the field at the parent's origin at unit scale.
            mainFieldObj.transform.SetParent(parent);
            mainFieldObj.transform.localPosition = Vector3.zero;
            mainFieldObj.transform.localRotation = Quaternion.identity;
            mainFieldObj.transform.localScale = Vector3.one;
        }
        // Runs last, after the text component, font and parent are set, so the preferred size
        // reflects the final setup.
        SetRectSize(mainFieldObj.transform as RectTransform, iField.preferredWidth, iField.preferredHeight); 

        return iField;
    }

    /// <summary>
    /// True only while the HUD dock's chat input field has focus; if mainUI or HUDdock is null the
    /// result stays false. chatInputField itself is read without a null check.
    /// </summary>
    public static bool interfaceBusy
    {
        get
        {
            bool result = false;
            if(mainUI != null)
                if (mainUI.HUDdock != null)
                    if (mainUI.HUDdock.chatInputField.isFocused)
                        result = true;
            return result;
        }
    }

    /// <summary>
    /// Length of the screen diagonal in pixels, e.g. 1920x1080 gives about 2202.9. The widgets
    /// below use it as a speed, so their animations take about the same time at any resolution.
    /// </summary>
    public static float screenDiagonal
    {
        get
        {
            return new Vector2(Screen.width, Screen.height).magnitude;
        }
    }

    /// <summary>
    /// Crosshair image under mainUI.transform that follows the mouse and fills from the bottom
    /// while the owner has power.
    /// </summary>
    public class Reticle
    {
        public enum Mode
        {
            Blue,
            Green,
            Yellow,
            Red
        }

        Image main;
        public Mech owner;

        /// <summary>
        /// Defaults to Mode.Blue, the first enum value, which matches the blue sprite set in the
        /// constructor, so setting Blue first does not swap sprites.
        /// </summary>
        Mode _mode;

        public Reticle(Mech ownr)
        {
            this.owner = ownr;

            main = CreateImageRect(mainUI.transform);
            main.sprite = mainUI.sprite_HUD_reticleBlue;
            // Turning off raycastTarget stops the reticle from catching clicks meant for whatever
            // lies under the cursor.
            main.raycastTarget = false;
            SetRectSize(main.rectTransform, main.sprite.rect.width, main.sprite.rect.height);
            // A vertical fill starting at 0 keeps the reticle invisible until Update raises
            // fillAmount.
            main.type = Image.Type.Filled;
            main.fillMethod = Image.FillMethod.Vertical;
            main.fillAmount = 0;
        }

        /// <summary>
        /// The setter swaps the sprite only when the mode changes. If the chosen sprite is null,
        /// the old sprite stays but _mode still takes the new value.
        /// </summary>
        public Mode mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (value != _mode)
                {
                    Sprite tgSprite = null;
                    switch (value)
                    {
                        case Mode.Blue:
                            tgSprite = mainUI.sprite_HUD_reticleBlue;
                            break;
                        case Mode.Green:
                            tgSprite = mainUI.sprite_HUD_reticleGreen;
                            break;
                        case Mode.Yellow:
                            tgSprite = mainUI.sprite_HUD_reticleYellow;
                            break;
                        case Mode.Red:
                            tgSprite = mainUI.sprite_HUD_reticleRed;
                            break;
                    }
                    if (tgSprite != null)
                    {
                        main.sprite = tgSprite;
                    }
                }
                _mode = value;
            }
        }

        public void Update()
        {
            if (owner != null)
            {
                // Input.mousePosition is measured from the bottom-left corner. Subtracting half
                // the screen size makes it relative to the centre, e.g. mouse (960,540) on
                // 1920x1080 gives (0,0). This assumes the parent's origin is at the screen centre.
                Vector3 reticlePos = new Vector3(Input.mousePosition.x - Screen.width / 2f, Input.mousePosition.y - Screen.height / 2f, 0);

                // With the torso twist locked, the reticle is pinned to the centre whatever the
                // mouse does.
                if (owner.torsoTwistLock)
                {
                    reticlePos.x = 0;
                    reticlePos.y = 0;
                }

                main.transform.localPosition = reticlePos;
                // Moved to the last sibling every frame, so it draws over any sibling added later.
                main.transform.SetAsLastSibling();

                if (owner.power)
                {
                    // A rate of 2 per second takes the fill from 0 to 1, or back, in half a
                    // second.
                    main.fillAmount = Mathf.MoveTowards(main.fillAmount, 1, Time.deltaTime * 2);
                }
                else
                {
                    main.fillAmount = Mathf.MoveTowards(main.fillAmount, 0, Time.deltaTime * 2);
                }
            }
            else
            {
                // With no owner, the reticle removes itself only if it is the one MainUI currently
                // holds. Otherwise it stays and does nothing.
                if (MainUI.mainUI.reticle == this)
                {
                    Destroy();
                }
            }
        }

        /// <summary>
        /// Unlike the other widgets' Destroy, this clears MainUI.mainUI.reticle without checking
        /// that the slot points here and without a null check on mainUI.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.Destroy(main.gameObject);
            MainUI.mainUI.reticle = null;
        }

    }

    /// <summary>
    /// Speed readout: an invisible image at the HUD centre holding one text that shows the owner's
    /// speed.
    /// </summary>
    public class SpeedMeter
    {
        public Mech owner;

        Image main;

        Text title;
        Text speed;

        public SpeedMeter(Mech m)
        {
            owner = m;

            main = CreateImageRect(MainUI.mainUI.HUD.transform);
            main.rectTransform.localPosition = Vector3.zero;
            main.color = Color.clear;

            speed = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), main.rectTransform);
        }

        public void Update()
        {
            if (owner != null)
            {
                float spd = owner.mNode.absoluteSpeed;
                // Multiplies by 60*60/1000 = 3.6, the factor from metres per second to kilometres
                // per hour, e.g. 10 becomes 36.
                spd = spd * 60*60 / 1000;

                // Plain ToString with no format, so any fractional digits are shown.
                speed.text = spd.ToString();
            }
        }

        /// <summary>
        /// Clears mainUI.speedMeter only if it still points to this meter, so a newer meter stored
        /// there is kept.
        /// </summary>
        public void Destroy()
        {
            UnityEngine.Object.Destroy(main.gameObject);
            if (MainUI.mainUI != null)
                if (MainUI.mainUI.speedMeter == this)
                    MainUI.mainUI.speedMeter = null;
        }
    }

    /// <summary>
    /// Panel of weapon rows at the top right that slides onto the screen while the owner has power
    /// and off to the right without it.
    /// </summary>
    public class WeaponRackUI
    {
        public Mech owner;

        public Image rack;

        public LinkedList<WeaponInfTab> _weapons;

        /// <summary>
        /// Sets both the panel width and how far the panel slides off screen.
        /// </summary>
        float rackWidth = 174;

        Vector3 onPosition;
        Vector3 offPosition;

        public WeaponRackUI(Mech owner)
        {
            this.owner = owner;
            rack = CreateImageRect(mainUI.HUD.transform);
            rack.color = new Color(0, 0.25f, 0, 0.5f);
            // A top-left pivot makes localPosition, and so onPosition and offPosition, refer to
            // the panel's top-left corner.
            rack.rectTransform.pivot = new Vector2(0, 1);
            SetRectSize(rack.rectTransform, rackWidth, 110);
            VerticalLayoutGroup layout = rack.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 2;
            // The vertical ContentSizeFitter resizes the height to fit the rows, replacing the
            // starting height of 110.
            rack.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Adds one row per weapon, in the order of owner.weapons.Values. The green and red
            // texts get the same name, so the name reads alike on both sides of the progress
            // split.
            foreach (Weapon wep in owner.weapons.Values)
            {
                WeaponInfTab inf = new WeaponInfTab(wep, rack.rectTransform);
                string wepDispName = wep.crit.blueprint.displayName;
                inf.nameTab.greenText.text = wepDispName;
                inf.nameTab.redText.text = wepDispName;
                weapons.AddLast(inf);
            }
            // Placed so the right edge is flush with the screen's right side and the top is 30 px
            // below the top edge. On 1920x1080 this is (786,510). offPosition moves right by 206
            // to 992, leaving the panel 32 px past the edge.
            onPosition = new Vector3(Screen.width / 2f - rackWidth, Screen.height / 2f - 30, 0);
            // Both positions are worked out once from the screen size at construction, so a later
            // resolution change does not move them.
            offPosition = onPosition;
            offPosition.x += rackWidth + 32;
            rack.transform.localPosition = offPosition;
        }

        bool enable
        {
            get
            {
                if (owner != null)
                {
                    return owner.power;
                }
                return false;
            }
        }

        /// <summary>
        /// Creates the list on first access, so the constructor and Update never see null.
        /// </summary>
        public LinkedList<WeaponInfTab> weapons
        {
            get
            {
                if (_weapons == null)
                    _weapons = new LinkedList<WeaponInfTab>();
                return _weapons;
            }
        }

        public void Update()
        {
            if (enable)
            {
                // Moves at screenDiagonal pixels per second, about 2203 on 1920x1080, so the 206
                // px slide takes about 0.09 s.
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, onPosition, Time.deltaTime * MainUI.screenDiagonal);
            }
            else
            {
                rack.transform.localPosition = Vector3.MoveTowards(rack.transform.localPosition, offPosition, Time.deltaTime * MainUI.screenDiagonal);
            }

            // Rows are updated even while the panel is off screen, so they are current when it
            // slides back in.
            foreach(var wepInf in weapons)
            {
                wepInf.Update();
            }
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(rack.gameObject);
            if (MainUI.mainUI != null)
                if (MainUI.mainUI.weapons == this)
                    MainUI.mainUI.weapons = null;
        }
    }

    /// <summary>
    /// One rack row: a Wepstring showing name, progress and ammo, plus a red selection arrow and a
    /// chain arrow placed beside it.
    /// </summary>
    public class WeaponInfTab
    {
        public Wepstring nameTab;

        public Weapon wep;

        public RawImage redArrow;
        public RawImage chainArrow;

        public WeaponInfTab(Weapon w,Transform rackUi)
        {
            wep = w;
            // With a null weapon, no UI parts are built and every field but wep stays null.
            if (wep != null)
            {
                nameTab = new Wepstring(rackUi, ZFont.GetByName(mainUI.fonts, "wepstring_green"), ZFont.GetByName(mainUI.fonts, "wepstring_red"));
                redArrow = CreateRawImageRect(rackUi);
                redArrow.texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_weapon_select");
                SetRectSize(redArrow.rectTransform, redArrow.texture.width, redArrow.texture.height);
                // ignoreLayout keeps the arrow out of the rack's vertical layout, so it takes no
                // row slot and can be placed freely by WeapArrowPlace.
                redArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

                chainArrow = CreateRawImageRect(rackUi);
                chainArrow.texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_weapon_chain");
                SetRectSize(chainArrow.rectTransform, chainArrow.texture.width, chainArrow.texture.height);
                chainArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            }
        }

        public void Update()
        {
            if (wep.mechOwner != null)
            {
                // In Single and Linked modes, the current weapon gets the red arrow and the others
                // are handled in the else branch. In Group mode, the red arrow marks every weapon
                // in the active group.
                switch (wep.mechOwner.fireMode)
                {
                    case Mech.FireMode.Linked:
                    case Mech.FireMode.Single:
                        if (wep.mechOwner.currentWeapon == wep)
                        {
                            redArrow.gameObject.SetActive(true);
                            chainArrow.gameObject.SetActive(false);
                            WeapArrowPlace(redArrow);
                        }
                        else
                        {
                            redArrow.gameObject.SetActive(false);
                            if(wep.mechOwner.fireMode == Mech.FireMode.Linked)
                            {
                                chainArrow.gameObject.SetActive(true);
                            }
                            else
                            {
                                chainArrow.gameObject.SetActive(false);
                            }             
                            WeapArrowPlace(chainArrow);
                        }
                        break;
                    case Mech.FireMode.Group:
                        chainArrow.gameObject.SetActive(false);
                        // Group membership is a bit test, e.g. crit.group 0b010 & weaponGroup
                        // 0b011 = 0b010, which is non-zero, so the arrow shows.
                        if ((wep.crit.group & wep.mechOwner.weaponGroup) != 0)
                        {
                            redArrow.gameObject.SetActive(true);
                            WeapArrowPlace(redArrow);
                        }
                        else
                        { 
                            redArrow.gameObject.SetActive(false);
                        }
                        break;
                }

            }
            else
            {
                // A weapon with no mech owner shows no arrows.
                chainArrow.gameObject.SetActive(false);
                redArrow.gameObject.SetActive(false);
            }

            // Only weapons with an ammo definition fill the ammo texts. Others keep the empty
            // strings set by Wepstring.
            if (wep.ammoDef != null)
            {
                nameTab.ammo.text = wep.crit.totalAmmo.ToString();
                nameTab.ammoType.text = wep.ammoDef.blueprint.displayName;
            }

            if (wep.soloBeam != null)
            {
                // Beam weapons take their progress from the first burst task alone, as timer /
                // laserFireTime. If there are no tasks, nameTab.Update is skipped this frame and
                // the bar keeps its last value.
                foreach (Weapon.BurstFireTask task in wep.burstFireTasks)
                {
                    nameTab.Update(task.timer / wep.laserFireTime, wep.crit.functional);
                    break;
                }
            }
            else
            {
                // recharge is passed straight in as progress, so a value of 1 makes the whole name
                // green in Wepstring.Update.
                nameTab.Update(wep.recharge, wep.crit.functional);
            }
        }

        /// <summary>
        /// Moves the arrow to the centre of the name container in world space, then shifts it left
        /// by half the container width plus 5.5 along its own x axis, e.g. a width of 100 puts it
        /// 55.5 left of centre.
        /// </summary>
        void WeapArrowPlace(RawImage arrow)
        {
            // Resetting rotation first makes the Space.Self translation below run along the
            // parent's x axis.
            arrow.rectTransform.localRotation = Quaternion.identity;
            arrow.rectTransform.localScale = Vector3.one;
            arrow.gameObject.SetActive(true);
            arrow.rectTransform.position = nameTab.main.transform.position;
            arrow.rectTransform.Translate(-nameTab.main.rectTransform.sizeDelta.x / 2 - 5.5f, 0, 0, Space.Self);
        }
    }

    /// <summary>
    /// One row laid out left to right: the name container, a flexible spacer, the ammo count, a 16
    /// px spacer and a 48 px ammo type. The name is drawn twice under two masks, green up to the
    /// progress point and red after it.
    /// </summary>
    public class Wepstring
    {
        public RectTransform superMain;
        public Image main;
        public Image greenMaskImg;
        public Image redMaskImg;

        public Text greenText;
        public Text redText;
        public Text ammo;
        public Text ammoType;


        public float progress;


        Color enabledColor;
        Color disabledColor;

        public Wepstring(Transform parent, ZFont fontGreen, ZFont fontRed)
        {

            superMain = CreateEmptyRect(parent);
            HorizontalLayoutGroup mainLayout = superMain.gameObject.AddComponent<HorizontalLayoutGroup>();
            mainLayout.childControlHeight = true;
            mainLayout.childControlWidth = true;
            mainLayout.childForceExpandWidth = false;


            main = CreateImageRect(superMain);
            main.color = Color.clear;
            main.gameObject.name = "wepstringContainer";

            LayoutElement mainlayoutEl = main.gameObject.AddComponent<LayoutElement>();
            // flexibleWidth 0 keeps the name container at its own width, so the flexible spacer
            // alone takes the spare room and pushes the ammo texts right.
            mainlayoutEl.flexibleWidth = 0;

            RectTransform spaceRect = CreateEmptyRect(superMain);
            LayoutElement spaceLayoutEl = spaceRect.gameObject.AddComponent<LayoutElement>();
            spaceLayoutEl.flexibleWidth = 1;

            greenMaskImg = CreateImageRect(main.transform);
            redMaskImg = CreateImageRect(main.transform);
            redMaskImg.rectTransform.anchoredPosition = new Vector2(1, 0.5f);

            // Puts the green and red masks side by side without controlling their widths, so the
            // widths Update sets on them are kept.
            HorizontalLayoutGroup innerLayout = main.gameObject.AddComponent<HorizontalLayoutGroup>();
            innerLayout.childControlHeight = true;
            innerLayout.childForceExpandHeight = true;
            innerLayout.childControlWidth = false;
            innerLayout.childForceExpandWidth = false;

            VerticalLayoutGroup innerGrInnerLayout = greenMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
            innerGrInnerLayout.childControlHeight = true;
            innerGrInnerLayout.childForceExpandHeight = true;
            innerGrInnerLayout.childControlWidth = false;
            innerGrInnerLayout.childForceExpandWidth = false;

            VerticalLayoutGroup innerRdInnerLayout = redMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
            innerRdInnerLayout.childControlHeight = true;
            innerRdInnerLayout.childForceExpandHeight = true;
            innerRdInnerLayout.childControlWidth = false;
            innerRdInnerLayout.childForceExpandWidth = false;
            // The red text is right-aligned inside its mask, so the mask shows the right-hand part
            // of the name, carrying on where the green part stops.
            innerRdInnerLayout.childAlignment = TextAnchor.UpperRight;

            Mask greenMask = greenMaskImg.gameObject.AddComponent<Mask>();
            Mask redMask = redMaskImg.gameObject.AddComponent<Mask>();
            // The mask images are not drawn themselves; they only clip the text inside them.
            greenMask.showMaskGraphic = false;
            redMask.showMaskGraphic = false;

            greenText = CreateTextRect(fontGreen, greenMaskImg.transform);
            redText = CreateTextRect(fontRed, redMaskImg.transform);

            ammo = CreateTextRect(fontGreen, superMain);
            ammo.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
            ammo.text = string.Empty;

            RectTransform spaceRect2 = CreateEmptyRect(superMain);
            LayoutElement spaceLayoutEl2 = spaceRect2.gameObject.AddComponent<LayoutElement>();
            spaceLayoutEl2.flexibleWidth = 0;
            spaceLayoutEl2.preferredWidth = 16;

            ammoType = CreateTextRect(fontGreen, superMain);
            LayoutElement ammoTypeLayout = ammoType.gameObject.AddComponent<LayoutElement>();
            ammoTypeLayout.flexibleWidth = 0;
            ammoTypeLayout.preferredWidth = 48;
            ammoType.text = string.Empty;

            // Placeholder text; WeaponRackUI replaces both texts with the weapon's display name.
            greenText.text = "Text line";
            redText.text = greenText.text;

            // Colours are looked up by font name: the green font's colour for a functional weapon
            // and the gray font's colour otherwise.
            enabledColor = ZFont.GetByName(mainUI.fonts, "wepstring_green").color;       
            disabledColor = ZFont.GetByName(mainUI.fonts, "wepstring_gray").color;
        }

        public void Update(float pr,bool enabled)
        {
            progress = pr;

            // The container is resized to the green text's preferred size every frame, so a name
            // change is picked up at once.
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, greenText.preferredWidth);
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, greenText.preferredHeight);

            // Splits the container width by progress, e.g. width 120 and progress 0.25 gives green
            // 30 and red 90. progress is not clamped here.
            greenMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * progress);

            redMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * (1 - progress));

            // The red text keeps the full name width inside a narrower mask, so it is clipped
            // instead of being squeezed.
            redText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, greenText.preferredWidth);

            // Only the green text changes colour; the red text keeps its font colour.
            if(enabled)
            {
                greenText.color = enabledColor;
            }
            else
            {
                greenText.color = disabledColor;
            }
        }
    }
    
    /// <summary>
    /// Circular radar drawn with the shared radarMat. It has a masked child that clips mech icons
    /// and a range label, grows from zero to a target diameter while sensors and power are on, and
    /// toggles between a corner view and a large centred view.
    /// </summary>
    public class RadarUI
    {
        public enum DisplayMode
        {
            Compact,
            Large
        }

        public Mech owner;

        public Image mainCircle;

        public Image maskedArea;

        public float targetDiameter;

        public float diameter;

        int lineThickness;

        int twist;

        float _range;

        Text rangeLabel;

        Vector3 screenPosTarget;
        Vector3 screenPos;

        DisplayMode _displayMode;

        public RadarUI(Mech owner)
        {
            this.owner = owner;

            mainCircle = CreateImageRect(mainUI.HUD.transform);
            mainCircle.material = mainUI.radarMat;
            mainCircle.color = new Color(0, 1, 0, 1);
            mainCircle.gameObject.name = "Radar";

            maskedArea = CreateImageRect(mainCircle.rectTransform);
            maskedArea.material = mainUI.radarMaskMat;
            maskedArea.color = new Color(0, 1, 0, 1);
            maskedArea.gameObject.name = "RadarMaskedContainer";
            maskedArea.gameObject.AddComponent<Mask>().showMaskGraphic = false;

            // Stores shader property IDs, not values, so later SetFloat calls skip the string
            // lookup.
            lineThickness = Shader.PropertyToID("_Thickness");
            twist = Shader.PropertyToID("_Twist");

            targetDiameter = 256;

            // radarMat is a material held on mainUI, so these SetFloat calls affect every graphic
            // that uses it.
            mainUI.radarMat.SetFloat(lineThickness , 0);

            // Starts at zero size so the radar grows in once it is enabled.
            SetRectSize(mainCircle.rectTransform, 0, 0);

            // Compact view: the centre sits 128 + 32 = 160 px in from the top and left, leaving a
            // 32 px margin around the 256 px circle.
            screenPosTarget.x = targetDiameter / 2 + 32;
            screenPosTarget.y = targetDiameter / 2 + 32;

            screenPos = screenPosTarget;

            rangeLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), mainCircle.rectTransform);

            // Assigned after rangeLabel exists and differs from the default 0, so the setter
            // writes "1km" (1000 / 1000).
            range = 1000;
        }

        /// <summary>
        /// Enabled only when the owner exists and has both sensors and power.
        /// </summary>
        bool enable
        {
            get
            {
                if (owner != null)
                {
                    if (owner.sensors)
                    {
                        return owner.power;
                    }
                    return false;
                }
                return false;
            }
        }

        float range
        {
            get
            {
                return _range;
            }
            set
            {
                // The label is rewritten only when the range actually changes.
                if (value != _range)
                {
                    if (rangeLabel != null)
                    {
                        rangeLabel.text = ((value / 1000).ToString() + "km");
                    }
                }
                _range = value;
            }
        }

        public DisplayMode displayMode
        {
            get
            {
                return _displayMode;
            }
            set
            {
                if(value != _displayMode)
                {
                    switch (value)
                    {
                        case DisplayMode.Compact:
                            targetDiameter = 256;
                            screenPosTarget.x = targetDiameter / 2 + 32;
                            screenPosTarget.y = targetDiameter / 2 + 32;
                            break;
                        case DisplayMode.Large:
                            // Large view: the diameter is the screen height minus 256, e.g. 824 on
                            // a 1080 px screen, centred on the screen. It is read only when the
                            // mode switches.
                            targetDiameter = Screen.height - 256;
                            screenPosTarget = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                            break;
                    }
                }

                _displayMode = value;
            }
        }

        void UpdatePosition()
        {
            // The centre eases toward its target at twice the screen diagonal per second.
            screenPos = Vector3.MoveTowards(screenPos, screenPosTarget, Time.deltaTime * 2 * screenDiagonal);

            // Starts at the parent's top-left corner, assuming the parent is centred on the
            // screen, then moves right by screenPos.x and down by screenPos.y, since UI y grows
            // upward.
            mainCircle.rectTransform.localPosition = new Vector3(-Screen.width / 2f, Screen.height / 2f, 0);
            mainCircle.rectTransform.Translate(screenPos.x, -screenPos.y, 0);


            // Puts the label at 80% of the radius toward the lower right, e.g. diameter 256 gives
            // (102.4, -102.4).
            rangeLabel.transform.localPosition = new Vector3(diameter / 2 * 0.8f, -diameter / 2 * 0.8f, 0);


            if (owner != null)
            {
                // Every other mech with an icon is placed. Destroyed mechs are hidden by zero
                // scale, and unpowered mechs show only while the owner has an active probe.
                foreach (Mech m in Main.reader.mechs)
                {
                    if (m != owner)
                    {
                        if (m.radarIcon != null)
                        {
                            if(m.radarIcon.main != null)
                            {
                                if (m.state != Mech.State.Destroyed)
                                {
                                    if (m.power || (!m.power && owner.activeProbe))
                                    {
                                        // Takes the mech's position in the owner's local frame and
                                        // scales it by radius / range, e.g. range 1000 and
                                        // diameter 256 give 0.128 px per unit. Local x and z then
                                        // become icon x and y, so a mech 500 ahead appears 64 px
                                        // up.
                                        Vector3 relPos = owner.mNode.transform.InverseTransformPoint(m.mNode.transform.position);

                                        relPos *= (diameter / 2) / range;
                                        relPos = new Vector3(relPos.x, relPos.z, 0);

                                        m.radarIcon.main.transform.localPosition = relPos;
                                        m.radarIcon.main.transform.localScale = Vector3.one;
                                    }
                                    else
                                    {
                                        m.radarIcon.main.transform.localScale = Vector3.zero;
                                    }
                                }
                                else
                                {
                                    m.radarIcon.main.transform.localScale = Vector3.zero;
                                }
                            }  
                        }
                    }
                }
            }
        }

        public void Update()
        {
            // "CMD_RADAR_TOGGLE" is an Input Manager button; each press switches between the two
            // display modes.
            if (Input.GetButtonDown("CMD_RADAR_TOGGLE"))
            {
                switch (displayMode)
                {
                    case DisplayMode.Compact:
                        displayMode = DisplayMode.Large;
                        break;
                    case DisplayMode.Large:
                        displayMode = DisplayMode.Compact;
                        break;
                }
            }


            if (enable)
            {
                // The diameter eases at 0.75 screen diagonals per second, toward the target when
                // enabled and toward 0 otherwise.
                diameter = Mathf.MoveTowards(diameter, targetDiameter, Time.deltaTime * 0.75f * screenDiagonal);
                if (!rangeLabel.gameObject.activeInHierarchy)
                {
                    rangeLabel.gameObject.SetActive(true);
                }
            }
            else
            {
                diameter = Mathf.MoveTowards(diameter, 0, Time.deltaTime * 0.75f * screenDiagonal);
                if (rangeLabel.gameObject.activeInHierarchy)
                {
                    rangeLabel.gameObject.SetActive(false);
                }
            }
            // Ring thickness is given as a fraction of the radius for a ring about 2 px wide, e.g.
            // diameter 256 gives outer 128, inner 126 and thickness 1 - 126/128 = 0.015625.
            float outerRadius = Mathf.Ceil(diameter / 2);
            float innerRadius = Mathf.Ceil((diameter - 4) / 2);

            mainUI.radarMat.SetFloat(lineThickness, 1 - innerRadius / outerRadius);
            // The torso twist yaw in degrees goes to the shader's _Twist property.
            mainUI.radarMat.SetFloat(twist, owner.torsoTwistRotation.eulerAngles.y);

            SetRectSize(mainCircle.rectTransform, diameter, diameter);
            SetRectSize(maskedArea.rectTransform, diameter, diameter);

            // Placement runs after this frame's size is set, so the label offset and icon scale
            // use the current diameter.
            UpdatePosition();
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(mainCircle.gameObject);
            if (MainUI.mainUI != null)
                if (MainUI.mainUI.radarUI == this)
                    MainUI.mainUI.radarUI = null;
        }
    }

    /// <summary>
    /// Radar blip for any object, parented under the radar's masked area so the radar circle clips
    /// it; RadarUI.UpdatePosition moves and hides it.
    /// </summary>
    public class RadarIcon
    {
        public RectTransform main;

        RawImage mainIcon;

        RawImage selected;

        public object owner;

        public RadarIcon(object ownr)
        {
            owner = ownr;

            // A bare GameObject with a RectTransform acts as the movable root; the icon image is
            // its child.
            main = (new GameObject("Rect", typeof(RectTransform))).GetComponent<RectTransform>();
            main.SetParent(mainUI.radarUI.maskedArea.rectTransform);
            main.localPosition = Vector3.zero;
            main.localRotation = Quaternion.identity;
            main.localScale = Vector3.one;

            // Defaults to the neutral icon. It switches to enemy or ally only when both the radar
            // owner and this icon's owner are mechs, judged by IFF.
            string iconTexture = "hud_mech_other_sm";

            if (mainUI.radarUI.owner != null)
            {
                if (ownerMech != null)
                {

                    if (ownerMech.iff.IsEnemy(mainUI.radarUI.owner.iff))
                    {
                        iconTexture = "hud_mech_enemy_sm";
                    }
                    else
                    {
                        iconTexture = "hud_mech_ally_sm";
                    }
                }
            }

            mainIcon = CreateRawImageRect(main);
            mainIcon.texture = ZTexture.GetTexture(mainUI.manifestTextures,iconTexture);
            SetRectSize(mainIcon.rectTransform, mainIcon.texture.width, mainIcon.texture.height);
        }

        /// <summary>
        /// Returns the owner as a Mech, or null when the owner is null or is some other type.
        /// </summary>
        public Mech ownerMech
        {
            get
            {
                if(owner != null)
                {
                    if (owner is Mech)
                        return owner as Mech;
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }
        }
    }

    public partial class TargetingTriangle
    {
        /// <summary>
        /// Typed as object like RadarIcon.owner, so any kind of owner can be stored.
        /// </summary>
        public object owner;
        Transform _targetTransform;

        Vector3 offset;

        public Image triangle;
        public Image outOfViewArrow;

        int lineThickness;

        float projectedSize;
    }
}
