/*
 * Builds one row of the mech lab item lists for a critical or a blueprint and wires up what a
 * click on it does. The constructor first stores its arguments, then lays out a dark background
 * with a horizontal layout group. For an installed engine in the center torso it builds a panel
 * with an adjustable rate, a km/h readout, a warning line and a "Remove engine" frame; every other
 * item gets a plain name label. Group toggles and fixed-width tech, quantity, tonnage and
 * criticals columns come next. A single click listener handles installed items by relocating or
 * refunding them, and stockpile items by trying to add them to the mech being edited, with an
 * audio cue for success or error.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour{
  public partial class CriticalLabItem {
    public CriticalLabItem(
      object      critOrBlueprint,
      object      parent,
      ItemTabSizes  tabSize,
      Storage     fromStorage,
      bool        allowFatCritical = true)
    {
      // The arguments are stored before any widget is built, because the rest of the constructor
      // reads members such as critical, blueprint, panel, height and storage rather than the
      // parameters.
      storage = fromStorage;
      fatCritical = allowFatCritical;
      parentContainer = parent;
      minMaxHeight = tabSize;
      // The background image starts as a square of height by height; its real height is kept by
      // the LayoutElement minHeight added near the end of the constructor.
      main = CreateImageRect(parentContainerRect);
      SetRectSize(main.rectTransform, height, height);
      component = critOrBlueprint;
      // Sliced drawing keeps the sprite borders intact when the layout stretches the row.
      main.type = Image.Type.Sliced;
      main.color = new Color(
        0.125f,
        0.125f,
        0.125f,
        1.0f);

      // The horizontal group places the name area and the fixed columns left to right;
      // childForceExpandWidth is off so that only the elements with flexibleWidth 1 take up the
      // spare width.
      var
        horzLayout = main.gameObject.AddComponent<HorizontalLayoutGroup>();
      horzLayout.childAlignment = TextAnchor.MiddleLeft;
      horzLayout.childForceExpandWidth = false;
      // Fat rows get 4 units of padding on all four sides; thin rows keep only the left and right
      // padding, so their text can use the full height.
      if(fAllowFatCriticals) {
        horzLayout.padding = new RectOffset(
          4,
          4,
          4,
          4);
      } else {
        horzLayout.padding = new RectOffset(
          4,
          4,
          0,
          0);
      }

      // critNameFont defaults to the green top font and stays that way unless the item is an
      // engine-stored heat sink. additionalCritName is only set for heat sinks tied to the engine.
      string
        topFont = "mech_string",
        engineFont = "wepstring_grey",
        engineWarningFont = "wepstring_yellow",
        engineConflictFont = "wepstring_red",
        critNameFont = topFont,
        additionalCritName = string.Empty;
      if(critical != null) {
        // Any of the three engine heat sink flags adds the "Engine " prefix to the name, but only
        // engineStoredHeatsink switches the font to grey. Unstored and extra engine heat sinks
        // keep the normal font.
        if( critical.engineStoredHeatsink ||
            critical.unstoredEngineHeatsink   ||
            critical.extraEngineHeatsink) {
          if(critical.engineStoredHeatsink) {
            critNameFont = engineFont;
          }
          additionalCritName = "Engine ";
        }
      }

      int colWidth = 32;

      // These colors are read once from the named fonts, so later code can use them without
      // looking the fonts up again.
      textColorGreen = ZFont.GetByName(
        mainUI.fonts,
        topFont).color;
      textColorGray = ZFont.GetByName(
        mainUI.fonts,
        engineFont).color;
      textColorYellow = ZFont.GetByName(
        mainUI.fonts,
        engineWarningFont).color;

      // basicSetup is set by every default branch below, so the plain label is built unless all
      // three checks match: the item is Installed, the panel part is TorsoC and the blueprint is
      // an Engine.
      bool basicSetup = false;
      switch(storage) {
        case MainUI.CriticalLabItem.Storage.Installed: {
          switch(panel.part) {
            case Critical.MechPart.TorsoC: {
              switch(blueprint.specificType) {
                case CriticalBlueprint.SpecificType.Engine: {
                  // The engine panel is a transparent, non-raycast container that fills the spare
                  // width (flexibleWidth 1, preferredWidth 0). Its vertical group stacks the name,
                  // the rate row, the km/h row, the warning line and the remove frame.
                  var container = CreateImageRect(null);
                  container.color = Color.clear;
                  container.raycastTarget = false;
                  container.rectTransform.SetParent(main.rectTransform);
                  var containerLayout = container.gameObject
                    .AddComponent<LayoutElement>();
                  containerLayout.flexibleWidth = 1;
                  containerLayout.preferredWidth = 0;
                  var vertLayout = container.gameObject
                    .AddComponent<VerticalLayoutGroup>();
                  vertLayout.childForceExpandHeight = false;

                  label = MainUI.CreateTextRect(
                    MainUI.ZFont.GetByName(
                      MainUI.mainUI.fonts,
                      critNameFont),
                    null);
                  label.rectTransform.SetParent(
                    container.rectTransform);
                  // The name label keeps its natural height (flexibleHeight 0), while the rate and
                  // km/h rows below it share any extra vertical space.
                  label.text = additionalCritName + componentName;
                  label.verticalOverflow = VerticalWrapMode.Overflow;
                  var layoutL2 = label.gameObject
                    .AddComponent<LayoutElement>();
                  layoutL2.flexibleHeight = 0;

                  // kph is created here, ahead of the rate row, because both arrow listeners
                  // capture it. Further down it is reparented into the km/h row and moved to the
                  // end of that row.
                  var kph = MainUI.CreateTextRect(
                    MainUI.ZFont.GetByName(
                      MainUI.mainUI.fonts,
                      critNameFont),
                    container.rectTransform);
                  {
                    var rateRow = CreateImageRect(null);
                    rateRow.color = Color.clear;
                    rateRow.raycastTarget = false;
                    rateRow.rectTransform.SetParent(container.rectTransform);
                    // The rate row lays out its children without forcing width or height, so every
                    // item keeps the preferred size set on its LayoutElement.
                    var layoutRateRow = rateRow.gameObject
                      .AddComponent<LayoutElement>();
                    layoutRateRow.flexibleHeight = 1;
                    var horiRateRow = rateRow.gameObject
                      .AddComponent<HorizontalLayoutGroup>();
                    horiRateRow.childForceExpandHeight = false;
                    horiRateRow.childForceExpandWidth = false;
                    horiRateRow.childControlHeight = false;
                    horiRateRow.childAlignment = TextAnchor.MiddleLeft;

                    var rateLabel = MainUI.CreateTextRect(
                      MainUI.ZFont.GetByName(
                        MainUI.mainUI.fonts,
                        critNameFont),
                      rateRow.rectTransform);
                    // The label is set as a raycast target on purpose, unlike the transparent
                    // containers, which are not.
                    rateLabel.raycastTarget = true;
                    rateLabel.text = "Rate:";
                    var layoutRateLabel = rateLabel.gameObject
                      .AddComponent<LayoutElement>();
                    layoutRateLabel.flexibleWidth = 1;
                    layoutRateLabel.preferredWidth = 0;

                    // The current rate is shown centered in a fixed 48-unit column between the two
                    // arrow images.
                    var rateText = MainUI.CreateTextRect(
                      MainUI.ZFont.GetByName(
                        MainUI.mainUI.fonts,
                        critNameFont),
                      rateRow.rectTransform);
                    rateText.raycastTarget = true;
                    rateText.text = critical.engineRate.ToString();
                    rateText.alignment = TextAnchor.MiddleCenter;
                    var layoutRate = rateText.gameObject
                      .AddComponent<LayoutElement>();
                    layoutRate.flexibleWidth = 0;
                    layoutRate.preferredWidth = 48;

                    var decreRate = CreateImageRect(null);
                    decreRate.sprite = mainUI.sprite_lab_togglel_green;
                    MainUI.SetRectSize(decreRate.rectTransform, 5, 9);
                    decreRate.rectTransform.SetParent(rateRow.rectTransform);
                    var layoutDR = decreRate.gameObject
                      .AddComponent<LayoutElement>();
                    layoutDR.flexibleWidth = 0;
                    layoutDR.preferredWidth = 5;

                    // The left arrow lowers the rate by 5, but only while it is above 10. For
                    // example, 20 becomes 15 and then 10; at 10, and at any value of 10 or less, a
                    // click leaves it unchanged. Without a gyro on the owning variant the rate is
                    // not touched and the warning line says so. In every case the rate text and
                    // the km/h readout are refreshed.
                    var clickableDR = decreRate.gameObject
                      .AddComponent<Button>();
                    clickableDR.onClick.AddListener(delegate() {
                      if(critical.ownerVariant.gyro != null) {
                        if(critical.engineRate > 10) {
                          critical.engineRate -= 5;
                        }
                        if(microWarning != null) {
                          microWarning.text = string.Empty;
                        }
                      } else {
                        if(microWarning != null) {
                          microWarning.text = "Gyro not installed!";
                        }
                      }
                      rateText.text = critical.engineRate.ToString();
                      // Run speed is computed from the edited mech's engine rate and tonnage, read
                      // through subjectMech, not from the critical that the arrows change.
                      kph.text = Mech.RunSpeed(
                        subjectMech.engine.engineRate,
                        subjectMech.tonnage).ToString();
                    });

                    var increRate = CreateImageRect(null);
                    increRate.sprite = mainUI.sprite_lab_toggler_green;
                    MainUI.SetRectSize(increRate.rectTransform, 5, 9);
                    increRate.rectTransform.SetParent(rateRow.rectTransform);
                    var layoutIR = increRate.gameObject
                      .AddComponent<LayoutElement>();
                    layoutIR.flexibleWidth = 0;
                    layoutIR.preferredWidth = 5;

                    var clickableIR = increRate.gameObject
                      .AddComponent<Button>();
                    // The right arrow raises the rate by 5 while it is below 500. For example, 495
                    // becomes 500, and 500 stays at 500. It has the same gyro check and the same
                    // warning behaviour as the left arrow.
                    clickableIR.onClick.AddListener(delegate() {
                      if(critical.ownerVariant.gyro != null) {
                        if(critical.engineRate < 500) {
                          critical.engineRate += 5;
                        }
                        if(microWarning != null) {
                          microWarning.text = string.Empty;
                        }
                      } else {
                        if(microWarning != null) {
                          microWarning.text = "Gyro not installed!";
                        }
                      }
                      rateText.text = critical.engineRate.ToString();
                      kph.text = Mech.RunSpeed(
                        subjectMech.engine.engineRate,
                        subjectMech.tonnage).ToString();
                    });

                    // Moving rateText to the end and then increRate to the end leaves the row
                    // ordered label, left arrow, value, right arrow. The spacer created next is
                    // appended after them.
                    rateText.rectTransform.SetAsLastSibling();
                    increRate.rectTransform.SetAsLastSibling();

                    var rateSpacer = CreateImageRect(null);
                    rateSpacer.color = Color.clear;
                    // A fixed 10-unit transparent spacer keeps the right arrow away from the row's
                    // right edge and matches the spacer at the end of the km/h row.
                    SetRectSize(rateSpacer.rectTransform, 10, 9);
                    rateSpacer.rectTransform.SetParent(rateRow.rectTransform);
                    var layoutRateSpacer = rateSpacer.gameObject
                      .AddComponent<LayoutElement>();
                    layoutRateSpacer.flexibleWidth = 0;
                    layoutRateSpacer.preferredWidth = 10;
                  }

                  // The km/h row uses the same layout settings as the rate row, so the two rows
                  // line up vertically.
                  var kphRow = CreateImageRect(null);
                  kphRow.color = Color.clear;
                  kphRow.raycastTarget = false;
                  kphRow.rectTransform.SetParent(container.rectTransform);
                  var layoutKphRow = kphRow.gameObject
                    .AddComponent<LayoutElement>();
                  layoutKphRow.flexibleHeight = 1;
                  var horiKphRow = kphRow.gameObject
                    .AddComponent<HorizontalLayoutGroup>();
                  horiKphRow.childForceExpandHeight = false;
                  horiKphRow.childForceExpandWidth = false;
                  horiKphRow.childControlHeight = false;
                  horiKphRow.childAlignment = TextAnchor.MiddleLeft;

                  var kphLabel = MainUI.CreateTextRect(
                    MainUI.ZFont.GetByName(
                      MainUI.mainUI.fonts,
                      critNameFont),
                    kphRow.rectTransform);
                  kphLabel.raycastTarget = true;
                  kphLabel.text = "Km/h:";
                  var layoutKphLabel = kphLabel.gameObject
                    .AddComponent<LayoutElement>();
                  layoutKphLabel.flexibleWidth = 1;
                  layoutKphLabel.preferredWidth = 0;

                  // kph is reparented from the container into this row and placed last, after the
                  // "Km/h:" label and before the spacer added below. Its text is then set from the
                  // current engine rate and tonnage.
                  kph.rectTransform.SetParent(kphRow.rectTransform);
                  kph.raycastTarget = true;
                  kph.text = Mech.RunSpeed(
                    subjectMech.engine.engineRate,
                    subjectMech.tonnage).ToString();
                  kph.alignment = TextAnchor.MiddleCenter;
                  var layoutKph = kph.gameObject
                    .AddComponent<LayoutElement>();
                  layoutKph.flexibleWidth = 0;
                  // This is 58 units wide, 10 wider than the rate value column, so the speed gets
                  // more room than the rate.
                  layoutKph.preferredWidth = 58;
                  kph.rectTransform.SetAsLastSibling();

                  var kphSpacer =  CreateImageRect(null);
                  kphSpacer.color = Color.clear;
                  SetRectSize(kphSpacer.rectTransform, 10, 9);
                  kphSpacer.rectTransform.SetParent(kphRow.rectTransform);
                  var layoutKphSpacer = kphSpacer.gameObject
                    .AddComponent<LayoutElement>();
                  layoutKphSpacer.flexibleWidth = 0;
                  layoutKphSpacer.preferredWidth = 10;

                  // The warning line starts empty and is only filled by the rate arrows when no
                  // gyro is present. Its fixed 24-unit height keeps the panel from jumping when
                  // text appears.
                  microWarning = MainUI.CreateTextRect(
                    MainUI.ZFont.GetByName(
                      MainUI.mainUI.fonts,
                      engineConflictFont),
                    container.rectTransform);
                  microWarning.text = string.Empty;
                  microWarning.alignment = TextAnchor.MiddleCenter;
                  var layoutMW = microWarning.gameObject
                    .AddComponent<LayoutElement>();
                  layoutMW.flexibleHeight = 0;
                  layoutMW.preferredHeight = 24;

                  // Only this engine layout assigns specialDeleteButtonFrame here. When it is set,
                  // the row's click handler is attached to this frame instead of the whole row, so
                  // a click on the arrows does not trigger removal.
                  specialDeleteButtonFrame = MainUI.CreateTextRect(
                    MainUI.ZFont.GetByName(
                      MainUI.mainUI.fonts,
                      engineWarningFont),
                    container.rectTransform);
                  specialDeleteButtonFrame.text = "Remove engine";
                  specialDeleteButtonFrame.alignment = TextAnchor.MiddleCenter;
                  var layoutSW = specialDeleteButtonFrame.gameObject
                    .AddComponent<LayoutElement>();
                  layoutSW.flexibleHeight = 0;
                  layoutSW.preferredHeight = 24;
                } break;

                default: {
                  basicSetup = true;
                } break;
              }
            } break;

            default: {
              basicSetup = true;
            } break;
          }
        } break;

        default: {
          basicSetup = true;
        } break;
      }

      // The plain label fills the spare width. Fat rows anchor it at the upper left and thin rows
      // at the middle left, matching the alignment of the numeric columns.
      if(basicSetup) {
        label = MainUI.CreateTextRect(
          MainUI.ZFont.GetByName(
            MainUI.mainUI.fonts,
            critNameFont),
          null);
        label.rectTransform.SetParent(main.rectTransform);
        label.text = additionalCritName + componentName;
        label.verticalOverflow = VerticalWrapMode.Overflow;
        if(fAllowFatCriticals) {
          label.alignment = TextAnchor.UpperLeft;
        } else {
          label.alignment = TextAnchor.MiddleLeft;
        }
        var layoutL = label.gameObject.AddComponent<LayoutElement>();
        layoutL.flexibleWidth = 1;
        layoutL.preferredWidth = 0;
      }

      // Group toggles for Group1 to Group5 are only created for an actual critical, so a blueprint
      // row in a list gets none.
      if(critical != null) {
        group1 = GroupToggle(
          Critical.Group.Group1,
          main.rectTransform);
        group2 = GroupToggle(
          Critical.Group.Group2,
          main.rectTransform);
        group3 = GroupToggle(
          Critical.Group.Group3,
          main.rectTransform);
        group4 = GroupToggle(
          Critical.Group.Group4,
          main.rectTransform);
        group5 = GroupToggle(
          Critical.Group.Group5,
          main.rectTransform);
      }

      tek = MainUI.CreateTextRect(
        MainUI.ZFont.GetByName(
          MainUI.mainUI.fonts,
          critNameFont),
        null);
      tek.rectTransform.SetParent(main.rectTransform);
      tek.verticalOverflow = VerticalWrapMode.Overflow;
      // Both maps to "All", Clan to "Clan" and Sphere to "I.S."; any other tech value leaves the
      // text empty.
      switch(blueprint.tech) {
        case CriticalBlueprint.Tech.Both: {
          tek.text = "All";
        } break;
        case CriticalBlueprint.Tech.Clan: {
          tek.text = "Clan";
        } break;
        case CriticalBlueprint.Tech.Sphere: {
          tek.text = "I.S.";
        } break;
      }
      if(fAllowFatCriticals) {
        tek.alignment = TextAnchor.UpperRight;
      } else {
        tek.alignment = TextAnchor.MiddleRight;
      }
      var layoutTEK = tek.gameObject.AddComponent<LayoutElement>();
      // Tech, quantity, tonnage and criticals all use the same fixed 32-unit width and do not
      // flex, so the columns line up across rows.
      layoutTEK.preferredWidth = colWidth;
      layoutTEK.flexibleWidth = 0;

      qty = MainUI.CreateTextRect(
        MainUI.ZFont.GetByName(
          MainUI.mainUI.fonts,
          critNameFont),
        null);
      qty.rectTransform.SetParent(main.rectTransform);
      qty.verticalOverflow = VerticalWrapMode.Overflow;
      // Quantity always starts at "0" here.
      qty.text = 0.ToString();
      if(fAllowFatCriticals) {
        qty.alignment = TextAnchor.UpperRight;
      } else {
        qty.alignment = TextAnchor.MiddleRight;
      }
      var layoutQTY = qty.gameObject.AddComponent<LayoutElement>();
      layoutQTY.preferredWidth = colWidth;
      layoutQTY.flexibleWidth = 0;

      ton = MainUI.CreateTextRect(
        MainUI.ZFont.GetByName(
          MainUI.mainUI.fonts,
          critNameFont),
        null);
      ton.rectTransform.SetParent(main.rectTransform);
      ton.text = weight.ToString();
      ton.verticalOverflow = VerticalWrapMode.Overflow;
      if(fAllowFatCriticals) {
        ton.alignment = TextAnchor.UpperRight;
      } else {
        ton.alignment = TextAnchor.MiddleRight;
      }
      var layoutTON = ton.gameObject.AddComponent<LayoutElement>();
      layoutTON.preferredWidth = colWidth;
      layoutTON.flexibleWidth = 0;

      crt = MainUI.CreateTextRect(
        MainUI.ZFont.GetByName(
          MainUI.mainUI.fonts,
          critNameFont),
        null);
      crt.rectTransform.SetParent(main.rectTransform);
      // A zero or negative criticals count shows an empty cell rather than "0".
      if(crits > 0) {
        crt.text = crits.ToString();
      } else {
        crt.text = string.Empty;
      }
      crt.verticalOverflow = VerticalWrapMode.Overflow;
      if(fAllowFatCriticals) {
        crt.alignment = TextAnchor.UpperRight;
      } else {
        crt.alignment = TextAnchor.MiddleRight;
      }
      var layoutCRT = crt.gameObject.AddComponent<LayoutElement>();
      layoutCRT.preferredWidth = colWidth;
      layoutCRT.flexibleWidth = 0;

      var layoutMain = main.gameObject.AddComponent<LayoutElement>();
      // The row is never shorter than height, even when the layout group would shrink it.
      layoutMain.minHeight = height;

      Button clickable = null;
      if(specialDeleteButtonFrame != null) {
        clickable = specialDeleteButtonFrame.gameObject.AddComponent<Button>();
      } else {
        clickable = main.gameObject.AddComponent<Button>();
      }
      // The listener does nothing when mechLab is null. Otherwise its behaviour depends on
      // storage: Installed items are moved or refunded, Stockpile items are added to the diagram's
      // subject, and any other storage value is ignored.
      clickable.onClick.AddListener(delegate() {
        if(mechLab != null) {
          switch(storage) {

            case Storage.Installed: {
              // Clicks on installed items are ignored on the Groups page, and also when the row
              // has no critical.
              if(mechLab.page != MainUI.MechLab.Page.Groups) {
                if(critical != null) {
                  switch(critical.blueprint.specificType){
                    case CriticalBlueprint.SpecificType.ModularInternal:
                    case CriticalBlueprint.SpecificType.ModularArmor: {
                      // Only allow splitting via tapper arms, barrels,
                      //   and other irregular forms.
                      // This is done by found a part that has enough room for
                      //   the blueprint size.
                      bool undoCustom = false;
                      // Relocation is only tried for split-customizable modular items, and only
                      // while the subject still has free critical space. If nothing gets
                      // relocated, undoCustom stays false and the error sound plays.
                      if( critical.blueprint.isSplitModularCustomizable &&
                          mechLab.diagram.subject.freeCriticalSpace > 0) {
                        Critical.MechPart search = critical.mechPart;
                        int failsafe = 200;
                        bool relocated = false;
                        // The part currently shown in the diagram is tried first, but only when it
                        // differs from the critical's own part and has at least critical.criticals
                        // free slots.
                        if(mechLab.diagram.mechPart != critical.mechPart) {
                          // Try placing it directly where the player is
                          //   looking right now...
                          int empty = Critical.AvailableCriticalSpaceOnPart(
                            critical.ownerVariant,
                            mechLab.diagram.mechPart);
                          if(empty >= critical.criticals) {
                            RelocateCritical(mechLab.diagram.mechPart);
                            relocated = true;
                            undoCustom = true;
                          }
                        }
                        if(!relocated) {
                          // The search walks outward from the critical's own part with
                          // AdjacentPart_Outward and stops at the first other part with enough
                          // free slots. failsafe caps it at 200 failed steps, after which search
                          // becomes None and nothing is moved, so a cycle of parts without room
                          // cannot loop forever.
                          while(true) {
                            search = Critical.AdjacentPart_Outward(search);
                            if( search != critical.mechPart &&
                                Critical.AvailableCriticalSpaceOnPart(
                                  critical.ownerVariant,
                                  search) >=
                                critical.criticals) {
                              break;
                            }
                            --failsafe;
                            if(failsafe <= 0) {
                              search = Critical.MechPart.None;
                              break;
                            }
                          }
                          if(search != Critical.MechPart.None) {
                            if(search != critical.mechPart) {
                              RelocateCritical(search);
                              undoCustom = true;
                            }
                          }
                        }
                      }

                      if(!undoCustom) {
                        MainUI.UIaudio.pitch = 1;
                        MainUI.UIaudio.clip = MainUI.mechlab_error.clip;
                        MainUI.UIaudio.Play();
                      }
                    } break;

                    default: {
                      bool
                        allowRefund = true,
                        forceRefund = false;
                      // An unstored engine heat sink is always moved out. An engine-stored heat
                      // sink is never refunded here. Any other item goes on to the refund checks
                      // below.
                      if(critical.unstoredEngineHeatsink) {
                        // Absolutely needs to be refunded.
                        forceRefund = true;
                      } else if(critical.engineStoredHeatsink) {
                        // Consider other conditions before refunding.
                        allowRefund = false;
                      }

                      if(forceRefund) {
                        // The critical goes to the viewed part if that part has room; otherwise
                        // RelocateCritical is passed MechPart.None. This path plays no sound in
                        // this handler.
                        Critical.MechPart search = Critical.MechPart.None;
                        int empty = Critical.AvailableCriticalSpaceOnPart(
                          critical.ownerVariant,
                          mechLab.diagram.mechPart);
                        if(empty >= critical.criticals) {
                          search = mechLab.diagram.mechPart;
                        }
                        RelocateCritical(search);
                      } else {
                        if(allowRefund) {
                          // We already know we're NOT a fouled heat sink.
                          if( critical.ownerVariant != mechLab.diagram.subject ||
                              critical.ownerVariant == null) {
                            allowRefund = false;
                          }
                        }

                        switch(blueprint.specificType) {
                          case CriticalBlueprint.SpecificType.Engine: {
                            // An engine can only be refunded from a row on the center torso panel.
                            if(panel.part != Critical.MechPart.TorsoC) {
                              allowRefund = false;
                            }
                          } break;

                          case CriticalBlueprint.SpecificType.BallisticAmmo:
                          case CriticalBlueprint.SpecificType.MissileAmmo:
                          case CriticalBlueprint.SpecificType.PlasmaAmmo:
                          case CriticalBlueprint.SpecificType.AMSAmmo: {
                            // A bit of a band-aid solution...
                            foreach(Critical cri in
                              mechLab.diagram.subject.criticals) {
                              if( cri.blueprint.mechlabItemType ==
                                  MechLab.ItemDisplayType.Weapon) {
                                if(cri.blueprint.canSometimesUseAmmo) {
                                  Debug.LogError("Refetch");
                                  cri.RefetchAmmo();
                                }
                              }
                            }

                          } break;
                        }
                        if(allowRefund) {
                          // Clearing the owner is what refunds the item. Any sound already playing
                          // is stopped, the select clip plays at a lower pitch (0.75), and energy,
                          // ballistic and missile weapons add their category sound.
                          critical.owner = null;
                          if(MainUI.UIaudio.isPlaying) {
                            MainUI.UIaudio.Stop();
                          }
                          MainUI.UIaudio.clip = MainUI.mechlab_select.clip;
                          MainUI.UIaudio.pitch = 0.75f;
                          MainUI.UIaudio.Play();
                          switch(critical.blueprint.mechlabItemType) {
                            case MechLab.ItemDisplayType.Weapon: {
                              switch(critical.blueprint.weaponType) {
                                case CriticalBlueprint.WeaponType.Energy: {
                                  MainUI.UIaudio.PlayOneShot(
                                    MainUI.mechlab_energy.clip);
                                } break;
                                case CriticalBlueprint.WeaponType.Ballistic:
                                case CriticalBlueprint.WeaponType.Missile: {
                                  MainUI.UIaudio.PlayOneShot(
                                    MainUI.mechlab_ballistic.clip);
                                } break;
                              }
                            } break;
                          }
                        } else {
                          // Pitch is reset to 1 before the error clip because a refund may have
                          // left it at 0.75.
                          MainUI.UIaudio.pitch = 1;
                          MainUI.UIaudio.clip = MainUI.mechlab_error.clip;
                          MainUI.UIaudio.Play();
                        }
                      }
                    } break;
                  }
                }
              }
            } break;

            // New items always target the part currently shown in the diagram. addSound defaults
            // to the energy clip and is only changed by the weapon and split-modular cases below.
            case Storage.Stockpile: {
              bool
                didAnAlloc = false;
              AudioClip
                addSound = MainUI.mechlab_energy.clip;
              int heatSinkExternalsCount = 0;
              Critical.MechPart
                insertInto = mechLab.diagram.mechPart;
              // The AllowedInPart check comes before every type-specific rule, so an item not
              // allowed in the viewed part is never added and the error sound plays.
              if(blueprint.AllowedInPart(insertInto, mechLab.diagram.subject)) {
                Critical
                  addedCrit = null;
                switch(blueprint.specificType) {
                  case CriticalBlueprint.SpecificType.Cockpit: {
                    bool
                      specialReqReached = false;
                    // A cockpit may only be added when the subject has no life support yet, or
                    // when the installed life support names this cockpit through its customInt1.
                    // For example, life support with customInt1 7 only accepts a cockpit whose id
                    // is 7.
                    Critical
                      pair = mechLab.diagram.subject.lifeSupport;
                    if(pair != null) {
                      if(pair.blueprint.customInt1 == blueprint.id) {
                        specialReqReached = true;
                      }
                    } else {
                      specialReqReached = true;
                    }
                    if(specialReqReached) {
                      addedCrit = Critical.Add(
                        mechLab.diagram.subject,
                        blueprint,
                        insertInto,
                        true);
                    }
                  } break;
                  case CriticalBlueprint.SpecificType.LifeSupport: {
                    bool
                      specialReqReached = false;
                    // This is the mirror of the cockpit rule: the new life support's customInt1
                    // must equal the id of the installed cockpit, and any life support is accepted
                    // when no cockpit is installed.
                    Critical
                      pair = mechLab.diagram.subject.cockpit;
                    if(pair != null) {
                      if(pair.blueprint.id == blueprint.customInt1) {
                        specialReqReached = true;
                      }
                    } else {
                      specialReqReached = true;
                    }
                    if(specialReqReached) {
                      addedCrit = Critical.Add(
                        mechLab.diagram.subject,
                        blueprint,
                        insertInto,
                        true);
                    }
                  } break;
                  case CriticalBlueprint.SpecificType.JumpJet: {
                    // A jump jet needs an installed engine and a mech weight within customInt1 to
                    // customInt2, both ends included. It also needs fewer jump jets already
                    // present than maxAllowedJumpJets; for example, with a maximum of 4, a fourth
                    // jet is added but a fifth is refused.
                    if(mechLab.diagram.subject.engine != null) {
                      if(blueprint.AllowedInPart(
                        mechLab.diagram.mechPart,
                        mechLab.diagram.subject)) {
                        switch(blueprint.specificType) {
                          case CriticalBlueprint.SpecificType.JumpJet: {
                            if( mechLab.diagram.subject.mechWeight >=
                                blueprint.customInt1 &&
                                mechLab.diagram.subject.mechWeight <=
                                blueprint.customInt2) {
                              int
                                jumpJetCount = 0;
                              foreach(Critical jumpJet in
                                mechLab.diagram.subject.criticals) {
                                if(jumpJet.blueprint.specificType ==
                                  CriticalBlueprint.SpecificType.JumpJet) {
                                  jumpJetCount += 1;
                                }
                              }
                              if( mechLab.diagram.subject
                                  .maxAllowedJumpJets >
                                  jumpJetCount) {
                                addedCrit = Critical.Add(
                                  mechLab.diagram.subject,
                                  blueprint,
                                  insertInto,
                                  true);
                              }
                            }
                          } break;
                        }
                      } else {
                        // The jump jet is not allowed in the mech part.
                      }
                    } else {
                      // Engine not yet installed.
                    }
                  } break;
                  case CriticalBlueprint.SpecificType.ModularInternal:
                  case CriticalBlueprint.SpecificType.ModularArmor: {
                    // Modular armor and internals ignore the viewed part: the diagram is switched
                    // to TorsoL, and ArmorInternalCriticalInstall places the item on the subject
                    // without being given a part.
                    mechLab.diagram.mechPart = Critical.MechPart.TorsoL;
                    addedCrit = Critical.ArmorInternalCriticalInstall(
                      blueprint,
                      mechLab.diagram.subject);
                  } break;

                  default: {
                    switch(blueprint.specificType) {
                      case CriticalBlueprint.SpecificType.HeatSink: {
                        switch(insertInto) {
                          case Critical.MechPart.TorsoC:
                          case Critical.MechPart.TorsoL:
                          case Critical.MechPart.TorsoR: {
                            // For a heat sink placed in any torso part, the subject's free extra
                            // engine heat sink space is read before Critical.Add runs, so the
                            // value is the space available before this heat sink is placed.
                            heatSinkExternalsCount =
                              mechLab.diagram.subject
                              .extraEngineHeatSinkSpaceAvailable;
                          } break;
                        }
                      } break;
                    }
                    addedCrit = Critical.Add(
                      mechLab.diagram.subject,
                      blueprint,
                      insertInto,
                      true);
                  } break;
                }
                // A null result from any branch means nothing was placed, so didAnAlloc stays
                // false and the error clip plays.
                if(addedCrit != null) {
                  didAnAlloc = true;
                  switch(addedCrit.blueprint.mechlabItemType) {
                    case MechLab.ItemDisplayType.Weapon: {
                      switch(addedCrit.blueprint.weaponType) {
                        case CriticalBlueprint.WeaponType.Energy: {
                          addSound = MainUI.mechlab_energy.clip;
                        } break;
                        case CriticalBlueprint.WeaponType.Ballistic:
                        case CriticalBlueprint.WeaponType.Missile: {
                          addSound = MainUI.mechlab_ballistic.clip;
                        } break;
                      }
                    } break;

                    // Adding ammo makes every weapon that can sometimes use ammo re-fetch its
                    // ammo, so it can pick up the new supply.
                    case MechLab.ItemDisplayType.Ammo: {
                      foreach(Critical cri in
                        mechLab.diagram.subject.criticals) {
                        if( cri.blueprint.mechlabItemType ==
                            MechLab.ItemDisplayType.Weapon) {
                          if(cri.blueprint.canSometimesUseAmmo) {
                            cri.RefetchAmmo();
                          }
                        }
                      }
                    } break;
                  }
                  switch(addedCrit.blueprint.specificType) {
                    case CriticalBlueprint.SpecificType.ModularInternal:
                    case
                      CriticalBlueprint.SpecificType.ModularArmor: {
                      // A split-customizable modular item overrides the add sound with the
                      // ballistic clip, even though it is not a weapon.
                      if(addedCrit.blueprint.isSplitModularCustomizable) {
                        // Use this internal tone to let the player
                        //   know this crit got split up.
                        addSound = MainUI.mechlab_ballistic.clip;
                      }
                    } break;

                    case CriticalBlueprint.SpecificType.HeatSink: {
                      // A new heat sink that is not an engine heat sink is flagged as an extra
                      // engine heat sink when the torso space read earlier was above zero.
                      if(!addedCrit.engineHeatsink) {
                        if(heatSinkExternalsCount > 0) {
                          addedCrit.extraEngineHeatsink = true;
                        }
                      }
                    } break;
                  }
                }
              }
              // On success, any playing clip is stopped, the select clip plays at pitch 1, and the
              // category sound is layered on top as a one-shot.
              if(didAnAlloc) {
                if(MainUI.UIaudio.isPlaying) {
                  MainUI.UIaudio.Stop();
                }
                MainUI.UIaudio.pitch = 1;
                MainUI.UIaudio.clip = MainUI.mechlab_select.clip;
                MainUI.UIaudio.Play();
                MainUI.UIaudio.PlayOneShot(addSound);
              } else {
                MainUI.UIaudio.pitch = 1;
                MainUI.UIaudio.clip = MainUI.mechlab_error.clip;
                MainUI.UIaudio.Play();
              }
            } break;
          }
        }
      });
    }

    /// <summary>
    /// Returns the variant being edited, read through the panel's owner. It returns null when the
    /// row has no panel, and the km/h code above reads it without a null check.
    /// </summary>
    public Variant subjectMech {
      get {
        if(panel != null) {
          return panel.owner.subject;
        }
        return null;
      }
    }
  }
}
