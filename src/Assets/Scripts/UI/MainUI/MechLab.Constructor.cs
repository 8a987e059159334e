/*
 * Builds the whole mech lab screen in one constructor. It lays out a full-screen black root with
 * three columns: chassis and variant lists on the right, the mech render and stats in the centre,
 * and chassis data on the left, plus a bottom button bar. A small 3D stage with two lights, a
 * camera and the mech model is rendered into a texture shown in the centre column. Chassis rows
 * and the New, Clone, Save and Delete buttons work through shared fields (workingChassis, diagram,
 * mechVisual, varContent, allVariants). They keep the JSON files under
 * persistentDataPath/variants/<chassis> and the allVariants dictionary (chassis to file path to
 * Variant) in step. The handlers rely on fields assigned later in the constructor, such as
 * mechPoseStage and diagram, so they are only meaningful once construction finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class MainUI : MonoBehaviour {

    public partial class MechLab {

        public MechLab(Variant m)
        {
            _allVariants = null;

            // A null variant falls back to a fresh Variant for the chassis in quickSettings, so
            // every later use of m has a chassis to read.
            if (m == null) { m = new Variant(Main.reader.quickSettings.chassis, true); }
            // workingChassis is the chassis that the New, Clone, Save and Delete handlers below
            // act on; in the code here it is set only at this point.
            if (m != null) { workingChassis = m.chassis; }

            // Root of the whole screen: panels, stats, button bar and the 3D stage all hang under
            // main, so destroying it in the Accept handler tears everything down.
            main = CreateImageRect(MainUI.mainUI.transform);
            main.color = Color.black;
            SetRectSize(main.rectTransform, Screen.width, Screen.height);

            right = CreateImageRect(main.rectTransform);
            right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
            right.sprite.texture.wrapMode = TextureWrapMode.Repeat; // repeats and wraps standard panel texture into larger strip texture
            right.gameObject.name = "Right";
            // The right column is one third of the screen wide. Its pivot sits on its right edge,
            // and x = Screen.width/2 puts that edge at the screen's right edge; at 1920 wide it
            // spans 320 to 960.
            SetRectSize(right.rectTransform, Screen.width / 3f, Screen.height);
            right.rectTransform.pivot = new Vector2(1, 0.5f);
            right.rectTransform.localPosition = new Vector3(Screen.width / 2f, 0, 0);

            var fontWhite = ZFont.GetByName(mainUI.fonts, "lab_large_white");
            var fontGreen = ZFont.GetByName(mainUI.fonts, "lab_large_green");
            var fontLoadout = ZFont.GetByName(mainUI.fonts, "wepstring_green");

            chassisPanel = CreateEmptyRect(right.rectTransform);

            // Read after SetRectSize, so these equal Screen.width/3 and Screen.height; they
            // position the chassis panel relative to the right column's pivot.
            float rightPanelWidth = right.rectTransform.rect.width;
            float rightPanelHeight = right.rectTransform.rect.height;

            // Height (H/2 - H/4) * 1.2 is 0.3 of the screen height, for example 324 at 1080; width
            // is 85% of a column.
            SetRectSize(chassisPanel, Screen.width / 3f * 0.85f, (Screen.height / 2f - Screen.height / 4f) * 1.2f);
            // Measured from the right column's right-edge pivot: x = -0.4625 * 640 = -296 at 1920
            // wide centres the panel in the column, and y = 0.19 * H lifts it into the upper half.
            // The variants panel mirrors this below.
            chassisPanel.localPosition = new Vector3(-(rightPanelWidth / 2f) * 0.925f, rightPanelHeight / 2f * 0.38f, 0);
            // The vertical layout controls child heights without forcing expansion, so the header
            // keeps its preferred height while the scroll view, with flexibleHeight 1, takes the
            // remaining space.
            var chassisPanelLayout = chassisPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            chassisPanelLayout.childForceExpandHeight = false;
            chassisPanelLayout.childForceExpandWidth = true;
            chassisPanelLayout.childControlHeight = true;
            chassisPanelLayout.spacing = 8f;

            var text = CreateTextRect(fontWhite, chassisPanel);
            text.raycastTarget = false;
            text.gameObject.AddComponent<LayoutElement>();
            text.text = "Mech name";

            // The scroll view supplied by MainUI.mainUI.scrollRect is moved under the chassis
            // panel so the layout group sizes it.
            ScrollRect scroll = MainUI.mainUI.scrollRect;
            scroll.transform.SetParent(chassisPanel);
            var scrollLayout = scroll.gameObject.AddComponent<LayoutElement>();
            scrollLayout.flexibleHeight = 1;
            // Background and scrollbar track are made transparent, while the scrollbar's target
            // graphic gets the mLabContainer3 sprite, so only that sprite stays visible.
            scroll.gameObject.GetComponent<Image>().color = Color.clear;
            scroll.verticalScrollbar.image.sprite = MainUI.mainUI.mLabContainer3;
            scroll.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

            var panelLayout = scroll.gameObject.AddComponent<LayoutElement>();
            panelLayout.flexibleHeight = 1f;

            var scrollImg = CreateImageRect(scroll.content);
            var scrollContentVerLayout = scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            var scrollContentFitter = scroll.content.gameObject.AddComponent<ContentSizeFitter>();
            // MinSize vertical fit lets the content grow with the number of rows, which is what
            // gives the scroll view something to scroll.
            scrollContentFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
            scrollContentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            scrollImg.color = Color.clear;
            scrollImg.raycastTarget = false;

            var verticalLayout = scrollImg.gameObject.AddComponent<VerticalLayoutGroup>();
            verticalLayout.padding.right = 4;
            verticalLayout.padding.left = 4;
            verticalLayout.spacing = 2f;
            verticalLayout.childControlHeight = true;

            // Walks the chassis enum from 0 up to, but not including, the Last sentinel and skips
            // Elemental. This relies on the enum values being contiguous from 0.
            for(int i = 0; i < (int)Mech.Chassis.Last; i++) {
                // A per-iteration local is needed for the click lambda. Capturing the shared loop
                // variable i would leave every button seeing its final value, Last.
                var enumChas = (Mech.Chassis)i;
                if (enumChas == Mech.Chassis.Elemental) continue;
                
                var line = CreateImageRect(scrollImg.rectTransform);
                line.sprite = MainUI.mainUI.mLabContainer4;
                line.type = Image.Type.Simple;
                // Rows start fully transparent. The MechLabLitItem added next carries the Chassis
                // item type and the chassis in myRef.
                line.color = Color.clear;
                var litItem = line.gameObject.AddComponent<MechLabLitItem>();
                litItem.litItemType = MechLabLitItem.LitItemType.Chassis;
                litItem.myRef = enumChas;
                
                var lineRect = line.rectTransform;
                
                // Each row reads: green chassis name, a flexible spacer, the tonnage, then a fixed
                // 20-unit margin. The spacer pushes the tonnage to the right edge.
                var horiLayout = lineRect.gameObject.AddComponent<HorizontalLayoutGroup>();
                horiLayout.childForceExpandHeight = false;
                horiLayout.childForceExpandWidth = false;
                horiLayout.childControlHeight = true;
                horiLayout.childControlWidth = true;
                horiLayout.childAlignment = TextAnchor.MiddleCenter;
                horiLayout.padding.left = 12;
                var lineLayout = lineRect.gameObject.AddComponent<LayoutElement>();
                lineLayout.preferredHeight = 32f;
                
                var labelTxt = CreateTextRect(fontGreen, lineRect);
                
                var layoutFT = labelTxt.gameObject.AddComponent<LayoutElement>();
                
                labelTxt.text = enumChas.ToString();
                labelTxt.raycastTarget = false;

                var but = line.gameObject.AddComponent<Button>();
                but.onClick.AddListener(()=>{
                    // Destroys the previously shown model before creating the new one; without
                    // this, models would pile up on the pose stage.
                    if(mechVisual != null) GameObject.Destroy(mechVisual);
                    mechVisual = Mech.MechModel(enumChas.ToString());
                    // Parented to the stage at its origin, which is where the stage camera, at
                    // local (0, 5, -15) with no rotation, is looking.
                    mechVisual.transform.SetParent(mechPoseStage.transform);
                    mechVisual.transform.localPosition = Vector3.zero;
                    VarlistRefill(enumChas);
                    // Shows only the first variant in the dictionary's enumeration order, because
                    // of the break. The indexer requires an entry for enumChas to exist after
                    // VarlistRefill has run.
                    foreach (var kv in allVariants[enumChas]) {
                        ResetVariantDiagram(kv.Value);
                        break;
                    }
                });

                var weightSpacer = CreateImageRect(lineRect);
                var weightSpacerLayout = weightSpacer.gameObject.AddComponent<LayoutElement>();
                weightSpacerLayout.flexibleWidth = 1f;
                weightSpacer.raycastTarget = false;

                var weightLabelTxt = CreateTextRect(fontGreen, lineRect);
                
                var weightLayoutFT = weightLabelTxt.gameObject.AddComponent<LayoutElement>();
                
                // Tonnage is computed from the chassis' DFN data rather than stored on the row.
                weightLabelTxt.text = (Mech.TonnageFromDFN(enumChas,Mech.GetMechDFN(enumChas))).ToString() + "";
                weightLabelTxt.raycastTarget = false;
                
                var weightRightMarginRect = CreateEmptyRect(lineRect);
                var weightRightMarginLayout = weightRightMarginRect.gameObject.AddComponent<LayoutElement>();
                weightRightMarginLayout.preferredWidth = 20f;
            }

            //----

            variantsPanel = CreateEmptyRect(right.rectTransform);

            var variantsPanelWidth = right.rectTransform.rect.width;
            var variantsPanelHeight = right.rectTransform.rect.height;

            SetRectSize(variantsPanel, Screen.width / 3f * 0.85f, (Screen.height / 2f - Screen.height / 4f) * 1.2f);
            // Same size as the chassis panel and mirrored vertically: y = -0.19 * H places it in
            // the lower half of the right column.
            variantsPanel.localPosition = new Vector3(-(variantsPanelWidth / 2f) * 0.925f, -variantsPanelHeight / 2f * 0.38f, 0);

            var variantsPanelLayout = variantsPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            variantsPanelLayout.childForceExpandHeight = false;
            variantsPanelLayout.childForceExpandWidth = true;
            variantsPanelLayout.childControlHeight = true;
            variantsPanelLayout.spacing = 8f;

            text = CreateTextRect(fontWhite, variantsPanel);
            text.raycastTarget = false;
            text.gameObject.AddComponent<LayoutElement>();
            text.text = "VARIANTS";
            {

                // Second scroll view for the variants. Unlike the chassis list, it keeps a
                // half-transparent black background.
                ScrollRect variantsList = MainUI.mainUI.scrollRect;
                variantsList.transform.SetParent(variantsPanel);
                variantsList.gameObject.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
                variantsList.verticalScrollbar.image.sprite = MainUI.mainUI.mLabContainer3;
                variantsList.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

                var variantsListLayout = variantsList.gameObject.AddComponent<LayoutElement>();
                variantsListLayout.flexibleHeight = 1f;

                // varContent is kept as a field. It holds the variant rows filled by
                // VarlistRefill, and the New and Clone handlers move the name input field into it.
                varContent = CreateImageRect(variantsList.content);
                variantsList.content.gameObject.AddComponent<VerticalLayoutGroup>();
                ContentSizeFitter varFit = variantsList.content.gameObject.AddComponent<ContentSizeFitter>();
                varFit.verticalFit = ContentSizeFitter.FitMode.MinSize;
                varFit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

                varContent.color = Color.clear;
                varContent.raycastTarget = false;

                var varVert = varContent.gameObject.AddComponent<VerticalLayoutGroup>();
                varVert.padding.right = 4;
                varVert.padding.left = 4;
                varVert.spacing = 2f;
                varVert.childControlHeight = true;

                variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;
                // Fills the list once for the starting variant's chassis.
                VarlistRefill(m.chassis);


                // Row of four text buttons (New, Clone, Save, Delete) spaced 24 apart, each a Text
                // with a Button added to the same object.
                var varButsLayoutBarRect = CreateEmptyRect(variantsPanel);
                var varButsLayoutBarHorizLayout = varButsLayoutBarRect.gameObject.AddComponent<HorizontalLayoutGroup>();
                varButsLayoutBarHorizLayout.childControlHeight = true;
                varButsLayoutBarHorizLayout.childForceExpandHeight = false;
                varButsLayoutBarHorizLayout.childControlWidth = true;
                varButsLayoutBarHorizLayout.childForceExpandWidth = false;
                varButsLayoutBarHorizLayout.spacing = 24;
                varButsLayoutBarRect.gameObject.AddComponent<LayoutElement>();

                Text newText = CreateTextRect(fontLoadout, varButsLayoutBarRect);
                newText.text = "New";
                Button newButton = newText.gameObject.AddComponent<Button>();

                // New reuses MainUI.mainUI.inputField1, places it at the top of the variant list
                // with a default name and waits for the user to finish editing. The file is only
                // created in the onEndEdit handler.
                newButton.onClick.AddListener(() => {
                    InputField iField = MainUI.mainUI.inputField1;
                    iField.transform.SetParent(varContent.transform);
                    iField.text = workingChassis.ToString() + " variant";
                    iField.ForceLabelUpdate();
                    iField.characterLimit = 24;
                    // When editing ends, a new Variant for workingChassis is built, written as
                    // JSON and registered. The name comes from iField.text, not from the parameter
                    // a.
                    iField.onEndEdit.AddListener((string a) => {

                        Variant newVariant = new Variant(workingChassis, true);
                        
                        // Variant files live per chassis, for example
                        // persistentDataPath/variants/<chassis>/<name>.json; the directory is
                        // created on first use.
                        string variantDirectory = Application.persistentDataPath + "/variants/" + workingChassis.ToString();

                        if (!Directory.Exists(variantDirectory)) {
                            Directory.CreateDirectory(variantDirectory);
                        }
                        
                        // The Variant is converted to VariantMini and serialized with JsonUtility,
                        // so only what VariantMini carries reaches the file.
                        VariantMini newMini = (VariantMini)newVariant;
                        
                        // Every invalid filename character becomes a split point and the pieces
                        // are joined with "_". For example "Atlas: A/1" splits at ':' and '/' into
                        // "Atlas", " A", "1" and becomes "Atlas_ A_1.json".
                        string variantPath = variantDirectory + "/" + string.Join("_", iField.text.Split(Path.GetInvalidFileNameChars())) + ".json";
                        // A name that already exists on disk is refused with a message; nothing is
                        // written and allVariants is not touched.
                        if (File.Exists(variantPath)) {
                            MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(variantPath) + " already exists.");
                            return;
                        }
                        File.WriteAllText(variantPath, JsonUtility.ToJson(newMini, true));

                        // Get-or-create for the chassis' inner dictionary, which is keyed by file
                        // path so Save and Delete can find the file again.
                        Dictionary<string, Variant> perChasVariants = null;
                        allVariants.TryGetValue(workingChassis, out perChasVariants);
                        if (perChasVariants == null) { perChasVariants = new Dictionary<string, Variant>(); allVariants.Add(workingChassis, perChasVariants); }
                        perChasVariants[variantPath] = newVariant;

                        ResetVariantDiagram(newVariant);   //  resets elements within the collection of textstripe class things into recently edited variant's data
                        // Refilling after registration makes the new entry show up in the list.
                        VarlistRefill(workingChassis);

                        return;
                    });
                    iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
                    // Selecting the field lets the user type at once. Scrolling to 1 (the top) and
                    // making the field the first child keeps it visible above the existing rows.
                    EventSystem.current.SetSelectedGameObject(iField.gameObject);
                    variantsList.verticalNormalizedPosition = 1f;
                    iField.transform.SetAsFirstSibling();
                });

                Text cloneText = CreateTextRect(fontLoadout, varButsLayoutBarRect);
                cloneText.text = "Clone";
                Button cloneButton = cloneText.gameObject.AddComponent<Button>();

                cloneButton.onClick.AddListener(() => {

                    // Clone does nothing unless a variant is currently shown in the diagram.
                    if (diagram != null && (diagram.subject != null)) {
                        InputField iField = MainUI.mainUI.inputField1;
                        iField.transform.SetParent(varContent.transform);
                        iField.text = workingChassis.ToString() + " cloned variant";
                        iField.ForceLabelUpdate();
                        iField.characterLimit = 24;
                        iField.onEndEdit.AddListener((string a) => {
                            // The shown variant is converted to VariantMini and back into a
                            // Variant; the result is what gets written and registered under the
                            // new name.
                            VariantMini subjectMini = (VariantMini)diagram.subject;
                            Variant newVariant = (Variant)subjectMini;

                            string variantDirectory = Application.persistentDataPath + "/variants/" + workingChassis.ToString();

                            if (!Directory.Exists(variantDirectory)) {
                                Directory.CreateDirectory(variantDirectory);
                            }

                            VariantMini newMini = (VariantMini)newVariant;

                            // Path building, the duplicate-name refusal and registration match the
                            // New handler.
                            string variantPath = variantDirectory + "/" + string.Join("_", iField.text.Split(Path.GetInvalidFileNameChars())) + ".json";
                            if (File.Exists(variantPath)) {
                                MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(variantPath) + " already exists.");
                                return;
                            }
                            File.WriteAllText(variantPath, JsonUtility.ToJson(newMini, true));

                            Dictionary<string, Variant> perChasVariants = null;
                            allVariants.TryGetValue(workingChassis, out perChasVariants);
                            if (perChasVariants == null) { perChasVariants = new Dictionary<string, Variant>(); allVariants.Add(workingChassis, perChasVariants); }
                            perChasVariants[variantPath] = newVariant;

                            ResetVariantDiagram(newVariant);   //  resets elements within the collection of textstripe class things into recently edited variant's data
                            VarlistRefill(workingChassis);

                            return;
                        });
                        iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
                        EventSystem.current.SetSelectedGameObject(iField.gameObject);
                        variantsList.verticalNormalizedPosition = 1f;
                        iField.transform.SetAsFirstSibling();
                    }
                });
                
                Text saveText = CreateTextRect(fontLoadout, varButsLayoutBarRect);
                saveText.text = "Save";
                Button saveButton = saveText.gameObject.AddComponent<Button>();
                
                saveButton.onClick.AddListener(() => {
                    // Save finds the shown variant's file by comparing each stored Variant with
                    // diagram.subject using ==. Only the first match is written, and a variant
                    // with no matching entry produces no write and no message.
                    if (diagram != null) {
                        if (diagram.subject.readOnly == false) {
                            Dictionary<string, Variant> perChasVariants = null;
                            allVariants.TryGetValue(workingChassis, out perChasVariants);
                            if (perChasVariants != null) {
                                foreach (var kv in perChasVariants) {
                                    if (kv.Value == diagram.subject) {
                                        VariantMini subjectMini = (VariantMini)kv.Value;
                                        File.WriteAllText(kv.Key, JsonUtility.ToJson(subjectMini, true));
                                        MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(kv.Key) + " saved");
                                        break;
                                    }
                                }
                            }
                        }
                        else {
                            // readOnly marks stock variants; they are only changed through a
                            // Clone.
                            MessageBox.QuickMessageBox("Stock variants must be cloned before\ndoing any changes to them.");
                        }

                    }
                });

                Text deleteText = CreateTextRect(fontLoadout, varButsLayoutBarRect);
                deleteText.text = "Delete";
                Button deleteButton = deleteText.gameObject.AddComponent<Button>();

                deleteButton.onClick.AddListener(() => {
                    // Delete looks up the shown variant's file the same way Save does. Only the
                    // first match is considered, and its file is deleted only if it still exists
                    // on disk.
                    if(diagram != null && diagram.subject != null) {
                        if (!diagram.subject.readOnly) {
                            Dictionary<string, Variant> perChasVariants = null;
                            allVariants.TryGetValue(workingChassis, out perChasVariants);
                            string keyToDelete = null;

                            if (perChasVariants != null) {
                                foreach (var kv in perChasVariants) {
                                    if (kv.Value == diagram.subject) {
                                        if (File.Exists(kv.Key)) {
                                            File.Delete(kv.Key);
                                            keyToDelete = kv.Key;
                                            MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(kv.Key) + " deleted.");
                                        }
                                        break;
                                    }
                                }
                            }

                            // The entry is removed after the loop, because changing a Dictionary
                            // while enumerating it throws InvalidOperationException. If the file
                            // was missing, keyToDelete stays null and the list is left as it is.
                            if (keyToDelete != null) {
                                perChasVariants.Remove(keyToDelete);
                                // The diagram moves to the first remaining variant of this
                                // chassis. If none remain, the loop body never runs and the
                                // diagram keeps the deleted variant.
                                foreach (var remainingVariant in perChasVariants.Values) {
                                    ResetVariantDiagram(remainingVariant);
                                    break;
                                }
                                VarlistRefill(workingChassis);
                            }
                        }
                        else {
                            MessageBox.QuickMessageBox(diagram.subject.name + " is a stock variant\nand cannot be removed.");
                        }
                    }
                });
            }
            // The centre column is positioned while it is still a child of the right column, then
            // moved under main. At 1920 wide, x = -640 from the right column's pivot (at 960) puts
            // its right edge at 320. SetParent keeps that world position, so it spans -320 to 320.
            mid = CreateImageRect(right.rectTransform);
            mid.sprite = mainUI.cachedSprites.GetByName("lab_panel_center");
            mid.sprite.texture.wrapMode = TextureWrapMode.Repeat; // repeats and wraps standard panel texture into larger strip texture
            mid.gameObject.name = "Mid";
            SetRectSize(mid.rectTransform, Screen.width / 3f, Screen.height);
            mid.rectTransform.pivot = new Vector2(1, 0.5f);
            mid.rectTransform.localPosition = new Vector3(-right.rectTransform.rect.width, 0, 0);
            mid.rectTransform.SetParent(main.rectTransform);
            // The mech render image below opts out of this layout through ignoreLayout, so the
            // layout does not position it.
            var verticalDisplayLayout = mid.gameObject.AddComponent<VerticalLayoutGroup>();
            verticalDisplayLayout.childForceExpandWidth = true;
            verticalDisplayLayout.childForceExpandHeight = false;
            verticalDisplayLayout.childControlHeight = false;
            verticalDisplayLayout.childAlignment = TextAnchor.MiddleLeft;

            // mid's parent is main by now, so the stats block sits on the root. Its bottom-centre
            // pivot at -H/2 + 0.125 * H (-405 at 1080) rests it just above the 0.125 * H bottom
            // bar.
            var weaponStatsHolder = CreateEmptyRect(mid.rectTransform.parent);
            weaponStatsHolder.pivot = new Vector2(0.5f, 0f);
            weaponStatsHolder.localPosition = new Vector3(0, -Screen.height / 2f + Screen.height * 0.125f, 0);
            SetRectSize(weaponStatsHolder, Screen.width / 3f, Screen.height / 4f * 0.76f);

            var weaponStatsHolderHorizontalLayout = weaponStatsHolder.gameObject.AddComponent<VerticalLayoutGroup>();
            weaponStatsHolderHorizontalLayout.childControlHeight = true;
            weaponStatsHolderHorizontalLayout.childControlWidth = true;
            weaponStatsHolderHorizontalLayout.childForceExpandHeight = false;
            weaponStatsHolderHorizontalLayout.childForceExpandWidth = true;

            weaponStatsHolderHorizontalLayout.padding.left = 32;
            // All four paddings copy the left value of 32.
            weaponStatsHolderHorizontalLayout.padding.right = weaponStatsHolderHorizontalLayout.padding.left;
            weaponStatsHolderHorizontalLayout.padding.top = weaponStatsHolderHorizontalLayout.padding.left;
            weaponStatsHolderHorizontalLayout.padding.bottom = weaponStatsHolderHorizontalLayout.padding.left;

            var otherText = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_white"), weaponStatsHolder);
            otherText.text = "'MECH DATA";
            otherText.alignment = TextAnchor.UpperLeft;
            otherText.raycastTarget = false;

            // mainStats and errorStats are kept as fields for later updates. Vertical overflow
            // lets multi-line stats extend past the rect instead of being cut off.
            mainStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), weaponStatsHolder);
            mainStats.text = "Tons used:";
            mainStats.alignment = TextAnchor.UpperRight;
            mainStats.raycastTarget = false;
            mainStats.gameObject.AddComponent<UnityEngine.UI.Shadow>();
            mainStats.verticalOverflow = VerticalWrapMode.Overflow;

            errorStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_red"), weaponStatsHolder);
            errorStats.text = string.Empty;
            errorStats.alignment = TextAnchor.UpperRight;
            errorStats.raycastTarget = false;
            errorStats.gameObject.AddComponent<UnityEngine.UI.Shadow>();
            errorStats.verticalOverflow = VerticalWrapMode.Overflow;


            // Like the centre column, the left column is created under another panel and moved to
            // main. Its position is set after the move, so -Screen.width/2 with a left-edge pivot
            // starts it at the screen's left edge.
            left = CreateImageRect(mid.rectTransform);
            left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
            left.sprite.texture.wrapMode = TextureWrapMode.Repeat; // repeats and wraps standard panel texture into larger strip texture
            left.gameObject.name = "Left";
            SetRectSize(left.rectTransform, Screen.width / 3f, Screen.height);
            left.rectTransform.pivot = new Vector2(0f, 0.5f);
            left.rectTransform.SetParent(main.rectTransform);
            left.rectTransform.localPosition = new Vector3(-Screen.width / 2f, 0, 0);

            loadoutPanel = CreateEmptyRect(left.rectTransform);

            float leftPanelWidth = left.rectTransform.rect.width;
            float leftPanelHeight = left.rectTransform.rect.height;

            SetRectSize(loadoutPanel, Screen.width / 3f * 0.85f, Screen.height * 0.675f);
            // Mirrors the right-column panels: 0.4625 of a column width from the left edge,
            // vertically centred, and 0.675 of the screen tall.
            loadoutPanel.localPosition = new Vector3(leftPanelWidth / 2f * 0.925f, 0, 0);
            var loadoutPanelLayout = loadoutPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            loadoutPanelLayout.childForceExpandHeight = false;
            loadoutPanelLayout.childForceExpandWidth = true;
            loadoutPanelLayout.childControlHeight = true;

            var loadoutPanelHeaderTexter = CreateTextRect(fontWhite, loadoutPanel);
            loadoutPanelHeaderTexter.text = "CHASSIS DATA";

            // loadoutStats starts empty; the code here gives it no text.
            loadoutStats = CreateTextRect(fontLoadout, loadoutPanel);

            // Bottom bar is 90% of the screen wide and 12.5% tall, pinned by its bottom-centre
            // pivot to the screen's bottom edge.
            bottom = CreateImageRect(main.rectTransform);
            SetRectSize(bottom.rectTransform, Screen.width * 0.9f, Screen.height * 0.125f);
            bottom.rectTransform.pivot = new Vector2(0.5f, 0f);
            bottom.rectTransform.localPosition = new Vector3(0, -Screen.height / 2f, 0);
            bottom.color = Color.clear;
            var bottomHoriLayout = bottom.gameObject.AddComponent<HorizontalLayoutGroup>();
            bottomHoriLayout.childControlHeight = false;
            bottomHoriLayout.childForceExpandHeight = false;
            bottomHoriLayout.childForceExpandWidth = false;
            bottomHoriLayout.childAlignment = TextAnchor.MiddleCenter;
            bottomHoriLayout.spacing = 96f;

            // An invisible flexible spacer absorbs the spare width. Because each later button is
            // moved to the front, the final order is Overview, Edit, Groups, spacer, Accept,
            // leaving Accept alone on the right.
            var hiddenBottomComponentSpacer = CreateImageRect(bottom.rectTransform);
            hiddenBottomComponentSpacer.color = Color.clear;
            var hiddenBottomComponentSpacerLayout = hiddenBottomComponentSpacer.gameObject.AddComponent<LayoutElement>();
            hiddenBottomComponentSpacerLayout.flexibleWidth = 1;
            hiddenBottomComponentSpacerLayout.preferredWidth = 0;

            var acceptButton = CreateImageRect(bottom.rectTransform);
            acceptButton.color = Color.white;
            acceptButton.sprite = mainUI.sprite_Mechlab_AcceptGreen;
            // Buttons are sized to their sprite's pixel size, and preferredWidth repeats that
            // width so the layout group keeps it.
            SetRectSize(acceptButton.rectTransform, acceptButton.sprite.rect.width, acceptButton.sprite.rect.height);
            var acceptButtonLayout = acceptButton.gameObject.AddComponent<LayoutElement>();
            acceptButtonLayout.flexibleWidth = 0;
            acceptButtonLayout.preferredWidth = acceptButton.sprite.rect.width;

            var acceptButt = acceptButton.gameObject.AddComponent<Button>();
            // Accept tears the lab down: destroying main removes the panels and the pose stage
            // with its camera, lights and model. The render texture is destroyed separately
            // because destroying GameObjects does not free textures. Clearing mainUI.mechLab drops
            // the reference registered below.
            acceptButt.onClick.AddListener(() => {
                GameObject.Destroy(main.gameObject);
                GameObject.Destroy(mechImg.texture);
                mainUI.mechLab = null;
            });

            var groupsButton = CreateImageRect(bottom.rectTransform);
            groupsButton.color = Color.white;
            groupsButton.sprite = mainUI.sprite_Mechlab_Groups;
            SetRectSize(groupsButton.rectTransform, groupsButton.sprite.rect.width, groupsButton.sprite.rect.height);
            var groupsButtonLayout = groupsButton.gameObject.AddComponent<LayoutElement>();
            groupsButtonLayout.flexibleWidth = 0;
            groupsButtonLayout.preferredWidth = groupsButton.sprite.rect.width;

            var groupsButt = groupsButton.gameObject.AddComponent<Button>();
            // Switches to the Groups page and hides the stockpile items; Edit and Overview below
            // only switch the page.
            groupsButt.onClick.AddListener(() => {
                page = Page.Groups;
                HideAllStockpileItems();
            });
            groupsButton.rectTransform.SetAsFirstSibling();

            var editButton = CreateImageRect(bottom.rectTransform);
            editButton.color = Color.white;
            editButton.sprite = mainUI.sprite_Mechlab_mainEdit;
            SetRectSize(editButton.rectTransform, editButton.sprite.rect.width, editButton.sprite.rect.height);
            var editButtonLayout = editButton.gameObject.AddComponent<LayoutElement>();
            editButtonLayout.flexibleWidth = 0;
            editButtonLayout.preferredWidth = editButton.sprite.rect.width;

            var editButt = editButton.gameObject.AddComponent<Button>();
            editButt.onClick.AddListener(() => {
                page = Page.Weapons;
            });
            editButton.rectTransform.SetAsFirstSibling();

            var overviewButton = CreateImageRect(bottom.rectTransform);
            overviewButton.color = Color.white;
            overviewButton.sprite = mainUI.sprite_Mechlab_overview;
            SetRectSize(overviewButton.rectTransform, overviewButton.sprite.rect.width, overviewButton.sprite.rect.height);
            var overviewButtonLayout = overviewButton.gameObject.AddComponent<LayoutElement>();
            overviewButtonLayout.flexibleWidth = 0;
            overviewButtonLayout.preferredWidth = overviewButton.sprite.rect.width;

            var overviewButt = overviewButton.gameObject.AddComponent<Button>();
            overviewButt.onClick.AddListener(() => {
                page = Page.Overview;
            });
            overviewButton.rectTransform.SetAsFirstSibling();

            // Registers this lab on MainUI before MechlabLayoutDiagram and ItemStockpileUI are
            // created, and this ItemStockpileUI receives the lab itself.
            MainUI.mainUI.mechLab = this;

            // The diagram starts on the constructor's variant; Clone, Save and Delete work on its
            // subject.
            diagram = new MechlabLayoutDiagram(m);

            stockpileUI = new ItemStockpileUI(this);

            // Plain GameObject grouping the lights, camera and mech model. It is parented under
            // main so the Accept handler's destroy also removes the 3D scene.
            mechPoseStage = new GameObject();
            mechPoseStage.transform.SetParent(main.transform);
            
            var keyLight = new GameObject().AddComponent<Light>();
            keyLight.transform.SetParent(mechPoseStage.transform);
            // Translated in world space: the key light sits 13 up and 5 toward the camera side,
            // with range 28 and intensity 2. The fill light below sits 2 in front at default
            // intensity.
            keyLight.transform.Translate(0, 13, -5, Space.World);
            keyLight.type = LightType.Point;
            keyLight.range = 28;
            keyLight.intensity = 2;

            var fillLight = new GameObject().AddComponent<Light>();
            fillLight.transform.SetParent(mechPoseStage.transform);
            fillLight.transform.Translate(0, 0, -2, Space.World);
            fillLight.type = LightType.Point;
            fillLight.range = 28;

            // Material setup runs before the first Mech.MechModel call below.
            Main.reader.MechMaterialDataSetup();

            mechVisual = Mech.MechModel(m.chassis.ToString());
            mechVisual.transform.SetParent(mechPoseStage.transform);
            mechVisual.transform.localPosition = Vector3.zero;

            (mechImg = CreateRawImageRect(mid.rectTransform)).gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            mechImg.rectTransform.localPosition = Vector3.zero;
            mechImg.raycastTarget = false;

            // Multiplying before dividing keeps integer precision: 1920 gives 768, 1280 gives 512,
            // and 1366 gives 1049088 / 1920 = 546. The texture is square.
            int scaledWidth = Screen.width * 768 / 1920;

            int rtWidth = scaledWidth;
            int rtHeight = rtWidth;
            
            SetRectSize(mechImg.rectTransform, rtWidth, rtHeight);
            // The 16-bit depth buffer lets the camera depth-sort the 3D model when drawing into
            // the texture.
            var rt = new RenderTexture(rtWidth, rtHeight, 16);

            mechImg.texture = rt;
            
            // This camera draws only into the render texture. It sits 5 up and 15 back from the
            // stage origin with identity rotation, facing the model placed at the origin.
            var camera = (new GameObject()).AddComponent<Camera>();
            camera.rect = new Rect(0f, 0f, 1f, 1f);
            camera.forceIntoRenderTexture = true;
            camera.targetTexture = rt;

            camera.transform.SetParent(mechPoseStage.transform);
            camera.transform.localRotation = Quaternion.identity;
            camera.transform.localPosition = new Vector3(0f, 5f, -15f);

            // Finishes with the armor UI reset and the item display defaulting to energy weapons.
            ArmorUI_Reset();
            displayType = ItemDisplayType.Weapon;
            weaponTypeDisplay = CriticalBlueprint.WeaponType.Energy;
        }
    }
}
